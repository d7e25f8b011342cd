/*
 * Recomputes per-branch stock levels (average monthly consumption, a safety-stock minimum and a
 * reorder quantity) for the active items of a line of business, then moves the estimate's purchase
 * plan to in progress and runs a purchase-plan prediction for it. Everything runs inside one
 * request transaction: any failed save, stage change or prediction rolls it back, but only when
 * the transaction was opened here. Lead time and service level come from the item alias for the
 * contact, falling back to the line-of-business settings, and consumption comes from the last six
 * months of outward delivery challans.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Paybacks;
using Galmelio.Transact.Estimates.Enums;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        private async Task<ActionResponse> ResetMOQsAsync(ActionRequest arequest, long EstimateId, long LobId, long ContactId, long BranchId)
        {
            // The using block disposes the transaction on every exit path. Commit and rollback
            // happen only when StartedLocal is true, so an outer caller's transaction is left for
            // that caller to finish.
            using (RequestTransaction rt = await arequest.BeginTransactionAsync())
            {
                var _itemManger = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IItemManager>();
                SelectRequest srequest = SelectRequest.FromRequest(arequest);
                long branchId = Convert.ToInt64(srequest.Identity.GetSetting<long>("branchid"));
                var _estimateManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Estimates.Managers.IEstimateManager>();
                var _crmManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Companies.Managers.ICompanyManager>();
                // The estimate is read once before the loop. Its BranchIds narrow the consumption
                // query, and its LOB, addresses and companies feed the prediction request at the
                // end.
                SelectResponse<Estimate> eResponse = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

                Dictionary<long, decimal> dtDSQty = new Dictionary<long, decimal>();
                // The items lookup is filtered to StatusId 1 and IsIFB true.
                srequest.Filter(Exp.Eq(Inventory.Infos.Item.Property.StatusId.ToString(), 1) & Exp.Eq(Inventory.Infos.Item.Property.IsIFB.ToString(), true));
                SelectResponse<List<Inventory.Infos.Item>> iResponse = await _itemManger.GetItemsByLobAsync (srequest, LobId);
                foreach (var item in iResponse.Result)
                {
                    var itemid = item.ItemId;
                    decimal LeadtimeInMonth = 0;
                    decimal SDleadtimeInMonth = 0;
                    decimal ServiceLevelInMonth = 0;
                    var itemAliasResponse = await _itemManger.GetItemAliasAsync(srequest, itemid,ContactId);
                    var ItemPortal = await _itemManger.GetItemPortalByBranchIdsAsync(srequest, itemid, BranchId.ToString());
                    // Items whose branch row is marked as a manual entry are skipped, so
                    // hand-entered quantities are never overwritten.
                    if (ItemPortal?.Result != null && ItemPortal.Result.IsManualEntry) { continue; }
                    var lobresponse = await GetPurPlanLoBSettingsAsync(srequest, LobId, BranchId.ToString(),0);
                    if (itemAliasResponse.Result != null)
                    {
                        decimal leadtimeindays = 0;
                        decimal sdleadtimeindays = 0;
                        decimal servicelevel = 0;
                        if (lobresponse.Result != null)
                        {
                            leadtimeindays = lobresponse.Result.LeadTime;
                            sdleadtimeindays = lobresponse.Result.SDLeadTime;
                            servicelevel = lobresponse.Result.ServiceLevel;
                        }
                        // Lead times are stored in days and converted to months by dividing by 30,
                        // so 60 days becomes 2. Service level is divided by 100 to get a fraction.
                        // A zero on the alias falls back to the LOB value, and the fallback value
                        // is not rounded.
                        LeadtimeInMonth = itemAliasResponse.Result.LeadTime == 0 ? Convert.ToDecimal(leadtimeindays / 30) : RoundHelper.AwayFromZero(srequest, itemAliasResponse.Result.LeadTime / 30);
                        SDleadtimeInMonth = itemAliasResponse.Result.SDLeadTime == 0 ? Convert.ToDecimal(sdleadtimeindays/ 30) : RoundHelper.AwayFromZero(srequest, itemAliasResponse.Result.SDLeadTime / 30);
                        ServiceLevelInMonth = itemAliasResponse.Result.ServiceLevel == 0 ? Convert.ToDecimal(servicelevel/100) : RoundHelper.AwayFromZero(srequest, itemAliasResponse.Result.ServiceLevel / 100);
                    }
                    else if(lobresponse.Result != null)
                    {
                        // No alias exists for this item and contact, so a new alias row is
                        // inserted carrying the LOB lead time, SD lead time and service level.
                        // Later resets then take the alias branch above.
                        Dictionary<string, dynamic> record = new Dictionary<string, dynamic>();
                        record.Add("LeadTime", lobresponse.Result.LeadTime);
                        record.Add("ServiceLevel", lobresponse.Result.ServiceLevel);
                        record.Add("SDLeadTime", lobresponse.Result.SDLeadTime);
                        record.Add("ItemId", itemid);
                        record.Add("ContactId", ContactId);
                        long ItemAliasId = 0;
                        bool IsNewEntityAlias = true;
                        if (itemAliasResponse.Result != null) { ItemAliasId = itemAliasResponse.Result.ItemAliasId; IsNewEntityAlias = false; }
                        record.Add("__Id", ItemAliasId);
                        record.Add("__IsNewEntity", IsNewEntityAlias);
                        record.Add("statusid", 0);
                        EntityOptions ioptionItemAlias = new EntityOptions { IsIdentity = true, IsNewEntity = IsNewEntityAlias, TableName = "galmeliotransact_itemalias", PkColumn = "itemaliasid", IsExcludeFromAudit = false, Id = ItemAliasId };
                        var iaresponse = await _repository.SaveAsync(arequest, ioptionItemAlias, record);
                        if (iaresponse.Status == ResponseStatus.Error)
                        {
                            if (rt.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                            return ActionResponse<Galmelio.Transact.Orders.Infos.Order>.CreateErrorResponse("1", iaresponse.Message);
                        }
                        LeadtimeInMonth = RoundHelper.AwayFromZero(srequest, lobresponse.Result.LeadTime / 30);
                        SDleadtimeInMonth = RoundHelper.AwayFromZero(srequest, lobresponse.Result.SDLeadTime / 30);
                        ServiceLevelInMonth = RoundHelper.AwayFromZero(srequest, lobresponse.Result.ServiceLevel / 100);
                    }

                    // The result of Inverse applied to the service-level fraction becomes the
                    // multiplier for safety stock. A NaN result is treated as 0, which makes the
                    // safety stock zero.
                    double DSStdDev = Inverse((double)ServiceLevelInMonth);
                    if (double.IsNaN(DSStdDev)) DSStdDev = 0;

                    int MonthCount = 6;
                    DateTime today = DateTime.UtcNow;
                    DateTime sixMonthsEarlier = today.AddMonths(-MonthCount);
                    int[] statusIds = new int[] { (int)Galmelio.Transact.Orders.Enums.OrderStatus.Completed, (int)Galmelio.Transact.Orders.Enums.OrderStatus.Closed };

                    string branchIds = eResponse.Result.BranchIds;
                    if (eResponse.Result != null)
                    {
                        // When the estimate names no branches, or only "0", every branch returned
                        // by the company manager is used instead.
                        if (string.IsNullOrEmpty(branchIds) || branchIds == "0")
                        {
                            var responseBranches = await _crmManager.GetBranchesAsync(srequest);
                            if (responseBranches.Result != null)
                            {
                                responseBranches.Result.ForEach(to => branchIds += to.BranchId.ToString() + ",");
                                branchIds = branchIds.Trim(',');
                            }
                        }
                    }

                    // Consumption is counted only from outward challans whose order is Completed
                    // or Closed and whose DcDate falls between six months ago and now.
                    var consumptionExp = Exp.Eq("DcTypeId", (int)Galmelio.Transact.Inventory.Enums.DcType.Outward) & Exp.In("RefStatusId", statusIds) & Exp.Between("DcDate", sixMonthsEarlier, today);

                    // Pipe separators are treated as commas and empty entries are dropped.
                    // long.Parse throws on any non-numeric entry, so BranchIds must hold only ids.
                    string[] branches = branchIds.Replace("|", ",").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();        // Split string based on comma
                    if (branches.Length > 0)
                    {
                        long[] iBranches = Array.ConvertAll(branches, s => long.Parse(s));
                        consumptionExp &= Exp.In("BranchId", iBranches);
                    }

                    consumptionExp &= Exp.Eq("ItemId", itemid);

                    // Rows are grouped by the two-digit month of DcDate and by DC type. Types 2
                    // and 4 sum outward delivered quantity, and types 1 and 3 sum inward quantity.
                    // The window can touch seven calendar months, so more than six rows may come
                    // back.
                    Select consumptionsqsessql = new Select().From("GalmelioTransact_Dcs d")
                    .InnerJoin("GalmelioTransact_DcItems dci", Exp.EqColumns("d.DcId", "dci.DcId"))
                    .InnerJoin("GalmelioTransact_Orders o", Exp.EqColumns("o.OrderId", "d.OrderId"))
                    .InnerJoin("Unibase_Stages s", Exp.EqColumns("d.StageId", "s.StageId"))
                    .InnerJoin("Unibase_StageStatus ss", Exp.EqColumns("s.StageStatusId", "ss.StageStatusId"))
                    .Where(consumptionExp)
                    .Columns("to_char(DcDate, 'mm') as InvoiceMonth, case when dctypeid in (2, 4) then sum(out_DeliveredQty) when dctypeid in (1, 3) then sum(in_deliveredqty) end as Quantity")
                    .GroupBy("to_char(DcDate, 'mm'), dctypeid");

                    var consumptionDT = await GetDataTableAsync(srequest, consumptionsqsessql, consumptionsqsessql.GetParameters(SqlDialect.Default()));

                    List<decimal> item_List = new List<decimal>();
                    // Column 1 is the Quantity alias. Months with no challans produce no row, so
                    // the list is padded with zeros to six entries.
                    if (consumptionDT != null) { foreach (DataRow dr in consumptionDT.Rows) { item_List.Add(decimal.Parse(dr[1].ToString())); } }
                    if (item_List.Count() < 6) { //appending 
                        for (var p = item_List.Count; 6 > item_List.Count; p++) { item_List.Add(0); }
                    }

                    // Avg always divides by six. For example, quantities 30 and 60 padded to
                    // [30,60,0,0,0,0] give 90 / 6 = 15. Adding the same item id twice to dtDSQty
                    // would throw.
                    decimal Avg = (item_List.Sum() / 6);
                    dtDSQty.Add(itemid, Avg);

                    decimal DSStdDev1 = 0;
                    decimal avg = 0;
                    if (item_List.Count > 0)
                    {
                        avg = item_List.Average();
                        decimal sum = Convert.ToDecimal(item_List.Sum(s => Math.Pow((double)(s - avg), 2)));
                        // This is a sample standard deviation, dividing by count minus one. For
                        // [30,60,0,0,0,0] the mean is 15, the squared deviations total 3150, and
                        // 3150 / 5 = 630, so the result is about 25.1.
                        DSStdDev1 = Convert.ToDecimal(Math.Sqrt((double)(sum / (item_List.Count - 1))));
                    }
                    else
                    {
                        DSStdDev1 = 0;
                    }

                    // The spread combines demand variability over the lead time with lead-time
                    // variability at the average demand: sqrt(L·σ² + avg²·SDL²). With L = 1, σ² =
                    // 630 and SDL = 0, this gives sqrt(630), about 25.1.
                    var xvalue = ((LeadtimeInMonth * DSStdDev1 * DSStdDev1) + (avg * avg * SDleadtimeInMonth * SDleadtimeInMonth));
                    if (xvalue != 0) xvalue = Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(xvalue)));

                    // Safety stock is the combined spread times the service-level multiplier,
                    // rounded to whole units. A multiplier of 2 would give 50 here.
                    decimal SSvalue = RoundHelper.AwayFromZero(xvalue * Convert.ToDecimal(DSStdDev), 0);

                    decimal PKUnits;
                    PKUnits = (item.PackCount * item.PackSize);
                    if (PKUnits == 0) PKUnits = 1;

                    int minqty = (int)RoundHelper.AwayFromZero(SSvalue, 0);
                    // The reorder point is the lead-time demand (months times monthly Avg) plus
                    // safety stock. When rounding would lift the value, one is added first. For
                    // example, if 40.6 rounds to 41, PSvalue becomes 41.6 and roq is rounded from
                    // that.
                    decimal PSvalue = (LeadtimeInMonth * Avg) + SSvalue;
                    if (PSvalue < (RoundHelper.AwayFromZero(PSvalue, 0))) PSvalue += 1;

                    int roq = (int)RoundHelper.AwayFromZero(PSvalue, 0);

                    long ItemBranchId = 0;
                    bool IsNewEntity = true;
                    // An existing branch row for the item is updated in place. Otherwise a new one
                    // is inserted.
                    if (ItemPortal?.Result != null) { ItemBranchId = ItemPortal.Result.ItemBranchId; IsNewEntity = false; }
                    Dictionary<string, dynamic> ibrecord = new Dictionary<string, dynamic>();
                    ibrecord.Add("itemid", itemid);
                    ibrecord.Add("branchid", BranchId);
                    // The stored avg is the list average, which equals Avg when exactly six values
                    // are present. ismanualentry is written as false, so this row stays eligible
                    // for later resets.
                    ibrecord.Add("avg", RoundHelper.AwayFromZero(avg, 0));
                    ibrecord.Add("minqty", minqty);
                    ibrecord.Add("roq", roq);
                    ibrecord.Add("locationids", "");
                    ibrecord.Add("ismanualentry", false);
                    ibrecord.Add("__Id", ItemBranchId);
                    ibrecord.Add("__IsNewEntity", IsNewEntity);
                    ibrecord.Add("statusid", 0);

                    EntityOptions ioption = new EntityOptions { IsIdentity = true, IsNewEntity = IsNewEntity, TableName = "galmeliotransact_itembranches", PkColumn = "itembranchid", IsExcludeFromAudit = false, Id = ItemBranchId };
                    var response = await _repository.SaveAsync(arequest, ioption, ibrecord);
                    // A failed save aborts the whole reset. Earlier items' saves are undone with
                    // the rollback when this method owns the transaction.
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (rt.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                        return response;
                    }
                }

                //update in plan stage as moqs updated  completed.

                ActionResponse aresponsenactStage = await ChangePurchasePlanStageAsync(arequest, (int)Galmelio.Transact.Estimates.Enums.StageStatus.InProgress, EstimateId);

                // The stage change runs only after every item has been saved. Its failure undoes
                // all of the item updates.
                if (aresponsenactStage.Status == ResponseStatus.Error)
                {
                    if (rt.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                    return ActionResponse.CreateErrorResponse("1", aresponsenactStage.Message);
                }

                if (eResponse.Result != null)
                {
                    var estimate = eResponse.Result;
                    var iaRespones = await GetInventoryApplyTypeAsync(srequest, estimate.LobId, OrderType.PO, estimate.BillingAddressId);
                    // Address fields map across rather than by name: the billing address becomes
                    // BranchId, ShipFromAddressId becomes ShippingAddressId, and ShippingAddressId
                    // becomes WareHouseId. Page and Rows of 0 and ItemId 0 ask for the whole plan.
                    Galmelio.Transact.Orders.Requests.Order srequestpl = new Galmelio.Transact.Orders.Requests.Order()
                    {
                        BranchIds = estimate.BranchIds,  
                        ContactId = estimate.OrganizationId,
                        LobId = estimate.LobId,
                        CompanyIds = estimate.CompanyIds,
                        SortBy = 0,
                        Page = 0,
                        Rows = 0,
                        InventoryApplyType = (int)iaRespones.Result,
                        Query = "",
                        OfferOnly = false,
                        IsComposite = false,
                        BranchId = estimate.BillingAddressId,
                        ShippingAddressId = estimate.ShipFromAddressId,
                        WareHouseId = estimate.ShippingAddressId,
                        EstimateId = EstimateId,
                        ItemId = 0
                    };

                    // Only the status of the prediction is checked, and its returned items are not
                    // used here.
                    ActionResponse<List<Infos.OrderItem>> aresponsepl = await PurchasePlanPredictAsync(arequest, srequestpl);

                    if (aresponsepl.Status == ResponseStatus.Error)
                    {
                        if (rt.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                        return ActionResponse.CreateErrorResponse("1", aresponsepl.Message);
                    }

                }

                // A success response is returned after the commit, or without one when the caller
                // owns the transaction.
                if (rt.StartedLocal) { await arequest.CommitTransactionAsync(); }
                return ActionResponse.CreateSuccessResponse("Reset MOQ Successfully Completed.");
            }
        }
    }
}
