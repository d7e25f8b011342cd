/*
 * Defines the request shape for a contact address, plus a plain City carrier. Address derives from
 * BaseRequest and bundles the address lines, references to the city, district and state, route
 * placement, coordinates, a default manager and a row status. City is a separate simple class that
 * holds only the names and codes of the place hierarchy.
 */
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Places.Enums;
using System;
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Places.Requests
{
    [Serializable]
public class Address : BaseRequest
	{		
		public long ContactAddressId { get; set; }
		
		public long ContactId { get; set; }
		
		public string CustomName { set; get; }	
		
		public AddressName AddressName { get; set; }
		public string AliasName { get; set; }
		public string Addressline1 { get; set; }
		public string Addressline2 { get; set; }
		public long CityId { get; set; }
		public string ZipCode { get; set; }
		public string CityName { get; set; }
		public string CityCode { get; set; }
		public int DistrictId { get; set; }
        public string DistrictName { get; set; }
        public int StateId { get; set; }
        public string StateName { get; set; }
        public int DefaultTransporterId { get; set; }
        public long RouteId { get; set; }
        public int RouteIndex { get; set; }
        /// <summary>
        /// Coordinates appear twice: Latd and Lgtd are decimals, and AddrLatd and AddrLgtd are
        /// strings. Nothing here keeps the two pairs in agreement.
        /// </summary>
        public decimal Latd { get; set; }
        public decimal Lgtd { get; set; }
        public DateTime GeoTaggedDate { get; set; }
        public string UserType { get; set; }
        public long DefaultManagerId { get; set; }
        public int AssignRouteToCustomer { get; set; }
		/// <summary>
		/// This id is nullable, unlike the others, so an address can carry no default address at
		/// all.
		/// </summary>
		public long? DefaultAddressId { get; set; }
		public string AddrLatd { get; set; }
		public string AddrLgtd { get; set; }
        public string GSTNo { get; set; }
        public string Landmark { get; set; }
        public string LobIds { get; set; }
        public long SpocId { get; set; }
        public int LocationCapture { get; set; }
        public RowStatus Status { get; set; }
        #region Constructor
        public Address()
		{
		}
		#endregion
	}
	
	/// <summary>
	/// This class has the same name as Galmelio.CRM.Places.Infos.City, so code that imports both
	/// namespaces has to qualify the one it means. This one holds no district, state or country
	/// ids.
	/// </summary>
	public class City
	{
        public long CityId { get; set; }
        public string CityName { get; set; }
        public string CityCode { get; set; }
        public string DistrictName { get; set; }
        public string DistrictCode { get; set; }
        public string StateName { get; set; }
        public string StateCode { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string Nationality { get; set; }
        public string Description { get; set; }
	}
}
