/*
 * Carries a branch's id, alias name and short code, along with its city, district, state and
 * country given both by name and by code. It also holds a city id, address fields, nationality, a
 * description and a PinCode held as a number. It declares no methods.
 */
using Unibase.Platform.Data;


namespace Galmelio.CRM.Companies.Requests
{
    public class Branch : BaseRequest
    {
        public long BranchId { get; set; }
        /// <summary>
        /// Named like the contact-address aliasname column, which Infos.Branch reads back as
        /// branchname.
        /// </summary>
        public string AliasName { get; set; }
        public string ShortCode { get; set; }
        public long CityId { get; set; }

        public long PinCode { get; set; }        

        public string AddressName { get; set; }
        public string Addressline1 { get;set; }      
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
