/*
 * Maps galmeliocrm_states rows to objects holding the state id, name and owning country id, sorted
 * by state name ascending. It does not override GetQuery, so its queries come from BaseInfo.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Enums;
using Unibase.Data.Sorting;

 
namespace Galmelio.CRM.Places.Infos 
{
	public class State: BaseInfo, IInfo
	{
		public enum Property
		{
			StateId,
			StateName,
			CountryId,
			
		}
		
		#region Members
		public long StateId {get; set;}
		
		public string StateName {get; set;}
		
		public long CountryId {get; set;}
		#endregion

		#region IInfo Members
		public string __TableName {
			get {
				return "galmeliocrm_states";
			}
		}

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            // statename is written in lowercase here, while the Property member is StateName.
            sort.Add(new Sort("statename", SortOrder.Ascending));
            return sort;
        }
        #endregion
	}
}
