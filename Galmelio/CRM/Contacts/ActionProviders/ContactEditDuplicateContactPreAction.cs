/*
 * Checks an edited contact and rejects it when its name is already used by a different contact of
 * organization type 1. ExecuteAsync reads contactname and contactid from the submitted expando and
 * resolves IOrganizationManager. It makes two lookups: one for rows matching the name, and one for
 * this contact's organization details. The error is returned only when the type is 1 and the first
 * matching row belongs to another contact id. Otherwise the submitted object and default primary
 * key come back as success.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ContactEditDuplicateContactPreAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Duplicate Edit Contact";
        public string Description => "Duplicate Edit Contact Validation";
        public UniqueKey UniqueId => Actions.ContactEdit_Duplicate;
        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            string orgname = dictObj["contactname"].ToString();
            long orgid = Convert.ToInt64(dictObj["contactid"].ToString());

            long Contactid = Convert.ToInt64(dictObj["contactid"].ToString());
            // The manager is resolved from the dependency container on every call.
            IOrganizationManager organizationmanager = DependencyConfig.Resolve<IOrganizationManager>();
            // Both lookups are awaited in turn before the type is checked, so the name query runs
            // even when the type turns out not to be 1.
            DataTable orgdata = await organizationmanager.GetOrgNameAsync(srequest, orgname);
            var organizationdata = await organizationmanager.GetOrganizationDetailsAsync(srequest, Contactid);
            long organizationtypeid = organizationdata.Result.OrganizationTypeId;
            // Contacts of any organization type other than 1 skip the duplicate check entirely.
            if (organizationtypeid == 1)
            {
                if (orgdata.Rows.Count > 0)
                {
                    // Only the first matching row is compared. If "Acme" matches only contact 12
                    // and contact 12 is being edited, the check passes. If row 0 belongs to
                    // contact 15, editing contact 12 fails.
                    if (!Convert.ToInt64(orgdata.Rows[0]["contactid"]).Equals(orgid))
                    {
                        // The error carries the code "404" along with its message.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Organization Name Already Exists");
                    }
                }
            }
            // On success the submitted object is returned together with the default primary key
            // value.
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.ContactEdit_Duplicate
        };
    }
}
