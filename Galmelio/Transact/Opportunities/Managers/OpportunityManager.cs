/*
 * Reads and saves sales opportunities and their lines through the repository inherited from
 * BaseManager. Every lookup takes the caller's SelectRequest, ANDs one or two equality conditions
 * onto the filter it already carries, and passes it to the single-row or list read helper.
 * SaveOpportunityAsync writes the header inside a request transaction, hands the resulting key to
 * _SaveOpportunityItemsAsync for the lines, and then rereads the header for its response.
 * UpdateOpportunityStatusAsync recomputes the header totals from the lines it reads back through
 * GetOpportunityItemsAsync. DeleteopportunityItemAsync changes a line's status column through the
 * same save call rather than removing the row.
 */
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Opportunities.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Constants;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Opportunity = Galmelio.Transact.Opportunities.Infos.Opportunity;
using OpportunityItem = Galmelio.Transact.Opportunities.Infos.OpportunityItem;

namespace Galmelio.Transact.Opportunities.Managers
{
    /// <summary>
    /// Reads and saves sales opportunities (galmeliotransact_opportunities) and their lines
    /// (galmeliotransact_opportunityitems).
    /// </summary>
    internal class OpportunityManager : BaseManager, IOpportunityManager
    {
        /// <summary>
        /// The header save, the total update and the line saves and status change all write through
        /// these two names, so changing one moves every write to that table together.
        /// </summary>
        private const string OpportunitiesTable = "galmeliotransact_opportunities";
        private const string OpportunityItemsTable = "galmeliotransact_opportunityitems";

        public async Task<SelectResponse<Opportunity>> GetOpportunityAsync(SelectRequest request, long OpportunityId)
        {
            // The id condition is ANDed onto whatever filter the request already holds, so earlier
            // conditions still apply. The request object itself is changed, so a caller reusing it
            // keeps the added condition.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Opportunity.Property.OpportunityId.ToString(), OpportunityId);
            request.Filter(exp);
            return await GetSingleAsync<Opportunity>(request);
        }

        public async Task<SelectResponse<Opportunity>> GetOpportunityByXomIdAsync(SelectRequest request, string Code)
        {
            Exp exp = request.Filter();
            // Matches only on the Code property; no other column is checked.
            exp &= Exp.Eq(Opportunity.Property.Code.ToString(), Code);
            request.Filter(exp);
            return await GetSingleAsync<Opportunity>(request);
        }

