using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>024_GalmelioTransactPayments through the host.</summary>
    [Collection("host")]
    public class PaymentsTests
    {
        private readonly HostFixture _host;

        public PaymentsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GetPaymentTermItemsByInvoiceId_runs_the_report_for_that_invoice_only()
        {
            await HostFixture.SqlAsync("insert into unibase_reports (reportname, uniquename, query, statusid, tenantid) " +
                "select 'Payment term items', 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems', " +
                "'select * from galmeliotest_paymentterms', 1, 1 " +
                "where not exists (select 1 from unibase_reports where uniquename = 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems')");
            await HostFixture.SqlAsync("create table if not exists galmeliotest_paymentterms (invoiceid bigint, termname varchar(50))");
            long invoice = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotest_paymentterms values (@i, 'Advance'), (@o, 'Balance')", ("i", invoice), ("o", invoice + 1));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymenttermitemsbyinvoiceid?invoiceid={invoice}");

            var rows = JArray.Parse((string)read["Result"][0]);
            Assert.Single(rows);
            Assert.Equal("Advance", (string)rows[0]["termname"]);
        }

        [Fact]
        public async Task Checksum_gives_the_sha256_of_the_text_in_hex()
        {
            var read = await _host.PostAsync("/select/galmelio/transact/payments/checksum?checksum=abc");
            Assert.Contains("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", read.ToString());
        }
    }
}
