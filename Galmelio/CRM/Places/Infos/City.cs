/*
 * Reads cities together with their district, state and country, so one City object carries the
 * whole place hierarchy. GetQuery joins galmeliocrm_cities through districts and states up to
 * countries. GetDefaultSort orders by the cityname column.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Enums;
using Unibase.Data.Sorting;

 
namespace Galmelio.CRM.Places.Infos {
    public class City : BaseInfo, IInfo {

        public enum Property {
            CityId,
            CityName,
            DistrictId,
            DistrictName,
            StateId,
            StateName,
            CountryId,
            CountryName,
            CityCode,
            Description
        }

        #region Members
        public long CityId { get; set; }
        public string CityName { get; set; }
        public string CityCode { get; set; }
        public string Description { get; set; }
        public long DistrictId { get; set; }
        public string DistrictName { get; set; }
        public string DistrictCode { get; set; }
        public long StateId { get; set; }
        public string StateName { get; set; }
        public string StateCode { get; set; }
        public long CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string Nationality { get; set; }
        public string ZipCode { get; set; }
        public string POName { get; set; }
        #endregion

        #region IInfo Members
        public string __TableName {
            get {
                return "galmeliocrm_cities";
            }
        }
        public SortList GetDefaultSort() {
            SortList sort = new SortList();
            // A lowercase literal column name is used here instead of
            // City.Property.CityName.ToString().
            sort.Add(new Sort("cityname", SortOrder.Ascending));
            return sort;
        }

        public override Select GetQuery() {
            // Several entries hold two comma-separated columns in one string, such as
            // "c.cityid,c.cityname". The c, d, s and ct prefixes are the aliases given to the
            // tables in the query below. ZipCode and POName have no column here.
            string[] columns = {
                "c.cityid,c.cityname",
                "c.citycode", "c.description","d.districtid,d.districtname",
                                         "d.districtcode", "s.stateid,s.statename",
                                          "s.statecode", "ct.countryid,ct.countryname",
                                           "ct.countrycode", "ct.nationality"
                                        };
            
            // Each step is an inner join. A city whose district, whose district's state, or whose
            // state's country is missing from its table therefore drops out of the result instead
            // of showing null names.
            Select query = new Select("galmeliocrm_cities c")
                .Columns(columns)
                .InnerJoin("galmeliocrm_districts d",Exp.EqColumns("d.districtid", "c.districtid"))
                .InnerJoin("galmeliocrm_states s", Exp.EqColumns("s.stateid", "d.stateid"))
                .InnerJoin("galmeliocrm_countries ct", Exp.EqColumns("ct.countryid","s.countryid"));
            return query;
        }
        #endregion
    }
}
