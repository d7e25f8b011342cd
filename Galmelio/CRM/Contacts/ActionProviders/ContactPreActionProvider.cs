/*
 * Checks a contact form submission for duplicates and either rejects it with an error response or
 * returns the submitted object with a few keys added. The public ExecuteAsync unpacks the provider
 * object and forwards to the private overload. That overload reads the fields through a dictionary
 * view of the ExpandoObject, settles a type value, and runs one of two lookups on the contacts
 * table joined to organizations. Type 2 checks for a person by name and default phone number. Any
 * other type checks for an organization name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Constants;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

using System.Data;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ContactPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Uses the runtime type's assembly-qualified name, so the value follows this class
        /// wherever it lives.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Dupliacte Contact";

        public string Description => "Duplicate Contact Validation";

        public UniqueKey UniqueId => Actions.Contact_duplicate;
        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(
            ActionRequest request,
            dynamic IdValue,
            ExpandoObject obj,
            List<DocParameter> docParametersList,
            long defaultPKValue
        )
        {
            // ExpandoObject implements IDictionary<string, object>, so writes through this view
            // change the object returned on success.
            IDictionary<string, object> keyValuePairs = obj;
            var srequest = SelectRequest.FromRequest(request);

            // The "organizationid" and "contactname" keys must both exist. A missing key throws
            // KeyNotFoundException, and a null value throws on ToString.
            var organizationname = keyValuePairs["organizationid"].ToString();

            // Only spaces are removed, for the organization lookup: "Acme Trading" becomes
            // "AcmeTrading".
            var orgname = organizationname.ToString().Replace(" ", string.Empty);

            string contactname = keyValuePairs["contactname"].ToString();
            // Keeps the unstripped value on the submitted object under "orgname".
            keyValuePairs["orgname"] = organizationname;
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // Stays 0 when the key is absent. A non-numeric value throws FormatException on the
            // next lines.
            var organizationtypeid = 0;
            if (keyValuePairs.ContainsKey("organizationtypeid"))
            {
                organizationtypeid = Convert.ToInt32(keyValuePairs["organizationtypeid"].ToString());
            }
            // With no usable type, it is inferred. If both contact name and organization are
            // non-empty, the type is 1 (organization check), otherwise 2. For example, "Ana" with
            // organization "" gives 2. Values are non-null here, because ToString would already
            // have thrown on null.
            if (organizationtypeid == 0)
            {
                if (!string.IsNullOrEmpty(contactname) && !string.IsNullOrEmpty(organizationname))
                {
                    keyValuePairs["organizationtypeid"] = 1;
                }
                else
                {
                    keyValuePairs["organizationtypeid"] = 2;
                }
            }

            // Always true at this point, because the key was either present or has just been set.
            if (keyValuePairs.ContainsKey("organizationtypeid"))
            {

                if (Convert.ToInt64(keyValuePairs["organizationtypeid"].ToString()) == 2)
                {
                    // Only spaces are stripped from the submitted name. The SQL lowercases and
                    // strips spaces from the stored column.
                    var contactname1 = keyValuePairs["contactname"].ToString().ToString().Replace(" ", string.Empty);
                    var phonenumber = keyValuePairs["phonenumber"].ToString();
                    var sql = new Unibase.Data.Sql.Select("galmeliocrm_contacts")
                .Columns("lower(replace(contactname, ' ', '')) as contactname", "contactid")
                .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid"));
                    // Wraps the query as derived table t, so the filter can target the aliased
                    // contactname column instead of the expression.
                    var sql1 = new Unibase.Data.Sql.Select($"({sql})t")
                .Columns("*");
                    // Drops any filter carried in from the request, so only the name condition
                    // applies.
                    srequest.Filter(null);
                    var filter = srequest.Filter();
                    filter &= Exp.Eq("contactname", contactname1.Replace("'", "''"));
                    var strParams = new List<Parameter>();

                    srequest.Filter(filter);
                    var wh = srequest.GetSettings().Filter;
                    // ANDs the wrapper's current condition with the request filter and renders the
                    // full SQL text.
                    var sqlString = $"{sql1.Where(sql1.Where() & wh)}";

                    var strParams1 = new Parameter("@contactname", contactname1.ToLower());

                    strParams.Add(strParams1);

                    var data = await _dbContext.GetTableAsync(GetConnection(request), sqlString, InstructionType.Sql, strParams);

                    var data1 = data;
                    // Clears the name filter again, so the request passed to the contact manager
                    // below does not carry it.
                    srequest.Filter(null);


                    // Only the first matching row is examined.
                    if (data1.Rows.Count > 0)
                    {
                        // Any exception in this block is swallowed and the action continues to the
                        // success response. Examples are a non-numeric id or a failing manager
                        // call.
                        try
                        {
                            dynamic Organizationid = data1.Rows[0]["contactid"].ToString();

                            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();

                            SelectResponse<ContactNumber> cnumber = await _contactManager.getdefautcontactnumberAsync(srequest, Convert.ToInt64(Organizationid));


                            if (cnumber.Result != null)
                            {
                                // The match is an exact string comparison. The same name with a
                                // different default number, or with no default number, is
                                // accepted.
                                if (cnumber.Result.PhoneNumber == phonenumber)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Contact Person Name Already Exists");

                                }
                            }
                        }
                        catch
                        {
                        }
                    }



                }
                else
                {
                    // The organization branch compares only the normalized contactname column
                    // against the stripped organization value.
                    var sql = new Unibase.Data.Sql.Select("galmeliocrm_contacts")
                .Columns("lower(replace(contactname, ' ', '')) as contactname")
                .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid"));
                    var sql1 = new Unibase.Data.Sql.Select($"({sql})t")
                .Columns("*");
                    srequest.Filter(null);
                    var filter = srequest.Filter();
                    filter &= Exp.Eq("contactname", orgname.Replace("'", "''"));
                    var strParams = new List<Parameter>();

                    srequest.Filter(filter);
                    var wh = srequest.GetSettings().Filter;
                    var sqlString = $"{sql1.Where(sql1.Where() & wh)}";

                    var strParams1 = new Parameter("@contactname", orgname.ToLower());


                    strParams.Add(strParams1);

                    var data = await _dbContext.GetTableAsync(GetConnectionAsync(request), sqlString, InstructionType.Sql, strParams);


                    var data1 = data;
                    srequest.Filter(null);

                    // Any row at all causes rejection, with no phone comparison.
                    if (data1.Rows.Count > 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Organization Name Exists");

                    }

                }


            }



            // On success, the same object is returned, including "orgname" and any inferred type.
            // The primary key is passed through unchanged.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = obj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;

            var _response = ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);

            return _response;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var result = await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
            return result;
        }

        /// <summary>
        /// Contains only the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> {
            Actions.Contact_duplicate
        };


    }
}
