/*
 * Describes a branch type record in "galmeliocrm_branchetypes", keyed by branchtypeid. The IEntity
 * members name the table and key column, and GetDefaultSort orders rows by branchtypeid.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Companies.Entities
{
	public class BranchTypeEntity : BaseEntity, IEntity<long>
	{
		#region Properties
		public long BranchTypeId {get;set;}
		public string BranchTypeName {get;set;}

		/// <summary>
		/// The enum names match the two property names exactly.
		/// </summary>
		public enum Property
		{
			BranchTypeId=0,
			BranchTypeName=1,
		}
		#endregion

		#region IEntity
		public string __TableName
		{
			get
			{
				return "galmeliocrm_branchetypes";
			}
		}
		public string __PkColumn
		{
			get
			{
				return "branchtypeid";
			}
		}
		public long __Id
		{
			get; set;
		}
		#endregion

		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("branchtypeid", SortOrder.Ascending));
			return sorts;
		}
	}
}
