/*
 * Saves the Help form by turning on support for a connected tenant. It reads commontenantid and
 * supportname from the form object and loads the connected tenant record for that id. It writes
 * the record back with support enabled and the given name, using a request whose tenant id is set
 * to 0. If no record is found it returns an error instead, and the caller's tenant id is put back
 * on both paths.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Support.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class HelpPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.HelpPreActionProvider";

        public string FormActionName => "Help";

        public string Description => "This is used to Save Help form in Connected Tenants ";

        public UniqueKey UniqueId => Actions.Help;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            // Both values are read through ToString, so a missing key throws, and a commontenantid
            // that is not numeric makes Convert.ToInt64 throw.
            var commontenantid = Convert.ToInt64((Convert.ChangeType(dictObj["commontenantid"].ToString(), typeof(System.Object))).ToString());
            var supportname = Convert.ChangeType(dictObj["supportname"].ToString(), typeof(string)).ToString();
            ICommonManager commonManager = DependencyConfig.Resolve<ICommonManager>();
            var tenantid = srequest.Identity.TenantId;
            var connectedtenantsAsync = await commonManager.GetConnectedTenantAsync(srequest,commontenantid);
            var connectedtenantsinfo = connectedtenantsAsync.Result;
            ActionRequest areq = new ActionRequest() { Identity = request.Identity };
            areq.Identity.TenantId = 0;
            if (connectedtenantsinfo != null)
            {                
                // Every field of the loaded record is copied unchanged except SupportEnabled,
                // which is forced to true, and SupportName, which comes from the form.
                var contntreq = new ConnectedTenant()
                {
                    ConnectedTenantId = connectedtenantsinfo.ConnectedTenantId,
                    ParentTenantId = connectedtenantsinfo.ParentTenantId,
                    ChildTenantId = connectedtenantsinfo.ChildTenantId,
                    Lobs = connectedtenantsinfo.Lobs,
                    Portals = connectedtenantsinfo.Portals,
                    StatusId = connectedtenantsinfo.StatusId,
                    SupportEnabled = true,
                    SupportName = supportname
                };
                var saveconnectedtenant = await commonManager.SaveConnectedTenantAsync(areq, contntreq);
            }
            else
            {
                request.Identity.TenantId = tenantid;
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please Configure Connected Tenants to this Tenant");
            }
            request.Identity.TenantId = tenantid;
                
                    

            // The success response carries no object back to the form.
            FormActionResponse returnresponce = new();
            returnresponce.Obj = null;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }

        /// <summary>
        /// A new list is built on each read, holding only the Help action key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                    Actions.Help
                };
            }
        }
    }
}
