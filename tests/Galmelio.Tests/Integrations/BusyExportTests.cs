using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>002 Busy exports through the host, Busy being the outside services' stand-in.</summary>
    [Collection("host")]
    public class BusyExportTests
    {
        private readonly HostFixture _host;

        public BusyExportTests(HostFixture host) { _host = host; }

        private string Url => _host.Services.BaseAddress + "busy";

        private static JObject Entry(JToken xml, string name) => xml.Select(x => JObject.Parse((string)x)).Single(x => ((string)x["Sql"]).Contains(name));

        [Fact]
        public async Task UnitsChangedSinceTheLastSyncAreBusyUnitMasters_AndNoneAskedIsRefused()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            await HostFixture.SqlAsync("insert into galmeliotransact_unitofmeasurement (unitname, lastupdateddate, tenantid) values (@a, now(), 1), (@b, now(), 1)", ("a", "Nos" + tag), ("b", "Kg" + tag));
            var since = DateTime.Now.AddMinutes(-5);

            var result = await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, since));
            var unit = Entry(result["Result"]["Xml"], "Nos" + tag);
            Assert.Equal("8", (string)unit["HeaderCollection"]["MasterType"]);
            Assert.Equal("<Unit><Name>Nos" + tag + "</Name></Unit>", (string)unit["HeaderCollection"]["MasterXML"]);
            Assert.Equal("select * from Master1 where Mastertype=8 and name='Kg" + tag + "'", (string)Entry(result["Result"]["Xml"], "Kg" + tag)["Sql"]);

            var refused = await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, new DateTime(2020, 1, 1), isXml: false));
            Assert.StartsWith("No Data : Units Not Found in Galmelio. From 01 January 2020 To ", (string)refused["Result"]);
        }

        [Fact]
        public async Task LedgersChangedSinceTheLastSyncAreBusyAccounts_DebitNegative()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var group = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid"));
            await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, obamount, obaction, lastupdateddate, tenantid) values (@a, @g, 500, 'Dr', now(), 1), (@b, @g, 100, 'Cr', '2010-01-01', 1)", ("a", "Acme " + tag), ("b", "Old " + tag), ("g", group));

            var result = await _host.PostAsync("/provider/LedgerBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            Assert.StartsWith("<Account><Name>Acme " + tag + "</Name><ParentGroup>Sundry Debtors</ParentGroup><OPBal>-500", (string)Entry(result["Result"]["Xml"], "Acme " + tag)["HeaderCollection"]["MasterXML"]);
            Assert.DoesNotContain(result["Result"]["Xml"], x => ((string)x).Contains("Old " + tag));
        }

        [Fact]
        public async Task CashReceiptIsABusyReceiptOfItsAmount()
        {
            var number = await TallyExportTests.ReceiptAsync();

            var result = await _host.PostAsync("/provider/PaymentsBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            var voucher = (string)Entry(result["Result"]["Xml"], number)["HeaderCollection"]["VchXML"];
            Assert.StartsWith("<Receipt>", voucher);
            Assert.Contains("<AccountName>Party " + number + "</AccountName><AmountType>2</AmountType><AmtMainCur>1000.0000</AmtMainCur>", voucher);
        }

        [Fact]
        public async Task ItemPushedToBusyIsAWholeItemMaster()
        {
            var name = "Engine Oil " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var json = new JArray(new JObject { ["ItemId"] = 5, ["ItemName"] = name, ["SKU"] = "EO1", ["UnitName"] = "Nos", ["ItemGroupName"] = "Lubricants" }).ToString();

            var result = await _host.PostAsync("/provider/ItemBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now, isXml: false, json: json));

            Assert.Equal("Item " + name + " Saved", ((string)result["Result"]).Trim());
        }
    }
}
