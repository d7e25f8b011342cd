using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>E-invoices (029) through the host.</summary>
    [Collection("host")]
    public class EInvoiceTests
    {
        private readonly HostFixture _host;

        public EInvoiceTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task EInvoiceOfAnInvoiceIsItsGeneratedOne()
        {
            var invoice = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, irn, ackno, tenantid) values (@i, 2, 'IRN-OLD', '1001', 1)", ("i", invoice));
            var generated = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, irn, ackno, tenantid) values (@i, 1, 'IRN-NEW', '1002', 1) returning einvoiceid", ("i", invoice)));
            var result = await _host.PostAsync($"/select/galmelio/transactintegrations/einvoice/geteinvoicebyinvoiceid?invoiceid={invoice}");
            Assert.Equal(generated, (long)result["Result"]["EInvoiceId"]);
            Assert.Equal("IRN-NEW", (string)result["Result"]["IRN"]);
        }
    }
}
