/*
 * Reads and maintains campaign offers and their parts: plans, plan items, volume slabs, item
 * payouts, contact enrolments, tab-scheme targets, and the wallets and documents they pay out
 * through. Most reads go through Filtered, which adds equalities to a copy of the caller's
 * SelectRequest before the base GetSingleAsync or GetListAsync. Set-based work is raw SQL through
 * GetDataTableAsync and ExecuteAsync with named parameters. Pricing follows one path:
 * GetActiveOfferIdsForOrganizationAsync yields the contact's running offers as a comma list,
 * ParseIds splits it, ActivePlansOfItemAsync narrows it to active plans holding an item, and
 * PickSlab picks the slab a summed quantity reaches.
 */
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Offers.Entities;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Wallets.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using OfferContact = Galmelio.Transact.Offers.Infos.OfferContact;

namespace Galmelio.Transact.Offers.Managers;

/// <summary>
/// The members of IOfferManager that the other OfferManager files do not write: reads of the offer
/// Infos (offers, groups, plans, plan items and volumes, item payouts, offer and tab-scheme contacts)
/// filtered by the ids they name, and the saves and refreshes of their tables.
/// </summary>
internal partial class OfferManager
{
    /// <summary>A request of the same identity and session with the caller's filter and these
    /// equalities; the caller's request is left as it was, as the providers reuse it.</summary>
    private static SelectRequest Filtered(SelectRequest request, params (string Column, object Value)[] filters)
    {
        // request.Filter() reads the caller's current filter, and each (Column, Value) pair is
        // combined with it through &. For example, (OfferId, 7) and (StatusId, 1) give the
        // caller's filter & OfferId = 7 & StatusId = 1.
        var exp = request.Filter();
        foreach (var f in filters) exp = exp & Exp.Eq(f.Column, f.Value);
        return SelectRequest.FromRequest(request).Filter(exp);
    }

    /// <summary>
    /// Lists offers under whatever filter the caller's request already carries. RunningOffersAsync
    /// adds its RefreshContacts condition before calling this.
    /// </summary>
    public async Task<SelectResponse<List<Offer>>> GetOffersAsync(SelectRequest request)
    {
        return await base.GetListAsync<Offer>(request);
    }

    /// <summary>
    /// The wallet, FOC, refresh and discount paths all load an offer through this overload, and
    /// they treat a null Result as an offer that does not exist.
    /// </summary>
    public async Task<SelectResponse<Offer>> GetOffersAsync(SelectRequest request, long OfferId)
    {
        return await base.GetSingleAsync<Offer>(Filtered(request, (Offer.Property.OfferId.ToString(), OfferId)));
    }

    /// <summary>
    /// VersionGuid is the value GenerateWalletsAsyncAsync stores as a wallet's RefGuid and
    /// CreateFOCOrderAsync stores as an order's RefGuid. This lookup therefore leads from those
    /// rows back to the offer.
    /// </summary>
    public async Task<SelectResponse<Offer>> GetOfferByVersionGuidAsync(SelectRequest selectRequest, string VersionGiud)
    {
        return await base.GetSingleAsync<Offer>(Filtered(selectRequest, (Offer.Property.VersionGuid.ToString(), VersionGiud)));
    }

    /// <summary>
    /// Forwards to GetOffersAsync by id, so the result is the Offer row itself, typed
    /// SelectResponse&lt;Offer&gt;, and not an OfferGroup.
    /// </summary>
    public async Task<SelectResponse<Offer>> GetOfferGroupByOfferIdAsync(SelectRequest request, long OfferId)
    {
        return await GetOffersAsync(request, OfferId);
    }

    /// <summary>
    /// The name is matched by exact equality, not by a LIKE pattern as
    /// GetPlanItemsForOrganizationAsync does for item names.
    /// </summary>
    public async Task<SelectResponse<Offer>> GetOffersbyoffernameAsync(SelectRequest request, string offername)
    {
        return await base.GetSingleAsync<Offer>(Filtered(request, (Offer.Property.OfferName.ToString(), offername)));
    }

    /// <summary>
    /// Reads a single group by its id through Filtered, keeping the caller's own conditions.
    /// </summary>
    public async Task<SelectResponse<OfferGroup>> GetOfferGroupAsync(SelectRequest request, long OfferGroupId)
    {
        return await base.GetSingleAsync<OfferGroup>(Filtered(request, (OfferGroup.Property.OfferGroupId.ToString(), OfferGroupId)));
    }

    /// <summary>
    /// Passes the caller's request through unchanged, so any filter or paging it carries applies.
    /// </summary>
    public async Task<SelectResponse<List<IncentiveType>>> GetIncentiveTypesAsync(SelectRequest request)
    {
        return await base.GetListAsync<IncentiveType>(request);
    }

    /// <summary>Invoice lines of the given type and contact whose plan belongs to the offer.</summary>
    public async Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsForOfferAsync(SelectRequest selectRequest, long OfferId, InvoiceType invoiceType, long ContactId)
    {
        // Three conditions are added to the caller's filter: the invoice type as its numeric enum
        // value, the contact, and a subquery that keeps only PlanIds of plans whose offerid is the
        // offer. Lines with no plan, or with a plan of another offer, drop out.
        // GenerateWalletsAsyncAsync calls this twice, once for Sales and once for SalesReturn.
        var exp = selectRequest.Filter() & Exp.Eq("InvoiceTypeId", (long)invoiceType) & Exp.Eq("ContactId", ContactId)
            & Exp.InQuery("PlanId", new Select("galmeliotransact_plans").Columns("planid").Where(Exp.Eq("offerid", OfferId)));
        return await base.GetListAsync<InvoiceItem>(SelectRequest.FromRequest(selectRequest).Filter(exp));
    }

