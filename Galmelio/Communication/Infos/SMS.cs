/*
 * Info model for a text message, recording provider and sender ids, the body, the from and to
 * users and phone number, and delivery and execution status, plus template and series details. It
 * is keyed by the string SmsId and sorts newest first by CreatedDate. Name fields such as
 * FromUserName and ProviderName sit beside the matching ids.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class Sms : NBaseInfo, IInfo
	{
		#region Properties
		public string SmsId {get;set;}
		public long SmsProviderId {get;set;}
		public long SmsSenderId {get;set;}
		public string SmsBody {get;set;}
		public long FromUserId {get;set;}
		public long ToUserId {get;set;}
		public string ToPhoneNumber {get;set;}
		public string DeliveryReport {get;set;}
		public bool IsSystemGenerated {get;set;}
		public long RuleActionId {get;set;}
		public string ExecutedActionId {get;set;}
		public int ExecuteStatusId {get;set;}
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
        /// <summary>
        /// Pk_Id is a separate string from SmsId, which __PkColumn names as the key column.
        /// </summary>
        public string Pk_Id { get; set; }
        public string SenderName { get; set; } 
        public string Url { get; set; }

		#endregion
		/// <summary>
		/// The enum lists SenderId where the property is SmsSenderId, and names several columns,
		/// such as TenantId and MessageStatusId, that have no property here.
		/// </summary>
		public enum Property
		{
			SmsId,
			MessageTypeId,
			SenderId,
			FromUserId,
			TenantId,
			RefGuid,
			VersionGuid,
			IsSystemGenerated,
			MessageStatusId,
			RecipientStatusId,
			TaskStatusId,
            AccessTypeId,
            MessageUrl,
            AssignedRoles,
            AssignedUsers,
            AssignedPortals,
            ToUserId,
            CreatedDate,
            ExecutedActionId
		}
		/// <summary>
		/// This shares the GalmelioCommuncations_ prefix with the Mail info table name.
		/// </summary>
		public override string __TableName { get { return "GalmelioCommuncations_SMS"; } }
		public override string __PkColumn { get { return "SmsId"; } }
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList{new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending)};
			return sortList;
		}
	}
}
