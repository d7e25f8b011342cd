/*
 * Exposes two registered API actions and the full flow that turns a paid subscription order into a
 * customer, sales order, invoice, receipt and subscription records. Each action passes its work to
 * IReminderManager.RunUnibaseTaskAsync and then returns a success response that promises a later
 * notification. SubcriptionCompleteProcessApiAsync runs its steps in a fixed order, since each one
 * needs ids from the one before: customer id, then order id, then invoice id, then payment id. One
 * DataApiLog object is reused to record the outcome of every step. When no common user matches the
 * customer's phone or email, tenant creation and credential delivery are queued as a further task.
 */
using System;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Managers;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;


using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Enums;

using Invoice = Galmelio.Transact.Invoices.Requests.Invoice;
using Galmelio.CRM.Requests;
using Unibase.Platform.Reminders.Managers;
using Unibase.Security.Principal;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;

namespace Galmelio.Transact.Subscriptions.Managers
{
    partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {        
        /// <summary>
        /// The attribute registers this method under the API name shown, with three route
        /// parameters mapped in order to OrderId, Duedate and LoginUrl.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "subcriptionsbackgroundprocessallapi", AppName = "transact", Description = "subcriptionsbackgroundprocessallapi", MethodName = "subcriptionsbackgroundprocessallapi", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid", ParamName2 = "duedate", ParamName3 = "loginurl", UniqueName = "galmelio_transact_subscriptions_completeprocessallapi")]
        public async Task<ActionResponse> SubcriptionsBackgroundProcessAllApi(ActionRequest request, String OrderId, String Duedate, string LoginUrl)
        {
            var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();
            // A new request is built from the caller's identity with DisableRuleAction set. The
            // same areq is then handed to the queued flow, so every step inside it runs with rule
            // actions disabled.
            var areq = new ActionRequest() { Identity = request.Identity, DisableRuleAction = true };
            // The lambda is not run here. It is passed to RunUnibaseTaskAsync, which receives the
            // task name, the flag true and 0.
            await _reminderManager.RunUnibaseTaskAsync(areq, "Save Custmer Info ", () => SubcriptionCompleteProcessApiAsync(areq, OrderId, Duedate, LoginUrl), true, 0);
            // This reply is built as soon as RunUnibaseTaskAsync returns. It does not carry any
            // result from the customer, order or invoice steps.
            return ActionResponse.CreateSuccessResponse("You will get notification after Process Is done", null);

        }
        /// <summary>
        /// This is the try-now counterpart of the action above, with the same parameters, but it
        /// queues TryNowUserSubscriptionCompleteProcessApiAsync instead.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "trynowsubcriptionsbackgroundprocessallapi", AppName = "transact", Description = "trynowsubcriptionsbackgroundprocessallapi", MethodName = "trynowsubscriptionsbackgroundprocessallapi", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid", ParamName2 = "duedate", ParamName3 = "loginurl", UniqueName = "galmelio_transact_subscriptions_trynowusercompleteprocessallapi")]
        public async Task<ActionResponse> TryNowSubscriptionBackgroundProcessAllApi(ActionRequest request, String OrderId, String Duedate, string LoginUrl)
        {
            var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();
            // Same request setup as the paid flow: caller identity, with rule actions disabled for
            // the whole queued flow.
            var areq = new ActionRequest() { Identity = request.Identity, DisableRuleAction = true };
            await _reminderManager.RunUnibaseTaskAsync(areq, "Save Custmer Info ", () => TryNowUserSubscriptionCompleteProcessApiAsync(areq, OrderId, Duedate, LoginUrl), true, 0);
            return ActionResponse.CreateSuccessResponse("You will get notification after Process Is done", null);


        }

        /// <summary>
        /// Returns early at the first failed step, and steps already written stay in place. Every
        /// failure path writes a StatusCode 2 log entry first, except the missing-payment-data and
        /// missing-user-info returns.
        /// </summary>
        public async Task<ActionResponse> SubcriptionCompleteProcessApiAsync(ActionRequest request, String OrderId, String DueDate, string LoginUrl)
        {
            // Each dash becomes "//", so "a-b" becomes "a//b". LogInUrl is only used when the
            // tenant-creation task is queued near the end.
            string LogInUrl = LoginUrl.Replace("-", "//");
            // Declared outside the try block so the catch handler can log it as RefId. It stays 0
            // if the failure happens before the user lookup finishes.
            long SubscriptionsUserId = 0;
            var _dataApiManager = Unibase.Dependency.DependencyConfig.Resolve<IDataApiManager>();
            try
            {
                var _invoiceManager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
                var _paymnetManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();
                var _userManager = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
                var _commonManager = Unibase.Dependency.DependencyConfig.Resolve<ICommonManager>();
                SelectRequest rrequest = SelectRequest.FromRequest(request);
                string Error = "";
                var dataApiLogReq = new DataApiLog();

                // Dashes become slashes before parsing. Convert.ToDateTime then reads the text in
                // the current culture, so day and month order follows the server's settings.
                string due = DueDate.Replace("-", "/");

                // Text that cannot be parsed throws here. The catch block logs it and returns an
                // error.
                DateTime dueDate1 = Convert.ToDateTime(due);

                // The subscription user is found from the gateway OrderId string. Its total, plan
                // and tenure feed the order, invoice, receipt and subscription records.
                var userinfo = await getSubscribtionUserInfoByOrderIdAsync(rrequest, OrderId);
                SubscriptionsUserId = userinfo.Result.SubscriptionsUserId;

                int SettingType = 1;
                var SettingsInfo = await getSubscribtionSettingsbyTypeIdAsync(rrequest, SettingType);

                // Falls back to branch 0 when no type-1 subscription setting exists. The value is
                // used only as the branch of the sales order.
                long info = SettingsInfo.Result == null ? 0 : SettingsInfo.Result.BranchId;
                // The customer's Result is treated as the organisation id for the rest of the
                // flow.
                var CustomerInfo = await SaveCustomerAsync(request, SubscriptionsUserId);      // Save Customer INFO

                // Both a Success status and a non-null Result are needed. Either one missing sends
                // control to the Customer failure log at the bottom.
                if ((CustomerInfo.Status == ResponseStatus.Success) && (CustomerInfo.Result != null))
                {
                    var OrgId = CustomerInfo.Result;
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    // StatusCode 0 marks a successful step in the API log, and 2 marks a failure.
                    // ApiName tells which step an entry belongs to.
                    dataApiLogReq.StatusCode = 0;
                    dataApiLogReq.ApiName = "Customer";
                    dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(CustomerInfo);
                    var CustomerLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                    // The order is created from the subscription user, the customer id as
                    // organisation, and the settings branch.
                    var OrderInfo = await CreateOrderAsync(request, SubscriptionsUserId, Convert.ToInt64(OrgId), info);     // CreateOrder

                    if (OrderInfo.Result != null)
                    {
                        var Order_Id = OrderInfo.Result;
                        dataApiLogReq.StatusCode = 0;
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.ApiName = "Sales Order";
                        dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(OrderInfo);
                        var orderInfoResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                        // The order is set to Invoiced before the invoice exists. It is moved on
                        // to Completed once the invoice has been logged.
                        var Status = OrderStatus.Invoiced;
                        var UpdateOrderStage =await ChangeOrderStageAsync(request, Convert.ToInt64(Order_Id), (int)Status);


                        Invoice invoiceObj = new Invoice();
                        invoiceObj.OrderId = Convert.ToInt64(Order_Id);
                        // The paid amount passed in with the invoice is the subscription total,
                        // the same figure later used as the receipt amount.
                        invoiceObj.PaidAmount = userinfo.Result.TotalAmount;
                        invoiceObj.AutoAdjustment = false;

                        var InvoiceInfo = await _invoiceManager.CreateInvoiceFromOrderAsync(request, invoiceObj); // Create Invoice

                        // Runs whenever an invoice Result came back, before its status is checked.
                        // Only SubscriptionsUserId is set on the update request.
                        if (InvoiceInfo.Result != null)
                        {
                            SubscribtionUser subscriptionupdatedata = new SubscribtionUser
                            {
                                SubscriptionsUserId = SubscriptionsUserId,

                            };
                            var subupdate = await UpdateSubscriptionData(request, subscriptionupdatedata);

                        }


                        // Only an Error status takes this branch. Any other status is logged with
                        // StatusCode 0 and the flow goes on.
                        if (InvoiceInfo.Status == ResponseStatus.Error)
                        {
                            dataApiLogReq.StatusCode = 2;
                            dataApiLogReq.ApiName = "Sales Invoice";
                            Error = "Invoice " + InvoiceInfo.Message;
                            dataApiLogReq.ExceptionMessage = Error;
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(InvoiceInfo);
                            var logeResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                            return ActionResponse.CreateErrorResponse("404", InvoiceInfo.Message);

                        }
                        else 
                        {
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 0;
                            dataApiLogReq.ApiName = "Sales Invoice";
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(InvoiceInfo);
                            var invoicelog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                        }



                        // The order's final status is Completed, set after the invoice has been
                        // logged.
                        var UpdateOrderStagecomplte = await ChangeOrderStageAsync(request, Convert.ToInt64(Order_Id), (int)OrderStatus.Completed);

                        long InvoiceId = InvoiceInfo.Result.InvoiceId;
                        string VersionGuid = InvoiceInfo.Result.VersionGuid;

                        // The invoice stage is updated using the invoice's VersionGuid together
                        // with the order id.
                        var UpdateInvoiceStage = await UpdateInvoiceStageAsync(request, VersionGuid, Convert.ToInt64(Order_Id));
                        
                        // Gateway details are looked up by the original OrderId string, not by the
                        // new sales order id. If none are found, the flow stops after the order
                        // and invoice have been written.
                        var payemntInfo = await GetPaymentGetWayDeatilsByOrderIdAsync(rrequest, OrderId);
                        if (payemntInfo.Result == null) {

                            return ActionResponse.CreateErrorResponse("404", "Payment data Not found");
                        }

                        // The receipt takes its reference number from the gateway's cfpaymentid,
                        // and its bank id from the invoice's BranchId. Its amount is the
                        // subscription total.
                        Galmelio.Transact.Payments.Requests.Payment Paymentreq = new Galmelio.Transact.Payments.Requests.Payment
                        {
                            PaymentTypeId = (int)Payments.Enums.PaymentType.Receipt,
                            InvoiceId = InvoiceInfo.Result.InvoiceId,
                            PaymentModeId = (int)Payments.Enums.PaymentMode.Online,
                            RefNo = payemntInfo.Result.cfpaymentid,
                            RefDate = InvoiceInfo.Result.RefDate,
                            BankRefNo = "",
                            BankRefDate = InvoiceInfo.Result.RefDate,
                            BankId = InvoiceInfo.Result.BranchId,
                            BankBranch = "",
                            PaymentAmount = userinfo.Result.TotalAmount,
                            DecidedDate = InvoiceInfo.Result.InvoiceDate
                        };

                        var PaymentInoicedata = await _paymnetManager.SavePaymentByInvoiceDataAsync(request, Paymentreq);

                        if (PaymentInoicedata.Status == ResponseStatus.Error)
                        {
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 2;
                            dataApiLogReq.ApiName = "Payment & Reciept";
                            Error = "Payment & Reciept " + PaymentInoicedata.Message;
                            dataApiLogReq.ExceptionMessage = Error;
                            // On failure the log stores the serialized payment Result. On success
                            // it stores only the serialized message.
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(PaymentInoicedata.Result);
                            var ReceiptLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                            return ActionResponse.CreateErrorResponse("Process Not Complete ", PaymentInoicedata.Message);


                        }
                        else
                        {
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 0;
                            dataApiLogReq.ApiName = "Payment & Reciept";
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(PaymentInoicedata.Message);
                            var ReceiptItemLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                        }
                        // Called with true once the receipt has been saved.
                        var UpdatePayemntStage = await UpdatePayementStageAsync(request, InvoiceId, true);
                        object Info=UpdatePayemntStage.Result;

                        //- to update Invoices
                        var paymentManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();
                        var journalManager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();

                        // The filter is built on rrequest's existing filter and written back into
                        // it. From here on, rrequest, which is also passed to
                        // getSubscribtionUserInfoByIdAsync below, carries the JournalRefId and
                        // JournalTypeId conditions.
                        Exp exp = rrequest.Filter();
                        exp &= Exp.Eq(JournalAlloc.Property.JournalRefId.ToString(), InvoiceId);
                        exp &= Exp.Eq(JournalAlloc.Property.JournalTypeId.ToString(), (int)Accounting.Enums.JournalApplyType.SalesInvoice);
                        rrequest.Filter(exp);
                        var invoiceallocinfo = await journalManager.GetJournalAllocsAsync(rrequest);

                        // Only the first matching allocation is refreshed, using the new payment's
                        // id. With no matches, nothing is refreshed.
                        if (invoiceallocinfo.Result.Count > 0)
                            await paymentManager._RefreshPaidAmountAsync(request, invoiceallocinfo.Result[0].JournalAllocId, PaymentInoicedata.Result.PaymentId);

                        // 1-Save SubscriptionOrderDetails 
                        Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails subOrderReq = new Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails();
                        // The subscription order links plan, tenure, customer, sales order,
                        // invoice and subscription user, all taken from the values gathered above.
                        subOrderReq.BranchId = InvoiceInfo.Result.BranchId;
                        subOrderReq.OrganizationId = Convert.ToInt64(OrgId);
                        subOrderReq.PlanItemId = userinfo.Result.PlanId;
                        subOrderReq.BizOrderId = Convert.ToInt64(Order_Id);
                        subOrderReq.TenureId = userinfo.Result.TenureId;
                        subOrderReq.TenurePeriod = userinfo.Result.TenurePeriod;
                        subOrderReq.InvoiceId = InvoiceId;
                        subOrderReq.SubscriptionsUserId = SubscriptionsUserId;

                       

                        var Suborderdata = await SaveSubscripuionOrderDataUpdateAsync(request, subOrderReq);

                        // The gateway record is updated only when the subscription order was
                        // saved. Either way, the flow goes on to the common-user check.
                        if (Suborderdata.Result !=null) {

                            long suborderid=Suborderdata.Result.SubscriptionOrderId;

                            SubcribtionsPaymentData payementGetwaydeatils = new SubcribtionsPaymentData();

                            payementGetwaydeatils.SubscriptionOrderId = Convert.ToInt64(suborderid);
                            payementGetwaydeatils.InvoiceId = InvoiceId;
                            payementGetwaydeatils.BizOrderId = Convert.ToInt64(Order_Id);
                            payementGetwaydeatils.TenureId = userinfo.Result.TenureId;
                            payementGetwaydeatils.SubscriptionPaymentId = payemntInfo.Result.SubscriptionPaymentId;
                            // The due date parsed at the start is stored here on the gateway
                            // record.
                            payementGetwaydeatils.DueDate = dueDate1;

                            var UpdatePaymentInfo = await UpadeteSubscriptionPaymentgetwayDeatilsAsync(request, payementGetwaydeatils);
                        }
                        // The subscription user is read again by id, this time through the
                        // rrequest that now carries the journal filter.
                        var data = await getSubscribtionUserInfoByIdAsync(rrequest, SubscriptionsUserId);

                        if (data.Result == null)
                        {
                            return ActionResponse.CreateErrorResponse("Subscribtion User Info Not found", data.Message);
                        }

                        SubscriptionsUser custInfo = data.Result;

                        string orgName = "";
                        // Only an empty string falls back to the user name. A null organisation
                        // name is used as-is.
                        if (data.Result.Organigationname == "")
                        {
                            orgName = data.Result.UserName;
                        }
                        else
                        {
                            orgName = data.Result.Organigationname;
                        }

                        //check user already Exit
                        AppIdentity identity = new AppIdentity("", 0);
                        // The lookup uses an identity with an empty name and tenant 0. It shares
                        // the caller's transaction, so it can see this request's uncommitted
                        // writes.
                        SelectRequest cmnrequest = new SelectRequest(request.Transaction) { Identity = identity };

                        var cmnUser_Info = await _userManager.GetUserByPhoneorMailAsync(cmnrequest, custInfo.ContactNumber, custInfo.Email);


                        // No common user with this phone or email means a new tenant and user must
                        // be created. A match is treated as a failure below.
                        if (cmnUser_Info.Result == null)
                        {
                            var dynamicPassword = await GetGeneratedPassWordAsync(request);
                            // The generated password is read from the response's Message, and the
                            // same value goes to the registration request and the credentials
                            // task.
                            string Password = dynamicPassword.Message;

                            // The contact number is confirmed and the email is not. The tenant is
                            // named after orgName and the industry fields are fixed.
                            RegisterTenantUser Tenantreq = new RegisterTenantUser(custInfo.UserName, Password, custInfo.ContactNumber, 0)
                            {
                                FirstName = custInfo.UserName,
                                LastName = "",
                                ContactNumber = custInfo.ContactNumber,
                                Email = custInfo.Email,
                                TenantName = orgName,
                                TenantId = 0,
                                ContactNumberConfirmed = true,
                                EmailConfirmed = false,
                                IndustryId = 1,
                                IndustryTenantId = 1,
                                IndustryName = "Test_Industry",
                                IsDefaultData = true
                            };
                            var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();

                            // The worker request carries only the caller's identity. The queued
                            // lambda itself captures the original request, not _workerrequest.
                            var _workerrequest = new ActionRequest()
                            {
                                Identity = request.Identity
                            };


                            // Tenant creation and credential delivery are handed to
                            // RunUnibaseTaskAsync with the password and LogInUrl. LogInUrl is
                            // passed on as an argument.
                            await _reminderManager.RunUnibaseTaskAsync(_workerrequest, "Tenant Creation", () => AllocateUserAndSendCredentials_Proc(request, Tenantreq, custInfo, Password, LogInUrl, SubscriptionsUserId), true, 0);
                            
                        }
                        else
                        {
                            // An existing common user is logged under the Common Users ApiName
                            // with the whole lookup response. The method then returns without
                            // creating or renaming any tenant.
                            Error = "In Common User Email Or Phone Number Already Exits" + cmnUser_Info.Message;
                            dataApiLogReq.ExceptionMessage = Error;
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 2;
                            dataApiLogReq.ApiName = "Common Users";
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(cmnUser_Info);
                            var sale_order = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                            return ActionResponse.CreateErrorResponse("Process Is  Not Complete", cmnUser_Info.Message);
                        }

                        return ActionResponse.CreateErrorResponse("Process is complete without create new tenant ", cmnUser_Info.Message);

                    }
                    else
                    {
                        // A sales order without a Result is logged with the whole OrderInfo, after
                        // the customer has already been saved.
                        Error = "Sales Order" + OrderInfo.Message;
                        dataApiLogReq.ExceptionMessage = Error;
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.StatusCode = 2;
                        dataApiLogReq.ApiName = "Sales Order";
                        dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(OrderInfo);
                        var sale_order = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                        return ActionResponse.CreateErrorResponse("Process Is  Not Complete", OrderInfo.Message);
                    }
                }
                else
                {
                    // The customer failure is logged with the full response, and no later step
                    // runs.
                    Error = "Customer " + CustomerInfo.Message;
                    dataApiLogReq.ExceptionMessage = Error;
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    dataApiLogReq.StatusCode = 2;
                    dataApiLogReq.ApiName = "Customer";
                    dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(CustomerInfo);
                    var logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse("404", CustomerInfo.Message + "Process Not Complete");


                }

            }
            catch (Exception ex)
            {
                // A fresh DataApiLog is used because the one in the try block is out of scope
                // here. RefId still carries any user id found before the exception.
                var dataApiLogReq = new DataApiLog();

                string Error =  ex.Message;                  
                            dataApiLogReq.ExceptionMessage = Error;
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 2;
                            dataApiLogReq.ApiName = "Subscrciption Customer Background process";
                            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(ex.StackTrace);
                var logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);


                // The error code is built from the class name, the name reported by
                // MethodBase.GetCurrentMethod, and the exception message.
                return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
            }
        }

    }

}
