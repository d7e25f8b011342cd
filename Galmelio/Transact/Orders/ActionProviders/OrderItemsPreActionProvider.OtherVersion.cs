/*
 * Prepares order line items before a form action. It reads the items sent with the request and
 * fills in description and unit price on new lines from the item master. When the form's document
 * data points to a saved order, it also marks each line with the stock available at the order
 * branch's service-center stock record. Control runs in this order: load the order, enrich the new
 * lines, resolve the branch and its service-center customer, find a matching stock record through
 * DcManager, then look up quantities per item. The first configured provider parameter names the
 * document property that holds the order id. The second names both the request parameter that
 * carries the items JSON and the output parameter that receives the annotated list.
 */
using System.Dynamic;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Customers.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Orders.Requests;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Platform.Customers.Requests;
using Unibase.Data.Expressions;
using Galmelio.Transact.Inventory.Infos;
using OrderItem = Galmelio.Transact.Orders.Requests.OrderItem;

namespace Galmelio.Transact.Orders.ActionProviders;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

public partial class OrderItemsPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderItemsPreActionProvider";

    public string FormActionName => "OrderItemsPreAction";

    public string Description => "OrderItemsPreActionProvider";

    public UniqueKey UniqueId => Actions.OrderItemsPre;

    public int ActionType => 1;

    public List<UniqueKey> AppliedApps => new List<UniqueKey>();

    /// <summary>
    /// Enrichment runs before the availability section, so the stock fields are written onto the
    /// same item objects that are finally stored in providerObject.Parameters.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        // Column selectors passed to orderManager.Select: two entries of the same document, at
        // LIndex 1 and 2.
        var requestParameters = new List<DocParameter>
        {
            new() { DocId = Guid.Parse("0fafee79-8e5c-474a-b5b4-fcbaf2d7c1a8"), ParameterId = 1, LLevel = 1, LIndex = 1 },
            new() { DocId = Guid.Parse("0fafee79-8e5c-474a-b5b4-fcbaf2d7c1a8"), ParameterId = 1, LLevel = 1, LIndex = 2 },
        };

        // Stays null when the id property is absent or the select is not OK; the whole
        // availability section is then skipped, since it requires an order with Id above 0.
        Order? order = null;

        var providerParameters = providerObject.FormActionProvider.FormActionParameters;

        // providerParameters[0] and [1] are indexed directly, so this action expects at least two
        // configured parameters.
        if (request.DocObject.Data.TryGetValue(providerParameters[0].PropertyName, out var orderId))
        {
            var selectRequest = new SelectRequest
            {
                Id = request.App.Id,
                UserId = request.User.Id,
                DateTime = DateTime.Now,
                SessionId = request.SessionId,
            };

            var selectResponse = await orderManager.Select(orderId.ToString()!, requestParameters, selectRequest);

            if (selectResponse is { StatusCode: FoundationDbStatusCodes.OK })
            {
                order = selectResponse.Item;
            }
        }

        var items = new List<OrderItem>();

        // When the parameter is missing or null, items stays empty and an empty list is what gets
        // stored as output.
        if (request.Parameters.TryGetValue(providerParameters[1].ParameterName, out var value) && value != null)
        {
            items = JsonHelper.Json<List<OrderItem>>(value.ToString()!);
        }

        var actionResponse = new ActionResponse<List<OrderItem>>();

        var length = items!.Count;

        for (var i = 0; i < length; i++)
        {
            var item = items[i];

            var propertyInfo = item.GetType().GetProperty("Id");

            var itemId = (long?)propertyInfo?.GetValue(item, new object[] { });

            // Lines with a positive Id are treated as already saved and left as sent, including
            // TaxInclude, description and price; lines with a null or zero Id are enriched.
            if (itemId.HasValue && itemId.Value > 0)
            {
                continue;
            }

            // These values, read by reflection from the incoming line, act as defaults and are
            // kept when there is no ItemCode or the item master lookup is not OK.
            var itemCode = item.GetType().GetProperty("ItemCode")?.GetValue(item, new object[] { });
            var itemDescription = item.GetType().GetProperty("ItemDescription")?.GetValue(item, new object[] { });
            var itemUnitPrice = item.GetType().GetProperty("ItemUnitPrice")?.GetValue(item, new object[] { });

            if (itemCode != null)
            {
                var itemManager = new ItemManager();

                var itemResponse = itemManager.Select(itemCode!.ToString()!);

                // On OK, the item master's Description and SalePrice replace whatever the request
                // sent for the line.
                if (itemResponse is { StatusCode: FoundationDbStatusCodes.OK })
                {
                    itemDescription = itemResponse.Item.Description;
                    itemUnitPrice = itemResponse.Item.SalePrice;
                }
            }

            item.TaxInclude = false;
            item.ItemDescription = (string)itemDescription!;
            item.ItemUnitPrice = (decimal?)itemUnitPrice;
        }

        actionResponse.Item = items;

        if (order is { Id: > 0 })
        {
            var branchManager = new CompanyManager();

            var selectBranchRequest = new SelectRequest
            {
                Id = request.App.Id,
                UserId = request.User.Id,
                DateTime = DateTime.Now,
                SessionId = request.SessionId,
            };

            var branchResponse = await branchManager.SelectBranch((long)order.BranchId!, null!, selectBranchRequest);

            if (branchResponse is { StatusCode: FoundationDbStatusCodes.OK })
            {
                // Becomes the 1-based position of the first app document named "Order", e.g.
                // documents [Quote, Order] give 2; stays -1 when no such document exists.
                var referenceId = -1L;

                var documents = request.App.Apps.Docs;

                for (var i = 0; i < documents.Count; i++)
                {
                    if (documents[i].Name != "Order")
                    {
                        continue;
                    }

                    referenceId = i + 1;

                    break;
                }

                // Taken from the first branch reference whose ReferenceId equals referenceId;
                // stays 0 when nothing matches, and the availability work is then skipped.
                long? serviceCenterId = 0;

                if (branchResponse.Item.ReferenceInformation is { Count: > 0 })
                {
                    foreach (var referenceInfo in branchResponse.Item.ReferenceInformation)
                    {
                        if (referenceInfo.ReferenceId == referenceId)
                        {
                            serviceCenterId = referenceInfo.DocumentId;
                            break;
                        }
                    }
                }

                if (serviceCenterId is > 0)
                {
                    const string dcId = "210b2550-b36a-4dc0-bda2-cc7d941e3cb2";

                    var selectDcRequest = new SelectRequest
                    {
                        Id = request.App.Id,
                        UserId = request.User.Id,
                        DateTime = DateTime.Now,
                        SessionId = request.SessionId,
                    };

                    // The filter selects stock records for the service-center customer with
                    // DCFunctionId 1 and the IsActive and StockOnAccount flags set to
                    // SwitchType.Yes.
                    var exp = new Exp();
                    exp.Lhs = ExpFactory.GetKeywordFilter();
                    exp.Rhs = "CustomerId =" + serviceCenterId + ", And DCFunctionId= " + 1 + ", and IsActive=" +
                              SwitchType.Yes + ", And StockOnAccount =" + SwitchType.Yes;
                    exp.ExpressionType = ExpressionType.Filter;

                    var dcRequestParameters = new List<DocParameter>
                    {
                        new() { DocId = Guid.Parse(dcId), ParameterId = 1, LLevel = 1, LIndex = 1 },
                        new() { DocId = Guid.Parse(dcId), ParameterId = 1, LLevel = 1, LIndex = 2 },
                        new() { DocId = Guid.Parse(dcId), ParameterId = 1, LLevel = 1, LIndex = 3 },
                        new() { DocId = Guid.Parse(dcId), ParameterId = 1, LLevel = 1, LIndex = 4 },
                        new() { DocId = Guid.Parse(dcId), ParameterId = 1, LLevel = 1, LIndex = 5 },
                    };

                    var entityOptions = new EntityOptions { SearchQuery = exp };

                    var dcManager = new DcManager();

                    var dcResponse = await dcManager.Select(entityOptions, dcRequestParameters, selectDcRequest);

                    if (dcResponse is { StatusCode: FoundationDbStatusCodes.OK })
                    {
                        // Only the first returned record is used as the location for every
                        // per-item stock lookup below.
                        var dcIdRef = dcResponse.Items[0].Id;

                        var itemAvailabilityList = new List<ItemAvailability>();

                        for (var i = 0; i < items.Count; i++)
                        {
                            var itemId = items[i].ItemId;
                            var orderQuantity = items[i].ItemQuantity;

                            // Lines without an ItemId get no availability entry, so their
                            // availability fields stay as they came in.
                            if (itemId == null)
                            {
                                continue;
                            }

                            var selectDcItemRequest = new SelectRequest
                            {
                                Id = request.App.Id,
                                UserId = request.User.Id,
                                DateTime = DateTime.Now,
                                SessionId = request.SessionId,
                            };
                            var dcItemResponse = await dcManager.SelectItemByItemId(dcIdRef, (long)itemId!,
                                selectDcItemRequest);
                            if (dcItemResponse is { StatusCode: FoundationDbStatusCodes.OK })
                            {
                                // Only OK lookups add an entry, so an item with no stock row at
                                // this location gets no entry and its line is not annotated.
                                itemAvailabilityList.Add(new ItemAvailability
                                {
                                    ItemId = itemId,
                                    ItemAvailabilityQuantity = dcItemResponse.Item.Quantity,
                                    OrderQuantity = orderQuantity
                                });
                            }
                        }

                        for (var index = 0; index < itemAvailabilityList.Count; index++)
                        {
                            var itemId = itemAvailabilityList[index].ItemId;
                            if (itemId is > 0)
                            {
                                // Availability code: 2 when stock exceeds the ordered quantity, 1
                                // when both are positive but stock is at most the ordered
                                // quantity, and 0 when either is zero, negative or null. For
                                // example, ordered 5 with stock 8 gives 2, ordered 5 with stock 5
                                // gives 1, and stock 0 gives 0.
                                var availability = 0;

                                var orderQuantity = (decimal)(itemAvailabilityList[index].OrderQuantity ?? 0);
                                var itemAvailabilityQuantity =
                                    (decimal)(itemAvailabilityList[index].ItemAvailabilityQuantity ?? 0);
                                if (orderQuantity > 0 && itemAvailabilityQuantity > 0)
                                {
                                    if (itemAvailabilityQuantity > orderQuantity)
                                    {
                                        availability = 2;
                                    }
                                    else
                                    {
                                        availability = 1;
                                    }
                                }

                                itemAvailabilityList[index].Availability = availability;
                            }
                        }

                        for (var index = 0; index < items.Count; index++)
                        {
                            foreach (var itemAvailability in itemAvailabilityList)
                            {
                                // Each line is checked against every entry with the same ItemId,
                                // and only entries with non-negative stock are copied. When
                                // several lines share an ItemId, the values from the last matching
                                // entry are the ones left on the line.
                                if (itemAvailability.ItemAvailabilityQuantity is >= 0 && itemAvailability.Availability is >= 0 &&
                                    items[index].ItemId != null && items[index].ItemId == itemAvailability.ItemId)
                                {
                                    var orderItem = items[index];

                                    var itemQuantityValue = (decimal?)items[index].ItemQuantity;

                                    orderItem.OrderQuantity = (decimal)(itemAvailability.OrderQuantity ?? 0);
                                    // QtyAvailable and Availability are stored as text, and
                                    // StockAvailable mirrors the same text as QtyAvailable.
                                    orderItem.QtyAvailable = itemAvailability.ItemAvailabilityQuantity.ToString()!;
                                    orderItem.Availability = itemAvailability.Availability.ToString()!;
                                    orderItem.StockAvailable = orderItem.QtyAvailable;
                                    // Required quantity is the line quantity minus the stock, with
                                    // a null quantity read as 0. For example, 5 ordered against 8
                                    // in stock gives -3, and 12 against 8 gives 4, so a positive
                                    // value means the line asks for more than is in stock.
                                    orderItem.AvailabilityReqQty = (decimal)((itemQuantityValue ?? 0) - itemAvailability.ItemAvailabilityQuantity)!;

                                    items[index] = orderItem;
                                }
                            }
                        }
                    }
                }             
            }
        }

        // The output is stored under the same parameter name that carried the input items, so
        // later steps read the enriched list in place of the original JSON.
        providerObject.Parameters.Add(providerParameters[1].ParameterName, actionResponse.Item);

        // IsActionRequired is set to true on every normal return, whether or not any availability
        // data was found.
        var formActionResponse = new FormActionResponse()
        {
            IsActionRequired = true,
        };

        // Returns status Id 1 whether or not the order, branch or stock lookups succeeded; their
        // failures only leave fields unset.
        return new ActionResponse<FormActionResponse> { Status = new Status { Id = 1 }, Item = formActionResponse };
    }
}
