/*
 * Computes summary totals for an estimate request and moves estimates whose expiry date has passed
 * into an expired stage. GetTotalsAsync goes through every estimate item. For each item it works
 * out a base quantity, line amount, discount and tax, with tax lookups done through a resolved
 * ITaxManager. It writes the resolved TaxGroupId and TaxTotal back onto the item and adds
 * everything into one OrderTotals result. UpdateEstimtesStageToExpiredAsync calls
 * GetEstimatesPendingExpiryStageAsync to find overdue estimates of one type, looks up the expired
 * stage of a named installed app, and updates each estimate row to that stage.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Estimates.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using System.Linq;
using Unibase.Platform.Helpers;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data.Expressions;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Invoices.Managers;
using System.Linq.Expressions;
using Unibase.Data;
using Unibase.Data.Sql;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.DataSources;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;

namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager 
    {
        public async Task<ActionResponse<OrderTotals>> GetTotalsAsync(ActionRequest arequest, Requests.Estimate obj)
        {
            // The same srequest carries the settings used by every RoundHelper call and every tax
            // lookup below.
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            ITaxManager _taxManager = DependencyConfig.Resolve<ITaxManager>();
            decimal AssessableAmount = 0;
            decimal TotalAmount = 0;
            decimal TotalQty = 0;
            decimal TotalPacks = 0;
            decimal TotalPieces = 0;
            decimal TotalAmountWithDiscount = 0;
            decimal TotalDiscountAmount = 0;
            decimal TotalScrapDiscountAmount = 0;
            decimal TotalTaxAmount = 0;
            for (int i = 0; i < obj.EstimateItems.Count; i++)
            { 
               
                Galmelio.Transact.Estimates.Requests.EstimateItem Item = obj.EstimateItems[i];
                
                decimal PackCount = Item.PackCount;
                decimal PackSize = Item.PackSize;
                // A pack count or size that converts to zero, for example 0.4, is treated as 1 so
                // the quantity products below do not collapse to zero.
                if (Convert.ToInt64(PackCount) == 0)
                    PackCount = 1;
                if (Convert.ToInt64(PackSize) == 0)
                    PackSize = 1;

                decimal Packs = Convert.ToDecimal(Item.Packs);
                int Pieces = Item.Pieces;
                if (string.IsNullOrEmpty(Pieces.ToString()))
                    Pieces = 0;

                // Precedence is ConversionQuantity over UOMQuantity over Quantity, with each
                // override applied only when it is positive.
                decimal Quantity = Item.Quantity;
                if (Item.UOMQuantity > 0)
                {
                   Quantity = Item.UOMQuantity;
                }
                if (Item.ConversionQuantity > 0)
                {
                   Quantity = Item.ConversionQuantity;
                }
  
                decimal BaseQty;
                // An explicit quantity wins. Otherwise it is derived from packs, e.g. PackCount 2,
                // PackSize 6, Packs 3, Pieces 4 without piece pricing gives (2*6)*3 + 4*6 = 60.
                if (Quantity != 0)
                { 
                    BaseQty = Quantity;
                }
                else
                {
                    if (obj.InventoryApplyType == 2)
                    {
                        BaseQty = Packs;
                    }
                    else
                    {
                        if (obj.IsPiecePrice)
                        {
                            BaseQty = PackCount * Packs;

                        }
                        else
                        {
                            BaseQty = ((PackCount * PackSize) * Packs) + (Pieces * PackSize);
                        }

                    }
                }

                Item.Quantity = Item.Quantity;
                // BaseQty is rounded once here, and every amount, discount and total below uses
                // the rounded value.
                BaseQty = RoundHelper.AwayFromZero(srequest, BaseQty);
                // This writes onto the request item itself, so the fallback price stays on obj
                // after the call.
                if (Item.UnitPriceWithOutTax == 0)
                {
                    Item.UnitPriceWithOutTax = Item.UnitPrice;
                }
                // Lines with neither packs nor pieces add nothing to any total and trigger no tax
                // lookup, even if they carry a Quantity.
                if (Packs > 0 || Pieces > 0)
                {
                    decimal Amount;

                    // With both composite and piece pricing, the item's TaxRate is added on top of
                    // price times quantity, and the amount is forced to zero when BaseQty is zero.
                    if (obj.IsCompositePrice && obj.IsPiecePrice)
                    {

                        Amount = (Convert.ToDecimal(Item.UnitPriceWithOutTax) * Convert.ToDecimal(BaseQty)) + Convert.ToDecimal(Item.TaxRate);
                        if (Convert.ToDecimal(BaseQty) == 0)
                            Amount = 0;
                    }
                    else
                        Amount = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPriceWithOutTax);

                    // Both discount forms add up, e.g. Amount 100, BaseQty 10, DiscountValue 1 and
                    // DiscountPercent 5 give 10 + 5 = 15, so amountwithDiscount is 85.
                    decimal discAmt = 0;
                    if (Item.DiscountValue != 0)
                    {
                        discAmt = Item.DiscountValue * Convert.ToDecimal(BaseQty);
                    }
                    if (Item.DiscountPercent != 0)
                    {
                        decimal discPercent = Item.DiscountPercent;
                        discAmt += Convert.ToDecimal(((Amount) * discPercent / 100));
                    }
                    decimal amountwithDiscount = (Convert.ToDecimal(Amount) - Convert.ToDecimal(discAmt));
                    // Only regular lines count toward TotalDiscountAmount. Exchange lines instead
                    // add their absolute discounted amount to TotalScrapDiscountAmount, and their
                    // UnitPrice is made negative on the item.
                    if (!Item.ExchangeDC)
                        TotalDiscountAmount += (Convert.ToDecimal(Amount) - Convert.ToDecimal(amountwithDiscount));
                    if (Item.ExchangeDC)
                    {
                        amountwithDiscount = Math.Abs(Convert.ToDecimal(Amount)) - Convert.ToDecimal(discAmt);
                        TotalScrapDiscountAmount += Math.Abs(Convert.ToDecimal(amountwithDiscount));

                        if (Item.UnitPrice > 0)
                        {
                            Item.UnitPrice = -Item.UnitPrice;
                        }
                    }
                    // if item quantity in piece , use total packs
                    if (Convert.ToDecimal(Pieces) > 0 && Convert.ToDecimal(Item.Packs) > 0)
                    {
                        Packs = Convert.ToDecimal((PackCount * PackSize) / Convert.ToDecimal(Item.Packs) + Convert.ToDecimal(Pieces));
                    }

                    
                    // TotalAmount is rebuilt from quantity times price rather than taken from
                    // Amount, so the composite TaxRate addition never reaches it. Exchange lines
                    // use the now negative UnitPrice and so reduce TotalAmount.
                    decimal ttl_amnt = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPriceWithOutTax);
                    if (Item.ExchangeDC)
                    {
                        ttl_amnt = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPrice);
                    }

                    TotalAmount += Convert.ToDecimal(ttl_amnt);
                    TotalAmountWithDiscount += Convert.ToDecimal(amountwithDiscount);
                    TotalQty += Convert.ToDecimal(BaseQty);
                    TotalPacks += Convert.ToDecimal(Packs);
                    TotalPieces += Convert.ToDecimal(Pieces);


                    // Order type 2 selects purchase tax rules, and every other value selects sales
                    // rules.
                    InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;
                    if (obj.OrderTypeId == 2)
                        invoiceApplyType = InvoiceApplyType.Purchases;
                    SelectResponse<Taxes.Infos.TaxGroup> taxInfo;
                    // With no group on the item and tax calculation enabled, the group is resolved
                    // from item, branch and billing address. Otherwise the item's own TaxGroupId
                    // is looked up as given, including zero.
                    if (Item.TaxGroupId == 0 && obj.IsCalculateTax)
                    {
                        taxInfo = await _taxManager.GetTaxGroupAsync(srequest, invoiceApplyType, Item.ItemId, obj.BranchId,obj.BillingAddressId, obj.CFormNoRequired);
                    }
                    else
                    {
                        taxInfo = await _taxManager.GetTaxGroupAsync(srequest, Item.TaxGroupId);
                    }
                    decimal taxAmount = 0;
                    string strTaxPercents = "";
                    // Exclusive tax is charged on the discounted amount, e.g. 100 with two 9%
                    // components gives 9 + 9 = 18, each component rounded separately.
                    decimal AbleAmount = Amount - discAmt;
                    // These 20 null slots are what the inclusive loop iterates over when no tax
                    // group is found, and the ?? "" check makes it skip them.
                    string[] taxpercentarray = new string[20];
                    if (taxInfo != null)
                    {
                        if (taxInfo.Result != null)
                        {
                            Item.TaxGroupId = taxInfo.Result.TaxGroupId;

                            SelectResponse<List<Taxes.Infos.TaxGroupPercent>> taxPercentList = await _taxManager.GetTaxPercentagesAsync(srequest, taxInfo.Result.TaxGroupId, obj.BranchId);
                            if (AbleAmount != 0)
                            {
                                foreach (Taxes.Infos.TaxGroupPercent percen in taxPercentList.Result)
                                {
                                    decimal tax = ((AbleAmount) * percen.Percentage / 100);
                                    taxAmount += RoundHelper.AwayFromZero(srequest, tax);

                                    // The list is built as "ledger:percent," entries, so splitting
                                    // on commas leaves a trailing empty entry that the inclusive
                                    // loop skips.
                                    strTaxPercents = strTaxPercents + percen.LedgerId + ":" + percen.Percentage + ",";
                                }
                            }
                            // TaxTotal is written back onto the item even when it is zero, for
                            // example when the discounted amount is zero.
                            Item.TaxTotal = taxAmount;

                            string taxPercents = strTaxPercents;
                            if (taxPercentList != null)
                                taxpercentarray = taxPercents.ToString().Split(',');

                        }
                    }

                    // In inclusive mode the exclusive tax figure is discarded, and tax is
                    // extracted from the discounted amount using the summed percentage.
                    if (obj.IsTaxInclusive)
                    {
                        taxAmount = 0;
                        decimal taxRate = 0;
                        for (int j = 0; j < taxpercentarray.Length; j++)
                        {
                            string taxPercent = taxpercentarray[j] ?? "";
                            string[] tax = taxPercent.Split(":");

                            if (taxPercent == "")
                            {
                                continue;
                            }

                            taxRate += Convert.ToDecimal(tax[1]);

                        }

                        // With amountwithDiscount 118 and a combined rate of 18, the assessable
                        // amount is 11800 / 118 = 100 and the tax is 18.
                        decimal assessableAmount = Convert.ToDecimal((Convert.ToDecimal(amountwithDiscount) * 100) / (100 + Convert.ToDecimal(taxRate)));
                        AssessableAmount += RoundHelper.AwayFromZero(srequest, assessableAmount);
                        taxAmount += RoundHelper.AwayFromZero(srequest, Convert.ToDecimal(amountwithDiscount) - Convert.ToDecimal(assessableAmount));
                    }
                    // Tax on exchange lines is computed and stored on the item but left out of
                    // TotalTaxAmount.
                    if (!Item.ExchangeDC)
                    {
                        TotalTaxAmount += taxAmount;
                    }


                }

            }

            // In inclusive mode the assessable base starts from the summed extracted amounts, and
            // in exclusive mode from TotalAmount; both subtract the regular discount.
            decimal asblAmount;
            if (obj.IsTaxInclusive)
            {
                asblAmount = AssessableAmount - TotalDiscountAmount;
            }
            else
            {
                asblAmount = TotalAmount - TotalDiscountAmount;
            }
            decimal NetTotal = TotalAmount - TotalDiscountAmount + TotalTaxAmount;


            if (obj.IsTaxInclusive)
            {
                NetTotal = TotalAmount - TotalDiscountAmount;
            }

            // A non-zero scrap total takes precedence over the inclusive rule for both GrossAmount
            // and AssessableTotal, adding the scrap total back.
            decimal GrossAmount;
            if (TotalScrapDiscountAmount != 0)
            {
                GrossAmount = TotalAmount + TotalScrapDiscountAmount;
            }
            else if (obj.IsTaxInclusive)
            {
                GrossAmount = AssessableAmount + TotalDiscountAmount;
            }
            else
            {
                GrossAmount = TotalAmount;
            }



            decimal AssessableTotal;
            if (TotalScrapDiscountAmount != 0)
            {
                AssessableTotal = asblAmount + TotalScrapDiscountAmount;
            }
            else if (obj.IsTaxInclusive)
            {
                AssessableTotal = asblAmount + TotalDiscountAmount;
            }
            else
            {
                AssessableTotal = asblAmount;
            }
            // From here on, TotalAmount is net of regular discount, and any scrap total is added
            // back to it.
            if (TotalScrapDiscountAmount != 0)
            {
                TotalAmount = (TotalAmount - TotalDiscountAmount) + (TotalScrapDiscountAmount);
            }
            else
			{
                TotalAmount -= TotalDiscountAmount;
            }


           
            // In inclusive mode NetTotal ends up as assessable plus tax plus scrap, so the value
            // set just above only survives when the two are equal.
            if (obj.IsTaxInclusive)
            {
                decimal _netTotal = AssessableAmount + TotalTaxAmount + TotalScrapDiscountAmount;
                if (NetTotal != _netTotal)
                {
                    NetTotal = _netTotal;

                }
            }
            // AssessableAmount in the result is the adjusted AssessableTotal, not the raw
            // inclusive sum.
            var model = new OrderTotals
            {
                TotalAmount = TotalAmount,
                TotalQuantity = TotalQty,
                TotalAmountWithDiscount = TotalAmountWithDiscount,
                TotalPacks = TotalPacks,
                TotalPieces = TotalPieces,
                GrossAmount = GrossAmount,
                TotalDiscount = TotalDiscountAmount,
                TotalScrapDiscountAmount = TotalScrapDiscountAmount,
                AssessableAmount = AssessableTotal,
                TotalTax = TotalTaxAmount,
                NetTotal = NetTotal,
            };

            var bie = new ActionResponse<OrderTotals>
            {
                Result = model
            };
            return bie;
        }
        /// <summary>
        /// Finds estimates of one type whose ExpiryDate is earlier than the current UTC time, added
        /// on top of whatever filter the request already holds.
        /// </summary>
        private async Task<SelectResponse<List<Estimate>>> GetEstimatesPendingExpiryStageAsync(SelectRequest request, int EstimateTypeId)
        {
            Exp exp = request.Filter();
            Exp exp1 = Exp.Eq(Estimate.Property.EstimateTypeId.ToString(), EstimateTypeId);
            exp &= exp1;
            Exp exp2 = Exp.Lt(Estimate.Property.ExpiryDate.ToString(), DateTime.UtcNow);
            exp &= exp2;
           
            // The combined filter is written back onto the passed request object, so it remains
            // there after this call.
            request.Filter(exp);

            return await GetListAsync<Estimate>(request);
            
        }

                /// <summary>
                /// Metadata exposing the method as an action named updateestimtesstagetoexpired
                /// with the single parameter estimatetypeid.
                /// </summary>
                [ActionMethod(
         AppName = "transact",
         PackageName = "galmelio",
         UniqueName = "galmelio_transact_estimates_updateestimtesstagetoexpired",
         ModuleName = "estimates",
         Description = "updateestimtesstagetoexpired",
         MethodName = "updateestimtesstagetoexpired",
         ApiName = " updateestimtesstagetoexpired",
         ParamName1 = "estimatetypeid")]

        public async Task<ActionResponse<List<Estimate>>> UpdateEstimtesStageToExpiredAsync(ActionRequest request,int EstimateTypeId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<List<Estimate>> _EstimateInfo = await GetEstimatesPendingExpiryStageAsync(srequest, EstimateTypeId);
            // When no estimates match, no app or stage lookup is made and a success response with
            // the empty list is returned.
            if (_EstimateInfo.Result.Count != 0)
            {
           
                IStageManager _stagemanager = DependencyConfig.Resolve<IStageManager>();
                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                // The expired stage is looked up under this fixed installed app name, whatever
                // EstimateTypeId was passed.
                string appUniqueName = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";

                SelectResponse<InstalledApp> InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, appUniqueName);

                if (InstalledAppInfo != null && InstalledAppInfo.Result != null)
                { 
                        // The first stage with Expired status for that installed app is awaited
                        // through Result, and its StageId becomes the target for every matched
                        // estimate.
                        Task <SelectResponse<Stage>> stageInfo = _stagemanager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, (int)Unibase.Data.StageStatuses.Expired);
                        long NewStageId = stageInfo.Result.Result.StageId;

                   
                    foreach (Estimate item in _EstimateInfo.Result)
                    {
                        //update new stage                   
                        var _values = new Dictionary<string, object>();

                        _values = new Dictionary<string, object>
                        {
                            ["stageid"] = NewStageId,
                           
                        };

                        // Each estimate gets its own update statement keyed by estimateid, run in
                        // sequence. Only stageid changes.
                        Update UpdateEstimateStage = new Update("galmeliotransact_estimates").Values(_values).Where(Exp.Eq("estimateid", item.EstimateId));
                        await _repository.ExecuteAsync(request, UpdateEstimateStage);

                    }


                }
                else
                {
                    // A missing installed app returns error code 417 without updating any
                    // estimate.
                    return ActionResponse<List<Estimate>>.CreateErrorResponse("417", "App Not Found");

                }
            }


            // The returned list is the one fetched before the updates, so its objects still hold
            // the stage values that were read.
            return ActionResponse<List<Estimate>>.CreateSuccessResponse("Stage Updated Successfully", _EstimateInfo.Result);
        }

    }
}
