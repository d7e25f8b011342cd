/*
 * Carries the address fields passed to the save, status, default and coordinate operations of
 * IAddressManager, along with a row status. It is marked Serializable, so every field type it
 * holds must remain serializable as well.
 */
#pragma warning disable
using Galmelio.CRM.Contacts.Enums;
using Unibase.Platform.Data;
using System;

namespace Galmelio.CRM.Contacts.Requests
{
    [Serializable]
    public class Address:BaseRequest
    {
        public Int64 ContactAddressId { get; set; }
        public Int64 ContactId { get; set; }
        public string CustomName { get; set; }
        /// <summary>
        /// Uses the AddressName enum, whose members start at 1, so an unset value is 0 and matches
        /// no kind.
        /// </summary>
        public AddressName AddressName { get; set; }
        public String AliasName{ get; set; }
        public String Addressline1 { get; set; }
        public String Addressline2 { get; set; }
        public Int64 CityId { get; set; }
        public String ZipCode { get; set; }
        public string CityName { get; set; }
        public string CityCode { get; set; }
        /// <summary>
        /// DistrictId, StateId and DefaultTransporterId are int here but Int64 on Infos.Address, so
        /// copying from that type needs a narrowing cast.
        /// </summary>
        public int DistrictId { get; set; }
        public string DistrictName { get; set; }
        public int StateId { get; set; }
        public string StateName { get; set; }
        public int DefaultTransporterId { get; set; }
        public Int64 RouteId { get; set; }
        public int RouteIndex { get; set; }
        public decimal Latd { get; set; }
        public decimal Lgtd { get; set; }
        public DateTime GeoTaggedDate { get; set; }
        public string UserType { get; set; }
        public long DefaultManagerId { get; set; }
        public int AssignRouteToCustomer { get; set; }
        public Int64? DefaultAddressId { get; set; }
        public string AddrLatd { get; set; }
        public string AddrLgtd { get; set; }
        public string GSTNo { get; set; }
        public string Landmark { get; set; }
        public string LobIds { get; set; }
        public long SpocId { get; set; }
        public int LocationCapture { get; set; }
        public RowStatus Status { get; set; }
    }
}