    /// <summary>Comma-separated ids of the running offers the organization is a contact of.</summary>
    public async Task<string> GetActiveOfferIdsForOrganizationAsync(SelectRequest request, long OrganizationId)
    {
        // An enrolment counts only when both the offercontacts row and the offer are Active, since
        // the single @statusid is compared with both, and today lies inside the offer's dates. A
        // null todate or a set isenddateundefined means the offer has no end. An offer whose
        // todate was yesterday drops out today even while the contact row is still active.
        var sql = "SELECT oc.offerid FROM galmeliotransact_offercontacts oc INNER JOIN galmeliotransact_offers o ON o.offerid = oc.offerid"
            + " WHERE oc.organizationid = @organizationid AND oc.statusid = @statusid AND o.statusid = @statusid"
            + " AND o.fromdate <= @today AND (o.todate IS NULL OR o.isenddateundefined OR o.todate >= @today)";
        // today is taken from DateTime.Today in the application, the same day boundary
        // RunningOffersAsync uses for its in-memory end test.
        var dt = await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("organizationid", OrganizationId), new Parameter("statusid", (int)RowStatus.Active), new Parameter("today", DateTime.Today) });
        // Distinct removes the repeats the join yields when a contact has several rows in one
        // offer. Rows 5, 9, 5 give "5,9", and no rows give an empty string, which ParseIds turns
        // into an empty list.
        return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).Distinct());
    }

    /// <summary>The slab a quantity reaches: the one with the largest Volume not above it.</summary>
    private static PlanVolume PickSlab(List<PlanVolume> volumes, decimal quantity) =>
        (volumes ?? new List<PlanVolume>()).Where(v => v.Volume <= quantity).OrderByDescending(v => v.Volume).FirstOrDefault();

    /// <summary>
    /// Splits on commas, trims, drops empty parts and parses each part with long.Parse. " 3, ,7"
    /// gives [3, 7], null gives an empty list, and a non-numeric part such as "x" throws
    /// FormatException. Duplicates are kept.
    /// </summary>
    private static List<long> ParseIds(string ids) =>
        (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(long.Parse).ToList();

    /// <summary>
    /// Shared by the availability, plan, related-offer and discount reads. It returns the active
    /// plans, among the given offers, that contain the item and whose offer's group has the
    /// requested invoice apply type, optionally narrowed to an apply date.
    /// </summary>
    private async Task<List<Plan>> ActivePlansOfItemAsync(SelectRequest request, long ItemId, IEnumerable<long> offerIds, InvoiceApplyType applyType, DateTime? ApplyDate)
    {
        // The ids are materialised once because they are both counted and placed in the IN list.
        var ids = offerIds.ToList();
        // An empty offer list returns at once, so no query is built with an empty IN list. A
        // contact with no running offers therefore gets no plans.
        if (ids.Count == 0) return new List<Plan>();
        // exp below is built without request.Filter(), so the caller's own filter conditions are
        // not part of this read.
        var sreq = SelectRequest.FromRequest(request);
        // Four conditions apply: the offer is in the list, the plan is Active, the plan has a
        // planitems row for the item, and the plan's offer belongs to an offer group whose
        // invoiceapplytypeid equals applyType, reached by joining offers to offergroups on
        // offergroupid.
        var exp = Exp.In(Plan.Property.OfferId.ToString(), ids.Cast<object>().ToArray()) & Exp.Eq(Plan.Property.StatusId.ToString(), (int)RowStatus.Active)
            & Exp.InQuery(Plan.Property.PlanId.ToString(), new Select("galmeliotransact_planitems").Columns("planid").Where(Exp.Eq("itemid", ItemId)))
            & Exp.InQuery(Plan.Property.OfferId.ToString(), new Select("galmeliotransact_offers").Columns("galmeliotransact_offers.offerid")
                .InnerJoin("galmeliotransact_offergroups", Exp.EqColumns("galmeliotransact_offers.offergroupid", "galmeliotransact_offergroups.offergroupid"))
                .Where(Exp.Eq("galmeliotransact_offergroups.invoiceapplytypeid", (long)applyType)));
        sreq.Filter(exp);
        // A null Result becomes an empty list, so the date step and every caller can enumerate it
        // without a null check.
        var plans = (await base.GetListAsync<Plan>(sreq)).Result ?? new List<Plan>();
        // The date test runs only when ApplyDate has a value; the subscription plan read passes
        // null and gets plans regardless of their validity. Plans with IsPlanDates false always
        // pass. The others need ValidFrom ≤ date ≤ ValidTo, with both ends inclusive and only
        // .Date compared, so a ValidTo late in the day still admits an apply date earlier that
        // same day.
        if (ApplyDate.HasValue)
            plans = plans.Where(p => !p.IsPlanDates || (p.ValidFrom.Date <= ApplyDate.Value.Date && p.ValidTo.Date >= ApplyDate.Value.Date)).ToList();
        return plans;
    }

    /// <summary>One flag per offer id: whether an active plan of that offer holds the item on the apply date.</summary>
    public async Task<Dictionary<string, bool>> GetIsOffersAvailableAsync(SelectRequest srequest, long ItemId, long ContactId, string OfferIds, InvoiceApplyType applyType, DateTime ApplyDate)
    {
        // Ids are parsed as given, repeats included. The dictionary below collapses the repeats.
        var ids = ParseIds(OfferIds);
        var plans = await ActivePlansOfItemAsync(srequest, ItemId, ids, applyType, ApplyDate);
        // Each distinct id becomes one string key, set to true when any returned plan belongs to
        // that offer. For OfferIds "4,4,8" where only offer 8 has a matching plan, the result is
        // {"4": false, "8": true}.
        return ids.Distinct().ToDictionary(id => id.ToString(), id => plans.Any(p => p.OfferId == id));
    }

    /// <summary>Whether an active plan of the offers holds the item ("Offer Available") and whether one of
    /// those offers pays an item free of cost ("FoC Available"), the two flags the subscription reads take.</summary>
    public async Task<Dictionary<string, bool>> GetIsOffersAvailable_SubscriptionAsync(SelectRequest srequest, long ItemId, string OfferIds, InvoiceApplyType applyType, DateTime? ApplyDate)
    {
        // The offers come from the caller's list, not from the contact's enrolments, and the apply
        // date may be null, which skips the plan validity test.
        var ids = ParseIds(OfferIds);
        var plans = await ActivePlansOfItemAsync(srequest, ItemId, ids, applyType, ApplyDate);
        // foc becomes true once any payout row of any offer with a matching plan has IsFoC. Offers
        // without a matching plan are never read, and each distinct offer costs one payout read.
        var foc = false;
        foreach (var offerId in plans.Select(p => p.OfferId).Distinct())
            foc |= ((await GetItemVolumePayoutByOfferAsync(srequest, offerId)).Result ?? new List<ItemVolumePayout>()).Any(p => p.IsFoC);
        // Both keys are always present. They are both false when no plan matches, because then the
        // loop never runs.
        return new Dictionary<string, bool> { { "Offer Available", plans.Count > 0 }, { "FoC Available", foc } };
    }

    public async Task<SelectResponse<List<Plan>>> GetPlansByItemAsync(SelectRequest request, long ItemId, long ContactId, InvoiceApplyType applyType, DateTime ApplyDate)
    {
        // Unlike the _Subscription variant, the offers come from the contact's running enrolments
        // rather than from a given list.
        var ids = ParseIds(await GetActiveOfferIdsForOrganizationAsync(request, ContactId));
        var plans = await ActivePlansOfItemAsync(request, ItemId, ids, applyType, ApplyDate);
        // TotalRecords is set to the list's count after the in-memory date filter.
        return new SelectResponse<List<Plan>> { Result = plans, TotalRecords = plans.Count };
    }

    public async Task<SelectResponse<List<Plan>>> GetPlansByItem_SubscriptionAsync(SelectRequest request, long ItemId, InvoiceApplyType applyType, string OfferIds)
    {
        // null is passed for the apply date, so plan ValidFrom and ValidTo are not tested. Only
        // status, item, apply type and the offer list decide the result.
        var plans = await ActivePlansOfItemAsync(request, ItemId, ParseIds(OfferIds), applyType, null);
        return new SelectResponse<List<Plan>> { Result = plans, TotalRecords = plans.Count };
    }

    /// <summary>Items of the plans of the contact's running offers for the apply type and line of business.</summary>
    public async Task<List<OfferItem>> GetOfferItemsAsync(SelectRequest request, long ContactId, InvoiceApplyType applyType, long LobId)
    {
        // Plan items are found through their OfferId column, and the item details are then read as
        // OfferItem rows.
        var ids = ParseIds(await GetActiveOfferIdsForOrganizationAsync(request, ContactId));
        // No running offers means no items and no further queries.
        if (ids.Count == 0) return new List<OfferItem>();
        var sreq = SelectRequest.FromRequest(request);
        // Only OfferId selects the plan items here.
        sreq.Filter(Exp.In(PlanItem.Property.OfferId.ToString(), ids.Cast<object>().ToArray()));
        var planItems = (await base.GetListAsync<PlanItem>(sreq)).Result ?? new List<PlanItem>();
        // If the offers have no plan items, the item query is skipped.
        if (planItems.Count == 0) return new List<OfferItem>();
        var ireq = SelectRequest.FromRequest(request);
        // Distinct item ids go into one IN condition. A LobId of 0 adds no line-of-business
        // condition, so items of every LOB are returned.
        var exp = Exp.In(OfferItem.Property.ItemId.ToString(), planItems.Select(p => (object)p.ItemId).Distinct().ToArray());
        if (LobId != 0) exp = exp & Exp.Eq(OfferItem.Property.LobId.ToString(), LobId);
        ireq.Filter(exp);
        var items = (await base.GetListAsync<OfferItem>(ireq)).Result ?? new List<OfferItem>();
        // Each returned item is stamped with the requested apply type. The item query itself does
        // not filter by it.
        foreach (var i in items) i.InvoiceApplyTypeId = (int)applyType;
        return items;
    }

    /// <summary>Item ids, offer ids and plans of the contact's running offers that hold the given items on the apply date.</summary>
    public async Task<DataTable> GetOfferItems_OrderAsync(SelectRequest request, string ItemId, long ContactId, DateTime ApplyDate)
    {
        // ItemId is a comma list, parsed and sent as a single long array and matched with =
        // ANY(@itemids), an array comparison. Each matching item, plan and enrolment gives its own
        // row. Besides the contact and items, the filter tests only the plan's status and the
        // offer's fromdate and todate against the apply date.
        var sql = "SELECT pi.itemid, p.offerid, p.planid, p.planname FROM galmeliotransact_planitems pi"
            + " INNER JOIN galmeliotransact_plans p ON p.planid = pi.planid"
            + " INNER JOIN galmeliotransact_offercontacts oc ON oc.offerid = p.offerid AND oc.organizationid = @contactid"
            + " INNER JOIN galmeliotransact_offers o ON o.offerid = p.offerid"
            + " WHERE pi.itemid = ANY(@itemids) AND p.statusid = @statusid AND o.fromdate <= @applydate AND (o.todate IS NULL OR o.todate >= @applydate)";
        // ApplyDate.Date drops the time of day, so an offer whose todate is that day still
        // matches.
        return await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("contactid", ContactId), new Parameter("itemids", ParseIds(ItemId).ToArray()), new Parameter("statusid", (int)RowStatus.Active), new Parameter("applydate", ApplyDate.Date) });
    }

    /// <summary>The volume slabs of the contact's running plans that the order's quantities of each plan reach.</summary>
    public async Task<SelectResponse<List<PlanVolume>>> GetRelatedOffersAsync(SelectRequest sRequest, InvoiceApplyType applyType, DateTime ApplyDate, long contactId, List<OrderItem> OrderItems)
    {
        // Quantities are summed per plan across all order items. An item found in two plans adds
        // its quantity to both, and two items of one plan add together: items A (qty 6) and B (qty
        // 4), both in plan 12, give plan 12 a quantity of 10.
        var offerIds = ParseIds(await GetActiveOfferIdsForOrganizationAsync(sRequest, contactId));
        var result = new List<PlanVolume>();
        var quantities = new Dictionary<long, decimal>();
        foreach (var item in OrderItems ?? new List<OrderItem>())
            foreach (var plan in await ActivePlansOfItemAsync(sRequest, item.ItemId, offerIds, applyType, ApplyDate))
                quantities[plan.PlanId] = (quantities.TryGetValue(plan.PlanId, out var q) ? q : 0) + item.Quantity;
        foreach (var pq in quantities)
        {
            // The slabs are read per plan, and PickSlab takes the highest Volume not above the
            // summed quantity. With slabs 5, 10 and 20, quantity 12 picks the 10 slab, while
            // quantity 3 picks none and the plan is skipped.
            var volumes = (await GetPlanVolumeByPlanAsync(SelectRequest.FromRequest(sRequest), pq.Key)).Result ?? new List<PlanVolume>();
            var vol = PickSlab(volumes, pq.Value);
            if (vol == null) continue;
            // The chosen slab is returned with its ItemVolumePayouts loaded by its PlanVolumeId,
            // so callers receive the slab and its payout rows together.
            vol.ItemVolumePayouts = (await GetItemVolumePayoutsAsync(SelectRequest.FromRequest(sRequest), vol.PlanVolumeId)).Result;
            result.Add(vol);
        }
        return new SelectResponse<List<PlanVolume>> { Result = result, TotalRecords = result.Count };
    }

    public async Task<ActionResponse> GetRelatedOffersbyItemAsync(ActionRequest arequest, RelatedPlans model)
    {
        // RefItem lines are copied into OrderItem with only ItemId, Quantity and RowTotal. The
        // slab choice uses ItemId and Quantity.
        var items = (model.OrderItems ?? new List<RefItem>()).Select(i => new OrderItem { ItemId = i.ItemId, Quantity = i.Quantity, RowTotal = i.RowTotal }).ToList();
        var volumes = await GetRelatedOffersAsync(SelectRequest.FromRequest(arequest), model.ApplyType, model.ApplyDate, model.ContactId, items);
        // The slab list becomes the response payload. It is an empty list, not null, when nothing
        // matches.
        return ActionResponse.CreateSuccessResponse("Related offers", volumes.Result);
    }

    /// <summary>
    /// The discount the listed lines earn from the contact's running offers: each plan's slab is
    /// chosen by the lines' quantity of that plan's items, and the payout goes to the offer's
    /// discount item.
    /// </summary>
    public async Task<ActionResponse<WalletPayout>> GetDiscountsAsync(ActionRequest arequest, List<WalletPayout> items)
    {
        // Null or empty input is a success with a null payout, not an error.
        if (items == null || items.Count == 0) return ActionResponse<WalletPayout>.CreateSuccessResponse("No items", null);
        var srequest = SelectRequest.FromRequest(arequest);
        // The first line sets the apply date and the contact for all lines. A default (unset)
        // InvoiceDate falls back to today.
        var date = items[0].InvoiceDate == default ? DateTime.Today : items[0].InvoiceDate;
        var offerIds = ParseIds(await GetActiveOfferIdsForOrganizationAsync(srequest, items[0].ContactId));
        // Keyed by plan: the summed quantity and the plan's offer. The apply type is fixed to
        // Sales here.
        var quantities = new Dictionary<long, (decimal Quantity, long OfferId)>();
        foreach (var item in items)
            foreach (var plan in await ActivePlansOfItemAsync(srequest, item.ItemId, offerIds, InvoiceApplyType.Sales, date))
                quantities[plan.PlanId] = ((quantities.TryGetValue(plan.PlanId, out var q) ? q.Quantity : 0) + item.Quantity, plan.OfferId);
        WalletPayout payout = null;
        foreach (var pq in quantities)
        {
            var volumes = (await GetPlanVolumeByPlanAsync(SelectRequest.FromRequest(srequest), pq.Key)).Result ?? new List<PlanVolume>();
            var vol = PickSlab(volumes, pq.Value.Quantity);
            if (vol == null) continue;
            var offer = (await GetOffersAsync(SelectRequest.FromRequest(srequest), pq.Value.OfferId)).Result;
            // DiscountType 3 pays OPayoutValue once per plan, and any other type pays PayoutValue
            // per unit. Quantity 10 at PayoutValue 2 gives 20, and a MaxPayout of 15 cuts it to
            // 15. MaxPayout 0 means no cap.
            var value = vol.DiscountType == 3 ? vol.OPayoutValue : pq.Value.Quantity * vol.PayoutValue;
            if (vol.MaxPayout > 0 && value > vol.MaxPayout) value = vol.MaxPayout;
            // The payout object is created for the first plan that reaches a slab, taking its
            // offer, plan and the offer's DiscountItemId (0 when the offer is missing). Later
            // plans only add to PayoutValue. If no plan reaches a slab, the response carries null.
            payout ??= new WalletPayout { ContactId = items[0].ContactId, OfferId = pq.Value.OfferId, ItemId = offer?.DiscountItemId ?? 0, PlanId = pq.Key };
            payout.PayoutValue += value;
        }
        return ActionResponse<WalletPayout>.CreateSuccessResponse("Discounts", payout);
    }

    /// <summary>
    /// True when contacts have already been enrolled in the offer from its tags (rows that are not
    /// manual contacts): the callers then refuse to change the tags or the stage. On a stage change
    /// only the active enrolments count.
    /// </summary>
    public async Task<bool> GetOfferIncludedTagsAsync(SelectRequest request, long OfferId, bool isstagechange = false)
    {
        // COALESCE counts a null ismanualcontact as false, so rows without the flag count as tag
        // enrolments. Without isstagechange, rows of every status are counted.
        var sql = "SELECT COUNT(*) FROM galmeliotransact_offercontacts WHERE offerid = @offerid AND NOT COALESCE(ismanualcontact, false)"
            + (isstagechange ? " AND statusid = @statusid" : "");
        // statusid is bound in both cases, but only the stage-change text refers to it.
        var dt = await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("offerid", OfferId), new Parameter("statusid", (int)RowStatus.Active) });
        // COUNT(*) always returns exactly one row, so Rows[0] exists, and any positive count gives
        // true.
        return Convert.ToInt64(dt.Rows[0][0]) > 0;
    }

    public async Task<SelectResponse> GetDMSVolumeAsync(SelectRequest request, long contactid)
    {
        // Sums quantity and row total of every invoice line per item for the contact, across all
        // invoice types and dates. The DataTable is returned in an untyped SelectResponse.
        var sql = "SELECT ii.itemid, SUM(ii.quantity) AS quantity, SUM(ii.rowtotal) AS amount FROM galmeliotransact_invoiceitems ii"
            + " INNER JOIN galmeliotransact_invoices i ON i.invoiceid = ii.invoiceid WHERE i.contactid = @contactid GROUP BY ii.itemid";
        return new SelectResponse { Result = await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("contactid", contactid) }) };
    }

    //Offer Contact
    public async Task<ActionResponse<OfferContact>> SaveOfferContactAsync(ActionRequest request, Requests.OfferContact obj)
    {
        // The commit and rollback below run only when requestTrans.StartedLocal is set, so a
        // transaction the caller already holds is left for the caller to end.
        using var requestTrans = await request.BeginTransactionAsync();
        SelectRequest selectRequest = SelectRequest.FromRequest(request);
        OffersContactEntity entity;
        // An OfferContactId of 0 creates a new entity marked __IsNewEntity. Any other id loads the
        // stored entity, and its fields are then overwritten.
        if (obj.OfferContactId == 0)
        {
            entity = new OffersContactEntity();
            entity.__IsNewEntity = true;
        }
        else
            entity = await _repository.GetAsync<OffersContactEntity>(selectRequest, obj.OfferContactId);
        // Each listed field is assigned from obj on both paths, so an update writes the request's
        // values over the stored ones instead of merging with them.
        entity.OrganizationId = obj.OrganizationId;
        entity.OfferId = obj.OfferId;
        entity.FromDate = obj.FromDate;
        entity.ToDate = obj.ToDate;
        entity.AdditionalAmount = obj.AdditionalAmount;
        entity.AdditionalNotes = obj.AdditionalNotes;
        entity.IsManualContact = obj.IsManualContact;
        entity.AgreementStartDate = obj.AgreementStartDate;
        entity.agreementenddate = obj.AgreementEndDate;
        entity.InstalledAppId = obj.InstalledAppId;
        entity.PreviousTag = obj.PreviousTagId;
        entity.CurrentTag = obj.CurrentTag;
        // A StatusId of 0 leaves entity.statusid unchanged.
        if (obj.StatusId != 0) entity.statusid = (int)obj.StatusId;
        await _repository.SaveAsync(request, entity);
        // An __Id that is still 0 after SaveAsync counts as a failed save. The local transaction
        // is rolled back and error code "1" is returned.
        if (entity.__Id == 0)
        {
            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
            return ActionResponse<OfferContact>.CreateErrorResponse("1", "Offer contact save failed");
        }
        // The row is read back as an OfferContact Info before the commit, on the same request, so
        // the response shows what was stored.
        var info = await GetOfferContactAsync(selectRequest, entity.__Id);
        if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
        return ActionResponse<OfferContact>.CreateSuccessResponse("Offer contact saved successfully", info.Result);
    }

    public async Task<SelectResponse<OfferContact>> GetOfferContactAsync(SelectRequest selectRequest, long ContactId, long OfferId)
    {
        // ContactId is matched on the OrganizationId column, and both conditions must hold.
        return await base.GetSingleAsync<OfferContact>(Filtered(selectRequest, (OfferContact.Property.OrganizationId.ToString(), ContactId), (OfferContact.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<SelectResponse<OfferContact>> GetOfferContactAsync(SelectRequest selectRequest, long OfferContactId)
    {
        // Looks up the enrolment by its own key; SaveOfferContactAsync uses this to read back a
        // saved row.
        return await base.GetSingleAsync<OfferContact>(Filtered(selectRequest, (OfferContact.Property.OfferContactId.ToString(), OfferContactId)));
    }

    public async Task<SelectResponse<List<OfferContact>>> GetOfferContactsAsync(SelectRequest selectRequest, long OfferId)
    {
        // Returns every enrolment of the offer regardless of status.
        // AllocateAllTenantWalletsToOfferAsyncAsync runs a wallet for each of them.
        return await base.GetListAsync<OfferContact>(Filtered(selectRequest, (OfferContact.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<SelectResponse<List<OfferContact>>> GetOfferContactListAsync(SelectRequest request, long OfferId, long StatusId)
    {
        // StatusId is compared as given, so callers pass the numeric RowStatus value.
        return await base.GetListAsync<OfferContact>(Filtered(request, (OfferContact.Property.OfferId.ToString(), OfferId), (OfferContact.Property.StatusId.ToString(), StatusId)));
    }

    public async Task<SelectResponse<List<OfferContact>>> GetOfferContactsByContactIdAsync(SelectRequest selectRequest, long ContactId)
    {
        // Returns the contact's enrolments across all offers.
        return await base.GetListAsync<OfferContact>(Filtered(selectRequest, (OfferContact.Property.OrganizationId.ToString(), ContactId)));
    }

    /// <summary>
    /// Enrols in the offer, for the offer's dates, every contact of the tenant that carries a tag
    /// (or a child tag) of each '&amp;'-separated group of IncludedTags and none of ExcludedTags
    /// (ids separated by '|' or ','), as the campaign rule providers select them; contacts already
    /// enrolled keep their row.
    /// </summary>
    public async Task<ActionResponse> RefreshContactsAsync(ActionRequest request, long OfferId, string IncludedTags, string ExcludedTags)
    {
        var selectRequest = SelectRequest.FromRequest(request);
        var offer = (await GetOffersAsync(selectRequest, OfferId)).Result;
        // An unknown offer is an error.
        if (offer == null) return ActionResponse.CreateErrorResponse("417", "Offer not found");
        // IncludedTags is split on '&' into groups, and TagIds parses each group; groups left
        // empty are dropped. A contact must match every group and any tag within a group. "3|4&9"
        // gives [3,4] and [9]: a contact tagged 4 and 9 is enrolled, one tagged only 3 is not.
        var groups = (IncludedTags ?? "").Split('&').Select(TagIds).Where(g => g.Length > 0).ToList();
        // With no usable included tags, nothing is inserted, and the result is still a success.
        if (groups.Count == 0) return ActionResponse.CreateSuccessResponse("No included tags", null);
        // {0} becomes the parameter name. The subquery yields refids of items tagged with an id in
        // the array, or with a tag whose parent is in it. COALESCE keeps nulls out because a NULL
        // in a NOT IN list would make the exclusion test unknown for every contact, so none would
        // be inserted.
        const string tagged = "SELECT COALESCE(refid, 0) FROM unibasecmn_tagitems WHERE tagid = ANY(@{0}) OR tagid IN (SELECT tagid FROM unibasecmn_tagparents WHERE parentid = ANY(@{0}))";
        // A null ToDate is sent as DBNull so the row gets a null todate, and tenantid falls back
        // to 0 when the request has no identity.
        var parameters = new List<Parameter> {
            new Parameter("offerid", OfferId), new Parameter("fromdate", offer.FromDate), new Parameter("todate", (object)offer.ToDate ?? DBNull.Value),
            new Parameter("statusid", (int)RowStatus.Active), new Parameter("tenantid", request.Identity?.TenantId ?? 0), new Parameter("excluded", TagIds(ExcludedTags)) };
        // New rows copy the offer's dates, are marked not manual and Active, and are limited to
        // contacts of the request's tenant.
        var sql = "INSERT INTO galmeliotransact_offercontacts (organizationid, offerid, fromdate, todate, ismanualcontact, statusid, tenantid, createddate)"
            + " SELECT c.contactid, @offerid, @fromdate, @todate, false, @statusid, @tenantid, now() FROM galmeliocrm_contacts c WHERE c.tenantid = @tenantid";
        for (int i = 0; i < groups.Count; i++)
        {
            // Each group adds its own IN subquery under the parameter includedN, so the SQL grows
            // by one condition per group.
            sql += " AND c.contactid IN (" + string.Format(tagged, "included" + i) + ")";
            parameters.Add(new Parameter("included" + i, groups[i]));
        }
        // Contacts tagged with any excluded tag or its children are left out, and an empty
        // excluded array excludes nobody. NOT EXISTS skips contacts that already have any row for
        // the offer, whatever its status, so a rerun adds only new contacts.
        sql += " AND c.contactid NOT IN (" + string.Format(tagged, "excluded") + ")"
            + " AND NOT EXISTS (SELECT 1 FROM galmeliotransact_offercontacts oc WHERE oc.offerid = @offerid AND oc.organizationid = c.contactid)";
        // ExecuteAsync's return value is reported as the number of contacts added.
        var count = await ExecuteAsync(request, sql, parameters);
        return ActionResponse.CreateSuccessResponse(count + " contacts added", null);
    }

    /// <summary>
    /// Splits on '|', ',' and '&amp;', trims, and keeps only parts that parse as long. Null gives
    /// an empty array. It parses one included group at a time and the whole excluded list.
    /// </summary>
    private static long[] TagIds(string tags) =>
        (tags ?? "").Split(new[] { '|', ',', '&' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(v => long.TryParse(v, out _)).Select(long.Parse).ToArray();

    public async Task<ActionResponse<OfferContact>> RefreshAllOfferContactsAsync(ActionRequest request, long OfferId)
    {
        // The offer's stored IncludedTags and ExcludedTags drive the refresh.
        var offer = (await GetOffersAsync(SelectRequest.FromRequest(request), OfferId)).Result;
        if (offer == null) return ActionResponse<OfferContact>.CreateErrorResponse("417", "Offer not found");
        var res = await RefreshContactsAsync(request, OfferId, offer.IncludedTags, offer.ExcludedTags);
        // A failure becomes a typed 417 error carrying the same message, and a success carries no
        // payload.
        return res.Status == ResponseStatus.Failure ? ActionResponse<OfferContact>.CreateErrorResponse("417", res.Message) : ActionResponse<OfferContact>.CreateSuccessResponse(res.Message, null);
    }

    /// <summary>
    /// Forwards unchanged to RefreshAllOfferContactsAsync.
    /// </summary>
    public Task<ActionResponse<OfferContact>> RefreshingAllOfferContactsAsync(ActionRequest request, long OfferId) => RefreshAllOfferContactsAsync(request, OfferId);

    /// <summary>
    /// Selects the offers the scheduled refreshes loop over: those flagged RefreshContacts that
    /// have not yet ended.
    /// </summary>
    private async Task<List<Offer>> RunningOffersAsync(ActionRequest request)
    {
        var sreq = SelectRequest.FromRequest(request);
        // The flag is combined with the caller's filter, so the caller's own conditions still
        // apply.
        sreq.Filter(sreq.Filter() & Exp.Eq(Offer.Property.RefreshContacts.ToString(), true));
        // The end test runs in memory after the read, with the same open-end rules as the
        // active-offer SQL. Only the end date is tested here.
        return ((await GetOffersAsync(sreq)).Result ?? new List<Offer>()).Where(o => o.ToDate == null || o.IsEndDateUndefined || o.ToDate >= DateTime.Today).ToList();
    }

    public async Task<ActionResponse> RefreshAllTenantContactsAsync(ActionRequest request, long OfferId, string OfferName)
    {
        var res = await RefreshAllOfferContactsAsync(request, OfferId);
        // The offer name is prefixed to the message on both outcomes, so tenant-wide runs can tell
        // the offers apart.
        return res.Status == ResponseStatus.Failure ? ActionResponse.CreateErrorResponse("417", OfferName + ": " + res.Message) : ActionResponse.CreateSuccessResponse(OfferName + ": " + res.Message, null);
    }

    /// <summary>
    /// Forwards unchanged to RefreshAllTenantContactsAsync.
    /// </summary>
    public Task<ActionResponse> RefreshAllTenantOfferContactsAsync(ActionRequest request, long OfferId, string OfferName) => RefreshAllTenantContactsAsync(request, OfferId, OfferName);

    public async Task<ActionResponse> RefreshRTSOfferContactsAsync(ActionRequest request)
    {
        // Offers are refreshed one at a time, each with its own stored tags. The final response is
        // success.
        foreach (var offer in await RunningOffersAsync(request))
            await RefreshContactsAsync(request, offer.OfferId, offer.IncludedTags, offer.ExcludedTags);
        return ActionResponse.CreateSuccessResponse("Offer contacts refreshed", null);
    }

    /// <summary>
    /// Forwards unchanged to RefreshRTSOfferContactsAsync.
    /// </summary>
    public Task<ActionResponse> RefreshAllRTSOfferContactsAsync(ActionRequest request) => RefreshRTSOfferContactsAsync(request);

    /// <summary>Closes the organization's enrolment in the other offers of the offer group, keeping the given offer.</summary>
    public async Task<ActionResponse<OfferContact>> ExcludeofferMBCMCCMTCAsync(ActionRequest request, long organizationid, long offerid, long offergroupid)
    {
        // The other enrolments in the group are set Inactive and their todate is set to today. The
        // kept offer's row and enrolments in other groups are untouched. Rows that are already
        // inactive match too, so the count includes them.
        var sql = "UPDATE galmeliotransact_offercontacts SET statusid = @statusid, todate = @today WHERE organizationid = @organizationid AND offerid <> @offerid"
            + " AND offerid IN (SELECT offerid FROM galmeliotransact_offers WHERE offergroupid = @offergroupid)";
        var count = await ExecuteAsync(request, sql, new List<Parameter> { new Parameter("statusid", (int)RowStatus.Inactive), new Parameter("today", DateTime.Today), new Parameter("organizationid", organizationid), new Parameter("offerid", offerid), new Parameter("offergroupid", offergroupid) });
        return ActionResponse<OfferContact>.CreateSuccessResponse(count + " offer contacts excluded", null);
    }

    //Plans
    public async Task<SelectResponse<Plan>> GetPlanAsync(SelectRequest request, long PlanId)
    {
        // Reads one plan by id, and UpdatePlanStatusAsync and ChangeOfferPlanStatusAsync use it to
        // read the current or new status.
        return await base.GetSingleAsync<Plan>(Filtered(request, (Plan.Property.PlanId.ToString(), PlanId)));
    }

    public async Task<SelectResponse<List<Plan>>> GetPlansAsync(SelectRequest request, long OfferId)
    {
        // Returns plans of every status; GenerateWalletsAsyncAsync skips the inactive ones itself.
        return await base.GetListAsync<Plan>(Filtered(request, (Plan.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<ActionResponse<Plan>> ChangeOfferPlanStatusAsync(ActionRequest request, long planid, RowStatus status)
    {
        // The status is written with raw SQL, and the plan is then read back so the response shows
        // the stored status.
        await ExecuteAsync(request, "UPDATE galmeliotransact_plans SET statusid = @statusid WHERE planid = @planid", new List<Parameter> { new Parameter("statusid", (int)status), new Parameter("planid", planid) });
        var plan = await GetPlanAsync(SelectRequest.FromRequest(request), planid);
        return ActionResponse<Plan>.CreateSuccessResponse("Plan status changed", plan.Result);
    }

    public async Task<ActionResponse<Plan>> updateofferplanstatusAsync(ActionRequest request, long offerId, int planstatus)
    {
        // Updates every plan of the offer at once. planstatus is written as given.
        await ExecuteAsync(request, "UPDATE galmeliotransact_plans SET statusid = @statusid WHERE offerid = @offerid", new List<Parameter> { new Parameter("statusid", planstatus), new Parameter("offerid", offerId) });
        return ActionResponse<Plan>.CreateSuccessResponse("Plan status changed", null);
    }

    /// <summary>Switches the plan between active and inactive.</summary>
    public async Task<ActionResponse<Plan>> UpdatePlanStatusAsync(ActionRequest request, long PlanId)
    {
        var plan = (await GetPlanAsync(SelectRequest.FromRequest(request), PlanId)).Result;
        if (plan == null) return ActionResponse<Plan>.CreateErrorResponse("417", "Plan not found");
        // Active becomes Inactive, and every other status becomes Active.
        return await ChangeOfferPlanStatusAsync(request, PlanId, plan.StatusId == (int)RowStatus.Active ? RowStatus.Inactive : RowStatus.Active);
    }

    public async Task<SelectResponse<List<PlanItem>>> GetAllPlanItemsAsync(SelectRequest request, long PlanId)
    {
        // Lists the items of one plan through Filtered.
        return await base.GetListAsync<PlanItem>(Filtered(request, (PlanItem.Property.PlanId.ToString(), PlanId)));
    }

    public async Task<SelectResponse<List<PlanItem>>> GetPlanItemsByOfferAsync(SelectRequest request, long OfferId)
    {
        // Lists the plan items of all plans of the offer through their OfferId column.
        return await base.GetListAsync<PlanItem>(Filtered(request, (PlanItem.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<SelectResponse<List<PlanItem>>> GetPlanItemsForOrganizationAsync(SelectRequest request, long OrganizationId, string term)
    {
        // The offers come from the organization's running enrolments, and none gives an empty list
        // without a query.
        var ids = ParseIds(await GetActiveOfferIdsForOrganizationAsync(request, OrganizationId));
        if (ids.Count == 0) return new SelectResponse<List<PlanItem>> { Result = new List<PlanItem>() };
        var exp = request.Filter() & Exp.In(PlanItem.Property.OfferId.ToString(), ids.Cast<object>().ToArray());
        // term is wrapped in % for LIKE, so it matches anywhere in the item name, and % or _
        // inside term act as wildcards.
        if (!string.IsNullOrEmpty(term)) exp = exp & Exp.Like(PlanItem.Property.ItemName.ToString(), "%" + term + "%");
        return await base.GetListAsync<PlanItem>(SelectRequest.FromRequest(request).Filter(exp));
    }

    public async Task<SelectResponse<PlanItem>> GetPlanItemAsync(SelectRequest request, long PlanId, long ItemId)
    {
        // Both conditions must hold, picking the item's row within one plan.
        return await base.GetSingleAsync<PlanItem>(Filtered(request, (PlanItem.Property.PlanId.ToString(), PlanId), (PlanItem.Property.ItemId.ToString(), ItemId)));
    }

    public async Task<SelectResponse<PlanItem>> GetPlanByItemIdAsync(SelectRequest request, long ItemId)
    {
        // Returns a PlanItem row for the item taken from any plan, not a Plan.
        return await base.GetSingleAsync<PlanItem>(Filtered(request, (PlanItem.Property.ItemId.ToString(), ItemId)));
    }

    public async Task<SelectResponse<List<PlanVolume>>> GetPlanVolumeByOfferAsync(SelectRequest request, long OfferId)
    {
        // Returns the slabs of every plan of the offer through their OfferId column.
        return await base.GetListAsync<PlanVolume>(Filtered(request, (PlanVolume.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<SelectResponse<List<PlanVolume>>> GetPlanVolumeByPlanAsync(SelectRequest request, long PlanId)
    {
        // Returns every slab of the plan in the provider's order. PickSlab does its own ordering,
        // so the order here does not affect which slab is chosen.
        return await base.GetListAsync<PlanVolume>(Filtered(request, (PlanVolume.Property.PlanId.ToString(), PlanId)));
    }

    /// <summary>
    /// The same read as GetPlanVolumeByPlanAsync, because a plan's incentives are its volume slabs.
    /// </summary>
    public Task<SelectResponse<List<PlanVolume>>> GetAllPlanIncentivesAsync(SelectRequest request, long PlanId) => GetPlanVolumeByPlanAsync(request, PlanId);

    public async Task<SelectResponse<List<ItemVolumePayout>>> GetItemVolumePayoutByOfferAsync(SelectRequest request, long OfferId)
    {
        // Returns the payouts of every slab of the offer; GetIsOffersAvailable_SubscriptionAsync
        // scans them for IsFoC.
        return await base.GetListAsync<ItemVolumePayout>(Filtered(request, (ItemVolumePayout.Property.OfferId.ToString(), OfferId)));
    }

    public async Task<SelectResponse<List<ItemVolumePayout>>> GetItemVolumePayoutsAsync(SelectRequest request, long PlanVolumeId)
    {
        // Returns the payouts of one slab; the related-offers read attaches them to the chosen
        // slab.
        return await base.GetListAsync<ItemVolumePayout>(Filtered(request, (ItemVolumePayout.Property.PlanVolumeId.ToString(), PlanVolumeId)));
    }

    /// <summary>Coupon values of the running offers whose plans hold the item on the goods-receipt date, with each slab's lucky share.</summary>
    public async Task<List<CouponOffer>> GetCouponItemsAsync(SelectRequest request, long itemid, DateTime grndate)
    {
        // The LEFT JOIN keeps plans with no slab as one row with null slab columns, and a plan
        // with several slabs gives one row per slab. Only the item and the offer's dates filter
        // the rows.
        var sql = "SELECT o.offerid, o.offername, p.planid, p.planname, pi.itemid, pv.planvolumeid, pv.payoutvalue AS basevalue, pv.payoutpercent AS discount, pv.opayoutvalue AS luckyvalue, pv.opayoutpercent AS luckypercent"
            + " FROM galmeliotransact_planitems pi INNER JOIN galmeliotransact_plans p ON p.planid = pi.planid"
            + " INNER JOIN galmeliotransact_offers o ON o.offerid = p.offerid LEFT JOIN galmeliotransact_planvolumes pv ON pv.planid = p.planid"
            + " WHERE pi.itemid = @itemid AND o.fromdate <= @grndate AND (o.todate IS NULL OR o.todate >= @grndate)";
        // grndate.Date drops the time, so an offer ending on the receipt day still matches.
        var dt = await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("itemid", itemid), new Parameter("grndate", grndate.Date) });
        // The loop below pairs offers[i] with dt.Rows[i] by index.
        var offers = RowMapper.MapAll<CouponOffer>(dt);
        // The slab's lucky share: OPayoutPercent of the serials take OPayoutValue more (none for a plan without a slab).
        for (int i = 0; i < offers.Count; i++)
            offers[i].Randomvalues = dt.Rows[i]["luckypercent"] is DBNull ? new List<Randomvalue>() : new List<Randomvalue> { new Randomvalue { PlanVolumeId = offers[i].PlanVolumeId, Value = Convert.ToDecimal(dt.Rows[i]["luckyvalue"]), Percentage = Convert.ToDecimal(dt.Rows[i]["luckypercent"]) } };
        // Each CouponOffer carries zero or one lucky share.
        return offers;
    }

    //Tab scheme
    public async Task<SelectResponse<List<TabSchemeContact>>> GetTabSchemeContactsAsync(SelectRequest selectRequest, long OfferId, long ContactId)
    {
        // Both the offer and the contact must match.
        return await base.GetListAsync<TabSchemeContact>(Filtered(selectRequest, (TabSchemeContact.Property.OfferId.ToString(), OfferId), (TabSchemeContact.Property.ContactId.ToString(), ContactId)));
    }

    /// <summary>
    /// Forwards unchanged to GetTabSchemeContactsAsync.
    /// </summary>
    public Task<SelectResponse<List<TabSchemeContact>>> edittabschemecontactAsync(SelectRequest request, long offerid, long contactid) => GetTabSchemeContactsAsync(request, offerid, contactid);

    /// <summary>Writes the actual and display targets of each row (TabSchemeContactId, ActualTarget, DisplayTarget).</summary>
    public async Task<ActionResponse<List<TabSchemeContact>>> SaveTabSchemeContactAsync(ActionRequest request, List<ExpandoObject> obj)
    {
        // Each ExpandoObject is read as a dictionary of its members.
        foreach (IDictionary<string, object> row in obj ?? new List<ExpandoObject>())
        {
            // Keys are matched case-insensitively, so "actualtarget" and "ActualTarget" both work.
            // A missing key gives null.
            var get = (string key) => row.FirstOrDefault(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
            // A missing or empty target becomes "0" before Convert.ToDecimal. A missing
            // TabSchemeContactId arrives at Convert.ToInt64 as an empty string and throws
            // FormatException, by which time the earlier rows have already been sent.
            await ExecuteAsync(request, "UPDATE galmeliotransact_tabschemecontactdetails SET actualtarget = @actualtarget, displaytarget = @displaytarget WHERE tabschemecontactid = @id",
                new List<Parameter> { new Parameter("actualtarget", Convert.ToDecimal(Convert.ToString(get("ActualTarget")) is { Length: > 0 } a ? a : "0")), new Parameter("displaytarget", Convert.ToDecimal(Convert.ToString(get("DisplayTarget")) is { Length: > 0 } d ? d : "0")), new Parameter("id", Convert.ToInt64(Convert.ToString(get("TabSchemeContactId")))) });
        }
        // The saved rows are not read back, so the payload is null.
        return ActionResponse<List<TabSchemeContact>>.CreateSuccessResponse("Tab scheme contacts saved", null);
    }

    /// <summary>Creates a tab-scheme row for every enrolled contact and plan volume of the offer that has none.</summary>
    public async Task<ActionResponse> RefreshTabSchemeContactsAsync(ActionRequest request, long OfferId)
    {
        // Inserts one row per enrolment and slab of every plan of the offer, with both targets
        // starting at the slab's Volume. Pairs of slab and contact that already have a row are
        // skipped, so a rerun only fills the gaps.
        var sql = "INSERT INTO galmeliotransact_tabschemecontactdetails (planvolumeid, planid, offerid, contactid, actualtarget, displaytarget, tenantid, createddate)"
            + " SELECT pv.planvolumeid, pv.planid, @offerid, oc.organizationid, pv.volume, pv.volume, @tenantid, now() FROM galmeliotransact_offercontacts oc"
            + " INNER JOIN galmeliotransact_plans p ON p.offerid = oc.offerid INNER JOIN galmeliotransact_planvolumes pv ON pv.planid = p.planid"
            + " WHERE oc.offerid = @offerid AND NOT EXISTS (SELECT 1 FROM galmeliotransact_tabschemecontactdetails t WHERE t.planvolumeid = pv.planvolumeid AND t.contactid = oc.organizationid)";
        // tenantid falls back to 0 when the request has no identity.
        var count = await ExecuteAsync(request, sql, new List<Parameter> { new Parameter("offerid", OfferId), new Parameter("tenantid", request.Identity?.TenantId ?? 0) });
        return ActionResponse.CreateSuccessResponse(count + " tab scheme contacts added", null);
    }

    /// <summary>
    /// Forwards unchanged to RefreshTabSchemeContactsAsync.
    /// </summary>
    public Task<ActionResponse> TabSchemeDataAsync(ActionRequest request, long offerid) => RefreshTabSchemeContactsAsync(request, offerid);

    /// <summary>
    /// Forwards unchanged to RefreshTabSchemeContactsAsync.
    /// </summary>
    public Task<ActionResponse> GenerateTabSchemeAsyncAsync(ActionRequest request, long OfferId) => RefreshTabSchemeContactsAsync(request, OfferId);

    /// <summary>Per contact and plan volume of the offer: the target and the quantity sold on the plan's items in the offer's dates.</summary>
    public async Task<ActionResponse> TabSchemeAchievementDetailsAsync(ActionRequest request, long offerid)
    {
        // The sum covers every invoice line of the row's plan and contact, with no date or
        // invoice-type condition in the query. Each slab row of a plan shows the same plan-wide
        // total: 30 sold against slabs 10 and 25 shows 30 on both. The LEFT JOIN and COALESCE give
        // 0 when nothing was sold.
        var sql = "SELECT t.contactid, t.planvolumeid, t.actualtarget, t.displaytarget, COALESCE(SUM(ii.quantity), 0) AS achieved"
            + " FROM galmeliotransact_tabschemecontactdetails t INNER JOIN galmeliotransact_offers o ON o.offerid = t.offerid"
            + " LEFT JOIN galmeliotransact_invoiceitems ii ON ii.planid = t.planid AND ii.contactid = t.contactid"
            + " WHERE t.offerid = @offerid GROUP BY t.contactid, t.planvolumeid, t.actualtarget, t.displaytarget";
        var dt = await GetDataTableAsync(request, sql, new List<Parameter> { new Parameter("offerid", offerid) });
        // The DataTable is returned as the response payload.
        return ActionResponse.CreateSuccessResponse("Tab scheme achievement", dt);
    }

    public async Task<SelectResponse<decimal>> GettabschemedataAsync(SelectRequest request, long planid)
    {
        var dt = await GetDataTableAsync(request, "SELECT COALESCE(SUM(actualtarget), 0) FROM galmeliotransact_tabschemecontactdetails WHERE planid = @planid", new List<Parameter> { new Parameter("planid", planid) });
        // Sums actualtarget over every contact and slab of the plan. COALESCE gives 0 when there
        // are no rows to sum, and the row-count check returns 0 if the table comes back empty.
        return new SelectResponse<decimal> { Result = dt.Rows.Count == 0 ? 0 : Convert.ToDecimal(dt.Rows[0][0]) };
    }

    //Wallets
    /// <summary>
    /// Saves (or updates) the contact's wallet for the offer: each active plan's net quantity (its
    /// sales lines less its return lines) picks the plan's slab; a slab pays PayoutValue a unit,
    /// PayoutPercent of the net amount, or OPayoutValue once, capped at MaxPayout.
    /// </summary>
    public async Task<ActionResponse> GenerateWalletsAsyncAsync(ActionRequest request, long OfferId, long ContactId)
    {
        var offer = (await GetOffersAsync(SelectRequest.FromRequest(request), OfferId)).Result;
        // An unknown offer stops the run before any invoice read.
        if (offer == null) return ActionResponse.CreateErrorResponse("417", "Offer not found");
        // Sales and returns are read separately, and each is already limited to lines whose plan
        // belongs to the offer.
        var sales = (await GetInvoiceItemsForOfferAsync(SelectRequest.FromRequest(request), OfferId, InvoiceType.Sales, ContactId)).Result ?? new List<InvoiceItem>();
        var returns = (await GetInvoiceItemsForOfferAsync(SelectRequest.FromRequest(request), OfferId, InvoiceType.SalesReturn, ContactId)).Result ?? new List<InvoiceItem>();
        decimal walletAmount = 0;
        var payouts = new List<Galmelio.Transact.Wallets.Requests.WalletPayout>();
        foreach (var plan in (await GetPlansAsync(SelectRequest.FromRequest(request), OfferId)).Result ?? new List<Plan>())
        {
            // Inactive plans earn nothing even when they have invoiced lines.
            if (plan.StatusId != (int)RowStatus.Active) continue;
            var planSales = sales.Where(i => i.PlanId == plan.PlanId).ToList();
            var planReturns = returns.Where(i => i.PlanId == plan.PlanId).ToList();
            // Net values per plan: 50 sold and 8 returned give 42, and a net of 0 skips the plan.
            // A negative net finds a slab only if one has a Volume at or below it.
            decimal quantity = planSales.Sum(i => i.Quantity) - planReturns.Sum(i => i.Quantity);
            decimal amount = planSales.Sum(i => i.RowTotal) - planReturns.Sum(i => i.RowTotal);
            if (quantity == 0) continue;
            // The plan's slab is chosen from its net quantity.
            var vol = PickSlab((await GetPlanVolumeByPlanAsync(SelectRequest.FromRequest(request), plan.PlanId)).Result, quantity);
            if (vol == null) continue;
            // Type 1 pays units × PayoutValue, type 2 pays PayoutPercent of the net amount, type 3
            // pays OPayoutValue once, and other types pay 0. For example, 42 units at PayoutValue
            // 5 give 210, which a MaxPayout of 200 cuts to 200. A MaxPayout of 0 means no cap.
            decimal planAmount = vol.DiscountType == 1 ? quantity * vol.PayoutValue : vol.DiscountType == 2 ? amount * vol.PayoutPercent / 100 : vol.DiscountType == 3 ? vol.OPayoutValue : 0;
            if (vol.MaxPayout > 0 && planAmount > vol.MaxPayout) planAmount = vol.MaxPayout;
            // Zero results add no payout line.
            if (planAmount == 0) continue;
            walletAmount += planAmount;
            payouts.Add(new Galmelio.Transact.Wallets.Requests.WalletPayout { PlanId = plan.PlanId, WalletValue = planAmount, StatusId = (int)RowStatus.Active });
        }
        var walletReq = SelectRequest.FromRequest(request);
        // The existing wallet is found by the offer's VersionGuid and the contact, so each rerun
        // updates one wallet per contact and offer version instead of adding another.
        walletReq.Filter(Exp.Eq(Wallet.Property.RefGuid.ToString(), offer.VersionGuid) & Exp.Eq(Wallet.Property.ContactId.ToString(), ContactId));
        var wallet = (await base.GetSingleAsync<Wallet>(walletReq)).Result;
        // With no earnings and no wallet, nothing is written. With no earnings but an existing
        // wallet, the wallet is saved again at 0.
        if (walletAmount == 0 && wallet == null) return ActionResponse.CreateSuccessResponse("No wallet amount for the contact", null);
        // WalletSeriesId is used when set, otherwise SeriesId. When both are 0 the run ends with
        // an error before any write.
        var seriesId = offer.WalletSeriesId == 0 ? offer.SeriesId : offer.WalletSeriesId;
        if (seriesId == 0) return ActionResponse.CreateErrorResponse("417", "Wallet Series Is Required");
        // The wallet manager is resolved from the container on each call.
        var walletManager = DependencyConfig.Resolve<Galmelio.Transact.Wallets.Managers.IWalletManager>();
        // An existing wallet keeps its id and number. RefDate is the offer's end date, or today
        // for an open offer, and a PointValue of 0 is stored as 1.
        var saved = await walletManager.SaveWalletAsync(request, new Galmelio.Transact.Wallets.Requests.Wallet
        {
            WalletId = wallet?.WalletId ?? 0,
            WalletNo = wallet?.WalletNo ?? "",
            ContactId = ContactId,
            WalletTypeId = (int)Galmelio.Transact.Wallets.Enums.WalletType.CreditNote,
            WalletStatusId = (int)Galmelio.Transact.Wallets.Enums.WalletStatus.Active,
            SystemStatusId = (int)RowStatus.Active,
            IsSystemGenerated = true,
            LobId = offer.LobId,
            RefGuid = offer.VersionGuid,
            RefDate = offer.ToDate ?? DateTime.Today,
            WalletDate = offer.WalletDate,
            LedgerId = offer.LedgerId,
            PointValue = offer.PointValue == 0 ? 1 : offer.PointValue,
            SeriesId = seriesId,
            WalletValue = walletAmount,
            WalletAssesibleAmount = walletAmount,
            Description = "Credit note for Campaign " + offer.OfferGroupName + " - " + offer.OfferName
        }, false);
        // A failed save or a null result stops before any payouts are written.
        if (saved.Status == ResponseStatus.Failure || saved.Result == null) return ActionResponse.CreateErrorResponse("417", saved.Message);
        // Each plan's payout is linked to the saved wallet's id and saved in turn. The first
        // failure returns an error, with the wallet and the earlier payouts already saved.
        foreach (var payout in payouts)
        {
            payout.WalletId = saved.Result.WalletId;
            var res = await walletManager.SavePayoutAsync(request, payout);
            if (res.Status == ResponseStatus.Failure) return ActionResponse.CreateErrorResponse("417", res.Message);
        }
        return ActionResponse.CreateSuccessResponse("Wallet saved successfully", saved.Result);
    }

    /// <summary>
    /// The document the offer's wallet is paid out with: an invoice of the given type (credit or
    /// debit note) to the wallet's contact for the wallet value, in the offer's credit-note series,
    /// referring to the contact's invoice when there is one.
    /// </summary>
    public async Task<ActionResponse<Invoice>> CreateInvoiceAsync(ActionRequest request, OfferGroup offerGroup, Offer offer, Wallet wallet, long InvoiceId, long InvoiceTypeId)
    {
        // An InvoiceTypeId of 0 is refused before anything is written.
        if (InvoiceTypeId == 0)
            return ActionResponse<Invoice>.CreateErrorResponse("417", "Invalid InvoiceType");
        // An invoice is a journal (its date, series, amount and notes) with the invoice row of the same id.
        var sql = "WITH j AS (INSERT INTO galmeliotransact_journals (journaldate, seriesid, totalamount, contactid, notes, issystemgenerated, tenantid, statusid, createddate)"
            + " VALUES (@invoicedate, @seriesid, @invoiceamount, @organizationid, @description, true, @tenantid, @statusid, now()) RETURNING journalid)"
            + " INSERT INTO galmeliotransact_invoices (invoiceid, invoicetypeid, organizationid, issuedate, assessableamount, refinvoiceid, lobid, systemnotes, tenantid, statusid, createddate)"
            + " SELECT journalid, @invoicetypeid, @organizationid, @invoicedate, @invoiceamount, @refinvoiceid, @lobid, @systemnotes, @tenantid, @statusid, now() FROM j RETURNING invoiceid";
        // The amount is the wallet's WalletValue, the series is the offer's CreditNoteSeriesId,
        // the LOB comes from the group, and the wallet's WalletNo goes into systemnotes. InvoiceId
        // is stored as refinvoiceid.
        var dt = await GetDataTableAsync(request, sql, new List<Parameter> {
            new Parameter("invoicetypeid", InvoiceTypeId), new Parameter("organizationid", wallet.ContactId), new Parameter("invoicedate", DateTime.Today),
            new Parameter("invoiceamount", wallet.WalletValue), new Parameter("refinvoiceid", InvoiceId), new Parameter("seriesid", offer.CreditNoteSeriesId),
            new Parameter("lobid", offerGroup.LobId), new Parameter("description", "Offer-" + offer.OfferId + " " + offer.OfferName), new Parameter("systemnotes", wallet.WalletNo ?? ""),
            new Parameter("tenantid", request.Identity?.TenantId ?? 0), new Parameter("statusid", (int)RowStatus.Active) });
        // RETURNING yields one row holding the new invoice id.
        var invoiceId = Convert.ToInt64(dt.Rows[0][0]);
        var sreq = SelectRequest.FromRequest(request);
        sreq.Filter(Exp.Eq("InvoiceId", invoiceId));
        // The invoice is read back by id. If the read returns nothing, a minimal Invoice with the
        // id, type and organization is returned so the caller still gets the id.
        var invoice = await base.GetSingleAsync<Invoice>(sreq);
        return ActionResponse<Invoice>.CreateSuccessResponse("Invoice saved successfully", invoice.Result ?? new Invoice { InvoiceId = invoiceId, InvoiceTypeId = (int)InvoiceTypeId, OrganizationId = wallet.ContactId });
    }

    public async Task<ActionResponse> AllocateAllTenantWalletsToOfferAsyncAsync(ActionRequest request, string OfferName, long OfferId)
    {
        // Every enrolment of the offer, whatever its status, gets a wallet run.
        var contacts = (await GetOfferContactsAsync(SelectRequest.FromRequest(request), OfferId)).Result ?? new List<OfferContact>();
        foreach (var c in contacts)
        {
            var res = await GenerateWalletsAsyncAsync(request, OfferId, c.OrganizationId);
            // The first failing contact ends the loop, and the wallets of earlier contacts stay
            // saved.
            if (res.Status == ResponseStatus.Failure) return ActionResponse.CreateErrorResponse("417", OfferName + ": " + res.Message);
        }
        return ActionResponse.CreateSuccessResponse(OfferName + ": wallets generated for " + contacts.Count + " contacts", null);
    }

    public async Task<ActionResponse> RefreshOffersWalletsAsync(ActionRequest request)
    {
        // The offers are taken from RunningOffersAsync, so only flagged offers that have not ended
        // are processed.
        foreach (var offer in await RunningOffersAsync(request))
        {
            var res = await AllocateAllTenantWalletsToOfferAsyncAsync(request, offer.OfferName, offer.OfferId);
            // The run stops at the first offer that fails and returns that offer's error.
            if (res.Status == ResponseStatus.Failure) return res;
        }
        return ActionResponse.CreateSuccessResponse("Offer wallets refreshed", null);
    }

    /// <summary>
    /// Forwards unchanged to RefreshOffersWalletsAsync.
    /// </summary>
    public Task<ActionResponse> RefreshAllOffersWalletsAsync(ActionRequest request) => RefreshOffersWalletsAsync(request);

    /// <summary>
    /// Forwards unchanged to RefreshOffersWalletsAsync.
    /// </summary>
    public Task<ActionResponse> RefreshAllTenantsWalletsToOffersAsync(ActionRequest request) => RefreshOffersWalletsAsync(request);

    /// <summary>A free-goods order for the contact with one line per item payout, at no price.</summary>
    public async Task<ActionResponse<Order>> CreateFOCOrderAsync(ActionRequest request, long contactId, long OfferGroupId, long OfferId, List<ItemVolumePayout> itemPayouts)
    {
        // A missing offer does not stop the order: the series and LOB fall back to 0, RefGuid to
        // null, and the description reads "Free goods for ".
        var offer = (await GetOffersAsync(SelectRequest.FromRequest(request), OfferId)).Result;
        var order = new Galmelio.Transact.Orders.Requests.Order
        {
            ContactId = contactId,
            OrderDate = DateTime.Today,
            SeriesId = offer?.OrderSeriesId ?? 0,
            LobId = offer?.LobId ?? 0,
            RefGuid = offer?.VersionGuid,
            Description = "Free goods for " + offer?.OfferName,
            OrderItems = itemPayouts.Select(p => new Galmelio.Transact.Orders.Requests.OrderItem { ItemId = p.ItemId, ItemName = p.ItemName, Quantity = p.Quantity, Description = p.Description }).ToList()
        };
        // Saved through the resolved IOrderManager. The lines carry only item, name, quantity and
        // description, so no price is set here.
        return await DependencyConfig.Resolve<IOrderManager>().SaveOrderAsync(request, order);
    }

    // tag info: the contact's tag rows as JSON text, as the offer contacts post-action reads them back
    public async Task<SelectResponse> GetTagInfoAsync(SelectRequest request, long organizationid)
    {
        // Tag rows are read by refid, the same column RefreshContactsAsync matches contacts on.
        var dt = await GetDataTableAsync(request, "SELECT t.tagid, t.refid FROM unibasecmn_tagitems t WHERE t.refid = @contactid", new List<Parameter> { new Parameter("contactid", organizationid) });
        // ToJson turns the table into a JSON structure and SerializeJson turns that into text, so
        // Result is a string.
        return new SelectResponse { Result = Unibase.Core.Helpers.JsonHelper.SerializeJson(Unibase.Core.Helpers.JsonHelper.ToJson(dt)) };
    }

    public async Task<ActionResponse> SaveAutoassaigntagtocustomerAsync(ActionRequest request, long autoassaignetag, long contactid, object SystemTextJson)
    {
        // Inserts only when the pair is absent, so the count is 1 when the tag was added and 0
        // when the contact already had it.
        var count = await ExecuteAsync(request, "INSERT INTO unibasecmn_tagitems (refid, tagid, tenantid, createddate) SELECT @contactid, @tagid, @tenantid, now()"
            + " WHERE NOT EXISTS (SELECT 1 FROM unibasecmn_tagitems WHERE refid = @contactid AND tagid = @tagid)",
            new List<Parameter> { new Parameter("contactid", contactid), new Parameter("tagid", autoassaignetag), new Parameter("tenantid", request.Identity?.TenantId ?? 0) });
        return ActionResponse.CreateSuccessResponse(count + " tag assigned", null);
    }
}
