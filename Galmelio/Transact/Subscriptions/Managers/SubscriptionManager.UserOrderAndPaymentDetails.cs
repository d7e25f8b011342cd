/*
 * Saves and reads subscription registration data: a subscriber record with its order details, an
 * order-details record, and payment-gateway records. Each save opens a transaction on the request
 * and uses the same pattern: an id of zero builds a new entity, a nonzero id loads the stored one
 * through _repository.GetAsync. It then copies fields from the incoming object, saves through
 * _repository.SaveAsync, and commits only when requestTrans.StartedLocal is true. The subscriber
 * and order saves read the saved row back through the lookup methods further down. Those lookups
 * extend the SelectRequest's current filter with one or two equality conditions and fetch a single
 * record with GetSingleAsync.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Subscriptions.Entities;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using System.Text.Json;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Transact.Subscriptions.Managers
{
    partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Creates or updates a subscriber and returns the row read back by id. It returns error
        /// 417 when no subscription settings of type 1 are found, and error 404 when the
        /// registration app lookup returns nothing or the save fails.
        /// </summary>
        [ActionMethod(
            ApiName = "savesubscriptionsuser",
            AppName = "transact",
            Description = "savesubcriptionsinfo",
            MethodName = "savesubcriptionuserinfo",
            ModuleName = "subscriptions",
            PackageName = "galmelio",
            UniqueName = "galmelio_transact_subscriptions_savesubcribtionsuserinfo"
             )]
        public async Task<ActionResponse<SubscriptionsUser>> SaveSubscripuionUserInfoAsync(ActionRequest request,SubscribtionUser obj)
        {
            // Starts as an empty response; if the saved id comes back as 0, the success response
            // carries this object's untouched Result.
            SelectResponse<SubscriptionsUser> datInfo = new SelectResponse<SubscriptionsUser>();
            SubscriptionUserEntities entity;
            // The early error returns leave this using block without reaching the commit.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var _contactManager = DependencyConfig.Resolve<IOrganizationManager>();
                var _conManager = DependencyConfig.Resolve<IContactManager>();
                // Reads in this method, including the read-back after the save, go through this
                // SelectRequest, which carries the same transaction and identity as the action
                // request.
                var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                // Settings of type 1 must exist before any subscriber can be saved; the settings
                // result itself is not used further here.
                int SettingType = 1;
                var SettingsInfo = await getSubscribtionSettingsbyTypeIdAsync(rrequest, SettingType);
                if (SettingsInfo.Result == null)
                {
                    return ActionResponse<SubscriptionsUser>.
                        CreateErrorResponse("417", "Subscriptions Settings Not Found");
                }
                 // An id of zero means a new subscriber. Only new records take PlanId, TenureId
                 // and TenurePeriod from the input; an update keeps the stored values for these
                 // three.
                 if(obj.SubscriptionsUserId == 0)
                {
                    entity = new SubscriptionUserEntities { __IsNewEntity = true };
                    entity.PlanId = obj.PlanId;
                    entity.TenureId = obj.TenureId; ;
                    entity.TenurePeriod = obj.TenurePeriod;


                }
                else
                {
                    entity = new SubscriptionUserEntities { __IsNewEntity = false };
                    entity.__Id = obj.SubscriptionsUserId;
                    entity.SubscriptionsUserId = obj.SubscriptionsUserId;
                    // Updates start from the stored row, so any column not assigned below keeps
                    // its saved value.
                    entity = await _repository.GetAsync<SubscriptionUserEntities>(rrequest, obj.SubscriptionsUserId);

                }
                // The subscriber is tied to the installed instance of this app. If the app lookup
                // returns no result, nothing is saved and the method falls through to the 404
                // response at the end.
                string appUniqId = "Galmelio_Extension_Transact_SubscriptionRegistration_App_SubscriptionRegistration";
                var appinfo = await appManager.GetInstalledAppAsync(rrequest, appUniqId);
                if (appinfo.Result != null)
                {
                    long installappid = appinfo.Result.InstalledAppId;
                    entity.UserName = obj.UserName;
                    entity.Email = obj.Email;
                    entity.AddressLine1 = obj.AddressLine1;
                    entity.GSTNO = obj.GSTNO;
                    entity.City = obj.City;
                    entity.ContactNumber = obj.ContactNumber;
                    entity.OrderObject = obj.OrderObject;
                    entity.OrderToken = obj.OrderToken;
                    entity.OrderId=obj.OrderId;
                    entity.Organigationname=obj.Organigationname;
                    entity.TotalAmount = obj.TotalAmount;
                    // Stores the installed app's id from the lookup above, not a value supplied by
                    // the caller.
                    entity.Installedappid = installappid;
                    entity.SubscriptionUserCount = obj.SubscriptionUserCount;
                    // Every save, new or update, resets PaymentStatus to false. The contact-number
                    // lookup below therefore reports this subscriber as not existing until
                    // PaymentStatus is set to true elsewhere.
                    entity.PaymentStatus = false;

                    // The save takes the ActionRequest itself, while the reads use the
                    // SelectRequest built from its transaction.
                    var data = await _repository.SaveAsync<SubscriptionUserEntities>(request, entity);
                    if (data.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<SubscriptionsUser>.
                            CreateErrorResponse("404", data.Message);
                    }
                    // A zero id after a successful save skips the read-back, and the success
                    // response then carries no fresh row.
                    if (data.Result.__Id != 0)
                    {
                        datInfo = await getSubscribtionUserInfoByIdAsync(rrequest, data.Result.__Id);
                    }
                    // The commit happens only after the read-back, so the re-read runs inside the
                    // still-open transaction.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<SubscriptionsUser>.CreateSuccessResponse("Subscription User Save Successfully", datInfo.Result);
                }
                return ActionResponse<SubscriptionsUser>.
                    CreateErrorResponse("404", "Subscription user app not found");
            }

        }

        /// <summary>
        /// Creates or updates an order-details row linked to a subscriber through
        /// SubscriptionsUserId, then returns the row read back by its id.
        /// </summary>
        public async Task<ActionResponse<Infos.SubscriptionOrderDetails>> SaveSubscripuionOrderDataUpdateAsync(ActionRequest request, Requests.SubscriptionOrderDetails obj)
        {
            var data = new SelectResponse<Infos.SubscriptionOrderDetails>();
            Entities.SubscriptionOrderDetails entity;
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                // Unlike the subscriber save, both the new and the update path overwrite TenureId
                // and TenurePeriod, along with every other field assigned below.
                if (obj.SubscriptionOrderId == 0)
                {
                    entity = new Entities.SubscriptionOrderDetails { __IsNewEntity = true };

                }
                else
                {
                    entity = new Entities.SubscriptionOrderDetails { __IsNewEntity = false };
                    entity.__Id = obj.SubscriptionOrderId;
                    entity.SubscriptionOrderId = obj.SubscriptionOrderId;
                    // The loaded entity replaces the one built above, so fields not assigned below
                    // keep their stored values.
                    entity = await _repository.GetAsync<Entities.SubscriptionOrderDetails>(rrequest, obj.SubscriptionOrderId);

                }
                entity.BranchId = obj.BranchId;
                entity.OrganizationId = obj.OrganizationId;
                entity.PlanItemId = obj.PlanItemId;
                entity.BizOrderId = obj.BizOrderId;
                entity.TenureId = obj.TenureId; ;
                entity.TenurePeriod = obj.TenurePeriod;
                entity.SubscriptionsUserId = obj.SubscriptionsUserId;
                // A failed save returns 404 with the repository's message and skips the commit.
                var suborderInfo = await _repository.SaveAsync<Entities.SubscriptionOrderDetails>(request, entity);
                if (suborderInfo.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<Infos.SubscriptionOrderDetails>.
                        CreateErrorResponse("404", suborderInfo.Message);
                }
                // Here the commit comes before the read-back, the reverse of the subscriber save;
                // the read still uses the SelectRequest built on request.Transaction.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // A zero id skips the read, and the success response then carries the empty Result
                // of the response created at the start.
                if (suborderInfo.Result.__Id != 0)
                {
                    data = await GetSubscripuionOrderDataIdAsync(rrequest, suborderInfo.Result.__Id);
                }
                return ActionResponse<Infos.SubscriptionOrderDetails>.CreateSuccessResponse("Subscription Order Successfully", data.Result);
            }

        }


        /// <summary>
        /// Creates or updates a payment record from payment-gateway data and returns a success
        /// response with a null result, without reading the saved row back.
        /// </summary>
        [ActionMethod(
            ApiName = "savesubscriptionpaymentgetwaydeatils",
            AppName = "transact",
            Description = "savesubcriptionspaymentinfo",
            MethodName = "savesubscriptionPaymentgetwaydeatils",
            ModuleName = "subscriptions",
            PackageName = "galmelio",
            UniqueName = "galmelio_transact_subscriptions_savesubscriptionpaymentgetwaydeatils"
             )]

        public async Task<ActionResponse<Infos.SubscriptionPaymentDetails>> SaveSubscriptionPaymentgetwayDeatilsAsync(ActionRequest request, SubcribtionsPaymentData obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                Entities.SubscriptionPaymentDetails entity;
                // Zero creates a new payment row; any other id loads the stored row, and the
                // fields below are copied over it.
                if (obj.SubscriptionPaymentId == 0)
                {
                    entity = new Entities.SubscriptionPaymentDetails { __IsNewEntity = true };

                }
                else
                {
                    entity = new Entities.SubscriptionPaymentDetails { __IsNewEntity = false };
                    entity.__Id = obj.SubscriptionPaymentId;
                    entity.SubscriptionPaymentid = obj.SubscriptionPaymentId;
                    entity = await _repository.GetAsync<Entities.SubscriptionPaymentDetails>(srequest, obj.SubscriptionPaymentId);
                }
                // Copies the gateway's payment fields one to one into the lower-case entity
                // columns.
                entity.bankreference = obj.BankReference;
                entity.cardbankname = obj.CardbankName;
                entity.cardcountry= obj.CardCountry;
                entity.cardnetwork= obj.CardNetwork;
                entity.cardtype= obj.CardType;
                entity.cardnumber = obj.CardNumber;
                entity.cfpaymentid = obj.CFPaymentId;
                entity.channel = obj.Channel;
                entity.entity = obj.Entity;
                entity.iscaptured= obj.IsCaptured;
                entity.paymentcompletiontime = obj.PaymentCompletiontime;
                entity.paymentcurrency = obj.PaymentCurrency;
                entity.paymentgroup = obj.PaymentGroup;
                entity.paymentmessage= obj.PaymentMessage;
                entity.paymentmethod= obj.PaymentMethod;
                entity.paymentstatus = obj.PaymentStatus;
                entity.paymenttime = obj.PaymentTime;

                // Copies the invoice, order and contact details that link this payment to a
                // subscription order.
                entity.InvoiceId= obj.InvoiceId;
                entity.OrderId= obj.OrderId;
                entity.OrderToken = obj.OrderToken;
                entity.RefDate= obj.RefDate;
                entity.TotalAmount= obj.TotalAmount;
                entity.UpiId= obj.UpiId;
                entity.Phone = obj.Phone;
               // DueDate goes through Convert.ToDateTime here, so a null input is stored as
               // DateTime.MinValue; the update method below assigns it directly.
               entity.DueDate = Convert.ToDateTime(obj.DueDate);

                // A failed save returns 404 with the repository message and leaves without
                // committing.
                var intPaymentInfo = await _repository.SaveAsync<Entities.SubscriptionPaymentDetails>(request, entity);
                if (intPaymentInfo.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<Infos.SubscriptionPaymentDetails>.
                        CreateErrorResponse("404", intPaymentInfo.Message);
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                return ActionResponse<Infos.SubscriptionPaymentDetails>.CreateSuccessResponse("Subscription Payment Saved Successfully", null);

            }

        }

        /// <summary>
        /// Sets only the fields that link a payment to an order, invoice and tenure. Other payment
        /// columns keep their stored values on update or their entity defaults on create. It
        /// returns the same success message as the save method, with a null result.
        /// </summary>
        public async Task<ActionResponse<Infos.SubscriptionPaymentDetails>> UpadeteSubscriptionPaymentgetwayDeatilsAsync(ActionRequest request, SubcribtionsPaymentData obj)

        {

            using (var requestTrans = await request.BeginTransactionAsync())

            {

                var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                Entities.SubscriptionPaymentDetails entity;

                if (obj.SubscriptionPaymentId == 0)
                {
                    entity = new Entities.SubscriptionPaymentDetails { __IsNewEntity = true };

                }
                else
                {
                    entity = new Entities.SubscriptionPaymentDetails { __IsNewEntity = false };
                    entity.__Id = obj.SubscriptionPaymentId;
                    entity.SubscriptionPaymentid = obj.SubscriptionPaymentId;
                    // Loads the stored payment row, so gateway fields written by the save method
                    // are preserved.
                    entity = await _repository.GetAsync<Entities.SubscriptionPaymentDetails>(srequest, obj.SubscriptionPaymentId);
                }

                entity.InvoiceId = obj.InvoiceId;
                entity.SubscriptionOrderId=obj.SubscriptionOrderId;
                entity.InvoiceId = obj.InvoiceId;
                entity.RefDate = obj.RefDate;
                entity.BizOrderId = obj.BizOrderId;
                entity.TenureId = obj.TenureId;
                entity.DueDate = obj.DueDate;

                // The save result is not inspected; the method goes on to commit and report
                // success.
                var intPaymentInfo = await _repository.SaveAsync<Entities.SubscriptionPaymentDetails>(request, entity);

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                return ActionResponse<Infos.SubscriptionPaymentDetails>.CreateSuccessResponse("Subscription Payment Saved Successfully", null);

            }

        }

        /// <summary>
        /// Finds one order-details row by its id. The condition is ANDed onto the request's current
        /// filter and written back into the request, so reusing the same SelectRequest for another
        /// lookup keeps this condition.
        /// </summary>
        public async Task<SelectResponse<Infos.SubscriptionOrderDetails>> GetSubscripuionOrderDataIdAsync(SelectRequest srequest, long SubscriptionOrderId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Infos.SubscriptionOrderDetails.Property.SubscriptionOrderId.ToString(), SubscriptionOrderId);
            srequest.Filter(exp);
            var Iteminfo = await base.GetSingleAsync<Infos.SubscriptionOrderDetails>(srequest);
            return Iteminfo;
        }

        /// <summary>
        /// Finds one subscriber whose email matches, using Exp.EqString on top of any existing
        /// filter; the next two methods do the same for user name and organization name.
        /// </summary>
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByEmailAsync(SelectRequest request, string Email)
        {
            Exp exp = request.Filter();
            exp &= Exp.EqString(SubscriptionsUser.Property.Email.ToString(), Email);
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            return data;
        }
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByUserNameAsync(SelectRequest request, string UserName)
        {
            Exp exp = request.Filter();
            exp &= Exp.EqString(SubscriptionsUser.Property.UserName.ToString(), UserName);
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            return data;
        }
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByOrgNameAsync(SelectRequest request, string organizationName)
        {
            Exp exp = request.Filter();
            exp &= Exp.EqString(SubscriptionsUser.Property.Organigationname.ToString(), organizationName);
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            return data;
        }
        /// <summary>
        /// Returns the subscriber for a contact number only when that subscriber has PaymentStatus
        /// true.
        /// </summary>
        [SelectMethod(
            ApiName = "getsubscribtionuserinfobycontactno",
            AppName = "transact",
            Description = "getsubscribtionuserinfobycontactno",
            MethodName = "getsubscribtionuserinfobycontactno",
            ModuleName = "subscriptions",
            PackageName = "galmelio",
            UniqueName = "galmeliotransact_subscriptions_getsubscribtionuserinfobycontactno",
            ParamName1= "contactnumber"
             )]
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByContactNoAsync(SelectRequest request, string ContactNumber)
        {
            // A null or empty number skips the lookup and ends at the 404 "Phonenumber Empty"
            // response.
            if (!string.IsNullOrEmpty(ContactNumber))
            {
                Exp exp = request.Filter();
                exp &= Exp.Eq(SubscriptionsUser.Property.ContactNumber.ToString(), ContactNumber);
                request.Filter(exp);

                var data = await GetSingleAsync<SubscriptionsUser>(request);
                // A missing row returns an error carrying the code from the lookup response.
                if (data.Result == null)
                {
                    return SelectResponse<SubscriptionsUser>.
                CreateErrorResponse(data.Code, "Phonenumber doesn't exist");
                }
                SubscriptionsUser info = data.Result;
                // An unpaid subscriber gets the same "doesn't exist" message as a missing one, but
                // with code "200", so callers can tell the two cases apart only by the code.
                if (info.PaymentStatus == false)
                {
                    return SelectResponse<SubscriptionsUser>.
                CreateErrorResponse("200", "Phonenumber doesn't exist");
                }
                // Should PaymentStatus hold neither false nor true, control falls through to the
                // final 404 response.
                if (info.PaymentStatus == true)
                {
                    return SelectResponse<SubscriptionsUser>.CreateSuccessResponse(data.Message, info, data.TotalRecords);
                }

            }

            return SelectResponse<SubscriptionsUser>.
               CreateErrorResponse("404", "Phonenumber Empty");

        }

        /// <summary>
        /// Returns the subscriber whose email and contact number both match. The email uses Exp.Eq
        /// and the contact number a case-insensitive comparison.
        /// </summary>
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoAsync(SelectRequest request, string Email,  string ContactNumber)
        {
            var exp = (
                  Exp.And(
                      Exp.Eq(SubscriptionsUser.Property.Email.ToString(), Email),
                      Exp.EqCaseInSensitive(SubscriptionsUser.Property.ContactNumber.ToString(), ContactNumber))
                      );

            // Unlike the other lookups, this one checks whether the request has a filter and uses
            // the new condition alone when it has none.
            exp = (request.Filter() == null) ? exp : request.Filter() & exp;
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            // A missing match returns an error with the lookup's code and a combined email/phone
            // message.
            if (data.Result == null)
            {
                return SelectResponse<SubscriptionsUser>
                .CreateErrorResponse(data.Code, "Email/Phonenumber doesn't exist");
            }
            SubscriptionsUser info = data.Result;
            return SelectResponse<SubscriptionsUser>.CreateSuccessResponse(data.Message, info, data.TotalRecords);
        }

        /// <summary>
        /// Finds one subscriber by id; the subscriber save uses this for its read-back.
        /// </summary>
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByIdAsync(SelectRequest request,long SubscriptionsUserId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionsUser.Property.SubscriptionsUserId.ToString(), SubscriptionsUserId);
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            return data;
        }
        /// <summary>
        /// Returns a single order-details row for a subscriber id; if several orders share that id,
        /// which one comes back depends on GetSingleAsync.
        /// </summary>
        public async Task<SelectResponse<Infos.SubscriptionOrderDetails>> getSubscribtionOrderInfoByUserIdAsync(SelectRequest request, long SubscriptionsUserId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.SubscriptionOrderDetails.Property.SubscriptionsUserId.ToString(), SubscriptionsUserId);
            request.Filter(exp);
            var data = await GetSingleAsync<Infos.SubscriptionOrderDetails>(request);
            return data;
        }

        /// <summary>
        /// Returns a single payment row for an order id, filtered the same way.
        /// </summary>
        public async Task<SelectResponse<Infos.SubscriptionPaymentDetails>> getSubscribtionPaymentDetailsInfoByOrderIdAsync(SelectRequest request, long SubscriptionOrderId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.SubscriptionPaymentDetails.Property.SubscriptionOrderId.ToString(), SubscriptionOrderId);
            request.Filter(exp);
            var data = await GetSingleAsync<Infos.SubscriptionPaymentDetails>(request);
            return data;
        }

        /// <summary>
        /// Finds one subscriber by the order id stored on the subscriber record. The id is compared
        /// as a string, and the lookup result is passed back unchanged, including when nothing
        /// matches.
        /// </summary>
        [SelectMethod(
            ApiName = "getuserinfobyorderid",
            AppName = "transact",
            Description = "getUserinfobyorderid",
            MethodName = "getuserinfobyorderid",
            ModuleName = "subscriptions",
            PackageName = "galmelio",
            UniqueName = "galmeliotransact_subscriptions_getuserinfobyorderid",
            ParamName1= "orderid"
             )]
        public async Task<SelectResponse<SubscriptionsUser>> getSubscribtionUserInfoByOrderIdAsync(SelectRequest request, string OrderId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(SubscriptionsUser.Property.OrderId.ToString(), OrderId);
            request.Filter(exp);
            var data = await GetSingleAsync<SubscriptionsUser>(request);
            return data;
        }



    }
}
