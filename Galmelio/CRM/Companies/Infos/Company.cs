/*
 * Maps a row of the galmeliocrm_companies table to a data object for the Unibase data layer.
 * BaseInfo and IInfo supply the shared behavior, and this class adds only the table name and a
 * default sort by company name. It has no GetQuery override, so its queries come from whatever
 * BaseInfo provides.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM;
using Unibase.Data.Sorting;
 
namespace Galmelio.CRM.Companies.Infos 
{
	public class Company: BaseInfo, IInfo
	{
		/// <summary>
		/// ToString() turns each member name into a column name string, so renaming a member
		/// changes the column a sort refers to. Some names, such as TenantId, have no matching
		/// property in this class.
		/// </summary>
		public enum Property
		{
			 CompanyId,
			 CompanyName,
			 Providerkey,
			 TenantId,
			 CreatedBy,
			 CreatedDate,
			 LastUpdatedBy,
			 LastUpdatedDate,
			StatusId,
			ParentId,
			Description,
			SystemGenerated,
			ShortCode,
			SeriesId,
			SeriesName,
		}
		
		#region Members
		
		public long CompanyId {get; set;}
		
		public string CompanyName {get; set;}
		
		public string ParentGroupName {get; set;}
		
		public long AppkeyId {get; set;}
		public long ParentId {get; set;}
		public string Description {get; set;}
		public bool SystemGenerated {get; set;}
		public decimal LatId {get; set;}
		public decimal LngId {get; set;}
		public string ShortCode {get; set;}
		public long SeriesId {get; set;}
		public string SeriesName {get; set;}
		public string ImageUrl {get; set;}
		public bool EnableFutureInvoice {get; set;}
		#endregion
		
		#region IInfo Members
		public string __TableName {
			get {
				return "galmeliocrm_companies";
			}
		}
		
		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort(Company.Property.CompanyName.ToString(), SortOrder.Ascending));
			return sort;
		}
		#endregion
		
	}
}
