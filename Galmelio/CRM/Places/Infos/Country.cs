/*
 * Maps galmeliocrm_countries rows to objects holding the id, code, name and nationality, sorted by
 * country name ascending by default. It has no GetQuery override, so its queries come from
 * BaseInfo.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Enums;
using Unibase.Data.Sorting;

 
namespace Galmelio.CRM.Places.Infos 
{
	public class Country: BaseInfo, IInfo
	{
		public enum Property
		{
			CountryName,
			CountryId,
			CountryCode,
			Nationality,
			
		}
		
		#region Members
		public long CountryId {get; set;}

		public string CountryCode { get; set; }

		public string CountryName { get; set; }

		public string Nationality { get; set; }
        #endregion

		#region IInfo Members
		public string __TableName {
			get {
				return "galmeliocrm_countries";
			}
		}

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            // The sort column is the lowercase literal countryname, not a Property member name.
            sort.Add(new Sort("countryname", SortOrder.Ascending));
            return sort;
        }
        #endregion
	}
}
