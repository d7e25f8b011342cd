/*
 * Rebuilds the stored purchase-plan calculation rows for one estimate and moves a planning
 * estimate to the first stage of a given status. SavePurchasePlanCalculationsDataAsync loads the
 * estimate, its purchase-plan items and per-item alias, availability, branch and settings data,
 * then builds one SQL script: a delete of the estimate's old rows, a sequence reset, and one
 * INSERT per item. The script runs in a single ExecuteAsync call at the end. Each insert includes
 * a six-month delivery history and a normal-quantile value from Inverse for the service level.
 * ChangePurchasePlanStageAsync works separately, through the app and stage managers.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;

using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Helpers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using System.Net.Http;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        #region Functions

        /// <summary>
        /// Returns success even when the estimate is not found; in that case nothing is deleted or
        /// written.
        /// </summary>
        public async Task<ActionResponse> SavePurchasePlanCalculationsDataAsync(ActionRequest arequest, long EstimateId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);

            long UserId = arequest.Identity.UserId;
            long TenantId = arequest.Identity.TenantId;
            // A single GUID and a single timestamp are shared by every row inserted in one save,
            // so all rows of a run carry the same version and dates.
            string VersionGuid = Guid.NewGuid().ToString();
            DateTime Date = DateTime.UtcNow;

            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();

            SelectResponse<Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);
            if (EstimateInfo.Result != null)
            {
                Estimate estInfo = EstimateInfo.Result;

                // The item list drives the whole method: its ids feed every lookup below, and each
                // of its entries yields at most one INSERT.
                SelectResponse<List<OrderItem>> purchasePlanData = await GetPurchasePlanDataAsync(srequest, estInfo.LobId, estInfo.BranchIds, DateTime.UtcNow, 0, 2);

                string ItemIds = "";

                if (purchasePlanData.Result != null)
                {
                    if (purchasePlanData.Result != null)
                    {
                        purchasePlanData.Result.ForEach(x =>
                        {
                            // Builds a comma-separated id list, e.g. items 7, 9 and 12 become
                            // "7,9,12" after the trailing comma is trimmed; with no items it stays
                            // empty.
                            ItemIds += x.ItemId.ToString() + ",";
                        });

                        ItemIds = ItemIds.Trim(',');
                    }
                }

                // These three are declared outside the item loop, so an item without an alias
                // record keeps the values set for an earlier item, or zero for the first one.
                decimal LeadTime = 0;
                decimal SDLeadTime = 0;
                decimal ServiceLevel = 0;

                SelectResponse<List<ItemAlias>> ItemAliasListInfo = await _itemManager.GetItemAliasListAsync(srequest, ItemIds, estInfo.OrganizationId);

                SelectResponse<PurPlanLoB> PurPlanInfo = await GetPurPlanLoBSettingsAsync(srequest, estInfo.LobId, estInfo.BranchIds, 0);


                SelectResponse<List<ItemAvailability>> ItemsAvailability = await _itemManager.GetItemsAvailabilityAsync(srequest, ItemIds, estInfo.BranchIds, false);

                SelectResponse<List<ItemPortal>> ItemBranchesInfo = await _itemManager.GetItemsPortalsByBranchIdsAsync(srequest, ItemIds, estInfo.BranchId.ToString());

                SelectResponse<InventoryApplyType> InventoryInfo = await GetInventoryApplyTypeAsync(srequest, estInfo.LobId, OrderType.PurchaseOrder, estInfo.BillingAddressId);

                // The inventory apply type decides below whether quantities are stored as raw
                // quantities or converted to packs.
                int InventoryApplyType = (int)InventoryInfo.Result;

                // The script deletes the estimate's previous rows first, so rerunning the save
                // replaces the data rather than adding to it; this runs even when there are no
                // items.
                string Sql = $"Delete from GalmelioTransact_PurchasePlanCalculationsData where EstimateId = {EstimateId};\n\n\n";

                // Points the id sequence at the highest existing id, or, on an empty table, at a
                // base built from the database code times 10^10 plus the table's identity id times
                // 10^7. For example, code 3 and identity 12 give 30120000000. With the true flag,
                // the next id is one above that value.
                Sql += "select setval('GalmelioTransact_PurchasePlanCalculationsData_PurchasePlanCalculationDataId_Seq', (select coalesce(max(PurchasePlanCalculationDataId), (select ((Select dbcode from _db)::bigint * 10000000000) + ((Select tableidentityid from _tableidentity where tablename = 'galmeliotransact_purchaseplancalculationsdata')::bigint * 10000000))) from GalmelioTransact_PurchasePlanCalculationsData), true);\n\n\n";

                if (purchasePlanData.Result != null)
                {

                    foreach (OrderItem dr in purchasePlanData.Result)
                    {
                        long ItemId = dr.ItemId;
                        decimal PackSize = decimal.Parse(dr.PackSize.ToString());
                        decimal PackCount = decimal.Parse(dr.PackCount.ToString());

                        // Zero pack sizes or counts are treated as 1 so the pack divisions below
                        // never divide by zero.
                        if (PackSize == 0)
                            PackSize = 1;

                        if (PackCount == 0)
                            PackCount = 1;

                        decimal Total_InwardOrder = decimal.Parse(dr.InwardOrderQty.ToString());
                        decimal Total_OutwardOrder = decimal.Parse(dr.OutwardOrderQty.ToString());
                        decimal Total_InwardDelivered = decimal.Parse(dr.InwardDeliveredQty.ToString());
                        decimal Total_OutwardDelivered = decimal.Parse(dr.OutwardDeliveredQty.ToString());

                        decimal InwardOrder = Total_InwardOrder;
                        decimal OutwardOrder = Total_OutwardOrder;
                        decimal Avail = 0;

                        // Availability defaults to 0 when the item has no availability record.
                        ItemAvailability AvailInfo = ItemsAvailability.Result.Find(x => x.ItemId == dr.ItemId);

                        if (AvailInfo != null)
                        {
                            Avail = AvailInfo.Quantity;
                            decimal AvailQty = AvailInfo.Quantity;
                            decimal AvailPacks = AvailInfo.Packs;
                            decimal AvailPieces = AvailInfo.Pieces;
                        }

                        // For these two apply types, quantities become packs by dividing by
                        // PackCount × PackSize. For example, 240 ordered with size 12 and count 2
                        // gives 10 packs, and 48 delivered gives 2 packs, so InwardOrder becomes
                        // the 8 packs still outstanding.
                        if (InventoryApplyType == (int)Inventory.Enums.InventoryApplyType.BothPacksPieces || InventoryApplyType == (int)Inventory.Enums.InventoryApplyType.FIFO)
                        {
                            decimal Total_InwardOrderPacks = RoundHelper.AwayFromZero(srequest, Total_InwardOrder / (PackCount * PackSize));
                            decimal Total_OutwardOrderPacks = RoundHelper.AwayFromZero(srequest, Total_OutwardOrder / (PackCount * PackSize));

                            decimal Total_InwardDeliveredPacks = RoundHelper.AwayFromZero(srequest, Total_InwardDelivered / (PackCount * PackSize));
                            decimal Total_OutwardDeliveredPacks = RoundHelper.AwayFromZero(srequest, Total_OutwardDelivered / (PackCount * PackSize));

                            decimal Total_InwardQuantity = InwardOrder - Total_InwardDelivered;
                            decimal Total_OutwardQuantity = Total_OutwardOrder - Total_OutwardDelivered;
                            // Without the conversion, InwardOrder and OutwardOrder keep the total
                            // ordered quantity, not the ordered-minus-delivered figure.
                            InwardOrder = Total_InwardOrderPacks - Total_InwardDeliveredPacks;
                            OutwardOrder = Total_OutwardOrderPacks - Total_OutwardDeliveredPacks;

                            Avail = RoundHelper.AwayFromZero(srequest, Avail / (PackCount * PackSize));
                        }

                        ItemPortal ItemBranchInfo = ItemBranchesInfo.Result.Find(x => x.ItemId == dr.ItemId);

                        ItemAlias ItemAliasInfo = ItemAliasListInfo.Result.Find(x => x.ItemId == dr.ItemId);
                        bool IsManualEntry = false;

                        if (ItemBranchInfo != null)
                        {
                            IsManualEntry = ItemBranchInfo.IsManualEntry;
                            // Items flagged as manual entry for the branch are skipped entirely,
                            // so no row is written for them.
                            if (ItemBranchInfo.IsManualEntry)
                                continue;
                        }

                        if (ItemAliasInfo != null)
                        {
                            decimal PurPlan_LeadTime = 0;
                            decimal PurPlan_SDLeadTime = 0;
                            decimal PurPlan_ServiceLevel = 0;

                            if (PurPlanInfo.Result != null)
                            {
                                PurPlan_LeadTime = PurPlanInfo.Result.LeadTime;
                                PurPlan_SDLeadTime = PurPlanInfo.Result.SDLeadTime;
                                PurPlan_ServiceLevel = PurPlanInfo.Result.ServiceLevel;
                            }

                            // A zero per-item value falls back to the line-of-business setting;
                            // both sources are divided by 30, e.g. 45 becomes 1.5. Only the
                            // per-item path goes through the request's rounding.
                            LeadTime = ItemAliasInfo.LeadTime == 0 ? (Convert.ToDecimal(PurPlan_LeadTime / 30)) : RoundHelper.AwayFromZero(srequest, ItemAliasInfo.LeadTime / 30);
                            SDLeadTime = ItemAliasInfo.SDLeadTime == 0 ? Convert.ToDecimal(PurPlan_SDLeadTime / 30) : RoundHelper.AwayFromZero(srequest, ItemAliasInfo.SDLeadTime / 30);
                            // Service level is turned from a percentage into a probability, e.g.
                            // 95 becomes 0.95, which is the form Inverse expects.
                            ServiceLevel = ItemAliasInfo.ServiceLevel == 0 ? Convert.ToDecimal(PurPlan_ServiceLevel / 100) : RoundHelper.AwayFromZero(srequest, ItemAliasInfo.ServiceLevel / 100);
                        }

                        decimal MinQty = 0;
                        decimal ReOrderQty = 0;
                        decimal AvgQty = 0;

                        decimal MinPacks = 0;
                        decimal ReOrderPacks = 0;
                        decimal AvgPacks = 0;

                        //Branch Item info

                        if (ItemBranchInfo != null)
                        {
                            MinQty = ItemBranchInfo.MinQty;
                            ReOrderQty = ItemBranchInfo.RoQ;
                            AvgQty = ItemBranchInfo.Avg;

                            // The pack fields start as the plain quantities and are only divided
                            // into packs for the two pack-based apply types. For example, a
                            // reorder quantity of 25 with 24 pieces per pack becomes 1 pack.
                            MinPacks = ItemBranchInfo.MinQty;
                            ReOrderPacks = ItemBranchInfo.RoQ;
                            AvgPacks = ItemBranchInfo.Avg;

                            if ((InventoryApplyType == (int)Inventory.Enums.InventoryApplyType.BothPacksPieces || InventoryApplyType == (int)Inventory.Enums.InventoryApplyType.FIFO) && !ItemBranchInfo.IsManualEntry)
                            {
                                MinPacks = RoundHelper.AwayFromZero(MinPacks / (PackCount * PackSize), 0);
                                ReOrderPacks = RoundHelper.AwayFromZero(ReOrderPacks / (PackCount * PackSize), 0);
                                AvgPacks = RoundHelper.AwayFromZero(AvgPacks / (PackCount * PackSize), 0);
                            }
                        }

                        // Out-of-range probabilities, including a service level of 0, give NaN
                        // from Inverse; that is stored as 0 instead.
                        double sinv = Inverse((double)ServiceLevel);

                        if (Double.IsNaN(sinv))
                            sinv = 0;

                        //History Calculation

                        int months = 6;

                        DateTime nowDate = DateTime.UtcNow;
                        DateTime last6MonthsDate = nowDate.AddMonths(-months);

                        int[] DcStatusIds = new int[] { (int)DcStatus.Approved, (int)DcStatus.Closed };

                        string BranchIds = estInfo.BranchIds;

                        // A branch list of "0" or empty is expanded to every branch the company
                        // manager returns. This lookup repeats for each item, and the INSERT still
                        // records the estimate's original branch text.
                        if (BranchIds == "0" || BranchIds == "")
                        {
                            SelectResponse<List<Branch>> branchesInfo = await _companyManager.GetBranchesAsync(srequest);

                            if (branchesInfo.Result != null)
                            {
                                branchesInfo.Result.ForEach(x =>
                                {
                                    BranchIds += x.BranchId.ToString() + ",";
                                });

                                BranchIds = BranchIds.Trim(',');
                            }
                        }

                        // History covers store delivery documents with approved or closed status,
                        // dated within the last six months up to now, for this item.
                        Exp expr = Exp.Eq("DcTypeId", (int)DcType.Store);
                        expr &= Exp.In("RefStatusId", DcStatusIds);
                        expr &= Exp.Between("DcDate", last6MonthsDate, nowDate);

                        // Accepts both "|" and "," as separators and drops empty pieces, so "3|5,"
                        // yields branches 3 and 5; if nothing remains, no branch filter is
                        // applied.
                        string[] Branches_Array = BranchIds.Replace("|", ",").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

                        if (Branches_Array.Length > 0)
                        {
                            long[] Branch_Ids = Array.ConvertAll(Branches_Array, s => long.Parse(s));
                            expr &= Exp.In("BranchId", Branch_Ids);
                        }

                        expr &= Exp.Eq("ItemId", ItemId);

                        // The query returns one row per calendar month and delivery type, summing
                        // delivered quantities. Outward quantities are summed for types 2 and 4
                        // and inward quantities for types 1 and 3.
                        Select Select = new Select().From("GalmelioTransact_Dcs d")
                            .InnerJoin("GalmelioTransact_DcItems dci", Exp.EqColumns("d.DcId", "dci.DcId"))
                            .InnerJoin("GalmelioTransact_Orders o", Exp.EqColumns("o.OrderId", "d.OrderId"))
                            .InnerJoin("Unibase_Stages s", Exp.EqColumns("d.StageId", "s.StageId"))
                            .InnerJoin("Unibase_StageStatus ss", Exp.EqColumns("s.StageStatusId", "ss.StageStatusId"))
                            .Where(expr)
                            .Columns("to_char(DcDate, 'mm') as InvoiceMonth, case when dctypeid in (2, 4) then sum(out_DeliveredQty) when dctypeid in (1, 3) then sum(in_deliveredqty) end as Quantity")
                            .GroupBy("to_char(DcDate, 'mm'), dctypeid");

                        DataTable dt = await GetDataTableAsync(srequest, Select, Select.GetParameters(SqlDialect.Default()));

                        decimal Q1 = 0;
                        decimal Q2 = 0;
                        decimal Q3 = 0;
                        decimal Q4 = 0;
                        decimal Q5 = 0;
                        decimal Q6 = 0;
                        decimal Q7 = 0;

                        List<decimal> Quantities = new List<decimal>();

                        if (dt != null)
                            foreach (DataRow qt in dt.Rows)
                            {
                                // The second column is the summed quantity. The month column is
                                // not read, so position in the list follows the order in which the
                                // rows come back.
                                Quantities.Add(decimal.Parse(qt[1].ToString()));
                            }

                        // Pads the list with zeros up to six entries so that Q1 to Q6 can always
                        // be indexed. For example, two returned months give two values followed by
                        // four zeros.
                        if (Quantities.Count() < 6)
                        {
                            for (int i = Quantities.Count; 6 > Quantities.Count; i++)
                            {
                                Quantities.Add(decimal.Zero);
                            }
                        }
                        Q1 = Quantities[0];
                        Q2 = Quantities[1];
                        Q3 = Quantities[2];
                        Q4 = Quantities[3];
                        Q5 = Quantities[4];
                        Q6 = Quantities[5];

                        // A six-month window can touch seven calendar months, for example a
                        // partial starting month plus the current month, so a seventh row fills
                        // Q7. Quantitiescount records how many entries exist, including any
                        // padding.
                        if (Quantities.Count > 6)
                        {
                            Q7 = Quantities[6];
                        }

                        // Branch ids and names are quoted through ToSqlLiteral; the numbers and the date are
                        // written in the invariant culture (the date as ISO text), whatever the server's culture.
                        Sql += "INSERT INTO GalmelioTransact_PurchasePlanCalculationsData (itemid, packsize, packcount, avail, branchids, branchnames, estimateid, leadtime, servicelevel, sdleadtime, inwardorder, outwardorder, sinv, quantitiescount, q1, q2, q3, q4, q5, q6, q7, ismanualentry, minpacks, reorderpacks, avgpacks, minqty, reorderqty, avgqty, createdby, tenantid, versionguid, statusid, createddate, lastupdateddate, lastupdatedby, latid, lngid, ownerid, remoteid, sourceid, ipaddress, deviceid, installedappid) values (" + ItemId.ToString() + ", " + PackSize.ToString(CultureInfo.InvariantCulture) + ", " + PackCount.ToString(CultureInfo.InvariantCulture) + ", " + Avail.ToString(CultureInfo.InvariantCulture) + ", " + ToSqlLiteral(estInfo.BranchIds) + ", " + ToSqlLiteral(estInfo.BranchIds_Text) + ", " + EstimateId.ToString() + ", " + LeadTime.ToString(CultureInfo.InvariantCulture) + ", " + ServiceLevel.ToString(CultureInfo.InvariantCulture) + ", " + SDLeadTime.ToString(CultureInfo.InvariantCulture) + ", " + InwardOrder.ToString(CultureInfo.InvariantCulture) + ", " + OutwardOrder.ToString(CultureInfo.InvariantCulture) + ", " + sinv.ToString(CultureInfo.InvariantCulture) + ", " + Quantities.Count.ToString() + ", " + Q1.ToString(CultureInfo.InvariantCulture) + ", " + Q2.ToString(CultureInfo.InvariantCulture) + ", " + Q3.ToString(CultureInfo.InvariantCulture) + ", " + Q4.ToString(CultureInfo.InvariantCulture) + ", " + Q5.ToString(CultureInfo.InvariantCulture) + ", " + Q6.ToString(CultureInfo.InvariantCulture) + ", " + Q7.ToString(CultureInfo.InvariantCulture) + ", " + IsManualEntry.ToString() + ", " + MinPacks.ToString(CultureInfo.InvariantCulture) + ", " + ReOrderPacks.ToString(CultureInfo.InvariantCulture) + ", " + AvgPacks.ToString(CultureInfo.InvariantCulture) + ", " + MinQty.ToString(CultureInfo.InvariantCulture) + ", " + ReOrderQty.ToString(CultureInfo.InvariantCulture) + ", " + AvgQty.ToString(CultureInfo.InvariantCulture) + ", " + UserId.ToString() + ", " + TenantId.ToString() + ", '" + VersionGuid + "', 1, '" + Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'::timestamp without time zone, '" + Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'::timestamp without time zone, " + UserId.ToString() + ", 0, 0, 0, '', 0, '', 0, 0)\n\n\n";
                    }
                }

                // All statements run together here, the delete and sequence reset before the
                // inserts.
                int res = await ExecuteAsync(srequest, Sql);

            }

            return ActionResponse.CreateSuccessResponse("Purchase Plan Calculations Data Saved Successfully.");
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any embedded quote, e.g. O'Neil becomes
        /// 'O''Neil'. Null becomes ''.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        #region Normal distribution inverse

        //Computes the inverse cumulative normal distribution function with rational approximations
        //in the main body of the distribution and in its tails, with no iterations.
        //As input, the algorithm accepts the argument p, which must be a probability from the interval (0,1),
        //endpoints excluded.
        public static double Inverse(double p)
        {
            double[] a = { -3.969683028665376e+01, 2.209460984245205e+02, -2.759285104469687e+02, 1.383577518672690e+02, -3.066479806614716e+01, 2.506628277459239e+00 }; //Coefficients in rational approximations
            double[] b = { -5.447609879822406e+01, 1.615858368580409e+02, -1.556989798598866e+02, 6.680131188771972e+01, -1.328068155288572e+01 }; //Coefficients in rational approximations
            double[] c = { -7.784894002430293e-03, -3.223964580411365e-01, -2.400758277161838e+00, -2.549732539343734e+00, 4.374664141464968e+00, 2.938163982698783e+00 }; //Coefficients in rational approximations
            double[] d = { 7.784695709041462e-03, 3.224671290700398e-01, 2.445134137142996e+00, 3.754408661907416e+00 }; //Coefficients in rational approximations


            // Probabilities below plow or above phigh use the tail formula; the rest use the
            // central rational approximation.
            double plow = 0.02425;
            double phigh = 1 - plow;
            double q, r;

            // Lower tail: q = sqrt(-2 ln p) grows as p nears 0, and the result is negative. At p =
            // 0 the infinite terms give NaN, which the caller replaces with 0.
            if (p < plow)
            {
                q = Math.Sqrt(-2 * Math.Log(p));
                return (((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((d[0] * q + d[1]) * q + d[2]) * q + d[3]) * q + 1);
            }
            else if (phigh < p)
            {
                // Upper tail: mirrors the lower-tail formula on 1 − p with the sign flipped, so
                // results are positive. A p of 1 or more gives NaN.
                q = Math.Sqrt(-2 * Math.Log(1 - p));
                return -(((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((d[0] * q + d[1]) * q + d[2]) * q + d[3]) * q + 1);
            }
            else
            {
                // Central region: centred on 0.5, so p = 0.5 gives q = 0 and a result of 0, while
                // p = 0.95 gives about 1.645.
                q = p - 0.5;
                r = q * q;
                return (((((a[0] * r + a[1]) * r + a[2]) * r + a[3]) * r + a[4]) * r + a[5]) * q / (((((b[0] * r + b[1]) * r + b[2]) * r + b[3]) * r + b[4]) * r + 1);
            }
        }

        #endregion

        /// <summary>
        /// Moves the estimate to the first stage that the planning app defines for RefStatusId. An
        /// error is returned only when that app is not installed; a missing estimate or stage still
        /// returns success.
        /// </summary>
        public async Task<ActionResponse> ChangePurchasePlanStageAsync(ActionRequest arequest, int RefStatusId, long EstimateId)
        {

            SelectRequest srequest = SelectRequest.FromRequest(arequest);

            string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();

            SelectResponse<Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

            if (EstimateInfo.Result != null)
            {
                // Production-plan estimates look up their stages in the production planning app
                // instead of the purchase planning app.
                if (EstimateInfo.Result.EstimateTypeId == (int)EstimateType.ProductionPlan)
                {
                    appUniqueName = "Galmelio_Extension_Transact_ProductionPlanning_App_ProductionPlanning";
                }

                SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

                if (InstalledAppInfo.Result != null)
                {
                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, RefStatusId);

                    if (stageInfo.Result != null)
                    {
                        long NewStageId = stageInfo.Result.StageId;

                        // The stage change is skipped when the estimate is already at the target
                        // stage.
                        if (NewStageId != EstimateInfo.Result.StageId)
                        {
                            // The request carries the estimate's current stage and version GUID
                            // alongside the new stage id. The app id sent is the estimate's own
                            // installed app, not the one used to find the stage.
                            ChangeStage StageReq = new ChangeStage
                            {
                                StageId = NewStageId,
                                InstalledAppId = EstimateInfo.Result.InstalledAppId,
                                OldStageId = EstimateInfo.Result.StageId,
                                VersionGuid = EstimateInfo.Result.VersionGuid
                            };

                            ActionResponse response = await _stageManager.ChangeStageAsync(arequest, StageReq);
                        }
                    }
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("1", $"App with uniquekey - '{appUniqueName}' not found");
                }

            }

            return ActionResponse.CreateSuccessResponse("Purchase Plan Items Stage Changed Successfully.");
        }

        #endregion

    }
}
