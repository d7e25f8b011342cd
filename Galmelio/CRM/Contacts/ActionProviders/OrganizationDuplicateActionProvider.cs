/*
 * Before an organization is saved, this form action refuses the save when another type 1
 * organization already has the same name, compared in lowercase with spaces removed. The public
 * ExecuteAsync unpacks the provider object and forwards it to the private overload. That overload
 * reads the organization id and type from the submitted fields and loads the stored name through
 * the contact manager. It then queries contacts that also have an organization row. If no other
 * organization matches, it returns the submitted object and default key unchanged in a success
 * response.
 */
#region Imports

using Galmelio.CRM.Contacts.Managers;
using Newtonsoft.Json;
using Unibase.Platform.Forms.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;
using Unibase.Data.Enums;
using System.Data;
using Unibase.Core.Helpers;
using System.Text.Json;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.ActionProviders;

#endregion Imports

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class OrganizationDuplicateActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Public Fields

        /// <summary>
        /// Uses the runtime type, so a subclass reports its own assembly-qualified name.
        /// </summary>
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "Organization Duplicate"; } }

        public string Description { get { return "OrganizationDuplicate"; } }

        public UniqueKey UniqueId { get { return Actions.OrganizationDuplicate; } }

        public int ActionType { get { return 1; } }

        #endregion Public Fields

        #region Private Methods

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(
            ActionRequest request,
            object IdValue,
            ExpandoObject obj,
            List<DocParameter> docParametersList,
            long defaultPKValue)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;

            IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();

            // A missing "organizationid" key or a non-numeric value throws here. The name checked
            // later is the one already stored for this id, not a name taken from the submitted
            // form.
            long _organizationId = Convert.ToInt64(dictObj["organizationid"].ToString());
            var _organizationInfo = await _contactManager.GetOrganizationAsync(srequest, _organizationId);
            string _organizationName = _organizationInfo.Result?.OrganizationName;

            int _organizationType = 0;
            if (dictObj.ContainsKey("organizationtypeid"))
            {
                _organizationType = Convert.ToInt32(dictObj["organizationtypeid"].ToString());
            }

            // Only organization type 1 is checked; any other type, a missing "organizationtypeid"
            // key (left at 0), or an organization not stored yet skips the duplicate check and
            // saves unchanged.
            if (_organizationType == 1 && _organizationName != null)
            {
                // The inner query normalizes stored names, so "Acme Corp" and "acme corp" both
                // become "acmecorp". The join keeps only contacts whose id also appears as an
                // organization id.
                Select orgSelect = new Select("galmeliocrm_contacts")
                    .Columns("lower(replace(contactname, ' ', '')) as contactname", "organizationtypeid", "galmeliocrm_contacts.contactid as contactid")
                    .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid"));

                // Wrapping the query as derived table t lets the outer WHERE filter on the
                // computed contactname alias.
                Select newselect = new Select("(" + orgSelect.ToString() + ")t").Columns("*");
                // The search name is normalized the same way as the stored names, so the equality
                // in the filter compares like with like.
                string _orgName = _organizationName.Replace(" ", "").ToLower();
                // Clears any filter carried in by the incoming request, so only the name and type
                // conditions below apply.
                srequest.Filter(null);
                Exp whexp = srequest.Filter();
                whexp &= Exp.Eq("contactname", _orgName);
                whexp &= Exp.Eq("organizationtypeid", 1);
                List<Parameter> Parameters = new List<Parameter>();
                srequest.Filter(whexp);
                Exp filters = srequest.GetSettings().Filter;
                var orgsql = newselect.Where(newselect.Where() & filters).ToString();
                Parameters.Add(new Parameter("@contactname", _orgName));
                Parameters.Add(new Parameter("@organizationtypeid", 1));
                var checkdatatable1 = await dbcon.GetTableAsync(GetConnectionAsync(request), orgsql, InstructionType.Text, Parameters);
                // Resets the filter again so srequest does not keep the duplicate-check
                // conditions.
                srequest.Filter(null);
                // Any matching row for another organization refuses the save; the row for the
                // organization being checked is ignored.
                if (checkdatatable1.Rows.Cast<DataRow>().Any(r => Convert.ToInt64(r["contactid"]) != _organizationId))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Organization Name Exists", null);
                }
            }

            // On success the submitted field values pass through untouched, and PkValue is the
            // default key supplied by the caller.
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        /// <summary>
        /// Entry point called with the provider object, whose members map one to one onto the
        /// private overload's parameters.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(
                request,
                providerObject.IdValue,
                providerObject.RequestObject,
                providerObject.DocParametersList,
                providerObject.DefaultPKValue
            );
        }

        #endregion Private Methods

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
            Actions.CityActionprovider
        };
    }
}
