/*
 * Finishes saving a contact point form by post-processing the documents already held in the
 * request object. It sets the type ids on the saved phone and email rows and makes the org contact
 * the organization's default when none is set. It copies the contact's phone, email and name onto
 * the user row keyed by the org contact id, and writes a series code plus default phone and email
 * ids onto the contact when the form's installed app has a series setting. It then links the
 * contact to the organization as a follower if no link exists, and tags the org contact row with
 * the phone book app's installed app id. The public ExecuteAsync unpacks the provider object and
 * delegates to the private overload, which runs these steps in this order.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Galmelio.CRM.Contacts.Managers;
using Unibase.Core;
using System.Web;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Registered under Actions.ContactPoint and offered to the apps listed in AppliedApps.
    /// </summary>
    public class ContactPointActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider Members

        public string ControllerClass
        {
            get { return "Galmelio.CRM.Providers.ActionProviders.ContactPointActionProvider,Galmelio.CRM.Contacts"; }
        }

        public string FormActionName
        {
            get { return "Contact Point"; }
        }

        public string Description
        {
            get { return "Contact Point ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.ContactPoint; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        /// <summary>
        /// Reads the documents from the request object's "DocParameters" entry, and treats each
        /// DocParameter's Parameters as a string-keyed dictionary.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            long numberid = 0, emailid = 0, contactid = 0;
            string phonenumber = "", emailaddress = "", username = "";
            long orgid = 0;
            var dbcon = DependencyConfig.Resolve<IDbContext>();

            // The entry must hold a List<DocParameter>. ExpandoObject throws KeyNotFoundException
            // if the key is absent.
            List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];

            // Find returns null when no document of that type was saved, so the phone, email and
            // contact-name steps are optional. The org contact document is not null-checked, and
            // the step that reads orgcontactid needs it.
            DocParameter phoneinfo = docParameters.Find(x => x.DocType == "galmeliocrm_contactnumbers");
            DocParameter emailinfo = docParameters.Find(x => x.DocType == "galmeliocrm_contactemails");
            DocParameter contatsinfo = docParameters.Find(x => x.DocType == "galmeliocrm_orgcontacts");
            DocParameter contatinfo = docParameters.Find(x => x.DocType == "galmeliocrm_contacts");

            if (phoneinfo != null)
            {
                // The values pass through ToString before conversion, so each must be present and
                // hold integer text, such as "42".
                numberid = Convert.ToInt64(((IDictionary<string, object>)phoneinfo.Parameters)["contactnumberid"].ToString());
                phonenumber = ((IDictionary<string, object>)phoneinfo.Parameters)["phonenumber"].ToString();

                var phoneupdate = new Update("galmeliocrm_contactnumbers")
                        .Value("phonenameid", 1)
                        .Value("phonetype", 1)
                        .Where(Exp.Eq("contactnumberid", numberid));

                await _repository.ExecuteAsync(request, phoneupdate);
            }

            if (emailinfo != null)
            {
                emailid = Convert.ToInt64(((IDictionary<string, object>)emailinfo.Parameters)["contactemailid"].ToString());
                emailaddress = ((IDictionary<string, object>)emailinfo.Parameters)["emailaddress"].ToString();
                // Either branch sets emailnameid to 1. An empty address also nulls the column and
                // stamps the updating user and the UTC time.
                if (string.IsNullOrEmpty(emailaddress))
                {
                    var email = new Dictionary<string, object>
                {
                    {"lastupdatedby", request.Identity.UserId },
                    {"lastupdateddate", DateTime.UtcNow },
                    {"emailaddress", null }, {"emailnameid", 1 }
                };
                    var result = new Update("galmeliocrm_contactemails")
                   .Values(email)
                   .Where(Exp.Eq("contactemailid", emailid));

                    await _repository.ExecuteAsync(request, result);
                }
                else
                {
                    var emailupdate = new Update("galmeliocrm_contactemails")
                      .Value("emailnameid", 1)
                      .Where(Exp.Eq("contactemailid", emailid));

                    await _repository.ExecuteAsync(request, emailupdate);
                }

            }
            // The org contact id serves as the contact id from here on. It matches userid in
            // unibasecmn_users, contactid in galmeliocrm_contacts and the follower's UserId.
            contactid = Convert.ToInt64(((IDictionary<string, object>)contatsinfo.Parameters)["orgcontactid"].ToString());
            orgid = Convert.ToInt64(((IDictionary<string, object>)contatsinfo.Parameters)["orgid"].ToString());
            var orgManager = DependencyConfig.Resolve<IOrganizationManager>();

            // An orgid of 0 skips the default-contact step. Otherwise the organization lookup must
            // return a non-null Result.
            if (orgid != 0)
            {
                var orginfo = await orgManager.GetOrganizationByIdAsync(srequest, orgid);
                // The first contact saved for an organization becomes its default. Later saves
                // find a nonzero DefaultOrgContactId and leave it unchanged.
                if (orginfo.Result.DefaultOrgContactId == 0)

                {
                    var OrgUpdate = new Update("galmeliocrm_organizations")
                         .Value("defaultorgcontactid", contactid)
                         .Where(Exp.Eq("organizationid", orgid));

                    await _repository.ExecuteAsync(request, OrgUpdate);
                }
            }
            if (contatinfo != null)
            {
                username = ((IDictionary<string, object>)contatinfo.Parameters)["contactname"].ToString();
            }
            // Removing the four hyphens from the 36-character GUID text leaves 32 hex digits, and
            // every run assigns a new unibaseid.
            var uniid = System.Guid.NewGuid().ToString();
            uniid = uniid.Replace("-", "");
            // When a phone, email or contact document is absent, its value is still "", so that
            // column is overwritten with an empty string.
            var userupdate = new Update("unibasecmn_users")
               .Value("unibaseid", uniid)
               .Value("emailaddress", emailaddress)
               .Value("phonenumber", phonenumber)
               .Value("username", username)
                .Where(Exp.Eq("userid", contactid));

            var ds = await _repository.ExecuteAsync(request, userupdate);

            var manager = DependencyConfig.Resolve<IFormManager>();
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            // IdValue is the form id. The form's installed app selects which series setting
            // applies.
            var forminfo = await manager.GetFormAsync(srequest, Convert.ToInt64(IdValue));

            long InstalledAppId = forminfo.Result.FormInstalledAppId;

            var countsql = new Select("galmeliocrm_contactseriessettings")
                .AllColumns()
                .Where("appinstalledappid", (InstalledAppId))
                            .OrderBy("createddate", false);

            List<Parameter> seriespara = new List<Parameter>();
            seriespara.Add(new Parameter("appinstalledappid", InstalledAppId));
            var datatable1 = await _dbContext.GetTableAsync(GetConnectionAsync(request), countsql.ToString(), InstructionType.Sql, seriespara);
            long organizationseriesid = 0;
            string Code = "";
            // With no settings row, the contact's cin and default ids are left untouched. Only the
            // first row returned is used.
            if (datatable1.Rows.Count > 0)
            {
                organizationseriesid = Convert.ToInt64(datatable1.Rows[0]["contactseriesid"]);
                // A contactseriesid of 0 skips generation, so cin is written as "" while the
                // default email and number ids are still set.
                if (organizationseriesid != 0)
                {
                    // The code is generated for the cin column of galmeliocrm_contacts, dated with
                    // local time rather than UTC.
                    var organizationseriesrequest = new GenerateSeries
                    {
                        SeriesId = Convert.ToInt64(organizationseriesid),
                        TransactionDate = DateTime.Now,
                        TableName = "galmeliocrm_contacts",
                        SeriesColumnName = "cin"
                    };
                    var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    var seriesCode = await seriesManager.GenerateSeriesCodeAsync(request, organizationseriesrequest);
                    Code = seriesCode.Result.SeriesCode;
                }
                // emailid and numberid remain 0 when their documents were absent, and those zeros
                // are written as the defaults.
                var organizationupdate = new Update("galmeliocrm_contacts")
                    .Value("defaultemailid", emailid).Value("cin", Code).Value("defaultnumberid", numberid)
                    .Where(Exp.Eq("contactid", contactid));

                await _repository.ExecuteAsync(request, organizationupdate);
            }
            //// follower Insertion starts ////
            var followermanager = DependencyConfig.Resolve<IFollowerManager>();
            // Checking for an existing contact-to-organization link first keeps repeated saves
            // from adding duplicate followers.
            var followdata = await followermanager.GetFollowerbyfollowidAsync(srequest, contactid, orgid);
            if (followdata.Result == null)
            {
                await followermanager.AddFollowerAsync(request, new Unibase.Platform.Forms.Requests.Follower { UserId = contactid, FollowId = orgid });
            }
            /// follower insertion stops ////

            var installedappInfo = await appmanager.GetInstalledAppAsync(srequest, "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
            long phonebookinstalledappid = 0;
            // If the phone book app is not installed, the id stays 0 and the org contact update
            // below gets no values.
            if (installedappInfo != null && installedappInfo.Result != null)
                phonebookinstalledappid = installedappInfo.Result.InstalledAppId;
            var orgcontactupdate = new Update(contatsinfo.DocType);
            // Declared dynamic, so Add binds at run time to Dictionary<string, object>.Add.
            dynamic orgcontactparameters = new Dictionary<string, object>();
            var pkColumn = contatsinfo.PrimaryKeyColumn;
            // The key value is converted to the type named by Pk_DatatypeUniqueKey. If
            // Type.GetType cannot resolve that name, it returns null and ChangeType throws.
            dynamic pkid = Convert.ChangeType(((IDictionary<string, object>)contatsinfo.Parameters)[pkColumn].ToString(), Type.GetType(contatsinfo.Pk_DatatypeUniqueKey));
            if (phonebookinstalledappid != 0)
                orgcontactparameters.Add("installedappid", phonebookinstalledappid);

            // The update targets the org contact document's own table and primary key column, not
            // hard-coded names.
            orgcontactupdate.Values(orgcontactparameters).Where(Exp.Eq(pkColumn, pkid));
            var orgcontupdate = await _repository.ExecuteAsync(request, orgcontactupdate);

            FormActionResponse Returnresponse = new FormActionResponse();

            // The response returns the incoming object as received, with none of the values
            // written above, and the caller-supplied default key.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        /// <summary>
        /// Entry point for the form framework. It forwards the provider object's fields to the
        /// private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject,
                providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// Builds a new list on each access.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> {
                   Actions.Customers
            };
            }
        }

        #endregion
    }
}
