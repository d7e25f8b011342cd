/*
 * Builds purchase-claim data for the order screens and reads order item summaries, as methods of
 * the partial OrderManager. GetClaimDetailsAsync loads a claim through GetOrderAsync and copies
 * its header onto a new Order. It then adds data from branch, Lob, organization, price code,
 * setting and leverage lookups. Its lines come from GetClaimOutwardItemsAsync, which pairs the
 * claim's items with their DcItem lines. GetEstimatePriceContactAsync turns estimate lines for a
 * contact into default prices, and the summary methods filter OrderItemSummary rows by order, item
 * or order item. Managers are resolved per call from DependencyConfig and no fields are shared.
 */
using System;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.PriceLists.Enums;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using System.Text.Json;
using System.Data.Common;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Objects.Managers;
using Unibase.Helpers.NumberHelper;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// The attribute metadata names this the getclaimdetails select method, with one parameter,
        /// claimid.
        /// </summary>
        [SelectMethod(ApiName = "getclaimdetails", ParamName1 = "claimid", AppName = "transact", Description = "getclaimdetails", UniqueName = "galmelio_transact_orders_getclaimdetails", MethodName = "getclaimdetails", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<Order>> GetClaimDetailsAsync(SelectRequest request, long ClaimId)
        {
            // res is what every path returns. The early exits hand it back empty or partly filled
            // inside a success response, so callers must check the message or the fields rather
            // than expect an error response.
            Order res = new Order();
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            ILobManager _lobManager = DependencyConfig.Resolve<ILobManager>();
            IPriceListManager _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IEmployeeLeverageManager _employeeLeverageManager = DependencyConfig.Resolve<IEmployeeLeverageManager>();
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<Order> ClaimInfo = await this.GetOrderAsync(srequest, ClaimId);
            // A missing claim ends the call here with an empty Order and a count of 0.
            if (ClaimInfo.Result == null)
            {
                return SelectResponse<Order>.CreateSuccessResponse("Claim not found", res, 0);
            }
            string appUniqueName = "Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
            string orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
            // The purchase-claim app must be installed. Its InstalledAppId is stored on the result
            // and is used further down to fetch permissions.
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                res.InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }
            else
            {
                return SelectResponse<Order>.CreateSuccessResponse($"App with UniqueId - {appUniqueName} not found", res, 0);
            }
            // The identity's companyid setting only acts as a gate: 0 stops the call, but the
            // CompanyId on the result comes from the claim, not from this setting.
            long CompanyId = Convert.ToInt64(srequest.Identity.GetSetting<long>("companyid"));
            if (CompanyId == 0)
            {
                return SelectResponse<Order>.CreateSuccessResponse($"Please Configure Default Branch", res, 0);
            }
            res.BranchId = ClaimInfo.Result.BranchId;
            res.CompanyId = ClaimInfo.Result.CompanyId;

            // A branch lookup that returns no Result only leaves the name and short code fields
            // unset; it doesn't stop the call.
            var companyInfo = await _companyManager.GetBranchAsync(srequest, res.BranchId);
            if (companyInfo.Result != null)
            {
                res.CompanyName = companyInfo.Result.CompanyName;
                res.BranchName = companyInfo.Result.BranchName;
                res.BranchShortCode = companyInfo.Result.ShortCode;
            }
            res.ShipFromAddressId = ClaimInfo.Result.ShippingAddressId;
            res.BillFromAddressId = ClaimInfo.Result.BillingAddressId;
            // The claim's ShippingAddressId is looked up as a branch, which gives the ship-from
            // name and the warehouse short code.
            var ShipFromInfo = await _companyManager.GetBranchAsync(srequest, ClaimInfo.Result.ShippingAddressId);
            if (ShipFromInfo.Result != null)
            {
                res.ShipFromAddressName = ShipFromInfo.Result.BranchName;
                res.WarehouseShortCode = ShipFromInfo.Result.ShortCode;
            }
            // Billing and shipping fields take the claim's BillFrom and ShipFrom values, while the
            // BillFrom and ShipFrom ids above take the claim's billing and shipping ids, so the
            // two pairs are mapped crosswise.
            res.BillingAddressId = ClaimInfo.Result.BillFromAddressId;
            res.BillingAddressName = ClaimInfo.Result.BillFromAddressName;
            res.ShippingAddressId = ClaimInfo.Result.ShipFromAddressId;
            res.ShippingAddressName = ClaimInfo.Result.ShipFromAddressName;
            res.IsMultipleLobs = false;

            res.LobId = ClaimInfo.Result.LobId;
            res.LobName = ClaimInfo.Result.LobName;
            var LobInfo = await _lobManager.GetLobAsync(srequest, res.LobId);
            if (LobInfo.Result != null)
            {
                res.TagGroupId = LobInfo.Result.TagGroupId;
            }
            res.OrganizationId = ClaimInfo.Result.OrganizationId;
            res.OrganizationName = ClaimInfo.Result.OrganizationName;
            var organizationInfo = await _organizationManager.GetOrganizationByIdAsync(srequest, res.OrganizationId);
            if (organizationInfo.Result != null)
            {
                res.OrganizationTypeId = organizationInfo.Result.OrganizationTypeId;
            }
            res.SalesPersonId = ClaimInfo.Result.SalesPersonId;
            res.SalesPersonName = ClaimInfo.Result.SalesPersonName;
            res.SeriesSettings = new List<SeriesSetting>();
            res.SeriesList = new List<Series>();
            // The price code is keyed by a contact and the Lob. The contact is the organization
            // when OrganizationId is non-zero, otherwise OrgContactId.
            long ContactId = res.OrganizationId == 0 ? res.OrgContactId : res.OrganizationId;
            var PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(srequest, ContactId, res.LobId);
            if (PriceCodeInfo.Result != null)
            {
                res.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                res.IsSeperateExcise = PriceCodeInfo.Result.IsSeperateExcise;
                res.AdvancePriceCodeId = PriceCodeInfo.Result.AdvancePriceCodeId;
            }
            // With LobId 0 this whole block is skipped. That includes the claim lines, RefNo,
            // dates and Description, so such a claim comes back with only header and lookup
            // fields.
            if (res.LobId != 0)
            {
                // srequest is rebuilt from the original request before the Lob-scoped calls, so
                // they don't start from the copy already passed to the lookups above.
                srequest = SelectRequest.FromRequest(request);
                var InventoryInfo = await GetInventoryApplyTypeAsync(srequest, res.LobId, OrderType.PurchaseClaim, res.BranchId);
                res.InventoryApplyType = (int)InventoryInfo.Result;

                var Permissions = await this.GetPermissionsAsync(srequest, res.InstalledAppId);
                res.Permissions = Permissions.Result;

                var OrderSettingsInfo = await GetSettingByLobIdAsync(srequest, orderSettingName, res.LobId, res.BranchId);
                // Without a matching setting, CompositePriceType and CalculateTax keep the
                // defaults of a new Order.
                if (OrderSettingsInfo.Result != null)
                {
                    // Empty text falls back to PTR. Any other value must match a
                    // CompositePriceType member, because Enum.Parse without ignoreCase throws on
                    // an unknown or differently cased name.
                    if (string.IsNullOrEmpty(OrderSettingsInfo.Result.CompositePriceType))
                    {
                        res.CompositePriceType = CompositePriceType.PTR;
                    }
                    else
                    {
                        res.CompositePriceType = (CompositePriceType)Enum.Parse(typeof(CompositePriceType), OrderSettingsInfo.Result.CompositePriceType);
                    }
                    res.CalculateTax = OrderSettingsInfo.Result.CalculateTax;
                }
                // Leverage is looked up for the signed-in user, not for the claim's SalesPersonId.
                // IsLeverageApplied becomes true only when a record is found.
                long EmployeeId = srequest.Identity.UserId;
                var LeveragePercentInfo = await _employeeLeverageManager.GetEmployeeLeverageAsync(srequest, EmployeeId, res.LobId);
                if (LeveragePercentInfo.Result != null)
                {
                    res.LeveragePercent = LeveragePercentInfo.Result.LeveragePercent;
                    res.IsLeverageApplied = true;
                }
                // Only claim items that have DcItem lines reach OrderItems, with the delivered
                // quantities in place of the claimed ones.
                var ClaimItemsInfo = await this.GetClaimOutwardItemsAsync(srequest, ClaimId);
                if (ClaimItemsInfo.Result != null)
                {
                    res.OrderItems = ClaimItemsInfo.Result;
                }
                res.RefNo = ClaimInfo.Result.RefNo;
                res.ExpectedDeliveryDate = ClaimInfo.Result.ExpectedDeliveryDate;
                res.OrderDate = ClaimInfo.Result.OrderDate;
                res.RefDate = ClaimInfo.Result.RefDate;
                res.Description = ClaimInfo.Result.Description;
            }
            // The count is 0 here too, even on full success.
            return SelectResponse<Order>.CreateSuccessResponse("", res, 0);
        }
        /// <summary>
        /// Returns the claim's own order items, each overwritten with quantities from a matching
        /// DcItem line. Claim items with no such line are left out.
        /// </summary>
        public async Task<SelectResponse<List<OrderItem>>> GetClaimOutwardItemsAsync(SelectRequest request, long ClaimId)
        {
            // Delivery lines are taken for this claim (the challans made for it), leaving out order type 4.
            Exp exp = !Exp.Eq(DcItem.Property.OrderTypeId.ToString(), 4);
            exp &= Exp.Eq(DcItem.Property.OrderId.ToString(), ClaimId);
            request.Filter(exp);
            SelectResponse<List<DcItem>> dcList = await GetListAsync<DcItem>(request);
            // The second filter is built from scratch, so it carries none of the DcItem
            // conditions. Claim items with RefStatusId 3 are excluded.
            exp = Exp.Eq(OrderItem.Property.OrderId.ToString(), ClaimId);
            exp &= !Exp.Eq(OrderItem.Property.RefStatusId.ToString(), 3);
            request.Filter(exp);
            SelectResponse<List<OrderItem>> claimList = await GetListAsync<OrderItem>(request);
            List<OrderItem> orderitems = new List<OrderItem>();
            // If either query has no Result, an empty list is returned rather than null.
            if (dcList.Result != null && claimList.Result != null)
            {
                for (int d = 0; d < dcList.Result.Count; d++)
                {
                    DcItem dc = dcList.Result[d];
                    // A DcItem line matches only when OrderId, ItemId and OrderItemId all agree.
                    // Example: claim items 10 and 11 with one DcItem line for 10 and In_Quantity 5
                    // give a single item 10 with Quantity 5; item 11 is dropped.
                    var orderitem = claimList.Result.Find(x => x.OrderId == dc.OrderId && x.ItemId == dc.ItemId && x.OrderItemId == dc.OrderItemId);
                    if (orderitem != null)
                    {
                        // The claim item object itself is changed and added. If two DcItem lines
                        // match the same item, it appears twice and both entries show the last
                        // line's Quantity, Packs and Pieces.
                        orderitem.Quantity = dc.In_Quantity;
                        orderitem.Packs = dc.Packs;
                        orderitem.Pieces = dc.Pieces;
                        orderitems.Add(orderitem);
                    }
                }
            }
            // Only Result is set on this response; there is no message or count.
            var info = new SelectResponse<List<OrderItem>>();
            info.Result = orderitems;
            return info;
        }
        /// <summary>
        /// Gives one DefaultPrice per estimate line, from estimates that qualify for the contact,
        /// branch and estimate type.
        /// </summary>
        public async Task<SelectResponse<List<DefaultPrice>>> GetEstimatePriceContactAsync(SelectRequest request, long ContactId, string ItemIds, OrderType Type)
        {
            IDocTypeManager _doctypeManager = DependencyConfig.Resolve<IDocTypeManager>();
            // If no doc type exists for the estimates table, the response comes back with no
            // Result.
            var DocTypeInfo = await _doctypeManager.GetDocTypeByTableAsync(request, "galmeliotransact_estimates");
            if (DocTypeInfo.Result != null)
            {
                // The caller's existing filter is extended, not replaced.
                Exp exp = request.Filter();
                // This local int hides the OrderType enum name, which is why the enum below is
                // written with its full namespace. It starts at 12 and becomes 13 for the four
                // purchase types, which also switch the branch column from BranchId to
                // BillingAddressId.
                int OrderType = 12;
                string BranchColName = "BranchId";
                if (Type == Galmelio.Transact.Orders.Enums.OrderType.Purchase || Type == Galmelio.Transact.Orders.Enums.OrderType.PurchaseClaim || Type == Galmelio.Transact.Orders.Enums.OrderType.PurchaseClaimReturn || Type == Galmelio.Transact.Orders.Enums.OrderType.PurchaseReturn)
                {
                    OrderType = 13;
                    BranchColName = "BillingAddressId";
                }
                // When the identity has no branchid setting, BranchId stays 0 and the query then
                // matches estimates whose branch column is 0.
                long BranchId = 0;
                if (request.Identity.GetSetting<long>("branchid") != 0)
                {
                    BranchId = Convert.ToInt64(request.Identity.GetSetting<long>("branchid"));
                }
                // The subquery picks estimate ids with RefStatusId 3, the chosen estimate type,
                // OrganizationId equal to ContactId and the chosen branch column.
                // EstimateValidDate must be on or after today's UTC date, so an estimate valid
                // through today still counts. Both inner joins require the stage and stage status
                // rows to exist.
                Select select_sql = new Select()
                    .From("GalmelioTransact_Estimates e")
                    .Columns("EstimateId")
                    .InnerJoin("Unibase_Stages s", Exp.EqColumns("e.StageId", "s.StageId"))
                    .InnerJoin("Unibase_StageStatus ss", Exp.EqColumns("s.StageStatusId", "ss.StageStatusId"))
                    .Where("RefStatusId", 3)
                    .Where("EstimateTypeId", OrderType)
                    .Where("OrganizationId", ContactId)
                    .Where(BranchColName, BranchId)
                    .Where(Exp.Ge("EstimateValidDate", DateTime.UtcNow.Date));
                exp &= Exp.In(EstimateItem.Property.EstimateId.ToString(), select_sql);
                // ItemIds is split on commas and empty entries are dropped, so "5,,7," gives 5 and
                // 7. A null ItemIds throws here, and long.Parse throws on any entry that isn't a
                // whole number.
                string[] Items_Array = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                // With no item ids the item filter is skipped, and lines for every item on the
                // qualifying estimates are returned.
                if (Items_Array.Length > 0)
                {
                    long[] Item_Ids = Array.ConvertAll(Items_Array, s => long.Parse(s));
                    exp &= Exp.In(EstimateItem.Property.ItemId.ToString(), Item_Ids);
                }
                request.Filter(exp);
                SelectResponse<List<EstimateItem>> info = await GetListAsync<EstimateItem>(request);
                List<DefaultPrice> List = new List<DefaultPrice>();
                if (info.Result != null)
                {
                    // Nothing is de-duplicated: an item on two qualifying estimates yields two
                    // DefaultPrice entries.
                    for (int i = 0; i < info.Result.Count; i++)
                    {
                        var model = new DefaultPrice()
                        {
                            ItemId = info.Result[i].ItemId,
                            UnitPrice = info.Result[i].UnitPrice,
                            PriceListId = info.Result[i].PriceListId
                        };
                        List.Add(model);
                    }
                }
                return new SelectResponse<List<DefaultPrice>> { Result = List };
            }
            return new SelectResponse<List<DefaultPrice>>();
        }

        /// <summary>
        /// Returns one order's summary rows, narrowed to one item when ItemId is non-zero, without
        /// RefStatusId 3 and sorted by ItemName ascending. The filter is built fresh, so a filter
        /// already on srequest isn't kept.
        /// </summary>
        public async Task<SelectResponse<List<OrderItemSummary>>> GetItemsSummaryAsync(SelectRequest srequest, long OrderId, long ItemId)
        {
            Exp exp = Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), OrderId);
            if (ItemId != 0)
                exp &= Exp.Eq(OrderItemSummary.Property.ItemId.ToString(), ItemId);
            exp &= !Exp.Eq(OrderItemSummary.Property.RefStatusId.ToString(), 3);
            srequest.Filter(exp);
            srequest.SortBy(new SortList { new Sort(OrderItemSummary.Property.ItemName.ToString(), SortOrder.Asc) });
            SelectResponse<List<OrderItemSummary>> infoList = await GetListAsync<OrderItemSummary>(srequest);
            return infoList;
        }

        public async Task<SelectResponse<List<OrderItemSummary>>> GetItemsSummaryByOrderItemIdAsync(SelectRequest srequest, long OrderId, long OrderItemId)
        {
            Exp exp = Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), OrderId);
            if (OrderItemId != 0)
                exp &= Exp.Eq(OrderItemSummary.Property.OrderItemId.ToString(), OrderItemId);
            exp &= !Exp.Eq(OrderItemSummary.Property.RefStatusId.ToString(), 3);
            // Compares two columns and keeps rows whose dcqty is at most quantity. With quantity
            // 10, a dcqty of 4 or 10 stays and a dcqty of 12 is dropped.
            exp &= Exp.LeC("dcqty", "quantity");
            srequest.Filter(exp);
            srequest.SortBy(new SortList { new Sort(OrderItemSummary.Property.ItemName.ToString(), SortOrder.Asc) });
            SelectResponse<List<OrderItemSummary>> infoList = await GetListAsync<OrderItemSummary>(srequest);
            return infoList;
        }
        public async Task<SelectResponse<List<OrderItemSummary>>> GetItemsSummaryByOrderItemIdAsync(SelectRequest srequest, long OrderItemId)
        {
            // This overload extends the filter already on srequest. With OrderItemId 0 it returns
            // every row without RefStatusId 3 that the caller's filter allows.
            Exp exp = srequest.Filter();
            if (OrderItemId != 0)
                exp &= Exp.Eq(OrderItemSummary.Property.OrderItemId.ToString(), OrderItemId);
            exp &= !Exp.Eq(OrderItemSummary.Property.RefStatusId.ToString(), 3);
            srequest.Filter(exp);
            srequest.SortBy(new SortList { new Sort(OrderItemSummary.Property.ItemName.ToString(), SortOrder.Asc) });
            SelectResponse<List<OrderItemSummary>> infoList = await GetListAsync<OrderItemSummary>(srequest);
            return infoList;
        }
        public async Task<SelectResponse<List<OrderItemSummary>>> GetItemsSummaryByOrderIdAsync(SelectRequest srequest, long OrderId)
        {
            // Extends the caller's filter like the overload above, but sets no sort order.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), OrderId);
            exp &= !Exp.Eq(OrderItemSummary.Property.RefStatusId.ToString(), 3);
            srequest.Filter(exp);
            SelectResponse<List<OrderItemSummary>> infoList = await GetListAsync<OrderItemSummary>(srequest);
            return infoList;
        }
    }
}
