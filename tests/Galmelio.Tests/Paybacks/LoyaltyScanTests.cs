using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks loyalty-points scan through the host.</summary>
    [Collection("host")]
    public class LoyaltyScanTests
    {
        private readonly HostFixture _host;

        public LoyaltyScanTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ScanWithNoContactSelectedIsRefused()
        {
            var result = await _host.PostAsync("/action/galmelio/paybacks/coupons/loyaltypoints?serialno=SN0001", new object[0], ok: false);
            Assert.Equal("Please select contact", (string)result["Message"]);
        }
    }
}
