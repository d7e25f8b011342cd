using System;
using Unibase.Platform.Data;

namespace Unibase.Platform.Sms.Requests
{
    /// <summary>Stand-in (Unibase platform): a text message the platform sent through a provider.
    /// It raises OnSmsSent with the provider's reply after each send.</summary>
    public class Sms
    {
        public static event Action<ActionRequest, Sms, string> OnSmsSent;

        public string SmsId { get; set; }
        public long SmsProviderId { get; set; }
        public long SmsSenderId { get; set; }
        public string SmsBody { get; set; }
        public long FromUserId { get; set; }
        public long ToUserId { get; set; }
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
        public DateTime SendDate { get; set; }
        public string TemplateName { get; set; }
        public long TemplateId { get; set; }
        public string Description { get; set; }
        public string SenderName { get; set; }
        public string Url { get; set; }

        /// <summary>Runs the handlers the parts hooked, as the platform does after a send.</summary>
        public static void On_SmsSent(ActionRequest request, Sms sms, string response) => OnSmsSent?.Invoke(request, sms, response);
    }
}
