/*
 * Describes one contact address as read back with its city, district, state, country, GST number
 * and contact name, and builds the query that assembles those pieces. GetQuery starts from
 * galmeliocrm_contactaddress and requires a matching city. It attaches the rest of the geography,
 * the GST details and the contact through optional joins, so an address is still returned when
 * they are absent. Many properties, such as the Billing_, Shipping_, route-name and sales-person
 * fields, have no column in that query. GetDefaultSort orders by address name.
 */
#pragma warning disable
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.AutoMap;
using Unibase.Data.MetaMap;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using System;
using System.Linq.Expressions;

namespace Galmelio.CRM.Contacts.Infos
{
    public class Address : BaseInfo , IInfo
    {
        public Int64 ContactAddressId {get;set;}
        public Int64 ContactId {get;set;}
        public String ContactName {get;set;}
        /// <summary>
        /// Holds the kind of address as text; AddressNameId holds a number alongside it, while the
        /// request type carries the kind as the AddressName enum.
        /// </summary>
        public String AddressName {get;set;}
        public Int64 AddressNameId {get;set;}
        public String Addressline1 {get;set;}
        public String Addressline2 {get;set;}
        public Int64 CityId {get;set;}
        public String CityName {get;set;}
        public Int64 DistrictId {get;set;}
        public String DistrictName {get;set;}
        public Int64 StateId {get;set;}
        public String StateName{ get; set; }
        public String StateCode {get;set;}
        public Int64 CountryId {get;set;}
        public String CountryName{ get; set; }
        public String CountryCode{ get; set; }
        public string RouteVersionGuid { get; set; }
        public String ZipCode {get;set;}
        public Int64 DefaultTransporterId {get;set;}
        /// <summary>
        /// Nullable, unlike the other ids, so a missing default address stays null instead of
        /// reading as 0.
        /// </summary>
        public Int64? DefaultAddressId { get; set; }
        public String DefaultTransporterName  { get; set; }
        public Int64 RouteId {get;set;}
        public string RouteName { get; set; }
        public int RouteIndex {get;set;}
        /// <summary>
        /// Coordinates exist twice: as strings here and in AddrLgtd, and as decimals in latid and
        /// lngid; GetQuery selects all four columns from the address row.
        /// </summary>
        public string AddrLatd {get;set;}
        public string AddrLgtd {get;set;}
        public decimal latid {get;set;}
        public decimal lngid {get;set;}
        public DateTime GeoTaggeddate {get;set;}
        public String AliasName { get; set; }
        public Int64 RouteScheduleItemId { get; set; }
        public string SalesPersonName { get; set; }
        public Int64  SalesPersonId { get; set; }
        public string SalesPersonPhoneNumber { get; set; }
        public Int64 ManagerId { get; set; }
        public String Addressline { get; set; }
        public Int64 AddressId { get; set; }
        /// <summary>
        /// The Billing_ and Shipping_ groups below repeat the line, city, zip and route fields once
        /// per role; GetQuery selects no column for any of them.
        /// </summary>
        public String Billing_Addressline1 { get; set; }
        public String Billing_Addressline2 { get; set; }
        public Int64 Billing_CityId { get; set; }
        public String Billing_CityShortCode { get; set; }
        public Int64 Billing_DistrictId { get; set; }
        public String Billing_CityName { get; set; }
        public String Billing_ZipCode { get; set; }
        public Int64 Billing_RouteId { get; set; }
        public int Billing_RouteIndex { get; set; }
        public String Shipping_Addressline1 { get; set; }
        public String Shipping_Addressline2 { get; set; }
        public Int64 Shipping_CityId { get; set; }
        public String Shipping_CityShortCode { get; set; }
        public Int64 Shipping_DistrictId { get; set; }
        public String Shipping_CityName { get; set; }
        public String Shipping_ZipCode { get; set; }
        public Int64 Shipping_RouteId { get; set; }
        public int Shipping_RouteIndex { get; set; }
        public string AddressNameString { get; set; }
        public string CityCode { get; set; }
        public string CustomName { get; set; }
        public Int64 RouterId { get; set; }
        public string LobIds { get; set; }
        public long SpocId { get; set; }
        public string UserType { get; set; }
        public long DefaultManagerId { get; set; }
        public int AssignRouteToCustomer { get; set; }
        public int LocationCapture { get; set; }
        public String GSTNO { get; set; }
        public Boolean IsPrimary { get; set; }
        public int ActiveStatus { get; set; }
        public string Landmark { get; set; }
        public bool IsCashCustomer { get; set; }
        
        /// <summary>
        /// Returns a view name, which differs from the base table that GetQuery selects from.
        /// </summary>
        public string __TableName {
            get {
                return "vw_GalmelioCrm_Addressinfo";
            }
        }

