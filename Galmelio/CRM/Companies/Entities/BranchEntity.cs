/*
 * Holds branch data for the data layer. The IEntity members give it fixed table and key column
 * names, and __Id holds the key value. GetDefaultSort supplies the list ordering.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Companies.Entities
{
	/// <summary>
	/// Stored record for one branch in the "galmeliocrm_branches" table, keyed by branchid and
	/// listed in ascending branchid order by default.
	/// </summary>
	public class BranchEntity : BaseEntity, IEntity<long>
	{
		#region Properties
		public long branchid {get;set;}
		public long seriesid {get;set;}
		public string CompanyName {get;set;}
		public string Description {get;set;}
		public string Code {get;set;}
		public string shortcode {get;set;}
		public bool EnableFutureInvoice {get;set;}

		/// <summary>
		/// The explicit values pin each name to its number, so reordering these lines does not
		/// renumber them.
		/// </summary>
		public enum Property
		{
			companyid=0,
			seriesid=1,
			companyname=2,
			description=3,
			code=4,
			createdby=5,
			shortcode=6,
			imageurl=7,
			tenantid=8,
			statusid=9,
			enablefutureinvoice=10,
		}
		#endregion

		#region IEntity
		public string __TableName
		{
			get
			{
				return "galmeliocrm_branches";
			}
		}
		public string __PkColumn
		{
			get
			{
				return "branchid";
			}
		}
		/// <summary>
		/// This is a separate auto-property, and nothing in this class copies branchid into it or
		/// back.
		/// </summary>
		public long __Id
		{
			get; set;
		}
		#endregion

		/// <summary>
		/// A new list is built on each call, so a caller can change its copy without affecting any
		/// other caller.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("branchid", SortOrder.Ascending));
			return sorts;
		}
	}
}
