/*
 * Seeds items, stages and stock rows by SQL, posts serials to the master-code and five-step scan
 * endpoints and to the scrap form, and checks the exact message and code returned. NewSerialAsync
 * puts a serial at a warehouse id, optionally tied through refid to a coupon generation.
 * NewStagedSerialAsync puts one in a named stage with the item's validation step count. Serials
 * are random upper-case strings, so each test finds only its own row. Messages are compared
 * character for character, doubled and trailing spaces included.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory's serial-number providers through the host: the master-code scan
    /// (/scan/{UniqueKey}) and the serial number scrap form action (/form/{UniqueKey}).</summary>
    [Collection("host")]
    public class InventorySerialNoTests
    {
        private readonly HostFixture _host;

        public InventorySerialNoTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The scan path ends in a key from Galmelio.Transact.Actions; the five-step tests build
        /// their path the same way inline.
        /// </summary>
        private static readonly string MasterCodeScan = "/scan/" + Galmelio.Transact.Actions.GenerateMasterCodeScanControl;

        /// <summary>An item and one serial of it in the branch, with the given stock status; the serial's text.</summary>
        private static async Task<(long Item, string Serial)> NewSerialAsync(int stockStatus, long branch, long generation = 0)
        {
            var item = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname, size) values (@n, 'L') returning itemid", ("n", "Item " + Guid.NewGuid()));
            var serial = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            // The coupon test passes a generation id through refid; the other tests leave it at 0.
            await HostFixture.SqlAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, currentwarehouseid, refid, statusid, tenantid) values (@i, 1, @s, @st, @b, @g, 1, 1)",
                ("i", item), ("s", serial), ("st", stockStatus), ("b", branch), ("g", generation));
            return (item, serial);
        }

        private static readonly string Scrap = "/form/" + Galmelio.Transact.Actions.SerialNoScrapped;

        /// <summary>A serial of a new item (with its validation steps) in a stage of that name; the serial's text.</summary>
        private static async Task<string> NewStagedSerialAsync(int stockStatus, int stockType, int validationSteps, string stageName)
        {
            var item = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname, size, itemvalidationsteps) values (@n, 'L', @v) returning itemid", ("n", "Item " + Guid.NewGuid()), ("v", validationSteps));
            // The stage gets only a name and StageStatusAsync(1); the scrap messages below quote
            // that name, as with Validated.
            var stage = await HostFixture.IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values (@n, @ss, 1) returning stageid", ("ss", await HostFixture.StageStatusAsync(1)), ("n", stageName));
            var serial = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            await HostFixture.SqlAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, stageid, statusid, tenantid) values (@i, @t, @s, @st, @g, 1, 1)",
                ("i", item), ("t", stockType), ("s", serial), ("st", stockStatus), ("g", stage));
            return serial;
        }

        [Fact]
        public async Task SerialNumberScrapped_refuses_a_serial_already_scrapped()
        {
            var serial = await NewStagedSerialAsync(14, 1, 0, "Scrapped");

            // The form body carries the serial text under stockid_serialno, with a primary key
            // value of 0.
            var result = await _host.PostAsync(Scrap, new { defaultPKValue = 0, requestObject = new { stockid_serialno = serial } });

            Assert.Equal(serial + " Already Scrapped", (string)result["Message"]);
        }

        [Fact]
        public async Task SerialNumberScrapped_refuses_a_transfer_stock()
        {
            var serial = await NewStagedSerialAsync(1, 6, 0, "Active");

            var result = await _host.PostAsync(Scrap, new { defaultPKValue = 0, requestObject = new { stockid_serialno = serial } });

            // This refusal puts the serial after a hyphen at the end, unlike the other messages,
            // which start with the serial.
            Assert.Equal("Invalid Serial No -" + serial, (string)result["Message"]);
        }

        [Fact]
        public async Task SerialNumberScrapped_names_the_stage_an_active_serial_of_specific_stage_validation_stands_in()
        {
            var serial = await NewStagedSerialAsync(1, 1, 2, "Validated");

            var result = await _host.PostAsync(Scrap, new { defaultPKValue = 0, requestObject = new { stockid_serialno = serial } });

            // With item validation steps of 2, the message quotes the stage name Validated given
            // to NewStagedSerialAsync.
            Assert.Equal(serial + " Serial Number which are in Validated ,can't be scrapped", (string)result["Message"]);
        }

        [Fact]
        public async Task GenerateMasterCodeScan_refuses_a_delivered_serial()
        {
            var (item, serial) = await NewSerialAsync(2, 11);

            // Item and warehouse ids go as strings; the warehouse matches the 11 the serial was
            // placed in.
            var result = await _host.PostAsync(MasterCodeScan, new { serialno = serial, itemid = item.ToString(), currentwarehouseid = "11" });

            // A refusal carries code 417 as a string next to its message.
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
            // The serial was created upper case, so finding it lower-cased inside ScanResult shows
            // the returned JSON text is lower-cased.
            Assert.Contains("\"serialno\":\"" + serial.ToLowerInvariant() + "\"", scanned);
        }

        [Fact]
        public async Task FiveStepScan_refuses_a_serial_already_active()
        {
            var (item, serial) = await NewSerialAsync(1, 13);

            var result = await _host.PostAsync("/scan/" + Galmelio.Transact.Actions.FiveStepScanControl, new { serialno = serial, itemid = item.ToString(), currentwarehouseid = "13" });

            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal(serial + "-Serial Number is  Active ", (string)result["Message"]);
        }

        [Fact]
        public async Task Scans_of_a_coupon_generations_serial_wait_for_its_coupons_to_be_received()
        {
            const string generation = "insert into galmeliopaybacks_coupongenerations (generationno, generatedquantity, quantityreceived, tenantid) values ('CG', 10, @q, 1) returning coupongenerationid";
            // This generation has 10 generated and 0 received, so the master-code scan of its
            // serial is refused.
            var (item, serial) = await NewSerialAsync(1, 14, await HostFixture.IdAsync(generation, ("q", 0)));
            var refused = await _host.PostAsync(MasterCodeScan, new { serialno = serial, itemid = item.ToString(), currentwarehouseid = "14" }, ok: false);
            Assert.Equal(serial + "-Cannot use the coupon before receiving coupons", (string)refused["Message"]);

            // A serial still to be validated (12) of a generation whose coupons came in is validated by the five-step scan.
            var (validated, received) = await NewSerialAsync(12, 15, await HostFixture.IdAsync(generation, ("q", 10)));
            // The second generation has received all 10, so the five-step scan of its serial in
            // status 12 succeeds.
            var result = await _host.PostAsync("/scan/" + Galmelio.Transact.Actions.FiveStepScanControl, new { serialno = received, itemid = validated.ToString(), currentwarehouseid = "15" });
            Assert.Equal("Sucess", (string)result["Message"]);
            // After the scan the stock row has moved from status 12 to 1.
            Assert.Equal(1, Convert.ToInt32(await HostFixture.SqlAsync("select stockstatusid from galmeliotransact_stocks where serialno = @s", ("s", received))));
        }

        [Fact]
        public async Task GenerateMasterCodeScan_names_an_unknown_serial()
        {
            // No currentwarehouseid is sent; the message names the unknown serial.
            var result = await _host.PostAsync(MasterCodeScan, new { serialno = "NOSUCHSERIAL", itemid = "0" });

            Assert.Equal("NOSUCHSERIAL-Serial Number Not Found", (string)result["Message"]);
        }
    }
}
