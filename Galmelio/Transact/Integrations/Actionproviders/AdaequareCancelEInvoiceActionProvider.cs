/*
 * Cancels an invoice's e-invoice registration through an external integration service, then marks
 * the local galmeliotransact_einvoice row as cancelled. Both entry points funnel into
 * CancelEinvoiceAsync: the form action ExecuteAsync, and OnChangedAsync when a document moves to a
 * particular stage. CancelEinvoiceAsync loads invoice print data for the GST credentials, then
 * reads the e-invoice row for its status and IRN. It sends a cancel payload with credential
 * headers through the integrator manager, and on a successful reply writes status 2 and the
 * returned cancel date. Failures it detects along that path come back as error ActionResponse
 * objects.
 */
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Galmelio.Transact.Integrations.EInvoice.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;

namespace Galmelio.Transact.Integrations.Actionproviders
{
    /// <summary>
    /// The two ActionKey attributes bind this provider to two key strings, so both keys reach the
    /// same cancel logic.
    /// </summary>
    [ActionKey("++SM+BR+Prp+InvoiceList+CnlEInvc+ACTN")]
    [ActionKey("++SM+BR+Prp+InvoiceListFilter+CnlEInvc+ACTN")]
    internal class AdaequareCancelEInvoiceActionProvider : BaseFormActionProvider, IFormActionProvider, IDocPropertyActionProvider
    {

        #region Implementation of Interface
        /// <summary>
        /// This method is used to get propery like ControllerClass, FormActionName, Description, 
        ///    activityGroup, ActionType, UniqueId etc.
        /// </summary>

        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.AdaequareCancelEInvoiceActionProvider"; } }
        public string FormActionName { get { return "Cancel E-Invoice"; } }

        public string Description { get { return "Cancel E-Invoice Pre ActionProvider"; } }
        public int ActionType { get { return 1; } }
        public UniqueKey UniqueId { get { return Actions.CanceleInvoice; } }
        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list does not
        /// affect later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.Invoice }; } }
        #endregion


        /// <summary>
        /// Checks run in this order before any external call: invoice print data exists, an
        /// e-invoice row exists, its status is not 2, and the GST user name and password are not
        /// both empty. Each failed check returns an ExpectationFailed error.
        /// </summary>
        public async Task<ActionResponse> CancelEinvoiceAsync(ActionRequest request,long InvoiceId,string Cnlrsn)
        {
            Unibase.Platform.Data.SelectRequest selectRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            // Print info supplies the GST user name, password and seller GSTIN used as request
            // headers later, and a missing invoice stops the flow here.
            var invoiceprintinfo = await manager.GetInvoicePrintAsync(selectRequest, InvoiceId);
            if (invoiceprintinfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
            }
            // Only the first returned row is read, so if several e-invoice rows share this
            // invoiceid, status and IRN come from whichever row the database returns first.
            Select qselect = new Select("galmeliotransact_einvoice").AllColumns().Where("galmeliotransact_einvoice.invoiceid",InvoiceId);
            DataTable dt = await base.GetDataTableAsync(selectRequest,qselect, qselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
            int invoicestatusid = 0;
            string IRN = "";
            if (dt.Rows.Count > 0)
            {
                // Convert.ToInt32 throws if einvoicestatusid is DBNull, while ToString on a DBNull
                // irn gives an empty string.
                invoicestatusid = Convert.ToInt32(dt.Rows[0]["einvoicestatusid"]);
                IRN = dt.Rows[0]["irn"].ToString();
            }
            else
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
            }
            //If EInvoice already cancelled then will not getinto the flow
            if(invoicestatusid==2)
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "e-Invoice already cancelled");
            }
            
