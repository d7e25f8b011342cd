/*
 * Builds a draft purchase order (Order) from a stored purchase indent, working out how much of
 * each indented item still needs ordering. GetPurchaseIndentDetailsAsync loads the indent,
 * requires an installed app and a companyid identity setting, and fills branch, warehouse,
 * organization and price-code fields. It then takes the lines from one of two pending-item
 * helpers, chosen by the OrderType argument. Each helper subtracts branch stock and quantities
 * already placed on linked order or estimate lines from each indent line, keeping only lines with
 * a positive remainder. The line-of-business of the first returned line then drives the settings,
 * permissions and leverage lookups.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using Unibase.Platform.Series.Managers;
using Galmelio.CRM.Companies.Managers;
using System;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.PriceLists.Managers;
using System.Collections.Generic;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Orders.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using System.Linq;
using Newtonsoft.Json.Linq;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Automation.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Helpers;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Estimates.Infos;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : IOrderManager
    {
        #region SelectMethods

        /// <summary>
        /// Any early exit still returns a success response carrying the partly filled Order, with
        /// the reason in the message and a count of 0, so callers must read the message to tell a
        /// full draft from a partial one.
        /// </summary>
        [SelectMethod(ApiName = "getpurchaseindentdetails", ParamName1 = "purchaseindentid", ParamName2 = "type", ModuleName = "orders", PackageName = "galmelio", UniqueName = "galmelio_transact_orders_getpurchaseindentdetails", MethodName = "getpurchaseindentdetails", AppName = "transact", Description = "getpurchaseindentdetails")]
        public async Task<SelectResponse<Order>> GetPurchaseIndentDetailsAsync(SelectRequest request, long PurchaseIndentId, OrderType Type)
        {
            // Returned on every path, including early exits, so fields set before an exit are
            // visible to the caller.
            Order res = new Order();

            // Managers are resolved from the container on each call, not injected into the class.
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            ILobManager _lobManager = DependencyConfig.Resolve<ILobManager>();
            IPriceListManager _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IEmployeeLeverageManager _employeeLeverageManager = DependencyConfig.Resolve<IEmployeeLeverageManager>();
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();

            // A copy of the incoming request is used so that filters added by the helpers below go
            // onto srequest rather than the caller's request.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            #region Get PurchaseIndent Info
            var PurchaseIndentInfo = await GetPurchaseIndentAsync(srequest, PurchaseIndentId);
            // With no indent there is nothing to copy, so the still-empty Order goes back with a
            // not-found message.
            if (PurchaseIndentInfo.Result == null)
            {
                return SelectResponse<Order>.CreateSuccessResponse("Purchase Indent Not Found", res, 0);
            }
            #endregion
            #region Check App is Installed
            // Both unique names are fixed strings: the first must match an installed app, the
            // second names the order setting read per line-of-business further down.
            var appUniqueName = "Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
            var orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
            // The installed app's id is also what the permission lookup is keyed on, so without
            // the app the method stops here.
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
                res.InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            else return SelectResponse<Order>.CreateSuccessResponse("App with UniqueId - " + appUniqueName + " not found", res, 0);
            #endregion

            #region Get Default Company Details
            // Only the presence of a default branch setting is checked; the branch and company
            // actually used come from the indent on the next lines.
            long CompanyId = Convert.ToInt64(srequest.Identity.GetSetting<long>("companyid"));
            if (CompanyId == 0)
            {
                return SelectResponse<Order>.CreateSuccessResponse("Please Configure Default Branch", res, 0);
            }
            res.BranchId = PurchaseIndentInfo.Result.BranchId;
            res.CompanyId = PurchaseIndentInfo.Result.CompanyId;
            // The bill-from address id is the branch id itself.
            res.BillFromAddressId = res.BranchId;
            #endregion
            #region Set Branch details
            var companyInfo = await _companyManager.GetBranchAsync(srequest, res.BranchId);
            if (companyInfo.Result != null)
            {
                res.CompanyName = companyInfo.Result.CompanyName;
                res.BranchName = companyInfo.Result.BranchName;
                res.BillFromAddressName = companyInfo.Result.BranchName;
                res.BranchShortCode = companyInfo.Result.ShortCode;
                #region Set Warehouse Data
                // A DefaultWarehouseId of 0 means the branch has no default warehouse, so the
                // branch stands in as ship-from below.
                if (companyInfo.Result.DefaultWarehouseId != 0)
                {
                    res.ShipFromAddressId = companyInfo.Result.DefaultWarehouseId;
                    res.ShipFromAddressName = companyInfo.Result.DefaultWarehouseName;
                    // Falls back to the branch short code when the warehouse has none; for
                    // example, an empty warehouse code with branch code "BR1" gives "BR1".
                    res.WarehouseShortCode = string.IsNullOrEmpty(companyInfo.Result.DefaultWarehouseShortCode)
                        ? companyInfo.Result.ShortCode
                        : companyInfo.Result.DefaultWarehouseShortCode;
                }
                else
                {
                    // With no warehouse, goods ship from the branch address and the branch short
                    // code is used.
                    res.ShipFromAddressId = res.BranchId;
                    res.ShipFromAddressName = res.BranchName;
                    res.WarehouseShortCode = companyInfo.Result.ShortCode;
                }
                #endregion
            }
            #endregion
            #region Can Add Lobs
            // Drafts built here always carry a single line-of-business.
            res.IsMultipleLobs = false;
            #endregion

            #region Get Organization Data
            // OrganizationId is read from res as it stands at this point; nothing earlier in this
            // method assigns it.
            var organizationInfo = await _organizationManager.GetOrganizationByIdAsync(srequest, res.OrganizationId);
            if (organizationInfo.Result != null)
            {
                res.OrganizationTypeId = organizationInfo.Result.OrganizationTypeId;
            }
            #endregion
            #region Set Series Settings            
            // Series data is left as empty lists instead of null.
            res.SeriesSettings = new List<SeriesSetting>();
            res.SeriesList = new List<Series>();
            #endregion

            #region Get PriceCodeInfo
            // An OrganizationId of 0 selects the organization contact id instead as the key for
            // the price-code lookup.
            var ContactId = res.OrganizationId == 0 ? Convert.ToInt64(res.OrgContactId) : res.OrganizationId;
            var PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(srequest, ContactId, res.LobId);

            if (PriceCodeInfo.Result != null)
            {
                res.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                res.IsSeperateExcise = PriceCodeInfo.Result.IsSeperateExcise;
                res.AdvancePriceCodeId = PriceCodeInfo.Result.AdvancePriceCodeId;
            }
            #endregion

            // A fresh response object is used when Type is neither Sales nor Estimate, so no lines
            // are loaded and the null or empty check below skips the line block.
            var PurchaseIndentItemsInfo = new SelectResponse<List<OrderItem>>();
            // Sales drafts subtract quantities already on order lines; Estimate drafts subtract
            // quantities already on estimate lines.
            if(Type == OrderType.Sales)
                PurchaseIndentItemsInfo = await GetPendingPurchaseIndentItemsAsync(srequest, PurchaseIndentId);
            else if(Type == OrderType.Estimate)
                PurchaseIndentItemsInfo = await GetPendingPurchaseIndentEstimateItemsAsync(srequest, PurchaseIndentId);
            if (PurchaseIndentItemsInfo.Result != null && PurchaseIndentItemsInfo.Result.Count > 0)
            {
                res.OrderItems = PurchaseIndentItemsInfo.Result;
                // The whole draft takes its line-of-business from the first pending line; later
                // lines are not checked for a different one.
                res.LobId = PurchaseIndentItemsInfo.Result[0].LobId;
                res.LobName = PurchaseIndentItemsInfo.Result[0].LobName;
            }
            // Inventory, permission, order-setting and leverage lookups all need a
            // line-of-business, so they run only when a pending line supplied one.
            if (res.LobId != 0)
            {
                // Taken afresh because the item helpers added filters to srequest; without it
                // those filters would also apply to the lookups below.
                srequest = SelectRequest.FromRequest(request);
                var InventoryInfo = await GetInventoryApplyTypeAsync(srequest, Convert.ToInt64(res.LobId), OrderType.PurchaseIndent, res.BranchId);
                // The inventory apply type is looked up as for a purchase indent, whatever Type
                // was requested, and is stored as an int.
                res.InventoryApplyType = (int)InventoryInfo.Result;
                var Permissions = await GetPermissionsAsync(srequest, res.InstalledAppId);
                res.Permissions = Permissions.Result;
                var OrderSettingsInfo = await GetSettingByLobIdAsync(srequest, orderSettingName, Convert.ToInt64(res.LobId), Convert.ToInt64(res.BranchId));
                if (OrderSettingsInfo.Result != null)
                {
                    // An empty setting value defaults to IncludeComponentPriceOnly.
                    if (string.IsNullOrEmpty(OrderSettingsInfo.Result.CompositePriceType))
                    {
                        res.CompositePriceType = CompositePriceType.IncludeComponentPriceOnly;
                    }
                    else
                    {
                        // Enum.Parse throws ArgumentException if the stored text names no
                        // CompositePriceType member, so an unknown value fails the whole call.
                        res.CompositePriceType = (CompositePriceType)Enum.Parse(typeof(CompositePriceType), OrderSettingsInfo.Result.CompositePriceType);
                    }
                    // CalculateTax is only copied when the setting exists; otherwise it keeps the
                    // Order's default.
                    res.CalculateTax = OrderSettingsInfo.Result.CalculateTax;
                }

                #region Get Employee Leverage Percent
                // The logged-in user is treated as the employee whose leverage applies.
                long EmployeeId = srequest.Identity.UserId;
                var LeveragePercentInfo = await _employeeLeverageManager.GetEmployeeLeverageAsync(srequest, EmployeeId, Convert.ToInt64(res.LobId));
                // IsLeverageApplied is set only when a leverage record exists for this user and
                // line-of-business.
                if (LeveragePercentInfo.Result != null)
                {
                    res.LeveragePercent = LeveragePercentInfo.Result.LeveragePercent;
                    res.IsLeverageApplied = true;
                }
                #endregion
                res.RefNo = PurchaseIndentInfo.Result.RefNo;
                res.ExpectedDeliveryDate = PurchaseIndentInfo.Result.DeliveryDate;
            }
            // Order and reference dates are set to the server's local current time, not taken from
            // the indent.
            res.OrderDate = DateTime.Now;
            res.RefDate = DateTime.Now;
            // Assigned after the block above, so the indent number is the RefNo returned on every
            // path that reaches here.
            res.RefNo = PurchaseIndentInfo.Result.IndentNo;
            return SelectResponse<Order>.CreateSuccessResponse("", res, 0);
        }

        /// <summary>
        /// Returns every line of the indent without any quantity adjustment, unlike the
        /// pending-item helpers below.
        /// </summary>
        [SelectMethod(ApiName = "getpurchaseindentitems", ParamName1 = "purchaseindentid", ModuleName = "orders", PackageName = "galmelio", UniqueName = "galmelio_transact_orders_getpurchaseindentitems", MethodName = "getpurchaseindentitems", AppName = "transact", Description = "getpurchaseindentitems")]
        public async Task<SelectResponse<List<PurchaseIndentItem>>> GetPurchaseIndentItemsAsync(SelectRequest srequest, long PurchaseIndentId)
        {
            // The equality filter is added to the caller's request object, so it stays on that
            // object after the call.
            Exp exp = Exp.Eq(nameof(PurchaseIndentItem.Property.PurchaseIndentId), PurchaseIndentId);
            srequest.Filter(exp);
            return await GetListAsync<PurchaseIndentItem>(srequest);
        }

        /// <summary>
        /// The request passed in receives the indent filter and then a per-line filter on each
        /// pass, and is reused for the availability lookups.
        /// </summary>
        [SelectMethod(ApiName = "getpendingpurchaseindentitems", ParamName1 = "purchaseindentid", ModuleName = "orders", PackageName = "galmelio", UniqueName = "galmelio_transact_orders_getpendingpurchaseindentitems", MethodName = "getpendingpurchaseindentitems", AppName = "transact", Description = "getpendingpurchaseindentitems")]
        public async Task<SelectResponse<List<OrderItem>>> GetPendingPurchaseIndentItemsAsync(SelectRequest srequest, long PurchaseIndentId)
        {
            // Stock availability comes from the item manager, checked at the branch recorded on
            // each indent line.
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = Exp.Eq(nameof(PurchaseIndentItem.Property.PurchaseIndentId), PurchaseIndentId);
            srequest.Filter(exp);
            var purchaseIndentItems = await GetListAsync<PurchaseIndentItem>(srequest);
            List<OrderItem> orderitems = new List<OrderItem>();
            if (purchaseIndentItems.Result != null)
            {
                if (purchaseIndentItems.Result != null)
                {
                    // Each indent line costs three round trips: its linked order lines, its
                    // availability, and nothing is batched across lines.
                    for (int d = 0; d < purchaseIndentItems.Result.Count; d++)
                    {
                        PurchaseIndentItem pii = purchaseIndentItems.Result[d];
                        decimal Qty = pii.Quantity;
                        Exp exp1 = Exp.Eq(nameof(OrderItem.Property.PurchaseIndentItemId), pii.PurchaseIndentItemId);
                        srequest.Filter(exp1);
                        var oi = await GetListAsync<OrderItem>(srequest);
                        // Availability is per item and branch; a missing result counts as zero
                        // stock.
                        var AvailInfo = await _itemManager.GetItemAvailabilityAsync(srequest, pii.ItemId, pii.BranchId, false);
                        decimal Avail = 0;
                        if (AvailInfo.Result != null)
                        {
                            Avail = AvailInfo.Result.Quantity;
                        }
                        // The shortfall is the indented quantity minus stock on hand: indent 10
                        // with 3 available gives 7 still required.
                        decimal reqQty = Qty - Avail;
                        // A shortfall of zero or less means stock already covers the indent, so
                        // the line's quantity becomes 0 and it is dropped below.
                        if (reqQty > 0)
                        {
                            Qty = reqQty;
                        }
                        else
                        {
                            Qty = 0;
                        }
                        // Existing order lines linked to this indent line reduce the remaining
                        // quantity, but only when there is a positive shortfall.
                        if (oi.Result != null && oi.Result.Count > 0)
                        {
                            // Continuing the example, 4 already ordered on linked lines leaves 7 −
                            // 4 = 3 to order; 7 or more ordered leaves 0 or less and the line is
                            // dropped.
                            decimal ordItmQty = oi.Result.Sum(x => x.Quantity);
                            if (reqQty > 0)
                            {
                                Qty = reqQty - ordItmQty;
                            }
                        }
                        #region Orderitem creation
                        // Only identity, naming and line-of-business fields are copied; price and
                        // tax fields are left for later steps to fill.
                        OrderItem orderitem = new OrderItem();
                        if (orderitem != null)
                        {
                            orderitem.Quantity = Qty;
                            orderitem.ItemId = pii.ItemId;
                            orderitem.ItemName = pii.ItemName;
                            orderitem.SKU = pii.SKU;
                            orderitem.LobId = pii.LobId;
                            orderitem.LobName = pii.LobName;
                            orderitem.PurchaseIndentItemId = pii.PurchaseIndentItemId;
                            // Lines with nothing left to order are not returned, so an indent that
                            // is fully stocked or ordered yields an empty list.
                            if (Qty > 0)
                            {
                                orderitems.Add(orderitem);
                            }
                        }
                        #endregion
                    }
                }
            }
            // The response is built directly with only Result set, so no message or count is
            // supplied here.
            SelectResponse<List<OrderItem>> avg = new SelectResponse<List<OrderItem>>();
            avg.Result = orderitems;
            return avg;
        }

        /// <summary>
        /// Same shortfall calculation as the sales helper, but the deduction comes from estimate
        /// lines linked to each indent line, and the output is still order lines.
        /// </summary>
        [SelectMethod(ApiName = "getpendingpurchaseindentestimateitems", ParamName1 = "purchaseindentid", ModuleName = "orders", PackageName = "galmelio", UniqueName = "galmelio_transact_orders_getpendingpurchaseindentestimateitems", MethodName = "getpendingpurchaseindentestimateitems", AppName = "transact", Description = "getpendingpurchaseindentestimateitems")]
        public async Task<SelectResponse<List<OrderItem>>> GetPendingPurchaseIndentEstimateItemsAsync(SelectRequest srequest, long PurchaseIndentId)
        {
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = Exp.Eq(nameof(PurchaseIndentItem.Property.PurchaseIndentId), PurchaseIndentId);
            srequest.Filter(exp);
            var purchaseIndentItems = await GetListAsync<PurchaseIndentItem>(srequest);
            List<OrderItem> orderitems = new List<OrderItem>();
            if (purchaseIndentItems.Result != null)
            {
                if (purchaseIndentItems.Result != null)
                {
                    for (int d = 0; d < purchaseIndentItems.Result.Count; d++)
                    {
                        PurchaseIndentItem pii = purchaseIndentItems.Result[d];
                        decimal Qty = pii.Quantity;
                        // Estimate lines are matched through their PurchaseIndentItemId, the same
                        // link order lines use in the sales helper.
                        Exp exp1 = Exp.Eq(nameof(EstimateItem.Property.PurchaseIndentItemId), pii.PurchaseIndentItemId);
                        srequest.Filter(exp1);
                        var ei = await GetListAsync<EstimateItem>(srequest);
                        var AvailInfo = await _itemManager.GetItemAvailabilityAsync(srequest, pii.ItemId, pii.BranchId, false);
                        decimal Avail = 0;
                        if (AvailInfo.Result != null)
                        {
                            Avail = AvailInfo.Result.Quantity;
                        }
                        // For example, indent 10 with 3 in stock gives a shortfall of 7; 12 in
                        // stock gives −2, so the line is dropped.
                        decimal reqQty = Qty - Avail;
                        if (reqQty > 0)
                        {
                            Qty = reqQty;
                        }
                        else
                        {
                            Qty = 0;
                        }
                        // Estimated quantities count only when stock does not already cover the
                        // indent line.
                        if (ei.Result != null && ei.Result.Count > 0)
                        {
                            decimal estItmQty = ei.Result.Sum(x => x.Quantity);
                            if (reqQty > 0)
                            {
                                // With a shortfall of 7 and 5 already estimated, 2 remains; 7 or
                                // more estimated leaves nothing and the line is skipped.
                                Qty = reqQty - estItmQty;
                            }
                        }
                        #region Orderitem creation
                        // The pending estimate quantity is packed into an OrderItem so both
                        // helpers feed the same Order.OrderItems list.
                        OrderItem orderitem = new OrderItem();
                        if (orderitem != null)
                        {
                            orderitem.Quantity = Qty;
                            orderitem.ItemId = pii.ItemId;
                            orderitem.ItemName = pii.ItemName;
                            orderitem.SKU = pii.SKU;
                            orderitem.LobId = pii.LobId;
                            orderitem.LobName = pii.LobName;
                            orderitem.PurchaseIndentItemId = pii.PurchaseIndentItemId;
                            if (Qty > 0)
                            {
                                orderitems.Add(orderitem);
                            }
                        }
                        #endregion
                    }
                }
            }
            // An empty list, rather than null, is returned when no indent line has a positive
            // remainder.
            SelectResponse<List<OrderItem>> avg = new SelectResponse<List<OrderItem>>();
            avg.Result = orderitems;
            return avg;
        }
        #endregion

    }
}
