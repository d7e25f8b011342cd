/*
 * Serves the subscription sign-up flow: one-time codes, plan and bill-of-materials item lookups,
 * cart saving, password generation, the credentials e-mail, tenure lookups, and order and invoice
 * stage changes. Read methods take a SelectRequest, add equality conditions to its filter and pass
 * it to the base list or single query. Write methods open a transaction on the ActionRequest and
 * commit only when that transaction began locally, so a caller that already holds one keeps
 * control of the commit. Collaborating managers are resolved from DependencyConfig on each call
 * rather than held in fields.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Unibase.Configurations;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Udata = Unibase.Data;
using Unibase.Platform.Apps;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Security;
using Unibase.Security.Principal;
using Galmelio.Transact.Subscriptions.Infos;
using System.Net.Http.Headers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.DataSources.Attributes;
using System.Linq;
using Galmelio.Transact.Inventory.Managers;
using System.Text.Json;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        /// <summary>
        /// Returns a six-character code. In production, a random 0–999998 value is padded to six
        /// digits, and six non-zero random bytes each choose one of those digits by index b %
        /// (charArray.Length - 1). For a six-digit string that is b % 5, so byte 17 picks index 2,
        /// the third digit. Outside production it returns a fixed six-digit string, which keeps
        /// test runs predictable.
        /// </summary>
        [SelectMethod(ApiName = "generatedtoken", AppName = "transact", Description = "generatedtoken",
           UniqueName = "galmeliotransact_subscriptions_generatedtoken", MethodName = "generatedtoken",
            ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<StringBuilder> GetGeneratedTokenAsync()
        {
            if (ConfigurationRegistry.IsProductionEnvironment())
            {
                // GetInt32's upper bound is exclusive, and "D6" left-pads with zeros, so 42
                // becomes "000042".
                string Otp = RandomNumberGenerator.GetInt32(0, 999999).ToString("D6");

                char[] charArray = new char[44];

                // From here the array holds exactly the six OTP digits, so charArray.Length is 6
                // in the index below.
                charArray = Otp.ToCharArray();
                int size = 6;
                byte[] data = new byte[1];

                using (RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider())
                {
                    crypto.GetNonZeroBytes(data);
                    size = 6;
                    // The six bytes fetched here decide the result's length: one output character
                    // per byte.
                    data = new byte[size];
                    crypto.GetNonZeroBytes(data);
                }

                StringBuilder result = new StringBuilder(size);
                foreach (byte b in data)
                {
                    // GetNonZeroBytes keeps every byte in 1–255, and the modulo keeps the index
                    // within the array.
                    result.Append(charArray[b % (charArray.Length - 1)]);
                }
                return result;
            }
            else
            {
                string Otp = "123456";
                StringBuilder result = new StringBuilder(Otp);
                return result;
            }

        }

        /// <summary>
        /// method to validate otp
        /// </summary>
        /// <param name="request"></param>
        /// <param name="OtpId"></param>
        /// <param name="UserOtp"></param>
        /// <returns></returns>
        [ActionMethodAttribute
    (ApiName = "validateotpuser", AppName = "transact", Description = "validateotpuser", UniqueName = "galmelio_transact_subscriptions_validateuser", MethodName = "validateotpuser",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "otpid", ParamName2 = "userotp")]
        public async Task<ActionResponse> validateOtpAsync(ActionRequest request, long OtpId, string UserOtp)
        {
            // The OTP record is read under an AppIdentity built with an empty name and zero, not
            // under the caller's identity.
            var _userManager = DependencyConfig.Resolve<IUserManager>();
            var identity = new AppIdentity("", 0);

            // Reusing request.Transaction makes the lookup run inside any transaction the caller
            // already opened.
            var cmnSrequest = new SelectRequest(request.Transaction) { Identity = identity };


            var OtpInfo = await _userManager.GetOtpAsync(cmnSrequest, OtpId);
            // A missing OTP record returns before any expiry or decryption work.
            if (OtpInfo.Result == null) return ActionResponse.CreateErrorResponse("404", "Otp Info doesn't exists");

            var userOtp = UserOtp.Trim();

            // Elapsed time is measured against UtcNow, so OtpValidateDate is treated as a UTC
            // timestamp.
            var timedifference = (DateTime.UtcNow.Subtract(OtpInfo.Result.OtpValidateDate)).TotalSeconds;

            // The code is valid for 300 seconds. At 301 seconds elapsed the request is rejected,
            // and the user must ask for a new code.
            if (timedifference > 300) return ActionResponse.CreateErrorResponse("404", "Otp Expired, Please click on Resend to get new OTP");

            // The stored value is comma-separated and only its first segment is decrypted. A value
            // with no comma is used whole, because Split then returns one element.
            var OtpString = (OtpInfo.Result.EncrytedOtp.Split(','));

            var keyProvider = DependencyConfig.Resolve<ITokenHelper>();
            var otp = await keyProvider.DecryptAsync(OtpString[0]);

            // The comparison is an exact, case-sensitive string match. Only the user's input was
            // trimmed, so the decrypted value must match the trimmed input as it is.
            if (otp == userOtp)
            {
                var verifyOtp = true;
                return ActionResponse.CreateSuccessResponse("Otp Verified", verifyOtp);
            }
            else
                return ActionResponse.CreateErrorResponse("404", "Please enter valid otp");

        }

        /// <summary>
        /// method to get the item details based on itemtype
        /// </summary>
        /// <param name="request"></param>
        /// <param name="SubscriptionItemType"></param>
        /// <returns></returns>
        [SelectMethodAttribute(ApiName = "getplanitemsdata", AppName = "transact", Description = "getplanitemsdata",
           UniqueName = "galmeliotransact_subscriptions_getplanitems_data", MethodName = "getplanitemsdata",
            ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "subscriptionitemtype")]
        public async Task<SelectResponse<List<Item>>> GetPlanItemsAsync(SelectRequest request, long SubscriptionItemType)
        {
            // Keeps items whose KEY50 equals the requested type and whose KEY20 equals 1. The
            // expression is built fresh rather than started from request.Filter(), unlike the
            // other lookups in this class.
            Exp exp = Exp.Eq(Item.Property.KEY50.ToString(), SubscriptionItemType);
            exp &= Exp.Eq(Item.Property.KEY20.ToString(), 1);
            request.Filter(exp);
            var ItmInfo = await base.GetListAsync<Item>(request);

            return ItmInfo;
        }

        /// <summary>
        /// method to save registred user items
        /// </summary>
        /// <param name="request"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [ActionMethodAttribute
  (ApiName = "savecartitemsdatadata", AppName = "transact", Description = "savecartitemsdatadata", UniqueName = "galmelio_transact_subscriptions_savecartitemsdatadata", MethodName = "savecartitemsdatadata",
  ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse<SubscriptionCartItems>> SaveCartItemsDataAsync(ActionRequest request, List<Requests.SubscriptionCartItems> obj)
        {
            // An empty list never enters the loop and returns null.
            ActionResponse<SubscriptionCartItems> result = null;
            foreach (var item in obj)
            {
                // Each incoming item is copied field by field into a new request object and saved
                // on its own. Each save runs through SaveCartItemAsync's own transaction handling.
                var ObjReq = new Requests.SubscriptionCartItems
                {
                    ItemId = item.ItemId,
                    RegisterMail = item.RegisterMail,
                    RegisterToken = item.RegisterToken,
                    IsMail = item.IsMail


                };
                result = await SaveCartItemAsync(request, ObjReq);
            }
            // Only the response for the last item is returned. Responses for earlier items are
            // overwritten in the loop.
            return result;
        }

        /// <summary>
        /// method to save registered user items
        /// </summary>
        /// <param name="request"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<ActionResponse<SubscriptionCartItems>> SaveCartItemAsync(ActionRequest request, Requests.SubscriptionCartItems obj)
        {
            // If the caller already holds a transaction, StartedLocal is false and the commit
            // below is left to that caller.
            using var requestTrans = await request.BeginTransactionAsync();

            // __IsNewEntity = true makes the repository insert a new row rather than update an
            // existing one.
            Entities.SubscriptionCartItems entity = new Entities.SubscriptionCartItems { __IsNewEntity = true };
            entity.RegisterMail = obj.RegisterMail;
            entity.RegisterToken = obj.RegisterToken;
            entity.ItemId = obj.ItemId;
            entity.IsMail = obj.IsMail;
            var eentity = await _repository.SaveAsync(request, entity);
            // The commit happens before the response is built. A row saved here stays committed
            // even if the id check below reports failure.
            if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
            // The returned info is copied from the entity instance that was passed to SaveAsync,
            // including CartItemId.
            Infos.SubscriptionCartItems CartitemInfo = new Infos.SubscriptionCartItems();
            CartitemInfo.CartItemId = entity.CartItemId;
            CartitemInfo.ItemId = entity.ItemId;
            CartitemInfo.RegisterMail = entity.RegisterMail;
            CartitemInfo.RegisterToken = entity.RegisterToken;
            CartitemInfo.IsMail = entity.IsMail;
            // Success is judged only on whether the saved result carries a non-zero __Id.
            if (eentity.Result.__Id != 0)
            {
                return ActionResponse<SubscriptionCartItems>.CreateSuccessResponse("Cart Item Saved Successfully", CartitemInfo);
            }
            else
            {
                return ActionResponse<SubscriptionCartItems>.CreateErrorResponse("1", "Cart Item updated failed");
            }

        }
        /// <summary>
        /// method to get cart items
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="mail"></param>
        /// <returns></returns>
        [SelectMethodAttribute(ApiName = "getitemsbymail", AppName = "transact", Description = "getitemsbymail",
   UniqueName = "galmeliotransact_subscriptions_getitemsbymail", MethodName = "getitemsbymail",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "mail")]
        public async Task<SelectResponse<SubscriptionCartItems>> GetItemsbyMailAsync(SelectRequest srequest, string mail)
        {
            // The mail condition is ANDed onto whatever filter the caller already set.
            // GetSingleAsync then returns one matching cart row.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(SubscriptionCartItems.Property.RegisterMail.ToString(), mail);
            srequest.Filter(exp);
            var Iteminfo = await base.GetSingleAsync<SubscriptionCartItems>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// method to get bom item info based on parent item id
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ParentItemId"></param>
        /// <returns></returns>
        [SelectMethodAttribute
   (ApiName = "getbomitemsinfo", AppName = "transact", Description = "getbomItemsinfo",
   UniqueName = "galmeliotransact_subscriptions_getbomitems", MethodName = "getbomitemsinfo",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "parentitemid")]
        public async Task<SelectResponse<List<ItemBoM>>> GetItemBoMByParentItemIdAsync(SelectRequest request, long ParentItemId)
        {
            // Adds the parent item condition to the existing filter, so callers can still narrow
            // or page the BoM list.
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemBoM.Property.ParentItemId.ToString(), ParentItemId);
            request.Filter(exp);
            return await base.GetListAsync<ItemBoM>(request);
        }
        /// <summary>
        /// Builds a 10-character password. Each character is drawn independently from a
        /// 70-character set: 10 digits, 26 lowercase letters, 26 uppercase letters and 8 symbols.
        /// RandomNumberGenerator.GetInt32(chars.Length) gives a uniform index from 0 to 69. The
        /// result is returned as the response's data string.
        /// </summary>
        [ActionMethodAttribute
   (ApiName = "getgeneratedpassword", AppName = "transact", Description = "getgeneratedpassword", UniqueName = "galmelio_transact_subscriptions_getgeneratedpassword", MethodName = "getgeneratedpassword",
   ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse<string>> GetGeneratedPassWordAsync(ActionRequest request)
        {
            int length = 10;
            StringBuilder sb = new StringBuilder();
            var chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*";
            for (int i = 0; i < length; i++)
            {
                var index = RandomNumberGenerator.GetInt32(chars.Length);
                sb.Append(chars[index]);
            }

            // url is the same StringBuilder as sb, not a copy. ToString yields the generated
            // characters.
            StringBuilder url = sb;
            return ActionResponse<string>.CreateSuccessResponse(url.ToString());

        }

        /// <summary>
        /// method to send email and password to registered user to login
        /// </summary>
        /// <param name="request"></param>
        /// <param name="toemail"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [ActionMethodAttribute
   (ApiName = "sendemailandpasswordtoregisteruser", AppName = "transact", Description = "sendemailandpasswordtoregisteruser", UniqueName = "galmelio_transact_subscriptions_sendemailandpasswordtoregisteruser", MethodName = "sendemailandpasswordtoregisteruser",
   ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "toemail", ParamName2 = "password", ParamName3 = "loginurl", ParamName4 = "username")]
        public async Task<ActionResponse> SendEmailandPassWordtoRegisterUserAsync(ActionRequest request, string toemail, string password, string LogInUrl, string UserName)
        {
            // The recipient address is also shown to the user as their login name.
            ActionResponse response = new ActionResponse();
            var userId = toemail;

            // The user name, login URL, address and password are inserted into the HTML as given,
            // with no encoding. ToString on a null argument throws before any mail is sent.
            var htmlString = "<html><body>" +
       "<p>Dear " + UserName.ToString() + ",</p>" +
       "<p>Welcome to GalmeLio! We are thrilled to have you as our valued customer and thank you for choosing our product.</p>" +
       "<p>As you are aware, GalmeLio is a powerful business management software that can streamline your operations and help you grow your business. We are confident that you will find our product user-friendly, efficient and highly customizable to meet your unique business requirements.</p>" +
       "<p>To access your GalmeLio account, please find your login credentials below:</p>" +
       "<div>Log In URL: <a href=" + LogInUrl.ToString() + " target='blank'>" + LogInUrl.ToString() + "</a></div>" +
       "<div>User Name: " + userId.ToString() + "</div>" +
       "<div>Password: " + password.ToString() + "</div>" +
       "<p>Please make sure to keep your login credentials secure and confidential.</p>" +
       "<p>We are always here to assist you with any queries or concerns you may have. Please do not hesitate to contact us at : support@galmelio.com.</p>" +
       "<p>Thank you once again for choosing GalmeLio. We look forward to a long and successful business relationship.</p>" +
       "</body></html>";
            var body = htmlString;

            // The setting is expected to hold Base64 text that decodes to "login:password". If it
            // is missing or empty, the method returns the 404 error below.
            var mailsetting = ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];

            if (!string.IsNullOrEmpty(mailsetting))
            {
                // The decoded text is split on ':'. Only the first two parts are used, as the SMTP
                // login and password, and the login also serves as the sender address. Text with
                // no ':' leaves credentials with one element and throws on credentials[1].
                mailsetting = Encoding.UTF8.GetString(Convert.FromBase64String(mailsetting));
                string[] credentials = mailsetting.Split(':');
                string Encryptedemail = credentials[0];
                string Encryptedpwd = credentials[1];
                // Host, port, default-credentials and SSL flags all come from configuration.
                // int.Parse and bool.Parse throw if any of these keys is absent or malformed.
                var smtp = new System.Net.Mail.SmtpClient(ConfigurationRegistry.Configuration["DefaultEmailSettings:smtpclient"])
                {
                    Port = int.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:port"]),
                    UseDefaultCredentials = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:defaultcredentials"]),
                    EnableSsl = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:enablessl"])
                };
                // Setting Credentials after UseDefaultCredentials means the decoded login and
                // password are the ones sent to the server.
                smtp.Credentials = new System.Net.NetworkCredential(Encryptedemail, Encryptedpwd);

                response = await EmailHelper.SendAsync(smtp, toemail, "Registration Mail", body, null, Encryptedemail);
                // A failed send keeps the helper's code and message. On success, the helper's
                // message is returned with the response's ToString text as data.
                if (response.Status == ResponseStatus.Failed)
                {
                    return ActionResponse.CreateErrorResponse(response.Code, response.Message);

                }
                return ActionResponse.CreateSuccessResponse(response.Message, response.ToString());
            }
            else
            {
                return ActionResponse.CreateErrorResponse("404", "Default EmailSetting Not found");
            }

        }

        /// <summary>
        /// method to get all tenures
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ItemId"></param>
        /// <returns></returns>
        [SelectMethodAttribute
   (ApiName = "gettenuresbyitemid", AppName = "transact", Description = "get Tenures",
   UniqueName = "galmeliotransact_subscriptions_gettenuresbyitemid", MethodName = "gettenuresbyitemid",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid")]
        public async Task<SelectResponse<List<SubscriptionTenures>>> GetTenuresAsync(SelectRequest request, long ItemId)
        {
            // Returns every tenure row for the item, on top of any filter already on the request.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionTenures.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);
            return await base.GetListAsync<SubscriptionTenures>(request);
        }

        /// <summary>
        /// method to get tenure based on item id and tenure id
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ItemId"></param>
        /// <param name="Tenure"></param>
        /// <returns></returns>
        [SelectMethodAttribute
 (ApiName = "gettenuredetails", AppName = "transact", Description = "Get Tenure", UniqueName = "galmeliotransact_subscriptions_gettenurefromitemidtenureid", MethodName = "gettenurefromitemidtenureid",
  ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenure")]
        public async Task<SelectResponse<SubscriptionTenures>> GetTenureAsync(SelectRequest request, long ItemId, int Tenure)
        {
            // Matches both item and tenure number, so for item 12 with tenure 6 the query needs
            // ItemId = 12 AND Tenure = 6. GetSingleAsync then returns one row.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionTenures.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(SubscriptionTenures.Property.Tenure.ToString(), Tenure);
            request.Filter(exp);
            return await base.GetSingleAsync<SubscriptionTenures>(request);
        }

        /// <summary>
        /// method to change order stage
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderid"></param>
        /// <param name="OrderStatusId"></param>
        /// <returns></returns>
        [ActionMethodAttribute
   (ApiName = "updateorderstage", AppName = "transact", Description = "updatestageapprovaltoactive",
   UniqueName = "galmelio_transact_subscriptions_updatestage", MethodName = "updateorderstage",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid", ParamName2 = "orderstatusid")]
        public async Task<ActionResponse> ChangeOrderStageAsync(ActionRequest request, long orderid, int OrderStatusId)
        {
            // The reads below and the update share this transaction. On the error branches the
            // method returns without reaching the commit.
            using var requestTrans = await request.BeginTransactionAsync();
            // The select request reuses the action's transaction and identity, so the order and
            // stage reads see the same state the update will change.
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            #region Services
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var stageManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            #endregion

            var OrderInfo = await orderManager.GetOrderAsync(srequest, orderid);
            if (OrderInfo.Result != null)
            {
                // The stage is resolved from the order's installed app and the requested status.
                // GetFirstStageAsync's name suggests the first of several possible stages is
                // taken.
                var stageInfo = await stageManager.GetFirstStageAsync(srequest, OrderInfo.Result.InstalledAppId, OrderStatusId);

                if (stageInfo?.Result != null)
                {
                    long stageid = stageInfo.Result.StageId;

                    // A raw SQL update writes the table directly, setting stageid and
                    // orderstatusid together for the one order. It goes through _repository rather
                    // than the order manager's save path.
                    Update select = new Update("galmeliotransact_orders")
                      .Value("stageid", stageid)
                      .Value("orderstatusid", OrderStatusId)
                      .Where(Exp.Eq("OrderId", OrderInfo.Result.OrderId));
                    var ds = await _repository.ExecuteAsync(request, select);
                    // The commit runs only when this method began the transaction. Otherwise the
                    // caller's commit makes the change durable.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse.CreateSuccessResponse("Stage Updated Successfully");
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("", "Stage does not exist");
                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse("", "Order does not exist");
            }

        }

        /// <summary>
        /// update invoice stage based on versionguid
        /// </summary>
        /// <param name="request"></param>
        /// <param name="VersionGuid"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [ActionMethodAttribute
   (ApiName = "updateinvoicestage", AppName = "transact", Description = "updateinvoicestage",
      UniqueName = "galmelio_transact_subscriptions_updateinvoicestage", MethodName = "updateinvoicestage",
    ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "versionguid", ParamName2 = "orderid")]
        public async Task<ActionResponse> UpdateInvoiceStageAsync(ActionRequest request, string VersionGuid, long orderId)
        {
            // Invoice confirmation is asked never to generate a wallet. The invoice is identified
            // only by VersionGuid.
            bool IsGenerateWallet = false;
            var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();


            var reuslt = await invoiceManager.ConfirmInvoiceAsync(request, VersionGuid, IsGenerateWallet);

            // A failed confirmation passes the invoice manager's own code and message back to the
            // caller.
            if (reuslt.Status == ResponseStatus.Failed)
            {
                return ActionResponse.CreateErrorResponse(reuslt.Code, reuslt.Message);

            }
            return ActionResponse.CreateSuccessResponse(reuslt.Code, "Invoice confirmed successfully.");


        }

        /// <summary>
        /// method to get organization info
        /// </summary>
        /// <param name="request"></param>
        /// <param name="OrgName"></param>
        /// <returns></returns>
        [SelectMethodAttribute(ApiName = "getorganizationinfo", AppName = "transact", Description = "getorganizationinfo",
           UniqueName = "galmelio_transact_subscriptions_getorganizationinfo", MethodName = "getorganizationinfo",
            ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 ="orgname")]
        public async Task<SelectResponse<List<Item>>> GetOrganizationInfoAsync(SelectRequest request,string OrgName)
        {
            // Delegates to GetPlanItemsAsync with item type 1. OrgName plays no part in the query.
            int SubscriptionItemType = 1;
            var iteminfo = await GetPlanItemsAsync(request, SubscriptionItemType);
            var RData = iteminfo.Result;
            // Only Result is copied into a new response, so status, code or message set by the
            // inner call are not carried over.
            var Response = new SelectResponse<List<Item>>() { Result = RData };
            return Response;
        }

        /// <summary>
        /// method to get org id by org name
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orgnizationname"></param>
        /// <returns></returns>
        [SelectMethodAttribute(ApiName = "getorganizationidbyname", AppName = "transact", Description = "getorganizationidbyname",
           UniqueName = "galmelio_transact_subscriptions_getorganizationidbyname", MethodName = "getorganizationidbyname",
            ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 ="orgnizationname")]
        public async Task<SelectResponse<string>> GetOrganizationIdByNameAsync(SelectRequest request,string orgnizationname)
        {
            // Holds the organization id as text once a match is found.
            string? OrganizationId="";

            #region Services
            var contactManager = DependencyConfig.Resolve<IOrganizationManager>();
            #endregion

            // The organization is looked up by exact name through the contacts organization
            // manager.
            var ResultData = await contactManager.GetOrganizationByOrganizationNameAsync(request, orgnizationname);
            if (ResultData.Result != null)
            {
                OrganizationId = ResultData.Result.OrganizationId.ToString();
                var Response = new SelectResponse<string>() { Result = OrganizationId };
                return Response;
            }
            else
            {
                // When no organization matches, the response is returned with Result left unset,
                // not an empty string.
                var Response = new SelectResponse<string>();
                return Response;
            }

        }

        /// <summary>
        /// method to get subscriotion payment details based on subscriptions id
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="SubscriptionOrderId"></param>
        /// <returns></returns>
        public async Task<SelectResponse<List<SubscriptionPaymentDetails>>> GetSubscripuionPaymentListBysubscriptionsIdAsync(SelectRequest srequest, long SubscriptionOrderId)
        {
            // Returns every payment row linked to the subscription order, ANDed onto the caller's
            // filter.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(SubscriptionPaymentDetails.Property.SubscriptionOrderId.ToString(), SubscriptionOrderId);
            srequest.Filter(exp);
            var Iteminfo = await base.GetListAsync<SubscriptionPaymentDetails>(srequest);
            return Iteminfo;
        }
        /// <summary>
        /// Uses the same filter as the list version but returns a single payment row for the
        /// subscription order.
        /// </summary>
        public async Task<SelectResponse<SubscriptionPaymentDetails>> GetSubscripuionPaymentBysubscriptionsIdAsync(SelectRequest srequest, long SubscriptionOrderId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(SubscriptionPaymentDetails.Property.SubscriptionOrderId.ToString(), SubscriptionOrderId);
            srequest.Filter(exp);
            var Iteminfo = await base.GetSingleAsync<SubscriptionPaymentDetails>(srequest);
            return Iteminfo;
        }


    }
}
