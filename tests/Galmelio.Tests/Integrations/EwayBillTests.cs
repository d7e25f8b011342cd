using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>E-way bills (029) through the host.</summary>
    [Collection("host")]
    public class EwayBillTests
    {
        private readonly HostFixture _host;

        public EwayBillTests(HostFixture host) { _host = host; }

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await HostFixture.SqlAsync(sql, p));

        [Fact]
        public async Task EwayBillComesWithItsSupplyTypeAndTransactionTypeName()
        {
            var supply = await Id("insert into galmeliotransact_supplytypes (supplytype, supplytypename, tenantid) values ('O', 'Outward', 1) returning supplytypeid");
            var bill = await Id("insert into galmeliotransact_ewaybill (supplytypeid, transactiontypeid, vehicleno, approxdistance, ewaybillno, statusid, tenantid) " +
                "values (@s, 2, 'KA01AB1234', 120, '331000123456', 1, 1) returning ewaybillid", ("s", supply));
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybill?ewaybillid={bill}");
            Assert.Equal("Outward", (string)result["Result"]["SupplyTypeName"]);
            Assert.Equal("Bill To - Ship To", (string)result["Result"]["TransactionTypeName"]);
            Assert.Equal("KA01AB1234", (string)result["Result"]["VehicleNo"]);
            Assert.Equal(120, (long)result["Result"]["ApproxDistance"]);
        }

        [Fact]
        public async Task CancelledEwayBillIsNotFound()
        {
            var bill = await Id("insert into galmeliotransact_ewaybill (transactiontypeid, ewaybillno, statusid, tenantid) values (1, '331000654321', 2, 1) returning ewaybillid");
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybill?ewaybillid={bill}");
            Assert.Equal(JTokenType.Null, result["Result"].Type);
        }

        [Fact]
        public async Task EwayBillOfAnInvoiceIsItsActiveOne()
        {
            var invoice = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotransact_ewaybill (invoiceid, transactiontypeid, ewaybillno, statusid, tenantid) values (@i, 1, '331000000001', 2, 1)", ("i", invoice));
            var active = await Id("insert into galmeliotransact_ewaybill (invoiceid, transactiontypeid, ewaybillno, statusid, tenantid) values (@i, 1, '331000000002', 1, 1) returning ewaybillid", ("i", invoice));
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybillbyinvoiceid?ewaybillinvoiceid={invoice}");
            Assert.Equal(active, (long)result["Result"]["EwayBillId"]);
            Assert.Equal("331000000002", (string)result["Result"]["ewaybillno"]);
        }
    }
}
