/*
 * Builds raw PostgreSQL text for a purchase-planning screen and runs it. The read method returns,
 * for each active purchasable item in a line of business, ordered, delivered and available
 * quantities across a set of branches, plus a three-month average of outward deliveries. The save
 * method replaces the stored plan rows for an estimate in one batch. It then runs these steps in
 * order: rebuild the pending-order detail rows, move the plan to a new stage, stamp the estimate's
 * close date, and write an audit entry from before and after snapshots of the estimate. The first
 * error among the detail, stage and audit steps is returned as the result.
 */
using Galmelio.Transact.Orders.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Estimates.Infos;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Concatenates one large query, narrows it by item and estimate type, and runs it through
        /// GetJsonAsync. The JSON rows are then deserialised into OrderItem objects.
        /// </summary>
        public async Task<SelectResponse<List<OrderItem>>> GetPurchasePlanDataAsync(SelectRequest srequest, long LobId, string BranchIds, DateTime ApplyDate, long ItemId, long EstimateTypeId)
        {
            // Status ids are joined as comma text so they can sit inside SQL IN lists; for
            // example, orderstatus becomes "3,5".
            string orderstatus = (3).ToString() + "," + (5).ToString();
            string orderitemstatus = (1).ToString() + "," + (2).ToString() + "," + (3).ToString();
            string dcstatus = (2).ToString() + "," + (3).ToString() + "," + (4).ToString();

            // Keeps only trimmed entries that parse as long. For example, " 4, x,7" becomes "4,7",
            // so only digits reach the IN clauses. A null, empty or entirely non-numeric list
            // becomes an empty string, leaving those IN parentheses with nothing inside.
            BranchIds = string.Join(",", (BranchIds ?? string.Empty).Split(',').Select(b => b.Trim()).Where(b => long.TryParse(b, out _)));

            // A zero setting, which is what an unset value reads as, falls back to two decimals
            // for rounding AvgQty.
            int decimals = srequest.Identity.GetSetting<int>("roundoff");
            decimals = (decimals == 0) ? 2 : decimals;

            // Subquery i sums quantity and DcQty on type-2 orders, and o does the same on type-1
            // orders; both are limited to the branches and the status lists. AvailQty is the
            // delivered quantity on type-1 DCs shipped to the branches (di) minus that on type-2
            // DCs shipped from them (d_o). AvgQty divides three months of type-2 deliveries by 3;
            // 90 units gives 30. The outer filter on uom drops products with no unit. The whole
            // select is wrapped as q so later clauses can filter on its column aliases.
            string Sql   =  "SELECT * FROM (select itm.ItemId, SKU, itm.ItemName, PackSize, PackCount, coalesce(i.inward, 0) as InwardOrderQty,  coalesce(i.dinward, 0) as InwardDeliveredQty, coalesce(o.outward, 0) as OutwardOrderQty, coalesce(o.doutward,0) as OutwardDeliveredQty, (coalesce(di.dinward, 0) - coalesce(d_o.doutward, 0)) as AvailQty, coalesce(avgItems.AvgQty, 0) as AvgQty, p.productid, uom.UnitName FROM GalmelioTransact_Products p INNER JOIN GalmelioTransact_Items itm on p.productid = itm.productid LEFT JOIN GalmelioTransact_UnitOfMeasurement uom on uom.unitid = p.unitid LEFT JOIN (select inwardorderitems.itemid, sum(inwardorderitems.Quantity) as inward, sum(inwardorderitems.DcQty) as dinward from GalmelioTransact_OrderItems as inwardorderitems, GalmelioTransact_Orders as inwardorders, (select s.stageid, ss.refstatusid from Ellano_Stages s inner join Ellano_StageStatus ss on s.stagestatusid = ss.stagestatusid) as inwardStages where inwardorders.StageId = inwardStages.StageId and inwardorderitems.orderid = inwardorders.orderid  and inwardorders.OrderDate < now() and inwardorders.ordertypeid = " + (2).ToString() + " and inwardorders.BranchId in (" + BranchIds + ") and inwardStages.RefStatusId in (" + orderstatus + ") and inwardorderitems.OrderItemStatusId in (" + orderitemstatus + ") group by inwardorderitems.itemid) i on i.itemid = itm.ItemId LEFT JOIN (select outwardorderitems.itemid, sum(outwardorderitems.Quantity) as outward,sum(outwardorderitems.DcQty) as doutward from GalmelioTransact_OrderItems as outwardorderitems, GalmelioTransact_Orders as outwardorders, (select s.stageid, ss.refstatusid from Ellano_Stages s inner join Ellano_StageStatus ss on s.stagestatusid = ss.stagestatusid) as outwardStages where outwardorders.StageId = outwardStages.StageId  and outwardorderitems.orderid = outwardorders.orderid  and outwardorders.ordertypeid = " + (1).ToString() + " and outwardStages.RefStatusId in (" + orderstatus + ") and outwardorders.OrderDate < now() and outwardorders.branchid in (" + BranchIds + ") and outwardorderitems.OrderItemStatusId in (" + orderitemstatus + ") group by outwardorderitems.itemid) o on o.itemid = itm.ItemId LEFT JOIN (select inwardorderitems.itemid, case when dctypeid in (2, 4) then sum(inwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(inwardallocation.in_deliveredqty) end as dinward from GalmelioTransact_OrderItems as inwardorderitems, GalmelioTransact_DcItems as inwardallocation,  GalmelioTransact_Dcs as inwarddcs where inwarddcs.DcTypeId in (1) and inwarddcs.dcStatusId in (" + dcstatus + ") and inwarddcs.dcid = inwardallocation.DcId   and inwarddcs.dcDate <= now() and inwarddcs.ShiptoAddressId in (" + BranchIds + ") and inwardorderitems.orderitemid = inwardallocation.OrderItemId group by inwardorderitems.itemid, dctypeid) di on di.itemid = itm.ItemId LEFT JOIN (select outwardorderitems.itemid, case when dctypeid in (2, 4) then sum(outwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(outwardallocation.in_deliveredqty) end as doutward from GalmelioTransact_OrderItems as outwardorderitems, GalmelioTransact_DcItems as outwardallocation, GalmelioTransact_Dcs as outwarddcs where outwarddcs.DcTypeId in (2) and outwarddcs.dcStatusId in (" + dcstatus + ") and outwarddcs.dcid = outwardallocation.DcId   and outwarddcs.dcDate <= now() and outwarddcs.ShipFromAddressId in (" + BranchIds + ") and outwardorderitems.orderitemid = outwardallocation.OrderItemId group by outwardorderitems.itemid, dctypeid) d_o on d_o.itemid = itm.ItemId LEFT JOIN (select GalmelioTransact_Items.itemid, round((case when dctypeid in (2, 4) then sum(outwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(outwardallocation.in_deliveredqty) end) / 3, " + decimals.ToString() + ") as AvgQty from GalmelioTransact_Items, GalmelioTransact_OrderItems as outwardorderitems, GalmelioTransact_DcItems as outwardallocation, GalmelioTransact_Dcs as outwarddcs where GalmelioTransact_Items.itemid = outwardorderitems.itemid and outwarddcs.DcTypeId in (2) and outwarddcs.dcStatusId in (" + dcstatus + ") and outwarddcs.dcid = outwardallocation.DcId and outwarddcs.dcDate >= (select now() - '3 month'::INTERVAL) and outwarddcs.dcDate <= now() and outwarddcs.ShipFromAddressId in (" + BranchIds + ") and outwardorderitems.orderitemid = outwardallocation.OrderItemId group by galmeliotransact_items.itemid, dctypeid) avgItems on avgItems.itemid = itm.ItemId where uom.unitid = p.unitid and p.lobid = " + LobId.ToString() + " and itm.StatusId = 1 and itm.Purchasable = true order by AvgQty desc)q";

            // ItemId 0 means every item; any other value narrows the result to that single item.
            if (ItemId != 0)
            {
                Sql = Sql + " where itemid = " + ItemId.ToString();
            }
            // For estimate type 16, only items listed as a parent in the BOM table are kept. The
            // keyword is "and" when the item filter above already opened a where clause, and
            // "where" otherwise.
            if(EstimateTypeId == 16)
            {
                Sql += (ItemId != 0 ? " and" : " where") + " itemid in (select distinct parentitemid from galmeliotransact_itembom)";
            }

            List<Parameter>? parameters = new List<Parameter>();

            Select select = new Select().FromQuery(Sql).AllColumns();

            var InfoList = new SelectResponse<List<OrderItem>>();

            // Sort
            srequest.SortBy(new SortList() { new Sort("itemid", Unibase.Data.Enums.SortOrder.Descending) });

            // The raw SQL text is passed as the query with no bound parameters, and itemid is the
            // default sort column.
            SelectOptions options = new SelectOptions()
            {
                Query = Sql.ToString(),
                __TableName = "",
                DefaultSort = "itemid",
                Parameters = null
            };
            var ItemsList_Json = await GetJsonAsync(srequest, "", options);

            // When the JSON text is empty, Result keeps whatever default the new response has, so
            // callers may not get an empty list back.
            if (ItemsList_Json.Result.Data != "")
            {
                List<OrderItem> itemlist = JsonHelper.DeserializeJson<List<OrderItem>>(ItemsList_Json.Result.Data);

                InfoList.Result = new List<OrderItem>();                
                InfoList.Result.AddRange(itemlist);
            }
            return InfoList;
        }

        /// <summary>
        /// Needs at least one row. obj[0] is read for the estimate id and edit mode before anything
        /// else, so an empty list throws ArgumentOutOfRangeException there.
        /// </summary>
        public async Task<ActionResponse> SavePurchasePlanItemsAsync(ActionRequest arequest, List<Galmelio.Transact.Orders.Requests.OrderItem> obj)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            long UserId = arequest.Identity.UserId;
            long TenantId = arequest.Identity.TenantId;
            // One version guid and one UTC timestamp are shared by every row inserted in this
            // call.
            string VersionGuid = Guid.NewGuid().ToString();
            DateTime Date = DateTime.UtcNow;

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
            long InstalledAppId = 0;

            long EstimateId = obj[0].EstimateId;

            // The installed app id is looked up by its unique name and stays 0 when that app is
            // not installed; it is stamped on every plan and detail row.
            string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }

            // The table is created on first use, and every statement below is added to this one
            // batch string.
            string Sql     =  "Create Table if not exists GalmelioTransact_PurchasePlanItems(PurchasePlanItemId bigserial primary key, EstimateId bigint, LoadTypeId integer, OrderItemId bigint, ItemId bigint, ItemName character varying(500), SKU character varying(500), PackSize decimal(18, 2), PackCount decimal(18, 2), ProductId bigint, InwardOrderPacks decimal(18, 2), OutwardOrderPacks decimal(18, 2), Packs decimal(18, 2), MinPacks decimal(18, 2), ReorderPacks decimal(18, 2), SuggestedPacks decimal(18, 2), UnitPrice decimal(18,2), PurchasePrice decimal(18,2), AvgPacks decimal(18, 2), LeadTime decimal(18, 2), SDLeadTime decimal(18, 2), ServiceLevel decimal(18, 2), Total_OutwardQuantity decimal(18, 2), Total_InwardQuantity decimal(18, 2), IsManualEntry bool, MinQty decimal(18, 2), ReorderQty decimal(18, 2), AvgQty decimal(18, 2), UnitName character varying(500), SuggestedQuantity decimal(18, 2), ConfirmedQty decimal(18, 2), ConfirmedPacks decimal(18, 2), ConfirmedPieces decimal(18, 2), ConfirmedUnitPrice decimal(18, 2), ConfirmedDiscountAmount decimal(18, 2), ConfirmedDiscountValue decimal(18, 2), ConfirmedDiscountPercent decimal(18, 2), TaxGroupId bigint, TaxTotal decimal(18, 2), DiscountAmount decimal(18, 2), RowGrossAmount decimal(18, 2), RowDiscount decimal(18, 2), RowAccessableAmount decimal(18, 2), IsSelectAll boolean, IsConfirmed boolean, AvailablePacks decimal(18, 2), AvailablePieces decimal(18, 2), AvailableQuantity decimal(18, 2), BranchId bigint); \n\n\n";

            
            // In edit mode only the first row's item is cleared for the estimate, so the other
            // saved items stay. Otherwise all of the estimate's plan rows are deleted, and the
            // inserts below become the whole plan.
            if (obj[0].IsEditROQ)
                Sql += "Delete from GalmelioTransact_PurchasePlanItems where EstimateId = " + EstimateId.ToString() + " and ItemId = " + obj[0].ItemId.ToString() + "; \n\n\n";
            else
            {
                Sql += "Delete from GalmelioTransact_PurchasePlanItems where EstimateId = " + EstimateId.ToString() + ";\n\n\n";
            }
            for (int i = 0; i < obj.Count; i++)
            {
                // Quantity is the full packs plus the loose pieces, both in pack-size units. For
                // example, PackCount 12, PackSize 0.5, SuggestedPacks 4 and Pieces 3 give 12×0.5×4
                // + 3×0.5 = 25.5.
                decimal SuggestedQty = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, ((obj[i].PackCount * obj[i].PackSize) * obj[i].SuggestedPacks) + (obj[i].Pieces * obj[i].PackSize));
                // The unit price is rounded before it is multiplied, and the product is rounded
                // again. If rounding is to two places, 2.005 becomes 2.01, and 2.01×25.5 = 51.255
                // becomes 51.26. The next line computes the same figure for the accessible amount.
                decimal RowGrossAmount = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, (obj[i].UnitPrice)) * SuggestedQty);
                decimal RowAccessableAmount = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, (obj[i].UnitPrice)) * SuggestedQty);

                // Single quotes are removed from the unit and item names because both are placed
                // between quotes in the SQL text. The SKU, by contrast, has its quotes doubled and
                // so keeps them.
                if (!string.IsNullOrEmpty(obj[i].UnitName))
                {
                    obj[i].UnitName = obj[i].UnitName.Replace("'", "");
                }
                if (!string.IsNullOrEmpty(obj[i].ItemName))
                {
                    obj[i].ItemName = obj[i].ItemName.Replace("'", "");
                }

                // The values appended below must follow this column order exactly. Adding or
                // moving a column means changing both the list and the values in step.
                Sql += @"Insert into GalmelioTransact_PurchasePlanItems(EstimateId, LoadTypeId, OrderItemId, ItemId, ItemName, SKU, PackSize, PackCount, ProductId, InwardOrderPacks, OutwardOrderPacks, Packs, MinPacks, ReorderPacks, SuggestedPacks, UnitPrice, PurchasePrice, AvgPacks, LeadTime, SDLeadTime, ServiceLevel, Total_OutwardQuantity, Total_InwardQuantity, IsManualEntry, MinQty, ReorderQty, AvgQty, UnitName, SuggestedQuantity, ConfirmedQty, ConfirmedPacks, ConfirmedPieces, ConfirmedUnitPrice, ConfirmedDiscountAmount, ConfirmedDiscountValue, ConfirmedDiscountPercent, TaxGroupId, TaxTotal, DiscountAmount, RowGrossAmount, RowDiscount, RowAccessableAmount, IsSelectAll, IsConfirmed, AvailablePacks, AvailablePieces, AvailableQuantity, BranchId, createdby, tenantid, versionguid, statusid, createddate, lastupdateddate, lastupdatedby, latid, lngid, ownerid, remoteid, sourceid, ipaddress, deviceid, installedappid) values (";
                Sql += (obj[i].EstimateId).ToString() + ",";
                Sql += (obj[i].LoadTypeId).ToString() + ",";
                Sql += (obj[i].OrderItemId).ToString() + ",";
                Sql += (obj[i].ItemId).ToString() + ", '";
                Sql += obj[i].ItemName + "' , '";
                Sql += (obj[i].SKU ?? "").Replace("'", "''") + "',";
                Sql += (obj[i].PackSize).ToString() + ",";
                Sql += (obj[i].PackCount).ToString() + ",";                
                Sql += (obj[i].ProductId).ToString() + ",";
                Sql += (obj[i].InwardOrderPacks).ToString() + ",";
                Sql += (obj[i].OutwardOrderPacks).ToString() + ",";
                Sql += (obj[i].Packs).ToString() + ",";
                Sql += (obj[i].MinPacks).ToString() + ",";
                Sql += (obj[i].ReorderPacks).ToString() + ",";
                Sql += (obj[i].SuggestedPacks).ToString() + ",";
                Sql += (obj[i].UnitPrice).ToString() + ",";
                Sql += (obj[i].PurchasePrice).ToString() + ",";
                Sql += (obj[i].AvgPacks).ToString() + ",";
                Sql += (obj[i].LeadTime).ToString() + ",";
                Sql += (obj[i].SDLeadTime).ToString() + ",";
                Sql += (obj[i].ServiceLevel).ToString() + ",";
                Sql += (obj[i].Total_OutwardQuantity).ToString() + ",";
                Sql += (obj[i].Total_InwardQuantity).ToString() + ",";
                // A C# bool prints as True or False, which PostgreSQL accepts as a boolean
                // literal.
                Sql += (obj[i].IsManualEntry.ToString()) + ",";
                Sql += (obj[i].MinQty).ToString() + ",";
                Sql += (obj[i].ReorderQty).ToString() + ",";
                Sql += (obj[i].AvgQty).ToString() + ",'";
                Sql += (obj[i].UnitName) + "', ";
                // The computed quantity fills both SuggestedQuantity and ConfirmedQty.
                Sql += (SuggestedQty).ToString() + ",";
                Sql += SuggestedQty + ",";
                // SuggestedPacks also becomes ConfirmedPacks, and ConfirmedPieces is set to 0.
                Sql += (obj[i].SuggestedPacks).ToString() + ", 0,";
                // The unit price becomes ConfirmedUnitPrice. The six zeros fill the three
                // confirmed discount columns, TaxGroupId, TaxTotal and DiscountAmount.
                Sql += (obj[i].UnitPrice).ToString() + ", 0, 0, 0, 0, 0, 0,";
                Sql += (RowGrossAmount).ToString() + ", 0,";
                // IsSelectAll and IsConfirmed both start as false for every row.
                Sql += (RowAccessableAmount).ToString() + ", false, false, ";
                Sql += (obj[i].AvailablePacks).ToString() + ", ";
                Sql += (obj[i].AvailablePieces).ToString() + ", ";
                Sql += (obj[i].AvailableQty).ToString() + ", ";
                Sql += obj[i].BranchId.ToString() + ", ";
                Sql += UserId.ToString() + ", ";
                Sql += TenantId.ToString() + ", '";
                // StatusId 1, and the same timestamp for both the created and last-updated dates.
                Sql += VersionGuid + "', 1, '";
                Sql += Date.ToString() + "', '";
                Sql += Date.ToString() + "', ";
                // The user is stored as lastupdatedby. The zeros and empty strings then fill
                // latid, lngid, ownerid, remoteid, sourceid, ipaddress and deviceid, in that
                // order.
                Sql += UserId.ToString() + ", 0, 0, 0, '', 0, '', 0, ";
                Sql += InstalledAppId.ToString() + ");\n\n";
            }

            // The create, delete and all inserts run together as one batch.
            int result = await ExecuteAsync(srequest, Sql);

            // Detail rows are rebuilt after the plan items with the same installed app id, and an
            // error there ends the save with code "1".
            var purPlanDetailsres = await SavePurchasePlanDetailsAsync(arequest, EstimateId, InstalledAppId);
            if (purPlanDetailsres.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", purPlanDetailsres.Message);
            }

            // The plan's stage is set to 3 for this estimate, and any error is returned the same
            // way.
            var stageRes = await ChangePurchasePlanStageAsync(arequest, 3, EstimateId);
            if (stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", stageRes.Message);
            }

            // The estimate is read before the close-date update, and again afterwards, so the
            // audit can compare the two snapshots.
            var oldEstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

            if (obj.Count > 0)
            {
                var _values = new Dictionary<string, object>()
            {{ "closedate", DateTime.UtcNow}};

                // Only closedate is changed, set to the current UTC time on this estimate's row.
                Update update_result = new Update("galmeliotransact_estimates").Values(_values).Where(Exp.Eq("estimateid", EstimateId));
                ActionResponse res = await _repository.ExecuteAsync(arequest, update_result);
            }

            var newEstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

            // The audit entry receives the old and new estimate objects together with the estimate
            // id.
            var audit_res = await SavePurchasePlanAudit(arequest, oldEstimateInfo.Result, newEstimateInfo.Result, EstimateId);
            if (audit_res.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", audit_res.Message);
            }
           

            return ActionResponse.CreateSuccessResponse("Purchase Plan Items Saved Successfully.");
        }

        /// <summary>
        /// Replaces the estimate's detail rows with every order line that still has packs pending
        /// in the estimate's branches. It builds one delete, sequence and insert batch.
        /// </summary>
        public async Task<ActionResponse> SavePurchasePlanDetailsAsync(ActionRequest arequest, long EstimateId, long InstalledAppId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            long UserId = arequest.Identity.UserId;
            long TenantId = arequest.Identity.TenantId;
            string VersionGuid = Guid.NewGuid().ToString();
            DateTime Date = DateTime.UtcNow;


            // The rounding setting, or 2 when it is zero, sets how many decimals the pack counts
            // below are truncated to.
            int decimals = srequest.Identity.GetSetting<int>("roundoff");
            decimals = (decimals == 0) ? 2 : decimals;

            // Deleting first lets a repeat call for the same estimate replace the rows instead of
            // adding duplicates.
            string Sql = @"Delete from GalmelioTransact_PurchasePlanDetails where EstimateId = " + EstimateId.ToString() + ";\n\n\n";

            // The id sequence is reset to the current maximum id. When the table is empty it uses
            // a base of dbcode×10^10 + tableidentityid×10^7 instead. For example, dbcode 2 and
            // tableidentityid 5 give 20,050,000,000, so the next insert gets 20,050,000,001,
            // because of the true flag.
            Sql += "select setval('GalmelioTransact_PurchasePlanDetails_PurchasePlanDetailId_Seq', (select coalesce(max(PurchasePlanDetailId), (select ((Select dbcode from _db)::bigint * 10000000000) + ((Select tableidentityid from _tableidentity where tablename = 'galmeliotransact_purchaseplandetails')::bigint * 10000000))) from GalmelioTransact_PurchasePlanDetails), true);\n\n\n";

            // Pack columns are truncated quantities divided by PackSize×PackCount: Quantity 100,
            // DcQty 40 and 12 per pack give 5 pending packs. Only lines with pending packs above
            // zero are kept, and orders of every type are included. An empty refno shows as NA.
            // The inner joins drop orders that lack a matching branch address, sales person or
            // organisation contact. The estimate's branch text "|4|7|" becomes 4 and 7; an empty
            // value or '0' means every branch.
            Sql += @"INSERT INTO GalmelioTransact_PurchasePlanDetails(orderid, refno, orderno, orderitemid, itemid, sku, orderedqty, dcqty, orderedpacks, deliveredpacks, pendingpacks, orderitemcreateddate, ordercreateddate, orderinstalledappid, salespersonid, salespersonname, organizationid, organizationname, orgcontactid, orgcontactname, ordertypeid, packsize, packcount, branchid, branchname, estimateid, createdby, tenantid, versionguid, statusid, createddate, lastupdateddate, lastupdatedby, latid, lngid, ownerid, remoteid, sourceid, ipaddress, deviceid, installedappid) select * from (select o.orderid, case when coalesce(o.refno, '') = '' then 'NA' else coalesce(o.refno, '') end as refno, orderno, orderitemid, oi.itemid, i.sku, oi.Quantity as OrderedQty, oi.DcQty as dcqty, trunc((oi.Quantity )/ (i.PackSize * i.PackCount), " + decimals.ToString() + ") as OrderedPacks, trunc((oi.DcQty)/ (i.PackSize * i.PackCount), " + decimals.ToString() + ") as DeliveredPacks, trunc((oi.Quantity - oi.DcQty)/ (i.PackSize * i.PackCount), " + decimals.ToString() + ") as PendingPacks, initcap(to_char(oi.CreatedDate, 'DD/Mon/YYYY')) as orderiteemcreateddate, initcap(to_char(o.CreatedDate, 'DD/Mon/YYYY')) as ordercreateddate, o.installedappid as orderinstalledappid, o.SalesPersonId, sp.ContactName as SalesPersonName, o.Organizationid, org.contactname as OrganizationName, o.OrgContactId, orgc.contactname as orgcontactname, o.ordertypeid, i.PackSize, i.PackCount, o.branchid, ca.aliasname as branchname, " + EstimateId.ToString() + ", " + UserId.ToString() + ", " + TenantId.ToString() + ", '" + VersionGuid + "', 1, '" + Date.ToString() + "'::timestamp without time zone, '" + Date.ToString() + "'::timestamp without time zone, " + UserId.ToString() + ", 0, 0, 0, '', 0, '', 0, " + InstalledAppId.ToString() + " from GalmelioTransact_OrderItems oi inner join GalmelioTransact_Orders o on oi.orderid = o.orderid inner join GalmelioCrm_ContactAddress ca on o.branchid = ca.contactaddressid inner join GalmelioTransact_Items i on oi.ItemId = i.ItemId inner join GalmelioCrm_Contacts sp on sp.ContactId = o.SalesPersonId inner join GalmelioCrm_Contacts org on org.ContactId = o.OrganizationId left join GalmelioCrm_Contacts orgc on orgc.ContactId = o.OrgContactId inner join (select s.stageid, ss.refstatusid from Ellano_Stages s inner join Ellano_StageStatus ss on s.stagestatusid = ss.stagestatusid) as s on o.StageId = s.StageId where s.RefStatusId in (3,5) and o.OrderDate < now() and oi.OrderItemStatusId in (1,2,3))q where PendingPacks > 0 and branchid in (select cast(unnest(string_to_array(Trim(Both '|' from branchids), '|')) as bigint) as branchids from (select case when coalesce(branchids, '') = '' or branchids = '0' then (select string_agg(branchid::text, '|') from galmeliocrm_branches) else branchids end as branchids from galmeliotransact_estimates where estimateid = " + EstimateId.ToString() + " group by branchids)q)\n\n\n";

            int result = await ExecuteAsync(srequest, Sql);

            return ActionResponse.CreateSuccessResponse("Purchase Plan Details Saved Successfully.");
        }
    }
}
