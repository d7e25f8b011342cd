/*
 * Checks that the contact loyalty-points lookup returns the contact's year-0 wallet row and not a
 * row for a real year. It seeds both rows for one fresh contact, then compares the id and points
 * in the reply's Result object.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks loyalty wallet through the host.</summary>
    [Collection("host")]
    public class LoyaltyPointsTests
    {
        private readonly HostFixture _host;

        public LoyaltyPointsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task LoyaltyPointsOfAContactAreItsAllTimeWalletNotAnOldYearsRow()
        {
            long contact = HostFixture.NewId();
            // This row with a real year is the decoy. The assertions pass only if the lookup skips
            // it in favour of the year-0 row.
            await HostFixture.SqlAsync("insert into galmeliopaybacks_loyaltypoints (contactid, points, year, statusid, tenantid) values (@c, 40, 2019, 1, 1)", ("c", contact));
            var wallet = await HostFixture.IdAsync("insert into galmeliopaybacks_loyaltypoints (contactid, points, year, statusid, tenantid) values (@c, 125.5, 0, 1, 1) returning loyaltypointid", ("c", contact));
            var result = (JObject)(await _host.GetAsync($"/select/galmelio/paybacks/coupons/getloyaltypointsbycontactid?contactid={contact}"))["Result"];
            Assert.Equal(wallet, (long)result["LoyaltyPointId"]);
            Assert.Equal(125.5m, (decimal)result["Points"]);
        }
    }
}
