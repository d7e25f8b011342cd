/*
 * Recalculates an estimate's stored totals (amount, tax, discount, scrap discount) and writes them
 * back to the estimate row inside a transaction. When IsRefresh is set and the order settings
 * enable tax calculation, it rebuilds each line as a request item and passes them to
 * GetTotalsAsync; otherwise it simply sums the stored line totals. The resulting values are
 * collected in a dictionary and saved through the repository, and the caller only gets back the
 * estimate id.
 */
#pragma warning disable 1591

using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.Common;
using Unibase.Dependency;
using Unibase.Platform.Caches;
using Unibase.Platform.Contracts;
using Unibase.Platform.Data;
using Unibase.Platform.Dynamics;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Services;
using Galmelio.Transact.Estimates.Contracts;
using Galmelio.Transact.Estimates.Enumerations;
using Galmelio.Transact.Estimates.Resources;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Estimates.Constants;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.CRM.Enumerations;
using Galmelio.CRM.Resources;
using Galmelio.CRM.Infos;
using Galmelio.Transact.Estimates.Models;

namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {
        /// <summary>
        /// Refreshes the totals asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="EstimateId">The estimate identifier.</param>
        /// <param name="IsRefresh">if set to <c>true</c> [is refresh].</param>
        /// <returns>Task&lt;ActionResponse&lt;Estimate&gt;&gt;.</returns>
        public virtual async Task<ActionResponse<Estimate>> RefreshTotalsAsync(ActionRequest request, long EstimateId, bool IsRefresh)        
        {
        // Rejected before any transaction is opened, so an invalid id leaves nothing to roll back.
        if (EstimateId == 0)
            return ActionResponse<Estimate>.CreateErrorResponse("1", "EstimateId can not be zero.");

        // Commit and rollback below run only when StartedLocal is true, so an enclosing
        // transaction owned by the caller is left for the caller to finish.
        using var transaction = await request.BeginTransactionAsync();

        try
        {
            var selectRequest = SelectRequest.FromRequest(request);
            var response = await GetEstimateAsync(selectRequest, EstimateId);
            if (response == null)
                return ActionResponse<Estimate>.CreateErrorResponse("1", "Record Does not exist.");

            // Its Result is enumerated in both branches, so it must be a non-null list.
            var itemResponse = await _GetEstimateItemAsync(selectRequest, EstimateId);

            decimal Total = 0;
            decimal Tax = 0;
            decimal Discount = 0;
            decimal ScrapDiscount = 0;

            // Holds one entry per field to update; if nothing is added, the save step is skipped
            // and the call still reports success.
            dynamic saveRequest = new Dictionary<string, object>();

            if (IsRefresh)
            {
                #region Order

                // Stays false when the order settings have no result, and then the refresh branch
                // adds nothing to saveRequest, so no totals are written.
                var CalculateTax = false;

                // The estimate type id is converted to text and parsed as OrderType, so the lookup
                // uses the order enum value that shares its number or name.
                var invApplyTypeRes = await DependencyConfig.Resolve<IOrderManager>().GetInventoryApplyTypeAsync(selectRequest, response.Result.LobId, (OrderType)System.Enum.Parse(typeof(OrderType), response.Result.EstimateTypeId.ToString()), response.Result.BranchId);

                var orderSettings = await GetOrderSettingsAsync(selectRequest, EstimateId);
                if (orderSettings.Result != null)
                    CalculateTax = orderSettings.Result.CalculateTax;

                if (CalculateTax)
                {
                    var SaveItemObjects = new List<Galmelio.Transact.Estimates.Requests.EstimateItem>();

                    var IsCompositePrice = false;
                    var IsPiecePrice = false;

                    for (int i = 0, i_len = itemResponse.Result.Count; i < i_len; i++)
                    {
                        var item = itemResponse.Result[i];
                        int itemPacks = item.Packs;
                        int itemPieces = item.Pieces;
                        // Lines stored without a pack/piece split are rebuilt from Quantity; for
                        // example Quantity 23, PackCount 2, PackSize 5 gives 23/10 = 2.3, cast to
                        // 2 packs, then (23 - 20)/5 = 0.6, rounded away from zero to 1 piece.
                        if (itemPacks == 0 && itemPieces == 0)
                        {
                            itemPacks = (int)RoundHelper.AwayFromZero(selectRequest, item.Quantity / (item.PackCount * item.PackSize));
                            itemPieces = (int)RoundHelper.AwayFromZero(
                                (item.Quantity - (itemPacks * item.PackCount * item.PackSize)) / item.PackSize, 0);
                        }

                        var lineItem = new Galmelio.Transact.Estimates.Requests.EstimateItem
                        {
                            PackCount = item.PackCount,
                            PackSize = item.PackSize,
                            Packs = itemPacks,
                            Pieces = itemPieces,
                            UnitPrice = item.UnitPrice,
                            UnitPriceWithOutTax = item.UnitPrice,
                            DiscountValue = item.DiscountValue,
                            DiscountPercent = item.DiscountPercent,
                            ExchangeDC = item.ExchangeDC,
                            Quantity = item.Quantity,
                            ItemId = item.ItemId,
                            TaxGroupId = item.TaxGroupId
                        };
                        SaveItemObjects.Add(lineItem);
                    }

                    // The estimate type id goes into OrderTypeId, and the inventory apply type
                    // found above is stored as its integer value.
                    var order = new Galmelio.Transact.Estimates.Requests.Estimate
                    {
                        IsCompositePrice = IsCompositePrice,
                        IsPiecePrice = IsPiecePrice,
                        IsTaxInclusive = response.Result.IsTaxInclusive,
                        IsCalculateTax = CalculateTax,
                        OrderTypeId = response.Result.EstimateTypeId,
                        BranchId = response.Result.BranchId,
                        BillingAddressId = response.Result.BillingAddressId,
                        InventoryApplyType = (int)invApplyTypeRes.Result, EstimateItems = SaveItemObjects
                    };

                    var totalResponse = await this.GetTotalsAsync(request, order);
                    if (response.Result != null)
                    {
                        // The saved total is the gross amount net of scrap discount, so gross 500
                        // with scrap discount 20 stores 480; each saved figure is rounded using
                        // the settings carried by the request.
                        Total = RoundHelper.AwayFromZero(request, (totalResponse.Result.GrossAmount - totalResponse.Result.TotalScrapDiscountAmount));
                        saveRequest.Add("TotalAmount", Total);
                        saveRequest.Add("TaxAmount", RoundHelper.AwayFromZero(request, totalResponse.Result.TotalTax));
                        saveRequest.Add("DiscountAmount", RoundHelper.AwayFromZero(request, totalResponse.Result.TotalDiscount));
                        saveRequest.Add("ScrapDiscountAmount", RoundHelper.AwayFromZero(request, totalResponse.Result.TotalScrapDiscountAmount));
                    }
                }
                #endregion Order
            }
            else
            {
                // Sums the stored per-line figures; lines flagged ExchangeDC also add the absolute
                // value of their RowTotal to ScrapDiscount, so rows of 100 and -20 (exchange) give
                // Total 80 and ScrapDiscount 20.
                foreach (var item in itemResponse.Result)
                {
                    Total += item.RowTotal;
                    Tax += item.TaxTotal;
                    Discount += Convert.ToDecimal(item.RowDiscount);
                    if (item.ExchangeDC)
                        ScrapDiscount += Math.Abs(item.RowTotal);
                }
                // These assignments only update the loaded estimate object; the database changes
                // come from saveRequest, and the returned result does not carry these values.
                response.Result.TotalAmount = Total;
                response.Result.TaxAmount = Tax;
                response.Result.DiscountAmount = Discount;
                response.Result.ScrapDiscountAmount = ScrapDiscount;
                if (response.Result != null)
                {
                    response.Result.TotalAmount = Total;
                    response.Result.TaxAmount = Tax;
                    response.Result.DiscountAmount = Discount;
                    response.Result.ScrapDiscountAmount = ScrapDiscount;
                    saveRequest.Add("TotalAmount", Total);
                    saveRequest.Add("TaxAmount", Tax);
                    saveRequest.Add("DiscountAmount", Discount);
                    saveRequest.Add("ScrapDiscountAmount", ScrapDiscount);
                }
            }
            if (saveRequest.Count > 0)
            {
                // Updates the existing row keyed by estimateid rather than inserting one, and
                // keeps the change in the audit trail.
                var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_estimates", PkColumn = "estimateid",  IsExcludeFromAudit = false, Id = EstimateId };
                var saveResult= await _repository.SaveAsync(request, options, saveRequest);
                // A null or error result rolls back a locally started transaction and returns a
                // generic error instead of the repository message.
                if (saveResult == null || saveResult.Status == ResponseStatus.Error)
                {
                    if (transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Estimate>.CreateErrorResponse("1", "Unable to save the estimate totals.");
                }
            }

            // Only the id is returned; callers wanting the new totals must reload the estimate.
            var result = new Estimate { EstimateId = EstimateId };
            if (transaction.StartedLocal)
                await request.CommitTransactionAsync();

            return ActionResponse<Estimate>.CreateSuccessResponse("Total refreshed successfully", result);
        }
        catch (System.Exception ex)
        {
            // Any exception in the steps above ends here, and the exception message becomes the
            // error text with code "1".
            if (transaction.StartedLocal)
                await request.RollbackTransactionAsync();

            return ActionResponse<Estimate>.CreateErrorResponse("1", ex.Message);
        }
        }
    }
}
