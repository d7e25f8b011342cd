/*
 * Describes a row of galmeliocrm_states, holding its id, its name and the id of its country, with
 * state name as the default sort.
 */
#pragma warning disable
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using System;
using System.Linq.Expressions;

namespace Galmelio.CRM.Cities.Infos
{
    public class States : BaseInfo, IInfo
    {
        public Int64 StateId { get; set; }
        public String StateName { get; set; }
        /// <summary>
        /// Links a state to its country; Cities.GetQuery joins on this same countryid column.
        /// </summary>
        public Int64 CountryId { get; set; }
        public string __TableName {
            get {
                return "galmeliocrm_states";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("statename"));
            
            return sorts;
        }
        
        public enum Property
        {
            StateId = 0,
            StateName = 1,
            CountryId = 2
        }
    }
}
