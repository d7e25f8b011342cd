/*
 * Info model for one recipient of a mail message, recording the target user, a recipient type and
 * status id, and a viewed date; rows sort newest first by CreatedDate.
 */
using System;

using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class Recipient : NBaseInfo, IInfo
	{
		#region Properties
		public long MailRecipientId {get;set;}
		public long MessageId {get;set;}
		public string AddlDetails {get;set;}
		public int RecipientTypeId {get;set;}
		public int RecipientStatusId {get;set;}
		/// <summary>
		/// This is non-nullable, so an unset value is DateTime.MinValue rather than null.
		/// </summary>
		public DateTime ViewedDate {get;set;}
		public long ToUserId {get;set;}
		public string ToUserName {get;set;}
		#endregion
		/// <summary>
		/// ToUserName has no entry in this enum.
		/// </summary>
		public enum Property
		{
			MailRecipientId,
			MessageId,
			ToUserId,
			AddlDetails,
			RecipientTypeId,
			RecipientStatusId,
			ViewedDate,
		}
		public override string __TableName { get { return "GalmelioCommunications_MailRecipients"; } }
		public override string __PkColumn { get { return "MailRecipientId"; } }
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList{new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending)};
			return sortList;
		}
	}
}
