/*
 * Serves subscription lookups and writes for the partial SubscriptionManager: single-row and list
 * queries over items, orders and payment records, a flattened view of a plan's offer payouts,
 * saves that create or reuse an organization's subscription order along with its payment record,
 * and delivery of a registration OTP by mail or SMS. The select methods narrow a SelectRequest
 * with equality filters and return the repository's single or list result. Both save methods first
 * look up the organization's order through GetSubscripuionOrderDataAsync and branch on whether one
 * is found. They commit only a transaction they opened themselves. The OTP path stores an
 * encrypted copy of the code before sending the plain one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Security;
using Unibase.Security.Principal;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Sms.Requests;

using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;

using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Entities;
using Galmelio.Transact.Subscriptions.Requests;
using Unibase.Platform.DataSources.Attributes;
using System.Linq.Expressions;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        #region  Select Partial Methods

        /// <summary>
        /// Returns the single Item whose ItemId matches, keeping any filter the caller already set
        /// on the request.
        /// </summary>
        [SelectMethod(ApiName = "getlobbyitem", AppName = "transact", Description = "getlobbyitem", UniqueName = "galmeliotransact_subscriptions_getlobbyitem", MethodName = "getlobbyitem", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid")]
        public async Task<SelectResponse<Galmelio.Transact.Inventory.Infos.Item>> GetLoBByItemAsync(SelectRequest srequest, long itemid)
        {
            // Filter() returns the current expression and Filter(exp) stores the combined one, so
            // the equality is ANDed onto the caller's conditions instead of replacing them.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.ItemId.ToString(), itemid);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<Galmelio.Transact.Inventory.Infos.Item>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// Records an order and a payment for an organization. With no stored order, the order
        /// entity built below is saved and a payment is linked to its new id. With a stored order
        /// on the same plan item and tenure, the subscriptions user row gets the new order id and
        /// token, and the payment links to the stored order. With a different plan or tenure, the
        /// update call receives SubscriptionOrderId 0 and the payment links to the order id that
        /// call returns.
        /// </summary>
        [ActionMethod(ApiName = "savesubscripuionorderdata", AppName = "transact", Description = "savesubscripuionorderdata", UniqueName = "galmelio_transact_subscriptions_savesubscripuionorderdata", MethodName = "savesubscripuionorderdata", ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails>> SaveSubscripuionOrderDataAsync(ActionRequest request, Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails obj)
        {
            // Joins an outer transaction when one is open; the commit at the end runs only when
            // this call started it, so a nested call leaves the commit to its caller.
            using var requestTrans = await request.BeginTransactionAsync("SaveSubscripuionOrderDataAsync", "/opt/galmelio/galmelio/transact.subscriptions/Transact.Subscriptions/Managers/SubscriptionManager.Async.cs", 2267);
            // Lookups read through the same transaction as the writes, so rows saved earlier in it
            // are visible to them.
            var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // Marked as new so SaveAsync inserts it; it is saved only when the organization has no
            // order yet.
            var entity = new Galmelio.Transact.Subscriptions.Entities.SubscriptionOrderDetails { __IsNewEntity = true };
            var updateOrderInfo = new ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails>();
            entity.BranchId = obj.BranchId;
            entity.OrganizationId = obj.OrganizationId;
            entity.PlanItemId = obj.PlanItemId;
            entity.BizOrderId = obj.PaymentDetails.BizOrderId;
            entity.SubscriptionsUserId = obj.SubscriptionsUserId;
            // GetSingleAsync gives the organization's order row, or a null Result when none
            // matches, and that null decides every branch below.
            var orgdata = await GetSubscripuionOrderDataAsync(rrequest, obj.OrganizationId);
            if (orgdata.Result != null)
            {
                // Carries the stored order id and the stored SubscriptionsUserId rather than the
                // caller's, so the update targets the rows already on record.
                Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails subOrderReq = new Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails
                {
                    BranchId = obj.BranchId,
                    OrganizationId = obj.OrganizationId,
                    PlanItemId = obj.PlanItemId,
                    BizOrderId = obj.PaymentDetails.BizOrderId,
                    SubscriptionOrderId = orgdata.Result.SubscriptionOrderId,
                    TenureId = obj.TenureId,
                    TenurePeriod = obj.TenurePeriod,
                    SubscriptionsUserId = orgdata.Result.SubscriptionsUserId,
                };
                // Example: a stored PlanItemId 7 and TenureId 2 against a request for 7 and 2
                // takes this branch; a request for 7 and 3 takes the else branch.
                if (obj.PlanItemId == orgdata.Result.PlanItemId && obj.TenureId == orgdata.Result.TenureId)
                {
                    // Writes the payment order id and token onto the subscriptions user row tied
                    // to the stored order.
                    var paymentupdate = new Unibase.Data.Sql.Update("galmeliotransact_subscriptionsuser")
                    .Value("orderid", obj.PaymentDetails.OrderId)
                    .Value("ordertoken", obj.PaymentDetails.OrderToken)
                    .Where(Exp.Eq("subscriptionsuserid", orgdata.Result.SubscriptionsUserId));
                    var ds = await _repository.ExecuteAsync(request, paymentupdate);
                    // The order update runs only when the execute call returned a result;
                    // otherwise updateOrderInfo stays the empty response created above.
                    if (ds.Result != null)
                    {
                        updateOrderInfo = await SaveSubscripuionOrderDataUpdateAsync(request, subOrderReq);
                    }
                }
                else
                {
                    // Zeroing the id is the only change from the same-plan case; the
                    // SubscriptionOrderId in the returned response is read again below to link the
                    // payment.
                    subOrderReq.SubscriptionOrderId = 0;
                    updateOrderInfo = await SaveSubscripuionOrderDataUpdateAsync(request, subOrderReq);
                }
            }
            // Tested again after the update block; the save here happens only for an organization
            // that had no order at lookup time.
            if (orgdata.Result == null)
            {
                var response = await _repository.SaveAsync(request, entity);
                var entity2 = new Galmelio.Transact.Subscriptions.Entities.SubscriptionPaymentDetails { __IsNewEntity = true };
                // __Id of the saved order is the key the new payment row points at, so the order
                // save must complete first.
                entity2.SubscriptionOrderId = response.Result.__Id;
                entity2.OrderId = obj.PaymentDetails.OrderId;
                entity2.OrderToken = obj.PaymentDetails.OrderToken;
                entity2.InvoiceId = obj.PaymentDetails.InvoiceId;
                entity2.RefDate = obj.PaymentDetails.RefDate;
                entity2.BizOrderId = obj.PaymentDetails.BizOrderId;
                entity2.TenureId = obj.PaymentDetails.TenureId;
                entity2.TotalAmount = obj.PaymentDetails.TotalAmount;
                var response2 = await _repository.SaveAsync(request, entity2);
            }
            else
            {
                // The payment entity is new in both branches, so each call inserts a payment row
                // and earlier payments for the same order stay in place.
                var entity2 = new Galmelio.Transact.Subscriptions.Entities.SubscriptionPaymentDetails { __IsNewEntity = true };
                if (obj.PlanItemId == orgdata.Result.PlanItemId && obj.TenureId == orgdata.Result.TenureId)
                {
                    entity2.SubscriptionOrderId = orgdata.Result.SubscriptionOrderId;
                }
                else
                {
                    // Relies on updateOrderInfo.Result from the else branch above, because a
                    // plan-or-tenure mismatch here is the same condition that ran that branch.
                    entity2.SubscriptionOrderId = updateOrderInfo.Result.SubscriptionOrderId;

                }
                entity2.OrderId = obj.PaymentDetails.OrderId;
                entity2.OrderToken = obj.PaymentDetails.OrderToken;
                entity2.InvoiceId = obj.PaymentDetails.InvoiceId;
                entity2.RefDate = obj.PaymentDetails.RefDate;
                entity2.BizOrderId = obj.PaymentDetails.BizOrderId;
                entity2.TenureId = obj.PaymentDetails.TenureId;
                entity2.TotalAmount = obj.PaymentDetails.TotalAmount;
                var response3 = await _repository.SaveAsync(request, entity2);
            }
            // Returns a fixed success message; the saved order and payment are not returned in the
            // response.
            if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveSubscripuionOrderDataAsync", "/opt/galmelio/galmelio/transact.subscriptions/Transact.Subscriptions/Managers/SubscriptionManager.Async.cs", 2359);
            return ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails>.CreateSuccessResponse("Subscription Order Successfully");
        }

        /// <summary>
        /// Inserts or updates one payment record keyed by obj.OrderId. A first payment for an order
        /// is attached to the organization's stored order. A repeat call with the same OrderId
        /// loads the stored row and overwrites its payment fields.
        /// </summary>
        [ActionMethod(ApiName = "savesubscriptionpaymentdata", AppName = "transact", Description = "savesubscriptionpaymentdata", UniqueName = "galmelio_transact_subscriptions_savesubscriptionpaymentdata", MethodName = "savesubscripuionpaymentdata", ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails>> SaveSubscriptionPaymentDataAsync(ActionRequest request, Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails obj)
        {
            using var requestTrans = await request.BeginTransactionAsync("SaveSubscriptionPaymentDataAsync", "/opt/galmelio/galmelio/transact.subscriptions/Transact.Subscriptions/Managers/SubscriptionManager.Async.cs", 2374);
            var entity = new Galmelio.Transact.Subscriptions.Entities.SubscriptionPaymentDetails();
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // The lookup key is obj.OrderId, while the values written below come from
            // obj.PaymentDetails.
            var OrderInfo = await GetSubscribtionsPaymentsByOrderIdAsync(srequest, obj.OrderId);
            if (OrderInfo.Result == null)
            {
                entity.__IsNewEntity = true;
                // An order for the organization must already exist on this path, because its
                // Result is read without a null check.
                var subOrderDetails = await GetSubscripuionOrderDataAsync(srequest, obj.OrganizationId);
                entity.SubscriptionOrderId = subOrderDetails.Result.SubscriptionOrderId;
            }
            else
            {
                // Loads the stored entity by its SubscriptionPaymentId so SaveAsync updates that
                // row instead of inserting a second one.
                entity = await _repository.GetAsync<Galmelio.Transact.Subscriptions.Entities.SubscriptionPaymentDetails>(srequest, OrderInfo.Result.SubscriptionPaymentId);
                entity.__IsNewEntity = false;
            }
            // Both branches converge here, so new and updated rows receive the same set of payment
            // fields.
            entity.OrderId = obj.PaymentDetails.OrderId;
            entity.OrderToken = obj.PaymentDetails.OrderToken;
            entity.InvoiceId = obj.PaymentDetails.InvoiceId;
            entity.RefDate = obj.PaymentDetails.RefDate;
            entity.BizOrderId = obj.PaymentDetails.BizOrderId;
            entity.TenureId = obj.PaymentDetails.TenureId;
            entity.TotalAmount = obj.PaymentDetails.TotalAmount;
            var result = await _repository.SaveAsync(request, entity);
            if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveSubscriptionPaymentDataAsync", "/opt/galmelio/galmelio/transact.subscriptions/Transact.Subscriptions/Managers/SubscriptionManager.Async.cs", 2405);
            return ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails>.CreateSuccessResponse("Subscription Payment Saved Successfully");
        }

        /// <summary>
        /// Returns the single SubcriptionsPaymentData row for an OrderId, ANDed with any filter
        /// already on the request.
        /// </summary>
        [SelectMethod(ApiName = "getsubscripuionpaymentinfo", AppName = "transact", Description = "getsubscripuionpaymentinfo", UniqueName = "galmeliotransact_subscriptions_getsubscripuionpaymentinfo", MethodName = "getsubscripuionpaymentinfo", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid")]
        public async Task<SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubcriptionsPaymentData>> GetPaymentGetWayDeatilsByOrderIdAsync(SelectRequest srequest, string OrderId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Subscriptions.Infos.SubcriptionsPaymentData.Property.OrderId.ToString(), OrderId);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<Galmelio.Transact.Subscriptions.Infos.SubcriptionsPaymentData>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// Performs the same OrderId lookup as above but reads the SubscriptionPaymentDetails info
        /// type.
        /// </summary>
        [SelectMethod(ApiName = "getsubscripuionpaymentdata", AppName = "transact", Description = "getsubscripuionpaymentdata", UniqueName = "galmeliotransact_subscriptions_getsubscripuionpaymentdata", MethodName = "getsubscripuionpaymentdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid")]
        public async Task<SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails>> GetSubscripuionPaymentDataAsync(SelectRequest srequest, string OrderId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails.Property.OrderId.ToString(), OrderId);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// Returns matching items as a list, restricted to rows whose IsActive is 1. Unlike the
        /// other selects, it passes a fresh expression to Filter, so any filter already on the
        /// request is replaced rather than extended.
        /// </summary>
        [SelectMethod(ApiName = "getplanitemsbyid", AppName = "transact", Description = "getplanitems", UniqueName = "galmelio_transact_subscriptions_getplanitemsbyid", MethodName = "getplanitemsbyid", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>>> GetPlanItemsByIdAsynce(SelectRequest request, long ItemId)
        {
            var exp = Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.IsActive.ToString(), 1);
            request.Filter(exp);
            var ItemInfo = await GetListAsync<Galmelio.Transact.Inventory.Infos.Item>(request);
            return ItemInfo;
        }

        /// <summary>
        /// Returns the order row for an organization. Both save methods use it to choose between
        /// inserting and reusing an order, and a null Result means none exists.
        /// </summary>
        [SelectMethod(ApiName = "getsubscripuionorderdata", AppName = "transact", Description = "getsubscripuionorderdata", UniqueName = "galmeliotransact_subscriptions_getsubscripuionorderdata", MethodName = "getsubscripuionorderdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "organizationid")]
        public async Task<SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails>> GetSubscripuionOrderDataAsync(SelectRequest srequest, long OrganizationId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails.Property.OrganizationId.ToString(), OrganizationId);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// Flattens the payout entries of every plan volume for the item into one list. Example:
        /// two plan volumes holding three and two payouts give a list of five; no plan volumes give
        /// an empty list.
        /// </summary>
        [SelectMethod(ApiName = "getofferitems", AppName = "transact", Description = "getaddonsitems", UniqueName = "galmeliotransact_subscriptions_getofferitems", MethodName = "getofferitems", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Offers.Infos.ItemVolumePayout>>> GetOfferItemsAsync(SelectRequest request, long itemid)
        {
            List<Galmelio.Transact.Offers.Infos.ItemVolumePayout> list = new List<Galmelio.Transact.Offers.Infos.ItemVolumePayout>();
            var focinfo = await GetFocOfferItemsAsync(request, itemid);
            for (int i = 0; i < focinfo.Result.Count; i++)
            {
                foreach (var ItemVolumePayoutsitem in focinfo.Result[i].ItemVolumePayouts)
                {
                    // Copies only the listed fields into a new object, so the returned entries
                    // carry no other properties of the source payouts.
                    var planVolume = new Galmelio.Transact.Offers.Infos.ItemVolumePayout
                    {
                        ItemId = ItemVolumePayoutsitem.ItemId,
                        ItemName = ItemVolumePayoutsitem.ItemName,
                        SalesPrice = ItemVolumePayoutsitem.SalesPrice,
                        Discount = ItemVolumePayoutsitem.Discount,
                        Recur = ItemVolumePayoutsitem.Recur,
                        Quantity = ItemVolumePayoutsitem.Quantity,
                        SKU = ItemVolumePayoutsitem.SKU,
                    };
                    list.Add(planVolume);
                }
            }
            // The response is built here instead of coming from a repository call; only Result is
            // set.
            SelectResponse<List<Galmelio.Transact.Offers.Infos.ItemVolumePayout>> incentivecalcs = new SelectResponse<List<Galmelio.Transact.Offers.Infos.ItemVolumePayout>>();
            incentivecalcs.Result = list;
            return incentivecalcs;
        }

        /// <summary>
        /// Resolves the offer manager on each call, finds the plan bound to the item, then fetches
        /// all incentives for that plan's PlanId. A plan must exist for the item, since
        /// planinfo.Result is read directly.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Offers.Infos.PlanVolume>>> GetFocOfferItemsAsync(SelectRequest request, long itemid)
        {
            Galmelio.Transact.Offers.Managers.IOfferManager _offerManager = DependencyConfig.Resolve<Galmelio.Transact.Offers.Managers.IOfferManager>();
            var planinfo = await _offerManager.GetPlanByItemIdAsync(request, itemid);
            var PlanIncentivesList = await _offerManager.GetAllPlanIncentivesAsync(request, planinfo.Result.PlanId);
            return PlanIncentivesList;
        }

        #endregion
        #region  Action Partial Methods

        /// <summary>
        /// Sends a registration OTP to toemail by mail when ismail is true; otherwise it treats
        /// toemail as a phone number and sends the OTP by SMS. The OTP is encrypted and saved
        /// before any sending, so a failed save stops the method before a message goes out. Mail
        /// success returns the send result's message; SMS success returns the saved OtpId as data.
        /// </summary>
        [ActionMethod(ApiName = "sendemailtoregisteruser", AppName = "transact", Description = "sendemailtoregisteruser", UniqueName = "galmelio_transact_subscriptions_sendemailtoregisteruser", MethodName = "sendemailtoregisteruser", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "toemail", ParamName2 = "ismail")]
        public async Task<ActionResponse> SendEmailtoRegisterUserAsync(ActionRequest request, string toemail, bool ismail)
        {
            Unibase.Platform.Common.Managers.IUserManager _userManager = DependencyConfig.Resolve<Unibase.Platform.Common.Managers.IUserManager>();
            var response = new ActionResponse();
            ICommonManager _commonManager = DependencyConfig.Resolve<ICommonManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The plain token goes into the message body, while only its encrypted form is stored
            // through SaveUserOtpAsync.
            StringBuilder token = await GetGeneratedTokenAsync();
            var keyProvider = DependencyConfig.Resolve<ITokenHelper>();
            string encryptedOtp = await keyProvider.EncryptAsync(token.ToString());
            // The OTP save runs under this separately built identity rather than the caller's.
            AppIdentity identity = new AppIdentity("", 0);
            var commonreq = new ActionRequest
            {
                Identity = identity
            };
            Unibase.Platform.Common.Requests.Otp OptRequest = new Unibase.Platform.Common.Requests.Otp
            {
                OtpId = 0,
                EncrytedOtp = encryptedOtp
            };
            var otpResponse = await _userManager.SaveUserOtpAsync(commonreq, OptRequest);
            request.IsCommonRequest = false;
            // A failed OTP save is reported with code "404" and the save's own message.
            if (otpResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("404", otpResponse.Message);
            }
            string MessageBody = "Greetings from GalmeLio." + "/" + "Your OTP for registration is " + token.ToString() + ". Use this to create your password.";
            string PhoneNumber = toemail;
            string body = MessageBody;
            if (ismail)
            {
                // The setting is Base64-decoded to UTF-8 text and split on ':'. The first part
                // becomes the SMTP user name and the last argument to EmailHelper.SendAsync, and
                // the second part becomes the password. A value without ':' throws
                // IndexOutOfRangeException at credentials[1].
                string mailsetting = Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];
                if (!string.IsNullOrEmpty(mailsetting))
                {
                    byte[] EncodedBytes = Convert.FromBase64String(mailsetting);
                    mailsetting = Encoding.UTF8.GetString(EncodedBytes);
                    string[] credentials = mailsetting.Split(':');
                    string Encryptedemail = credentials[0];
                    string Encryptedpwd = credentials[1];
                    // Host, port, default-credential flag and SSL flag all come from
                    // configuration; Int32.Parse and Boolean.Parse throw if those entries are
                    // missing or malformed.
                    var smtp = new SmtpClient(Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:smtpclient"])
                    {
                        Port = Int32.Parse(Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:port"]),
                        UseDefaultCredentials = Boolean.Parse(Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:defaultcredentials"]),
                        EnableSsl = Boolean.Parse(Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:enablessl"])
                    };
                    smtp.Credentials = new NetworkCredential(Encryptedemail, Encryptedpwd);
                    response = await Unibase.Core.Helpers.EmailHelper.SendAsync(smtp, toemail, "Registration Mail", body, null, Encryptedemail);
                    // Send failures keep the helper's code and message.
                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse(response.Code, response.Message);
                    }
                    return ActionResponse.CreateSuccessResponse(response.Message, response.ToString());
                }
                // Reached only when the encoded mail setting is absent or empty.
                return ActionResponse.CreateErrorResponse("404", "Default EmailSetting Not found");
            }
            else
            {
                // The configuration value is a setting key, not the URL itself; the URL template
                // is read from the common settings store under that key.
                string SettingKey = Unibase.Configurations.ConfigurationRegistry.Configuration["AppSettings:DefaultSmsSetting"];
                var tenantid = srequest.Identity.TenantId;
                // The lookup runs with TenantId 0, and the caller's tenant is put back right
                // after, so only this read sees tenant 0.
                srequest.Identity.TenantId = 0;
                var MessageSetting = await _commonManager.GetSettingByKeyAsync(srequest, SettingKey);
                srequest.Identity.TenantId = tenantid;
                string smsurl = MessageSetting.Result.SettingValue;
                // Only the phone number is URL-encoded; the body is inserted as is. Example: a
                // number with a leading plus and a space becomes %2B and + in the URL.
                smsurl = smsurl.Replace("{{mobileno}}", WebUtility.UrlEncode(PhoneNumber)).Replace("{{message}}", body);
                // The empty-number check comes after the setting read and the URL build, so those
                // still run for an empty number, which then ends at the generic error below.
                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    try
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            // The raw text returned by the SMS URL is kept as the delivery report.
                            System.IO.StreamReader reader = new System.IO.StreamReader(webClient.OpenRead(smsurl));
                            string responseCode = reader.ReadToEnd();
                            var smsreq = new Unibase.Platform.Sms.Requests.Sms()
                            {
                                FromUserId = request.Identity.UserId,
                                SmsBody = body,
                                ToPhoneNumber = PhoneNumber,
                                IsSystemGenerated = false,
                                SenderName = MessageSetting.Result.SettingName,
                                DeliveryReport = responseCode,
                                ProviderName = MessageSetting.Result.SettingKey,
                                Description = "Registration OTP",
                                Url = smsurl,
                            };
                            // Hands the send details and the provider reply to the SMS-sent hook.
                            Unibase.Platform.Sms.Requests.Sms.On_SmsSent(request, smsreq, responseCode);
                            if (response.Status == ResponseStatus.Error)
                            {
                                return ActionResponse.CreateErrorResponse(response.Code, response.Message);
                            }
                            return ActionResponse.CreateSuccessResponse(response.Message, otpResponse.Result.OtpId.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the request or from reading its reply becomes an
                        // error with the stack trace as code and the exception message as message.
                        return ActionResponse.CreateErrorResponse(ex.StackTrace, ex.Message);
                    }
                }
            }
            // Reached only on the SMS path when PhoneNumber is null or empty; it returns the code
            // and message of the response object created at the start.
            return ActionResponse.CreateErrorResponse(response.Code, response.Message);
        }
        #endregion
    }
}
