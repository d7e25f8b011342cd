/*
 * Subscription endpoints that look up subscription users, orders, payment records and tenure
 * prices, and record the result of a payment. Most lookups add equality conditions to the filter
 * already on the incoming request, then fetch one row with GetSingleAsync or several with
 * GetListAsync. Some lookups chain from one record to the next: organization id to subscription
 * order, then payment record, then biz order id or tenure id. They return a 404 error response at
 * the first record that is missing. UpdatePaymentDeatilsAsync runs inside one transaction: it
 * moves the organization to its "Confirmed" stage and writes the payment fields onto the matching
 * payment detail row. The remaining actions hand off to the payment manager or the reminder
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact;
using Unibase.Platform;
using Galmelio.Transact.Subscriptions.Requests;
using Galmelio.Transact.Orders.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Objects;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Enums;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.Reminders.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Subscriptions;
using Galmelio.Transact.Inventory.Infos;
using SubscriptionOrderDetails = Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails;
using SubscriptionPaymentDetails = Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager
    {
        [SelectMethod(ApiName = "getsubscripuionusertdata", AppName = "transact", Description = "getsubscripuionuserdata", MethodName = "getsubscripuionuserdata", UniqueName = "galmeliotransact_subscriptions_getsubscripuionuserdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orgname")]
        public async Task<SelectResponse<SubscriptionsUser>> GetSubscripuionUserByOrgNameAsync(SelectRequest srequest, string orgName)
        {
            // Takes the filter the caller already set and ANDs the organization-name equality onto
            // it, so the caller's conditions still apply and are only narrowed; writing it back
            // changes the request object the caller passed in.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(SubscriptionsUser.Property.Organigationname.ToString(), orgName);
            srequest.Filter(exp);
            // Returns at most one SubscriptionsUser wrapped in a SelectResponse; callers in this
            // class treat a null Result as "not found".
            var Iteminfo = await GetSingleAsync<SubscriptionsUser>(srequest);
            return Iteminfo;
        }
        /// <summary>
        /// This lookup has no SelectMethod attribute. UpdatePaymentDeatilsAsync uses it to find the
        /// payment detail row whose OrderId string matches, within the caller's transaction-bound
        /// request.
        /// </summary>
        public async Task<SelectResponse<SubscriptionPaymentDetails>> GetSubscribtionsPaymentsByOrderIdAsync(SelectRequest srequest, string OrderId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(SubscriptionPaymentDetails.Property.OrderId.ToString(), OrderId);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<SubscriptionPaymentDetails>(srequest);
            return Iteminfo;
        }

        [SelectMethod(ApiName = "paymentorderitemdata", AppName = "transact", Description = "paymentorderitemdata", MethodName = "paymentorderitemdata", UniqueName = "galmeliotransact_subscriptions_paymentorderitemdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "organizationid")]
        public async Task<SelectResponse<List<OrderItem>>> paymentOrderItemAsync(SelectRequest request, long OrganizationId)
        {
            var items = new List<OrderItem>(); 
            // Step one of the chain: finds the subscription order for the organization; its
            // SubscriptionOrderId is the key for the payment lookup.
            SelectResponse<SubscriptionOrderDetails> orderinfo = await GetSubscripuionOrderDataAsync(request, OrganizationId);
            if(orderinfo.Result==null)
                return SelectResponse<List<OrderItem>>.CreateErrorResponse("404", "Order info doesnot exists");
            var subscriptionorderid=orderinfo.Result.SubscriptionOrderId;
            // Step two: the payment record found here carries the BizOrderId that links to the
            // general order whose items are returned.
            SelectResponse<SubscriptionPaymentDetails> oldpaymentinfo = await GetSubscripuionPaymentBysubscriptionsIdAsync(request, subscriptionorderid);
            if(oldpaymentinfo.Result==null)
                return SelectResponse<List<OrderItem>>.CreateErrorResponse("404", "Payment info doesnot exists");
            // Order items live with the order manager, resolved from the dependency container on
            // each call rather than held as a field.
            IOrderManager ordermanger=DependencyConfig.Resolve<IOrderManager>();
            // Step three: the same request, with any filter changes the earlier lookups made, is
            // passed on to fetch the items of the biz order.
            var iteminfo= await ordermanger._GetOrderItemsAsync(request, oldpaymentinfo.Result.BizOrderId);
            items.AddRange(iteminfo.Result);
            // The items are copied into a fresh list and wrapped in a new response, so only Result
            // is carried over from the order manager's response.
            var response = new SelectResponse<List<OrderItem>>
            {
                Result = items
            };
            return response;
        }

        [SelectMethod(ApiName = "gettenuresperiodandpriceanduser", AppName = "transact", Description = "Get Tenures periodand price user", MethodName = "gettenureperiodandpriceanduser", UniqueName = "galmeliotransact_subscriptions_tenureperiodandpriceanduser", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenure", ParamName3 = "tenureperiod", ParamName4 = "maxuser")]
        public async Task<SelectResponse<SubscriptionTenures>> GetTenurePeriodAndPriceAndMaxUserAsync(SelectRequest request, long ItemId, int Tenure, int TenurePeriod, int MaxUser)
        {
            // Matches the tenure row on all three keys, item, tenure and tenure period, so each
            // combination is expected to identify a single price row.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionTenures.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(SubscriptionTenures.Property.Tenure.ToString(), Tenure);
            exp &= Exp.Eq(SubscriptionTenures.Property.TenurePeriod.ToString(), TenurePeriod);
            request.Filter(exp);
            var res=await GetSingleAsync<SubscriptionTenures>(request);
            if(res.Result==null)
                return SelectResponse<SubscriptionTenures>.CreateErrorResponse("404", "Tenure info doesnot exists");
            // The Price on the tenure row is treated as a per-user amount and multiplied by the
            // requested user count below.
            var userCount=res.Result.Price;
            int defaultUser=0;
            // A MaxUser of zero is billed as one user: with a Price of 200 the result stays 200.
            // With MaxUser 5 the same row yields 1000.
            if(MaxUser==0)
            {
                defaultUser=1;
                var userPay=userCount*defaultUser;
                // Only the returned object's Price is replaced; nothing is written back to the
                // stored tenure row.
                res.Result.Price=userPay;
            }
            else
            {
                var userPayAmount=userCount*MaxUser;
                res.Result.Price=userPayAmount;
            }
            return res;
        }

        [SelectMethod(ApiName = "gettenure", AppName = "transact", Description = "gettenurebyorganizationid", MethodName = "gettenuredata", UniqueName = "galmeliotransact_subscriptions_gettenuredata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "OrganizationId")]
        public async Task<SelectResponse<int>> GetTenurebyOrgangationIdAsync(SelectRequest request, long OrganizationId)
        {
            // Follows the same organization to subscription order to payment record chain as
            // paymentOrderItemAsync, but returns only the TenureId held on the payment record.
            SelectResponse<SubscriptionOrderDetails> orderinfo = await GetSubscripuionOrderDataAsync(request, OrganizationId);
            if(orderinfo.Result!=null){
            SelectResponse<SubscriptionPaymentDetails> oldpaymentinfo = await GetSubscripuionPaymentBysubscriptionsIdAsync(request, orderinfo.Result.SubscriptionOrderId);
            if(oldpaymentinfo.Result!=null){
                var response = new SelectResponse<int>
                {
                    Result = oldpaymentinfo.Result.TenureId
                };
                return response;
            }
            else{
                return SelectResponse<int>.CreateErrorResponse("404", "Payment info doesnot exists");
            }
            }
            else{
                // Each missing link gets its own 404 message, so a caller can tell whether the
                // order or the payment record was absent.
                return SelectResponse<int>.CreateErrorResponse("404", "Order info doesnot exists");
            }
        }

        [ActionMethod(ApiName = "updatepaymentdeatils", AppName = "transact", Description = "UpdatePaymentDeatils", MethodName = "updatepaymentdeatils", UniqueName = "galmelio_transact_subscriptions_updatepaymentdeatils", ModuleName = "subscriptions", PackageName = "galmelio")]
        public async Task<ActionResponse<SubscriptionOrderDetails>> UpdatePaymentDeatilsAsync(ActionRequest request, SubcribtionsPaymentData obj)
        {
            // Every read and write below goes through this transaction. The stage change and the
            // payment-field update are committed together at the end.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // The select request is built on the action's transaction, so these lookups run
                // inside the same transaction that later receives the updates.
                var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                // The payment row is located by the OrderId carried in the incoming payment data.
                // Its OrganizationId drives the stage change, and its OrderId keys the update.
                SelectResponse<SubscriptionPaymentDetails> OrderInfo = await GetSubscribtionsPaymentsByOrderIdAsync(srequest, obj.OrderId);
                #region Updating organization stage
                IOrganizationManager contactManager = DependencyConfig.Resolve<IOrganizationManager>();
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                if (OrderInfo.Result != null)
                {
                    var OrganizationId = OrderInfo.Result.OrganizationId;
                    var orgInfo = await contactManager.GetOrganizationAsync(srequest, OrderInfo.Result.OrganizationId);
                    if (orgInfo.Result != null)
                    {
                        // Looks up the stage named "Confirmed" for the organization's installed
                        // app. If the organization or that stage cannot be found, the stage change
                        // is skipped silently and the payment fields are still written.
                        var newstageinfo = await stageManager.GetStageAsync(srequest, orgInfo.Result.InstalledAppId, "Confirmed");
                        if(newstageinfo.Result!=null)
                        {
                            // Writes the new stageid straight to the organizations table with a
                            // raw Update, using the action request so it joins the open
                            // transaction.
                            var sql = new Update("galmeliocrm_organizations").Value("stageid", newstageinfo.Result.StageId).Where(Exp.Eq("organizationid", OrganizationId));
                            var response = await _repository.ExecuteAsync(request, sql);
                        }
                    }
                }
                #endregion
                // The same result is checked again, so payment fields are only written when a
                // payment row exists for the order id.
                if (OrderInfo.Result != null)
                {
                    string OrderId = OrderInfo.Result.OrderId;
                    // Maps each field of the incoming payment data to its column name; every key
                    // is added once, so Dictionary.Add cannot throw on a duplicate here.
                    Dictionary<string, Object> _values = new Dictionary<string, Object>();
                    _values.Add("bankreference", obj.BankReference);
                    _values.Add("cardbankname", obj.CardbankName);
                    _values.Add("cardcountry", obj.CardCountry);
                    _values.Add("cardnetwork", obj.CardNetwork);
                    _values.Add("cardtype", obj.CardType);
                    _values.Add("cardnumber", obj.CardNumber);
                    _values.Add("cfpaymentid", obj.CFPaymentId);
                    _values.Add("channel", obj.Channel);
                    _values.Add("entity", obj.Entity);
                    _values.Add("iscaptured", obj.IsCaptured);
                    _values.Add("paymentcompletiontime", obj.PaymentCompletiontime);
                    _values.Add("paymentcurrency", obj.PaymentCurrency);
                    _values.Add("paymentgroup", obj.PaymentGroup);
                    _values.Add("paymentmessage", obj.PaymentMessage);
                    _values.Add("paymentmethod", obj.PaymentMethod);
                    _values.Add("paymentstatus", obj.PaymentStatus);
                    _values.Add("paymenttime", obj.PaymentTime);
                    _values.Add("invoiceid", obj.InvoiceId);
                    _values.Add("refdate", obj.RefDate);
                    // The update is keyed on orderid alone, so every payment detail row that
                    // shares this order id receives the same values.
                    Update select = new Update("galmeliotransact_subscriptionpaymentdetails").Values
                     (_values).Where(Exp.Eq("orderid", OrderId));
                    ActionResponse ds = await _repository.ExecuteAsync(request, select);
        
                    // Commits only when StartedLocal is set. A transaction begun by an outer
                    // caller is left for that caller to commit together with its own work.
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<SubscriptionOrderDetails>.CreateSuccessResponse(" Updated Successfully");
                }
                else
                {
                    // On this path nothing is committed, and the error carries an empty code
                    // instead of "404".
                    return ActionResponse<SubscriptionOrderDetails>.CreateErrorResponse("", "OrderId does not exist");
                }
            }
        }
        [ActionMethod(ApiName = "updatepaymentstage", AppName = "transact", Description = "updatepaymentstage", MethodName = "updatepaymentstage", UniqueName = "galmelio_transact_subscriptions_updatepaymentstage", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "invoiceid", ParamName2 = "paymentstatus")]
        public async Task<ActionResponse> UpdatePayementStageAsync(ActionRequest request, long InvoiceId, bool Paymentstatus)
        {
            IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
            // Stage handling for invoices is done entirely by the payment manager. This method
            // only forwards the invoice id and status.
            ActionResponse result = await paymentManager.UpdatePaymentStageAsync(request,InvoiceId,Paymentstatus);
            // The payment manager's ActionResponse is placed inside a new success response as its
            // data rather than returned as it is.
            return ActionResponse.CreateSuccessResponse(" Updated Successfully", result);
        }
        [SelectMethod(ApiName = "getsubscribtionuserplaninfobyorderid", AppName = "transact", Description = "getSubscribtionUserinfobyorderid", MethodName = "getsubscribtionuserplaninfobyorderid", UniqueName = "galmeliotransact_subscriptions_getsubscribtionuserplaninfobyorderid", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid")]
        public async Task<SelectResponse<Item>> GetPlanItemByOrderIdAsync(SelectRequest request, string OrderId)
        {
            // Resolves the subscription user from the order id; the user's PlanId and TenureId
            // together select the plan item.
            SelectResponse<SubscriptionsUser> UserInfo = await getSubscribtionUserInfoByOrderIdAsync(request, OrderId);
            if(UserInfo.Result!=null){
            // Both ids come from the same user record; if no matching plan item is found, a
            // separate 404 is returned below.
            var PlanInfo=await GetPlanItemAsync(request,UserInfo.Result.PlanId,UserInfo.Result.TenureId);
            if(PlanInfo.Result!=null){
                var response = new SelectResponse<Item>
                {
                    Result = PlanInfo.Result
                };
                return response;
            }
            else{
                return SelectResponse<Item>.CreateErrorResponse("404", " info doesnot exists");
            }
            }
            else{
                return SelectResponse<Item>.CreateErrorResponse("404", "info doesnot exists");
            }
        }
        [SelectMethod(ApiName = "gettenuresperiodandprice", AppName = "transact", Description = "Get Tenures periodand price", MethodName = "gettenureperiodandprice", UniqueName = "galmeliotransact_subscriptions_tenureperiodandprice", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenure", ParamName3 = "tenureperiod")]
        public async Task<SelectResponse<SubscriptionTenures>> GetTenurePeriodAndPriceAsync(SelectRequest request, long ItemId, int Tenure, int TenurePeriod)
        {
            // Uses the same three-key match as GetTenurePeriodAndPriceAndMaxUserAsync, but returns
            // the stored Price unchanged, with no user-count multiplication.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionTenures.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(SubscriptionTenures.Property.Tenure.ToString(), Tenure);
            exp &= Exp.Eq(SubscriptionTenures.Property.TenurePeriod.ToString(), TenurePeriod);
            request.Filter(exp);
            var Iteminfo = await GetSingleAsync<SubscriptionTenures>(request);
            return Iteminfo;
        }
        [SelectMethod(ApiName = "gettenureslist", AppName = "transact", Description = "Get Tenures list", MethodName = "gettenurelist", UniqueName = "galmeliotransact_subscriptions_tenurelist", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenure")]
        public async Task<SelectResponse<List<SubscriptionTenures>>> GetTenureListAsync(SelectRequest request, long ItemId, int Tenure)
        {
            Exp exp = request.Filter();
            // Filters on item and tenure only, leaving TenurePeriod open, so the list holds one
            // row per tenure period defined for that pair.
            exp &= Exp.Eq(SubscriptionTenures.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(SubscriptionTenures.Property.Tenure.ToString(), Tenure);
            request.Filter(exp);
            var Iteminfo = await GetListAsync<SubscriptionTenures>(request);
            return Iteminfo;
        }
        [SelectMethod(ApiName = "getorderybbizorderid", AppName = "transact", Description = "getsubscripuionorder by bizorderid", MethodName = "getsubscripuionorderbybizorderid", UniqueName = "galmeliotransact_subscriptions_orderbybizorderid", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "bizorderid")]
        public async Task<SelectResponse<SubscriptionOrderDetails>> GetSubscripuionOrderDataByBizOrderIdAsync(SelectRequest srequest, long BizOrderid)
        {
            Exp exp = srequest.Filter();
            // Matches on the numeric BizOrderId and returns at most one subscription order, the
            // reverse of following a payment record's BizOrderId forward.
            exp &= Exp.Eq(SubscriptionOrderDetails.Property.BizOrderId.ToString(), BizOrderid);
            srequest.Filter(exp);
            var Iteminfo = await GetSingleAsync<SubscriptionOrderDetails>(srequest);
            return Iteminfo;
        }
        [ActionMethod(ApiName = "subscribeuserrepayementprocess", AppName = "transact", Description = "subscriptionsrepayment", MethodName = "subscribeuserrepayementprocess", UniqueName = "galmelio_transact_subscriptions_subscriptionsrepay", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "orderid")]
        public async Task<ActionResponse> SubscribeUserRepayementProcessApiAsync(ActionRequest request, string OrderId)
        {
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            // A new request is built carrying only the caller's identity, with rule actions
            // disabled, so the repayment work runs without the caller's transaction or filters.
            ActionRequest areq = new ActionRequest() { Identity = request.Identity, DisableRuleAction = true };
            // The reply is prepared before the task is started and is returned whatever the
            // repayment process later produces.
            var responseback = ActionResponse.CreateSuccessResponse("You will get notification after Process Is done");
            // Hands a lambda around SubscribeUsersRepaymentProcessAsync to the reminder manager's
            // RunUnibaseTaskAsync under the label given, with the final flag set to true.
            await _reminderManager.RunUnibaseTaskAsync<Task<ActionResponse>>(areq, "Save CustmerInfo ", async () => await SubscribeUsersRepaymentProcessAsync(areq,OrderId), true);
            return responseback;
        }
    }
    }
