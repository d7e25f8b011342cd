/*
 * Serves SMS providers and senders as lookups and autocomplete options, stores SMS records, and
 * sends messages through a sender's outgoing URL template. A send request enters through the batch
 * action, which calls SendSmsAsync once per recipient. SendSmsAsync resolves the phone number and
 * sender, saves a Draft record through the three-argument SaveSmsAsync, then fills in the sender's
 * URL, calls it, sets the status and writes the status back through UpdateSmsStatusAsync. The send
 * runs inside a transaction on the request, and it commits or rolls back only when that
 * transaction was started locally. Each getter ANDs its own condition onto any filter already on
 * the request.
 */
using Galmelio.Communication.Entities;
using Galmelio.Communication.Infos;
using Galmelio.Communication.Requests;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Security;
using Galmelio.Communication.Enums;
using Unibase.Platform.Data;
using System.Data;
using Sms = Galmelio.Communication.Infos.Sms;

namespace Galmelio.Communication.Managers
{
    /// <summary>
    /// Gets its list, single and connection helpers from BaseManager and uses the inherited
    /// _nsRepository and _nsdbContext members for entity saves and counts.
    /// </summary>
    internal class SmsManager : BaseManager, ISmsManager
    {
        #region SmsProvider

        #region get

        /// <summary>
        /// The SelectMethod attribute lists the parameters this lookup exposes by name: term and
        /// authtoken.
        /// </summary>
        [SelectMethod("sms providersautocomplete", Description = ("to smsprovidersautocomplete"), UniqueName = ("galmelio_communication_sms_smsprovidersautocomplete"), MethodName = ("SmsProvidersAutocomplete"), AppName = ("communications"), ModuleName = ("sms"), PackageName = ("galmelio"), ParamName1 = ("term"), ParamName2 = ("authtoken"))]
        public async Task<SelectResponse<List<Option>>> SmsProvidersAutoCompleteAsync(SelectRequest srequest, string term, string authtoken)
        {
            // A term of "undefined" is treated like an empty term, so the full provider list is
            // returned.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                var filter = srequest.Filter();
                // Exp.Eq adds an equality condition on the provider name and ANDs it onto whatever
                // filter the caller already set.
                filter &= Exp.Eq(SmsProvider.Property.SmsProviderName.ToString(), term);
                // Writes the combined filter back onto the same request, which
                // GetSmsProvidersAsync then reads.
                srequest.Filter(filter);
            }

