/*
 * Converts a lead into a customer when a form action runs. The public ExecuteAsync unpacks the
 * provider object and hands its parts to the private overload, which reads the lead id from the
 * request's "contacts_refid" field. For a nonzero id it resolves the lead's installed app and
 * picks the stage whose RefStatusId is 3. It then saves the lead with that stage and the converted
 * flag, and writes the lead's manager onto galmeliocrm_managers rows for the organisation's
 * addresses. The request object is returned with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.CRM.Leads.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadConversionActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// GetType() gives the runtime type, so a subclass reports its own assembly-qualified name
        /// rather than this class's.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "LeadConversion";
        public string Description => "LeadConversion ActionProvider";
        public UniqueKey UniqueId => Actions.LeadConversion;
        public int ActionType => 2;
        /// <summary>
        /// Returns a success response in every path that completes; when "contacts_refid" is
        /// missing or zero, nothing is read or written.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {

            // Starts at 0 so that, if the lead row yields 0, the installed app found by name below
            // is used instead.
            long leadInstalledAppid = 0;
            var parent = obj as IDictionary<string, object>;
            // The form values sit under the "RequestObj" key of the expando; contacts_refid and
            // organizationid are both read from this dictionary.
            var JData = parent["RequestObj"] as IDictionary<string, dynamic>;
            var leadparam = docParametersList.Find(x => x.DocType == "galmeliocrm_leads");
            var contactparam = docParametersList.Find(x => x.DocType == "galmeliocrm_contacts");
            if (JData.ContainsKey("contacts_refid"))
            {
                // The value is converted through its string form, so a number or a numeric string
                // both work: "57" becomes 57, while 0 skips the whole conversion.
                var contactid = Convert.ToInt64(JData["contacts_refid"].ToString());
                if (contactid != 0)
                {
                    var expression = Exp.Eq("leadid", contactid);
                    var select = new Unibase.Data.Sql.Select("galmeliocrm_leads")
                    .Columns("installedappid").Where(expression);
                    // The SQL text comes from the Select builder, and the parameter list below
                    // passes the lead id under @leadid alongside it.
                    var installedappid = select.ToString();
                    var parameters = new List<Parameter>()
                    {
                    new Parameter("@leadid", contactid)
                    };
                    var selectrequest = SelectRequest.FromRequest(request);
                    var _idb = DependencyConfig.Resolve<IDbContext>();
                    // Reads the single installedappid value of the lead row on the request's
                    // connection.
                    leadInstalledAppid = (long)await _idb.ExecuteScalarAsync<object>(GetConnectionAsync(selectrequest), installedappid, InstructionType.Text, parameters);

                    var selectRequest = SelectRequest.FromRequest(request);
                    var _appManager = DependencyConfig.Resolve<IAppManager>();
                    var appresult = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Platform_Crm_Leads_App_Leads");
                    long stageId = 0;

                    if (appresult.Result != null)
                    {
                        // The app found by name only replaces the value when the lead row yielded
                        // 0.
                        if (leadInstalledAppid == 0)
                        {
                            leadInstalledAppid = appresult.Result.InstalledAppId;
                        }
                        // Stage name to stage id    

                        var _stageManager = DependencyConfig.Resolve<IStageManager>();
                        var stage = await _stageManager.GetStagesAsync(selectRequest, leadInstalledAppid, false);
                        // Takes the first stage of that app whose RefStatusId is 3; if there is
                        // none, or the app lookup gave no result, stageId stays 0 and the lead is
                        // saved with stage 0.
                        var convertedStage = stage.Result.FindAll(x => x.RefStatusId == 3).FirstOrDefault();
                        stageId = convertedStage is not null ? convertedStage.StageId : 0;
                    }

                    var _leadManager = DependencyConfig.Resolve<ILeadManager>();
                    // Loaded to obtain the lead's current VersionGuid, which the save below sends
                    // with the changed fields.
                    var responseLeads = await _leadManager.GetLeadAsync(selectRequest, contactid);

                    var entityOptions = new EntityOptions();
                    var dynamicattributes = new Dictionary<string, object>();

                    // Marks the save as an update of the existing galmeliocrm_leads row keyed by
                    // leadid; the __IsNewEntity and __Id entries repeat this in the attribute set.
                    entityOptions.Id = contactid;
                    entityOptions.IsNewEntity = false;
                    entityOptions.PkColumn = "leadid";
                    entityOptions.TableName = "galmeliocrm_leads";
                    dynamicattributes.Add("__IsNewEntity", false);
                    dynamicattributes.Add("__Id", contactid);
                    // Only these attributes are written: statusid 1, the chosen stage, the version
                    // guid and the converted-to-customer flag.
                    dynamicattributes.Add("statusid", 1);
                    dynamicattributes.Add("stageid", Convert.ToInt64(stageId));
                    dynamicattributes.Add("versionguid", responseLeads.Result.VersionGuid);
                    dynamicattributes.Add("isconvertedtocustomer", true);

                    ActionResponse responseanother = await _repository.SaveAsync(request, entityOptions, dynamicattributes);
                    {
                        long managerid = 0;
                        // After the save, the lead's managerid is read back so it can be copied
                        // onto the address rows.
                        var totalselect = new Unibase.Data.Sql.Select("galmeliocrm_leads")
                        .Columns("managerid").Where("leadid", contactid);
                        var totalselectquery = totalselect.ToString();
                        var parameter = new List<Parameter>()
                        {
                                new Parameter("@leadid", contactid)
                        };
                        managerid = (long)await _idb.ExecuteScalarAsync<object>(GetConnectionAsync(selectRequest), totalselectquery, InstructionType.Text, parameter);

                        // A lead whose managerid is 0 stops here, leaving galmeliocrm_managers
                        // untouched.
                        if (managerid != 0)
                        {
                            #region updatemember
                            // organizationid is read without a ContainsKey check, so the request
                            // must carry it whenever the lead has a manager.
                            var organizationid = Convert.ToInt64(JData["organizationid"].ToString());
                            var _addressManager = DependencyConfig.Resolve<IAddressManager>();

                            var contact_address_response = new SelectResponse<List<Address>>();

                            // Addresses are looked up by the organisation id from the request, not
                            // by the contact id. Each address row in galmeliocrm_managers then
                            // gets employeeid set to the lead's manager.
                            contact_address_response = await _addressManager.GetAddressesByContactIdAsync(selectRequest, Convert.ToInt64(organizationid));

                            if (contact_address_response.Result is not null)
                            {
                                dynamic member_request = new Dictionary<string, object>();
                                dynamic contact_address_request = new Dictionary<string, object>();
                                Update update = new("galmeliocrm_managers");

                                // Every update sets the same employeeid value; only the
                                // contactaddressid condition changes from one address to the next.
                                member_request.Add("employeeid", managerid);
                                foreach (var item in contact_address_response.Result)
                                {
                                    // One update is executed per returned address, so an empty
                                    // address list writes nothing.
                                    update.Values(member_request).Where(Exp.Eq("contactaddressid", item.ContactAddressId));
                                    var response = await _repository.ExecuteAsync(request, update);
                                }
                            }
                            #endregion
                        }
                    }
                }
            }

            // The response carries back the incoming request object and the default primary key,
            // not the lead id.
            FormActionResponse result2 = new()
            {
                Obj = obj as ExpandoObject,
                PkValue = defaultPKValue
            };



            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success",result2);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            // Passes the provider object's id value, request object, document parameters and
            // default key to the private overload in that order.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        
        /// <summary>
        /// Applies this action only to the customers app key; a new list is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Actions.Customers };
    }
}
