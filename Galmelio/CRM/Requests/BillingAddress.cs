/*
 * Carries billing details for a contact within an organization identified by type, id and name.
 * The details are city, phone, zip code, one address line, currency, tax number, line-of-business
 * id and name, a GstIndetailId and a flag for existing billing info.
 */
using Unibase.Platform.Data;

namespace Galmelio.CRM.Requests
{
    public class BillingAddress : BaseRequest
    {
        public int OrganizationType { get; set; }

        public long OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public string ContactName { get; set; }

        public long ContactId { get; set; }

        public long CityId { get; set; }

        public string CityName { get; set; }

        public string PhoneNumber { get; set; }

        public string ZipCode { get; set; }


        public string AddressLine1 { get; set; }

        public long CurrencyId { get; set; }

        public string TaxNo { get; set; }

        public bool BillingInfoExists { get; set; }

        public long LobId { get; set; }

        public string LobName { get; set; }

        public long GstIndetailId { get; set; }
    }
}
