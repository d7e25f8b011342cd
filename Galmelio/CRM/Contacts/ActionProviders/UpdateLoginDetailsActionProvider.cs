/*
 * Keeps a user's login phone number and login email in step with a contact's default number and
 * email after a contact form save. The public ExecuteAsync unpacks the provider object into the
 * private overload. That overload takes the first galmeliocrm_contactnumbers and
 * galmeliocrm_contactemails doc parameters from the DocParameters entry of the request object.
 * Inside a transaction scope, each existing, non-empty entry that is the contact's default number
 * or email is sent to the user manager as the new login value. For that call the tenant id is set
 * to 0 and the transaction is detached. The response carries only the primary key.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Data.Sql;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UpdateLoginDetailsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        /// <summary>
        /// ControllerClass is a fixed type-and-assembly string rather than being read from
        /// GetType().
        /// </summary>
        public string ControllerClass => "Galmelio.CRM.Contacts.ActionProviders.UpdateLoginDetailsActionProvider,Galmelio.CRM.Contacts";

        public string FormActionName => "Update Login Details";

        public string Description => "Update Login Details";

        public UniqueKey UniqueId => Actions.UpdateLoginDetails;

        public int ActionType => 2;

        /// <summary>
        /// Of its parameters, only request, obj and defaultPKValue are read; the doc parameters
        /// come from obj itself.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var dictObj = (IDictionary<string, dynamic>)obj;
            ExpandoObject obj1 = dictObj["RequestObj"];
            IDictionary<string, dynamic> req1 = obj1;
            string phonenumber = "";
            string email = "";
            // List.Find returns the first entry of each doc type, or null when there is none, and
            // a null entry skips that whole branch.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            DocParameter contactnumbers = docParameters.Find(x => x.DocType == "galmeliocrm_contactnumbers");
            DocParameter contactemails = docParameters.Find(x => x.DocType == "galmeliocrm_contactemails");

            using (await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);

                var arequest = ActionRequest.FromRequest(request);
                IIdentityManager identitymanager = DependencyConfig.Resolve<IIdentityManager>();
                IUserManager usermanager = DependencyConfig.Resolve<IUserManager>();
                IContactManager contactmanager = DependencyConfig.Resolve<IContactManager>();

                if (contactnumbers != null)
                {
                    phonenumber = System.Convert.ToString(contactnumbers.Parameters["phonenumber"]);
                    // The unboxing cast throws if the value is null or not a bool. Entries flagged
                    // as new never reach the login update.
                    bool isnumbernewEntity = (bool)contactnumbers.Parameters["__IsNewEntity"];
                    if (!string.IsNullOrEmpty(phonenumber.ToString()))
                    {
                        if (!isnumbernewEntity)
                        {
                            long contactid = System.Convert.ToInt64(contactnumbers.Parameters["contactid"]);
                            long contactnumberid = System.Convert.ToInt64(contactnumbers.Parameters["contactnumberid"]);
                            var contactInfo = await contactmanager.GetContactAsync(srequest, contactid);
                            var userInfo = await identitymanager.GetUserAsync(srequest, contactid);
                            // Only the contact's default number changes the login. For
                            // DefaultNumberId 10, an entry with contactnumberid 10 is sent and one
                            // with 11 is ignored.
                            if (contactInfo.Result != null && contactInfo.Result.DefaultNumberId == contactnumberid)
                            {
                                // The caller's tenant id and transaction are saved so they can be
                                // put back after the call made with tenant 0 and no transaction.
                                long ReqTenantId = arequest.Identity.TenantId;

                                var Transaction = arequest.Transaction;

                                arequest.Identity.TenantId = 0;
                                arequest.Transaction = null;
                                await usermanager.ChangeUserPhoneNumberLoginAsync(arequest, userInfo.Result.UnibaseId, phonenumber);
                                arequest.Identity.TenantId = ReqTenantId;
                                arequest.Transaction = Transaction;
                                // The saved values are also written onto srequest, which the email
                                // branch below uses for its lookups.
                                srequest.Identity.TenantId = ReqTenantId;
                                srequest.Transaction = Transaction;
                            }
                        }
                    }
                }
                if (contactemails != null)
                {
                    email = System.Convert.ToString(contactemails.Parameters["emailaddress"]);
                    bool ismailnewEntity = (bool)contactemails.Parameters["__IsNewEntity"];
                    if (!string.IsNullOrEmpty(email.ToString()))
                    {
                        if (!ismailnewEntity)
                        {
                            long contactid = System.Convert.ToInt64(contactemails.Parameters["contactid"]);
                            long contactemailid = System.Convert.ToInt64(contactemails.Parameters["contactemailid"]);
                            var contactInfo = await contactmanager.GetContactAsync(srequest, contactid);
                            var userInfo = await identitymanager.GetUserAsync(srequest, contactid);
                            // The same rule applies to email: only the entry whose contactemailid
                            // equals DefaultEmailId updates the login email.
                            if (contactInfo.Result != null && contactInfo.Result.DefaultEmailId == contactemailid)
                            {
                                long ReqTenantId = arequest.Identity.TenantId;

                                var Transaction = arequest.Transaction;

                                // As in the number branch, the login change is sent with tenant 0
                                // and no transaction, and the saved values are then restored on
                                // both requests.
                                arequest.Identity.TenantId = 0;
                                arequest.Transaction = null;
                                await usermanager.ChangeUserEmailLoginAsync(arequest, userInfo.Result.UnibaseId, email);
                                arequest.Identity.TenantId = ReqTenantId;
                                arequest.Transaction = Transaction;
                                srequest.Identity.TenantId = ReqTenantId;
                                srequest.Transaction = Transaction;
                            }
                        }
                    }
                }
            }


            FormActionResponse Returnresponse = new FormActionResponse();
            // Obj is left null, so unlike the other providers this one returns no request object.
            Returnresponse.Obj = null;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Unpacks the provider object into the private overload's arguments.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}
