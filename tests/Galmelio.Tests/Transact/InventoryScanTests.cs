using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory's scan providers through the host (/scan/{UniqueKey}).</summary>
    [Collection("host")]
    public class InventoryScanTests
    {
        private readonly HostFixture _host;

        public InventoryScanTests(HostFixture host) { _host = host; }

        private static readonly string MasterCodeScan = "/scan/" + Galmelio.Transact.Actions.GenerateMasterCodeScanControl;

        /// <summary>An item and one serial of it in the branch, with the given stock status; the serial's text.</summary>
        private static async Task<(long Item, string Serial)> NewSerialAsync(int stockStatus, long branch)
        {
            var item = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_items (itemname, size) values (@n, 'L') returning itemid", ("n", "Item " + Guid.NewGuid())));
            var serial = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            await HostFixture.SqlAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, currentwarehouseid, refid, statusid, tenantid) values (@i, 1, @s, @st, @b, 0, 1, 1)",
                ("i", item), ("s", serial), ("st", stockStatus), ("b", branch));
            return (item, serial);
        }

        [Fact]
        public async Task GenerateMasterCodeScan_refuses_a_delivered_serial()
        {
            var (item, serial) = await NewSerialAsync(2, 11);

            var result = await _host.PostAsync(MasterCodeScan, new { serialno = serial, itemid = item.ToString(), currentwarehouseid = "11" });

            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal(serial + "-Serial Number is  Delivered ", (string)result["Message"]);
        }

        [Fact]
        public async Task GenerateMasterCodeScan_gives_back_an_available_serial_as_lower_cased_json()
        {
            var (item, serial) = await NewSerialAsync(1, 12);

            var result = await _host.PostAsync(MasterCodeScan, new { serialno = serial, itemid = item.ToString(), currentwarehouseid = "12" });

            Assert.Equal("Sucess", (string)result["Message"]);
            var scanned = (string)result["Result"]["ScanResult"];
            Assert.StartsWith("[{", scanned);
            Assert.Contains("\"serialno\":\"" + serial.ToLowerInvariant() + "\"", scanned);
        }

        [Fact]
        public async Task GenerateMasterCodeScan_names_an_unknown_serial()
        {
            var result = await _host.PostAsync(MasterCodeScan, new { serialno = "NOSUCHSERIAL", itemid = "0" });

            Assert.Equal("NOSUCHSERIAL-Serial Number Not Found", (string)result["Message"]);
        }
    }
}
