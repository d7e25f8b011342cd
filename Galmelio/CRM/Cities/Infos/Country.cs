/*
 * Maps a country row (id, code, name and nationality) to its database table, and gives a default
 * ascending sort by country name.
 */
using System.Data.Common;
using Unibase.Data;
using System.Linq.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Common;
namespace Galmelio.CRM.Cities.Infos
{
    /// <summary>
    /// Represents a row in table Countries.
    /// </summary>
    public class Country : BaseInfo, IInfo
    {
        public long CountryId { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string Nationality { get; set; }
        public string __TableName
        {
            get
            {
                return "galmeliocrm_countries";
            }
        }
        public  SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // A new list is built on each call, so a caller that adds sorts to the result does not
            // change later defaults.
            sl.Add(new Sort("countryname", SortOrder.Ascending));
            return sl;
        }
        /// <summary>
        /// Types of object properties.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// The numbering differs from the property order, with CountryName first at zero.
            /// </summary>
            CountryName = 0,
            CountryId = 1,
            CountryCode = 2,
            Nationality = 3,
        };
    }
}
