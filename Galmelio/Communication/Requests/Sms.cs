/*
 * Carries one SMS as a request. It holds the provider, sender, body, sending user, target users
 * and phone number, along with rule and execution status ids. It also holds display names used by
 * lists and templates.
 */
using Unibase.Platform.Communications.Enums;
using Galmelio.Communication.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;


namespace Galmelio.Communication.Requests
{
    public class Sms : BaseRequest, IRequest
    {
        public string SmsId { get; set; }
        public long SmsProviderId { get; set; }
        public long SmsSenderId { get; set; }
        public string SmsBody { get; set; }

        public long FromUserId { get; set; }

        /// <summary>
        /// Holds several target user ids and stays null until assigned. ToPhoneNumber beside it is
        /// a single string.
        /// </summary>
        public List<long> ToUserId { get; set; }
        
        public string ToPhoneNumber { get; set; }
        public string DeliveryReport { get; set; }

        public bool IsSystemGenerated { get; set; }
        public long RuleActionId { get; set; }
        public string ExecutedActionId { get; set; }
        public int ExecuteStatusId { get; set; }

        public int RecipientStatusId { get; set; }

        public string RecipientStatus { get; set; }
        public string FromUserName { get; set; }
        public string ToUserName { get; set; }
        public string SeriesName { get; set; }
        public string ProviderName { get; set; }
        /// <summary>
        /// Non-nullable, so an unset send date reads as DateTime.MinValue.
        /// </summary>
        public DateTime SendDate { get; set; }
        public string TemplateName { get; set; }
        public long TemplateId { get; set; }
        public string Description { get; set; }
        public string StatusName { get; set; }
        public string Pk_Id { get; set; }
        public string SenderName { get; set; }
        public string Url { get; set; }
        public ActionResponse Validate(ActionRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
