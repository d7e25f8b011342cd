/*
 * Checks and prepares a mail account record before the form action pipeline saves it. The main
 * ExecuteAsync builds an SMTP client from the record's mail server and credentials and sends a
 * test message. Only if that send succeeds does it adjust the default-account flags and encrypt
 * the password. The mail server is looked up by id through GetMailServerAsync, which adds to any
 * filter the request already carries. The record arrives as an ExpandoObject, is changed in place
 * through a dictionary view, and is returned in the FormActionResponse.
 */
using Galmelio.Communication.Infos;
using Galmelio.Communication.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Galmelio.Communications.Resources;
using Newtonsoft.Json.Linq;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Core;
using Unibase.Configurations;
using Unibase.Data.Sql;
using Unibase.Security;
using Unibase.Data.Expressions;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    /// <summary>
    ///  MailsPreActionProvider
    /// </summary>
    public class MailsPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Returns this class's fully qualified type name as a plain string, so renaming or
                // moving the class does not update it.
                return "Galmelio.Communication.Objects.Providers.ActionProviders.MailsPreActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "MailsPre";
            }
        }

        public string Description
        {
            get
            {
                return "Mails PreActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.Mails;
            }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new list is built on each read, so callers cannot change the stored set of
                // applied apps.
                return new List<UniqueKey>() { Apps.Mail };
            }
        }

        private async Task<SmtpClient> GetOutGoingCredentialsAsync(SelectRequest request, ExpandoObject obj)
        {
            IDictionary<string, dynamic> result = obj;
            // The record must carry mailserverid, username and password keys, or the dictionary
            // lookups throw.
            var mailServer = await GetMailServerAsync(request, Convert.ToInt64(result["mailserverid"].ToString()));

            bool isSecure = mailServer.Result.RequiresSsl;
            string host = "";
            int port = 0;
            // The port is chosen from the server's SSL flag: OutSslPortNo when SSL is required,
            // otherwise OutPortNo.
            if (!isSecure)
                port = mailServer.Result.OutPortNo;
            else
                port = mailServer.Result.OutSslPortNo;

            // A port embedded in the server name wins over both configured ports. For example, a
            // name of host:587 gives host and port 587. A colon with nothing after it makes
            // int.Parse throw.
            if (mailServer.Result.OutServerName.Contains(":"))
            {
                string[] hostParts = mailServer.Result.OutServerName.Split(':');
                host = hostParts[0];
                port = int.Parse(hostParts[1]);
            }
            else
                host = mailServer.Result.OutServerName;

            SmtpClient client = new(host);
            // A port of 0 leaves SmtpClient on its default port.
            if (port != 0)
                client.Port = port;
            client.UseDefaultCredentials = false;
            client.EnableSsl = mailServer.Result.RequiresSsl;
            client.Credentials = new NetworkCredential(result["username"].ToString(), result["password"].ToString());

            return client;
        }

        private async Task<SelectResponse<MailServer>> GetMailServerAsync(SelectRequest request, long MailServerId)
        {
            Exp filter = Exp.Eq(MailServer.Property.MailServerId.ToString(), MailServerId);

            // An existing request filter is ANDed with the id match, so the server must also
            // satisfy the caller's filter.
            filter = request.Filter() is not null ? request.Filter() & filter : filter;
            return await this.GetSingleAsync<MailServer>(request.Filter(filter));
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, dynamic> result = obj;
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            IMailManager mailManager = DependencyConfig.Resolve<IMailManager>();
            // The SMTP client is built from the plaintext password, before that password is
            // encrypted further down.
            SmtpClient smtp = await GetOutGoingCredentialsAsync(selectRequest, obj);

            string fromAddress = "";
            string emailSetting = ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];
            if (!string.IsNullOrEmpty(emailSetting))
            {
                // The setting is stored as Base64 UTF-8 text. The sender address is the part
                // before the first colon.
                emailSetting = Encoding.UTF8.GetString(Convert.FromBase64String(emailSetting));
                string[] settingParts = emailSetting.Split(':');
                fromAddress = settingParts[0];
            }
            if (string.IsNullOrEmpty(fromAddress))
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "DefaultEmailSettings Not Found");

            // The test send confirms that the server, port and credentials work. Any error ends
            // the action with the server's message, and nothing is saved.
            var sendServerResponse = await EmailHelper.SendAsync(smtp, result["username"].ToString(), "Test mail from Galmelio", "Your mail have been verified successfully !", null, fromAddress, null, null, null, true, MailPriority.Normal, null);
            if (sendServerResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", sendServerResponse.Message);
            }

            string UserId = result["userid"].ToString();

            // When the account is marked default, every other account of the same user is set to
            // not default. Excluding this mailaccountid keeps at most one default per user.
            if (string.Equals(result["isdefault"].ToString(), "true", StringComparison.OrdinalIgnoreCase))
            {
                Update updateRecord = new(Tables.MailAccounts);
                updateRecord.Value("isdefault", false);
                string mailAccountId = result["mailaccountid"].ToString();
                updateRecord.Where(!Exp.Eq("mailaccountid", Convert.ToInt64(mailAccountId)) & Exp.Eq("userid", Convert.ToInt64(UserId)));
                ActionResponse queryResult = await BaseManager._repository.ExecuteAsync(request, updateRecord);
                if (queryResult.Status == ResponseStatus.Error)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("500", "MailAccount Default setting failed !");
            }
            else
            {
                SelectResponse<MailAccount> mailAccounts = await mailManager.GetUserMailAccountsAsync(selectRequest, Convert.ToInt64(UserId));
                // A user with no accounts yet gets this one as the default, even if the form left
                // the flag unset.
                if (mailAccounts.Result is null)
                    result["isdefault"] = true;
            }

            ITokenHelper tokenHelper = DependencyConfig.Resolve<ITokenHelper>();
            // The password is encrypted last so that the saved record never holds it in plaintext.
            result["password"] = await tokenHelper.EncryptAsync(result["password"].ToString());

            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = result as ExpandoObject;
            // The primary key passed in by the caller is returned unchanged with the modified
            // record.
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Unpacks the provider object into the explicit-argument overload, which does all the
            // work.
            return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

    }
}
