/*
 * Info model for a mail attachment row, linked to its mail through MailId, with property names for
 * queries and a default sort that puts the newest rows first.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class Attachment : NBaseInfo, IInfo
	{
		#region Properties
		public string MailAttachmentId {get;set;}
		public string FileName {get;set;}
		public string MailId {get;set;}
		public string FilePath {get;set;}
		public string FileType {get;set;}
		public string FileImage {get;set;}
		public bool IsInline {get;set;}
		#endregion
		/// <summary>
		/// Only the first four properties are listed; FileType, FileImage and IsInline have no
		/// entry.
		/// </summary>
		public enum Property
		{
			MailAttachmentId,
			FileName,
			MailId,
			FilePath,
		}
		public override string __TableName { get { return "GalmelioCommunications_MailAttachments"; } }
		public override string __PkColumn { get { return "MailAttachmentId"; } }
		public SortList GetDefaultSort()
		{
			// Newest rows come first; the sort is on CreatedDate, a column with no property
			// declared in this class.
			SortList sortList = new SortList{new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending)};
			return sortList;
		}
	}
}
