/*
 * Allocates a prepared tenant to a newly registered subscriber and writes the subscriber's details
 * into that tenant's database. When the membership user is found, it also writes them into the
 * common database, then emails the login credentials and copies the subscription user and invoice
 * records into the allocated tenant. Control runs as one straight sequence in which each checked
 * step that fails saves an API log entry and returns an error response, so later steps run only
 * after earlier ones succeed. The request identity's TenantId is shared mutable state: it is
 * switched to the allocated tenant before each insert and back to the caller's tenant before each
 * log save. Two helpers resolve managers and delegate the inserts, and two query helpers add an
 * equality filter to the caller's request and fetch one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Managers;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Unibase.Platform.Common.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Managers;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using SubscriptionOrderDetails = Galmelio.Transact.Subscriptions.Infos.SubscriptionOrderDetails;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        /// <summary>
        /// Works in four phases. It gathers the subscriber's address and place names, updates user
        /// data through stored procedures, loads the order, payment, invoice, journal and tenure
        /// values needed for the copies, and then sends mail and inserts the copies. obj supplies
        /// the tenant name, contact and password written by the procedures, while custInfo,
        /// Password and LogInUrl only feed the mail step. Success carries the invoice insert's
        /// message.
        /// </summary>
        public async Task<ActionResponse> AllocateUserAndSendCredentials_Proc(ActionRequest request, RegisterTenantUser obj, SubscriptionsUser custInfo, string Password, string LogInUrl, long SubscriptionsUserId)
        {
            // Managers are resolved from the dependency container on every call rather than held
            // as fields.
            IDataApiManager _dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
            ICommonManager _commonManager = DependencyConfig.Resolve<ICommonManager>();
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            IInvoiceManager invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            CRM.Places.Managers.ICityManager _cityManager = DependencyConfig.Resolve<CRM.Places.Managers.ICityManager>();
            Unibase.Platform.Membership.Managers.IMembershipManager _Membershipmanager = DependencyConfig.Resolve<Unibase.Platform.Membership.Managers.IMembershipManager>();
            // Every location value starts empty, so the procedure still receives a value when the
            // subscriber or city lookup finds nothing.
            string address = string.Empty;
            string city = String.Empty;
            string cityName = string.Empty;
            string districtName = string.Empty;
            string countryName = string.Empty;
            string stateName = string.Empty;
            string countryCode = string.Empty;
            string districtCode = string.Empty;
            string stateCode = string.Empty;
            string cityCode = string.Empty;
            DataApiLog dataApiLogReq = new DataApiLog();
            SelectRequest ssrequest = SelectRequest.FromRequest(request);
            var subscriptioninfo = await getSubscribtionUserInfoByIdAsync(ssrequest, SubscriptionsUserId);
            if (subscriptioninfo.Result != null)
            {
                address = subscriptioninfo.Result.AddressLine1;
                city = subscriptioninfo.Result.City;
            }
            // A null or empty city id becomes 0, for example "" gives 0 and "12" gives 12. A
            // non-numeric city string makes Convert.ToInt64 throw a FormatException.
            var cityInfo = await _cityManager.GetCityByIdAsync(ssrequest, string.IsNullOrEmpty(city) ? 0 : Convert.ToInt64(city));
            if (cityInfo.Result != null)
            {
                cityName = cityInfo.Result.CityName;
                districtName = cityInfo.Result.DistrictName;
                stateName = cityInfo.Result.StateName;
                stateCode = cityInfo.Result.StateCode;
                countryName = cityInfo.Result.CountryName;
                countryCode = cityInfo.Result.CountryCode;
                districtCode = cityInfo.Result.DistrictCode;
                cityCode = cityInfo.Result.CityCode;
            }
            // When no tenant is returned, a log with status code 2 and the serialized response is
            // saved under the caller's request, and an error is returned before any procedure
            // runs.
            var info = await _commonManager.GetAllocateTenantAsync(ssrequest, false);
            if (info.Result == null)
            {
                dataApiLogReq.ExceptionMessage = "Tenant doesn't exist to allocate";
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Allocation Of Tenant";
                dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(info);
                var logInfo = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Tenant doesn't exist to allocate", info.Message);
            }
            // Builds a fresh identity that carries only the allocated tenant id. commonreq has
            // IsCommonRequest false, unlike the request used for the common-data procedure below.
            long tenantid = info.Result.TenantId;
            AppIdentity identity = new AppIdentity("", 0);
            identity.TenantId = tenantid;
            ActionRequest commonreq = new ActionRequest { Identity = identity };
            commonreq.IsCommonRequest = false;
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            string procedure = "proc_updateuserdata";
            // Parameters are bound by name, so each string must match a parameter the procedure
            // declares. The empty strings and the true flag are sent as fixed values.
            parameters.Add(new Unibase.Data.Parameter("p_tenantid", tenantid));
            parameters.Add(new Unibase.Data.Parameter("p_tenantname", obj.TenantName));
            parameters.Add(new Unibase.Data.Parameter("p_unibaseid", ""));
            parameters.Add(new Unibase.Data.Parameter("p_phone", obj.ContactNumber));
            parameters.Add(new Unibase.Data.Parameter("p_email", obj.Email));
            parameters.Add(new Unibase.Data.Parameter("p_contactname", obj.FirstName));
            parameters.Add(new Unibase.Data.Parameter("p_shortcode", ""));
            parameters.Add(new Unibase.Data.Parameter("p_anonymoususerid", ""));
            parameters.Add(new Unibase.Data.Parameter("p_superadm_unibaseid", ""));
            parameters.Add(new Unibase.Data.Parameter("p_isallocatedtenant", true));
            parameters.Add(new Unibase.Data.Parameter("p_UserPassword", obj.Password));
            parameters.Add(new Unibase.Data.Parameter("p_address", address));
            parameters.Add(new Unibase.Data.Parameter("p_gstno", subscriptioninfo.Result.GSTNO));
            parameters.Add(new Unibase.Data.Parameter("p_countryname", countryName));
            parameters.Add(new Unibase.Data.Parameter("p_countrycode", countryCode));
            parameters.Add(new Unibase.Data.Parameter("p_statename", stateName));
            parameters.Add(new Unibase.Data.Parameter("p_statecode", stateCode));
            parameters.Add(new Unibase.Data.Parameter("p_districtname", districtName));
            parameters.Add(new Unibase.Data.Parameter("p_districtcode", districtCode));
            parameters.Add(new Unibase.Data.Parameter("p_cityname", cityName));
            parameters.Add(new Unibase.Data.Parameter("p_citycode", cityCode));
            // Declared outside the try block so that the status check after the catch can read the
            // result.
            ActionResponse tenant_result = null;
            try
            {
                // An exception is logged and returned here. A procedure that returns a Failed
                // status is checked right after, before the common database is updated.
                tenant_result = await _repository.ExecuteProcedureAsync(commonreq, procedure, parameters);
            }
            catch (Exception ex)
            {
                string Errors = ex.Message;
                dataApiLogReq.ExceptionMessage = Errors;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Tenant Db User Data Updation";
                dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(ex.StackTrace);
                var logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
            }
            if (tenant_result.Status == ResponseStatus.Failed)
            {
                dataApiLogReq.ExceptionMessage = "Process Not Complete" + tenant_result.Message;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Create Register Tenant";
                dataApiLogReq.ExceptionMessage = System.Text.Json.JsonSerializer.Serialize(tenant_result);
                var logInfo = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Completed ", tenant_result.Message);
            }
            // Looks up the membership user by email in the allocated tenant's context. Only a
            // found user supplies the UnibaseId needed below, so an unknown email skips the common
            // update and the flow simply continues.
            SelectRequest s_request = SelectRequest.FromRequest(commonreq);
            var _CmnData = await _Membershipmanager.GetUserAsync(s_request, obj.Email);
            if (_CmnData.Result != null)
            {
                ActionRequest Cmnrequestaction = new ActionRequest { Identity = identity };
                // Setting IsCommonRequest to true sends this procedure to the common database
                // rather than the tenant's.
                Cmnrequestaction.IsCommonRequest = true;
                List<Unibase.Data.Parameter> commonparameters = new List<Unibase.Data.Parameter>();
                string commonprocedure = "sp_updatecommondata";
                commonparameters.Add(new Unibase.Data.Parameter("p_tenantid", tenantid));
                commonparameters.Add(new Unibase.Data.Parameter("p_tenantname", obj.TenantName));
                commonparameters.Add(new Unibase.Data.Parameter("p_phone", obj.ContactNumber));
                commonparameters.Add(new Unibase.Data.Parameter("p_unibaseid", _CmnData.Result.UnibaseId));
                commonparameters.Add(new Unibase.Data.Parameter("p_email", obj.Email));
                commonparameters.Add(new Unibase.Data.Parameter("p_userpassword", obj.Password));
                ActionResponse Common_result = null;
                try
                {
                    // Only an exception stops the flow at this point; the returned Common_result
                    // is not inspected afterwards.
                    Common_result = await _repository.ExecuteProcedureAsync(Cmnrequestaction, commonprocedure, commonparameters);
                }
                catch (Exception ex)
                {
                    dataApiLogReq.ExceptionMessage = ex.Message;
                    dataApiLogReq.RefId = SubscriptionsUserId;
                    dataApiLogReq.StatusCode = 2;
                    dataApiLogReq.ApiName = "Commo Db User Data Updation process";
                    dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(ex.StackTrace);
                    var logResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                    return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
                }
                Cmnrequestaction.IsCommonRequest = false;
            }
            // Keeps the caller's tenant id so that every later log save can be restored to it
            // after the request has been pointed at the allocated tenant.
            long apiLogTenantId = request.Identity.TenantId;
            long tenantId = 0;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // These lookups form a chain on the caller's request: the subscriber's order gives the
            // subscription order id, its payment gives the invoice id, and that id drives both the
            // invoice and journal lookups below.
            var subSavedetails = await getSubscribtionUserInfoByIdAsync(srequest, SubscriptionsUserId);
            var subOrderdetails = await getSubscribtionOrderInfoByUserIdAsync(srequest, SubscriptionsUserId);
            long subscriptionOrderId = subOrderdetails.Result.SubscriptionOrderId;
            var subPaymentDetails = await getSubscribtionPaymentDetailsInfoByOrderIdAsync(srequest, subscriptionOrderId);
            long invoiceId = subPaymentDetails.Result.InvoiceId;
            DateTime invoiceDate = subPaymentDetails.Result.DueDate;
            string userOrderId = subPaymentDetails.Result.OrderId;
            // Convert.ToDecimal turns a null total into 0 rather than throwing.
            decimal totalAmount = Convert.ToDecimal(subPaymentDetails.Result.TotalAmount);
            string itemName = string.Empty;
            var itemRes = await itemManager.GetItemAsync(srequest, subSavedetails.Result.PlanId);
            if (itemRes!=null)
            {
                itemName = itemRes.Result.ItemName;
            }
            // The invoice's own DueDate becomes the copy's due date, while the payment's DueDate
            // read above is passed as the invoice date.
            var saveinvoice = await invoiceManager.GetInvoiceAsync(srequest, invoiceId);
            DateTime duedate = saveinvoice.Result.DueDate;
            IVoucherManager journalManager = DependencyConfig.Resolve<IVoucherManager>();
            var invoiceallocInfo = await journalManager.GetJournalDataAsync(srequest, invoiceId);
            string journalNo = invoiceallocInfo.Result.JournalNo;
            // The tenure row for the plan supplies the one-time flag and the price passed to the
            // invoice insert.
            var TenureData = await GetTenureAsync(srequest, subSavedetails.Result.PlanId, subSavedetails.Result.TenureId);
            long itemId = subSavedetails.Result.PlanId;
            int oneTime= TenureData.Result.OneTime;
            Decimal price = TenureData.Result.Price;
            // Reads the most recently allocated tenant from the common allocation table, newest
            // first with at most one row. If no row matches, tenantId stays 0. userObj takes the
            // tenant allocated above.
            var select_sql = new Select("unibasecommon_allocatedtenants").Columns("tenantid").Where(Exp.Eq("isallocated", true)).OrderBy("allocatedtenantid", false).Top(1);
            // Switching srequest to common makes GetDataTableAsync read the common allocation
            // table; srequest is not used again after this query.
            srequest.IsCommonRequest = true;
            parameters = new List<Unibase.Data.Parameter>
            {
                new Unibase.Data.Parameter("isallocated",true)
            };
            var dt = await GetDataTableAsync(srequest, select_sql, parameters);
            // The table is converted to JSON rows and the loop keeps the last row's tenantid. With
            // Top(1) there is at most one row.
            var tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
            for (int i = 0; i < tabledata.Count; i++)
            {
                tenantId = Convert.ToInt64(tabledata[i]["tenantid"]);
            }
         
            // Copies the saved subscriber's fields into the shape that the subscription user
            // manager takes, keyed to the tenant allocated earlier.
            SubscribtionUser userObj = new SubscribtionUser
            {
                TenurePeriod = subSavedetails.Result.TenurePeriod,
                TenantId = tenantid,
                TenureId = subSavedetails.Result.TenureId,
                TotalAmount = subSavedetails.Result.TotalAmount,
                ContactNumber = subSavedetails.Result.ContactNumber,
                SubscriptionUserCount = subSavedetails.Result.SubscriptionUserCount,
                PlanId = subSavedetails.Result.PlanId,
                Email = subSavedetails.Result.Email,
                Organigationname = subSavedetails.Result.Organigationname,
                UserName = subSavedetails.Result.UserName,
                AddressLine1 = subSavedetails.Result.AddressLine1,
            };
            // The queried tenantId is assigned and then replaced by the caller's tenant id, so the
            // logs that follow are saved under the caller's tenant.
            request.Identity.TenantId = tenantId;
            request.IsCommonRequest = false;
            request.Identity.TenantId = apiLogTenantId;
            dataApiLogReq.RefId = SubscriptionsUserId;
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Create Register Tenant";
            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(tenant_result);
            var tenantLog_Result = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            // The mail step runs under the caller's tenant identity. If it fails, the failure is
            // logged and returned before anything is inserted into the allocated tenant.
            var sendmail = await GetMailBodyHtmlAsync(request, custInfo.Email, Password, LogInUrl, custInfo.UserName);
            if (sendmail.Status == ResponseStatus.Failed)
            {
                dataApiLogReq.ExceptionMessage = sendmail.Message;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Sending Email";
                dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(sendmail.Result);
                var eamillog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Completed ", sendmail.Message);
            }
            dataApiLogReq.RefId = SubscriptionsUserId;
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Sending Email";
            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(sendmail.Message);
            var eamillog_result = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            // Each insert runs with the identity switched to the allocated tenant, and every log
            // save after it switches back first, on both the failure path and the success path.
            request.Identity.TenantId = tenantid;
            var subscriptionRes = await InsertSubscriptionUserDataAsync(request,userObj, itemName, cityName);
            if (subscriptionRes.Status == ResponseStatus.Failed)
            {
                request.Identity.TenantId = apiLogTenantId;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Subscription User Data"; 
                dataApiLogReq.ExceptionMessage = System.Text.Json.JsonSerializer.Serialize(subscriptionRes.Message);
                var log = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Completed ", subscriptionRes.Message);
            }
            request.Identity.TenantId = apiLogTenantId;
            dataApiLogReq.RefId = SubscriptionsUserId;
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Subscription User Data";
            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(subscriptionRes.Message);
            var log_result = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            request.Identity.TenantId = tenantid;
            // The tenure id comes from the subscriber record, the item id is the plan id, and the
            // one-time flag and price come from the tenure lookup.
            var subscriptionInvoiceRes = await InsertSubscriptionInvoiceDataAsync(request, invoiceId, invoiceDate, totalAmount, duedate, journalNo, itemId, oneTime,price,subSavedetails.Result.TenureId);
            if (subscriptionInvoiceRes.Status == ResponseStatus.Failed)
            {
                request.Identity.TenantId = apiLogTenantId;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = 2;
                dataApiLogReq.ApiName = "Subscription Invoice Data";
                dataApiLogReq.ExceptionMessage = System.Text.Json.JsonSerializer.Serialize(subscriptionInvoiceRes.Message);
                var invoice = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Completed ", subscriptionInvoiceRes.Message);
            }
            request.Identity.TenantId = apiLogTenantId;
            dataApiLogReq.RefId = SubscriptionsUserId;
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Subscription Invoice Data";
            dataApiLogReq.ResponseObject = System.Text.Json.JsonSerializer.Serialize(subscriptionInvoiceRes.Message);
            var invoice_result = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            // request.Identity is left on the caller's tenant when this success response is
            // returned.
            return ActionResponse.CreateSuccessResponse("Process Is completed", subscriptionInvoiceRes.Message);
        }
        /// <summary>
        /// Resolves the subscription user manager and returns its create response unchanged. The
        /// insert runs with whatever tenant the caller has set on request.Identity.
        /// </summary>
        public async Task<ActionResponse<SubscriptionsUser>> InsertSubscriptionUserDataAsync(ActionRequest request,SubscribtionUser userObj,string itemName,string cityname)
        {
            ISubscriptionsUserManager _subscriptionUserManager = DependencyConfig.Resolve<ISubscriptionsUserManager>();
            var createRes = await _subscriptionUserManager.CreateSubscriptionsUserAsync(request, userObj, itemName, cityname);
            return createRes;
        }
        /// <summary>
        /// Delegates the invoice copy to the subscription invoice manager in the same way, passing
        /// every value through unchanged.
        /// </summary>
        public async Task<ActionResponse> InsertSubscriptionInvoiceDataAsync(ActionRequest request, long invoiceId, DateTime invoiceDate, decimal totalAmount, DateTime duedate, string journalno, long itemid, int onetime, decimal price,int tenure)
        {
            ISubscriptionInvoicesManager _subscriptionInvoiceManager = DependencyConfig.Resolve<ISubscriptionInvoicesManager>();
            var createRes = await _subscriptionInvoiceManager.CreateSubscriptionInvoiceAsync(request, invoiceId, invoiceDate, totalAmount, duedate, journalno,itemid, onetime,price,tenure);
            return createRes;
        }
        //getting subscriptionorder info
        public async Task<SelectResponse<SubscriptionOrderDetails>> GetSubscriptionOrder(SelectRequest request, long SubscriptionsUserId)
        {
            // ANDs an equality on SubscriptionsUserId with any filter already on the request and
            // writes the result back, which changes the caller's request. GetSingleAsync then
            // reads one matching record.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionOrderDetails.Property.SubscriptionsUserId.ToString(), SubscriptionsUserId);
            request.Filter(exp);
            SelectResponse<SubscriptionOrderDetails> res = await GetSingleAsync<SubscriptionOrderDetails>(request);
            return res;
        }

        public async Task<SelectResponse<OrderItem>> GetSubscriptionOrderItems(SelectRequest request, long ItemId)
        {
            // Follows the same AND-and-write-back pattern as GetSubscriptionOrder, using the
            // passed ItemId as the compared value and reading a single OrderItem.
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionOrderDetails.Property.SubscriptionsUserId.ToString(), ItemId);
            request.Filter(exp);
            SelectResponse<OrderItem> res = await GetSingleAsync<OrderItem>(request);
            return res;
        }
    }
}
