/*
 * Propagates edits from a submitted contact form into the user table and the matching CRM contact
 * tables after the form is saved. ExecuteAsync finds a tenant by a fixed name, then handles up to
 * three independent blocks: email, phone number and contact name. Each block picks its parameters
 * from the doc parameter list, resolves the user, opens a session in that tenant and reads the
 * user and contact records. It writes only when the record is the contact's default and the value
 * actually changed, and each block commits on its own. The response always reports success and
 * echoes the original request object.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Membership.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Security.Principal;

namespace Galmelio.Support.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider whose identity properties below are what the forms framework sees; all
    /// the work happens in ExecuteAsync.
    /// </summary>
    public class UpdateEmailPhonePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => typeof(UpdateEmailPhonePostActionProvider).ToString();

        public string FormActionName => "Update EmailPhone Post";

        public string Description => $"Update Email and Phone PostActionProvider";

        public UniqueKey UniqueId => Actions.UpdateEmailPhonePost;

        public int ActionType => 2;

        /// <summary>
        /// Nothing here is returned from the lookups; the updates are side effects and the response
        /// is built from the incoming request object whether or not any update ran.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // This request carries the caller's identity and is used only for the first user
            // lookup in each block; the writes use a separate request built from the tenant
            // session.
            var srequest = SelectRequest.FromRequest(request);

            // The request object must be a string-keyed dictionary holding a RequestObj entry,
            // because indexing a null dictionary here fails before any update is attempted.
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            var commonmanager = DependencyConfig.Resolve<ICommonManager>();
            var identitymanager = DependencyConfig.Resolve<IIdentityManager>();
            var contactmanager = DependencyConfig.Resolve<IContactManager>();
            var usermanager = DependencyConfig.Resolve<IUserManager>();

            // Identity used only for the tenant lookup below, so that lookup does not depend on
            // the caller's session.
            AppIdentity identity = new AppIdentity("", 0);

            var ssrequest = new SelectRequest { Identity = identity };
            var tenantinfo = await commonmanager.GetTenantByNameAsync(ssrequest, "Galmelio App");

            // When no tenant is found, all three blocks are skipped and the method still returns
            // success.
            if (tenantinfo.Result != null)
            {
                var newtenantid = (long)tenantinfo.Result.TenantId;

                // Find returns only the first parameter set with this doc type, so at most one
                // email is applied per call.
                var contactemailinfo = docParametersList.Find(x => x.DocType == "galmeliocrm_contactemails");
                if (contactemailinfo != null)
                {
                    var emailaddress = ((IDictionary<string, object>)contactemailinfo.Parameters)["emailaddress"];
                    // A null contactid converts to 0, and that value is then passed to
                    // GetUserAsync as the user key.
                    var contactid = Convert.ToInt64(((IDictionary<string, object>)contactemailinfo.Parameters)["contactid"]);

                    var userdata = await identitymanager.GetUserAsync(srequest, contactid);
                    if (userdata.Result != null)
                    {
                        // Session is created for the user inside the looked-up tenant; the reads
                        // and writes that follow run under this identity, not the caller's.
                        var generateidentity = await usermanager.GenerateSessionAsync(userdata.Result.UnibaseId, newtenantid);

                        if (generateidentity != null)
                        {
                            var selemailreq = new SelectRequest { Identity = generateidentity };
                            var aemailreq = ActionRequest.FromRequest(selemailreq);

                            var userinfo = await identitymanager.GetUserAsync(selemailreq, userdata.Result.UnibaseId);
                            if (userinfo.Result != null)
                            {
                                string olduseremail = userinfo.Result.EmailAddress;

                                // Fetches the default email record for the user; the lookup is
                                // keyed by UserId, which this code also treats as the contact id
                                // in the update filter below.
                                var emailInfo = await contactmanager.getdefautcontactemailAsync(selemailreq, userinfo.Result.UserId);
                                if (emailInfo.Result != null)
                                {
                                    var contactInfo = await contactmanager.GetContactAsync(selemailreq, emailInfo.Result.ContactId);
                                    if (contactInfo.Result != null)
                                    {
                                        // Writes only when the contact's DefaultEmailId points at
                                        // the record just fetched, so a non-default email edit
                                        // leaves the user row untouched.
                                        if (contactInfo.Result.DefaultEmailId == emailInfo.Result.ContactEmailId)
                                        {
                                            // The new address is compared as a string, so a null
                                            // emailaddress parameter throws here; an unchanged
                                            // address skips both updates and the commit.
                                            if (olduseremail != emailaddress.ToString())
                                            {
                                                // Updates the user row first and the contact email
                                                // row second; both use aemailreq, so they share the
                                                // transaction committed below.
                                                var userselect = new Update("EllanoCmn_Users")
                                                    .Value("emailaddress", emailaddress)
                                                    .Where(Exp.Eq("UserId", userinfo.Result.UserId));
                                                var updateuser = await BaseManager._repository.ExecuteAsync(aemailreq, userselect);

                                                // The filter limits the update to the single default
                                                // email row, matching contactid against the user's
                                                // UserId and ContactEmailId against the contact's
                                                // default.
                                                var emailexp = Exp.Eq("contactid", userinfo.Result.UserId);
                                                emailexp = emailexp & Exp.Eq("ContactEmailId", contactInfo.Result.DefaultEmailId);

                                                selemailreq.Filter(emailexp);

                                                var updemail = new Update("galmeliocrm_contactemails")
                                                    .Value("emailaddress", emailaddress)
                                                    .Where(emailexp);
                                                var dscon = await BaseManager._repository.ExecuteAsync(aemailreq, updemail);

                                                // Commits only the email block; the phone and name
                                                // blocks below open their own sessions and commit
                                                // separately, so an error in a later block leaves
                                                // this commit in place.
                                                await aemailreq.CommitTransactionAsync();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Mirrors the email block for phone numbers: the same lookups and the same default
                // and changed checks, with its own session and commit.
                var contactnumberinfo = docParametersList.Find(x => x.DocType == "galmeliocrm_contactnumbers");
                if (contactnumberinfo != null)
                {
                    var phonenumber = ((IDictionary<string, object>)contactnumberinfo.Parameters)["phonenumber"];
                    var contactid = Convert.ToInt64(((IDictionary<string, object>)contactnumberinfo.Parameters)["contactid"]);

                    var userdata = await identitymanager.GetUserAsync(srequest, contactid);
                    if (userdata.Result != null)
                    {
                        var generate = await usermanager.GenerateSessionAsync(userdata.Result.UnibaseId, newtenantid);

                        if (generate != null)
                        {
                            var selre = new SelectRequest { Identity = generate };
                            var arequest = ActionRequest.FromRequest(selre);

                            var userinfo = await identitymanager.GetUserAsync(selre, userdata.Result.UnibaseId);
                            if (userinfo.Result != null)
                            {
                                string oldusernumber = userinfo.Result.PhoneNumber;

                                var phoneInfo = await contactmanager.getdefautcontactnumberAsync(selre, userinfo.Result.UserId);
                                if (phoneInfo.Result != null)
                                {
                                    var contactInfo = await contactmanager.GetContactAsync(selre, phoneInfo.Result.ContactId);
                                    if (contactInfo.Result != null)
                                    {
                                        // The number is applied only if it is the contact's
                                        // default number.
                                        if (contactInfo.Result.DefaultNumberId == phoneInfo.Result.ContactNumberId)
                                        {
                                            // For example, a stored number of "555" and a
                                            // submitted "555" skips the write, while a submitted
                                            // "556" updates both the user row and the contact
                                            // number row.
                                            if (oldusernumber != phonenumber.ToString())
                                            {
                                                var userselect = new Update("EllanoCmn_Users")
                                                    .Value("phonenumber", phonenumber)
                                                    .Where(Exp.Eq("UserId", userinfo.Result.UserId));
                                                var updateuser = await BaseManager._repository.ExecuteAsync(arequest, userselect);

                                                var expcon = Exp.Eq("contactid", userinfo.Result.UserId);
                                                expcon = expcon & Exp.Eq("ContactNumberId", contactInfo.Result.DefaultNumberId);

                                                selre.Filter(expcon);

                                                var selcon = new Update("galmeliocrm_contactnumbers")
                                                    .Value("phonenumber", phonenumber)
                                                    .Where(expcon);
                                                // Runs in the same transaction as the user phone
                                                // update above, committed on the next line.
                                                var dscon = await BaseManager._repository.ExecuteAsync(arequest, selcon);

                                                await arequest.CommitTransactionAsync();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The name block reads the first and last name from the form's RequestObj rather
                // than from the doc parameters; only contactid comes from the parameters.
                var contactinfo = docParametersList.Find(x => x.DocType == "galmeliocrm_contacts");
                if (contactinfo != null)
                {
                    // Convert.ToString turns a null value into an empty string, so a null first
                    // name with last name "Lee" gives " Lee" and that value is written.
                    var contactname = Convert.ToString(requestObj["firstname"]) + " " + Convert.ToString(requestObj["lastname"]);
                    var contactid = Convert.ToInt64(((IDictionary<string, object>)contactinfo.Parameters)["contactid"]);

                    var userdata = await identitymanager.GetUserAsync(srequest, contactid);
                    if (userdata.Result != null)
                    {
                        var generate = await usermanager.GenerateSessionAsync(userdata.Result.UnibaseId, newtenantid);

                        if (generate != null)
                        {
                            var selre = new SelectRequest { Identity = generate };
                            var arequest = ActionRequest.FromRequest(selre);

                            var userinfo = await identitymanager.GetUserAsync(selre, userdata.Result.UnibaseId);
                            if (userinfo.Result != null)
                            {
                                string oldusername = userinfo.Result.UserName;

                                // The contact is fetched by the user's UserId, and unlike the
                                // other blocks no default-record check applies; an existing
                                // contact is enough.
                                var contactInfo = await contactmanager.GetContactAsync(selre, userinfo.Result.UserId);
                                if (contactInfo.Result != null)
                                {
                                    // Compares against the stored user name, so the write happens
                                    // only when the combined name differs from it.
                                    if (oldusername != contactname.ToString())
                                    {
                                        var userselect = new Update("EllanoCmn_Users")
                                            .Value("username", contactname)
                                            .Where(Exp.Eq("UserId", userinfo.Result.UserId));
                                        var updateuser = await BaseManager._repository.ExecuteAsync(arequest, userselect);

                                        // Writes the same combined name into the contact row whose
                                        // contactid equals the UserId, in the same transaction as
                                        // the user update above.
                                        var selcon = new Update("galmeliocrm_contacts")
                                            .Value("contactname", contactname)
                                            .Where(Exp.Eq("contactid", userinfo.Result.UserId));
                                        var dscon = await BaseManager._repository.ExecuteAsync(arequest, selcon);

                                        await arequest.CommitTransactionAsync();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Built on every path, including when the tenant was missing or no update ran.
            FormActionResponse returnresponce = new FormActionResponse();
            // The `as` cast yields null when the request object is a dictionary but not an
            // ExpandoObject.
            returnresponce.Obj = dictObj as ExpandoObject;
            // Echoes the primary key value supplied with the provider object; nothing in this
            // method changes it.
            returnresponce.PkValue = defaultPKValue;

            // Always reports success; failures in the lookups surface only as skipped blocks, not
            // as an error response.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }

        /// <summary>
        /// A new list is built on each read, holding only this provider's own action key.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.UpdateEmailPhonePost }; } }
    }
}
