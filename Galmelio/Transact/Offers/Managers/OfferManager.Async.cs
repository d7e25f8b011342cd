/*
 * Works out a contact's incentive under one offer from the invoice lines passed in, then records
 * it as a wallet credit with per-line payout rows and, where quantity-based item payouts apply, a
 * free-goods order. It loads the offer and its group and nets sales lines against return lines
 * (reverse-apply offers use return lines alone). For each active plan it picks a volume tier and
 * derives a plan amount and a per-unit rate. Plan amounts add up into one wallet saved through the
 * wallet manager, followed by each payout row, and item payouts go to CreateFOCOrderAsync. All
 * saves share a request transaction that is committed or rolled back here only when this call
 * started it.
 */
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Offers.Exceptions;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Wallets.Enums;
using Galmelio.Transact.Wallets.Infos;
using Galmelio.Transact.Wallets.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Offers.Managers;

internal partial class OfferManager : BaseManager, IOfferManager, IManager
{
    ///<summary>  
    ///Generate QuantityWallets Async
    ///</summary>
    /// <param name="request">The request<see cref="ActionRequest"/></param>
    /// <param name="OfferId">The OfferId<see cref="long"/></param>
    /// <param name="OfferGroupId">The OfferGroupId<see cref="long"/></param>
    /// <param name="plans">The plans<see cref="List{Plan}"/></param>
    /// <param name="planvolumes">The planvolumes<see cref="List{PlanVolume}"/></param>
    /// <param name="planitems">The planitems<see cref="List{PlanItem}"/></param>
    /// <param name="fromDate">The fromDate<see cref="DateTime"/></param>
    /// <param name="toDate">The toDate<see cref="DateTime"/></param>
    /// <param name="wallets">The wallets<see cref="List{Wallet}"/></param>
    /// <returns></returns>
    public async Task<ActionResponse<Wallet>> GenerateQuantityWalletsAsync(ActionRequest request, long contactId, long OfferId, long OfferGroupId, List<Plan> plans, List<PlanVolume> planvolumes, List<PlanItem> planitems, List<ItemVolumePayout> itempayouts, DateTime fromDate, DateTime toDate, List<Wallet> wallets, List<InvoiceItem> AllInvoiceItems)
    {
        // Every later commit or rollback is guarded by requestTrans.StartedLocal, so when a caller
        // already holds a transaction the caller decides its outcome.
        using var requestTrans = await request.BeginTransactionAsync();
        // Offer contacts, incentive types and the free-goods order are reached through this
        // resolved instance rather than through this.
        IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
        IWalletManager _walletManager = DependencyConfig.Resolve<IWalletManager>();

        string invoiceStatus = ((int)Galmelio.Transact.Common.Common.InvoiceStatus.Pending).ToString() + "," + ((int)Galmelio.Transact.Common.Common.InvoiceStatus.Live).ToString() + "," + ((int)Galmelio.Transact.Common.Common.InvoiceStatus.Preconvert).ToString();
        // Used below to leave return lines out when the offer itself is reverse-apply.
        int reverseApplyType = (int)Galmelio.Transact.Common.Common.InvoiceApplyType.ReverseApply;

        // Payout rows gathered across all plans; they can only be saved after the wallet exists,
        // because each row needs the saved wallet's id.
        List<WalletPayout> walletPayouts = new List<WalletPayout>();
        // Running total of every plan's amount after its MaxPayout cap; this becomes the wallet
        // value.
        decimal WalletAmount = 0;


        // The original period is kept because fromDate and toDate are overwritten for each plan
        // inside the loop. After the loop they hold the last active plan's dates, and those dates
        // are the ones written into the wallet description.
        DateTime cgfromdate = fromDate;
        DateTime cgtodate = toDate;
        SelectRequest srequest = SelectRequest.FromRequest(request);

        var result = await this.GetOffersAsync(srequest, OfferId);
        long InvoiceApplyTypeId = 0;
        // If no offer is found, InvoiceApplyTypeId stays 0, so sales lines are used.
        if (result.Result != null) { InvoiceApplyTypeId = result.Result.InvoiceApplyTypeId; }
        int invoiceType = (int)Galmelio.Transact.Common.Common.InvoiceType.Sales;
        // A reverse-apply offer is computed from return lines in place of sales lines. Return
        // lines are then not subtracted separately below.
        if (InvoiceApplyTypeId == (long)Galmelio.Transact.Common.Common.InvoiceApplyType.ReverseApply)
        {
            invoiceType = (int)Galmelio.Transact.Common.Common.InvoiceType.SalesReturn;
        }

        // A deferred query, so every later Where, Sum or Join runs it again over AllInvoiceItems.
        var SalesInvoiceItems = AllInvoiceItems.Where(m => m.InvoiceTypeId == invoiceType);

        // Anonymous types compare by value, so Distinct merges lines that share the same id, item
        // and quantity.
        var InvoiceItems = SalesInvoiceItems.Select(m => new { m.InvoiceItemId, m.ItemId, m.Quantity }).Distinct().ToList();

        // The predicate tests the offer's apply type on every line, so for a reverse-apply offer
        // this is always empty and nothing is subtracted twice.
        var SalesReturnInvitems = AllInvoiceItems.Where(m => InvoiceApplyTypeId != reverseApplyType && m.InvoiceTypeId == (long)Galmelio.Transact.Common.Common.InvoiceType.SalesReturn);

        var TotReturnInvItem = SalesReturnInvitems.Select(m => new { m.InvoiceItemId, m.ItemId, m.Quantity, m.RefInvoiceItemId, m.Packs, m.RowTotal, m.TaxGroupId, m.DiscountAmount, m.InvoiceDate, m.CreatedDate }).Distinct().ToList();

        // Net quantity for the whole offer, for example sales of 10 and 5 minus a return of 3
        // gives 12.
        var TotalItem = new { Quantity = (InvoiceItems.Sum(m => m.Quantity) - TotReturnInvItem.Sum(m => m.Quantity)) };

        // Starts Active and is lowered only at the eligibility check; it seeds each plan's status
        // and is also sent as the wallet's SystemStatusId.
        int Sysstemstatusid = (int)TransactCommonStatus.Active;
        List<ItemVolumePayout> itemVolumePayouts = new List<ItemVolumePayout>();
        var OfferGroup = await this.GetOfferGroupAsync(srequest, OfferGroupId);
        // For cumulative offers the offer-wide total counts only lines whose plan is marked
        // primary, found by joining each line's PlanId to plans.
        if (result.Result.Iscumulative)
        {
            var cumulativeinvocieitems = SalesInvoiceItems.Join(plans, ii => ii.PlanId, plan => plan.PlanId, (ii, plan) => new { ii, plan }).Where(c => c.plan.isprimary).Select(c => c.ii);
            var cumulativereturninvocieitems = SalesReturnInvitems.Join(plans, ii => ii.PlanId, plan => plan.PlanId, (ii, plan) => new { ii, plan }).Where(c => c.plan.isprimary).Select(c => c.ii);
            // Reassigning is allowed because the new anonymous object has the same property name
            // and type, so it is the same type as TotalItem.
            TotalItem = new { Quantity = (cumulativeinvocieitems.Sum((InvoiceItem m) => m.Quantity) - cumulativereturninvocieitems.Sum((InvoiceItem m) => m.Quantity)) };
        }


        // With a net of zero no plan is processed, so WalletAmount stays 0 and no payouts are
        // built. A wallet can still be saved below if one already exists or the contact has an
        // additional amount.
        if (TotalItem.Quantity != 0)
        {
            // For example, an offer EligibleQuantity of 20 against a net total of 12 marks the
            // whole run InActive.
            if (result.Result.EligibleQuantity > TotalItem.Quantity) Sysstemstatusid = (int)TransactCommonStatus.InActive;
            foreach (Plan plan in plans)
            {
                int statusid = Sysstemstatusid;
                IEnumerable<InvoiceItem>? InvItems = null;
                // Plans that are not Active add nothing and are only reset at the end of the loop.
                if (plan.StatusId == (int)TransactCommonStatus.Active)
                {
                    if (plan.IsPlanDates)
                    {
                        fromDate = plan.ValidFrom;
                        toDate = plan.ValidTo;
                    }
                    else
                    {
                        toDate = cgtodate;
                        fromDate = cgfromdate;
                    }
                    // An open-ended offer runs to ten years after its FromDate, overriding
                    // whichever end date was chosen above.
                    if (result.Result.IsEndDateUndefined) toDate = result.Result.FromDate.AddYears(10);
                    long planId = plan.PlanId;
                    // planId is copied into a local first so that each deferred query filters on
                    // this plan's id.
                    InvItems = SalesInvoiceItems.Where(m => m.PlanId == planId);

                    var SumInvItem = new { Quantity = InvItems.Sum((InvoiceItem i) => i.Quantity), Amount = InvItems.Sum((InvoiceItem i) => i.RowTotal), DiscountAmount = InvItems.Sum((InvoiceItem i) => i.DiscountAmount) };
                    var RevInvItems = SalesReturnInvitems.Where(m => m.PlanId == planId);
                    var sumReturnInvItem = new { Quantity = RevInvItems.Sum((InvoiceItem i) => i.Quantity), Amount = RevInvItems.Sum((InvoiceItem i) => i.RowTotal), DiscountAmount = RevInvItems.Sum((InvoiceItem i) => i.DiscountAmount) };
                    // Plan-level net figures: sales 30 and returns 5 give a quantity of 25, and
                    // amount and discount are netted the same way.
                    var sumItem = new { Quantity = (SumInvItem.Quantity - sumReturnInvItem.Quantity), Amount = (SumInvItem.Amount - sumReturnInvItem.Amount), DiscountAmount = (SumInvItem.DiscountAmount - sumReturnInvItem.DiscountAmount) };
                    // Per-item totals over sales lines only; returns are not subtracted here, so
                    // item-wise points come from gross quantities.
                    var sumItemWise = InvItems.GroupBy(i => i.ItemId).Select(l => new { ItemId = l.First().ItemId, TotalQuantity = l.Sum(d => d.Quantity), TotalAmount = l.Sum(d => d.RowTotal) });

                    plan.EligibleQuantity = (plan.EligibleQuantity);
                    // A retention plan sets its own status from its EligibleQuantity against the
                    // plan's net quantity, replacing the offer-level status.
                    if (plan.IsRetantion) statusid = (plan.EligibleQuantity <= sumItem.Quantity ? (int)TransactCommonStatus.Active : (int)TransactCommonStatus.InActive);

                    IOrderedEnumerable<PlanVolume>? selectedVolumes = null;
                    decimal walletQty = 0;


                    // Without item-wise points the tier is chosen from the plan's quantity, amount
                    // or discount amount. With item-wise points it is chosen from the total points
                    // earned.
                    if (!result.Result.ItemWisePoints)
                    {
                        // The paid quantity is the plan's own net quantity, set before a
                        // cumulative offer swaps in the offer-wide total below.
                        walletQty = sumItem.Quantity;

                        if (result.Result.Iscumulative)
                        {

                            // For cumulative offers tier selection uses the offer-wide
                            // primary-plan total, while the amounts stay plan-level.
                            sumItem = new { Quantity = TotalItem.Quantity, Amount = (SumInvItem.Amount - sumReturnInvItem.Amount), DiscountAmount = (SumInvItem.DiscountAmount - sumReturnInvItem.DiscountAmount) };
                        }
                        // The first else pairs with the provider check, and the second else with
                        // this status check. If either status is Active, volume providers match
                        // tiers on quantity and other providers match on amount; if neither is
                        // Active, tiers are matched on discount amount. Bounds are inclusive, and
                        // tiers are ordered by Volume descending so the highest matching tier
                        // comes first.
                        if (Sysstemstatusid == (int)TransactCommonStatus.Active || statusid == (int)TransactCommonStatus.Active)
                            if (result.Result.ProviderUniqueId == "Galmelio_Extension_Transact_Transact_SalesVolume" || result.Result.ProviderUniqueId == "Galmelio_Extension_Transact_Transact_PurchaseVolume")
                                selectedVolumes = planvolumes.Where((PlanVolume planvolume) => sumItem.Quantity >= planvolume.DiscountMinVolume && sumItem.Quantity <= planvolume.DiscountMaxVolume).OrderByDescending((PlanVolume planvolume) => planvolume.Volume);
                            else
                                selectedVolumes = planvolumes.Where((PlanVolume planvolume) => sumItem.Amount >= planvolume.DiscountMinVolume && sumItem.Amount <= planvolume.DiscountMaxVolume).OrderByDescending((PlanVolume planvolume) => planvolume.Volume);
                        else
                            selectedVolumes = planvolumes.Where((PlanVolume planvolume) => sumItem.DiscountAmount >= planvolume.DiscountMinVolume && sumItem.DiscountAmount <= planvolume.DiscountMaxVolume).OrderByDescending((PlanVolume planvolume) => planvolume.Volume);
                    }
                    else
                    {

                        // A plan with no items leaves selectedVolumes null, so only the IsMin
                        // fallback below can give it a tier.
                        List<PlanItem> plnitems = planitems.Where(y => y.PlanId == planId).ToList();

                        if (plnitems.Count > 0)
                        {

                            // Sales lines whose item is one of this plan's items; these are the
                            // lines that receive point payout rows.
                            var selectedInvItems = InvItems.Join(plnitems, invitem => invitem.ItemId, planitem => planitem.ItemId, (invitem, planitem) => invitem).Distinct();

                            decimal walletPoints = 0;
                            foreach (var obj in sumItemWise)
                            {
                                // Points are looked up in the full planitems list by ItemId, not
                                // only in this plan's items. First throws when no entry has this
                                // item, so every item sold under the plan needs an entry.
                                decimal points = planitems.Where(planitem => planitem.ItemId == obj.ItemId).Select(planitem => planitem.Points).First();
                                if (points > 0)
                                {
                                    // For example, 4 points on an item with a total quantity of 10
                                    // adds 40 points, and each matching line gets a row worth its
                                    // own quantity times 4.
                                    walletPoints += points * obj.TotalQuantity;
                                    var selectedInvItemsForItem = selectedInvItems.Where((InvoiceItem invitem) => invitem.ItemId == obj.ItemId);
                                    foreach (InvoiceItem invitem in selectedInvItemsForItem)
                                    {
                                        walletPayouts.Add(new WalletPayout
                                        {
                                            PlanId = planId,
                                            WalletPayoutId = 0,
                                            InvoiceItemId = invitem.InvoiceItemId,
                                            ItemId = invitem.ItemId,
                                            WalletId = 0,
                                            PayoutValue = (invitem.Quantity * points)
                                        });
                                    }
                                    // walletQty holds points, not units, so DiscountType 1 below
                                    // multiplies points by PayoutValue.
                                    walletQty = walletPoints;
                                }
                            }

                            // For example, 40 points picks the tier with the highest Volume whose
                            // inclusive min-to-max range holds 40.
                            selectedVolumes = planvolumes.Where((PlanVolume planvolume) => walletPoints >= planvolume.DiscountMinVolume && walletPoints <= planvolume.DiscountMaxVolume).OrderByDescending((PlanVolume planvolume) => planvolume.Volume);
                        }
                    }

                    PlanVolume? vol = null;
                    // Count() runs the deferred query; when it finds a match, the first element is
                    // the tier with the highest Volume.
                    if ((selectedVolumes?.Count() ?? 0) > 0)
                    {
                        vol = selectedVolumes?.First();
                    }
                    else if (planvolumes.Count > 0)
                    {
                        // When no tier range matches, the fallback is the IsMin tier with the
                        // highest Volume, since this sorts ascending and takes Last. An empty
                        // planvolumes list leaves vol null, and the plan adds nothing.
                        selectedVolumes = planvolumes.Where((PlanVolume planvolume) => planvolume.IsMin).OrderBy((PlanVolume planvolume) => planvolume.Volume);
                        if ((selectedVolumes?.Count() ?? 0) > 0) vol = selectedVolumes?.Last();
                    }

                    // payoutMultiple is the per-unit rate used to spread the plan amount across
                    // its invoice lines.
                    decimal planwalletAmount = 0, payoutMultiple = 0;
                    if (vol != null)
                    {
                        // DiscountType 0 gives a zero amount, but the cap check and item volume
                        // payouts below still run.
                        if (vol.DiscountType != 0)
                        {
                            switch (vol.DiscountType)
                            {
                                case 1:
                                    if (plan.IsRetantion && statusid == (int)TransactCommonStatus.Active)
                                    {
                                        // A retention plan pays only between 50 and 149 units. For
                                        // example, a quantity of 200 with PayoutValue 2 pays 149 ×
                                        // 2 = 298, and a quantity of 40 pays nothing.
                                        if (walletQty >= 50 && walletQty < 150)
                                        {
                                            planwalletAmount += (walletQty * vol.PayoutValue);
                                        }
                                        else if (walletQty >= 150)
                                        {
                                            planwalletAmount += (149 * vol.PayoutValue);
                                        }
                                    }
                                    else
                                    {
                                        planwalletAmount += (walletQty * vol.PayoutValue);
                                    }

                                    payoutMultiple = vol.PayoutValue;
                                    break;
                                case 2:
                                    // Percentage of the plan's net amount: an amount of 1000 at 5
                                    // percent gives 50, and a net quantity of 25 gives a rate of 2
                                    // per unit.
                                    decimal pvamt = (sumItem.Amount * vol.PayoutPercent) / 100;
                                    planwalletAmount += pvamt;
                                    decimal planNetQty = SumInvItem.Quantity - sumReturnInvItem.Quantity;
                                    // The zero check avoids dividing by zero, leaving the rate at
                                    // 0 when sales and returns cancel out.
                                    if (planNetQty != 0)
                                    {
                                        payoutMultiple = pvamt / planNetQty;
                                    }
                                    break;
                                case 3:
                                    // A fixed amount leaves payoutMultiple at 0, so per-line rows
                                    // for this plan carry zero values.
                                    planwalletAmount += vol.OPayoutValue;
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (vol.MaxPayout > 0)
                        {
                            if (planwalletAmount > vol.MaxPayout)
                            {
                                // The rate is scaled by the same ratio as the amount: an amount of
                                // 300 with a rate of 3 and a MaxPayout of 200 gives a rate of 2.
                                // planwalletAmount is above a positive MaxPayout here, so the
                                // division cannot be by zero.
                                payoutMultiple = payoutMultiple * vol.MaxPayout / planwalletAmount;
                                planwalletAmount = vol.MaxPayout;
                            }
                        }
                        // Added in both modes; in item-wise mode the payout rows were already
                        // built per item above.
                        WalletAmount += planwalletAmount;
                        // Line-level rows here are only for the non-item-wise mode, and plans with
                        // a zero amount produce none.
                        if (planwalletAmount != 0 && !result.Result.ItemWisePoints)
                        {
                            if (plan.IsRetantion && statusid == (int)TransactCommonStatus.Active)
                            {
                                // An active retention plan gets one plan-level row with zero item
                                // and line ids, because its amount is not spread per unit.
                                walletPayouts.Add(new WalletPayout
                                {
                                    PlanId = planId,
                                    WalletPayoutId = 0,
                                    InvoiceItemId = 0,
                                    ItemId = 0,
                                    TaxGroupId = 0,
                                    TaxAmount = 0,
                                    WalletId = 0,
                                    PayoutValue = planwalletAmount,
                                    Isreturn = false,
                                    StatusId = statusid
                                });
                            }
                            else
                            {
                                foreach (var invitem in InvItems)
                                {
                                    // Each sales line gets its quantity times the plan rate, for
                                    // example 7 units at 2 gives 14.
                                    decimal PayoutValue = (invitem.Quantity * payoutMultiple);
                                    walletPayouts.Add(new WalletPayout
                                    {
                                        PlanId = planId,
                                        WalletPayoutId = 0,
                                        InvoiceItemId = invitem.InvoiceItemId,
                                        ItemId = invitem.ItemId,
                                        TaxGroupId = invitem.TaxGroupId,
                                        TaxAmount = 0,
                                        WalletId = 0,
                                        PayoutValue = PayoutValue,
                                        Isreturn = false,
                                        StatusId = statusid
                                    });
                                }
                            }

                            // Return lines give negative rows flagged Isreturn, so a return of 3
                            // at a rate of 2 gives -6. For reverse-apply offers this set is empty.
                            if ((RevInvItems?.Count() ?? 0) > 0)
                            {
                                foreach (var reinvitem in RevInvItems)
                                {
                                    decimal PayoutValue = -(reinvitem.Quantity * payoutMultiple);
                                    walletPayouts.Add(new WalletPayout
                                    {
                                        PlanId = planId,
                                        WalletPayoutId = 0,
                                        InvoiceItemId = reinvitem.InvoiceItemId,
                                        ItemId = reinvitem.ItemId,
                                        TaxGroupId = reinvitem.TaxGroupId,
                                        TaxAmount = 0,
                                        WalletId = 0,
                                        PayoutValue = PayoutValue,
                                        Isreturn = true,
                                        StatusId = statusid
                                    });
                                }
                            }
                        }

                        // Free-goods tiers for this plan are matched on net quantity (the
                        // offer-wide total for cumulative offers) and are reached only when the
                        // plan found a volume tier.
                        var selectedPayouts = itempayouts.Where((ItemVolumePayout itempayout) => sumItem.Quantity >= itempayout.DiscountMinVolume && sumItem.Quantity <= itempayout.DiscountMaxVolume && planId == itempayout.PlanId);
                        if (selectedPayouts.Count() > 0)
                        {
                            if (sumItem.Quantity != 0)
                            {
                                foreach (var itempayout in selectedPayouts)
                                {
                                    decimal recur = itempayout.Recur;
                                    // A Recur of 0 is treated as 1, avoiding division by zero and
                                    // granting per unit.
                                    if (recur == 0) recur = 1;
                                    int multiply = (int)(sumItem.Quantity / recur);
                                    // The quantity is multiplied by the whole number of Recur
                                    // blocks: a quantity of 25 with Recur 10 gives 2 blocks, and a
                                    // base quantity of 3 becomes 6. This changes the caller's
                                    // ItemVolumePayout object in place.
                                    itempayout.Quantity = (multiply * itempayout.Quantity);
                                    itemVolumePayouts.Add(itempayout);
                                }
                            }
                        }
                    }

                    selectedVolumes = null;

                }
                InvItems = null;
            }
        }
        if (wallets == null)
        {
            wallets = new List<Wallet>();
        }
        // An existing wallet is matched on the offer's WalletDate and LedgerId, and its id and
        // number go into the save request.
        var selectedwallet = wallets.Where(m => m.WalletDate == result.Result.WalletDate && m.LedgerId == result.Result.LedgerId);
        Wallet wallet = null;
        if (selectedwallet.Count() > 0) wallet = selectedwallet.First();

        var offerContact = await _offerManager.GetOfferContactAsync(srequest, contactId, result.Result.OfferId);
        // A wallet is saved when the total is positive, a wallet already exists, or the contact
        // has a positive additional amount. Otherwise the gathered payout rows are dropped.
        if (WalletAmount > 0 || (wallet != null && wallet.WalletId != 0) || (offerContact.Result != null && offerContact.Result.AdditionalAmount > 0))
        {
            WalletType walletType = WalletType.CreditNoteOnOffer;
            // This narrows srequest's filter to the group's incentive type, and the added filter
            // stays on srequest.
            srequest.Filter(srequest.Filter() & Exp.Eq(IncentiveType.Property.IncentiveTypeId.ToString(), OfferGroup.Result.IncentiveTypeId));
            var incentivetype = await _offerManager.GetIncentiveTypesAsync(srequest);
            // Credit-note incentive types, matched by name or id, become SchemefromCreditNote; all
            // others stay CreditNoteOnOffer.
            if (OfferGroup.Result.IncentiveTypeName == "Credit Note" || OfferGroup.Result.IncentiveTypeId == (long)Galmelio.Transact.Common.Common.IncentiveType.Credit) walletType = Galmelio.Transact.Wallets.Enums.WalletType.SchemefromCreditNote;

            // RefDate falls back to toDate when the offer has no end date, and a PointValue of 0
            // is sent as 1.
            Galmelio.Transact.Wallets.Requests.Wallet walletreq = new Galmelio.Transact.Wallets.Requests.Wallet
            {
                AppliedTypeId = (int)Galmelio.Transact.Common.Common.InvoiceApplyType.Adjust,
                ConsumedValue = 0,
                ContactId = contactId,
                WalletId = wallet == null ? 0 : wallet.WalletId,
                WalletTypeId = (int)walletType,
                IsSystemGenerated = true,
                LobId = OfferGroup.Result.LobId,
                WalletNo = wallet == null ? "" : wallet.WalletNo,
                RefGuid = result.Result.VersionGuid,
                RefDate = result.Result.ToDate ?? toDate,
                WalletStatusId = (int)WalletStatus.Approved,
                PointValue = result.Result.PointValue == 0 ? 1 : result.Result.PointValue,
                SystemStatusId = Sysstemstatusid,
                WalletDate = result.Result.WalletDate,
                LedgerId = result.Result.LedgerId,
                Description = "Credit note for Campaign " + OfferGroup.Result.OfferGroupName + " - " + result.Result.OfferName + " from " + fromDate.ToString("dd/MMM/yyyy") + " to " + toDate.ToString("dd/MMM/yyyy"),
                SystemNotes = result.Result.OfferName
            };
            decimal additionamt = 0;
            if (offerContact.Result != null) additionamt = offerContact.Result.AdditionalAmount;

            walletreq.WalletAssesibleAmount = WalletAmount;
            walletreq.WalletValue = WalletAmount;
            walletreq.TaxAmount = 0;
            walletreq.AdditionalAmount = additionamt;
            // Notes are copied only when there is an additional amount to explain.
            walletreq.AdditionalNotes = additionamt != 0 ? offerContact.Result.AdditionalNotes : "";

            // The wallet series is preferred over the offer's general series; when both are 0, an
            // error comes back before anything is saved here.
            walletreq.SeriesId = result.Result.WalletSeriesId == 0 ? result.Result.SeriesId : result.Result.WalletSeriesId;
            if (walletreq.SeriesId == 0)
            {
                return ActionResponse<Wallet>.CreateErrorResponse("417", "Wallet Series Is Required");

            }
            var subresult = await _walletManager.SaveWalletAsync(request, walletreq);
            // A failed save rolls back only a locally started transaction and returns the wallet
            // manager's own failure response.
            if (subresult.Status == ResponseStatus.Failure) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return subresult; }
            wallet = subresult.Result;
            // The id comes from the saved wallet, so a new wallet's payouts point at the real id
            // rather than 0.
            long walletId = wallet.WalletId;
            if (walletPayouts.Count > 0)
            {
                foreach (WalletPayout walletPayout in walletPayouts)
                {
                    Galmelio.Transact.Wallets.Requests.WalletPayout payout = new Galmelio.Transact.Wallets.Requests.WalletPayout
                    {
                        PlanId = walletPayout.PlanId,
                        InvoiceItemId = walletPayout.InvoiceItemId,
                        WalletId = walletId,
                        ItemId = walletPayout.ItemId,
                        Notes = walletPayout.Notes,
                        WalletPayoutId = walletPayout.WalletPayoutId,
                        WalletValue = walletPayout.PayoutValue,
                        TaxGroupId = walletPayout.TaxGroupId,
                        TaxAmount = walletPayout.TaxAmount,
                        Isreturn = walletPayout.Isreturn,
                        StatusId = walletPayout.StatusId
                    };
                    walletPayout.WalletId = walletId;
                    ActionResponse<WalletPayout> PayoutResult = await _walletManager.SavePayoutAsync(request, payout);
                    // Payouts are saved one at a time, and the first failure rolls back a local
                    // transaction and stops the loop.
                    if (PayoutResult.Status == ResponseStatus.Failure) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return ActionResponse<Wallet>.CreateErrorResponse("417", PayoutResult.Message); }
                }
            }
        }
        // The free-goods order is created whether or not a wallet was saved above.
        if (itemVolumePayouts.Count > 0)
        {
            var result3 = await _offerManager.CreateFOCOrderAsync(request, contactId, OfferGroupId, OfferId, itemVolumePayouts);
            if (result3.Status == ResponseStatus.Failure) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return ActionResponse<Wallet>.CreateErrorResponse("417", result3.Message); }

        }

        // The success response carries only a message, not the saved wallet.
        if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
        return ActionResponse<Wallet>.CreateSuccessResponse("Wallet saved successfully");
    }



}
