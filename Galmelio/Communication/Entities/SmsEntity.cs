/*
 * Holds one SMS record as a flat set of properties: body, sender and recipient ids and names,
 * provider and template details, status fields and send date. The read-only __TableName and
 * __PkColumn return a fixed table name and key column, and __Id is stored apart from SmsId.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Entities
{
    public class SmsEntity: BaseEntity, IEntity<string>
    {
        public string __Id { get; set; }
        public string SmsId { get; set; }
        public long SmsProviderId { get; set; }
        public long SmsSenderId { get; set; }
        public string SmsBody { get; set; }
        public long FromUserId { get; set; }
        public long ToUserId { get; set; }
        public string ToPhoneNumber { get; set; }
        public string DeliveryReport { get; set; }
        public Boolean IsSystemGenerated { get; set; }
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
        public string StatusName { get; set; }
        public string Pk_Id { get; set; }
        public String SenderName { get; set; }

        public string Url { get; set; }

        public String __TableName
        {
            get { return "GalmelioCommuncations_SMS"; }
        }

        public String __PkColumn
        {
            get { return "SmsId"; }
        }

        /// <summary>
        /// The parameterless constructor leaves every property at its default: null strings, zero
        /// ids, false, and DateTime.MinValue for SendDate.
        /// </summary>
        public SmsEntity() { }

    }
}
