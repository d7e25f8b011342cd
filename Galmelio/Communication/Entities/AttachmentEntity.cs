/*
 * Persistence entity for a mail attachment row, keyed by a string id and mapped to the same table
 * and key column as the Attachment info class.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.Communication.Enums;

namespace Galmelio.Communication.Entities
{
	public class AttachmentEntity : BaseEntity, IEntity<string>
	{
		public string __Id { get; set; }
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
		/// This must stay in step with Attachment.__TableName, which names the same table.
		/// </summary>
		public string __TableName { get { return "GalmelioCommunications_MailAttachments"; } }
		public string __PkColumn { get { return "MailAttachmentId"; } }
		public bool IsTransient()
		{
			throw new NotImplementedException();
		}
	}
}
