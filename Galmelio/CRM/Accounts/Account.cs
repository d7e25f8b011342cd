/*
 * Holds one organization row's id, coordinates and address parts, which AccountPlugInClient fills
 * through RowMapper from the same-named organization columns.
 */
namespace Galmelio.CRM.Accounts
{
    /// <summary>An account (organization) with its location and address fields (galmeliocrm_organizations).</summary>
    public class Account
    {
        public long OrganizationId { get; set; }
        /// <summary>
        /// Coordinates stay as the text the row gives, not as numbers.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string HouseNo { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string AreaCode { get; set; }
        public string State { get; set; }
    }
}
