/*
 * Posts coupon scans to the SPRL loyalty-points scan route for organizations with and without a
 * sapcin value, then checks the Code and Message of each reply.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks' SPRL loyalty points scan provider through the host (/scan/{UniqueKey}).</summary>
    [Collection("host")]
    public class SprlScanTests
    {
        private readonly HostFixture _host;

        public SprlScanTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The route ends in the provider's key, taken from the Actions constant, so the test
        /// follows that constant.
        /// </summary>
        private static readonly string Scan = "/scan/" + Galmelio.Paybacks.Actions.SPRLLoyaltyPoints;

        /// <summary>
        /// Seeds an organization under a random id from 1,000,000,000 to 8,999,999,999 and returns
        /// the id, which the tests send as appliedcontactid.
        /// </summary>
        private static async Task<long> NewOrganizationAsync(string sapCin)
        {
            var id = Random.Shared.NextInt64(1_000_000_000, 9_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliocrm_organizations (organizationid, sapcin, statusid, tenantid) values (@i, @s, 1, 1)", ("i", id), ("s", sapCin));
            return id;
        }

        [Fact]
        public async Task A_contact_without_an_SAP_customer_number_is_refused()
        {
            // Passing null leaves the organization without a sapcin value, which should bring back
            // code 417.
            var contact = await NewOrganizationAsync(null);

            var result = await _host.PostAsync(Scan, new { couponno = "C1", appliedcontactid = contact.ToString() });

            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal("Contact doesn't exist SAP CIN", (string)result["Message"]);
        }

        [Fact]
        public async Task A_contact_with_an_SAP_customer_number_passes()
        {
            var contact = await NewOrganizationAsync("SAP" + Guid.NewGuid().ToString("N").Substring(0, 8));

            var result = await _host.PostAsync(Scan, new { couponno = "C2", appliedcontactid = contact.ToString() });

            Assert.Equal("success", (string)result["Message"]);
            // A passing scan carries no Code field. The JObject indexer returns null for a missing
            // key, so the cast gives null.
            Assert.Null((string)result["Code"]);
        }

        [Fact]
        public async Task No_contact_chosen_is_refused_first()
        {
            // Contact "0" counts as no contact. This refusal is expected before anything about
            // coupon C3 is checked.
            var result = await _host.PostAsync(Scan, new { couponno = "C3", appliedcontactid = "0" });

            Assert.Equal("Please select contact", (string)result["Message"]);
        }
    }
}
