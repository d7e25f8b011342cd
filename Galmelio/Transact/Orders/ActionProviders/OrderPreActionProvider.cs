/*
 * Reshapes a form's request object into an order payload before the order form's main action runs,
 * and passes it through unchanged unless it carries an "isintegration" key. For integration
 * requests it lowercases the keys and looks up several things in turn: an existing order by order
 * number, the organization's default contact, the branch and its company, and each line item by
 * SKU or item id. It then pulls default sales settings for that organization, line of business and
 * branch from the order manager. On an existing order it also deletes stored lines that no
 * incoming line matches. Any missing or unresolved required value ends the run with an error
 * response instead of a payload.
 */
#nullable disable
#region Using Directives

using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using System.Dynamic;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

#endregion

namespace Galmelio.Transact.Orders.ActionProviders;

/// <summary>
/// Form action provider registered under the Actions.OrderPre key; all of its work happens in
/// ExecuteAsync.
/// </summary>
public class OrderPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    #region Other Members

    public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.OrderPreActionProvider";

    public string FormActionName => "OrderPreActionProvider";

    public string Description => "OrderPreActionProvider";

    public UniqueKey UniqueId => Actions.OrderPre;

    public int ActionType => 1;


    #endregion

    #region Other Methods

    /// <summary>
    ///     ExecuteAsync method
    ///     Implementation to perform Pre Actions
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
        FormActionProviderObject providerObject)
    {
        dynamic IdValue = providerObject.IdValue;
        dynamic obj = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        // The key handed back as PkValue; it is replaced by the existing order's id when the order
        // number resolves.
        var defaultPKValue = providerObject.DefaultPKValue;

        var srequest = SelectRequest.FromRequest(request);
        // The request object is expected to be an ExpandoObject, and every read below goes through
        // this dictionary view of it.
        IDictionary<string, object> dict_obj = obj;

        // Output payload for the integration path; the non-integration path returns the original
        // object instead.
        IDictionary<string, object> expando = new ExpandoObject();

        if (dict_obj.ContainsKey("isintegration"))
        {
            IDictionary<string, object> dictObj = new ExpandoObject();

            // dictObj is the lowercased copy used for reading, while expando is the lowercased
            // copy that gets overwritten and returned; two input keys differing only by case make
            // Add throw.
            foreach (var propertyInfo in dict_obj) dictObj.Add(propertyInfo.Key.ToLower(), propertyInfo.Value);

            foreach (var propertyInfo in dict_obj) expando.Add(propertyInfo.Key.ToLower(), propertyInfo.Value);

            var _companyManager = DependencyConfig.Resolve<ICompanyManager>();

            var _contactManager = DependencyConfig.Resolve<IContactManager>();

            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            var _orderManager = DependencyConfig.Resolve<IOrderManager>();

            long LobId = 0; long BranchId = 0; long OrganizationId = 0; var OrderNo = ""; long OrderId = 0;

            // Dates are always set to today's UTC date and tax-inclusive is always false,
            // overwriting any values the caller sent.
            expando["expecteddeliverydate"] = DateTime.UtcNow.Date;
            expando["orderdate"] = DateTime.UtcNow.Date;
            expando["refdate"] = DateTime.UtcNow.Date;
            expando["istaxinclusive"] = false;
            expando["isintegration"] = true;

            // The order number is optional; when it matches, OrderId drives line matching and
            // stale-line deletion further down.
            if (dictObj.ContainsKey("orderno"))
            {
                OrderNo = dictObj["orderno"].ToString();
                var orderInfo = await _orderManager.GetOrderByOrderNoAsync(srequest, OrderNo);
                if (orderInfo.Result != null)
                {
                    expando["orderid"] = orderInfo.Result.OrderId;
                    expando["stageid"] = orderInfo.Result.StageId;
                    OrderId = orderInfo.Result.OrderId;
                    defaultPKValue = OrderId;
                }
            }

            // Organization id is mandatory and must be non-zero and found; a non-numeric value
            // throws from Convert.ToInt64 rather than producing an error response.
            if (dictObj.ContainsKey("organizationid"))
            {
                OrganizationId = Convert.ToInt64(dictObj["organizationid"].ToString());
                if (OrganizationId != 0)
                {
                    var contactInfo = await _contactManager.GetOrganizationAsync(srequest, OrganizationId);
                    if (contactInfo.Result != null)
                    {
                        // The organization's default contact becomes the order contact.
                        var OrgContactId = contactInfo.Result.DefaultOrgContactId;
                        expando["orgcontactid"] = OrgContactId;
                    }
                    else return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        $"OrganizationId '{OrganizationId}' Not Found");
                }
                else
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        $"OrganizationId '{OrganizationId}' Not Found");
            }
            else
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                    "OrganizationId is Mandatory");

            // Branch id is mandatory; a zero value falls back to a positive billfromaddressid,
            // e.g. branchid 0 and billfromaddressid 12 look up branch 12, while both zero still
            // looks up branch 0.
            if (dictObj.ContainsKey("branchid"))
            {
                BranchId = Convert.ToInt64(dictObj["branchid"].ToString());
                if (BranchId == 0)
                {
                    if (dictObj.ContainsKey("billfromaddressid"))
                    {
                        var BillFromAddressId = Convert.ToInt64(dictObj["billfromaddressid"].ToString());
                        if (BillFromAddressId > 0)
                        {
                            BranchId = Convert.ToInt64(BillFromAddressId);
                        }
                    }
                }
                // The branch must exist; its company becomes the order's company.
                var branchInfo = await _companyManager.GetBranchAsync(srequest, BranchId);
                if (branchInfo.Result != null)
                {
                    expando["shipfromaddressid"] = BranchId;
                    expando["companyid"] = branchInfo.Result.CompanyId;
                }
                else
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        $"BranchId '{BranchId}' Not Found");
            }
            else
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                    "BranchId is Mandatory");

            // Order lines are optional and arrive as a JSON array string; without them LobId stays
            // 0 when defaults are fetched below.
            if (dictObj.ContainsKey("orderitems"))
            {
                var orderItms = dictObj["orderitems"].ToString();
                dynamic orderItemObj = JsonHelper.DeserializeJson(orderItms, typeof(List<ExpandoObject>));
                List<OrderItem> OrderItems_Req = new List<OrderItem>();
                // Counts accepted lines so the first one fixes LobId and every later one must
                // match it.
                var counter = 0;

                foreach (var item in orderItemObj)
                {
                    OrderItem OrderItem_Req = new OrderItem();
                    IDictionary<string, object> ordItmsObj = new ExpandoObject();
                    var itm = item as IDictionary<string, object>;
                    // Line keys are lowercased the same way as the top-level keys.
                    foreach (var propertyInfo in itm) ordItmsObj.Add(propertyInfo.Key.ToLower(), propertyInfo.Value);
                    // The "sku" key must be present even when the item is identified by id.
                    if (ordItmsObj.ContainsKey("sku"))
                    {
                        var ItemInfo = new SelectResponse<Item>();
                        var ItemSKU = ordItmsObj["sku"].ToString();
                        var ItemID = ordItmsObj.ContainsKey("itemid") ? ordItmsObj["itemid"].ToString() : "";

                        // An empty SKU falls back to itemid, e.g. {"sku":"","itemid":"42"} loads
                        // item 42, while {"sku":"","itemid":"0"} returns an error.
                        if (string.IsNullOrEmpty(ItemSKU))
                        {
                            if (string.IsNullOrEmpty(ItemID) || ItemID == "0")
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                    "ItemId or SKU is mandatory");
                            }
                            else
                            {
                                ItemInfo = await _itemManager.GetItemAsync(srequest,Convert.ToInt64(ItemID));
                            }
                        }
                        else
                        {
                            ItemInfo = await _itemManager.GetItemBySKUAsync(srequest, ItemSKU);
                        }

                        if (ItemInfo.Result != null)
                        {
                            var ItemId = ItemInfo.Result.ItemId;
                            // All lines must share one line of business, e.g. a first item in lob
                            // 3 followed by an item in lob 5 fails the whole request.
                            if (counter > 0)
                                if (LobId != ItemInfo.Result.LobId)
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                        "Items are from multiple Lobs");

                            LobId = ItemInfo.Result.LobId;
                            OrderItem_Req.ItemId = ItemInfo.Result.ItemId;
                            var DiscountPercent = 0M;
                            var DiscountValue = 0M;
                            var UnitPrice = 0M;

                            // Quantity is mandatory and may be zero but not negative; the same
                            // value is used for packs.
                            if (ordItmsObj.ContainsKey("quantity"))
                            {
                                var Quantity = Convert.ToDecimal(ordItmsObj["quantity"].ToString());
                                if (Quantity < 0)
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                        "Quantity should not be negative");
                                OrderItem_Req.Quantity = Quantity;
                                OrderItem_Req.Packs = Quantity;
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                    "Quantity is Mandatory");
                            }


                            // Price and discounts are optional; absent ones stay 0 locally, and
                            // those local values are what the existing-line lookup below uses.
                            if (ordItmsObj.ContainsKey("unitprice"))
                            {
                                UnitPrice = Convert.ToDecimal(ordItmsObj["unitprice"].ToString());
                                OrderItem_Req.UnitPrice = UnitPrice;
                            }

                            if (ordItmsObj.ContainsKey("discountpercent"))
                            {
                                DiscountPercent = Convert.ToDecimal(ordItmsObj["discountpercent"].ToString());
                                OrderItem_Req.DiscountPercent = DiscountPercent;
                            }

                            if (ordItmsObj.ContainsKey("discountvalue"))
                            {
                                DiscountValue = Convert.ToDecimal(ordItmsObj["discountvalue"].ToString());
                                OrderItem_Req.DiscountValue = DiscountValue;
                            }

                            if (ordItmsObj.ContainsKey("refitemid"))
                            {
                                string RefItemIds = ordItmsObj["refitemid"].ToString();
                                OrderItem_Req.RefItemIds = RefItemIds;
                            }

                            // On an existing order, a stored line matching item, price and both
                            // discounts lends its OrderItemId to the incoming line.
                            if (OrderId != 0)
                            {
                                var orderItemInfo = await _orderManager._GetOrderItemAsync(srequest, OrderId, ItemId,
                                    false, UnitPrice, DiscountValue, DiscountPercent);
                                if (orderItemInfo.Result != null)
                                {
                                    OrderItem_Req.OrderItemId = orderItemInfo.Result.OrderItemId;
                                }
                            }
                            counter++;
                            OrderItems_Req.Add(OrderItem_Req);
                        }
                        else
                        {
                            string Item = ItemSKU;
                            if (string.IsNullOrEmpty(Item))
                            {
                                Item = ItemID.ToString();
                            }
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                "Item " + Item + " not found");
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        "SKU is Mandatory");
                    }
                }

                // The resolved lines are stored as a JSON string under "OrderItems".
                expando["OrderItems"] = JsonSerializer.Serialize(OrderItems_Req);

                if (OrderId != 0)
                {
                    var RemoveOrderItemIds = "";
                    List<string> errors = new List<string>();
                    var oldOrdItems = await _orderManager._GetOrderItemsAsync(srequest, OrderId);
                    // Stored lines with no incoming line equal on item, unit price, discount value
                    // and discount percent are deleted, e.g. an old line for item 7 at price 10 is
                    // removed when the request sends item 7 at price 12.
                    var deletableItems = oldOrdItems.Result.Where(old => !OrderItems_Req.Any(newItems =>
                        newItems.ItemId ==
                        old.ItemId && newItems.UnitPrice == old.UnitPrice && newItems.DiscountValue == old.DiscountValue
                        && newItems.DiscountPercent == old.DiscountPercent
                    ));

                    // Builds a comma list with a trailing comma, e.g. "15,18,".
                    deletableItems.ToList().ForEach(x =>
                        RemoveOrderItemIds = RemoveOrderItemIds + x.OrderItemId + ",");

                    if (!string.IsNullOrEmpty(RemoveOrderItemIds))
                    {
                        // Deletion is called with the original request, whereas the lookups use
                        // the SelectRequest built from it.
                        var del_res = await _orderManager.DeleteOrderItemsAsync(request, OrderId, RemoveOrderItemIds);
                        if (del_res.Status == ResponseStatus.Error)
                        {
                            errors.Add(del_res.Message);
                        }

                        if (errors.Count > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                errors);
                        }
                    }
                }
            }

            // Fetches sales-order defaults for the organization, line of business and branch; any
            // non-empty message is treated as an error.
            var Orders = await _orderManager.GetDetailsAsync(srequest, OrganizationId, LobId, Enums.OrderType.Sales,
                false, BranchId);

            if (Orders.Message != null && Orders.Message != "")
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", Orders.Message);
            }
            expando["installedappid"] = Orders.Result.InstalledAppId;
            expando["lobid"] = LobId;
            expando["salespersonid"] = Orders.Result.SalesPersonId;
            expando["paymenttermid"] = Orders.Result.PaymentTermId;
            expando["terms"] = Orders.Result.Terms;
            expando["pricecodeid"] = Orders.Result.PriceCodeId;

            // With shippingaddressid absent or 0, both addresses come from the defaults; a
            // non-zero value becomes the billing address and the shipping address keeps the input
            // value copied earlier.
            if (dictObj.ContainsKey("shippingaddressid"))
            {
                var ShippingAddressId =  Convert.ToInt64(dictObj["shippingaddressid"].ToString());
                if (ShippingAddressId == 0)
                {
                    expando["shippingaddressid"] = Orders.Result.ShippingAddressId;
                    expando["billingaddressid"] = Orders.Result.BillingAddressId;
                }
                else
                { 
                    expando["billingaddressid"] = ShippingAddressId;
                }
                
            }
            else
            {
                expando["shippingaddressid"] = Orders.Result.ShippingAddressId;
                expando["billingaddressid"] = Orders.Result.BillingAddressId;
            }

            // The resolved branch overwrites branch, bill-from and ship-from, including any values
            // the caller sent for those keys.
            expando["branchid"] = BranchId;
            expando["billfromaddressid"] = BranchId;
            expando["shipfromaddressid"] = BranchId;

            expando["seriesid"] = Orders.Result.SeriesId;

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = expando as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);
        }
        else
        {
            // Requests without "isintegration" succeed with the original object, keys in their
            // original case.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dict_obj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);
        }
    }

    #endregion Other Methods

    #region Public Properties

    /// <summary>
    /// Returns a new empty list on every access.
    /// </summary>
    public List<UniqueKey> AppliedApps => new();

    #endregion Public Properties
}
