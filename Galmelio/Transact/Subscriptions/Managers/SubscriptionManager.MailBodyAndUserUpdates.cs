/*
 * Sends registration emails, reads and updates subscription user rows, and serves a city
 * autocomplete. The registration email is built from a template of the subscription settings app,
 * filled with user values, and sent over SMTP. Several lookups follow one chain. A tenant row is
 * read from the common database, and its UnibaseId finds the common user. That user's email
 * address then keys the galmeliotransact_subscriptionsuser row, which is read or updated under an
 * admin identity generated for tenant 501. Methods that switch IsCommonRequest on save the
 * caller's value and, on their main path, set it back after the common-database read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Galmelio.Transact.Subscriptions.Entities;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Subscriptions.Requests;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.CRM.Places.Infos;
using Unibase.Configurations;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using Unibase.Security.Principal;
using User = Unibase.Platform.Membership.Infos.User;


namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        /// <summary>
        /// Renders the first template of the subscription settings app with the given user values
        /// and mails the result to usermail. It returns a 404 error response when the app has no
        /// templates or when DefaultEmailSettings:setting is empty.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "getmailbodyhtml", AppName = "transact", Description = "getmailbodyhtml", UniqueName = "galmelio_transact_subscriptions_getmailbodyhtml", MethodName = "getmailbodyhtml", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "usermail", ParamName2 = "password", ParamName3 = "url", ParamName4 = "username")]
        public async Task<ActionResponse> GetMailBodyHtmlAsync(ActionRequest request, string usermail, string password,string url,string username)
        {
            ActionResponse response = new ActionResponse();
            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            PrintTemplate printTemplate = new PrintTemplate();
            var rrequest = SelectRequest.FromRequest(request);
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            string LogInUrl = url.Replace("-", "//");
            var helper = new TemplateHelper(_dbContext);
            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
            var appinstalledappInfo = await appManager.GetInstalledAppAsync(rrequest, "Galmelio_Extension_Transact_Subscriptionsettings_App_Subscriptionsettings");
            long installedappid = appinstalledappInfo.Result.InstalledAppId;
            var templateinfo= await templateManager.GetTemplatesByAppAsync(rrequest, installedappid);
            // Only the first template of the app is used below; any others are ignored.
            if (templateinfo.Result.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("404","Template Does Not Exsit");
            }
            // DefaultTokens stays empty, so every replacement value comes from the data row passed
            // to the helper.
            Dictionary<string, string> DefaultTokens = new Dictionary<string, string>();
            // HttpUtility.UrlDecode turns %xx escapes and '+' back into characters before tokens
            // are replaced.
            string templateText = HttpUtility.UrlDecode(templateinfo.Result[0].TemplateText);
           
                // A one-row table carries the values for the helper. Its column names userId,
                // password, username and LogInUrl are the field names GetTemplatedTextAsync can
                // read from dt.Rows[0].
                DataTable dt = new DataTable();
                dt.Clear();
            dt.Columns.Add("userId");
            dt.Columns.Add("password");
            dt.Columns.Add("username");
            dt.Columns.Add("LogInUrl");
            DataRow _data = dt.NewRow();
            _data["userId"] = usermail;
            _data["password"] = password;
            _data["username"] = username;
            _data["LogInUrl"] = LogInUrl;
            dt.Rows.Add(_data);
           
          
                string template = await helper.GetTemplatedTextAsync(rrequest, templateText, DefaultTokens, dt.Rows[0]);
            
            // The rendered text passes through PrintTemplate.PrintHTML unchanged and becomes the
            // mail body.
            string multiTemplateText = "";
            multiTemplateText = template;
            printTemplate.PrintHTML = multiTemplateText;
            string htmlString = printTemplate.PrintHTML;
            string body = htmlString;
            // The setting is Base64 text decoded as UTF-8 and split on ':'. Element 0 is the SMTP
            // user name and sender address, and element 1 is the SMTP password.
            string mailsetting = ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];
            if (!string.IsNullOrEmpty(mailsetting))
            {
                mailsetting = Encoding.UTF8.GetString(Convert.FromBase64String(mailsetting));
                string[] credentials = mailsetting.Split(':');
                string Encryptedemail = credentials[0];
                string Encryptedpwd = credentials[1];
        // Host, port, default-credential flag and SSL flag come from DefaultEmailSettings.
        // int.Parse and bool.Parse throw if a key is missing or not in the expected format.
        var smtp = new System.Net.Mail.SmtpClient(ConfigurationRegistry.Configuration["DefaultEmailSettings:smtpclient"])
        {
            Port = int.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:port"]),
            UseDefaultCredentials = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:defaultcredentials"]),
            EnableSsl = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:enablessl"]),
        };
        // Credentials are assigned after the initializer, so they replace whatever
        // UseDefaultCredentials set.
        smtp.Credentials = new System.Net.NetworkCredential(Encryptedemail, Encryptedpwd);
                // The subject is fixed, and the decoded user name from the setting is also passed
                // as the sender address.
                response = await EmailHelper.SendAsync(smtp, usermail, "Registration Mail", body, null, Encryptedemail);
                if (response.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("Token Not Replace Successfully",response.Message);
                }
             // On success, the send response's message is returned together with its ToString()
             // text as data.
             return  ActionResponse.CreateSuccessResponse(response.Message, response.ToString());
               
            }
            else
            {
                return ActionResponse.CreateErrorResponse("404", "Default EmailSetting Not found");
            }
           
        }
        /// <summary>
        /// Returns only the SubscriptionUserCount of a tenant's subscription user; every other
        /// field of the result is left at its default. It walks from the tenant row to the common
        /// user to the subscription user found by that user's email. Each missing link ends with
        /// its own 404 error response.
        /// </summary>
        public async Task<SelectResponse<SubscriptionsUser>> getmaxcountDataAsync(SelectRequest srequest, long TenantId)
        {
            var exp = srequest.Filter();
            // Assigning instead of combining with &= discards any filter already on the request,
            // so only the TenantId equality applies to this read.
            exp = Exp.Eq(User.Property.TenantId.ToString(), TenantId);
            srequest.Filter(exp);
            bool isCommon = srequest.IsCommonRequest;
            srequest.IsCommonRequest = true; //Get tenant data from common database
            SelectResponse<Tenant> result = await GetSingleAsync<Tenant>(srequest);
            if (result.Result == null)
            {
                return SelectResponse<SubscriptionsUser>.CreateErrorResponse("404","TenantId Doesn't Exist " );
            }
            // The caller's flag is restored only after the tenant check passes; on the 404 path
            // above, the request is left in common mode.
            srequest.IsCommonRequest = isCommon;
            string unibaseid = result.Result.UnibaseId;
            var commoninfo = await getcommonuser(srequest, unibaseid);
            if(commoninfo.Result == null)
            {
                return SelectResponse<SubscriptionsUser>.CreateErrorResponse("404", "Common User Data Doesn't Exist ");
            }
            string infoemail = commoninfo.Result.EmailAddress;
            srequest.IsCommonRequest = false;
            // The subscription row is read through a new request built from a generated admin
            // identity, not through srequest. Its result therefore does not depend on the caller's
            // identity.
            int tenant = 501;
            var _userManager = DependencyConfig.Resolve<IUserManager>();
            AppIdentity identity = await _userManager.GenerateAdminAuthenticationAsync(tenant);
            var _aRequest = new ActionRequest { Identity = identity };
            SelectRequest _Srequest = SelectRequest.FromRequest(_aRequest);
           var emailinfo= await getSubscribtionUserInfoEmailAsync(_Srequest, infoemail);
            if (emailinfo.Result == null)
            {
                return SelectResponse<SubscriptionsUser>.CreateErrorResponse("404", "SubscriptionUser  Doesn't Exist ");
            }
            // Convert.ToInt32 narrows the stored count to int for the result object.
            int usercount = Convert.ToInt32(emailinfo.Result.SubscriptionUserCount);
            SubscriptionsUser data = new SubscriptionsUser();
            data.SubscriptionUserCount = usercount;
           return new SelectResponse<SubscriptionsUser>
            {
                Result = data
            };

        }
        /// <summary>
        /// Reads one user from the common database by UnibaseId. The request's existing filter is
        /// replaced rather than combined. The caller's IsCommonRequest value is restored before
        /// returning, but the new filter stays on the caller's request.
        /// </summary>
        public async Task<SelectResponse<User>> getcommonuser(SelectRequest srequest, string UnibaseId)
        {
            var exp = srequest.Filter();
            exp = Exp.Eq(User.Property.UnibaseId.ToString(), UnibaseId);
            srequest.Filter(exp);
            bool isCommon = srequest.IsCommonRequest;
            srequest.IsCommonRequest = true;
            SelectResponse<User> res = await GetSingleAsync<User>(srequest);
            srequest.IsCommonRequest = isCommon;
            return res;
        }
        /// <summary>
        /// Finds one subscription user by email. The email test is ANDed onto any filter already on
        /// the request, so filters set by the caller still narrow the match, and the request keeps
        /// the combined filter afterwards.
        /// </summary>
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoEmailAsync(SelectRequest request, string Email)
        {
            var exp = request.Filter(); 
            exp &= Exp.Eq(SubscriptionsUser.Property.Email.ToString(), Email);
            request.Filter(exp);
            SelectResponse<SubscriptionsUser> res = await GetSingleAsync<SubscriptionsUser>(request);
            return res;
        }
    
        /// <summary>
        /// Writes activecount into the activeusers column of every subscription user row whose
        /// email equals the email of the current tenant's common user. The tenant id comes from the
        /// caller's identity. The update runs under an admin identity for tenant 501, and the
        /// repository's response is returned as is.
        /// </summary>
        public async Task<ActionResponse> UpdateactiveusercountAsync(ActionRequest request, int activecount)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            long tenantId = srequest.Identity.TenantId;
            var exp = srequest.Filter();
            // As in getmaxcountDataAsync, this equality replaces any filter the request already
            // had.
            exp = Exp.Eq(Tenant.Property.ID.ToString(), tenantId);
            srequest.Filter(exp);
            bool isCommon = srequest.IsCommonRequest;
            srequest.IsCommonRequest = true; //Get tenant data from common database
            SelectResponse<Tenant> result = await GetSingleAsync<Tenant>(srequest);
            srequest.IsCommonRequest = isCommon;
            string unibaseid = result.Result.UnibaseId;
            var commoninfo=await getcommonuser(srequest, unibaseid);
            if (commoninfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("404", "common user doesn't exist");
            }
            string infoemail = commoninfo.Result.EmailAddress;
            srequest.IsCommonRequest = false;
            int tenant = 501;
            var _userManager = DependencyConfig.Resolve<IUserManager>();
            AppIdentity identity = await _userManager.GenerateAdminAuthenticationAsync(tenant);
            var _aRequest = new ActionRequest { Identity = identity };
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("activeusers", activecount);
            // Raw column and table names are used here, so they must match the database schema of
            // galmeliotransact_subscriptionsuser.
            Exp filter = Exp.Eq("email", infoemail);
            var Update = new Update("galmeliotransact_subscriptionsuser").Values(parameters).Where(filter);
            var ds = await _repository.ExecuteAsync(_aRequest, Update);
            return ds;
        }
        /// <summary>
        /// Returns up to 20 cities whose name matches term through Exp.Like. Each city becomes an
        /// Option with the city name as its first two arguments and the city id as the third. An
        /// empty term or the literal text 'undefined' adds no name condition, so the first page of
        /// 20 cities is listed.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "getcities", AppName = "transact", Description = "get cities Autocomplete", UniqueName = "galmeliotransact_subscriptions_citiesAutocomplete", MethodName = "getcities", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetcitiesAutoCompleteAsync(SelectRequest srequest, string term, string authtoken)
        {

            var exp = srequest.Filter();

            if (!string.IsNullOrEmpty(term) && term != "undefined")
                exp &= Exp.Like(Galmelio.CRM.Places.Infos.City.Property.CityName.ToString(), term);

            srequest.Filter(exp);

            // Paging starts at 0 with a size of 20, so 35 matching cities still yield only 20
            // options.
            srequest.SetPaging(0, 20);
            var list = await GetListAsync<Galmelio.CRM.Places.Infos.City>(srequest);
            List<Option> options = new List<Option>();
            if (list.Result.Count() > 0)
                options = list.Result.Select(obj => new Option(obj.CityName, obj.CityName, obj.CityId.ToString())).ToList();
            else
            {
                // With no match, one placeholder option with id '0' is returned, so TotalRecords
                // is 1 rather than 0.
                options.Add(new Option("No item found", "", "0"));
            }



            var responseResult = new SelectResponse<List<Option>>();
            responseResult.Result = options;
            // TotalRecords counts the options on this page, not all matching cities.
            responseResult.TotalRecords = options.Count;
            return responseResult;
        }
        /// <summary>
        /// Marks a subscription user as paid. It loads the entity by SubscriptionsUserId, sets
        /// PaymentStatus to true and saves it. It proceeds whenever
        /// getSubscribtionUserInfoByIdAsync returns a response object; otherwise it returns a 404
        /// error response.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "UpdateSubscriptionData", AppName = "transact", Description = "Delete particular record", UniqueName = "galmelio_transact_subscriptions_UpdateSubscriptionData", MethodName = "UpdateSubscriptionData", ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdateSubscriptionData(ActionRequest request, Galmelio.Transact.Subscriptions.Requests.SubscribtionUser obj)
        {
            long userid = Convert.ToInt64(obj.SubscriptionsUserId);
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var userinfo =await getSubscribtionUserInfoByIdAsync(srequest, userid);
            if (userinfo != null)
            {
                var dataentity = await _repository.GetAsync<SubscriptionUserEntities>(srequest, userid);
                dataentity.PaymentStatus = true;
                var data = await _repository.SaveAsync<SubscriptionUserEntities>(request, dataentity);
                return ActionResponse.CreateSuccessResponse("Subscription user data update is true", data);
            }
            return ActionResponse.CreateErrorResponse("404", "Subscription user data update is false");
        }
        /// <summary>
        /// Inserts or updates a galmeliotransact_subscriptionsuser row from a dictionary keyed by
        /// column name. An id of 0 means insert: the options and the __IsNewEntity/__Id entries
        /// mark a new identity row, so the database assigns the id. Any other id updates that row
        /// through the subscriptionsuserid primary key. Only the eight listed columns are written.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "updatesubscriptionsuser", AppName = "transact", Description = "upgradsubcriptionsinfo", UniqueName = "galmelio_transact_subscriptions_updatesubcribtionsuserinfo", MethodName = "upgradesubcriptionuserinfo", ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdatePlanSubscripuionUserInfoAsync(ActionRequest request, Galmelio.Transact.Subscriptions.Requests.SubscribtionUser obj)
        {
            EntityOptions options = new EntityOptions();
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (obj.SubscriptionsUserId == 0)
            {

                options.IsNewEntity = true;
                options.IsIdentity = true;
                dict.Add("__IsNewEntity", true);
                dict.Add("__Id", 0);
            }
            else
            {
                options.IsNewEntity = false;
                options.IsIdentity = true;
            }
            options.PkColumn = "subscriptionsuserid";
            options.Id = obj.SubscriptionsUserId;
            options.TableName = "galmeliotransact_subscriptionsuser";
            dict.Add("orderobject", obj.OrderObject);
            dict.Add("ordertoken",obj.OrderToken);
            dict.Add("orderid", obj.OrderId);
            dict.Add("tenureid", obj.TenureId);
            dict.Add("tenureperiod", obj.TenurePeriod);
            dict.Add("planid", obj.PlanId);
            dict.Add("totalamount", obj.TotalAmount);
            dict.Add("subscriptionusercount",obj.SubscriptionUserCount);
            // The repository result is wrapped in a success response without its status being
            // checked.
            var res = await _repository.SaveAsync(request, options, dict);
            return ActionResponse.CreateSuccessResponse("Subscription User Successfully", res);
        }
        /// <summary>
        /// Returns the single subscription user that matches both ContactNumber and Email, ANDed
        /// with any filter already on the request. The success response is built from ds.Result
        /// even when it is null, so no match still gives a success status with null data.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "GetSubscriptionInfodata", AppName = "transact", Description = "Get Subscription Info Details", UniqueName = "galmeliotransact_subscriptions_SubscriptionInfoDetails", MethodName = "GetSubscriptionInfodata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "phonenumber", ParamName2 = "emailaddress")]
        public async Task<SelectResponse<SubscriptionsUser>> GetSubscriptionInfodata(SelectRequest request, string ContactNumber, string Email)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(SubscriptionsUser.Property.ContactNumber.ToString(), ContactNumber);
            exp &= Exp.Eq(SubscriptionsUser.Property.Email.ToString(), Email);
            request.Filter(exp);
            var ds = await GetSingleAsync<SubscriptionsUser>(request);
            return SelectResponse<SubscriptionsUser>.CreateSuccessResponse("200",ds.Result,0);
        }
    }
}
