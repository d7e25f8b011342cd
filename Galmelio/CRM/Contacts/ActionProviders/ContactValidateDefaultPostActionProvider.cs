/*
 * Keeps a contact's default email and phone number in step with its user record after one of those
 * child records is saved. The email entry in the form's doc parameters is handled first, then the
 * phone-number entry, each by the same steps. If the saved record is the contact's current
 * default, its value is copied into the UnibaseCmn_Users row whose UserId equals the ContactId. If
 * it is the default login, the user's login is changed through IUserManager. If the contact has no
 * default yet, the record becomes both the default and the login default, and its stored value is
 * then copied to the user row.
 */
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// A form action provider identified by Actions.ContactValidateDefaults and applied to the
    /// Actions.Employees app, with the shared repository and connection helpers coming from
    /// BaseFormActionProvider.
    /// </summary>
    internal class ContactValidateDefaultPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Reports the assembly-qualified name of the runtime type, so a subclass would report its
        /// own name.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "ContactValiadteDefaults";

        public string Description => "Contact Validate Defaults";

        public UniqueKey UniqueId => Actions.ContactValidateDefaults;

        public int ActionType => 2;

        /// <summary>
        /// Takes the doc parameter list from obj's "DocParameters" entry, so obj must hold that key
        /// with a List&lt;DocParameter&gt; value, or the lookup or cast throws before any update
        /// runs.
        /// </summary>
        async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList, long defaultPKValue)
        {
            var selectRequest = SelectRequest.FromRequest(request);
            var db = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
            // ExpandoObject implements IDictionary<string, object>, which lets the dynamic members
            // be read by key.
            IDictionary<string, object> Idparams = obj;
            var docParameters = (List<Unibase.Platform.Forms.Requests.DocParameter>)Idparams["DocParameters"];
            var RequestObj = Idparams["RequestObj"] as IDictionary<string, object>;
            var ContactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            var addressManager = Unibase.Dependency.DependencyConfig.Resolve<IAddressManager>();
            // Find returns the first match or null, so at most one email record is processed per
            // call.
            var emailDocParameter = docParameters.Find((Unibase.Platform.Forms.Requests.DocParameter x) => x.DocType == "galmeliocrm_contactemails");
            if (emailDocParameter != null)
            {
                dynamic Parameter = new Dictionary<string, object>();
                // Unboxing with (long) needs the boxed key to be exactly a long; an int-typed
                // value here throws InvalidCastException.
                long emailId = (long)((IDictionary<string, object>)emailDocParameter.Parameters)[emailDocParameter.PrimaryKeyColumn];
                var emailresponse = await ContactManager.GetEmailAsync(selectRequest, emailId);
                if (emailresponse.Result != null)
                {
                    var ContactResponse = await ContactManager.GetContactAsync(selectRequest, emailresponse.Result.ContactId);
                    if (ContactResponse.Result != null)
                    {
                        // The current default email's address is mirrored to the user row keyed by
                        // the ContactId.
                        if (ContactResponse.Result.DefaultEmailId == emailId)
                        {
                            var Query = new Unibase.Data.Sql.Update("UnibaseCmn_Users").Value("emailaddress", emailresponse.Result.EmailAddress).Where(Exp.Eq("UserId", (object)emailresponse.Result.ContactId));
                            var Responses = await BaseManager._repository.ExecuteAsync(request, Query);
                        }
                        if (ContactResponse.Result.DefaultLoginEmail == emailId)
                        {
                            // The login change is sent as a common request that carries the
                            // caller's identity, and it targets the contact's UnibaseId rather
                            // than its ContactId.
                            var Common = new ActionRequest { Identity = request.Identity, IsCommonRequest = true };
                            var ContactManagerResponse = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
                            var Responses = await ContactManagerResponse.ChangeUserEmailLoginAsync(Common, ContactResponse.Result.UnibaseId, emailresponse.Result.EmailAddress);
                            // On failure this returns a "500" error at once, so the phone-number
                            // block is skipped, but the users update above has already been
                            // executed by then.
                            if (Responses.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("500", Responses.Message);
                            }
                        }
                        // A DefaultEmailId of 0 means the contact has no default yet. For example,
                        // if contact 42 has DefaultEmailId 0 and email 7 is saved, row 42 in
                        // galmeliocrm_contacts gets defaultemailid = 7 and defaultloginemail = 7.
                        // The address of email 7 is then read back and written to user 42.
                        if (ContactResponse.Result.DefaultEmailId == 0)
                        {
                            Parameter.Add("defaultemailid", emailresponse.Result.ContactEmailId);
                            Parameter.Add("defaultloginemail", emailresponse.Result.ContactEmailId);
                            var ContactQuery = new Unibase.Data.Sql.Update("galmeliocrm_contacts").Values(Parameter).Where(Exp.Eq("ContactId", (object)emailresponse.Result.ContactId));
                            var ContactUpdate = await BaseManager._repository.ExecuteAsync(request, ContactQuery);
                            var EmailResponse = Exp.Eq("contactid", emailresponse.Result.ContactId);
                            EmailResponse &= Exp.Eq("ContactEmailId", emailresponse.Result.ContactEmailId);
                            // The same filter is also put on selectRequest, which is then used to
                            // obtain the connection for the scalar read.
                            selectRequest.Filter(EmailResponse);
                            var Query = new Select("galmeliocrm_contactemails").Columns(new string[] { "emailaddress" }).Where(EmailResponse);
                            string sql = Query.ToString();
                            // Reads the emailaddress of the one matching contact-email row
                            // straight from the database, so the value written to the users row is
                            // the stored one.
                            object syncmail = await db.ExecuteScalarAsync<dynamic>(GetConnectionAsync(selectRequest), sql, Unibase.Data.Enums.InstructionType.Sql, Query.GetParameters());
                            var Queries = new Unibase.Data.Sql.Update("UnibaseCmn_Users").Value("emailaddress", syncmail).Where(Exp.Eq("UserId", emailresponse.Result.ContactId));
                            var Response = await BaseManager._repository.ExecuteAsync(request, Queries);
                        }
                    }
                }
            }
            // Runs the email steps again for phone numbers, using the default-number,
            // default-login-phone and phonenumber columns.
            var number = docParameters.Find((Unibase.Platform.Forms.Requests.DocParameter x) => x.DocType == "galmeliocrm_contactnumbers");
            if (number != null)
            {
                // Convert.ToInt32 on the string form throws if phonetype is missing, null or not
                // numeric, so the phone-number parameters must carry a numeric phonetype.
                if (Convert.ToInt32(((IDictionary<string, object>)number.Parameters)["phonetype"].ToString()) == 1)
                {
                    int length = (((IDictionary<string, object>)number.Parameters)["phonenumber"].ToString()).Length;
                }
                dynamic Parameter = new Dictionary<string, object>();
                // As with email, the primary-key value must be boxed as a long.
                long numberId = (long)((IDictionary<string, object>)number.Parameters)[number.PrimaryKeyColumn];
                var numberresponse = await ContactManager.GetContactNumberAsync(selectRequest, numberId);
                if (numberresponse.Result != null)
                {
                    var ContactResponse = await ContactManager.GetContactAsync(selectRequest, numberresponse.Result.ContactId);
                    if (ContactResponse.Result != null)
                    {
                        if (ContactResponse.Result.DefaultNumberId == numberId)
                        {
                            var Query = new Unibase.Data.Sql.Update("UnibaseCmn_Users").Value("phonenumber", numberresponse.Result.PhoneNumber).Where(Exp.Eq("UserId", (object)numberresponse.Result.ContactId));
                            var Responses = await BaseManager._repository.ExecuteAsync(request, Query);
                        }
                        // Changes the login phone number only when this record is the contact's
                        // default login number. An error from that call ends the action with a
                        // "500" response.
                        if (ContactResponse.Result.DefaultLoginPhoneNumber == numberId)
                        {
                            var Common = new ActionRequest { Identity = request.Identity, IsCommonRequest = true };
                            var ContactManagerResponse = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
                            var Responses = await ContactManagerResponse.ChangeUserPhoneNumberLoginAsync(Common, ContactResponse.Result.UnibaseId, numberresponse.Result.PhoneNumber);
                            if (Responses.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("500", Responses.Message);
                            }
                        }
                        // Uses the same rule as for email: with no default number (0), this record
                        // becomes both defaultnumberid and defaultloginphonenumber, and its stored
                        // phonenumber is copied to the user row.
                        if (ContactResponse.Result.DefaultNumberId == 0)
                        {
                            Parameter.Add("defaultnumberid", numberresponse.Result.ContactNumberId);
                            Parameter.Add("defaultloginphonenumber", numberresponse.Result.ContactNumberId);
                            var ContactQuery = new Unibase.Data.Sql.Update("galmeliocrm_contacts").Values(Parameter).Where(Exp.Eq("ContactId", (object)numberresponse.Result.ContactId));
                            var ContactUpdate = await BaseManager._repository.ExecuteAsync(request, ContactQuery);
                            var numberResponse = Exp.Eq("contactid", numberresponse.Result.ContactId);
                            numberResponse &= Exp.Eq("contactnumberid", numberresponse.Result.ContactNumberId);
                            selectRequest.Filter(numberResponse);
                            var Query = new Select("galmeliocrm_contactnumbers").Columns(new string[] { "phonenumber" }).Where(numberResponse);
                            string sql = Query.ToString();
                            // Gets the connection through the synchronous GetConnection helper,
                            // unlike the email branch.
                            object syncmail = await db.ExecuteScalarAsync<dynamic>(GetConnection(selectRequest), sql, Unibase.Data.Enums.InstructionType.Sql, Query.GetParameters());
                            var Queries = new Unibase.Data.Sql.Update("UnibaseCmn_Users").Value("phonenumber", syncmail).Where(Exp.Eq("UserId", numberresponse.Result.ContactId));
                            var Response = await BaseManager._repository.ExecuteAsync(request, Queries);
                        }
                    }
                }
            }
            // Success echoes obj and defaultPKValue back unchanged whichever branches ran,
            // including when no matching doc parameter was found.
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = (obj as ExpandoObject);
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

        /// <summary>
        /// Public entry point that unpacks the provider object into the private overload. IdValue
        /// is cast to dynamic to fit that signature.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, (dynamic)providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }


        /// <summary>
        /// Builds a new single-item list on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Employees };

    }
}
