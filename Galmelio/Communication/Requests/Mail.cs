/*
 * Carries a whole mail message as a request. It holds plain and HTML bodies, sender and recipient
 * addresses as strings, and mailbox, series, template and rule links as numeric ids. It also holds
 * conversation and status fields and nested Attachment and Recipient requests.
 */
using Galmelio.Communication.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;


namespace Galmelio.Communication.Requests
{
    public class Mail : BaseRequest
    {
        public string MailId { get; set; }
       
        public string MailBody { get; set; }

        public string MailHtmlBody { get; set; }
       
        public string Subject { get; set; }
       
        
        /// <summary>
        /// Non-nullable, so an unset send date reads as DateTime.MinValue rather than null.
        /// StartDate behaves the same way.
        /// </summary>
        public DateTime EmailSendDate { get; set; }
       
        public string MailUrl { get; set; }
       
        public string EmailAddressId { get; set; }
       
        public long MailAccountId { get; set; }
       
        public long MailServerId { get; set; }
       
        /// <summary>
        /// Held as a Guid here, while Recipient.RefGuid is a string, so values passed between the
        /// two need conversion.
        /// </summary>
        public Guid RefGuid { get; set; }
       
        public long AccessTypeId { get; set; }
        public string VersionGuid { get; set; }

        public string RefId { get; set; }
        public long FromUserId { get; set; }
        public long ToUserId { get; set; }
        public string FromEmail { get; set; }
        /// <summary>
        /// The To, CC and BCC addresses are each held as one string, alongside ToContactIds,
        /// CCContactIds and BCCContactIds. No member here splits them.
        /// </summary>
        public string ToEmails { get; set; }
        public string CCEmails { get; set; }
        public string BCCEmails { get; set; }
        public DateTime StartDate { get; set; }
        public bool IsSystemGenerated { get; set; }
        public string AssignedRoles { get; set; }
        public string AssignedPortals { get; set; }
        public long RuleId { get; set; }
        public long RuleActionId { get; set; }
        public string ExecutedActionId { get; set; }
        public long RecipientMailId { get; set; }
        public string RecipientList { get; set; }       
        /// <summary>
        /// Null until assigned. Each item is an Attachment request from this namespace, whose
        /// MailId is a string like this class's MailId.
        /// </summary>
        public List<Attachment> Attachements { get; set; }
        public List<Recipient> Recipients { get; set; }       
        public string Code { get; set; }
        public long SeriesId { get; set; }
        public string DeliveryReport { get; set; }
        public string CreatedByName { get; set; }
        public string ToContactIds { get; set; }
        public string CCContactIds { get; set; }
        public string BCCContactIds { get; set; }
        public string SeriesName { get; set; }
        public long TemplateId { get; set; }
        public long MailBoxId { get; set; }
        public string DataListName { get; set; }
        public long DataListId { get; set; }
        public string SettingName { get; set; }
        public string ReplyToMail { get; set; }
        public long ReplyToMailId { get; set; }
        public string BoxName { get; set; }
        public string FilterShortCode { get; set; }
        
        /// <summary>
        /// Stored as set, not derived from the attachment list, so the two can differ unless the
        /// caller keeps them in step.
        /// </summary>
        public int AttachmentsCount { get; set; }
        public string DisplayName { get; set; }
        public string MessageId { get; set; }
        public string ConversationId { get; set; }
        public bool IsMultiple { get; set; }
        public bool IsConversation { get; set; }
        public int ConversationCount { get; set; }
        public string MailStatus { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string EmailAddress { get; set; }
        public string Body { get; set; }
        public ActionResponse Validate(ActionRequest request)
        {
            throw new NotImplementedException();
        }
    }

}
