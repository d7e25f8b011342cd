/*
 * Runs as a post action on an order form. When the incoming request object has an
 * ispaymentintegration key, it loads the order by its primary key and moves it to the first stage
 * of its installed app. It then asks a payment-gateway integration service to create a gateway
 * order and saves the returned link and identifiers through a dynamic form. Managers are resolved
 * from the dependency container only inside that branch. Each step returns an error response as
 * soon as it fails, so later steps do not run. On both success paths the original request object
 * and primary key are echoed back.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using BizContact = Galmelio.CRM.Contacts;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Orders.Managers;
using IRM = Unibase.Platform.Forms.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Taxes.Managers;
using XMod = Galmelio.Transact.Orders;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Orders.Requests;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public class OrderPaymentPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.OrderPaymentPostActionProvider";
        public string FormActionName => "OrderPaymentPostActionProvider";
        public string Description => "OrderPaymentPostActionProvider";
        public UniqueKey UniqueId => Actions.OrderPaymentPost;
        public int ActionType { get => 2; }
        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var paramRec = providerObject.IdValue;
            var reqObj = providerObject.RequestObject;
            var documentParameters = providerObject.DocParametersList;
            long pkValue = providerObject.DefaultPKValue;

            // RequestObject must be an expando whose RequestObj entry is itself an expando; if
            // that entry is missing, the dictionary indexer throws KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = reqObj;
            ExpandoObject req = dictObj["RequestObj"];
            IDictionary<string, dynamic> req1 = req;
            // Only the presence of the key is tested and its value is never read, so any value,
            // including false, takes the payment path.
            if (req1.ContainsKey("ispaymentintegration"))
            {
                var _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
                var _userManager = DependencyConfig.Resolve<IUserManager>();
                var _integrtionManager = DependencyConfig.Resolve<IIntegratorManager>();
                var _orderManager = DependencyConfig.Resolve<Managers.IOrderManager>();
                var _formManager = DependencyConfig.Resolve<IFormManager>();
                var _stageManager = DependencyConfig.Resolve<IStageManager>();


                var srequest = SelectRequest.FromRequest(request);

                var orderInfo = await _orderManager.GetOrderAsync(srequest, pkValue);
                // A null order ends the action with a 404 error before any stage change or gateway
                // call happens.
                if (orderInfo.Result == null) { return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Order Not Found"); }
                var stgInfo = await _stageManager.GetFirstStageAsync(srequest, orderInfo.Result.InstalledAppId, 1);
                // The old stage and VersionGuid are copied from the order as just loaded, and the
                // target stage is the first stage that GetFirstStageAsync returned.
                var cstageRequest = new ChangeStage
                {
                    OldStageId = orderInfo.Result.StageId,
                    VersionGuid = orderInfo.Result.VersionGuid,
                    InstalledAppId = orderInfo.Result.InstalledAppId,
                    StageId = stgInfo.Result.StageId
                };
                // The stage change uses the caller's full request, while the later integration
                // call and form save use the identity-only request built below.
                var stageresult = await _stageManager.ChangeStageAsync(request, cstageRequest);
                if (stageresult.Status == ResponseStatus.Failed)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", stageresult.Message);
                }

                // This new request carries only the caller's Identity and is used for the gateway
                // call and the transaction form save.
                ActionRequest arequest = new ActionRequest { Identity = request.Identity };
                var executeService = new ExecuteService();
                IDictionary<string, dynamic> customerDetails = new ExpandoObject();
                customerDetails["CustomerId"] = orderInfo.Result.OrganizationId.ToString();
                customerDetails["CustomerEmail"] = "customer@shop.example";
                customerDetails["CustomerPhone"] = "5550100100";
                // The customer details are serialized to a JSON string and nested in the payload
                // as a string value, not as an object; order_meta is built the same way.
                var cd_serObj = Newtonsoft.Json.JsonConvert.SerializeObject(customerDetails);
                IDictionary<string, dynamic> orderData = new ExpandoObject();

                var om_serObj = Newtonsoft.Json.JsonConvert.SerializeObject(orderData);

                IDictionary<string, dynamic> paymentService = new ExpandoObject();
                paymentService["OrderAmount"] = orderInfo.Result.NetTotal.ToString();
                paymentService["OrderCurrency"] = orderInfo.Result.CurrencyValue.ToString();
                paymentService["customer_details"] = cd_serObj;
                paymentService["order_meta"] = om_serObj;
                // The expiry is one day after the current UTC time, in ISO 8601 form with a
                // literal Z. For example, a call at 14:30:00 UTC yields the next day's date
                // followed by T14:30:00Z.
                paymentService["OrderExpiryTime"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

                executeService.PayLoad = paymentService as ExpandoObject;
                var pResult = await _integrtionManager.ExecuteRequestByServiceCodeAsync(arequest, "welviviapaymentgateway_createorder", executeService);
                if (pResult.Status == ResponseStatus.Failed)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", pResult.Message + " - in welviviapaymentgateway_createorder");
                }
                // The integration result is parsed as a JSON object. If payment_link, order_id,
                // order_status, order_currency or order_amount is missing, the lookup yields null
                // and the following ToString throws.
                Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(pResult.Result.ToString());
                string paymentLink = responseJson["payment_link"].ToString();
                string ref_TransactionId = responseJson["order_id"].ToString();
                // The form is looked up by name, and a failed status and a null result are checked
                // separately, each returning its own error.
                var formInfo = await _formManager.GetFormAsync(srequest, "Galmelio_Extension_Transact_App_SalesOrder_Form_CreatePaymentGateWayTransaction");
                if (formInfo.Status == ResponseStatus.Failed)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", formInfo.Message);
                }
                if (formInfo.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "CreatePaymentGateWayTransaction Form Not Found");
                }
                IDictionary<string, dynamic> pObject = new ExpandoObject();
                pObject.Add("paymentgatewaytransactionid", 0);
                pObject.Add("ref_transactionid", ref_TransactionId);
                pObject.Add("orderstatus", responseJson["order_status"].ToString());
                pObject.Add("currencyvalue", responseJson["order_currency"].ToString());
                // The amount text goes through Convert.ToDecimal with the current culture. For
                // example, "250.00" becomes 250.00m under a culture that uses a dot as the decimal
                // separator.
                pObject.Add("totalorderamount", Convert.ToDecimal(responseJson["order_amount"].ToString()));
                // The record is linked to the order through refid and to the order's organization
                // through contactid.
                pObject.Add("refid", orderInfo.Result.OrderId);
                pObject.Add("contactid", orderInfo.Result.OrganizationId);
                pObject.Add("paymentlink", paymentLink);

                var pResonse = await _formManager.SaveDynamicFormAsync(arequest, formInfo.Result.FormId, pObject as ExpandoObject, null, 0, true);
                if (pResonse.Status == ResponseStatus.Failed)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", pResonse.Message);
                }
                var PaymentGateWayInfo = await _orderManager.GetPaymentGateWayTransactionAsync(srequest, orderInfo.Result.OrderId);

                FormActionResponse formAction_res = new FormActionResponse();
                // The response carries the original request dictionary, not the gateway data; the
                // payment link is kept only in the saved transaction record.
                formAction_res.Obj = dictObj as ExpandoObject;
                formAction_res.PkValue = pkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Payment link generated", formAction_res);
            }
            // Without the integration key, no manager is resolved and the request passes through
            // unchanged with a plain success message.
            FormActionResponse formActionRes = new FormActionResponse();
            formActionRes.Obj = dictObj as ExpandoObject;
            formActionRes.PkValue = pkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionRes);
        }
    }
}
