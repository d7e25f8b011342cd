using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>008_GalmelioTransactSubscriptions through the host.</summary>
    [Collection("host")]
    public class SubscriptionsTests
    {
        private readonly HostFixture _host;

        public SubscriptionsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task SubscriptionInfoIsFoundByPhoneAndEmailTogether()
        {
            var phone = Random.Shared.NextInt64(6_000_000_000, 9_999_999_999).ToString();
            var mail = $"sub{phone}@example.com";
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionsuser (username, email, contactnumber, organigationname, planid, tenureid, subscriptionusercount, tenantid) values ('Asha', @m, @p, 'Asha Traders', 7, 2, 5, 1)",
                ("m", mail), ("p", phone));
            var found = (JObject)(await _host.GetAsync($"/select/galmelio/transact/subscriptions/GetSubscriptionInfodata?phonenumber={phone}&emailaddress={mail}"))["Result"];
            Assert.Equal("Asha Traders", (string)found["Organigationname"]);
            Assert.Equal(5, (int)found["SubscriptionUserCount"]);
            var other = await _host.GetAsync($"/select/galmelio/transact/subscriptions/GetSubscriptionInfodata?phonenumber={phone}&emailaddress=other{mail}");
            Assert.Equal(JTokenType.Null, other["Result"].Type);
        }
    }
}
