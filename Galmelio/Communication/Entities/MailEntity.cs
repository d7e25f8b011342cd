/*
 * Holds one stored e-mail as a row of the mails table, keyed by a string. __Id carries the key for
 * the IEntity<string> contract, while MailId is a separate property and is the column that
 * __PkColumn names. Each of To, CC and BCC appears twice, once as address strings and once as
 * contact id strings. The Mail info class maps the same table and key column.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.Communication.Enums;

namespace Galmelio.Communication.Entities
{
	/// <summary>
	/// The write-side shape of Mail. It has fields the info lacks, such as RuleId, DataListId,
	/// MailBoxId and MailNumber.
	/// </summary>
	public class MailEntity : BaseEntity, IEntity<string>
	{
		/// <summary>
		/// Nothing in this class copies MailId into __Id or back, so the caller must keep the two
		/// in step.
		/// </summary>
		public string __Id { get; set; }
		#region Properties
		public string MailId {get;set;}
		/// <summary>
		/// These address strings have matching contact id strings in ToContactIds, CCContactIds and
		/// BCCContactIds; this class does not keep the two forms in step.
		/// </summary>
		public string CCEmailAddresses { get; set; }
		public string BCCEmailAddresses { get; set; }
		public string MailBody {get;set;}
		public string MailSubject {get;set;}
		public string FromEmailAddress { get; set; }
		public string ToEmailAddress { get; set; }
		/// <summary>
		/// The id fields are non-nullable value types, so an id left unset reads as 0 rather than
		/// null.
		/// </summary>
		public long AccessTypeId {get;set;}
		public long RuleId {get;set;}
		public string MailUrl {get;set;}
		public long SettingId {get;set;}
		public long FromUserId {get;set;}
		public long ToUserId {get;set;}
		/// <summary>
		/// RefGuid is a Guid here.
		/// </summary>
		public Guid RefGuid {get;set;}
		public string RefId {get;set;}
		public long RuleActionId {get;set;}
		public bool IsSystemGenerated {get;set;}
		/// <summary>
		/// EmailSendDate and LastSyncDate are non-nullable, so a date left unset is
		/// DateTime.MinValue.
		/// </summary>
		public DateTime EmailSendDate { get; set; }
		public string AssignedRoles { get; set; }
		public string AssignedPortals { get; set; }
		public string ExecutedActionId { get; set; } 
		public int ExecuteStatusId { get; set; }
		/// <summary>
		/// MailStatusId is an enum value, while MailStatus further down is a string; the two are
		/// separate.
		/// </summary>
		public MailStatus MailStatusId { get; set; }
        public string Code { get; set; }
        public string MailHtmlBody { get; set; }
        public string DeliveryReport { get; set; }
        public string CreatedByName { get; set; }
        public string ToContactIds { get; set; }
        public string CCContactIds { get; set; }
        public string BCCContactIds { get; set; }
        public string MailStatus { get; set; }
        public long TemplateId { get; set; }
        public long ReplyToMailId { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public string DataListName { get; set; }
        public long DataListId { get; set; }
        public long MailBoxId { get; set; }
        public string BoxName { get; set; }
        public string ApplyTo { get; set; }
        public string SettingName { get; set; }
        public string StatusName { get; set; }
        public string ReplyToMail { get; set; }
        public string FilterShortCode { get; set; }
        /// <summary>
        /// AttachmentsCount and ConversationCount are stored numbers; nothing here counts
        /// attachments or conversation members again.
        /// </summary>
        public int AttachmentsCount { get; set; }
        public int MailNumber { get; set; }
        public string DisplayName { get; set; }
		public string MessageId { get; set; }
        public string ConversationId { get; set; }
        public bool IsMultiple { get; set; }
        public bool IsConversation { get; set; }
        public int ConversationCount { get; set; }
        public DateTime LastSyncDate { get; set; }
        #endregion
        /// <summary>
        /// The spelling must match the Mail info's table name.
        /// </summary>
        public string __TableName { get { return "GalmelioCommuncations_Mails"; } }
		/// <summary>
		/// The key column is MailId, so a write uses that column and not a column named __Id.
		/// </summary>
		public string __PkColumn { get { return "MailId"; } }
		/// <summary>
		/// Calling IsTransient throws NotImplementedException.
		/// </summary>
		public bool IsTransient()
		{
			throw new NotImplementedException();
		}
	}
}
