/*
 * Describes a contact address row and builds the query that reads it. GetQuery starts from the
 * contact address table, inner-joins the city, then outer-joins district, state, country, GSTIN
 * and contact. The selected column names largely match the properties below. GetDefaultSort orders
 * rows by address name, and __TableName reports a view name that differs from the query's source
 * tables. The Property enum gives the names used for sorting and filtering.
 */
using System;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Enums;
using Unibase.Data.Sorting;

namespace Galmelio.CRM.Places.Infos
{
	/// <summary>
	/// Address row with its city, district, state, country, GSTIN and contact details.
	/// </summary>
	public class Address : BaseInfo, IInfo
	{
		/// <summary>
		/// These names are not always spelled like the properties below (latd against latid,
		/// AddressLine1 against Addressline1), so use each enum value as written when building
		/// sorts or filters.
		/// </summary>
		public enum Property
		{
			ContactAddressId,
			ContactName,
			ContactId,
			AddressName,
			AddressLine1,
			AddressLine2,
			ZipCode,			
			IsPrimary,			
			CreatedDate,
			CreatedBy,
			LastUpdatedBy,
			LastUpdateDate,
			StatusId,
			District,
			RouteId,
			RouteIndex,
			latd,
			lgtd,
			Latitude,
			Longitude,
			CityId,
			ManagerId,
			AddressNameId,
			TenantId,
			VersionGuid,
			AliasName,
			CountryId,
			CityName,
			DisplaySequence // the order 017 lists a contact's addresses in
			
		}
		
		#region Members
		public long ContactAddressId { get; set; }		
		public long ContactId { get; set; }		
		public string ContactName { get; set; }		
		public string AddressName { get; set; }		
		public string Addressline1 { get; set; }		
		public string Addressline2 { get; set; }		
		public long CityId { get; set; }		
		public string CityName { get; set; }		
		public long DistrictId { get; set; }		
		public string DistrictName { get; set; }		
		public long StateId { get; set; }		
		public string StateName { get; set; }
        public string StateCode { get; set; }		
		public long CountryId { get; set; }		
		public string CountryName { get; set; }	
		public string CountryCode { get; set; }	
        public string RouteVersionGuid { get; set; }
        public string ZipCode { get; set; }
        public long DefaultTransporterId { get; set; }
        public long? DefaultAddressId { get; set; }
        public string DefaultTransporterName { get; set; }
        public long RouteId { get; set; }
        public string RouteName { get; set; }
        public int RouteIndex { get; set; }
        public string AddrLatd { get; set; }
        public string AddrLgtd { get; set; }
        /// <summary>
        /// Decimal coordinates come from ca.latid and ca.lngid. The text forms AddrLatd and
        /// AddrLgtd are selected as separate columns and are not derived from these.
        /// </summary>
        public decimal latid { get; set; }
        public decimal lngid { get; set; }
        public DateTime GeoTaggeddate { get; set; }
        public string AliasName { get; set; }
        public long RouteScheduleItemId { get; set; }
        public string SalesPersonName { get; set; }
        public long SalesPersonId { get; set; }
        public string SalesPersonPhoneNumber { get; set; }
        public string Addressline { get; set; }
        public long AddressId { get; set; }
        public string CityCode { get; set; }
        public string CustomName { get; set; }
        public long RouterId { get; set; }
        public string LobIds { get; set; }
        public long SpocId { get; set; }
        public string UserType { get; set; }
        public long DefaultManagerId { get; set; }
        public int AssignRouteToCustomer { get; set; }
        public int LocationCapture { get; set; }
        /// <summary>
        /// Filled from the gstno alias, which is 'N/A' when the address has no GSTIN row or the row
        /// has no number, so a selected row never carries null here.
        /// </summary>
        public string GSTNO { get; set; }
        public bool IsPrimary { get; set; }
        public int ActiveStatus { get; set; }
        public string Landmark { get; set; }
        public bool IsCashCustomer { get; set; }
        #endregion
		
		#region IInfo Members
		/// <summary>
		/// Names a view, while GetQuery reads from galmeliocrm_contactaddress and its joined
		/// tables, so the two are separate sources.
		/// </summary>
		public string __TableName 
		{
			get 
			{
				return "vw_GalmelioCrm_Addressinfo";
			}
		}

        /// <summary>
        /// The sort key is the text of the enum member, "AddressName", in ascending order. Renaming
        /// that member changes which column the default sort uses.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(Address.Property.AddressName.ToString(), SortOrder.Ascending));
            return sort;
        }

        /// <summary>
        /// Only addresses with a matching city row are returned, because of the inner join on
        /// cities. District, state, country, GSTIN and contact are outer joins, so a missing link
        /// leaves those columns null instead of dropping the address.
        /// </summary>
        public override Select GetQuery()
		{

			// The ids are wrapped in coalesce so that a missing outer-joined row gives 0 rather
			// than null for the long properties. For example, an address whose city has no
			// district comes back with districtid 0, stateid 0 and countryid 0, and with null
			// district, state and country names.
			string[] columns = 
			{
				"ca.contactaddressid",
"ca.aliasname",
"ca.defaulttransporterid",
"galmeliocrm_contacts.contactname",
"ca.assignedportalid",
"ca.addressname",
"ca.addressline1",
"ca.addressline2",
"ca.addrlatd",
"ca.addrlgtd",
"ca.geotaggeddate",
"coalesce(ca.cityid, 0) as cityid",
"ca.zipcode",
"ca.contactid",
"ca.routeid",
"ca.routeindex",
"ca.bizcontactid",
"COALESCE(galmeliocrm_gstindetails.gstinno::character varying,'N/A') AS gstno",
"ca.landmark",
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
			// Each outer join depends on the one before it, so a missing district also leaves
			// state and country empty.
			Select query = new Select("galmeliocrm_contactaddress ca")
				.Columns(columns)
				.InnerJoin("galmeliocrm_cities c", Exp.EqColumns("ca.cityid", "c.cityid"))
				.LeftOuterJoin("galmeliocrm_districts d", Exp.EqColumns("c.districtid", "d.districtid"))
				.LeftOuterJoin("galmeliocrm_states s", Exp.EqColumns("d.stateid", "s.stateid"))
				.LeftOuterJoin("galmeliocrm_countries country", Exp.EqColumns("s.countryid", "country.countryid"))
				.LeftOuterJoin("galmeliocrm_gstindetails", Exp.EqColumns("ca.gstindetailid", "galmeliocrm_gstindetails.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "ca.contactid"));

			return query;
		}
		#endregion
	}
}