        /// <summary>
        /// Sorts on the AddressName column, the textual kind of address.
        /// </summary>
        public SortList GetDefaultSort(){
            SortList sorts = new SortList();
            sorts.Add(new Sort("AddressName"));
             return sorts;
        }

        public override Select GetQuery()
        {
            // The coalesce entries turn a missing city, district, state or country id into 0, so
            // those id columns come back as 0 rather than null. The GST number prefers the
            // address's own gstno and falls back to gstinno from the linked GST detail row, cast
            // to character varying with PostgreSQL's :: syntax; for example, a null ca.gstno with
            // a linked detail yields that detail's number. versionguid appears twice, once plain
            // and once aliased as contactadrsversionguid.
            var columns = new string[]{
                       "ca.contactaddressid",
                       "ca.aliasname",
                       "ca.defaulttransporterid",
                       "ca.routeid",
                       "ca.routeindex",
                       "galmeliocrm_contacts.contactname",
                       "ca.assignedportalid",
                       "ca.addressnameid",
                       "ca.activestatus",
                       "ca.addressname",
                       "ca.addressline1",
                       "ca.addressline2",
                       "ca.addrlatd",
                       "ca.addrlgtd",
                       "ca.geotaggeddate",
                       "coalesce(ca.cityid, 0) as cityid",
                       "ca.zipcode",
                       "ca.contactid",
                       "ca.bizcontactid",
                       "COALESCE(ca.gstno, galmeliocrm_gstindetails.gstinno::character varying) AS gstno",
                       "ca.landmark",
                       "ca.pin",
                       "ca.createdby",
                       "ca.tenantid",
                       "ca.versionguid",
                       "ca.statusid",
                       "ca.createddate",
                       "ca.lastupdateddate",
                       "ca.lastupdatedby",
                       "ca.latid",
                       "ca.lngid",
                       "ca.ownerid",
                       "ca.remoteid",
                       "ca.sourceid",
                       "ca.ipaddress",
                       "ca.deviceid",
                       "ca.installedappid",
                       "ca.versionguid AS contactadrsversionguid",
                       "ca.gstindetailid",
                       "d.districtname",
                       "coalesce(d.districtid, 0) as districtid",
                       "coalesce(s.stateid, 0) as stateid",
                       "s.statecode",
                       "s.statename",
                       "c.cityname",
                       "ca.iscashcustomer",
                       "coalesce(country.countryid, 0) as countryid",
                       "country.countryname"

                       };
            // The city join is inner, so an address with no matching city row is left out. Every
            // later join is left outer, so a missing district, state, country, GST detail or
            // contact leaves its columns null (or 0 where coalesced) instead of dropping the
            // address. Each join keys off a table joined before it: district via the city, state
            // via the district, country via the state.
            return new Select("galmeliocrm_contactaddress ca")
                            .Columns(columns)
                            .InnerJoin("galmeliocrm_cities c", Exp.EqColumns("ca.cityid", "c.cityid"))
                            .LeftOuterJoin("galmeliocrm_districts d", Exp.EqColumns("c.districtid", "d.districtid"))
                            .LeftOuterJoin("galmeliocrm_states s", Exp.EqColumns("d.stateid", "s.stateid"))
                            .LeftOuterJoin("galmeliocrm_countries country", Exp.EqColumns("s.countryid", "country.countryid"))
                            .LeftOuterJoin("galmeliocrm_gstindetails", Exp.EqColumns("ca.gstindetailid","galmeliocrm_gstindetails.gstindetailid"))
                            .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "ca.contactid"));
        }
        
        /// <summary>
        /// Values are fixed numbers 0 to 26. They follow this list rather than the order of the
        /// properties above, and several members, such as CreatedDate or TenantId, have no matching
        /// property in this class.
        /// </summary>
        public enum Property
        {
            ContactAddressId = 0,
            ContactName = 1,
            ContactId = 2,
            AddressName = 3,
            AddressLine1 = 4,
            AddressLine2 = 5,
            ZipCode = 6,
            IsPrimary = 7,
            CreatedDate = 8,
            CreatedBy = 9,
            LastUpdatedBy = 10,
            LastUpdateDate = 11,
            StatusId = 12,
            District = 13,
            RouteId = 14,
            RouteIndex = 15,
            latd = 16,
            lgtd = 17,
            Latitude = 18,
            Longitude = 19,
            CityId = 20,
            ManagerId = 21,
            AddressNameId = 22,
            TenantId = 23,
            VersionGuid = 24,
            AliasName = 25,
            CountryId = 26
        }
    }
}
