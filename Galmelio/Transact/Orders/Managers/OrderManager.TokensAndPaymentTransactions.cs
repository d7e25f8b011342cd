/*
 * Gathers an order's details into a view model and exposes actions that rewrite template tokens,
 * find a contact's last order, look up payment gateway transactions, confirm a gateway payment,
 * and convert an estimate or opportunity into an order. The token actions normalize template ids
 * and hand the work to stored procedures, mapping a procedure message of "Error" to an error
 * response. Payment confirmation chains several steps: the transaction lookup by reference id, the
 * order, an integration service call, invoice creation, a stage change and item loading. It stops
 * at the first failed step. Conversion resolves the first stage before calling its procedure, then
 * reads the new order back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.Paybacks.Infos;
using Galmelio.Transact.Invoices;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Newtonsoft.Json;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;
using Galmelio.CRM.Contacts.Enums;
using Galmelio.CRM.Places.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Managers;
using System.Text.Json;
using System.Linq;

using Order = Galmelio.Transact.Orders.Infos.Order;
using Parameter = Unibase.Data.Parameter;
namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Builds an OrderInfo for one order from the order row, its billing and shipping
        /// addresses, a GST address, the contact and the order items. Addresses that come back null
        /// are left unset on the model.
        /// </summary>
        private async Task<OrderInfo> ProcessOrderAsync(SelectRequest sreq, Order order)
        {
            try
            {
                var _contactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                var lmanager = DependencyConfig.Resolve<Galmelio.CRM.Places.Managers.IAddressManager>();
                string[] Cols = new string[1];
                Cols[0] = "e.code";

                // Joins orders to employees on the salesperson id and selects only the employee
                // code column.
                var select = new Select().From(new string[] { "galmeliotransact_orders o" }).InnerJoin("galmeliocrm_employees e", Exp.EqColumns("o.salespersonid", "e.employeeid")).Columns(Cols);



                // The scalar read from this join becomes EmployeeCode on the model. The
                // salesperson name, by contrast, comes straight from the order.
                var SalesPersonCIN = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(sreq), @select.ToString(), Unibase.Data.Enums.InstructionType.SqlText, select.GetParameters(SqlDialect.Default()));


                // RemoteId is the VersionGuid rendered as a string, and OrderType is a direct cast
                // of the numeric OrderTypeId.
                var model = new OrderInfo()
                {
                    VersionGuid = order.VersionGuid,
                    OrderDate = order.OrderDate,
                    OrderNumber = order.OrderNo,
                    SeriesName = order.SeriesName,
                    PortalName = order.BranchName,
                    RemoteId = order.VersionGuid.ToString(),
                    OrderType = (OrderType)order.OrderTypeId,
                    SalesPersonName = order.SalesPersonName,
                    EmployeeCode = SalesPersonCIN,
                    StageName = order.StageName,
                    OrderStatusId = order.OrderStatusId,
                    RefDate = order.RefDate,
                    RefNo = order.RefNo

                };
                // The address manager wraps its answer in a response, so a missing address shows
                // up as a null Result rather than an exception.
                var billaddressInfo = await lmanager.GetAddressAsync(sreq, order.BillingAddressId);
                var billaddress = billaddressInfo.Result;
                if (billaddress != null)
                {
                    var address = new AddressViewModel()
                    {
                        AddressName = billaddress.AddressName,
                        CityId = billaddress.CityId,
                        CityName = billaddress.CityName,
                        ContactAddressId = billaddress.ContactAddressId,
                        AddressLine1 = billaddress.Addressline1,
                        AddressLine2 = billaddress.Addressline2,
                        ContactName = billaddress.ContactName,
                        ContactId = billaddress.ContactId,
                        ZipCode = billaddress.ZipCode,
                        StateName = billaddress.StateName,
                        CountryName = billaddress.CountryName
                    };
                    model.BillingAddress = address;
                }
                // The shipping address is mapped field for field the same way as the billing
                // address, including the Addressline1/AddressLine2 renames.
                var shipaddressInfo = await lmanager.GetAddressAsync(sreq, order.ShippingAddressId);
                var shipaddress = shipaddressInfo.Result;
                if (shipaddress != null)
                {
                    var address = new AddressViewModel()
                    {
                        AddressName = shipaddress.AddressName,
                        CityId = shipaddress.CityId,
                        CityName = shipaddress.CityName,
                        ContactAddressId = shipaddress.ContactAddressId,
                        AddressLine1 = shipaddress.Addressline1,
                        AddressLine2 = shipaddress.Addressline2,
                        ContactName = shipaddress.ContactName,
                        ContactId = shipaddress.ContactId,
                        ZipCode = shipaddress.ZipCode,
                        StateName = shipaddress.StateName,
                        CountryName = shipaddress.CountryName
                    };
                    model.ShippingAddress = address;
                }

                // The GST number comes from the shipping address when OrderTypeId is 1, otherwise
                // from the billing address. For example, an order of type 2 with billing id 10 and
                // shipping id 20 reads GST from address 10.
                long GstAddreessId = 0;
                if (order.OrderTypeId == 1)
                {
                    GstAddreessId = order.ShippingAddressId;

                }
                else
                {
                    GstAddreessId = order.BillingAddressId;
                }
                // This is a separate lookup even though the same address was already fetched
                // above. GSTNo stays an empty string when the address is not found.
                var contactdetails = await lmanager.GetAddressAsync(sreq, GstAddreessId);
                string GSTNo = "";
                if (contactdetails.Result != null)
                {
                    GSTNo = contactdetails.Result.GSTNO;
                }

                // When OrganizationId is 0 the order belongs to an individual. The lookup then
                // uses OrgContactId, and only ContactName is filled. Otherwise only
                // OrganizationName is filled, and phone and CIN come from the organization
                // contact.
                var contact = await _contactManager.GetContactAsync(sreq, order.OrganizationId == 0 ? order.OrgContactId : order.OrganizationId);
                model.Contact = new ContactViewModel
                {
                    ContactName = order.OrganizationId == 0 ? order.OrgContactName : "",
                    OrganizationName = order.OrganizationId != 0 ? order.OrganizationName : "",
                    GSTNo = GSTNo,
                    PhoneNumber = contact.Result != null ? contact.Result.PhoneNumber : "",
                    CIN = contact.Result != null ? contact.Result.CIN : "",
                };
                // Items are read by OrderId, and Count is read on the result, so the item lookup
                // is expected to return a list, possibly empty.
                var dcitemsInfo = await _GetOrderItemsAsync(sreq, order.OrderId);
                var dcitems = dcitemsInfo.Result;
                var itemlist = new List<OrderItemViewModel>();
                if (dcitems.Count > 0)
                {
                    foreach (var item in dcitems)
                    {
                        // Each order item becomes one view row. DcQty and Quantity both take
                        // Quantity, TaxAmount and TaxTotal both take TaxTotal, and Description
                        // repeats ItemName.
                        var itm = new OrderItemViewModel()
                        {
                            ItemName = item.ItemName,
                            DcQty = item.Quantity,
                            RowTotal = item.RowTotal,
                            TaxAmount = item.TaxTotal,
                            UnitPrice = item.UnitPrice,
                            UnitName = item.UnitName,
                            TaxTotal = item.TaxTotal,
                            Quantity = item.Quantity,
                            TaxGroupName = item.TaxGroupName,
                            ItemSKU = item.SKU,
                            TariffNo=item.TariffNo,
                            Description=item.ItemName
                            
                        };
                        itemlist.Add(itm);
                    }
                }
                model.OrderItems = itemlist;



                return model;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above yields a blank OrderInfo instead of
                // propagating, so callers cannot tell a failure from an empty order.
                return new OrderInfo();
            }
        }


        /// <summary>
        /// Runs sp_updatetokenstolowercase over the chosen templates. The Columns argument is
        /// accepted but is not passed to the procedure.
        /// </summary>
        [ActionMethod(ApiName = "updatetokenstolowercase", UniqueName = "galmelio_transact_orders_updatetokenstolowercase", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "updatetokenstolowercase", Description = "updatetokenstolowercase", ParamName1 = "templateids", ParamName2 = "columns")]
        public async Task<ActionResponse> UpdateTokensToLowerCaseAsync(ActionRequest request, string TemplateIds, string Columns)
        {

            List<Parameter> parameters = new List<Parameter>();
            // Ids are trimmed of leading and trailing commas, so ",3,5," becomes "3,5". An empty
            // value or "all" is sent as an empty string instead.
            if (!string.IsNullOrEmpty(TemplateIds) && TemplateIds != "all")
            {
                TemplateIds = TemplateIds.Trim(',');
                parameters.Add(new Parameter("v_templateids", TemplateIds));
            }
            else
            {
                parameters.Add(new Parameter("v_templateids", ""));
            }


            var proc_result = await _repository.ExecuteProcedureAsync(
                request,
                "sp_updatetokenstolowercase",
                parameters);

            // Only a message exactly equal to "Error" counts as failure, and that same text
            // becomes the error message.
            if (proc_result.Message == "Error")
            {
                return ActionResponse.CreateErrorResponse("1", proc_result.Message);
            }
            return ActionResponse.CreateSuccessResponse("Tokens Updated Successfully");
        }



        /// <summary>
        /// Runs sp_replacetokens to swap one token value for another in the chosen templates, and
        /// optionally in the chosen columns only.
        /// </summary>
        [ActionMethod(ApiName = "replacetokens", UniqueName = "galmelio_transact_orders_replacetokens", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "replacetokens", Description = "replacetokens")]
        public async Task<ActionResponse> ReplaceTokensAsync(ActionRequest request, Tokens tkn)
        {

            List<Parameter> parameters = new List<Parameter>();
            // Both values must be non-empty to be sent. If either is empty, both go as empty
            // strings; for example, FromValue "a" with ToValue "" sends "" and "".
            if (!string.IsNullOrEmpty(tkn.FromValue) && !string.IsNullOrEmpty(tkn.ToValue))
            {
                parameters.Add(new Parameter("v_fromvalue", tkn.FromValue));
                parameters.Add(new Parameter("v_tovalue", tkn.ToValue));
            }
            else
            {
                parameters.Add(new Parameter("v_fromvalue", ""));
                parameters.Add(new Parameter("v_tovalue", ""));
            }
            // The same template-id rule applies as in the lowercase action. The trimmed value is
            // also written back onto the incoming Tokens object.
            if (!string.IsNullOrEmpty(tkn.TemplateIds) && tkn.TemplateIds != "all")
            {
                tkn.TemplateIds = tkn.TemplateIds.Trim(',');
                parameters.Add(new Parameter("v_templateids", tkn.TemplateIds));
            }
            else
            {
                parameters.Add(new Parameter("v_templateids", ""));
            }


            // The columns are joined with commas, so ["body","subject"] becomes "body,subject".
            // With no columns, v_columns is not added at all rather than sent empty.
            if (tkn.Columns != null && tkn.Columns.Count() > 0)
            {
                var columnString = string.Join(",", tkn.Columns);
                parameters.Add(new Parameter("v_columns", columnString));
            }



            var proc_result = await _repository.ExecuteProcedureAsync(
                request,
                "sp_replacetokens",
                parameters);

            if (proc_result.Message == "Error")
            {
                return ActionResponse.CreateErrorResponse("1", proc_result.Message);
            }
            return ActionResponse.CreateSuccessResponse("Tokens Updated Successfully");
        }


        /// <summary>
        /// Runs sp_refresh_tokens for the chosen templates, using the same comma trimming and the
        /// same "all" or empty rule as the other token actions.
        /// </summary>
        [ActionMethod(ApiName = "refreshtokens", UniqueName = "galmelio_transact_orders_refreshtokens", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "refreshtokens", Description = "refreshtokens", ParamName1 = "templateids")]
        public async Task<ActionResponse> RefreshTokensAsync(ActionRequest request, string TemplateIds)
        {

            List<Parameter> parameters = new List<Parameter>();
            if (!string.IsNullOrEmpty(TemplateIds) && TemplateIds != "all")
            {
                TemplateIds = TemplateIds.Trim(',');
                parameters.Add(new Parameter("v_templateids", TemplateIds));
            }
            else
            {
                parameters.Add(new Parameter("v_templateids", ""));
            }


            var proc_result = await _repository.ExecuteProcedureAsync(
                request,
                "sp_refresh_tokens",
                parameters);

            if (proc_result.Message == "Error")
            {
                return ActionResponse.CreateErrorResponse("1", proc_result.Message);
            }
            return ActionResponse.CreateSuccessResponse("Tokens Refreshed Successfully");
        }


        /// <summary>
        /// Finds the latest order placed under the default org contact of the given organization.
        /// It returns an order carrying only OrderDate and OrderNo, or an empty order with OrderId
        /// 0.
        /// </summary>
        [SelectMethod(ApiName = "getlastorder", UniqueName = "galmelio_transact_orders_getlastorder", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "getlastorder", Description = "get last order by contactid", ParamName1 = "contactid")]
        public async Task<SelectResponse<Order>> GetLastOrderAsync(SelectRequest sRequest, long ContactId)
        {
            var contactmanager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
            var spocmanager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrgContactManager>();
            // Both the organization and its default org contact are read through Result without a
            // null check, so each lookup must find its record.
            var contactResult = await contactmanager.GetOrganizationAsync(sRequest, ContactId);
            var contactInfo = contactResult.Result;
            var spocResult = await spocmanager.GetOrgContactAsync(sRequest, contactInfo.DefaultOrgContactId);
            var spocInfo = spocResult.Result;


            var parameters = new List<Parameter>();
            var wr = Exp.Eq(Order.Property.OrgContactId.ToString(), spocInfo.OrgContactId);
            // Orders are sorted by OrderDate, latest first, and limited to one row: the last order.
            var sql = new Select("GalmelioTransact_Orders").AllColumns().Where(wr).OrderBy("OrderDate", false).SetMaxResults(1);
            parameters.Add(new Parameter("@OrgContactId", spocInfo.OrgContactId));
            var orderInfo = await GetDataTableAsync(sRequest, sql, parameters);
            Order model = new Order();
            // Only the first row is used. OrderDate is parsed from the cell's string form, so it
            // depends on that string converting back under the current culture.
            if (orderInfo.Rows != null && orderInfo.Rows.Count > 0)
            {
                model = new Order()
                {

                    OrderDate = Convert.ToDateTime(orderInfo.Rows[0]["OrderDate"].ToString()),
                    OrderNo = orderInfo.Rows[0]["OrderNo"].ToString(),


                };
                return new SelectResponse<Order>
                {
                    Result = model
                };
            }
            else
            {
                // A new Order is already in its default state here, so this zero marks "no order
                // found" for the caller.
                model.OrderId = 0;
                return new SelectResponse<Order>
                {
                    Result = model
                };
            }
        }

        /// <summary>
        /// Narrows whatever filter the request already carries with RefId equality, then returns
        /// the single match. The request's filter is replaced, so the added condition stays on the
        /// caller's request.
        /// </summary>
        [SelectMethod(ApiName = "getpaymentgatewaytransaction", UniqueName = "galmelio_transact_orders_getpaymentgatewaytransaction", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "getpaymentgatewaytransaction", Description = "get payment gateway transaction", ParamName1 = "refid")]
        public async Task<SelectResponse<PaymentGateWayTransaction>> GetPaymentGateWayTransactionAsync(SelectRequest request, long RefId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(PaymentGateWayTransaction.Property.RefId.ToString(), RefId);
            request.Filter(exp);
            var result = await GetSingleAsync<PaymentGateWayTransaction>(request);
            return result;
        }

        /// <summary>
        /// Same pattern as the RefId lookup but keyed on the gateway's Ref_TransactionId string.
        /// Its ApiName repeats the RefId lookup's, while its UniqueName and MethodName differ.
        /// </summary>
        [SelectMethod(ApiName = "getpaymentgatewaytransaction", UniqueName = "galmelio_transact_orders_getpaymentgatewaytransactionbyreftransactionid", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "getpaymentgatewaytransactionbyreftransactionid", Description = "get payment gateway transaction", ParamName1 = "reftransactionid")]
        public async Task<SelectResponse<PaymentGateWayTransaction>> GetPaymentGateWayTransactionByRef_TransactinIdAsync(SelectRequest request, string ref_transactionid)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(PaymentGateWayTransaction.Property.Ref_TransactionId.ToString(), ref_transactionid);
            request.Filter(exp);
            var result = await GetSingleAsync<PaymentGateWayTransaction>(request);
            return result;
        }

        /// <summary>
        /// Confirms a gateway payment for an order, and on success invoices the order and moves the
        /// invoice to its first stage. It returns the order, with items attached only in the
        /// success path.
        /// </summary>
        [ActionMethod(ApiName = "update payment transaction status", UniqueName = "galmelio_transact_orders_updatepaymenttransactionstatus", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "updatepaymenttransactionstatus", Description = "update payment transaction status", ParamName1 = "refid")]
        public async Task<ActionResponse> UpdatePaymentTransactionStatus(ActionRequest arequest, string Ref_TransactionId)
        {
            var srequest = SelectRequest.FromRequest(arequest);
            var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            var _intergrationManager = DependencyConfig.Resolve<Unibase.Platform.Integrations.Managers.IIntegratorManager>();
            // The transaction ties the gateway reference to an order through RefId, which is then
            // used as the order id for the next lookup.
            var PaymentGateWayTransaction = await GetPaymentGateWayTransactionByRef_TransactinIdAsync(srequest, Ref_TransactionId);
            if (PaymentGateWayTransaction.Result == null)
            {
                return ActionResponse.CreateErrorResponse("1", "PaymentGateWayTransaction Not Found For " + Ref_TransactionId);
            }
            var orderInfo = await GetOrderAsync(srequest, PaymentGateWayTransaction.Result.RefId);

            if (orderInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Order Not Found For " + Ref_TransactionId);
            }

            // The integration service receives the gateway reference under the payload key
            // "orderid". The service code names which integration answers.
            var executeService = new Unibase.Platform.Integrations.Requests.ExecuteService();
            IDictionary<string, object> paymentService = new System.Dynamic.ExpandoObject();
            paymentService["orderid"] = Ref_TransactionId;
            executeService.PayLoad = (System.Dynamic.ExpandoObject)paymentService;
            var pResult = await _intergrationManager.ExecuteRequestByServiceCodeAsync(arequest, "welviviapaymentgateway_getwelviviapaymentdetails", executeService);

            // A failed integration call returns a 404-coded error, with the step name appended to
            // the message.
            if (pResult.Status == ResponseStatus.Failed)
            {
                return ActionResponse.CreateErrorResponse("404", $"{pResult.Message} - in getwelviviapaymentdetails");
            }

            // The service result is expected to be a JSON array of objects, and only the first
            // object's payment_status is inspected.
            var paymentResponse = JsonHelper.DeserializeJson(pResult.Result.ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;

            // The comparison ignores case, so "success" or "Success" also passes. Any other status
            // skips invoicing and still returns a success response.
            if (paymentResponse[0]["payment_status"].ToString().ToUpper() == "SUCCESS")
            {
                var invoiceObj = new Galmelio.Transact.Invoices.Requests.Invoice();
                invoiceObj.OrderId = orderInfo.Result.OrderId;

                // The invoice is created from the order id alone. A failure here returns before
                // any stage change, so no stage is touched for a failed invoice.
                var invoiceresult = await _invoiceManager.CreateInvoiceFromOrderAsync(arequest, invoiceObj);
                if (invoiceresult.Status == ResponseStatus.Failed)
                {
                    return ActionResponse.CreateErrorResponse("1", invoiceresult.Message);
                }

                var stageManager = DependencyConfig.Resolve<IStageManager>();
                // Gets the first stage of process type 3 for the invoice's installed app. A
                // missing stage returns that lookup's message as a 404 error.
                var stageInfo = await stageManager.GetFirstStageAsync(srequest, invoiceresult.Result.InstalledAppId, 3);
                if (stageInfo.Result == null)
                    return ActionResponse.CreateErrorResponse("404", stageInfo.Message);
                // OldStageId is the invoice's current stage, so the change runs from where the
                // invoice was created to that first stage.
                var changestageRequest = new ChangeStage()
                {
                    VersionGuid = invoiceresult.Result.VersionGuid,
                    InstalledAppId = invoiceresult.Result.InstalledAppId,
                    OldStageId = invoiceresult.Result.StageId,
                    StageId = stageInfo.Result.StageId,
                };
                var stageResult = await stageManager.ChangeStageAsync(arequest, changestageRequest);
                if (stageResult.Status == ResponseStatus.Failed)
                    return ActionResponse.CreateErrorResponse("404", stageResult.Message);


                // Items are loaded only after the stage change succeeds, and a null item list
                // turns the whole action into an error even though the invoice already exists.
                var orderitemsres = await _GetOrderItemsAsync(srequest, orderInfo.Result.OrderId);

                if (orderitemsres.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("1", orderitemsres.Message);
                }
                orderInfo.Result.OrderItems = orderitemsres.Result;

            }
            // The payload is the order as fetched earlier; when payment was not successful its
            // OrderItems were never set here.
            return ActionResponse.CreateSuccessResponse("Payment Status Updated Successfully", orderInfo.Result);
        }

        /// <summary>
        /// Converts an estimate or an opportunity, chosen by OrderType, into an order placed at the
        /// first stage of the matching process, then returns that order. Result is null when the
        /// procedure reports an error.
        /// </summary>
        [SelectMethod(ApiName = "convert_estimate_or_opportunity_to_order", UniqueName = "galmelio_transact_orders_convert_estimate_or_opportunity_to_order", PackageName = "galmelio", ModuleName = "orders", AppName = "transact", MethodName = "convert_estimate_or_opportunity_to_order", Description = "convertestimatetoorder", ParamName1 = "pkid", ParamName2 = "ordertype")]
        public async Task<SelectResponse<Order>> ConvertEstimateorOpportunityToOrderAsync(SelectRequest request, long PkId, OrderType OrderType)
        {
            SelectResponse<Order> result;
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            try
            {

                // An Estimate order type uses the Estimate process; every other order type uses
                // SalesOrder. stageRes.Result is read directly, so a first stage must exist.
                var stageRes = await _stageManager.GetFirstStageAsync(request, request.ContextAppId, OrderType == OrderType.Estimate ? (int)ProcessType.Estimate : (int)ProcessType.SalesOrder);

                // The procedure response is cast to ActionResponse; if it is some other type, res
                // is null and reading Status throws. The procedure answers no row: the order it made
                // is read back by the estimate or opportunity it refers to, the newest first.
                var res = await _repository.ExecuteProcedureAsync(request,
                       "sp_convert_estimate_or_opportunity_to_order",
                       new Parameter("v_pkid", PkId),
                       new Parameter("v_ordertype", (long)OrderType),
                       new Parameter("v_stageid", stageRes.Result.StageId)
                       );
                // Sorting by OrderId descending makes the read-back pick the newest order for this
                // estimate or opportunity, so an older conversion of the same source is not
                // returned.
                request.SortBy(new SortList() { new Sort(Order.Property.OrderId.ToString(), Unibase.Data.Enums.SortOrder.Descending) });
                // An Error status skips the read-back and yields null. Otherwise an Estimate is
                // looked up by its reference estimate id and anything else by opportunity id.
                var orderinfo = res.Status == ResponseStatus.Error ? null : (OrderType == OrderType.Estimate ? await GetOrderByRefEstimateIdAsync(request, PkId) : await GetOrderByOpportunityIdAsync(request, PkId)).Result;
                result = new SelectResponse<Order>
                {
                    Result = orderinfo
                };
                return result;
            }
            catch (Exception ex)
            {
                // The caught exception is rethrown unchanged in type, so callers still see the
                // failure. This differs from ProcessOrderAsync, which returns an empty result.
                throw ex;
            }

        }
    }
}
