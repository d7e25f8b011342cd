/*
 * Implements the order workflow actions: duplicating, confirming, voiding and saving orders. Each
 * action opens a request transaction and reads the order through GetOrderAsync and its lines
 * through _GetOrderItemsAsync. It commits only when that transaction was started locally, so an
 * outer caller that already owns a transaction keeps control of commit. Duplicate and save both
 * build a flat ExpandoObject of lower-case field names plus an "OrderItems" JSON string. They pass
 * it to the form manager's SaveDynFormAsync on a form chosen by order type, then reload the order
 * whose id comes back in the response Result. Confirm changes status through the status-update
 * helpers; void runs ValidateVoidOrderAsync first, then moves the order to the first stage found
 * for status 7 in its app.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Order = Galmelio.Transact.Orders.Infos.Order;
using OrderItem = Galmelio.Transact.Orders.Infos.OrderItem;


namespace Galmelio.Transact.Orders.Managers
{

    internal partial class OrderManager
    {
        #region DuplicateOrder
        /// <summary>
        /// Exposed as the "duplicateorder" action taking "orderid"; it creates a new order copied
        /// from an existing one and returns the reloaded copy.
        /// </summary>
        [ActionMethod(ApiName = "duplicateorder", ParamName1 = "orderid"
           , AppName = "transact", Description = "duplicateorder"
           , UniqueName = "galmelio_transact_orders_duplicateorder", MethodName = "duplicateorder"
           , ModuleName = "orders", PackageName = "galmelio")]
        public async Task<ActionResponse<Order>> DuplicateOrderAsync(ActionRequest request, long OrderId)
        {
            // The read, the form save and the reload share one transaction, so the copied header
            // and its items are written together.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                IFormManager _formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
                // The sales-order create form is the default; only order type 2 switches to the
                // purchase-order form below, so every other type is duplicated through the sales
                // form.
                string FormUniqueId = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder_CreateForm";
                SelectResponse<Order> OrderInfo = await GetOrderAsync(srequest, OrderId);
                // A missing source order ends the action with error code "1" before the form or
                // items are looked up.
                if (OrderInfo.Result == null)
                {
                    return ActionResponse<Order>.CreateErrorResponse("1", "Order not Found");
                }
                if (OrderInfo.Result.OrderTypeId == 2)
                {
                    FormUniqueId = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder_CreatePurchaseOrder";
                }


                SelectResponse<Form> form = await _formManager.GetFormAsync(srequest, FormUniqueId);

                // Items are loaded on their own and later serialized into the payload as a single
                // JSON string.
                SelectResponse<List<OrderItem>> OrderItemsInfo = await _GetOrderItemsAsync(srequest, OrderId);
                // Zeroing each OrderItemId makes the items go in as new rows of the copy rather
                // than pointing at the source order's rows; for example, items 41 and 42 are both
                // serialized with id 0.
                OrderItemsInfo.Result.ForEach(x => x.OrderItemId = 0);

                // The order number goes into the payload empty. It is read back from the reloaded
                // copy after the save.
                string OrderNo = "";
                // The dictionary view of the ExpandoObject lets fields be added by name; Add
                // throws if the same key is added twice, so each key appears once.
                IDictionary<string, object> expando = new ExpandoObject();
                expando.Add("organizationid", OrderInfo.Result.OrganizationId);
                expando.Add("orgcontactid", OrderInfo.Result.OrgContactId);
                expando.Add("companyid", OrderInfo.Result.CompanyId);
                expando.Add("seriesid", OrderInfo.Result.SeriesId);
                expando.Add("lobid", OrderInfo.Result.LobId);
                expando.Add("salespersonid", OrderInfo.Result.SalesPersonId);
                expando.Add("billingaddressid", OrderInfo.Result.BillingAddressId);
                expando.Add("shippingaddressid", OrderInfo.Result.ShippingAddressId);
                expando.Add("billfromaddressid", OrderInfo.Result.BillFromAddressId);
                expando.Add("branchid", OrderInfo.Result.BranchId);
                expando.Add("shipfromaddressid", OrderInfo.Result.ShipFromAddressId);
                expando.Add("consultantid", OrderInfo.Result.ConsultantId);
                expando.Add("paymenttermid", OrderInfo.Result.PaymentTermId);
                expando.Add("paymentmethodid", OrderInfo.Result.PaymentMethodId);
                expando.Add("orderdate", OrderInfo.Result.OrderDate);
                expando.Add("expecteddeliverydate", OrderInfo.Result.ExpectedDeliveryDate);
                expando.Add("istaxinclusive", OrderInfo.Result.IsTaxInclusive);
                expando.Add("division", OrderInfo.Result.Division);
                expando.Add("terms", OrderInfo.Result.Terms);
                expando.Add("description", OrderInfo.Result.Description);
                expando.Add("currencyid", OrderInfo.Result.CurrencyId);
                expando.Add("conversionrate", OrderInfo.Result.ConversionRate);

                // The copy is sent with an empty order number and order id 0, while the order type
                // is kept from the source.
                expando.Add("orderno", OrderNo);
                expando.Add("ordertypeid", OrderInfo.Result.OrderTypeId);
                // Order id 0 is what makes the form save create a new record instead of updating
                // the source order.
                expando.Add("orderid", 0);

                expando.Add("orderitemid", 0);
                expando.Add("pricecodeid", OrderInfo.Result.PriceCodeId);

                expando.Add("taxamount", OrderInfo.Result.TaxAmount);
                expando.Add("discountamount", OrderInfo.Result.DiscountAmount);
                expando.Add("scrapdiscountamount", OrderInfo.Result.ScrapDiscountAmount);

                expando.Add("templateid", OrderInfo.Result.TemplateId);
                // The stage is reset to 0 rather than copied, so the duplicate does not inherit
                // the source order's workflow stage.
                expando.Add("stageid", 0);

                expando.Add("refno", OrderInfo.Result.RefNo);
                expando.Add("duedate", OrderInfo.Result.DueDate);
                expando.Add("refdate", OrderInfo.Result.RefDate);

                expando.Add("invoicedate", OrderInfo.Result.InvoicedDate);
                // The new order's status is taken from the source's RefStatusId.
                expando.Add("orderstatusid", OrderInfo.Result.RefStatusId);

                // All items travel as one serialized JSON string under the mixed-case key
                // "OrderItems", unlike the lower-case header keys.
                expando.Add("OrderItems", JsonSerializer.Serialize(OrderItemsInfo.Result));

                // The cast back to ExpandoObject succeeds because the dictionary was created as an
                // ExpandoObject.
                ActionResponse res = await _formManager.SaveDynFormAsync(request, form.Result.FormId, expando as ExpandoObject);

                // Failure is detected by comparing the status name as text with "Error".
                if (res.Status.ToString() == "Error")
                {
                    return ActionResponse<Order>.CreateErrorResponse("1", res.Message);
                }

                // The save's Result holds the new order's id; Convert.ToInt64 turns it into a long
                // for the reload, so a Result of "1057" reloads order 1057.
                SelectResponse<Order> DupOrderInfo = await GetOrderAsync(srequest, Convert.ToInt64(res.Result));
                if (DupOrderInfo.Result != null)
                {
                    OrderNo = DupOrderInfo.Result.OrderNo;
                }

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                // The success payload is the reloaded copy, which is null if the reload found
                // nothing.
                return ActionResponse<Order>.CreateSuccessResponse("Duplicate Order Created Successfully", DupOrderInfo.Result);
            }
        }
        #endregion
        #region Confirm Order
        /// <summary>
        /// Exposed as the "confirmorder" action. It confirms a draft order or approves an order
        /// awaiting approval.
        /// </summary>
        [ActionMethod(ApiName = "confirmorder", ParamName1 = "orderid"
           , AppName = "transact", Description = "confirmorder"
           , UniqueName = "galmelio_transact_orders_confirmorder", MethodName = "confirmorder"
           , ModuleName = "orders", PackageName = "galmelio")]
        public async Task<ActionResponse<Order>> ConfirmOrderAsync(ActionRequest request, long OrderId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                SelectResponse<Order> orderInfo = await GetOrderAsync(srequest, OrderId);

                SelectResponse<List<OrderItem>> orderItemsInfo = await _GetOrderItemsAsync(srequest, OrderId);
                // The message stays empty when the order is not found; in that case no status
                // changes, and the method still commits and returns success with a null order.
                string SuccessMsg = "";

                if (orderInfo.Result != null)
                {
                    ActionResponse res = new ActionResponse();
                    int orderTypeId = orderInfo.Result.OrderTypeId;
                    // The message is built in two parts: an "Order " or "Claim " prefix chosen by
                    // type, then the verb. For example, a type 5 draft gives "Claim Confirmed".
                    SuccessMsg = "Order ";
                    if (orderTypeId == 5 || orderTypeId == 6)
                    {
                        SuccessMsg = "Claim ";
                    }
                    // Only the Draft and Approval statuses lead to a helper call; for any other
                    // status the message is just the prefix.
                    if (orderInfo.Result.RefStatusId == (int)Enums.OrderStatus.Draft)
                    {
                        // A draft must have at least one item before it can be confirmed.
                        if (orderItemsInfo.Result.Count == 0)
                        {
                            return ActionResponse<Order>.CreateErrorResponse("1", "Without Items Order Cannot be Confirmed");
                        }

                        SuccessMsg += "Confirmed";

                        // Drafts go through _UpdateOrderStatusOnAddedItemAsync with true, while
                        // approvals go through _UpdateOrderStatusAsync with false.
                        res = await _UpdateOrderStatusOnAddedItemAsync(request, OrderId, true);

                    }
                    else if (orderInfo.Result.RefStatusId == (int)Enums.OrderStatus.Approval)
                    {
                        SuccessMsg += "Approved";
                        res = await _UpdateOrderStatusAsync(request, OrderId, false);
                    }
                    // On a failed status update, rollback happens only if this call opened the
                    // transaction; a nested call leaves that decision to the outer caller.
                    if (res.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();

                        return ActionResponse<Order>.CreateErrorResponse("1", res.Message);
                    }
                }
                // The order is reloaded after the update, so the response shows the new status.
                orderInfo = await GetOrderAsync(srequest, OrderId);
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                return ActionResponse<Order>.CreateSuccessResponse(SuccessMsg, orderInfo.Result);
            }
        }

        #endregion

        #region VoidOrder
        /// <summary>
        /// Exposed as the "voidorder" action. It moves an order to the void stage after checking
        /// that no delivery documents or invoices are linked to it.
        /// </summary>
        [ActionMethod(ApiName = "voidorder", ParamName1 = "orderid"
           , AppName = "transact", Description = "voidorder"
           , UniqueName = "galmelio_transact_orders_voidorder", MethodName = "voidorder"
           , ModuleName = "orders", PackageName = "galmelio")]
        public async Task<ActionResponse<Order>> VoidOrderAsync(ActionRequest request, long OrderId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Validation runs inside the transaction; a failure returns its message without
                // changing anything.
                ActionResponse<Order> canVoid = await ValidateVoidOrderAsync(request, OrderId);
                if (canVoid.Status == ResponseStatus.Success)
                {
                    string appUniqueName = "";
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
                    IStageManager _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
                    SelectResponse<Order> orderInfo = await GetOrderAsync(srequest, OrderId);
                    // The order type picks the app whose stages are searched. Types 1, 2, 5 and 6
                    // map to their own apps, and any other type falls back to the sales-order app,
                    // the same as type 1.
                    switch (orderInfo.Result.OrderTypeId)
                    {
                        case 1:
                            appUniqueName = $"Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                            break;
                        case 2:
                            appUniqueName = $"Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                            break;
                        case 5:
                            appUniqueName = $"Galmelio_Extension_Transact_SalesClaim_App_SalesClaim";
                            break;
                        case 6:
                            appUniqueName = $"Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
                            break;
                        default:
                            appUniqueName = $"Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                            break;
                    }
                    SelectResponse<InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
                    // This looks up the first stage for status 7 in that app. If none exists, the
                    // stage and status are left as they are and the void still reports success.
                    SelectResponse<Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, 7);

                    if (stageInfo.Result != null)
                    {
                        long NewStageId = stageInfo.Result.StageId;
                        // The stage changes only when it differs from the current one, so an order
                        // already in that stage is left untouched.
                        if (NewStageId != orderInfo.Result.StageId)
                        {
                            // The change request carries the order's own InstalledAppId, old stage
                            // and VersionGuid, not the installed app id looked up above.
                            ChangeStage StageReq = new ChangeStage
                            {
                                StageId = NewStageId,
                                InstalledAppId = orderInfo.Result.InstalledAppId,
                                OldStageId = orderInfo.Result.StageId,
                                VersionGuid = orderInfo.Result.VersionGuid,
                            };

                            var stageRes = await _stageManager.ChangeStageAsync(request, StageReq);
                            if (stageRes.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();

                                return ActionResponse<Order>.CreateErrorResponse("1", stageRes.Message);
                            }
                            // After a successful stage change, the order's status id is set to 7,
                            // the same value used in the stage lookup.
                            await UpdateOrderStatusIdAsync(request, OrderId, 7);
                        }
                    }


                    SelectResponse<Order> OrderInfo = await GetOrderAsync(srequest, OrderId);
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();

                    // The message is based on the order type read before the change; types 5 and 6
                    // give "Claim moved to Void".
                    int orderTypeId = orderInfo.Result.OrderTypeId;
                    string SuccessMsg = "Order moved to Void";
                    if (orderTypeId == 5 || orderTypeId == 6)
                    {
                        SuccessMsg = "Claim moved to Void";
                    }
                    // The success response carries no order payload.
                    return ActionResponse<Order>.CreateSuccessResponse(SuccessMsg, null);
                }
                else
                {
                    return ActionResponse<Order>.CreateErrorResponse("1", canVoid.Message);
                }
            }
        }
        /// <summary>
        /// Decides whether an order may be voided. It returns an error if there are any linked
        /// delivery documents not in stage status 5, or any linked invoices not in invoice status
        /// 6. Delivery documents are checked first, so their message wins when both kinds exist.
        /// </summary>
        public async Task<ActionResponse<Order>> ValidateVoidOrderAsync(ActionRequest request, long OrderId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            SelectResponse<Order> orderInfo = await GetOrderAsync(srequest, OrderId);

            IDcManager _dcManager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();
            IInvoiceManager _invoiceManager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
            IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();


            // Filters are added to the shared select request, so the invoice query below is issued
            // after both filters have been added.
            srequest.Filter(!Exp.Eq("stagestatusid", 5));
            SelectResponse<List<Dc>> dcInfo = await _dcManager.GetDcsByOrderIdAsync(srequest, OrderId);

            srequest.Filter(!Exp.Eq("invoicestatusid", 6));
            SelectResponse<List<Invoice>> invoiceInfo = await _invoiceManager.GetInvoicesByOrderIdAsync(srequest, OrderId);

            if (dcInfo.Result != null && dcInfo.Result.Count > 0)
            {
                string AppName = "DC";
                // For order types 2 and 6, the linked document is named "GRN" in the message
                // instead of "DC".
                if (orderInfo.Result.OrderTypeId == 2 || orderInfo.Result.OrderTypeId == 6)
                {
                    AppName = "GRN";
                }
                return ActionResponse<Order>.CreateErrorResponse("1", $"Can't Void - {AppName} exists for this Order");
            }
            else if (invoiceInfo.Result != null && invoiceInfo.Result.Count > 0)
            {
                return ActionResponse<Order>.CreateErrorResponse("1", $"Can't Void - Invoice exists for this Order");
            }
            // The success message matches the one VoidOrderAsync uses, and there is no payload.
            return ActionResponse<Order>.CreateSuccessResponse("Order moved to Void", null);
        }
        #endregion

        #region Save Order without Patch
        /// <summary>
        /// Creates or updates an order from a request object through the dynamic form. Unlike the
        /// duplicate path, the caller's order id, stage and status are passed through unchanged.
        /// </summary>
        public async Task<ActionResponse<Order>> SaveOrderAsync(ActionRequest request, Requests.Order obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())

            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                IFormManager _formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();

                // Type 1 with IsPointsOrder true uses the loyalty create form, type 2 uses the
                // purchase form, and every other case uses the sales-order form.
                string FormUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder_CreateForm";
                if (obj.OrderTypeId == 1 && obj.IsPointsOrder == true)
                {
                    FormUniqueName = "Galmelio_Paybacks_AROnboarding_AROnboarding_App_AROnboarding_Galmelio_Paybacks_Loyalty_Loyalty_App_Loyalty_CreateForm";
                }
                else if (obj.OrderTypeId == 2)
                {
                    FormUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder_CreateForm";
                }
                SelectResponse<Form> form = await _formManager.GetFormAsync(srequest, FormUniqueName);

                // The request items are serialized and then deserialized to convert them into
                // Infos.OrderItem by matching JSON property names.
                string oiData = System.Text.Json.JsonSerializer.Serialize(obj.OrderItems);
                List<Infos.OrderItem> OrderItemsInfo = JsonHelper.DeserializeJson<List<Infos.OrderItem>>(oiData);

                IDictionary<string, object> expando = new ExpandoObject();
                expando.Add("organizationid", obj.OrganizationId);
                expando.Add("orgcontactid", obj.OrgContactId);
                expando.Add("companyid", obj.CompanyId);
                expando.Add("seriesid", obj.SeriesId);
                expando.Add("lobid", obj.LobId);
                expando.Add("salespersonid", obj.SalesPersonId);
                expando.Add("billingaddressid", obj.BillingAddressId);
                expando.Add("shippingaddressid", obj.ShippingAddressId);
                expando.Add("billfromaddressid", obj.BillFromAddressId);
                expando.Add("branchid", obj.BranchId);
                expando.Add("shipfromaddressid", obj.ShipFromAddressId);
                expando.Add("consultantid", obj.ConsultantId);
                expando.Add("paymenttermid", obj.PaymentTermId);
                expando.Add("paymentmethodid", obj.PaymentMethodId);
                expando.Add("orderdate", obj.OrderDate);
                expando.Add("expecteddeliverydate", obj.ExpectedDeliveryDate);
                expando.Add("istaxinclusive", obj.IsTaxInclusive);
                expando.Add("terms", obj.Terms);
                expando.Add("description", obj.Description);

                // The order number is always sent empty and is not taken from the request.
                expando.Add("orderno", "");
                expando.Add("ordertypeid", obj.OrderTypeId);
                expando.Add("orderid", obj.OrderId);

                expando.Add("orderitemid", 0);
                expando.Add("pricecodeid", obj.PriceCodeId);

                // Unlike the duplicate payload, this one includes the total amount, the FOC and
                // points flags, the installed app id and the ref guid. It leaves out division,
                // currency and conversion rate.
                expando.Add("totalamount", obj.TotalAmount);
                expando.Add("taxamount", obj.TaxAmount);
                expando.Add("discountamount", obj.DiscountAmount);
                expando.Add("scrapdiscountamount", obj.ScrapDiscountAmount);

                expando.Add("templateid", obj.TemplateId);
                expando.Add("stageid", obj.StageId);
                expando.Add("isfocorder", obj.IsFocOrder);
                expando.Add("ispointsorder", obj.IsPointsOrder);
                expando.Add("refno", obj.RefNo);
                expando.Add("duedate", obj.DueDate);
                expando.Add("refdate", obj.RefDate);

                expando.Add("invoicedate", obj.InvoicedDate);
                expando.Add("orderstatusid", obj.OrderStatusId);
                expando.Add("installedappid", obj.InstalledAppId);
                expando.Add("refguid", obj.RefGuid);


                expando.Add("OrderItems", JsonSerializer.Serialize(OrderItemsInfo));

                ActionResponse res = await _formManager.SaveDynFormAsync(request, form.Result.FormId, expando as ExpandoObject);

                // A form error is returned with code "1" and the form's own message.
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse<Order>.CreateErrorResponse("1", res.Message);
                }

                // A Result that converts to 0 skips the reload, so the caller gets an empty new
                // Order instead of null.
                long OrderId = Convert.ToInt64(res.Result);

                Order orderInfo = new Order();
                if (OrderId != 0)
                {
                    SelectResponse<Order> ordInfo = await GetOrderAsync(srequest, OrderId);
                    orderInfo = ordInfo.Result;
                }

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                // The success response carries the reloaded order as saved by the form.
                return ActionResponse<Order>.CreateSuccessResponse("Order Saved successfully", orderInfo);
            }
        }

        #endregion

    }
}
