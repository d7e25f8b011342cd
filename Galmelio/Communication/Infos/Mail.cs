/*
 * Info model for a mail message, holding addresses, bodies, status, account, series and
 * conversation details. Recipient lists are strings (ToEmailAddress, CCEmailAddresses,
 * BCCEmailAddresses and the matching contact-id strings), not collections. GetDefaultSort orders
 * by CreatedDate descending, and ToRequest turns an instance into a Requests.Mail by copying
 * fields, renaming some on the way.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;
using Galmelio.Communication.Requests;
using Galmelio.Communication.Enums;

namespace  Galmelio.Communication.Infos
{
	public class Mail : NBaseInfo, IInfo
	{
		#region Properties
		/// <summary>
		/// ToRequest does not copy _id; only MailId reaches the request.
		/// </summary>
		public string _id { get; set; }
		public string MailId { get; set; }
		public long BizContactId { get; set; }
		/// <summary>
		/// This is a non-nullable DateTime, so an unset value is DateTime.MinValue rather than
		/// null.
		/// </summary>
		public DateTime EmailSendDate { get; set; }
		public string MailBody { get; set; }
		public string MailSubject { get; set; }
		public string MailUrl { get; set; }
		public string EmailAddressId { get; set; }
		public long FromUserId { get; set; }
		public string ToUserName { get; set; }
		public string CreatedByPhotoUrl { get; set; }
		public long ToUserId { get; set; }
		public long RuleActionId { get; set; }
		public string ExecutedActionId { get; set; }
		public string ToEmailAddress { get; set; }
		public string ContactName { get; set; }
		public string CCEmailAddresses { get; set; }
		public string BCCEmailAddresses { get; set; }
		public string FromEmailAddress { get; set; }
		public string Code { get; set; }
		public string MailHtmlBody { get; set; }
		public string DeliveryReport { get; set; }
		public string ToContactIds { get; set; }
		public string CCContactIds { get; set; }
		public string BCCContactIds { get; set; }
		public string MailStatus { get; set; }
		public long SeriesId { get; set; }
		public string SeriesName { get; set; }
		public long TemplateId { get; set; }
		public long MailAccountId { get; set; }
		public string MailAccountName { get; set; }
		public string ReplyToMail { get; set; }
		public long ReplyToMailId { get; set; }
		public string BoxName { get; set; }
		public string FilterShortCode { get; set; }
		public int AttachmentsCount { get; set; }
		public string MessageId { get; set; }
		public string DisplayName { get; set; }
		public string ConversationId { get; set; }
		public bool IsMultiple { get; set; }
		public bool IsConversation { get; set; }
		public int ConversationCount { get; set; }
		public string RefId { get; set; }
		public DateTime LastSyncDate { get; set; }
		public string CreatedByName { get; set; }
		/// <summary>
		/// The table name is used exactly as written; it shares the GalmelioCommuncations_ prefix
		/// with the Sms info table name.
		/// </summary>
		public override string __TableName { get { return "GalmelioCommuncations_Mails"; } }

		public override string __PkColumn { get { return "MailId"; } }

        /// <summary>
        /// The enum mixes names of properties declared here (MailBody, MailSubject, ToUserId) with
        /// names such as MessageBody, TaskStatusId and AssignedRoles that have no property in this
        /// class.
        /// </summary>
        public enum Property
		{
			MailId,
			MessageBody,
			MessageSubject,
			MessageTypeId,
			SettingId,
			FromUserId,
			TenantId,
			RefGuid,
			VersionGuid,
			IsSystemGenerated,
			MessageStatusId,
			emaillist ,
			RecipientStatusId,
			TaskStatusId ,
            AccessTypeId,
            MessageUrl,
            MailBody,
            MailSubject,
            MailUrl,
            AssignedRoles,
            AssignedUsers,
            AssignedPortals,
            ToUserId,
            CreatedDate,
            BizContactId,
            EmailAddressId,
            EmailSendDate,
            ExecutedActionId
        }
        #endregion
        #region Default Sort
        /// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns>Sort List</returns> 
        public SortList GetDefaultSort()
		{
			SortList sortList = new SortList{new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending)};
			return sortList;
		}
		#endregion

		/// <summary>
		/// Builds a fresh request on each call by assigning every field once; values pass through
		/// with no trimming, validation or defaulting, so null stays null. Renamed pairs:
		/// MailSubject becomes Subject, FromEmailAddress becomes FromEmail, ToEmailAddress becomes
		/// ToEmails, the CC and BCC addresses become CCEmails and BCCEmails, and MailAccountName
		/// becomes SettingName. VersionGuid, StatusId and StatusName are inherited, since this
		/// class does not declare them.
		/// </summary>
		public Galmelio.Communication.Requests.Mail ToRequest()
		{
			var request = new Galmelio.Communication.Requests.Mail
			{
				FromUserId = this.FromUserId,
				ToUserId=this.ToUserId,
				Subject=this.MailSubject,
				MailBody=this.MailBody,
				VersionGuid=this.VersionGuid,
				RuleActionId=this.RuleActionId,
				FromEmail=this.FromEmailAddress,
				ToEmails=this.ToEmailAddress,
				BCCEmails=this.BCCEmailAddresses,
				CCEmails=this.CCEmailAddresses,
				Code=this.Code,
				DeliveryReport=this.DeliveryReport,
				CreatedByName=this.CreatedByName,
				ToContactIds=this.ToContactIds,
				CCContactIds=this.CCContactIds,
				BCCContactIds=this.BCCContactIds,
				TemplateId=this.TemplateId,
				SeriesName=this.SeriesName,
				SeriesId=this.SeriesId,
				SettingName=this.MailAccountName,
				MailAccountId=this.MailAccountId,
				ReplyToMail=this.ReplyToMail,
				ReplyToMailId=this.ReplyToMailId,
				EmailSendDate=this.EmailSendDate,
				BoxName=this.BoxName,
				MailStatus=this.MailStatus,
				FilterShortCode=this.FilterShortCode,
				StatusId=this.StatusId,
				StatusName=this.StatusName,
				MailHtmlBody=this.MailHtmlBody,
                AttachmentsCount =this.AttachmentsCount,
				DisplayName=this.DisplayName,
				IsMultiple=this.IsMultiple,
                ConversationId  =this.ConversationId,
				MailId=this.MailId,
				MessageId=this.MessageId,
				ConversationCount=this.ConversationCount,
				IsConversation=this.IsConversation,
				RefId=this.RefId,
			};
			// The nine properties not carried over are _id, BizContactId, MailUrl, EmailAddressId,
			// ToUserName, CreatedByPhotoUrl, ExecutedActionId, ContactName and LastSyncDate, so a
			// round trip through the request loses them.
			return request;
		}
	}
}
