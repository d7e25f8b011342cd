using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>009_GalmelioTransactOrders providers through the host.</summary>
    [Collection("host")]
    public class OrdersTests
    {
        private readonly HostFixture _host;

        public OrdersTests(HostFixture host) { _host = host; }

        private Task<Newtonsoft.Json.Linq.JToken> DescribeAsync(string guid, string description) =>
            _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_OrderDescription", new
            {
                defaultPKValue = 5,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_orders", Parameters = new { versionguid = guid } } },
                    RequestObj = new { description, orderid = 5 }
                }
            });

        [Fact]
        public async Task OrderDescription_saves_a_new_description_as_a_comment_once()
        {
            var guid = Guid.NewGuid().ToString();
            await DescribeAsync(guid, "Deliver before noon");
            Assert.Equal("Deliver before noon", (string)await HostFixture.SqlAsync("select commentsubject from unibase_comments where refguid = @g", ("g", guid)));
            Assert.Equal(5L, Convert.ToInt64(await HostFixture.SqlAsync("select refid from unibase_comments where refguid = @g", ("g", guid))));

            // The same description again adds no comment; a changed one does.
            await DescribeAsync(guid, "Deliver before noon");
            Assert.Equal(1L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from unibase_comments where refguid = @g", ("g", guid))));
            await DescribeAsync(guid, "Deliver after noon");
            Assert.Equal(2L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from unibase_comments where refguid = @g", ("g", guid))));
        }
    }
}
