/*
 * Decides whether an order affects inventory directly or indirectly, using per-lob settings, and
 * works out outstanding quantities on payback claim orders. GetInventoryApplyTypeAsync resolves
 * the lob and picks a setting name from the order type. It then hands the lookup to
 * GetInventorySettingsAsync, which prefers a branch-specific row over one stored under branch 0.
 * GetClaimPendingQuantityAsync sums the claim's item quantities and runs aggregate SQL over Dc
 * items joined to those order items, split by Dc type, to derive pending in and out quantities.
 * Both selects change the filter and sort of the SelectRequest they are given.
 */
using System;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.Transact.Orders.Requests;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        
        /// <summary>
        /// Gives three outcomes: Indirect when the lob is not found, the parsed stored value when a
        /// setting row exists, and Direct otherwise.
        /// </summary>
        [SelectMethod(
           ApiName = "getinventoryapplytype",
           ParamName1 = "lobid",
           ParamName2 = "type",
           ParamName3 = "branchid",
           AppName = "transact",
           Description = "getinventoryapplytype",
           UniqueName = "galmelio_transact_settings_getinventoryapplytype",
           MethodName = "getinventoryapplytype",
           ModuleName = "settings",
           PackageName = "galmelio"
           )]
        public async Task<SelectResponse<InventoryApplyType>> GetInventoryApplyTypeAsync(SelectRequest srequest, long LobId, OrderType type, long BranchId)
        {
            // The lob manager is resolved from the container on every call rather than held in a
            // field.
            ILobManager lobManager = DependencyConfig.Resolve<ILobManager>();
            var lobInfo = await lobManager.GetLobAsync(srequest, LobId);
            // An unknown lob falls back to Indirect, unlike the Direct fallback used when only the
            // setting is missing.
            if (lobInfo.Result == null)
                return new SelectResponse<InventoryApplyType>()
                {
                    Result = InventoryApplyType.Indirect
                };
            // Any order type not listed below reads the sales setting. For example,
            // OrderType.Sales matches the condition and reads the purchase setting.
            string UniqueName = "Galmelio_Extension_Transact_Orders_Setting_SalesInventoryType";
            if (type == OrderType.Purchase || type == OrderType.PaybackSale || type == OrderType.Sales || type == OrderType.ConsignmentAdjustment || type == OrderType.JobOutward)
                UniqueName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseInventoryType";
            // Settings are keyed by the lob's VersionGuid, not its numeric id, so the lob must be
            // loaded first.
            var setingInfo = await this.GetInventorySettingsAsync(srequest, lobInfo.Result.VersionGuid, UniqueName, BranchId);
            if (setingInfo.Result != null)
            {
                string SettingValue = setingInfo.Result.SettingValue;
                // Enum.Parse accepts a member name or a numeric string, is case-sensitive, and
                // throws on text that matches neither.
                InventoryApplyType InventoryApplyType = (InventoryApplyType)Enum.Parse(typeof(InventoryApplyType), SettingValue);
                return new SelectResponse<InventoryApplyType>()
                {
                    Result = InventoryApplyType
                };
            }

            // A lob with no matching setting row at either branch level defaults to Direct.
            return new SelectResponse<InventoryApplyType>()
            {
                Result = InventoryApplyType.Direct
            };
        }

        /// <summary>
        /// Finds the setting row for one lob version and name, at the given branch or at branch 0.
        /// </summary>
        public async Task<SelectResponse<LobInventorySettings>> GetInventorySettingsAsync(SelectRequest srequest, string VersionGuid, string SettingName, long BranchId)
        {
            // Branch 0 holds the lob-wide default, and the In filter fetches it together with the
            // branch's own row. When BranchId is 0, both entries are the same.
            long[] BranchIds = { 0, BranchId };
            // Starts from any filter already on srequest, so the new conditions are ANDed with the
            // caller's. The modified filter stays on srequest after return.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(LobInventorySettings.Property.VersionGuid.ToString(), VersionGuid);
            exp &= Exp.Eq(LobInventorySettings.Property.SettingName.ToString(), SettingName);
            exp &= Exp.In(LobInventorySettings.Property.BranchId.ToString(), BranchIds);
            srequest.Filter(exp);
            // Descending BranchId puts a positive branch's row ahead of the branch-0 default. For
            // BranchId 7 with rows at 0 and 7, the order is 7 then 0, so the branch override wins.
            srequest.SortBy(new Unibase.Data.Sorting.SortList()
            {
                new Unibase.Data.Sorting.Sort(LobInventorySettings.Property.BranchId.ToString(), Unibase.Data.Enums.SortOrder.Descending)
                
            }
            );
            // Which of the two candidate rows reaches GetSingleAsync first depends only on the
            // sort above.
            return await GetSingleAsync<LobInventorySettings>(srequest);
        }

        #region "Claim"

        /// <summary>
        /// Returns a zero-filled summary for any order type other than PaybackPurchase or
        /// PaybackSale, because neither branch below runs.
        /// </summary>
        [SelectMethod(
        ApiName = "getclaimpendingquantity",
        ParamName1 = "claimid",
        AppName = "transact",
        Description = "get claim pending quantity",
        UniqueName = "galmelio_transact_orders_getclaimpendingquantity",
        MethodName = "getclaimpendingquantity",
        ModuleName = "orders",
        PackageName = "galmelio"
        )]
        public async Task<SelectResponse<OrderItemQuantitySummary>> GetClaimPendingQuantityAsync(SelectRequest srequest, long ClaimId)
        {
            // Every counter starts at zero. Fields a branch does not compute are reported as zero.
            decimal Qty = new decimal();
            string Sql = null;
            var OrderInfo = await GetOrderAsync(srequest, ClaimId);
            decimal ClaimIn_PendingQty = new decimal(); decimal ClaimOut_PendingQty = new decimal(); decimal In_Qty = new decimal();
            decimal Out_Qty = new decimal(); decimal ClaimOut_Qty = new decimal(); decimal ClaimIn_Qty = new decimal();
            decimal ClaimInOut_Qty = new decimal();
            if (OrderInfo.Result.OrderTypeId == (long)OrderType.PaybackPurchase)
            {
                // The ordered quantity is the sum over the claim's items and stays 0 when no items
                // come back.
                var OrderItemInfo = await _GetOrderItemsAsync(srequest, ClaimId);
                if (OrderItemInfo.Result != null)
                {
                    OrderItemInfo.Result.ForEach(x =>
                    {
                        Qty = Qty + x.Quantity;
                    });
                }
                // COALESCE counts a null delivered quantity as zero inside the sum. The 0::numeric
                // cast is PostgreSQL syntax.
                var ClaimInQty_Col = new string[] { "sum(COALESCE(in_deliveredqty, 0::numeric)) as Claimin_qty" };
                // The joins restrict the sum to Dc items whose order item belongs to this claim
                // and whose Dc is a DirectDelivery.
                var select = new Select()
                            .From("GalmelioTransact_DcItems dci")
                            .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                            .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                            .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.DirectDelivery).Columns(ClaimInQty_Col);
                Sql = select.ToString();
                // The SQL text and the parameters from GetParameters are sent together, so ClaimId
                // and the Dc type are bound rather than spliced into the text.
                ClaimIn_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // Outward Dc quantities are kept apart from DirectOutwards ones. This total is
                // reported as ClaimIn_DcQty.
                var ClaimInOutQty_Col = new string[] { "sum(COALESCE(out_deliveredqty, 0::numeric)) as Claimin_outqty" };
                select = new Select()
                    .From("GalmelioTransact_DcItems dci")
                    .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                    .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                    .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.Outward)
                    .Columns(ClaimInOutQty_Col);
                Sql = select.ToString();
                ClaimInOut_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // DirectOutwards quantities fill Out_Qty, which is reported as Out_DcQty.
                var OutQty_Col = new string[] { "sum(COALESCE(out_deliveredqty, 0::numeric)) as out_qty" };
                select = new Select()
                    .From("GalmelioTransact_DcItems dci")
                    .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                    .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                    .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.DirectOutwards)
                    .Columns(OutQty_Col);
                Sql = select.ToString();
                Out_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // Claimed in is ordered minus received, and claimed out is received minus
                // everything sent back. With Qty 10, ClaimIn 6, ClaimInOut 2 and Out 1, pending in
                // is 4 and pending out is 6 - 3 = 3.
                ClaimIn_PendingQty = Qty - ClaimIn_Qty;
                ClaimOut_PendingQty = ClaimIn_Qty - (ClaimInOut_Qty + Out_Qty);
            }
            else if (OrderInfo.Result.OrderTypeId == (long)OrderType.PaybackSale)
            {
                // Mirrors the purchase branch with directions swapped: goods leave first through
                // DirectOutwards, then come back through DirectDelivery and Inward Dcs.
                var OrderItemInfo = await _GetOrderItemsAsync(srequest, ClaimId);
                if (OrderItemInfo.Result != null)
                {
                    OrderItemInfo.Result.ForEach(x =>
                    {
                        Qty = Qty + x.Quantity;
                    });
                }
                // The out quantity on DirectOutwards Dcs counts as the quantity already sent out
                // on the claim.
                var ClaimOutQty_Col = new string[] { "sum(COALESCE(out_deliveredqty, 0::numeric)) as Claimout_qty" };
                var select = new Select()
                            .From("GalmelioTransact_DcItems dci")
                            .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                            .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                            .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.DirectOutwards).Columns(ClaimOutQty_Col);
                Sql = select.ToString();
                ClaimOut_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // The in quantity on DirectDelivery Dcs counts toward what has returned against
                // the claim.
                var ClaimInQty_Col = new string[] { "sum(COALESCE(in_deliveredqty, 0::numeric)) as Claimin_qty" };
                select = new Select()
                            .From("GalmelioTransact_DcItems dci")
                            .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                            .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                            .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.DirectDelivery).Columns(ClaimInQty_Col);
                Sql = select.ToString();
                ClaimIn_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // Inward Dcs also count as returned, reported separately as In_DcQty.
                var InQty_Col = new string[] { "sum(COALESCE(in_deliveredqty, 0::numeric)) as in_qty" };
                select = new Select()
                            .From("GalmelioTransact_DcItems dci")
                            .InnerJoin("GalmelioTransact_Dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                            .InnerJoin("GalmelioTransact_OrderItems oi", Exp.EqColumns("oi.orderitemid", "dci.orderitemid"))
                            .Where("oi.OrderId", ClaimId).Where("dc.DcTypeId", (long)DcType.Inward).Columns(InQty_Col);
                Sql = select.ToString();
                In_Qty = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                // With Qty 8, ClaimOut 5, ClaimIn 1 and In 2, pending out is 8 - 5 = 3 and pending
                // in is 5 - 3 = 2.
                ClaimOut_PendingQty = Qty - ClaimOut_Qty;
                ClaimIn_PendingQty = ClaimOut_Qty - (ClaimIn_Qty + In_Qty);
            }
            // PaybackPurchase leaves In_DcQty and ClaimOut_Qty at 0, while PaybackSale leaves
            // Out_DcQty and ClaimIn_DcQty at 0.
            OrderItemQuantitySummary model = new OrderItemQuantitySummary()
            {
                Pending_ClaimIn_Qty = ClaimIn_PendingQty,
                Pending_ClaimOut_Qty = ClaimOut_PendingQty,
                In_DcQty = In_Qty,
                Out_DcQty = Out_Qty,
                ClaimIn_Qty = ClaimIn_Qty,
                ClaimOut_Qty = ClaimOut_Qty,
                ClaimIn_DcQty = ClaimInOut_Qty,
                OrderedQty = Qty
            };
            return new SelectResponse<OrderItemQuantitySummary>
            {
                Result = model
            };
        }

        #endregion
    }
}
