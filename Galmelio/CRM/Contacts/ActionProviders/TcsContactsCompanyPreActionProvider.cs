/*
 * Checks a form's contact submission before it is saved and rejects it if any listed company is
 * already linked to the contact. The public ExecuteAsync unpacks the provider object and passes
 * its request object to the private overload. That overload reads the "tcscontacts" entries and
 * asks the contact manager about each company id. On the first existing link it returns an error
 * naming that company; otherwise it returns the object unchanged.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Companies.Managers;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.CRM.Contacts.ActionProviders
{

    public class TcsContactsCompanyPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "TcsContacts";

        public string Description => "TCS Contacts FormAction";

        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.TcsContactsAction;

        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, System.Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var req = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> robj = obj;
            var companyMgr = DependencyConfig.Resolve<ICompanyManager>();
            var contactMgr = DependencyConfig.Resolve<IContactManager>();
            var tcscontacts=robj["tcscontacts"];
            // The entries are serialized to JSON and read back so that whatever shape the form
            // sent becomes a list of ExpandoObjects whose fields can be read by key.
            var jsonData = JsonSerializer.Serialize(tcscontacts);
           
            var dynamicObject = (List<System.Dynamic.ExpandoObject>)JsonHelper.DeserializeJson(jsonData, typeof(List<System.Dynamic.ExpandoObject>));
            foreach (IDictionary<string, dynamic> item in dynamicObject)
            {
                // Entries without a companyid are skipped, so an entry that only carries other
                // fields never triggers the lookup.
                if (item.ContainsKey("companyid"))
                {
                    var companyId = System.Convert.ToInt64(item["companyid"].ToString());
                    var contactId = System.Convert.ToInt64(robj["contactid"].ToString());
                  
                    var tcscontact = await contactMgr.GetTCSContactCompanyIdandContactIdAsync(req, contactId, companyId);
                    // Any existing record for this contact and company pair counts as a duplicate.
                    // Only the first one found is reported, and later entries go unchecked.
                    if (tcscontact.Result.Count > 0)
                    {
                        var company = await companyMgr.GetCompanyAsync(req, companyId);
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", company.Result.CompanyName + " Already Exists");
                    }

                    continue;
                }
            }
            // Reached only when no entry matched. IdValue and docParametersList are not used.
            var frm = new FormActionResponse()
            {
                Obj = robj as System.Dynamic.ExpandoObject,
                PkValue = defaultPKValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", frm);

        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
            => await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        /// <summary>
        /// Each read builds a new, empty list.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps { get => new List<Unibase.Platform.Keys.UniqueKey> { }; }
    }
}
