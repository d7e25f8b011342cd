/*
 * Holds one phone number of a contact, read from galmeliocrm_contactnumbers, with its type,
 * verification flag, OTP text and primary and SPOC flags. GetDefaultSort orders rows by
 * ContactNumberId. No GetQuery override is declared, and the ContactName property has no column of
 * that name in the listed source.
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
    ///   Represents a entity - ContactNumber. It is a serializable object and schema. 
    /// </summary>
    [Serializable]
    public class ContactNumber : BaseInfo, IInfo
    {
		public long ContactNumberId { get; set;}
		public int PhoneNameId { get; set;}
		public int PhoneType { get; set;}
		public string PhoneNumber { get; set;}
		public bool IsVerified { get; set;}
		public string Otp { get; set;}
		public long DefaultNumberId { get; set;}
		public long ContactId { get; set;}
		public string ContactName { get; set;}
		public bool IsSpoc { get; set;}
		public bool IsPrimary { get; set;}
		
		public string __TableName { get { return "galmeliocrm_contactnumbers"; } }
		/// <summary>
		/// Returns a new single-key list on each call. Numbers come back in id order rather than
		/// grouped by contact.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("ContactNumberId"));
			return sorts;
		}
		
        /// <summary>
        ///   Represents the schema properties of the ContactNumber entity.
        /// </summary>
        public enum Property
        {
			/// <summary>
			/// TenantId has no property on this class but is listed for use by name.
			/// </summary>
			TenantId,
			ContactNumberId,
			ContactId,
			PhoneNumber,
			IsVerified,
        }
		

    }
}
