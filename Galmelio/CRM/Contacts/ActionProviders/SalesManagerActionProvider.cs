/*
 * Links a contact's addresses to lines of business as manager rows, and fills in a contact's
 * default address after a form is saved. The public ExecuteAsync unpacks the provider object and
 * hands off to the private overload. The private overload first reads the form's installed app id.
 * When the request carries a contactid, it then prunes galmeliocrm_managers rows and adds new ones
 * from the contact's tag groups. Last, when a contact address document was saved without an
 * organization, it sets the owning contact's defaultaddressid if that is still 0. The
 * ExpandoObject and default primary key are returned in a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using DataTable = System.Data.DataTable;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class SalesManagerActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Uses the runtime type, so a derived provider reports its own assembly-qualified
                // name rather than this class's.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "SalesPerson";
            }
        }

        public string Description
        {
            get
            {
                return "SalesPerson ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.SalesPerson;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Expects obj to hold a "RequestObj" dictionary and a "DocParameters" list. IdValue is the
        /// form id and is converted to long. defaultPKValue is passed through into the response
        /// untouched.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, object> o = obj;
            var RequestObj = o["RequestObj"] as IDictionary<string, object>;
            var selectRequest1 = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var formManager = DependencyConfig.Resolve<IFormManager>();
            // Only FormInstalledAppId is used from the form, and only when a new manager row is
            // written.
            var form = await formManager.GetFormAsync(selectRequest1, Convert.ToInt64(IdValue));
            var FormInstalledAppId = form.Result.FormInstalledAppId;
            if (RequestObj.ContainsKey("contactid"))
            {
                var tagManager = DependencyConfig.Resolve<ITagManager>();
                long contactid = Convert.ToInt64(RequestObj["contactid"].ToString());
                // Loaded once per contact; each entry's TagGroupId drives one pass of the inner
                // loop below.
                var lstGroupWiseTags = await tagManager.GetGroupWiseTagAsync(selectRequest1, contactid);
                var dbContext = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                // Runs before any insert, so manager rows on this contact's addresses whose lob is
                // no longer tied to one of the contact's tag groups are dropped. Rows whose lob is
                // still tagged survive, and the existence check further down then finds them, so
                // they are not inserted again.
                var query = "delete from galmeliocrm_managers where contactaddressid in (select contactaddressid from galmeliocrm_contactaddress where contactid=" + contactid + ") and lobid not in (select lobid from unibasecmn_groupwisetags inner join galmeliocmn_lobs on galmeliocmn_lobs.taggroupid=unibasecmn_groupwisetags.taggroupid where refid=" + contactid + ")";
                await dbContext.ExecuteAsync(GetConnection(request), query, Unibase.Data.Enums.InstructionType.Text);
                var _query = new Select("galmeliocrm_organizations")
                    .AllColumns();
                // Starts from whatever filter selectRequest1 already carries and adds
                // organizationid = contactid. This clause stays on selectRequest1 for the later
                // calls that reuse it.
                Exp clause = selectRequest1.Filter();
                var parameter = new List<Parameter>();
                clause &= Exp.Eq("organizationid", contactid);
                var entityParam = new Parameter("@organizationid", contactid);
                parameter.Add(entityParam);
                selectRequest1.Filter(clause);
                var filter = selectRequest1.GetSettings().Filter;
                // Combines the select's own where clause with the request filter into SQL text;
                // the @organizationid parameter supplies the value.
                var _q = _query.Where(_query.Where() & filter).ToString();
                var dSorg = await dbContext.GetTableAsync(GetConnection(request), _q, Unibase.Data.Enums.InstructionType.Text, parameter);
                // Manager rows are only created when the contact id also matches a row in
                // galmeliocrm_organizations; for any other contact the delete above still runs but
                // nothing is added.
                if (dSorg.Rows.Count > 0)
                {
                    // Every address of the contact gets its own set of manager rows, one per line
                    // of business.
                    var clause1 = new Select().AllColumns().From("galmeliocrm_contactaddress").Where("contactid", contactid);
                    var parameter1 = new List<Parameter>();
                    var entityParam1 = new Parameter("@contactid", contactid);
                    parameter1.Add(entityParam1);
                    var dol = await GetDataTableAsync(selectRequest1, clause1, parameter1);
                    if (dol != null)
                    {
                        for (int j = 0; j < dol.Rows.Count; j++)
                        {
                            var contactaddressid = dol.Rows[j]["contactaddressid"];
                            var contactid1 = dol.Rows[j]["contactid"];
                            // Worked example: a contact with addresses 100 and 101 and tag groups
                            // mapped to lobs 3 and 5 makes the nested loops try (100,3), (100,5),
                            // (101,3) and (101,5), inserting only the pairs not already present.
                            for (int i = 0; i < lstGroupWiseTags.Result.Count; i++)
                            {
                                // Managers are resolved and a fresh SelectRequest built on each
                                // pass, all sharing the request's transaction and identity.
                                var companyManager = DependencyConfig.Resolve<ILobManager>();
                                var formManager1 = DependencyConfig.Resolve<ITagManager>();
                                var selectRequest2 = new SelectRequest(request.Transaction)
                                {
                                    Identity = request.Identity
                                };
                                long tagGroupId = lstGroupWiseTags.Result[i].TagGroupId;
                                long lobId = 0;
                                var lobTagGroup = await companyManager.GetLobTagGroupsAsync(selectRequest2, tagGroupId);
                                // A tag group with no lob mapping leaves lobId at 0, so the pair
                                // is checked and stored with lobid 0.
                                if (lobTagGroup.Result != null)
                                    lobId = lobTagGroup.Result.LobId;
                                var manageexists = new Select("galmeliocrm_managers")
                                                   .AllColumns();
                                var selectRequestManage = new SelectRequest(request.Transaction)
                                {
                                    Identity = request.Identity
                                };

                                Exp clauseManage = selectRequestManage.Filter();
                                var parameterManage = new List<Parameter>();
                                clauseManage &= Exp.Eq("contactaddressid", contactaddressid);
                                clauseManage &= Exp.Eq("lobid", lobId);
                                var entityParamManage = new Parameter("@contactaddressid", contactaddressid);
                                parameterManage.Add(entityParamManage);
                                var entityParamManage1 = new Parameter("@lobid", lobId);
                                parameterManage.Add(entityParamManage1);
                                selectRequestManage.Filter(clauseManage);
                                var filterManage = selectRequestManage.GetSettings().Filter;
                                // The existence check on the (contactaddressid, lobid) pair keeps
                                // repeated runs from inserting the same manager twice.
                                var _squery = manageexists.Where(manageexists.Where() & filterManage).ToString();
                                var dsmanage = await dbContext.GetTableAsync(GetConnection(request), _squery, Unibase.Data.Enums.InstructionType.Text, parameterManage);
                                if (dsmanage.Rows.Count == 0)
                                {
                                    // Id 0 with IsNewEntity and IsIdentity set describes an insert
                                    // into galmeliocrm_managers keyed by managerid rather than an
                                    // update of an existing row.
                                    var isNewEntity = true;
                                    var option = new EntityOptions
                                    {
                                        Id = 0,
                                        IsIdentity = true,
                                        IsNewEntity = isNewEntity,
                                        TableName = "galmeliocrm_managers",
                                        PkColumn = "managerid",
                                        IsExcludeFromAudit = false
                                    };
                                    var _contactManager = DependencyConfig.Resolve<IContactManager>();
                                    var userId = selectRequest1.Identity.UserId;
                                    var selectRequest11 = new SelectRequest(request.Transaction)
                                    {
                                        Identity = request.Identity
                                    };
                                    // The employee is the contact linked to the current user, not
                                    // the contact being saved. It is looked up again for each
                                    // inserted row from the same user id.
                                    var _selectResponse = await _contactManager.GetContactByUseridAsync(selectRequest11, userId);
                                    dynamic Emplyoyee = new Dictionary<string, object>();
                                    Emplyoyee.Add("employeeid", _selectResponse.Result.ContactId);
                                    Emplyoyee.Add("installedappid", FormInstalledAppId);
                                    Emplyoyee.Add("contactaddressid", contactaddressid);
                                    // The default contact point comes from the first matching
                                    // organization row, so every row inserted for this contact
                                    // shares it.
                                    Emplyoyee.Add("defaultcontactpointid", dSorg.Rows[0]["defaultorgcontactid"]);
                                    Emplyoyee.Add("lobid", lobId);
                                    Emplyoyee.Add("__Id", 0);
                                    Emplyoyee.Add("__IsNewEntity", isNewEntity);
                                    Emplyoyee.Add("statusid", 0);

                                    await _repository.SaveAsync(request, option, Emplyoyee);
                                }
                            }
                        }

                    }

                }
            }

            // DocParameters entries are matched by DocType; Find returns the first match or null.
            List<DocParameter> docParameters = (dynamic)o["DocParameters"];
            var _parentArray = docParameters.Find(x => x.DocType == "galmeliocrm_contactaddress");
            var _parentOrganization = docParameters.Find(x => x.DocType == "galmeliocrm_organizations");
            // The default-address step runs only when the save included a contact address document
            // but no organization document.
            if (_parentOrganization == null)
            {
                if (_parentArray != null)
                {
                    dynamic Organizationlead = new Dictionary<string, object>();
                    // The address id is read from the document's parameters under its primary key
                    // column and must be boxed as a long for this cast to succeed.
                    var contactAddressId = (long)((IDictionary<string, object>)_parentArray.Parameters)[_parentArray.PrimaryKeyColumn];
                    // Clears the filter on the shared request before narrowing it to this address.
                    // This removes the organizationid clause added earlier when contactid was
                    // present.
                    selectRequest1.Filter(null);
                    var filter = Exp.Eq("contactaddressid", contactAddressId);
                    selectRequest1.Filter(filter);
                    var leadQuery = new Select("galmeliocrm_contactaddress").AllColumns().Where(filter);
                    var parameter = new List<Parameter>();
                    parameter.Add(new Parameter("contactaddressid", contactAddressId));
                    var dt = await GetDataTableAsync(selectRequest1, leadQuery, parameter);
                    if (dt.Rows.Count > 0)
                    {
                        selectRequest1.Filter(null);
                        // Moves from the address row to its owning contact, using the contactid
                        // stored on the address.
                        filter = Exp.Eq("contactid", dt.Rows[0]["contactid"]);
                        selectRequest1.Filter(filter);
                        var ContactLeadQuery = new Select("galmeliocrm_contacts").AllColumns().Where(filter);

                        var parameters = new List<Parameter>();
                        parameters.Add(new Parameter("contactid", dt.Rows[0]["contactid"]));
                        var dtOrg = await GetDataTableAsync(selectRequest1, ContactLeadQuery, parameters);
                        if (dtOrg.Rows.Count > 0)
                        {
                            // Only a defaultaddressid of 0 is overwritten; an existing default is
                            // left alone. For example, contact 42 with defaultaddressid 0 that
                            // saves address 100 ends with defaultaddressid 100.
                            if ((long)dtOrg.Rows[0]["defaultaddressid"] == 0)
                            {
                                Organizationlead.Add("defaultaddressid", dt.Rows[0]["contactaddressid"]);

                                // Organizationlead holds just defaultaddressid, so only that
                                // column changes, and only on the one matching contact row.
                                var _update = new Update("galmeliocrm_contacts")
                                    .Values(Organizationlead).Where(Exp.Eq("contactid", dt.Rows[0]["contactid"]));
                                await _repository.ExecuteAsync(request, _update);


                            }
                        }

                    }

                }

            }

            // Success is reported with the incoming object and default key even when neither stage
            // wrote anything.
            var response = new FormActionResponse();
            response.Obj = obj as ExpandoObject; response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Unpacks the provider object into the private overload's arguments.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is returned on every read, so no app is listed.
                return new List<UniqueKey>();
            }
        }



    }
}
