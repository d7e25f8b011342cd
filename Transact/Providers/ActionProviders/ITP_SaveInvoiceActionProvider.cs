/*
 * Pushes a confirmed sales invoice to an external system when the form saves it. It applies the
 * same invoice, stage and customer-app checks as the loyalty adjustment, and acts only when the
 * form sends isconfirmed. The invoice is then flagged as locked and pushed inside the current
 * transaction, and the actual push is queued to run once that transaction commits. Because a
 * locked invoice no longer passes the check, later saves skip the push unless a failed push
 * cleared the flags. Whenever the invoice, app and organization are found, the action returns
 * success with the request object.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Reminders.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using StageStatus = Unibase.Data.StageStatuses;
using Invoice_Type = Galmelio.Transact.Invoices.Enums.InvoiceType;

namespace Transact.Providers.ActionProviders
{
    internal class ITP_SaveInvoiceActionProvider : BaseFormActionProvider , IFormActionProvider
    {

        public string ControllerClass
        {
            get
            {
                return "Transact.Providers.ActionProviders.ITP_SaveInvoiceActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "ITP_SaveInvoice";
            }
        }

        public string Description
        {
            get
            {
                return "ITP_SaveInvoice";
            }
        }

        public int ActionType { get { return 2; }  }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ITP_SaveInvoice;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            long IdValue = providerObject.DefaultPKValue;

            // Form values normally sit directly in the request object. When it carries
            // DocParameters, they are nested under RequestObj instead, and req1 switches to that
            // inner object so the isconfirmed check reads the right level.
            IDictionary<string, object> req1 = providerObject.RequestObject;
            IDictionary<string, object> dictObj = providerObject.RequestObject;
            if (dictObj.ContainsKey("DocParameters"))
            {
                var docParameters = (List<DocParameter>)dictObj["DocParameters"];
                var obj = (ExpandoObject)dictObj["RequestObj"];
                req1 = obj;
            }


            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var stagemamager = DependencyConfig.Resolve<IStageManager>();
            var _dcmanager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();
            var _orgmanager = DependencyConfig.Resolve<IOrganizationManager>();
            var _appmanager = DependencyConfig.Resolve<IAppManager>();

            // Lookups run under the action's transaction and identity, which is the same
            // transaction the flag update joins below.
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            var info = await manager.GetInvoiceAsync(sRequest, Convert.ToInt64(IdValue));
            if (info.Status == ResponseStatus.Error || info.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Invoice not found.");

            var newstageinfo = await stagemamager.GetStageAsync(sRequest, info.Result.StageId);

            // Draft stands in when the stage cannot be loaded, which keeps such invoices out of
            // the push.
            int  stagestatus= (int)StageStatus.Draft;
            if (newstageinfo.Result != null)
            {

                stagestatus = newstageinfo.Result.RefStatusId;

            }
            var orgappinfo=await _appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_Crm_Customers_App_Customers");
            if (orgappinfo.Status == ResponseStatus.Error || orgappinfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer App Details Not Found.");

            var orginfo = await _orgmanager.GetOrganizationAsync(sRequest, info.Result.OrganizationId);
            if (orginfo.Status == ResponseStatus.Error || orginfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer  Details Not Found.");

            // Only the presence of the isconfirmed key is tested, not its value. IssystemLock must
            // be null or false, so an invoice already locked by an earlier push is skipped; for
            // example, a second confirmed save after a successful push does nothing.
            if (info.Result.LobName.ToLower() == "mobil" && orginfo.Result.InstalledAppId == orgappinfo.Result.InstalledAppId && req1.ContainsKey("isconfirmed") && info.Result.IssystemLock!=true)
            {

                if ((stagestatus == (int)StageStatus.Won || stagestatus == (int)StageStatus.Scheduled || stagestatus == (int)StageStatus.Converted)
               && info.Result.InvoiceTypeId == (int)Invoice_Type.Sales)
                {
                    
                    var _reminderManager = DependencyConfig.Resolve<IReminderManager>();

                    // The deferred call uses a new request that carries only the caller's
                    // identity, not this request's transaction, which has committed by the time
                    // the call runs.
                    var newactionRequest = new ActionRequest()
                    {
                        Identity = request.Identity
                    };

                    // The push is deferred until commit, so a rolled-back save never reaches the
                    // external system. A push that fails clears the lock and pushed flags again, so
                    // the invoice can be confirmed and pushed once more.
                    request.Transaction.OnCommit(async () =>
                    {
                        // Any status other than Success, not only Error, triggers the flag reset.
                        if ((await manager.ITP_SaveInvoice(newactionRequest, info.Result.InvoiceId)).Status != ResponseStatus.Success)
                            await BaseManager._repository.SaveAsync(newactionRequest, new EntityOptions { Id = info.Result.InvoiceId, IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_invoices", PkColumn = "invoiceid", IsExcludeFromAudit = false, UserColumns = new List<string>() }, new Dictionary<string, object> { { "issystemlock", false }, { "isitppushed", false } });
                    });

                    var usercolumns = new List<string>();
                    Dictionary<string, object> parameter = new Dictionary<string, object>();

                    // The lock and pushed flags are written in this transaction before the push
                    // actually happens; a push that later fails clears them (above).
                    parameter.Add("issystemlock", (true));
                    parameter.Add("isitppushed", (true));
                    // The update targets the invoices table by invoiceid as an existing row, with
                    // no user columns and with auditing left on.
                    EntityOptions options = new EntityOptions { Id = info.Result.InvoiceId, IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_invoices", PkColumn = "invoiceid", IsExcludeFromAudit = false, UserColumns = usercolumns };
                    // This save runs under the original request, so it belongs to the transaction
                    // whose commit releases the queued push.
                    var response = await BaseManager._repository.SaveAsync(request, options, parameter);

                }
            }

            // The outer request object is returned, including any DocParameters wrapper, rather
            // than the inner RequestObj.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = providerObject.RequestObject;
            formAction_res.PkValue = providerObject.DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
           
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
            {
                   Actions.ITP_SaveInvoice

            };

            }

        }
    }
}