            var data = await GetSmsProvidersAsync(srequest);
            var options = new List<Option>();
            // When nothing matches, a single "No Data found" option with an empty value is
            // returned instead, so TotalRecords becomes 1 rather than 0.
            if (data.Result.Count() > 0)
                options = data.Result.Select(obj => new Option(obj.SmsProviderName, obj.SmsProviderId.ToString())).ToList();
            else
            {
                options.Add(new Option("No Data found", "", ""));
            }
            // TotalRecords is the number of options built here, not a count of stored rows.
            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count

            };
            return responseResult;
        }
        public async Task<SelectResponse<List<SmsProvider>>> GetSmsProvidersAsync(SelectRequest request)
        {
            return await base.GetListAsync<SmsProvider>(request);
        }
      

        /// <summary>
        /// The id condition is added alone when the request has no filter; otherwise it is ANDed
        /// with the existing one. Every single-item getter below follows this pattern.
        /// </summary>
        public async Task<SelectResponse<SmsProvider>> GetSmsProviderAsync(SelectRequest request, long SmsProviderId)
        {
            Exp filter = Exp.Eq(SmsProvider.Property.SmsProviderId.ToString(), SmsProviderId);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetSingleAsync<SmsProvider>(request.Filter(filter));
        }
        #endregion
        #endregion

        #region SmsSender
        #region get
        /// <summary>
        /// Works like the provider autocomplete, but its results are limited to senders of one
        /// provider.
        /// </summary>
        [SelectMethod("sms senderautocomplete", Description = ("to smssenderautocomplete"), UniqueName = ("galmelio_communication_sms_smssenderautocomplete"), MethodName = ("SmsSenderAutocomplete"), AppName = ("communications"), ModuleName = ("sms"), PackageName = ("galmelio"), ParamName1 = ("smsproviderid"), ParamName2 = ("term"), ParamName3 = ("authtoken"))]
        public async Task<SelectResponse<List<Option>>> SmsSenderAutoCompleteAsync(SelectRequest srequest, long SmsProviderId, string term, string authtoken)
        {
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                var filter = srequest.Filter();
                // The term is matched against the Name property, while the option labels are taken
                // from SmsSenderName.
                filter &= Exp.Eq(SmsSender.Property.Name.ToString(), term);
                srequest.Filter(filter);
            }

            // The two-argument overload adds the SmsProviderId condition on top of the term filter
            // set above.
            var data = await GetSmsSendersAsync(srequest, SmsProviderId);
            var options = new List<Option>();
            if (data.Result.Count() > 0)
                options = data.Result.Select(obj => new Option(obj.SmsSenderName, obj.SmsSenderId.ToString())).ToList();
            else
            {
                options.Add(new Option("No Data found", "", ""));
            }
            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count

            };
            return responseResult;
        }
        /// <summary>
        /// Returns one sender whose SmsSenderName equals the given name exactly.
        /// </summary>
        public async Task<SelectResponse<SmsSender>> GetSmsSenderBySenderNameAsync(SelectRequest request, string sendername)
        {
            Exp filter = Exp.Eq(SmsSender.Property.SmsSenderName.ToString(), sendername);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetSingleAsync<SmsSender>(request.Filter(filter));
        }
        public async Task<SelectResponse<List<SmsSender>>> GetSmsSendersAsync(SelectRequest request)
        {
            return await base.GetListAsync<SmsSender>(request);
        }

      


        /// <summary>
        /// Returns every sender that belongs to the given provider, still restricted by any filter
        /// the caller already placed on the request.
        /// </summary>
        public async Task<SelectResponse<List<SmsSender>>> GetSmsSendersAsync(SelectRequest request, long SmsProviderId)
        {
            Exp filter = Exp.Eq(SmsSender.Property.SmsProviderId.ToString(), SmsProviderId);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetListAsync<SmsSender>(request.Filter(filter));
        }
        [SelectMethod("get sms sender", Description = ("to get sms sender"), UniqueName = ("galmelio_communication_sms_getsmssender"), MethodName = ("getsmssender"), AppName = ("communications"), ModuleName = ("sms"), PackageName = ("galmelio"), ParamName1 = ("smssenderid"))]
        public async Task<SelectResponse<SmsSender>> GetSmsSenderAsync(SelectRequest request,long smssenderid)
        {
            Exp filter = Exp.Eq(SmsSender.Property.SmsSenderId.ToString(), smssenderid);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetSingleAsync<SmsSender>(request.Filter(filter));
        }


        /// <summary>
        /// SendSmsAsync uses this sender whenever the caller passes a sender id of 0.
        /// </summary>
        [SelectMethod("default sms sender", Description = ("to get default sms sender"), UniqueName = ("galmelio_communication_sms_defaultsmssender"), MethodName = ("defaultsmssender"), AppName = ("communications"), ModuleName = ("sms"), PackageName = ("galmelio"))]
        public async Task<SelectResponse<SmsSender>> GetDefaultSmsSenderAsync(SelectRequest request)
        {
            // The default sender is the one whose IsDefault flag is true.
            Exp filter = Exp.Eq(SmsSender.Property.IsDefault.ToString(), true);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetSingleAsync<SmsSender>(request.Filter(filter));
        }

        #endregion
        #endregion

        #region Sms
        #region save
        /// <summary>
        /// Creates or updates one SMS row and returns it as re-read from storage. A non-empty SmsId
        /// loads the existing entity; otherwise a new entity is flagged for insertion.
        /// </summary>
        public async Task<ActionResponse<Sms>> SaveSmsAsync(ActionRequest request, Galmelio.Communication.Requests.Sms obj,long ToUserId)
        {

            var membershipmanager = DependencyConfig.Resolve<IMembershipManager>();
            // A request without an identity is rejected before anything is read or written.
            if (request.Identity == null) return ActionResponse<Sms>.CreateErrorResponse("1", "InvalidToken");
            var srequest = SelectRequest.FromRequest(request);
            SmsEntity entity;
            if (!string.IsNullOrEmpty(obj.SmsId))
            {
                entity = await _nsRepository.GetAsync<SmsEntity>(srequest, obj.SmsId);
            }

            else
            {
                entity = new SmsEntity();
                // __IsNewEntity tells the repository to insert this entity rather than update it.
                entity.__IsNewEntity = true;
            }
           

            var fromContactName = "";
            var toContactName = "";

                // Sender and recipient user names are looked up only for a non-zero tenant.
                // Otherwise both names stay as empty strings. A user that is not found also leaves
                // its name empty.
                if (request.Identity.TenantId != 0)
                {
                    var fromuser = await membershipmanager.GetUserAsync(srequest, request.Identity.UserId);
                    if (fromuser.Result != null)
                    {
                        fromContactName = fromuser.Result.UserName;
                    }

                    var touser = await membershipmanager.GetUserAsync(srequest, ToUserId);
                    if (touser.Result != null)
                    {
                        toContactName = touser.Result.UserName;
                    }
                }

                entity.SmsBody = obj.SmsBody;
                entity.tenantid = request.Identity.TenantId;
                entity.FromUserId = request.Identity.UserId;
                entity.ToUserId = ToUserId;
                // A send date in the past, or no send date at all, is replaced by the current
                // time. For example, yesterday's date becomes now, while a date one hour ahead is
                // kept.
                entity.SendDate = obj.SendDate > DateTime.Now ? (DateTime)obj.SendDate : DateTime.Now;
                entity.IsSystemGenerated = obj.IsSystemGenerated;
                entity.ToPhoneNumber = obj.ToPhoneNumber;
                entity.DeliveryReport = obj.DeliveryReport;
                entity.RuleActionId = obj.RuleActionId;
                entity.ExecutedActionId = obj.ExecutedActionId;
                entity.RecipientStatusId = obj.RecipientStatusId;
                entity.RecipientStatus = obj.RecipientStatus;
                entity.FromUserName = fromContactName;
                entity.ToUserName = toContactName;
                entity.ProviderName = obj.ProviderName;
                entity.SmsProviderId = obj.SmsProviderId;
                entity.SmsSenderId = obj.SmsSenderId;
                entity.TemplateName = obj.TemplateName;
                entity.TemplateId = obj.TemplateId;
                entity.Description = obj.Description;
                // Each saved row is given an empty Pk_Id and the Active row status, whether it is
                // new or existing.
                entity.Pk_Id = "";
                entity.statusid = Convert.ToInt32(RowStatus.Active);
                entity.StatusName = RowStatus.Active.ToString();
                entity.SenderName = obj.SenderName;
                entity.Url = obj.Url;
                await _nsRepository.SaveAsync(request,entity);
                // Reads the row back by its stored __Id, so the response holds the persisted
                // values rather than the request object.
                var Smsinfo = await GetSmsAsync(srequest, entity.__Id);
                var sobj = Smsinfo.Result;
                return ActionResponse<Sms>.CreateSuccessResponse("saved success", sobj);
            
            
        }

        /// <summary>
        /// Sends one SMS to one recipient. It resolves the number, saves a Draft, calls the
        /// provider URL, and records the resulting status. Any exception rolls back the locally
        /// started transaction and returns an error response.
        /// </summary>
        public async Task<ActionResponse<Sms>> SendSmsAsync(ActionRequest request,long SmsSenderId, long ToUserId, Galmelio.Communication.Requests.Sms SmsReq)
        {
            // The saving step and the later status update both run inside this transaction.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
                try
                {
                    var srequest = SelectRequest.FromRequest(request);
                    var contactman = DependencyConfig.Resolve<IContactManager>();

                    // A recipient id with exactly ten digits is treated as the phone number
                    // itself. For example, 5551234567 becomes ToPhoneNumber and ToUserId is reset
                    // to 0.
                    if(ToUserId.ToString().Length == 10)
                    {
                        SmsReq.ToPhoneNumber = ToUserId.ToString();
                        ToUserId = 0;
                    }
                    else
                    {

                        // For other ids, the contact's default number is used. If the contact is
                        // missing or has no default number, ToPhoneNumber keeps whatever the
                        // caller supplied.
                        var Tocontact = await contactman.GetContactAsync(srequest, ToUserId);
                        if (Tocontact.Result != null)
                        {
                            if (Tocontact.Result.DefaultNumberId != 0)
                            {
                                var Tocontactphone = await contactman.GetContactNumberAsync(srequest, Tocontact.Result.DefaultNumberId);
                                if (Tocontactphone.Result != null)
                                {
                                    SmsReq.ToPhoneNumber = Tocontactphone.Result.PhoneNumber;
                                }
                            }

                        }
                    }

                SmsSender MessageSender;
                // A non-zero sender id selects that sender; 0 falls back to the default sender.
                if (SmsSenderId!=0)
                {
                    var MessageSenderRes = await GetSmsSenderAsync(srequest, SmsSenderId);
                    MessageSender = MessageSenderRes.Result;
                }
                else
                {
                    var MessageSenderRes = await GetDefaultSmsSenderAsync(srequest);
                    MessageSender = MessageSenderRes.Result;
                }

                // Copies the sender's provider and name onto the request so the saved record shows
                // which sender was used.
                SmsReq.ProviderName = MessageSender.SmsProviderName;    
                SmsReq.SenderName = MessageSender.SmsSenderName;    
                SmsReq.SmsSenderId = MessageSender.SmsSenderId;
                SmsReq.SmsProviderId = MessageSender.SmsProviderId;

                // The record is first stored with status id 3, which the code pairs with
                // SmsStatus.Draft. It is promoted only after the provider call.
                SmsReq.RecipientStatus = SmsStatus.Draft.ToString();
                SmsReq.RecipientStatusId = 3;
                               

                    var result = new ActionResponse<Sms>();
               
                // The body is URL-encoded because it is placed into a query URL. For example, a
                // space becomes "+".
                string message = System.Web.HttpUtility.UrlEncode(SmsReq.SmsBody);
                var url = MessageSender.OutGoingUrl;
                var username = MessageSender.UserName;
                var encryptdecryptProvider = DependencyConfig.Resolve<ITokenHelper>();
                // The sender's password is stored encrypted and is decrypted through ITokenHelper
                // just before use.
                var password = await encryptdecryptProvider.DecryptAsync(MessageSender.Password);

                    // Without a phone number nothing is saved: the transaction is rolled back and
                    // an error is returned.
                    if (!string.IsNullOrEmpty(SmsReq.ToPhoneNumber))
                    {
                    result = await SaveSmsAsync(request, SmsReq, ToUserId);
                }
                else
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Sms>.CreateErrorResponse("1", "PhoneNumber is not add To Contact");
                    }
                
                    

                    // If the save fails, the transaction is rolled back and the save's own error
                    // is returned.
                    if (result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return result;
                }
                Sms Messageinfo = result.Result;           
                try
                {
                    // recordedUrl fills in number, message, sender and user name only. The API key
                    // and password are added to url alone, so the stored Url never contains them.
                    var recordedUrl = url.Replace("{{mobileno}}", SmsReq.ToPhoneNumber).Replace("{{message}}", message).Replace("{{senderId}}", MessageSender.SmsSenderName).Replace("{{username}}", username);
                    url = recordedUrl.Replace("{{Apikey}}", MessageSender.ApiKey).Replace("{{password}}", password);
                    System.Net.WebClient webClient = new System.Net.WebClient();
                    string responseCode = "";
                    // A send date up to two minutes ahead counts as due now. With the clock at
                    // 10:00, a send date of 10:01 is sent immediately, while 10:05 is marked
                    // Scheduled and no HTTP call is made.
                    var Now = DateTime.Now + TimeSpan.FromMinutes(2);
                    if (!string.IsNullOrEmpty(SmsReq.ToPhoneNumber) && SmsReq.SendDate <= Now)
                    {
                        // The provider is called with an HTTP GET, and its whole response body is
                        // kept as the delivery report.
                        var reader = new StreamReader(webClient.OpenRead(url));
                        responseCode = reader.ReadToEnd();
                        if (Messageinfo != null)
                        {
                            Messageinfo.DeliveryReport = responseCode;
                            Messageinfo.Url = recordedUrl;
                            // A response containing "MsgID" or "msg-id" counts as sent, paired
                            // with status id 1. Any other response keeps the Draft status.
                            if (responseCode.Contains("MsgID") || responseCode.Contains("msg-id"))
                            {
                                Messageinfo.RecipientStatusId = 1;
                                Messageinfo.RecipientStatus = SmsStatus.Sent.ToString();
                            }
                            else
                            {
                                Messageinfo.RecipientStatusId = 3;
                                Messageinfo.RecipientStatus = SmsStatus.Draft.ToString();
                            }

                        }
                    }
                    else
                    {
                        // Status id 2 is paired with SmsStatus.Scheduled.
                        Messageinfo.RecipientStatusId = 2;
                        Messageinfo.RecipientStatus = SmsStatus.Scheduled.ToString();
                    }

                    // Persists the delivery report, stored Url and status onto the saved row
                    // before the commit.
                    await UpdateSmsStatusAsync(request, Messageinfo);
                }
                catch (Exception ex)
                {
                    throw;
                }
                // A transaction opened by an outer caller is left for that caller to commit.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Sms>.CreateSuccessResponse("SMS Send successfully", Messageinfo);
            }
                catch (Exception ex)
                {
                    // Rolls back only a locally started transaction and turns the exception into
                    // an error response carrying its message.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Sms>.CreateErrorResponse("error", ex.Message);
                }
        }
        #endregion
        #region get
        /// <summary>
        /// Used after a save to return the row matching the saved id.
        /// </summary>
        private async Task<SelectResponse<Sms>> GetSmsAsync(SelectRequest request, string SmsId)
        {
            Exp filter = Exp.Eq(Sms.Property.SmsId.ToString(), SmsId);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetSingleAsync<Sms>(request.Filter(filter));
        }
    
        /// <summary>
        /// Lists every SMS recorded for one executed action id.
        /// </summary>
        [SelectMethod("get sms by executed actionid", Description = ("to get sms by executed actionid"), UniqueName = ("galmelio_communication_sms_smssender"), MethodName = ("getsmsbyexecutedactionid"), AppName = ("communications"), ModuleName = ("sms"), PackageName = ("galmelio"), ParamName1 = ("executedactionid"))]
        public async Task<SelectResponse<List<Sms>>> GetSmsByExecutionActionIdAsync(SelectRequest request, string ExecutedActionId)
        {
            Exp filter = Exp.Eq(Sms.Property.ExecutedActionId.ToString(), ExecutedActionId);
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            return await base.GetListAsync<Sms>(request.Filter(filter));
        }
        /// <summary>
        /// Counts SMS rows for an executed action id directly in the Sms table and returns 0 if the
        /// count throws.
        /// </summary>
        public async Task<long> GetSmsCountAsync(SelectRequest request, string ExecutedActionId)
        {
            long Count = 0;
            try
            {
                Exp filter = Exp.Eq(Sms.Property.ExecutedActionId.ToString(), ExecutedActionId);
                Sms obj = new Sms();
                // Only the ExecutedActionId condition is applied; any filter already on the
                // request is not included.
                Count = await _nsdbContext.CountAsync(GetConnectionAsync(request), obj.__TableName, filter);
            }
            catch (Exception ex)
            {
            }
            return Count;
        }
        #endregion
        #endregion

        #region ActionMethod

        /// <summary>
        /// Sends the same message to every id in requestobj.ToUserId and reports one combined
        /// outcome.
        /// </summary>
        [ActionMethod("Save Sms", Description = ("save sms"), UniqueName = ("galmelio_communications_sms_savesms"), MethodName = ("savesms"), AppName = ("sms"), ModuleName = ("communications"), PackageName = ("galmelio"))]
        public async Task<ActionResponse> SaveSmsAsync(ActionRequest request, Galmelio.Communication.Requests.Sms requestobj)
        {
            if (request.Identity == null) return ActionResponse.CreateErrorResponse("1", "InvalidToken");

            var info = new ActionResponse<Sms>();
            ActionResponse<Sms> errorInfo = null;
            // The original number is restored before each send, because SendSmsAsync overwrites
            // SmsReq.ToPhoneNumber for the previous recipient.
            var toPhoneNumber = requestobj.ToPhoneNumber;
            for (int i=0; i < requestobj.ToUserId.Count;i++) 
            {
                var smssenderid = requestobj.SmsSenderId;
                requestobj.ToPhoneNumber = toPhoneNumber;

                info = await SendSmsAsync(request,smssenderid, requestobj.ToUserId[i],requestobj);
                // The last failure is kept, so a later success cannot hide it. With three
                // recipients where the second fails, the result is "Failed" with the second's
                // message.
                if (info.Status == ResponseStatus.Error) errorInfo = info;
            }
            if (errorInfo != null) info = errorInfo;
            if (info.Status == ResponseStatus.Error)
            {
                ActionResponse message = ActionResponse.CreateErrorResponse(("Failed"), info.Message);
                return message;
            }
            else
            {
                ActionResponse message = ActionResponse.CreateSuccessResponse(("Sent"), info.Message);
                return message;
            }


        }

        /// <summary>
        /// Writes status, delivery report and Url onto every stored row with a matching SmsId. When
        /// no row matches, it inserts a new row built from obj.
        /// </summary>
        private async Task UpdateSmsStatusAsync(ActionRequest request, Sms obj)
        {
            try
            {
                var srequest = SelectRequest.FromRequest(request);
                // Uses a fresh request whose only filter is the SmsId match.
                srequest.Filter(Exp.Eq("SmsId", obj.SmsId));
                List<SmsEntity> entitylist = await _nsRepository.GetListAsync<SmsEntity>(srequest);
                if (entitylist != null & entitylist.Count > 0)
                {
                    foreach (var sms in entitylist)
                    {
                        sms.RecipientStatus = obj.RecipientStatus;
                        sms.RecipientStatusId = obj.RecipientStatusId;
                        sms.DeliveryReport = obj.DeliveryReport;
                        sms.Url = obj.Url;

                        await _nsRepository.SaveAsync(request, sms);
                    }

                }
                else
                {
                    SmsEntity entity;
                    // The fallback row copies the message, users, status and template fields from
                    // obj, and sets an empty Pk_Id and the Active row status like SaveSmsAsync
                    // does.
                    entity = new SmsEntity
                    {
                        SmsBody = obj.SmsBody,
                        FromUserId = obj.FromUserId,
                        ToUserId = obj.ToUserId,
                        SendDate = obj.SendDate,
                        versionguid = obj.VersionGuid,
                        IsSystemGenerated = obj.IsSystemGenerated,
                        ToPhoneNumber = obj.ToPhoneNumber,
                        DeliveryReport = obj.DeliveryReport,
                        RuleActionId = obj.RuleActionId,
                        ExecutedActionId = obj.ExecutedActionId,
                        RecipientStatusId = obj.RecipientStatusId,
                        RecipientStatus = obj.RecipientStatus.ToString(),
                        FromUserName = obj.FromUserName,
                        ToUserName = obj.ToUserName,
                        ProviderName = obj.ProviderName,
                        SmsProviderId = obj.SmsProviderId,
                        SmsSenderId = obj.SmsSenderId,
                        TemplateName = obj.TemplateName,
                        TemplateId = obj.TemplateId,
                        Description = obj.Description,
                        Pk_Id = "",
                        statusid = Convert.ToInt32(RowStatus.Active),
                        StatusName = RowStatus.Active.ToString(),
                        SenderName = obj.SenderName,
                    }
                ;
                    // Flagged as new so the repository inserts it instead of updating.
                    entity.__IsNewEntity = true;

                    await _nsRepository.SaveAsync(request, entity);

                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
