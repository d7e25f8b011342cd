/*
 * Maps galmeliocrm_districts rows to objects holding the district id, name and parent state id,
 * sorted by district name. It has no GetQuery override.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Enums;
using Unibase.Data.Sorting;

 
namespace Galmelio.CRM.Places.Infos 
{
	public class District: BaseInfo, IInfo
	{
		/// <summary>
		/// Both the members and the properties are lowercase, matching the column spelling used in
		/// the sort below and in the joins of the City query.
		/// </summary>
		public enum Property
		{
			districtid,
			districtname,
			stateid,
			
		}
		
		#region Members
		public long districtid {get; set;}
		public string districtname {get; set;}
		public long stateid {get; set;}
		#endregion

		#region IInfo Members
		public string __TableName {
			get {
				return "galmeliocrm_districts";
			}
		}

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("districtname", SortOrder.Ascending));
            return sort;
        }
        #endregion
	}
}
