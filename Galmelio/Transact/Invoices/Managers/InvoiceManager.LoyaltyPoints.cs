/*
 * Reads and reconciles an invoice's loyalty points through two routes. GetITP_LoyaltyPoints finds
 * a registered action provider by its controller class name and confirms it through an
 * active-status lookup. It then runs the provider with organizationid and lobid and turns the
 * returned dictionary into an InvoiceRow by a JSON round trip. AdjustLoyaltyPOints asks the
 * "itp_retrieveloyaltypoints" integration service for the live balance and compares it with the
 * invoice's stored values. Only when they agree does it call "itp_adjustloyaltypoints". Failures
 * in both methods are reported with code "417".
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {


        [SelectMethod(ApiName = "getitp_loyaltipoints", AppName = "transact", Description = "getitp_loyaltipoints", UniqueName = "galmelio_transact_invoices_getitp_loyaltipoints", MethodName = "getitp_loyaltipoints", ModuleName = "invoice", PackageName = "galmelio", ParamName1 = "organizationid", ParamName2 = "lobid")]
        public async Task<SelectResponse<InvoiceRow>> GetITP_LoyaltyPoints(SelectRequest request, long organizationid, long lobid)
        {
            var arequest = ActionRequest.FromRequest(request);

            var formManager = DependencyConfig.Resolve<IFormManager>();

            var formactiondata = formManager.GetActionProvidersAsync();

            // The first provider whose controller class name matches exactly is used; if none
            // matches, the method falls through to the "ITP Not Enabled" error.
            var providerObj = (formactiondata.Where(x => x.ControllerClass.ToString() == "Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPoints").Select(x => x)).FirstOrDefault();

            if (providerObj != null)
            {
                // The provider must also be found by its unique id under a statusid of 1; a null
                // result there leads to the same not-enabled error.
                request.Filter(Exp.Eq("statusid", 1));
                var actionproviderinfo = await formManager.GetActionProviderByUnqueIdAsync(request, providerObj.UniqueId.ToString());

                if (actionproviderinfo.Result != null)
                {
                    // Only organizationid and lobid go into the payload; the form, default key, id
                    // and installed app fields are all set to zero and the parameter list to null.
                    IDictionary<string, object> filterobj = new ExpandoObject();
                    filterobj.Add("organizationid", organizationid);
                    filterobj.Add("lobid", lobid);
                    var pkvalue = 0;
                    var m = new FormActionProviderObject { FormId = 0, RequestObject = filterobj as ExpandoObject, DocParametersList = null, DefaultPKValue = pkvalue, IdValue = 0, InstalledAppId = 0 };

                    var controlResult = await providerObj.ExecuteAsync(arequest, m);
                    // A provider error or a null result becomes a 417 response carrying the
                    // provider's message.
                    if (controlResult.Status == ResponseStatus.Error || controlResult.Result == null)
                    {
                        return new SelectResponse<InvoiceRow> { Code = "417", Status = ResponseStatus.Error, Message = controlResult.Message.ToString() };
                    }
                    var result = (controlResult.Result.Obj as ExpandoObject);
                    // The result dictionary is serialized and deserialized so that its keys fill
                    // InvoiceRow properties by name through JsonHelper.
                    var dictObj = controlResult.Result.Obj as IDictionary<string, object>;
                    var invjson = System.Text.Json.JsonSerializer.Serialize(dictObj);
                    var Invoice = (InvoiceRow)JsonHelper.DeserializeJson(invjson, typeof(InvoiceRow));

                    // The success response carries the single deserialized row with a count of 1.
                    return SelectResponse<InvoiceRow>.CreateSuccessResponse("success", Invoice, 1);
                }
            }

            return SelectResponse<InvoiceRow>.CreateErrorResponse("417", "ITP Not Enabled");
        }
        /// <summary>
        /// Checks the invoice's stored balance and redemption percentage against the live service
        /// values before it asks for any adjustment.
        /// </summary>
        public async Task<ActionResponse> AdjustLoyaltyPOints(ActionRequest request, Invoice invoiceinfo)
        {
            IDictionary<string, object> reqparameters = new ExpandoObject();
            // The balance lookup is keyed only by the invoice's Organizationglobalcin, sent as
            // "gcin".
            reqparameters["gcin"] = invoiceinfo.Organizationglobalcin;
            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            var reqexecuteService = new ExecuteService
            {
                PayLoad = reqparameters as ExpandoObject
            };

            var resultset = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "itp_retrieveloyaltypoints", reqexecuteService);
            if (resultset.Status == ResponseStatus.Error || resultset.Result == null)
                return ActionResponse.CreateErrorResponse("417", resultset.Message.ToString());
            // The service result text is parsed as JSON into a dictionary so optional keys can be
            // tested.
            var resultset1 = JsonHelper.DeserializeJson(resultset.Result.ToString(), typeof(ExpandoObject)) as IDictionary<string, object>;
            // With no "pointsbalance" in the reply, an invoice that redeems points fails with the
            // service's "message". An invoice redeeming 0 points instead succeeds at the next
            // check without any adjustment.
            if (!resultset1.ContainsKey("pointsbalance") && invoiceinfo.RedemptionPoints > 0.0m)
                return ActionResponse.CreateErrorResponse("417", (resultset1["message"].ToString()));

            if (!resultset1.ContainsKey("pointsbalance"))
                return ActionResponse.CreateSuccessResponse("200", "success");

            var balancepoints = System.Convert.ToDecimal(resultset1["pointsbalance"].ToString());

            var redemptionPercentage = System.Convert.ToDecimal(resultset1["redemptionPercentage"].ToString());

            var error = "";

            // Example: the service reports 100 points. An invoice with PointsBalance 90, or one
            // with PointsBalance 100 and RedemptionPoints 120, fails here. The error holds a link
            // that reopens the invoice edit form by InvoiceId so the user can re-save it.
            if (balancepoints != invoiceinfo.PointsBalance || invoiceinfo.RedemptionPoints > balancepoints)
            {
                error = "Loyalty PointsBalance Missmatch ";
                error = error + "<a class='text-primary' class='text-primary' onclick='Galmelio.Apps.Transact.Controls.ITP_InvoiceItem.Instance().loadInvoiceEditForm(" + invoiceinfo.InvoiceId.ToString() + ")'>Click Here </a> ";
                return ActionResponse.CreateErrorResponse("417", (error + " To Re_Save The Invoice"));
            }

            // The percentage must match exactly; any difference stops the adjustment.
            if (invoiceinfo.RedemptionPercentage != redemptionPercentage)
            {
                error = "Loyalty RedemptionPercentage Missmatch ";
                error = error + "<a class='text-primary' class='text-primary' onclick='Galmelio.Apps.Transact.Controls.ITP_InvoiceItem.Instance().loadInvoiceEditForm(" + invoiceinfo.InvoiceId.ToString() + ")'>Click Here </a> ";
                return ActionResponse.CreateErrorResponse("417", (error + " To Re_Save The Invoice"));
            }
            // A live balance of 0 skips the adjust call and returns success. Any positive
            // redemption against that balance has already failed the check above.
            if (balancepoints > 0.0m)
            {
                IDictionary<string, object> parameters = new ExpandoObject();
                parameters["gcin"] = invoiceinfo.Organizationglobalcin;
                parameters["pointsbalance"] = invoiceinfo.PointsBalance;
                parameters["redemptionPoints"] = invoiceinfo.RedemptionPoints;
                // The invoice's VersionGuid is sent as the invoice identifier for the adjustment.
                parameters["invoiceNoGUID"] = invoiceinfo.VersionGuid;
                var executeService = new ExecuteService
                {
                    PayLoad = parameters as ExpandoObject
                };
                var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "itp_adjustloyaltypoints", executeService);
                // The adjust service's response is returned to the caller unchanged.
                return result;
            }

            return ActionResponse.CreateSuccessResponse("200", "success");
        }
    }
}
