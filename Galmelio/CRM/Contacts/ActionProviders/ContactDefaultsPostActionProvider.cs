/*
 * Runs after a contact email or phone number form is saved and keeps the contact's defaults and
 * its user account in line with that record. The public ExecuteAsync unpacks the provider object
 * and hands off to the private overload, which handles the email parameter first and then the
 * number parameter. Each one is copied to the UnibaseCmn_Users row when it is the contact's
 * default, pushed through the user manager when it is the login default, and made the default when
 * the contact has none. An early error return keeps any writes already made, and success echoes
 * the request object with the default primary key.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Managers;
using System.Dynamic;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Platform.Forms.Requests;
using Galmelio.CRM.Places.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Keys;
using Unibase.Data;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ContactDefaultsPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public string FormActionName => "ContactDefaults";
        public string Description => "Contact Defaults";
        /// <summary>
        /// Key under which this provider is registered; AppliedApps below lists the app keys it
        /// applies to.
        /// </summary>
        public UniqueKey UniqueId => Actions.ContactDefaults;
        public int ActionType => 2;

        /// <summary>
        /// Reads the saved rows from the "DocParameters" entry of obj rather than from
        /// docParametersList, so that entry must exist and hold a List&lt;DocParameter&gt;;
        /// otherwise the indexer or the cast throws before anything is written.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // Built once and shared by every contact lookup and scalar query below, so all of them
            // run in the caller's request context.
            var selectRequest = SelectRequest.FromRequest(request);

            var _db = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, object> objProps = obj;

            List<DocParameter> items = (List<DocParameter>)objProps["DocParameters"];

            // The as-cast gives null instead of throwing when RequestObj is not a string-keyed
            // dictionary.
            IDictionary<string, object> requestObj = objProps["RequestObj"] as IDictionary<string, object>;
            var _contactManager = DependencyConfig.Resolve<IContactManager>();
            var _address = DependencyConfig.Resolve<IAddressManager>();

            // Find returns only the first email parameter, or null when none was posted, in which
            // case the whole email branch is skipped.
            var docparamcontactemails = items.Find(x => x.DocType == "galmeliocrm_contactemails");
            if (docparamcontactemails != null)
            {
                dynamic data = new Dictionary<string, object>();
                // Unboxing to long works only when the stored key is boxed as long; an int or a
                // string here throws InvalidCastException.
                var contactEmailId = (long)((IDictionary<string, object>)docparamcontactemails.Parameters)[docparamcontactemails.PrimaryKeyColumn];
                var selectEmailResponse = await _contactManager.GetEmailAsync(selectRequest, contactEmailId);
                if (selectEmailResponse.Result != null)
                {
                    var selectContactResponse = await _contactManager.GetContactAsync(selectRequest, selectEmailResponse.Result.ContactId);
                    if (selectContactResponse.Result != null)
                    {
                        // The saved email is the contact's default, so its address is copied to
                        // the user row whose UserId equals the contact id.
                        if (selectContactResponse.Result.DefaultEmailId == contactEmailId)
                        {
                            var userUpdate = new Update("UnibaseCmn_Users")
                            .Value("emailaddress", selectEmailResponse.Result.EmailAddress)
                            .Where(Exp.Eq("UserId", selectEmailResponse.Result.ContactId));
                            var updateResponse1 = await _repository.ExecuteAsync(request, userUpdate);
                        }
                        // Login email changes go through the user manager on a new request that
                        // keeps the caller's identity and sets IsCommonRequest.
                        if (selectContactResponse.Result.DefaultLoginEmail == contactEmailId)
                        {
                            var userRequest = new ActionRequest()
                            {
                                Identity = request.Identity,
                                IsCommonRequest = true
                            };
                            var _userManager = DependencyConfig.Resolve<IUserManager>();
                            var updateLoginEmail = await _userManager.ChangeUserEmailLoginAsync(userRequest, selectContactResponse.Result.UnibaseId, selectEmailResponse.Result.EmailAddress);
                            // A failed login change returns a 500 error, but the user row update
                            // above has already been executed.
                            if (updateLoginEmail.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("500", updateLoginEmail.Message);
                            }
                        }
                        // These checks all use the contact as it was read before any update here,
                        // so a contact with no default (0) gets this email as its default. For
                        // example, contact 42 saving email 7 sets defaultemailid to 7 and then
                        // copies email 7's address to user 42.
                        if (selectContactResponse.Result.DefaultEmailId == 0)
                        {
                            data.Add("defaultemailid", selectEmailResponse.Result.ContactEmailId);
                            var _updateQuery = new Update("galmeliocrm_contacts").Values(
                                data
                            ).Where(Exp.Eq("ContactId", selectEmailResponse.Result.ContactId));
                            var updateResponse = await _repository.ExecuteAsync(request, _updateQuery);

                            var expemail = Exp.Eq("contactid", selectEmailResponse.Result.ContactId);
                            expemail &= Exp.Eq("ContactEmailId", selectEmailResponse.Result.ContactEmailId);
                            selectRequest.Filter(expemail);
                            // Re-reads the address from galmeliocrm_contactemails by contact id
                            // and email id, filtering on both so that only this record's value is
                            // taken.
                            var select = new Select("galmeliocrm_contactemails").Columns("emailaddress").Where(expemail);
                            var sql = select.ToString();
                            // ExecuteScalarAsync yields the first column of the first row, and
                            // that value goes into the user update unchanged.
                            var obj1 = await _db.ExecuteScalarAsync<object>(GetConnectionAsync(selectRequest), sql, InstructionType.Text, select.GetParameters(SqlDialect.Default()));

                            var userUpdate = new Update("UnibaseCmn_Users")
                               .Value("emailaddress", obj1)
                               .Where(Exp.Eq("UserId", selectEmailResponse.Result.ContactId));
                            var updateResponse1 = await _repository.ExecuteAsync(request, userUpdate);
                        }
                    }
                }
            }

            // The number branch runs even when the email branch already wrote, so one post can
            // update both.
            var docparamcontactnumbers = items.Find(x => x.DocType == "galmeliocrm_contactnumbers");
            if (docparamcontactnumbers != null)
            {
                // The phone type is read as text and then converted; a missing key throws, and a
                // non-numeric value makes Convert.ToInt32 throw FormatException.
                string numbertype = ((IDictionary<string, object>)docparamcontactnumbers.Parameters)["phonetype"].ToString();

                // Type 1 numbers must have a string length of at least 10, and every character
                // counts: "98765 4321" passes, while "987654321" (9) returns an error before any
                // number write.
                if (Convert.ToInt32(numbertype) == 1)
                {
                    var numberlength = ((IDictionary<string, object>)docparamcontactnumbers.Parameters)["phonenumber"].ToString().Length;
                    if (numberlength < 10)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Mobile Number should contain 10 digits ");
                    }
                }
                dynamic data = new Dictionary<string, object>();
                // Same primary-key rule as for emails: the boxed value must be a long.
                var contactNumberId = (long)((IDictionary<string, object>)docparamcontactnumbers.Parameters)[docparamcontactnumbers.PrimaryKeyColumn];
                var selectNumberResponse = await _contactManager.GetContactNumberAsync(selectRequest, contactNumberId);
                if (selectNumberResponse.Result != null)
                {
                    var selectContactResponse = await _contactManager.GetContactAsync(selectRequest, selectNumberResponse.Result.ContactId);
                    if (selectContactResponse.Result != null)
                    {
                        // The saved number is the contact's default, so it is mirrored to the
                        // user's phonenumber column.
                        if (selectContactResponse.Result.DefaultNumberId == contactNumberId)
                        {
                            var userUpdate = new Update("UnibaseCmn_Users")
                           .Value("phonenumber", selectNumberResponse.Result.PhoneNumber)
                           .Where(Exp.Eq("UserId", selectNumberResponse.Result.ContactId));
                            var updateResponse = await _repository.ExecuteAsync(request, userUpdate);
                        }
                        // Login phone changes use the same identity-carrying common request as the
                        // email login change.
                        if (selectContactResponse.Result.DefaultLoginPhoneNumber == contactNumberId)
                        {
                            var userRequest = new ActionRequest()
                            {
                                Identity = request.Identity,
                                IsCommonRequest = true
                            };
                            var _userManager = DependencyConfig.Resolve<IUserManager>();
                            var updatePhoneLogin = await _userManager.ChangeUserPhoneNumberLoginAsync(userRequest, selectContactResponse.Result.UnibaseId, selectNumberResponse.Result.PhoneNumber);
                            if (updatePhoneLogin.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("500", updatePhoneLogin.Message);
                            }
                        }
                        // With no default number set, this record becomes the default and its
                        // stored phone number is copied to user row UserId = contact id.
                        if (selectContactResponse.Result.DefaultNumberId == 0)
                        {
                            data.Add("defaultnumberid", selectNumberResponse.Result.ContactNumberId);

                            var _updateQuery = new Update("galmeliocrm_contacts").Values(
                                data
                            ).Where(Exp.Eq("ContactId", selectNumberResponse.Result.ContactId));
                            var updateResponse = await _repository.ExecuteAsync(request, _updateQuery);

                            var expemail = Exp.Eq("contactid", selectNumberResponse.Result.ContactId);
                            expemail &= Exp.Eq("contactnumberid", selectNumberResponse.Result.ContactNumberId);
                            selectRequest.Filter(expemail);
                            var select = new Select("galmeliocrm_contactnumbers").Columns("phonenumber").Where(expemail);
                            var sql = select.ToString();
                            // Reads back only this number's phonenumber, using the
                            // contact-and-number filter built just above.
                            var obj3 = await _db.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql, InstructionType.Text, select.GetParameters(SqlDialect.Default()));
                            var userUpdate = new Update("UnibaseCmn_Users")
                               .Value("phonenumber", obj3)
                               .Where(Exp.Eq("UserId", selectNumberResponse.Result.ContactId));
                            var updateResponse1 = await _repository.ExecuteAsync(request, userUpdate);
                        }
                    }
                }
            }
            // The response returns the incoming obj and the caller's default primary key, not an
            // id taken from the saved rows.
            var formActionResponse = new FormActionResponse();
            formActionResponse.Obj = obj as ExpandoObject;
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }
        /// <summary>
        /// Entry point called by the form pipeline; passes IdValue, RequestObject,
        /// DocParametersList and DefaultPKValue to the private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Employees };
    }
}
