/*
 * Adjusts loyalty points for a confirmed sales invoice when a form action runs on it. The invoice
 * is loaded by the form's primary key, and its stage is resolved to a status. The customer's
 * organization is then checked against the installed Customers app, and the invoice manager
 * adjusts points only when all these checks pass. Whether or not an adjustment happens, the action
 * succeeds and returns the incoming request object; it fails only on a missing lookup or a failed
 * adjustment.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System.Net;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.CRM.Contacts.Managers;

using StageStatus = Unibase.Data.StageStatuses;
using Invoice_Type = Galmelio.Transact.Invoices.Enums.InvoiceType;

namespace Transact.Providers.ActionProviders
{
    internal class ITP_AdjustLoyaltyPointsActionProvider : BaseFormActionProvider , IFormActionProvider
    {

        public string ControllerClass
        {
            get
            {
                return "Transact.Providers.ActionProviders.ITP_AdjustLoyaltyPointsActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "ITP_AdjustLoyaltyPointsActionProvider";
            }
        }

        public string Description
        {
            get
            {
                return "ITP_AdjustLoyaltyPointsActionProvider";
            }
        }

        public int ActionType { get { return 2; }  }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ITP_AdjustLoyaltyPoints;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            long IdValue = providerObject.DefaultPKValue;

            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var stagemamager = DependencyConfig.Resolve<IStageManager>();
            var _dcmanager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();
            var _appmanager = DependencyConfig.Resolve<IAppManager>();
            var _orgmanager = DependencyConfig.Resolve<IOrganizationManager>();

            // Every lookup below runs under the action's transaction and identity.
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            var info = await manager.GetInvoiceAsync(sRequest, Convert.ToInt64(IdValue));
            if (info.Status == ResponseStatus.Error || info.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Invoice not found.");

            var newstageinfo = await stagemamager.GetStageAsync(sRequest, info.Result.StageId);

            // Draft is the fallback when the invoice's stage cannot be loaded. Because Draft is
            // not among the accepted statuses, the adjustment never runs for such invoices.
            int stagestatus= (int)StageStatus.Draft;
            if (newstageinfo.Result != null)
            {

                stagestatus = newstageinfo.Result.RefStatusId;

            }

            // The organization must belong to the installed Customers app, compared by
            // InstalledAppId. A missing app or organization ends the action with error code 1.
            var orgappinfo = await _appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_Crm_Customers_App_Customers");
            if (orgappinfo.Status == ResponseStatus.Error || orgappinfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer App Details Not Found.");

            var orginfo = await _orgmanager.GetOrganizationAsync(sRequest, info.Result.OrganizationId);
            if (orginfo.Status == ResponseStatus.Error || orginfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer  Details Not Found.");

            // The line of business is compared case-insensitively, so "MOBIL" and "Mobil" both
            // match. An IssystemLock of null or false passes; only true blocks the adjustment.
            if (info.Result.LobName.ToLower() == "mobil" && orginfo.Result.InstalledAppId == orgappinfo.Result.InstalledAppId && info.Result.IssystemLock!=true)
            {

                // Points are adjusted only for Sales invoices whose stage status is Won, Scheduled
                // or Converted. For example, a Sales invoice still in Draft falls through to the
                // success response unchanged.
                if ((stagestatus == (int)StageStatus.Won || stagestatus == (int)StageStatus.Scheduled || stagestatus == (int)StageStatus.Converted) && info.Result.InvoiceTypeId == (int)Invoice_Type.Sales)
                {
                   var res = await manager.AdjustLoyaltyPOints(request, info.Result);
                    if (res.Status == ResponseStatus.Error)
                    {
                        // A failed adjustment reports the name of ExpectationFailed as its code,
                        // along with the manager's message.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), res.Message);
                    }
                }
            }

            // Success returns the original request object and primary key, so the form keeps its
            // own values whether or not points were adjusted.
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
                   Actions.ITP_AdjustLoyaltyPoints

            };

            }

        }
    }
}