        public async Task<SelectResponse<Opportunity>> GetOpportunityByOpportunityNoAsync(SelectRequest request, string OpportunityNo)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Opportunity.Property.OpportunityNo.ToString(), OpportunityNo);
            request.Filter(exp);
            return await GetSingleAsync<Opportunity>(request);
        }

        public async Task<SelectResponse<Opportunity>> GetOpportunityByGuidAsync(SelectRequest request, string VersionGuid)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Opportunity.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);
            return await GetSingleAsync<Opportunity>(request);
        }

        /// <summary>
        /// The active lines of one opportunity (the line query keeps statusid 1 only).
        /// </summary>
        public async Task<SelectResponse<List<OpportunityItem>>> GetOpportunityItemsAsync(SelectRequest request, long OpportunityId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(OpportunityItem.Property.OpportunityId.ToString(), OpportunityId);
            request.Filter(exp);
            return await GetListAsync<OpportunityItem>(request);
        }

        public async Task<SelectResponse<OpportunityItem>> GetOpportunityItemAsync(SelectRequest request, long OpportunityItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(OpportunityItem.Property.OpportunityItemId.ToString(), OpportunityItemId);
            request.Filter(exp);
            return await GetSingleAsync<OpportunityItem>(request);
        }

        public async Task<SelectResponse<OpportunityItem>> GetOpportunityItembyOpportunityandItemAsync(SelectRequest request, long OpportunityId, long ItemId)
        {
            // Both conditions must hold, so this finds one item's line within one opportunity. If
            // that item sits on several lines, GetSingleAsync decides which row comes back.
            Exp exp = request.Filter();
            exp &= Exp.Eq(OpportunityItem.Property.OpportunityId.ToString(), OpportunityId);
            exp &= Exp.Eq(OpportunityItem.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);
            return await GetSingleAsync<OpportunityItem>(request);
        }

        /// <summary>
        /// Saves the header of an opportunity (OpportunityId 0 adds one) and then the lines it carries.
        /// A mobile save (IsMobil) brings header and lines in one call, so its lines are saved directly
        /// and the header's totals follow them at once.
        /// </summary>
        public async Task<ActionResponse<Opportunity>> SaveOpportunityAsync(ActionRequest request, Requests.Opportunity obj, bool IsMobil)
        {
            // Header and lines share this transaction. Each rollback or commit below runs only
            // when StartedLocal is set, which leaves a transaction opened by a caller for that
            // caller to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // OpportunityId 0 inserts a new row with an identity key. Any other value, for
                // example 42, updates row 42.
                bool isNew = obj.OpportunityId == 0;
                // The three amount columns are stored as sent. When IsMobil is set and lines are
                // present, the line save overwrites them with the sums of the lines.
                var values = new Dictionary<string, object>
                {
                    { "opportunityno", obj.OpportunityNo },
                    { "opportunityname", obj.OpportunityName },
                    { "opportunitydate", obj.OpportunityDate },
                    { "closedate", obj.CloseDate },
                    { "expirydate", obj.ExpiryDate },
                    { "refno", obj.RefNo },
                    { "seriesid", obj.SeriesId },
                    { "companyid", obj.CompanyId },
                    { "organizationid", obj.OrganizationId },
                    { "leadid", obj.LeadId },
                    { "lobid", obj.LobId },
                    { "stageid", obj.StageId },
                    { "branchid", obj.BranchId },
                    { "shippingaddressid", obj.ShippingAddressId },
                    { "billingaddressid", obj.BillingAddressId },
                    { "shipfromaddressid", obj.ShipFromAddressId },
                    { "salespersonid", obj.SalesPersonId },
                    { "opportunitytypeid", obj.OpportunityTypeId },
                    { "opportunitytype", obj.OpportunityType },
                    { "opportunitysubtype", obj.OpportunitySubType },
                    { "renewalopportunityid", obj.RenewalOpportunityId },
                    { "inventoryapplytype", obj.InventoryApplyType },
                    { "istaxinclusive", obj.IsTaxInclusive },
                    { "totalamount", obj.TotalAmount },
                    { "taxamount", obj.TaxAmount },
                    { "discountamount", obj.DiscountAmount },
                    { "volume", obj.Volume },
                    { "distributoryearlygrossmargin", obj.DistributorYearlyGrossMargin },
                    { "estimatedyearlyconsumpton", obj.EstimatedYearlyConsumpton },
                    { "flagshipvolume", obj.FlagshipVolume },
                    { "premiumvolume", obj.PremiumVolume },
                    { "standardvolume", obj.StandardVolume },
                    { "oemvolume", obj.OemVolume },
                    { "greasevolume", obj.GreaseVolume }
                };
                var options = new EntityOptions { IsIdentity = true, IsNewEntity = isNew, TableName = OpportunitiesTable, PkColumn = "opportunityid", IsExcludeFromAudit = false, Id = obj.OpportunityId };
                var saved = await _repository.SaveAsync(request, options, values);
                if (saved.Status != ResponseStatus.Success)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Opportunity>.CreateErrorResponse(saved.Code, saved.Message);
                }
                // PkValue holds the key for both cases: the new identity after an insert, or the
                // given id after an update. Every line below is bound to it.
                long opportunityId = Convert.ToInt64(saved.PkValue);

                // A null or empty line list skips the line save. The header is then committed
                // alone and its totals are not recomputed.
                if (obj.OpportunityItems != null && obj.OpportunityItems.Count > 0)
                {
                    // IsMobil travels as IsDirectSave, so only a mobile save triggers the total
                    // update. IsIntegration is false here, so this path never looks up a line's
                    // item by SKU.
                    var items = await _SaveOpportunityItemsAsync(request, obj.OpportunityItems, IsMobil, opportunityId, false);
                    if (items.Status != ResponseStatus.Success)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Opportunity>.CreateErrorResponse(items.Code, items.Message);
                    }
                }

                // The header is reread after the commit. When IsMobil recomputed the totals, the
                // response carries those values rather than the ones in obj.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                var info = await GetOpportunityAsync(SelectRequest.FromRequest(request), opportunityId);
                var response = ActionResponse<Opportunity>.CreateSuccessResponse("Opportunity saved successfully", info.Result);
                // The key is also set on the response itself, so callers can take it without
                // reading Result.
                response.PkValue = opportunityId;
                return response;
            }
        }

        /// <summary>
        /// Saves the lines of one opportunity and gives them back as stored, in input order. A line
        /// from an integration (IsIntegration) may name its item by SKU alone; a direct save
        /// (IsDirectSave) brings the opportunity's totals up to date once the lines are in. Pack size
        /// and count are the item's (the line query reads them from galmeliotransact_items).
        /// </summary>
        public async Task<ActionResponse<List<OpportunityItem>>> _SaveOpportunityItemsAsync(ActionRequest request, List<Requests.OpportunityItem> obj, bool IsDirectSave, long OpportunityId, bool IsIntegration)
        {
            // Only lines that can be read back after saving are collected. A line whose reread
            // returns null is missing from the list, so the list can be shorter than the input.
            var savedItems = new List<OpportunityItem>();
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // This one read request is reused for every SKU lookup in the loop.
                SelectRequest srequest = SelectRequest.FromRequest(request);
                foreach (Requests.OpportunityItem item in obj)
                {
                    // The lookup runs only when all three conditions hold. Otherwise ItemId is
                    // saved as given, even when it is 0.
                    if (IsIntegration && item.ItemId == 0 && !string.IsNullOrEmpty(item.SKU))
                    {
                        IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
                        var itemInfo = await itemManager.GetItemBySKUAsync(srequest, item.SKU);
                        if (itemInfo.Result == null)
                        {
                            // One unknown SKU fails the whole batch. If the transaction started
                            // here, lines already saved in this call are rolled back with it.
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<List<OpportunityItem>>.CreateErrorResponse(ResponseCode.InternalServerError, "Item Not Found for SKU " + item.SKU);
                        }
                        // The resolved id is written onto the caller's own request object, so the
                        // caller's list is changed as well as the saved row.
                        item.ItemId = itemInfo.Result.ItemId;
                    }

                    // Each line is tied to the OpportunityId parameter, whatever opportunity the
                    // incoming line may refer to.
                    var values = new Dictionary<string, object>
                    {
                        { "opportunityid", OpportunityId },
                        { "itemid", item.ItemId },
                        { "description", item.Description },
                        { "quantity", item.Quantity },
                        { "unitprice", item.UnitPrice },
                        { "discountpercent", item.DiscountPercent },
                        { "discountvalue", item.DiscountValue },
                        { "rowdiscount", item.RowDiscount },
                        { "rowtotal", item.RowTotal },
                        { "taxtotal", item.TaxTotal },
                        { "taxgroupid", item.TaxGroupId },
                        { "packs", item.Packs },
                        { "pieces", item.Pieces },
                        { "isfoc", item.IsFoc },
                        { "parentid", item.ParentId },
                        { "pricetypeid", item.PriceTypeId },
                        { "refitemids", item.RefItemIds }
                    };
                    // OpportunityItemId 0 inserts a new line. Any other value updates that
                    // existing line in place.
                    var options = new EntityOptions { IsIdentity = true, IsNewEntity = item.OpportunityItemId == 0, TableName = OpportunityItemsTable, PkColumn = "opportunityitemid", IsExcludeFromAudit = false, Id = item.OpportunityItemId };
                    var saved = await _repository.SaveAsync(request, options, values);
                    if (saved.Status != ResponseStatus.Success)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<List<OpportunityItem>>.CreateErrorResponse(saved.Code, saved.Message);
                    }
                    // The line is reread by its key so the returned copy reflects what is stored.
                    var savedItem = await GetOpportunityItemAsync(SelectRequest.FromRequest(request), Convert.ToInt64(saved.PkValue));
                    if (savedItem.Result != null) savedItems.Add(savedItem.Result);
                }

                // Totals are recomputed once, after every line is written, rather than after each
                // line.
                if (IsDirectSave)
                {
                    await UpdateOpportunityStatusAsync(request, OpportunityId);
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }
            return ActionResponse<List<OpportunityItem>>.CreateSuccessResponse("Items saved successfully", savedItems);
        }

        /// <summary>
        /// Brings the opportunity's header up to date with its active lines: the total, tax and
        /// discount amounts are the sums of the lines' row totals, tax totals and row discounts.
        /// </summary>
        public async Task<ActionResponse> UpdateOpportunityStatusAsync(ActionRequest request, long OpportunityId)
        {
            // The lines are read after the saves above, using the same request, so any new or
            // changed lines count toward the totals.
            var items = await GetOpportunityItemsAsync(SelectRequest.FromRequest(request), OpportunityId);
            // A null result is treated as no lines, which sets all three header amounts to zero.
            var lines = items.Result ?? new List<OpportunityItem>();
            // Example: two lines with RowTotal 100 and 50, TaxTotal 5 and 2.5, and RowDiscount 10
            // and 0 give totalamount 150, taxamount 7.5 and discountamount 10.
            var values = new Dictionary<string, object>
            {
                { "totalamount", lines.Sum(l => l.RowTotal) },
                { "taxamount", lines.Sum(l => l.TaxTotal) },
                { "discountamount", lines.Sum(l => l.RowDiscount) }
            };
            // This always updates an existing header and never inserts one. The repository's
            // response is returned unchanged.
            var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = OpportunitiesTable, PkColumn = "opportunityid", IsExcludeFromAudit = false, Id = OpportunityId };
            return await _repository.SaveAsync(request, options, values);
        }

        /// <summary>
        /// Takes a line out of its opportunity: its status goes to 0, so the line query no longer
        /// shows it. The response holds the line as it was.
        /// </summary>
        public async Task<ActionResponse<OpportunityItem>> DeleteopportunityItemAsync(ActionRequest request, long OpportunityItemId)
        {
            // The line is read first, so an unknown id gets an error before anything is written
            // and the response can show the line as it was before the change.
            var item = await GetOpportunityItemAsync(SelectRequest.FromRequest(request), OpportunityItemId);
            if (item.Result == null)
            {
                // A missing line is reported with the InternalServerError code, the same code used
                // for an unknown SKU in the line save.
                return ActionResponse<OpportunityItem>.CreateErrorResponse(ResponseCode.InternalServerError, "Opportunity Item Not Found");
            }
            var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = OpportunityItemsTable, PkColumn = "opportunityitemid", IsExcludeFromAudit = false, Id = OpportunityItemId };
            // Only statusid is written, so every other column keeps its value. No transaction is
            // opened here, and the header totals are not recomputed after the change.
            var deleted = await _repository.SaveAsync(request, options, new Dictionary<string, object> { { "statusid", 0 } });
            if (deleted.Status != ResponseStatus.Success)
            {
                return ActionResponse<OpportunityItem>.CreateErrorResponse(deleted.Code, deleted.Message);
            }
            return ActionResponse<OpportunityItem>.CreateSuccessResponse("Opportunity Item deleted successfully", item.Result);
        }
    }
}
