/*
 * Completes a "try now" subscription purchase for the user behind an external order id, then
 * converts that user's lead into a customer. It turns the paid order into ledger records one step
 * after another: customer, sales order, invoice, receipt, payment allocation and subscription
 * order links. It then marks the lead converted and copies the organization name into the shared
 * tenant table and the tenant's own data. One DataApiLog object is reused throughout, with status
 * 0 after each step that succeeds and 2 on a failure branch. Any exception goes to the outer
 * catch, which logs it and returns an error response.
 */
using Galmelio.CRM.Leads.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Requests;
using Galmelio.Transact.Subscriptions.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Managers;
using Unibase.Security.Principal;
using System.Reflection;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.Security;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        public async Task<ActionResponse> TryNowUserSubscriptionCompleteProcessApiAsync(ActionRequest request, string OrderId, string DueDate, string LoginUrl)
        {
            string LogInUrl = LoginUrl.Replace("-", "//");
            long SubscriptionsUserId = 0;
            // Resolved before the try so the outer catch can still write its log entry even when a
            // later step throws.
            IDataApiManager _dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
            try
            {
                IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                IPaymentManager _paymnetManager = DependencyConfig.Resolve<IPaymentManager>();
                IUserManager _userManager = DependencyConfig.Resolve<IUserManager>();
                ICommonManager _commonManager = DependencyConfig.Resolve<ICommonManager>();
                ILeadManager _leadManager = DependencyConfig.Resolve<ILeadManager>();
                IStageManager _stagemanager = DependencyConfig.Resolve<IStageManager>();
                // rrequest is the read request derived from the caller's ActionRequest. Every
                // lookup in this method reuses it, while writes use request itself.
                SelectRequest rrequest = SelectRequest.FromRequest(request);
                string Error = "";
                DataApiLog dataApiLogReq = new DataApiLog();
                // The due date arrives with dashes in place of slashes. They are changed back so
                // Convert.ToDateTime can parse it under the current culture. A value that can't be
                // parsed throws FormatException here, before any record is created, and ends in
                // the outer catch.
                string due = DueDate.Replace("-", "/");
                DateTime dueDate1 = Convert.ToDateTime(due);
                //Get Subscribtion User Info
                SelectResponse<SubscriptionsUser> userinfo = await getSubscribtionUserInfoByOrderIdAsync(rrequest, OrderId);
                // If no subscription user matches OrderId, Result is null and this line throws.
                // The outer catch then logs the failure with SubscriptionsUserId still 0.
                SubscriptionsUserId = userinfo.Result.SubscriptionsUserId;
                int SettingType = 1;
                SelectResponse<SubscribtionSettings> SettingsInfo = await getSubscribtionSettingsbyTypeIdAsync(rrequest, SettingType);
                // When no settings row is found, the sales order is created with BranchId 0.
                long BranchId = SettingsInfo.Result == null ? 0 : SettingsInfo.Result.BranchId;
                //Creating Customer
                ActionResponse CustomerInfo = await SaveCustomerAsync(request, SubscriptionsUserId);
                //Get Lead Info
                string email = userinfo.Result.Email;
                // The lead is found by the subscription user's email. This lookup runs after
                // SaveCustomerAsync, so the 404 below is returned after the customer has already
                // been saved.
                SelectResponse<Galmelio.CRM.Contacts.Infos.Lead> leadinfo = await _leadManager.GetLeadAsync(rrequest, email);
                if (leadinfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("404", "lead Does not exist");
                }
                long leadid = leadinfo.Result.LeadId;
                // Creating the order and everything after it requires the customer save to have
                // succeeded and returned an id. Otherwise the else branch logs "Customer" with
                // status 2 and returns an error.
                if (CustomerInfo.Status == ResponseStatus.Success && CustomerInfo.Result != null)
                {
                    // The customer id returned by SaveCustomerAsync. It is converted with
                    // Convert.ToInt64 wherever an organization id is needed: the order, and the
                    // subscription order details.
                    object OrgId = CustomerInfo.Result;

                    //Customer API 
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    // Status 0 marks a step that succeeded in the API log. The failure branches
                    // write 2 and also fill ExceptionMessage.
                    dataApiLogReq.StatusCode = 0;
                    dataApiLogReq.ApiName = "Try Now Customer";
                    dataApiLogReq.ResponseObject = JsonSerializer.Serialize(CustomerInfo);
                    ActionResponse CustomerLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    //Do Sales Order
                    ActionResponse OrderInfo = await CreateOrderAsync(request, SubscriptionsUserId, Convert.ToInt64(OrgId), BranchId);
                    // stageid is kept until the end of the method and written into the lead row
                    // once every billing step has finished.
                    SelectResponse<Stage> stageinfo = await _stagemanager.GetFirstStageAsync(rrequest, leadinfo.Result.Installedappid, 3);
                    if (stageinfo.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("404", "Lead StageName  Does not exist");
                    }
                    long stageid = stageinfo.Result.StageId;
                    // A null order result sends control to the else branch. That branch logs
                    // "Sales Order" with status 2 and returns without invoicing.
                    if (OrderInfo.Result != null)
                    {
                        object Order_Id = OrderInfo.Result;
                        //Sales Order API 
                        dataApiLogReq.StatusCode = 0;
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.ApiName = "Try Now User Sales Order";
                        dataApiLogReq.ResponseObject = JsonSerializer.Serialize(OrderInfo);
                        ActionResponse orderInfoResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                        // The order is moved to Approved before an invoice is created from it.
                        // Later, once invoicing has succeeded, it is moved to Invoiced.
                        OrderStatus Status = OrderStatus.Approved;
                        //updated Order stage
                        ActionResponse UpdateOrderStage = await ChangeOrderStageAsync(request, Convert.ToInt64(Order_Id), Convert.ToInt32(Status));
                        // The invoice takes the subscription user's TotalAmount as its paid
                        // amount, with AutoAdjustment turned off.
                        Galmelio.Transact.Invoices.Requests.Invoice invoiceObj = new Galmelio.Transact.Invoices.Requests.Invoice
                        {
                            OrderId = Convert.ToInt64(Order_Id),
                            PaidAmount = userinfo.Result.TotalAmount,
                            AutoAdjustment = false
                        };
                        ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice> InvoiceInfo = await _invoiceManager.CreateInvoiceFromOrderAsync(request, invoiceObj);
                        //If Invoice Created Sucussfully then Update SubscribersUser
                        if (InvoiceInfo.Result != null)
                        {
                            SubscribtionUser subupdatedata = new SubscribtionUser
                            {
                                SubscriptionsUserId = SubscriptionsUserId
                            };
                            // Only the id is set on subupdatedata. This update runs whenever the
                            // invoice came back, before the failure status is checked.
                            ActionResponse subupdated = await UpdateSubscriptionData(request, subupdatedata);
                        }
                        //invoice failed 
                        if (InvoiceInfo.Status == ResponseStatus.Failure)
                        {
                            // A failed invoice is logged with the invoice's message prefixed by
                            // "Invoice", and the method returns 404. The order stays at Approved.
                            dataApiLogReq.StatusCode = 2;// success false  
                            dataApiLogReq.ApiName = "Try Now User Sales Invoice";
                            Error = "Invoice " + InvoiceInfo.Message;
                            dataApiLogReq.ExceptionMessage = Error;
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.ResponseObject = JsonSerializer.Serialize(InvoiceInfo);
                            ActionResponse logeResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                            return ActionResponse.CreateErrorResponse("404", InvoiceInfo.Message);
                        }
                        // invoice api log
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.StatusCode = 0;
                        dataApiLogReq.ApiName = "Try Now User Sales Invoice";
                        dataApiLogReq.ResponseObject = JsonSerializer.Serialize(InvoiceInfo);
                        ActionResponse invoicelog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                        // order stage updated invoiced
                        ActionResponse UpdateOrderStagecomplte = await ChangeOrderStageAsync(request, Convert.ToInt64(Order_Id), Convert.ToInt32(OrderStatus.Invoiced));
                        long InvoiceId = InvoiceInfo.Result.InvoiceId;
                        string VersionGuid = InvoiceInfo.Result.VersionGuid;
                        //Invoice Stage update 
                        ActionResponse UpdateInvoiceStage = await UpdateInvoiceStageAsync(request, VersionGuid, Convert.ToInt64(Order_Id));
                        //Get Gateway Info 
                        SelectResponse<SubcriptionsPaymentData> payemntInfo = await GetPaymentGetWayDeatilsByOrderIdAsync(rrequest, OrderId);
                        //Gateway Information Not Found
                        if (payemntInfo.Result == null)
                        {
                            return ActionResponse.CreateErrorResponse("404", "Payment data Not found");
                        }
                        // Receipt Creation
                        Galmelio.Transact.Payments.Requests.Payment Paymentreq = new Galmelio.Transact.Payments.Requests.Payment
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
                            PaymentAmount = userinfo.Result.TotalAmount,
                            DecidedDate = InvoiceInfo.Result.InvoiceDate
                        };
                        ActionResponse<Galmelio.Transact.Payments.Infos.Payment> PaymentInoicedata = await _paymnetManager.SavePaymentByInvoiceDataAsync(request, Paymentreq);
                        //payment Failed 
                        if (PaymentInoicedata.Status == ResponseStatus.Failure)
                        {
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            // On payment failure the log serializes the response's Result rather
                            // than the whole response. The method then returns an error headed
                            // "Process Not Complete".
                            dataApiLogReq.StatusCode = 2;// success false  
                            dataApiLogReq.ApiName = "Try Now User Payment & Reciept";
                            Error = "Payment & Reciept " + PaymentInoicedata.Message;
                            dataApiLogReq.ExceptionMessage = Error;
                            dataApiLogReq.ResponseObject = JsonSerializer.Serialize(PaymentInoicedata.Result);
                            ActionResponse ReceiptLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                            return ActionResponse.CreateErrorResponse("Process Not Complete ", PaymentInoicedata.Message);
                        }
                        //success testcase
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.StatusCode = 0;
                        dataApiLogReq.ApiName = "Try Now User Payment & Reciept";
                        // On success only the payment response's Message is serialized into the
                        // log.
                        dataApiLogReq.ResponseObject = JsonSerializer.Serialize(PaymentInoicedata.Message);
                        ActionResponse ReceiptItemLog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                        //Update Payment stage if InvoiceAmount is Equals to PaymentAmount
                        ActionResponse UpdatePayemntStage = await UpdatePayementStageAsync(request, InvoiceId, true);
                        object Info = UpdatePayemntStage.Result;

                        IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                        IVoucherManager journalManager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
                        // The journal allocation filter combines rrequest's existing filter with
                        // BizDocId equal to this invoice and BizDocTypeId equal to 1. The combined
                        // filter is then set back on rrequest, the same request object passed to
                        // later lookups.
                        Exp exp = rrequest.Filter();
                        exp = exp & Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalAlloc.Property.BizDocId.ToString(), InvoiceId);
                        exp = exp & Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalAlloc.Property.BizDocTypeId.ToString(), 1);
                        rrequest.Filter(exp);
                        SelectResponse<List<JournalAlloc>> invoiceallocinfo = await journalManager.GetJournalAllocsAsync(rrequest);
                        // The paid amount is refreshed only against the first matching allocation,
                        // together with the new payment's id. When no allocation matches, this
                        // step is skipped.
                        if (invoiceallocinfo.Result.Count > 0)
                            await paymentManager._RefreshPaidAmountAsync(request, invoiceallocinfo.Result[0].JournalAllocId, PaymentInoicedata.Result.PaymentId);

                        // Links the customer, plan, sales order, tenure and invoice to this
                        // subscription user so the subscription can be traced to its billing
                        // records.
                        Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails subOrderReq = new Galmelio.Transact.Subscriptions.Requests.SubscriptionOrderDetails
                        {
                            BranchId = InvoiceInfo.Result.BranchId,
                            OrganizationId = Convert.ToInt64(OrgId), //customer ID
                            PlanItemId = userinfo.Result.PlanId,
                            BizOrderId = Convert.ToInt64(Order_Id),
                            TenureId = userinfo.Result.TenureId,
                            TenurePeriod = userinfo.Result.TenurePeriod,
                            InvoiceId = InvoiceId,
                            SubscriptionsUserId = SubscriptionsUserId,
                        };
                        ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails> Suborderdata = await SaveSubscripuionOrderDataUpdateAsync(request, subOrderReq);
                        // The gateway details are updated only when the subscription order row was
                        // saved. If it wasn't, the method still goes on to the lead and tenant
                        // updates.
                        if (Suborderdata.Result != null)
                        {
                            long suborderid = Suborderdata.Result.SubscriptionOrderId;
                            // This ties the gateway payment record to the new subscription order,
                            // invoice and sales order. It also stores the due date parsed at the
                            // start.
                            SubcribtionsPaymentData payementGetwaydeatils = new SubcribtionsPaymentData
                            {
                                SubscriptionOrderId = Convert.ToInt64(suborderid),
                                InvoiceId = InvoiceId,
                                BizOrderId = Convert.ToInt64(Order_Id),
                                TenureId = userinfo.Result.TenureId,
                                SubscriptionPaymentId = payemntInfo.Result.SubscriptionPaymentId,
                                DueDate = dueDate1
                            };
                            ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails> UpdatePaymentInfo = await UpadeteSubscriptionPaymentgetwayDeatilsAsync(request, payementGetwaydeatils);
                        }
                    }
                    else
                    {
                        Error = "Try Now UserSales Order" + OrderInfo.Message;
                        dataApiLogReq.ExceptionMessage = Error;//error msg
                        dataApiLogReq.RefId = SubscriptionsUserId;
                        dataApiLogReq.StatusCode = 2;// success false  
                        dataApiLogReq.ApiName = "Sales Order";
                        dataApiLogReq.ResponseObject = JsonSerializer.Serialize(OrderInfo);
                        ActionResponse sale_order = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                        return ActionResponse.CreateErrorResponse("Process Is  Not Complete", OrderInfo.Message);
                    }
                    //Success
                    SelectResponse<SubscriptionsUser> data = await getSubscribtionUserInfoByIdAsync(rrequest, SubscriptionsUserId);
                    if (data.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("Subscribtion User Info Not found", data.Message);
                    }
                    SubscriptionsUser custInfo = data.Result;
                    string orgName = "";
                    // Only an exact empty string falls back to UserName. A null organization name
                    // is used as it is.
                    if (data.Result.Organigationname == "")
                    {
                        orgName = data.Result.UserName;
                    }
                    else
                    {
                        orgName = data.Result.Organigationname;
                    }

                    //Update stageid in lead
                    Update sqlquery = new Update("galmeliocrm_leads").Value("stageid", stageid).Value("isconvertedtocustomer", true).Value("branchid", SettingsInfo.Result.BranchId).Value("organizationname", orgName).Where(Exp.Eq("leadid", leadid));
                    ActionResponse execute = await _repository.ExecuteAsync(request, sqlquery);
                    if (execute.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("404", "Lead stageid does not updated");
                    }

                    //update organization name in tenants table
                    AppIdentity identity = new AppIdentity("", 0);
                    SelectRequest cmnrequest = new SelectRequest(request.Transaction)
                    {
                        Identity = identity
                    };
                    //get user data if it is common user
                    SelectResponse<Unibase.Platform.Common.Infos.UserDetails> cmnUser_Info = await _userManager.GetUserByPhoneorMailAsync(cmnrequest, custInfo.ContactNumber, custInfo.Email);
                    if (cmnUser_Info.Result != null)
                    {
                        long tenantid = cmnUser_Info.Result.PrimaryTenantId;

                        ActionRequest commonreq = new ActionRequest
                        {
                            Identity = identity
                        };
                        // The tenant name in the shared tenants table is set to the organization
                        // name for the user's primary tenant. The response from this update is not
                        // checked before the procedure call.
                        Update update = new Update("unibasecommon_tenants").Value("tenantname", orgName).Where(Exp.Eq("tenantid", tenantid));
                        ActionResponse result = await _repository.ExecuteAsync(commonreq, update);

                        // Turns commonreq from a common request into one scoped to the user's
                        // primary tenant, so the procedure call below carries that tenant id.
                        commonreq.IsCommonRequest = false;
                        commonreq.Identity.TenantId = tenantid;

                        // The procedure gets the tenant id, the organization name and the
                        // subscription user's name as contact name.
                        List<Parameter> parameters = new();
                        string procedure = "proc_organizationnameupdate";

                        parameters.Add(new Parameter("p_tenantid", tenantid));
                        parameters.Add(new Parameter("p_organizationname", orgName));
                        parameters.Add(new Parameter("p_contactname", data.Result.UserName));
                        ActionResponse tenant_result = null;
                        try
                        {
                            tenant_result = await _repository.ExecuteProcedureAsync(commonreq, procedure, parameters);
                        }
                        catch (Exception ex)
                        {
                            #region Data api Log

                            // Exceptions from the procedure are caught here, apart from the outer
                            // catch. They are logged under "Try Now Update process", with the
                            // stack trace as ResponseObject, and the method returns at once.
                            string Errors = ex.Message;
                            dataApiLogReq.ExceptionMessage = Errors;//error msg
                            dataApiLogReq.RefId = SubscriptionsUserId;
                            dataApiLogReq.StatusCode = 2;// success false  
                            dataApiLogReq.ApiName = "Try Now Update process";
                            dataApiLogReq.ResponseObject = JsonSerializer.Serialize(ex.StackTrace);
                            ActionResponse logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

                            #endregion
                            // The error code is built from the class name, the current method name
                            // and the exception message. The same message is also the response
                            // text.
                            return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());

                        }
                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("Common user does not exist", cmnUser_Info.Message);
                    }
                }
                else
                {
                    // Reached when SaveCustomerAsync failed or returned no id. No lead, order or
                    // invoice work has been done at this point.
                    Error = "Customer " + CustomerInfo.Message;
                    dataApiLogReq.ExceptionMessage = Error;//error msg
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    dataApiLogReq.StatusCode = 2;// success false  
                    dataApiLogReq.ApiName = "Customer";
                    dataApiLogReq.ResponseObject = JsonSerializer.Serialize(CustomerInfo);
                    ActionResponse logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse("404", CustomerInfo.Message + "Process Not Complete");
                }
            }
            catch (Exception ex)
            {
                DataApiLog dataApiLogReq = new DataApiLog();
                string Error = ex.Message;
                dataApiLogReq.ExceptionMessage = Error;//error msg
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;// success false  
                dataApiLogReq.ApiName = "Subscrciption Customer Background process";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize(ex.StackTrace);
                ActionResponse logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
            }
            // Success is returned only after the path through customer, order, invoice, payment,
            // lead update and tenant procedure has finished without any early return or exception.
            return ActionResponse.CreateSuccessResponse("Sucessfully Plan Upgrade");
        }
    }
}
