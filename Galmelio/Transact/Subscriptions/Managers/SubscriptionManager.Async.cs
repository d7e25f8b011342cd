/*
 * Subscription onboarding steps: a payment-details lookup, tenant allocation with a credentials
 * email, customer creation through a dynamic form, order creation through an integration service,
 * and validation of a sign-up before it goes ahead. Each method reads the stored subscription user
 * by id, or by email and contact number, and works with CRM, form, integration and user managers
 * resolved from the dependency container on each call. Only the validation method carries an
 * ActionMethod attribute. SaveCustomerAsync and CreateOrderAsync each open a transaction and
 * commit it only if they started it and reached success.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using System.Collections.Generic;
using Unibase.Data.Expressions;
using Unibase.Helpers;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.Requests;
using Common = Galmelio.CRM.Contacts.Infos;
using System.Dynamic;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using System.Text.Json;
using SubscriptionPaymentDetails = Galmelio.Transact.Subscriptions.Infos.SubscriptionPaymentDetails;


namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {

        /// <summary>
        /// Adds an equality condition on the SubscriptionsUserId property, set to the
        /// SubscriptionOrderId argument, to whatever filter the caller already set. It returns the
        /// single matching row.
        /// </summary>
        public async Task<SelectResponse<SubscriptionPaymentDetails>> GetSubscriptionpaymentDetails(SelectRequest request,long SubscriptionOrderId)
        {
            // The existing filter is read first and combined with &=, so caller conditions are
            // kept rather than replaced.
            Unibase.Data.Expressions.Exp exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(SubscriptionPaymentDetails.Property.SubscriptionsUserId.ToString(), SubscriptionOrderId);
            request.Filter(exp);
            var res = await GetSingleAsync<SubscriptionPaymentDetails>(request);
            return res;
        }
        /// <summary>
        /// Allocates a tenant, then emails the login details, and writes an API log entry after
        /// each step with RefId set to SubscriptionsUserId. The email is only attempted after the
        /// tenant step succeeds, so a tenant failure sends nothing. The results of the log saves
        /// are not checked, so a failed log write does not change the returned response.
        /// </summary>
        public async Task<ActionResponse> AllocateUserAndSendCredentials(ActionRequest request,RegisterTenantUser Tenantreq, SubscriptionsUser custInfo, string Password, string LogInUrl,long SubscriptionsUserId)
        {
            var _dataApiManager = Unibase.Dependency.DependencyConfig.Resolve<IDataApiManager>();
            var _commonManager = Unibase.Dependency.DependencyConfig.Resolve<ICommonManager>();
            string Error = "";
            // One DataApiLog instance is reused for every entry. Each step overwrites RefId,
            // StatusCode, ApiName and ResponseObject before saving it again.
            var dataApiLogReq = new DataApiLog();
            // Tenant allocation runs under a new request with its own new identity instead of the
            // caller's request. The caller's request is still used for saving the logs and sending
            // the email.
            var identity = new AppIdentity("", 0);
            var commonreq = new ActionRequest { Identity = identity };
            ActionResponse TenantInfo = await _commonManager.AllocateEmptyTenantAsync(commonreq, Tenantreq);
            if (TenantInfo.Status == ResponseStatus.Error)
            {
                // On failure the log carries the error status code and the whole serialized
                // response, and the caller gets the tenant step's message.
                Error = "Process Not Complete" + TenantInfo.Message;
                dataApiLogReq.ExceptionMessage = Error;
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = (int)ResponseStatus.Error;
                dataApiLogReq.ApiName = "Create Register Tenant";
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize<ActionResponse>(TenantInfo);
                var logInfo = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Complete ", TenantInfo.Message);
            }
            dataApiLogReq.RefId = SubscriptionsUserId;
            // A status code of 0 marks a successful step in the log.
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Create Register Tenant";
            dataApiLogReq.ResponseObject = JsonSerializer.Serialize<ActionResponse>(TenantInfo);
            var tenantLog_Result = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);

            // The email goes to custInfo.Email with the given password, login URL and user name.
            ActionResponse sendmail = await SendEmailandPassWordtoFormatRegisterUserAsync(request, custInfo.Email, Password, LogInUrl, custInfo.UserName);
            if (sendmail.Status == ResponseStatus.Error)
            {
                dataApiLogReq.RefId = SubscriptionsUserId;
                dataApiLogReq.StatusCode = (int)ResponseStatus.Error;
                dataApiLogReq.ApiName = "Sending Email";
                // On an email error the log stores the serialized Result object, while on success
                // it stores only the Message string.
                dataApiLogReq.ResponseObject = JsonSerializer.Serialize<object>(sendmail.Result);
                var eamillog = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
                return ActionResponse.CreateErrorResponse("Process Not Complete ", sendmail.Message);
            }
            dataApiLogReq.RefId = SubscriptionsUserId;
            dataApiLogReq.StatusCode = 0;
            dataApiLogReq.ApiName = "Sending Email";
            dataApiLogReq.ResponseObject = JsonSerializer.Serialize<string>(sendmail.Message);
            var eamillogk = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            return ActionResponse.CreateSuccessResponse("Process Is complete", sendmail.Message);
        }
        /// <summary>
        /// Creates a CRM customer organization from a stored subscription user by submitting a
        /// dynamic registration form. Every failure returns an error response with code "404". In
        /// that case the commit is skipped, and so is any commit an existing outer transaction
        /// would get here.
        /// </summary>
        public async Task<ActionResponse> SaveCustomerAsync(ActionRequest request, long SubscriptionsUserId)
        {
            SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser> datInfo = new SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser>();
            IFormManager _formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
            IOrganizationManager _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();

            // If the incoming request already has a transaction, StartedLocal is false and the
            // commit near the end is left to whoever started it.
            using (var requestTrans = await request.BeginTransactionAsync("SaveCustomerAsync"))
            {
                // Reads go through this SelectRequest, which shares the request's transaction and
                // identity, so they see the same transactional state as the later form save.
                SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser> UserInfo = await getSubscribtionUserInfoByIdAsync(rrequest, SubscriptionsUserId);
                SelectResponse<Galmelio.CRM.Contacts.Infos.Organization> OrgInfo = await _contactManager.GetOrganizationByOrganizationNameAsync(rrequest, UserInfo.Result.Organigationname);
                // The customer is created only when no organization already has this name;
                // otherwise the method ends with "Customer Alredy Exist".
                if (OrgInfo.Result == null)
                {
                    var orgName = "";
                    // Only an exact empty string falls back to the user name. A null organization
                    // name is passed through unchanged.
                    if (UserInfo.Result.Organigationname == "")
                    {
                        orgName = UserInfo.Result.UserName;
                    }
                    else
                    {
                        orgName = UserInfo.Result.Organigationname; 
                    }
                    // Settings type 1 supplies the branch, designation and tag group for the new
                    // customer. Without those settings nothing is saved.
                    int SettingType = 1;
                    SelectResponse<SubscribtionSettings> SettingsInfo = await getSubscribtionSettingsbyTypeIdAsync(rrequest, SettingType);

                    if (SettingsInfo.Result != null)
                    {
                        string formuniqueid = "galmelio_crm_customer_userregistration_form_subscriptions";
                        var formInfo = await _formManager.GetFormAsync(rrequest, formuniqueid);
                        if (formInfo.Result != null)
                        {
                            var data = UserInfo.Result;
                         
                            // The property names are the field names the registration form
                            // expects. Fields not taken from the user or the settings are filled
                            // with the placeholder "0", and isverified is sent as the string
                            // "false".
                            dynamic expandoObj = new ExpandoObject();
                            expandoObj.addressline1 = data.AddressLine1;
                            expandoObj.branchid = SettingsInfo.Result.BranchId;
                            expandoObj.branchid_DropDownName = "0";
                            expandoObj.cityid = data.City;
                            expandoObj.cityid_addresscity = "0";
                            expandoObj.cin = "0";
                            expandoObj.contactemailid = "0";
                            expandoObj.contactid ="0";
                            expandoObj.contactname = data.UserName;
                            expandoObj.contactnumberid="0";
                            expandoObj.designationid = SettingsInfo.Result.DesignationId;
                            expandoObj.designationid_DropDownName = "0";
                            expandoObj.emailaddress = data.Email;
                            expandoObj.emailnameid="0";
                            expandoObj.groupwisetagid = "0";
                            expandoObj.gstindetailid = "0";
                            expandoObj.gstin_contactid = "0";
                            expandoObj.gstinno = data.GSTNO;
                            expandoObj.isverified = "false";
                            // The organization field receives the organization name, not a numeric
                            // id.
                            expandoObj.organizationid = orgName;
                            expandoObj.organizationtypeid = "1";
                            expandoObj.orgcontactid = "0";
                            expandoObj.taggroupid = SettingsInfo.Result.TagGroupId;
                            expandoObj.phonenumber = data.ContactNumber;
                            expandoObj.referalid = "0";
                            expandoObj.refguid = "0";
                            expandoObj.refid = "0";
                            expandoObj.stageid = "0";
                            expandoObj.userbranchid = "0";
                            expandoObj.username = "0";
                            expandoObj.users_emailaddress = "0";
                            expandoObj.users_phonenumber = "0";
                            // The save uses the original ActionRequest rather than the
                            // SelectRequest, so it runs inside the transaction begun above.
                            var resp = await _formManager.
                            SaveDynamicFormAsync(request, formInfo.Result.FormId, expandoObj);

                            if (resp.Status == ResponseStatus.Error)
                            {
                                return ActionResponse.CreateErrorResponse("404", resp.Message);
                            }

                            if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveCustomerAsync");
                            // The form's result is treated as the new organization's id. For
                            // example, a result of "42" or 42 becomes the long 42.
                            object OrgId = resp.Result;
                            return ActionResponse.CreateSuccessResponse(resp.Message, Convert.ToInt64(OrgId));
                        }
                        return ActionResponse.CreateErrorResponse("404", "Form Does Not Exists");
                    }
                    return ActionResponse.CreateErrorResponse("404", "Subscriptions Settings Not Found");
                }
                return ActionResponse.CreateErrorResponse("404", "Customer Alredy Exist");
            }
        }
        
        /// <summary>
        /// Sends the subscription user's stored order items, together with the given branch and
        /// organization ids, to the integration service "subscription_createorder". It returns that
        /// service's message and its result as a string.
        /// </summary>
        public async Task<ActionResponse> CreateOrderAsync(ActionRequest request, long SubscriptionsUserId, long OrganizationId, long BranchId)
        {
            // This SelectRequest takes request.Transaction as it stands before
            // BeginTransactionAsync below runs.
            SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IIntegratorManager _intergrationManager = Unibase.Dependency.DependencyConfig.Resolve<IIntegratorManager>();
            using (var requestTrans = await request.BeginTransactionAsync("CreateOrderAsync"))
            {
                SelectResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser> UserInfo = await getSubscribtionUserInfoByIdAsync(rrequest, SubscriptionsUserId);
                var ItemInfo = UserInfo.Result.OrderObject;
                ExecuteService executeService = new ExecuteService();
                // The ExpandoObject is filled through its IDictionary view so the keys can be set
                // as strings. It is then cast back for the payload.
                IDictionary<string, object> createOrder = new ExpandoObject();
                createOrder["OrderItems"] = ItemInfo;
                createOrder["BranchId"] = BranchId;
                createOrder["OrganizationId"] = OrganizationId;

                executeService.PayLoad = createOrder as ExpandoObject;
                // The call passes the original request, so it runs inside the transaction opened
                // above. On an error nothing is committed and the service message is returned with
                // code "0".
                var pResult = await _intergrationManager.ExecuteRequestByServiceCodeAsync(request, "subscription_createorder", executeService);
                if (pResult.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("0", pResult.Message);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync("CreateOrderAsync");
                return ActionResponse.CreateSuccessResponse(pResult.Message, pResult.Result.ToString());
            }
        }

        /// <summary>
        /// The attribute exposes this validation as the transact "validationuserinfo" API. It
        /// returns success (true) only if the sign-up data clashes with none of the records checked
        /// below, and it stops at the first clash. A stored but unpaid sign-up can instead get a
        /// "Continues with same Date" success, so the user can resume it.
        /// </summary>
        [ActionMethod(ModuleName = "subscriptions", ApiName = "validationuserinfo", AppName = "transact", Description = " subscripuionuserinfovalidations", MethodName = "validationuserinfo", UniqueName = "galmelio_transact_subscriptions_validationuserinfo", PackageName = "galmelio")]
        public async Task<ActionResponse> SubscripuionUserInfoValidationsAsync(ActionRequest request, SubscribtionUser obj)
        {

            IAppManager appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            IOrganizationManager _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            IContactManager _conManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            IUserManager _userManager = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
            ILeadManager _leadInfo = Unibase.Dependency.DependencyConfig.Resolve<ILeadManager>();
      
            SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            // Validation fails with "417" before any other check when the type 1 subscription
            // settings are missing.
            int SettingType = 1;
            SelectResponse<SubscribtionSettings> SettingsInfo = await getSubscribtionSettingsbyTypeIdAsync(rrequest, SettingType);

            if (SettingsInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("417", "Subscriptions Settings Not Found");
            }
            // If either the email or the contact number is null or empty, no lookups are made and
            // the method falls through to the "404" error at the end.
            if (!string.IsNullOrEmpty(obj.Email) && !string.IsNullOrEmpty(obj.ContactNumber))
            {
                SelectResponse<Galmelio.CRM.Contacts.Infos.Organization> Org_Info = await _contactManager.GetOrganizationByOrganizationNameAsync(rrequest, obj.Organigationname);
                if (Org_Info.Result != null) return ActionResponse.CreateErrorResponse("417", "Company Name Already Exist!");
                // A stored subscription user matching both the email and the contact number either
                // resumes the sign-up, when unpaid, or is rejected, when paid.
                SelectResponse<SubscriptionsUser> info = await getSubscribtionUserInfoAsync(rrequest, obj.Email, obj.ContactNumber);
               
                if (info.Result != null)
                {
                    var paymentstatus = info.Result.PaymentStatus;
                    if (paymentstatus==false)
                    {
                        return ActionResponse.CreateSuccessResponse("200", "Continues with same Date");
                    }
                    else if(paymentstatus == true)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Email And Contact Number Already Exist!");
                    }
                }

                // This is reached with a matching record only when PaymentStatus was neither false
                // nor true, and that record is rejected in the same way.
                if (info.Result != null) { return ActionResponse.CreateErrorResponse("417", "Email And Contact Number Already Exist!"); }

                // The checks then move to CRM data: a contact matching both values, and then any
                // email record with this address.
                SelectResponse<Galmelio.CRM.Contacts.Infos.Contact> contactinfo = await _conManager.GetContactByPhoneEmailAsync(rrequest, obj.ContactNumber, obj.Email);

                if (contactinfo.Result != null) { return ActionResponse.CreateErrorResponse("417", "Email And Contact Number Already Exist!"); }

                SelectResponse<Common.Email> getmailinfo = await _conManager.GetEmailAsync(rrequest, obj.Email);

                if (getmailinfo.Result != null)
                {
                    return ActionResponse.CreateErrorResponse("417", "Email Already Exist!");
                }

                // An unpaid subscription user found by email alone may resume only with the same
                // contact number. Otherwise the reply gives a masked hint of the stored number.
                SelectResponse<SubscriptionsUser> EmailInfo = await getSubscribtionUserInfoByEmailAsync(rrequest, obj.Email);
                if (EmailInfo.Result != null)
                {
                    var paymentstatus = EmailInfo.Result.PaymentStatus;
                    if (paymentstatus == false)
                    {
                        string hiddenContactNumber = string.Empty;
                        // Numbers shorter than 10 characters leave the hint empty. Otherwise every
                        // character except the last four becomes 'x'; for example, "9876543210"
                        // becomes "xxxxxx3210".
                        if (!(EmailInfo.Result.ContactNumber.Length < 10))
                        {
                            hiddenContactNumber = new string('x', EmailInfo.Result.ContactNumber.Length - 4) + EmailInfo.Result.ContactNumber.Substring(EmailInfo.Result.ContactNumber.Length - 4);
                        }
                                                 

                        if (EmailInfo.Result.ContactNumber == obj.ContactNumber)
                        {
                            return ActionResponse.CreateSuccessResponse("200", "Continues with same Date");

                        }
                        
                        else
                        {
                            return ActionResponse.CreateErrorResponse("417", "Please enter registered mobile number ending with " + hiddenContactNumber);
                        }
                    }
                    else if (paymentstatus == true)
                    {
                       return ActionResponse.CreateErrorResponse("417", "Email Already Exist!");
                    }
                }

                // Any subscription user already holding this contact number is rejected, whatever
                // its payment status.
                SelectResponse<SubscriptionsUser> contactInfo = await getSubscribtionUserInfoByContactNoAsync(rrequest, obj.ContactNumber);
                if (contactInfo.Result != null)
                {
                    return ActionResponse.CreateErrorResponse("417", "Contact Number Already Exist!");
                }
                SelectResponse<Galmelio.CRM.Contacts.Infos.Lead> lInfo = await _leadInfo.GetLeadAsync(rrequest,obj.Email);
                // The platform-wide user check runs only when no lead exists for this email, so an
                // email that already belongs to a lead skips it.
                if (lInfo.Result == null)
                {
                    // IsCommonRequest is switched on just for the common user lookup and switched
                    // off again afterwards, so rrequest does not stay flagged. If a match returns
                    // early, the flag is not reset.
                    rrequest.IsCommonRequest = true;
                    SelectResponse<UserDetails> commonUserInfo = await _userManager.GetUserByPhoneorMailAsync(rrequest, obj.ContactNumber, obj.Email);
                    if (commonUserInfo.Result != null)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Email Or ContactNumber Already Exist!");
                    }
                    rrequest.IsCommonRequest = false;
                }
                bool verifyinfo = true;
                return ActionResponse.CreateSuccessResponse("Successfully Verify User Contact and Email", verifyinfo);
            }
                        
            return ActionResponse.CreateErrorResponse("404", "Subscription user app not found");
        }
    }
    }
