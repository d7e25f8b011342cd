/*
 * Runs as a post action after a form save: ExecuteAsync unpacks the invoice carried in the request
 * object and registers a cost-of-goods save to run when the request's transaction commits. It then
 * returns the submitted object and the default primary key unchanged. The provider keeps no state
 * of its own, so each call stands alone; it only needs the incoming object to hold the expected
 * dictionary keys.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Managers;

using InvoiceItem = Galmelio.Transact.Invoices.Infos.InvoiceItem;
namespace Galmelio.Transact.Invoices.ActionProviders
{
    class CostOfGoodsPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Invoices.CostOfGoodsPostActionProvider";

        //keep the same as class name so that the call structure in form action will work by default.
        public string FormActionName => "CostOfGoodsPostActionProvider";

        public string Description => "CostOfGoodsPostActionProvider";

        public UniqueKey UniqueId => Actions.COG;

        //post action provider type is 2
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;

            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;

            // The request object must be a dictionary holding "DocParameters" and "RequestObj". A
            // missing key throws KeyNotFoundException, and a value of the wrong type throws
            // InvalidCastException, before anything is scheduled.
            var dictObj = (IDictionary<string, dynamic>)obj;

            var controlResult = new ActionResponse<FormActionResponse> { Result = new FormActionResponse() };

            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            var reqObj = (ExpandoObject)dictObj["RequestObj"];


            dynamic parameters = "";
            var req1 = (IDictionary<string, dynamic>)reqObj;
            var invManager = DependencyConfig.Resolve<IInvoiceManager>();
            // Convert.ChangeType returns the value as it is when it is already a Requests.Invoice.
            // Any other type must convert through IConvertible, or the call throws.
            var Invobj = (Requests.Invoice)System.Convert.ChangeType(req1["invoiceitem"], typeof(Requests.Invoice));

            var contactinfo = docParameters.Find(x => x.DocType == "galmeliotransact_invoices");

            var newactionRequest = new ActionRequest { Identity = request.Identity };

            var srequest = SelectRequest.FromRequest(request);
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            // The save is deferred through OnCommit. It uses a fresh request that copies only the
            // caller's identity, and it is given an empty item list alongside the invoice.
            request.Transaction.OnCommit(() => invManager.SaveCOGAsync(newactionRequest, Invobj, new List<InvoiceItem>()));
            controlResult.Result.Obj = obj;
            controlResult.Result.PkValue = providerObject.DefaultPKValue;

            return controlResult;
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.DcItemControl };
    }
}
