/*
 * Describes a row of galmeliocrm_districts with its id, name and owning state id, sorted by
 * district name by default; unlike Cities it builds no query of its own.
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
    public class Districts : BaseInfo, IInfo
    {
        public Int64 districtid { get; set; }
        public String districtname { get; set; }
        public Int64 stateid { get; set; }

        public string __TableName {
            get {
                return "galmeliocrm_districts";
            }
        }
        
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("districtname"));
            
            return sorts;
        }
        
        /// <summary>
        /// Member names match the lower-case property names, and the values follow their
        /// declaration order.
        /// </summary>
        public enum Property
        {
            districtid = 0,
            districtname = 1,
            stateid = 2
        }
    }
}
