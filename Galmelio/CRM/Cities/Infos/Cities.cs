/*
 * Describes a city row together with its district, state and country, and builds the query that
 * fills it by walking that chain of tables. GetQuery joins city to district, district to state and
 * state to country, each on matching ids. GetDefaultSort orders results by city name.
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
    public class Cities : BaseInfo, IInfo
    {
        public Int64 CityId { get; set; }
        public String CityName { get; set; }
        public Int64 DistrictId { get; set; }
        public String DistrictName { get; set; }
        public Int64 StateId { get; set; }
        public String StateName { get; set; }
        public Int64 CountryId { get; set; }
        public String CountryName { get; set; }

        public string __TableName {
            get {
                return "galmeliocrm_cities";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("cityname"));

            return sorts;
        }

        public override Select GetQuery()
        {
            // Each entry names two comma-separated columns, an id and its name, one pair per table
            // alias used in the joins below.
            var columns = new string[]{
                       "c.cityid,c.cityname",
                       "d.districtid,d.districtname",
                       "s.stateid,s.statename",
                       "ct.countryid,ct.countryname"};

            // All three joins are inner joins, so a city appears only when its district, state and
            // country rows all exist.
            var query = new Select("galmeliocrm_cities c").
                        Columns(columns).
                        InnerJoin("galmeliocrm_districts d",Exp.EqColumns("d.districtid", "c.districtid")).
                        InnerJoin("galmeliocrm_states s",Exp.EqColumns("s.stateid","d.stateid")).
                        InnerJoin("galmeliocrm_countries ct",Exp.EqColumns("ct.countryid","s.countryid"));

            return query;
        }

        public enum Property
        {
            CityId = 0,
            CityName = 1,
            DistrictId = 2,
            DistrictName = 3,
            StateId = 4,
            StateName = 5,
            CountryId = 6,
            CountryName = 7
        }
    }
}