            CancelIRN cancelIRNObj = new CancelIRN();
            // The reason code is fixed at "1" for every call; only the remark varies.
            cancelIRNObj.Cnlrsn = "1";
            cancelIRNObj.Irn = IRN;
            // A null or empty reason falls back to a default remark, so the remark sent is never
            // empty.
            if(!string.IsNullOrEmpty(Cnlrsn))
            {
                cancelIRNObj.Cnlrem = Cnlrsn;
            }
            else
            {
                cancelIRNObj.Cnlrem = "Wrong entry";
            }
            // Serializing CancelIRN and reading it back as an ExpandoObject turns the typed
            // request into the dynamic object PayLoad receives; its keys come from CancelIRN's
            // JSON property names.
            string jsonstring = JsonSerializer.Serialize(cancelIRNObj);
            ExpandoObject expObj = JsonHelper.DeserializeJson(jsonstring, typeof(System.Dynamic.ExpandoObject)) as System.Dynamic.ExpandoObject;
            IIntegratorManager _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();
            executeService.PayLoad = expObj;
            // A new GUID per call gives each request a distinct requestid header: the fixed prefix
            // followed by a 36-character GUID.
            string requestid = "GalmeLio_Cancel_e-Invoice-" + System.Guid.NewGuid().ToString();
            // The error is returned only when both values are empty; if just one is missing, the
            // request still goes out with that header null or empty.
            if (string.IsNullOrEmpty(invoiceprintinfo.Result.EInvGstUserName) && string.IsNullOrEmpty(invoiceprintinfo.Result.EInvGstPassword))
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Username and Password details are not found for this GSTINO:" + invoiceprintinfo.Result.BillFrom_Gstno);
            }

            Dictionary<string, object> headers = new Dictionary<string, object>();
            headers.Add("user_name", invoiceprintinfo.Result.EInvGstUserName);
            headers.Add("password", invoiceprintinfo.Result.EInvGstPassword);
            headers.Add("gstin", invoiceprintinfo.Result.BillFrom_Gstno);
            headers.Add("requestid", requestid);
            executeService.Headers = headers;

            // The service code selects the configured external operation; an Error status is
            // passed on with its message, and Result is expected to be JSON text that maps onto
            // CancelResponse.
            ActionResponse result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-invoice_e-invoice_canceleinvoice", executeService);

            if (result.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), result.Message);
            }
            CancelResponse iRNResponse;
            // A Result that cannot be deserialized, or is null, becomes a 417 error carrying the
            // exception message instead of an exception thrown to the caller.
            try
            {
                iRNResponse = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(CancelResponse)) as CancelResponse;
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("417", ex.Message);
            }
            

            // Any non-Error status other than Success falls through to the final 417 return.
            if (result.Status == ResponseStatus.Success)
            {
                // The call can succeed at service level while the response body reports failure;
                // in that case the body's own message is returned.
                if (iRNResponse.success)
                {
                    // The date is parsed with the invariant culture so server locale does not
                    // change how it is read; an unparseable value throws here, uncaught.
                    DateTime CancelDate = Convert.ToDateTime(iRNResponse.result.CancelDate,CultureInfo.InvariantCulture);
                    Exp e = Exp.Eq("invoiceid",InvoiceId);
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict.Add("lastupdatedby", request.Identity.UserId);
                    dict.Add("lastupdateddate", DateTime.UtcNow);
                    dict.Add("einvoicestatusid", 2);
                    dict.Add("canceldate", CancelDate);
                    // Every e-invoice row with this invoiceid is set to status 2, so later calls
                    // stop at the status check, and the audit columns record the acting user and
                    // UTC time.
                    Update p = new Update("galmeliotransact_einvoice").Values(dict).Where(e);
                    ActionResponse res = await _repository.ExecuteAsync(request,p);
                    // If this update fails after the remote cancel succeeded, the caller gets a
                    // 417 error even though the IRN was already cancelled remotely.
                    if(res.Status==ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417",res.Message.ToString());
                    }


                    return ActionResponse.CreateSuccessResponse("Success", result.Message);
                }

                return ActionResponse.CreateErrorResponse("417", iRNResponse.message);
            }

                return ActionResponse.CreateErrorResponse("417", result.Message);

            
        }



        /// <summary>
        /// This method is used for action execution implementation.
        /// It called for custom action provider type defined by user
        /// </summary>
        /// <param name="request">ActionRequest for which current request call by system or User.</param>
        /// <param name="providerObject">Holds the user input and the default primary key value of the current document</param>
        /// <returns>Returns fromActionResponse</returns>
        /// 
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The invoiceid and einvoicecancelreason keys are required: a missing key throws
            // KeyNotFoundException, and a null value throws on ToString.
            ExpandoObject obj = providerObject.RequestObject;
            long defaultPKValue = providerObject.DefaultPKValue;
            
            IDictionary<string, object> req1 = obj;
            
            // The value is parsed from its string form, so a number or a string both work; "1024"
            // becomes 1024L.
            var InvoiceId =Convert.ToInt64(req1["invoiceid"].ToString());
            string CancleEInvoicersn =req1["einvoicecancelreason"].ToString();
           

            var result = await CancelEinvoiceAsync(request,InvoiceId,CancleEInvoicersn);

            // On success the form gets back the document's default primary key, not the invoice
            // id, with no object attached.
            if (result.Status == ResponseStatus.Success)
            {
                
                FormActionResponse formAction_res = new FormActionResponse();
                formAction_res.Obj = null;
                formAction_res.PkValue = defaultPKValue;

                return ActionResponse<FormActionResponse>.CreateSuccessResponse(result.Message, formAction_res); ;
            }

            // Every failure is reported to the form with code "401" and the inner message,
            // whatever code CancelEinvoiceAsync used.
            return ActionResponse<FormActionResponse>.CreateErrorResponse("401", result.Message);

        }
        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        //DocProp Implementation
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // NewId is looked up as a stage and Versionguid as an invoice version.
            string Versionguid = obj.Versionguid;
            long NewId = obj.NewId;
            IStageManager _stagemamager = DependencyConfig.Resolve<IStageManager>();
            Unibase.Platform.Data.SelectRequest sRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();

            // Only a stage whose RefStatusId is 6 triggers cancellation; any other stage returns a
            // success response without touching the e-invoice.
            if (stageinfo.Result.RefStatusId == 6)
            {
                var invresult = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid);
                if(invresult.Result == null)
                {
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice Data Not found");
                }
                long invoiceId = invresult.Result.InvoiceId ;
                // The fixed remark is used instead of user input, so every e-invoice cancelled
                // through this path carries the same remark.
                var result = await CancelEinvoiceAsync(request, invoiceId, "Order Cancelled");
                return result;
            }
            return ActionResponse.CreateSuccessResponse(HttpStatusCode.ExpectationFailed.ToString(), "success");
        }
    }

    

}
