/*
 * Holds one e-mail address of a contact from GalmelioCrm_ContactEmails, including its
 * verification, primary and configure flags, and the mail setting and password fields.
 * GetDefaultSort orders rows by the address text. No GetQuery override is declared here.
 */
using System;
using System.Data.Common;


using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform;

using Unibase.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    ///   Represents a entity - Email. It is a serializable object and schema. 
    /// </summary>
    [Serializable]
    public class Email : BaseInfo, IInfo
    {
		public int EmailNameId { get; set;}
		public long ContactEmailId { get; set;}
		public string EmailAddress { get; set;}
		public bool IsVerified { get; set;}
		public long DefaultEmailId { get; set;}
		public long ContactId { get; set;}
		public long MailSettingId { get; set;}
		public string Password { get; set;}
		public string EmailName { get; set;}
		public bool IsConfigure { get; set;}
		public bool IsPrimary { get; set;}
		public string ContactName { get; set;}
		
		public string __TableName { get { return "GalmelioCrm_ContactEmails"; } }
		/// <summary>
		/// Sorts on address text alone, so addresses of different contacts are interleaved
		/// alphabetically.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("EmailAddress"));
			return sorts;
		}
		
        /// <summary>
        ///   Represents the schema properties of the Email entity.
        /// </summary>
        public enum Property
        {
			/// <summary>
			/// TenantId has no property on this class. ContactName is listed even though the named
			/// table holds addresses rather than names.
			/// </summary>
			TenantId,
			ContactEmailId,
			ContactId,
			EmailAddress,
			ContactName,
        }
		

    }
}
