/*
 * Describes a Lob record from the GalmelioCmn_Lobs table, with its names, parent and industry
 * links, a color code and a set of nullable lock dates. GetQuery builds a plain Select on the same
 * table that __TableName reports. GetDefaultSort orders results by LobId, highest first.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM;
using System;
using Unibase.Data.Sorting;
 
namespace Galmelio.CRM.Companies.Infos 
{
	public class Lob: BaseInfo, IInfo
	{
		public enum Property
		{
			LobName,
			Description,
			TenantId,
			LobId,
			ParentId,
			TagGroupId,
			StatusId,
			ShortCode,
			ColorCode,
			VersionGuid,
			IndustryName,
			IndustryId,
			OrderLockDate,
			InvoiceLockDate,
			ReceiptLockDate,
			DcLockDate,
			LastUpdatedDate,
			DefaultContactId,
			PurchaseLockDate,
			IsActive,
		}

		#region Members
		public long LobId {get; set;}
		
		public string LobName {get; set;}
		
		public string Description {get; set;}
		public long DefaultContactId {get; set;}
		public string ShortCode {get; set;}
		public long ParentId {get; set;}
		public string ParentName {get; set;}
        public long DefaultMfgId { get; set; }
		public long ColorCode { get; set; }
		public string Manufacturer { get; set; }
		public bool IsSingleTag { get; set; }
        public long TagGroupId { get; set; }
        public string BranchName { get; set; }
		public bool IsAssignedManager { get; set; }
		public long IndustryId { get; set; }
		public string IndustryName { get; set; }
		public string PhotoUrl { get; set; }
		/// <summary>
		/// Nullable, so a Lob with no order lock date holds null rather than DateTime.MinValue. The
		/// other four lock dates below work the same way.
		/// </summary>
		public DateTime? OrderLockDate { get; set; }
		public DateTime? InvoiceLockDate { get; set; }
		public DateTime? ReceiptLockDate { get; set; }
		public DateTime? DcLockDate { get; set; }
		public DateTime? PurchaseLockDate { get; set; }
        #endregion

		#region IInfo Members
		public string __TableName {
			get {
				return "GalmelioCmn_Lobs";
			}
		}
				
		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			// With a descending sort on the id, a Lob with id 9 comes before one with id 3.
			sort.Add(new Sort(Lob.Property.LobId.ToString(), SortOrder.Descending));
			return sort;
		}
		
		public override Select GetQuery()
		{			
			// No Columns call is made here, unlike the joined queries in the other Info classes.
			// The table name repeats the value of __TableName, so changing only one of them makes
			// the two name different tables.
			Select query = new Select("GalmelioCmn_Lobs");			
			return query;			
		}
		#endregion
		
	}
}
