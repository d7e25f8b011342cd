/*
 * Runs as a form action on invoice save and keeps the linked DC in step with the invoice. It reads
 * the invoice id from the request object and loads the invoice. If the invoice's status is neither
 * 6 nor 1 and it has a nonzero DcId, it asks the DC manager to update that DC's status. A failed
 * DC update ends the action with error code "417" and the DC manager's message. Otherwise it
 * returns success and echoes the incoming request object and default key value.
 */
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Inventory.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    internal class InvoiceToDCStageChangeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
       public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.InvoiceToDCStageChangeActionProvider"; } }

        public string FormActionName { get { return "InvoiceToDCStageChangeActionProvider"; } }

        public string Description { get { return "InvoiceToDCStageChangeActionProvider"; } }

        public int ActionType { get { return 2; } }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.InvoiceToDCStageChange;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var journalManager = DependencyConfig.Resolve<IVoucherManager>();
            IDictionary<string, object> dictObj = obj;
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse> { Result = new FormActionResponse() };
            // The request object must hold both "DocParameters" and "RequestObj". A missing key
            // throws before any invoice lookup happens.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
            ExpandoObject req = (dynamic)dictObj["RequestObj"];
            dynamic parameters = "";
            IDictionary<string, object> req1 = req;
            var invManager = DependencyConfig.Resolve<IInvoiceManager>();
            var _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // The value's string form is parsed, so "1045" becomes 1045. A value that is not
            // numeric throws a FormatException instead of returning an error response.
            long invoiceid = Convert.ToInt64(req1["invoiceid"].ToString());
            var info = await invManager.GetInvoiceAsync(sRequest,invoiceid);
            // When no invoice is found, the DC is left untouched and the action still reports
            // success.
            if (info.Result != null)
            {
                // For example, an invoice with status 3 and DcId 12 updates DC 12, while status 1
                // or 6 skips the update.
                if (info.Result.InvoiceStatusId != 6 && !(info.Result.InvoiceStatusId == 1))
                {
                    if (info.Result.DcId != 0)
                    {
                        // The full ActionRequest is passed here, while the invoice lookup above
                        // used a SelectRequest built from its Transaction and Identity.
                        var dcstatus = await _dcmanager._UpdateDcStatusAsync(request,info.Result.DcId);
                        if (dcstatus.Status == ResponseStatus.Failed)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417",dcstatus.Message);
                        }
                    }
                }
            }
            
            
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = providerObject.RequestObject;
            formAction_res.PkValue = providerObject.DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success",formAction_res);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Ties this action to the save-invoice app key.
                return new List<UniqueKey>() { Actions.ITP_SaveInvoice };
            }
        }
        
    }
}
