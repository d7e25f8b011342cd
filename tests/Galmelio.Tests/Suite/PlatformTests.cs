using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Suite
{
    /// <summary>What the parts' jobs rest on in the platform (issue 7), each through a job that needed it.</summary>
    [Collection("host")]
    public class PlatformTests
    {
        private readonly HostFixture _host;

        public PlatformTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        [Fact]
        public async Task AFilterNamesAColumnOfTheInfosTablesItsQueryDoesNotSelect()
        {
            // 012 AddContact over a payment-term rule reads the contact's default with isdeleted = false,
            // which the ContactDefault query does not select.
            var contact = NewId();
            await Sql("insert into galmeliotransact_contactdefault (contactid, lobid, paymenttermruleid, tenantid) values (@c, 2, 3, 1)", ("c", contact));
            var result = await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_CustomAction_AddContact",
                new { defaultPKValue = 0, requestObject = new { ContactId = contact, PaymentTermRuleId = 3, LobId = 2 } }, ok: false);
            Assert.Equal("Customer Already Exist In This Rule", (string)result["Message"]);
        }
    }
}
