/*
 * Completes a subscription repayment by turning a gateway-paid subscription order into a sales
 * invoice and a recorded payment, and sends templated registration emails over SMTP. The repayment
 * method runs its steps in a fixed order: gateway data, subscription order, invoice creation,
 * order and invoice stage changes, the invoice id write-back, payment saving, payment stage, then
 * a paid-amount refresh. It writes each step's outcome to the data API log. The email method fills
 * a named template of an installed app and mails it, or alerts a configured support address when
 * that template is missing.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Leads.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Subscriptions;
using Galmelio.Transact.Subscriptions.Infos;
using Unibase.Configurations;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using System.Data;
using System.Net;
using System.Net.Mail;
using System.Text.Json;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Requests;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        /// <summary>
        /// OrderId is the payment gateway's order id. It is the key for both gateway lookups and
        /// for the payment-details row that later receives the new invoice id.
        /// </summary>
        public async Task<ActionResponse> SubscribeUsersRepaymentProcessAsync(ActionRequest request, string OrderId)
        {
            // Declared outside the try block so the catch block can log against the subscriber. It
            // stays 0 until the subscription order has been loaded.
            long SubscriptionsUserId = 0;
            var _dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
            try
            {
                var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                var _paymnetManager = DependencyConfig.Resolve<IPaymentManager>();
                var _userManager =  DependencyConfig.Resolve<IUserManager>();
                var _commonManager = DependencyConfig.Resolve<ICommonManager>();
                string Error = "";
                var dataApiLogReq = new DataApiLog();
                var rrequest = SelectRequest.FromRequest(request);
                // The gateway record links the two orders: SubscriptionOrderId leads to the
                // subscription order and BizOrderId to the sales order. Its Result is not
                // null-checked, so a missing record throws and is handled by the catch block.
                var paymentgetwayInfo = await this.GetSubscripuionPaymentDataAsync(rrequest, OrderId);
                var orderInfo = await GetSubscripuionOrderDataIdAsync(rrequest, paymentgetwayInfo.Result.SubscriptionOrderId);
                if (orderInfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    dataApiLogReq.StatusCode = 2;
                    dataApiLogReq.ApiName = "Sales Invoice";
                    Error = "Invoice " + orderInfo.Message;
                    dataApiLogReq.ExceptionMessage = Error;
                    // SubscriptionsUserId is still 0 here, so a failed order lookup is logged with
                    // RefId 0.
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    dataApiLogReq.ResponseObject = JsonSerializer.Serialize(orderInfo);
                    var logeResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse("404", orderInfo.Message);
                }
                // One DataApiLog object is reused for every later log. Each save first reassigns
                // RefId, StatusCode (0 for success, 2 for failure in this method), ApiName and
                // ResponseObject.
                dataApiLogReq.RefId = orderInfo.Result.SubscriptionsUserId;
                dataApiLogReq.StatusCode = 0;
                dataApiLogReq.ApiName = "Sales Order";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize(orderInfo);
                var OrderLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                SubscriptionsUserId = orderInfo.Result.SubscriptionsUserId;
                // BizOrderId is converted with Convert.ToInt64, so a non-numeric value throws
                // FormatException into the catch block. The invoice's paid amount is the gateway
                // total.
                var invoiceObj = new Invoices.Requests.Invoice
                {
                    OrderId = Convert.ToInt64(paymentgetwayInfo.Result.BizOrderId),
                    PaidAmount = paymentgetwayInfo.Result.TotalAmount,
                    AutoAdjustment = false,
                };
                var InvoiceInfo = await _invoiceManager.CreateInvoiceFromOrderAsync(request, invoiceObj);
                if (InvoiceInfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    dataApiLogReq.StatusCode = 2;
                    dataApiLogReq.ApiName = "Sales Invoice";
                    Error = "Invoice " + InvoiceInfo.Message;
                    dataApiLogReq.ExceptionMessage = Error;
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    dataApiLogReq.ResponseObject = JsonSerializer.Serialize(InvoiceInfo);
                    var logeResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse("404", InvoiceInfo.Message);
                }
                dataApiLogReq.RefId = orderInfo.Result.SubscriptionsUserId;
                dataApiLogReq.StatusCode = 0;
                dataApiLogReq.ApiName = "Sales Invoice";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize(InvoiceInfo);
                var invoicelog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                // The results of this stage change and of the invoice stage update below are not
                // checked, so the method continues whatever they return.
                var UpdateOrderStagecomplte = await this.ChangeOrderStageAsync(request, Convert.ToInt64(paymentgetwayInfo.Result.BizOrderId), Convert.ToInt32(OrderStatus.Completed));
                var InvoiceId = InvoiceInfo.Result.InvoiceId;
                var VersionGuid = InvoiceInfo.Result.VersionGuid;
                var UpdateInvoiceStage = await this.UpdateInvoiceStageAsync(request, VersionGuid, Convert.ToInt64(paymentgetwayInfo.Result.BizOrderId));
                // Writes the new invoice id onto every payment-details row whose orderid equals
                // the gateway OrderId.
                var select = new Update("galmeliotransact_subscriptionpaymentdetails")
                              .Value("invoiceid", InvoiceInfo.Result.InvoiceId)
                              .Where(Exp.Eq("orderid", OrderId));
                var ds = await BaseManager._repository.ExecuteAsync(request, select);
                // Reloads the gateway payment details by the same OrderId; its cfpaymentid becomes
                // the payment's reference number.
                var payemntInfo = await this.GetPaymentGetWayDeatilsByOrderIdAsync(rrequest, OrderId);
                if (payemntInfo.Result == null)
                {
                    // Returns without writing a log entry. The invoice, the stage changes and the
                    // invoice id write-back made above remain in place.
                    return ActionResponse.CreateErrorResponse("404", "Payement data Not found");
                }
                // Dates come from the invoice's RefDate and BankId from its BranchId.
                // PaymentAmount is the gateway total, the same figure passed to the invoice as
                // PaidAmount.
                var Paymentreq = new Payments.Requests.Payment
                {
                    PaymentTypeId = 1,
                    InvoiceId = InvoiceInfo.Result.InvoiceId,
                    PaymentModeId = 3,
                    RefNo = payemntInfo.Result.cfpaymentid,
                    RefDate = InvoiceInfo.Result.RefDate,
                    BankRefNo = "",
                    BankRefDate = InvoiceInfo.Result.RefDate,
                    BankId = InvoiceInfo.Result.BranchId,
                    BankBranch = "",
                    PaymentAmount = paymentgetwayInfo.Result.TotalAmount,

                };
                var PaymentInoicedata = await _paymnetManager.SavePaymentByInvoiceDataAsync(request, Paymentreq);
                if (PaymentInoicedata.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    dataApiLogReq.RefId = orderInfo.Result.SubscriptionsUserId;
                    dataApiLogReq.StatusCode = 2;
                    dataApiLogReq.ApiName = "Payment & Reciept";
                    Error = "Payment & Reciept " + PaymentInoicedata.Message;
                    dataApiLogReq.ExceptionMessage = Error;
                    // On failure the log stores the serialized payment result, while the success
                    // log below stores only the serialized message.
                    dataApiLogReq.ResponseObject = JsonSerializer.Serialize(PaymentInoicedata.Result);
                    var ReceiptLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse("Process Not Complete ", PaymentInoicedata.Message);
                }
                dataApiLogReq.RefId = orderInfo.Result.SubscriptionsUserId;
                dataApiLogReq.StatusCode = 0;
                dataApiLogReq.ApiName = "Payment & Reciept";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize(PaymentInoicedata.Message);
                var ReceiptItemLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                // Marks the invoice's payment stage with true once the payment has been saved.
                var UpdatePayemntStage = await UpdatePayementStageAsync(request, InvoiceId, true);
                var Info = UpdatePayemntStage.Result;

                var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                var journalManager = DependencyConfig.Resolve<IVoucherManager>();
                // The filter already on rrequest is ANDed with the invoice id and allocation type
                // 1, and the narrowed filter is written back onto the same request before the
                // allocation query.
                var exp = rrequest.Filter();
                exp &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.LinkedInvoiceId.ToString(), InvoiceId);
                exp &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 1);
                rrequest.Filter(exp);
                var invoiceallocinfo = await journalManager.GetJournalAllocsAsync(rrequest);
                // The paid amount is refreshed only for the first matching allocation. When no
                // allocation matches, the refresh is skipped and the method still reports success.
                if (invoiceallocinfo.Result.Count > 0)
                    await paymentManager._RefreshPaidAmountAsync(request, invoiceallocinfo.Result[0].JournalAllocId, PaymentInoicedata.Result.PaymentId);

                return ActionResponse.CreateSuccessResponse("Process Is complete", null);
            }
            catch (Exception ex)
            {
                // A fresh log object is used here because the one in the try block is out of
                // scope. The stack trace is stored as a JSON string.
                var dataApiLogReq = new DataApiLog();
                var Error = ex.Message;
                dataApiLogReq.ExceptionMessage = Error;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Subscribe Users Repayment Process";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize(ex.StackTrace);
                var logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                // The error code is produced by GetErrorCodeAsync from the class name, the current
                // method name and the exception message. The message is also returned as the error
                // text.
                return ActionResponse.CreateErrorResponse(this.GetErrorCodeAsync(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
            }
        }
        #region Subscription Manager

        /// <summary>
        /// Exposes the method as an action API. ParamName1 to ParamName4 map to toemail, password,
        /// loginurl and username in that order.
        /// </summary>
        [ActionMethod(ModuleName = "subscriptions", PackageName = "galmelio", AppName = "transact", ApiName = "sendemailandpasswordtoregisterformat", Description = "sendemailandpasswordtoregisterformat", UniqueName = "galmelio_transact_subscriptions_sendemailandpasswordtoregisterformat", MethodName = "sendemailandpasswordtoregisterformat", ParamName1 = "toemail", ParamName2 = "password", ParamName3 = "loginurl", ParamName4 = "username")]
        public async Task<ActionResponse> SendEmailandPassWordtoFormatRegisterUserAsync(ActionRequest request, string toemail, string password, string LogInUrl, string userName)
        {
            var response = new ActionResponse();
            var templateManager = DependencyConfig.Resolve<ITemplateManager>();
            var _commonManager = DependencyConfig.Resolve<ICommonManager>();
            var helper = new TemplateHelper(BaseManager._dbContext);
            var srequest = SelectRequest.FromRequest(request);
            var _leadManager = DependencyConfig.Resolve<ILeadManager>();
            // The lead is found by the recipient's email address. The code assumes a lead exists,
            // since leadData.Result is read without a null check.
            var leadData = await _leadManager.GetLeadAsync(srequest, toemail);

            string phoneNumber = leadData.Result.ContactNumbers; 


            string userId = toemail;
            string infoemail = "";
            PrintTemplate printTemplate = new PrintTemplate();
            var rrequest = SelectRequest.FromRequest(request);
            var appManager = DependencyConfig.Resolve<IAppManager>();
            // The installed app is found by its unique name, and its InstalledAppId selects the
            // templates searched below.
            var appinstalledappInfo = await appManager.GetInstalledAppAsync(rrequest, "Galmelio_Extension_Transact_Subscriptionsettings_App_Subscriptionsettings");
            long installedappid = appinstalledappInfo.Result.InstalledAppId;
            var templateinfo = await templateManager.GetTemplatesByAppAsync(rrequest, installedappid);
            // Find returns the first template whose provider name matches, or null when none does.
            Template dta = templateinfo.Result.Find(x => x.TemplateProviderName == "Subscription TryNow Email");

            // An empty template list returns 404 before any mail is sent. A non-empty list with no
            // matching template goes to the else branch instead.
            if (templateinfo.Result.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("404", "Template Does Not Exist");
            }

            if (dta != null)
            {

                // When TemplateProviderId is 0, infoemail stays empty, rendering continues and the
                // mail is sent with an empty body.
                if (dta.TemplateProviderId != 0)
                {
                    infoemail = dta.TemplateText;
                }
            }
            else
            {
                // In this branch a notice goes to the configured support address. If that send
                // fails, its error is returned. Otherwise the method ends with a 500 error and the
                // user's mail is not sent.
                string supportemail = ConfigurationRegistry.Configuration["SubscriptionSettings:SupportEmail"];
                string messagebody = "Greetings from GalmeLio." + "Subscription TryNow Template Does Not Exist please configure this template In https://c02.portal.example/#/login ";
                var mailsettings = Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];
                if (!string.IsNullOrEmpty(mailsettings))
                {
                    // The setting is Base64 text that decodes to UTF-8 and is split on ':'. The
                    // first part is the sender address and login, the second the password. A value
                    // without ':' throws at credentials[1], and anything after a second ':' is
                    // dropped.
                    mailsettings = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mailsettings));

                    string[] credentials = mailsettings.Split(':');
                    string Encryptedemail = credentials[0];
                    string Encryptedpwd = credentials[1];
                    var smtp = new SmtpClient(ConfigurationRegistry.Configuration["DefaultEmailSettings:smtpclient"])
                    {
                        Port = int.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:port"]),

                        UseDefaultCredentials = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:defaultcredentials"]), // This require to be before setting Credentials property
                        EnableSsl = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:enablessl"]),
                    };

                    smtp.Credentials = new NetworkCredential(Encryptedemail, Encryptedpwd);
                    response = await EmailHelper.SendAsync(smtp, supportemail, "Registration Mail", messagebody, null, Encryptedemail);
                    if (response.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse(response.Code, response.Message);
                    }
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("404", "Default EmailSetting Not found");
                }
                return ActionResponse.CreateErrorResponse("500", "Template Not Found Please configure the Template");
            }
            
            var DefaultTokens = new Dictionary<string, string>();
            // The stored template text is URL-decoded before its tokens are filled.
            string templateText = System.Web.HttpUtility.UrlDecode(infoemail);
            DataTable dt = new DataTable();
            dt.Clear();
            // A single-row DataTable supplies the token values. Its column names are the token
            // names passed to GetTemplatedTextAsync through the row.
            dt.Columns.Add("userId");
            dt.Columns.Add("password");
            dt.Columns.Add("userName");
            dt.Columns.Add("LogInUrl");
            DataRow _data = dt.NewRow();
            _data["userId"] = userId;
            _data["password"] = phoneNumber; //PassWord
            _data["username"] = WebUtility.HtmlEncode(userName); // user Name 
            _data["LogInUrl"] = LogInUrl; //Login url
            dt.Rows.Add(_data);
            // DefaultTokens is empty, so every value comes from the data row.
            string template = await helper.GetTemplatedTextAsync(rrequest, templateText, DefaultTokens, dt.Rows[0]);
            var multiTemplateText = "";
            // Any {{username}} token left after templating is replaced with the HTML-encoded user
            // name.
            if (template.Contains("{{username}}"))
            {
                template = template.Replace("{{username}}", WebUtility.HtmlEncode(userName.ToString()));
            }


            multiTemplateText = template;
            // The rendered text passes through PrintTemplate.PrintHTML unchanged and becomes the
            // mail body.
            printTemplate.PrintHTML = multiTemplateText;
            var htmlString = printTemplate.PrintHTML;
            var body = htmlString;

            // The same configuration parsing as in the missing-template branch is used. Port and
            // the two flags go through int.Parse and bool.Parse, so missing or malformed values
            // throw to the caller, since this method has no catch.
            var mailsetting = Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"];
            if (!string.IsNullOrEmpty(mailsetting))
            {
                mailsetting = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mailsetting));

                string[] credentials = mailsetting.Split(':');
                string Encryptedemail = credentials[0];
                string Encryptedpwd = credentials[1];
                var smtp = new SmtpClient(ConfigurationRegistry.Configuration["DefaultEmailSettings:smtpclient"])
                {
                    Port = int.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:port"]),

                    UseDefaultCredentials = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:defaultcredentials"]), // This require to be before setting Credentials property
                    EnableSsl = bool.Parse(ConfigurationRegistry.Configuration["DefaultEmailSettings:enablessl"]),
                };

                smtp.Credentials = new NetworkCredential(Encryptedemail, Encryptedpwd);

                response = await EmailHelper.SendAsync(smtp, toemail, "Registration Mail", body, null, Encryptedemail);
                if (response.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse(response.Code, response.Message);
                }
                // On success the send result's message is returned, with response.ToString() as
                // the data.
                return ActionResponse.CreateSuccessResponse(response.Message,response.ToString());
            }
            // Reached when DefaultEmailSettings:setting is empty or missing. Nothing is sent and
            // the method returns 404.
            return ActionResponse.CreateErrorResponse("404", "Default EmailSetting Not found");
        }
        #endregion
    }
}
