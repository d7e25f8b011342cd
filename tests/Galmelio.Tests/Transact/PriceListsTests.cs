/*
 * Integration tests that drive the price-list endpoints of the running host over HTTP and check
 * each outcome twice: in the JSON answer and directly in the database through the fixture's
 * SqlAsync and IdAsync. The helpers ItemsAsync, SaveMrpAsync and SavePriceListAsync seed a line of
 * business, its items, their MRPs and price lists, and later tests chain them in that order
 * because a list line can point at an MRP id. Names carry a Guid so each test finds only its own
 * rows in the shared database. Calls made with ok: false are expected to be refused, and the test
 * then reads the answer's Message or Code.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>022_GalmelioTransactPriceLists through the host.</summary>
    [Collection("host")]
    public class PriceListsTests
    {
        /// <summary>
        /// The shared host that xUnit supplies to every class in the "host" collection; all HTTP
        /// calls go through it.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit passes the collection fixture in, so each test instance reuses the one host rather
        /// than starting its own.
        /// </summary>
        public PriceListsTests(HostFixture host) { _host = host; }

        /// <summary>A line of business (the given one, else a new one) with a product of item group 3 and two items of it.</summary>
        private static async Task<(long Lob, long First, long Second)> ItemsAsync(long lob = 0)
        {
            // With no lob given, a new line of business with a unique name is created. A given id
            // is inserted with on conflict do nothing, so passing lob 1 again in a later run does
            // not fail on the existing row.
            if (lob == 0)
                lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values (@n, 1) returning lobid", ("n", "Lob " + Guid.NewGuid()));
            else
                await SqlAsync("insert into galmeliocmn_lobs (lobid, lobname, tenantid) values (@l, 'Pumps', 1) on conflict do nothing", ("l", lob));
            // Each call makes its own unit, so the product insert never depends on a unit left
            // behind by another test.
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            // Item group 3 is fixed here because the by-item-group price lookup in the
            // latest-prices test filters on itemgroupid=3.
            var product = await IdAsync("insert into galmeliotransact_products (productname, lobid, unitid, inventorytypeid, itemgroupid, statusid) values ('Pumps', @l, @u, 1, 3, 1) returning productid", ("l", lob), ("u", unit));
            // One insert template serves both items; only the name, SKU and version Guid differ
            // between the two calls.
            const string item = "insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid, createdby, createddate, versionguid) values (@n, @s, @p, 1, 1, 7, now(), @g) returning itemid";
            // The 8-character tag from a Guid makes the names and SKUs unique, for example "Pump
            // 1a2b3c4d" with SKU "P1a2b3c4d", so tests that look items up by name or SKU find
            // exactly one row.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var i1 = await IdAsync(item, ("n", "Pump " + tag), ("s", "P" + tag), ("p", product), ("g", Guid.NewGuid().ToString()));
            var i2 = await IdAsync(item, ("n", "Motor " + tag), ("s", "M" + tag), ("p", product), ("g", Guid.NewGuid().ToString()));
            return (lob, i1, i2);
        }

        /// <summary>
        /// Posts a new MRP (MrpId 0) valid from the given date to 2030-03-31 and returns the id the
        /// answer gives in Result.MrpId. The default start is 2025-04-01; passing a later start, as
        /// the MRP ordering test does, gives the second MRP a newer date.
        /// </summary>
        private async Task<long> SaveMrpAsync(long item, decimal mrp, string from = "2025-04-01") =>
            (long)(await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp", new { MrpId = 0, ItemId = item, Mrp = mrp, FromDate = from, ToDate = "2030-03-31", StatusId = 1 }))["Result"]["MrpId"];

        /// <summary>A new price list through savepricelist: its id read back by its name.</summary>
        private async Task<long> SavePriceListAsync(long lob, params object[] values)
        {
            // The Guid in the name lets the select at the end find exactly this list, because the
            // save call's answer is not read for the id.
            var name = "Retail " + Guid.NewGuid();
            // IsDefault is true and the values are sent as PriceValues; each element is an
            // anonymous line object built by the caller.
            await _host.PostAsync("/action/galmelio/transact/pricelists/savepricelist",
                new { PriceListId = 0, PriceListName = name, LobId = lob, IsDefault = true, PriceListDate = "2025-04-01", PriceValues = values });
            return await IdAsync("select pricelistid from galmeliotransact_pricelists where pricelistname = @n", ("n", name));
        }

        [Fact]
        public async Task SaveMrp_adds_the_row_and_getmrp_reads_it()
        {
            // The id comes from NewId and no item row is inserted for it, so this test relies on
            // savemrp accepting a bare item id.
            long item = NewId();
            var saved = await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp",
                new { MrpId = 0, ItemId = item, Mrp = 120.5m, FromDate = "2026-01-01", ToDate = "2026-12-31", StatusId = 1 });
            long id = (long)saved["Result"]["MrpId"];
            Assert.True(id > 0, saved.ToString());
            // Reading itemid back from galmeliotransact_mrps proves the returned MrpId is a real
            // row linked to this item.
            Assert.Equal(item, await IdAsync("select itemid from galmeliotransact_mrps where mrpid = @id", ("id", id)));

            // getmrp is called with POST and takes the id in the query string.
            var read = await _host.PostAsync($"/select/galmelio/transact/pricelists/getmrp?mrpid={id}");
            Assert.Equal(120.5m, (decimal)read["Result"]["Mrp"]);
        }

        [Fact]
        public async Task SaveMrp_refuses_a_second_mrp_of_the_same_amount_for_the_item()
        {
            long item = NewId();
            // The first MRP of 99 for the item succeeds; the second below has the same amount but
            // a different from date.
            await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp", new { MrpId = 0, ItemId = item, Mrp = 99m, FromDate = "2026-01-01", ToDate = "2026-12-31", StatusId = 1 });
            // The second save differs only in FromDate, so the refusal shows the duplicate check
            // keys on the item and the amount, not on the date range.
            var again = await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp", new { MrpId = 0, ItemId = item, Mrp = 99m, FromDate = "2026-02-01", ToDate = "2026-12-31", StatusId = 1 }, ok: false);
            Assert.Equal("Mrp Already Exists", (string)again["Message"]);
            // The count staying at 1 shows the refused save wrote nothing.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_mrps where itemid = @i", ("i", item)));
        }

        [Fact]
        public async Task SavePriceList_saves_its_values_and_the_list_reads_and_pages_them()
        {
            var (lob, i1, i2) = await ItemsAsync();
            long mrp = await SaveMrpAsync(i1, 125m);
            // The first line is tied to an MRP and the second has no MrpId or Mrp, so the list
            // must accept lines both with and without an MRP.
            long list = await SavePriceListAsync(lob, new { PriceValueId = 0, ItemId = i1, ListPrice = 100m, Mrp = 125m, MrpId = mrp }, new { PriceValueId = 0, ItemId = i2, ListPrice = 80m });
            Assert.True(list > 0);
            // Both PriceValues elements became rows of the new list.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_pricevalues where pricelistid = @l", ("l", list)));
            // Posting with the existing PriceListId and no PriceValues takes the update path; the
            // answer keeps the same id even though the name changes.
            var again = await _host.PostAsync("/action/galmelio/transact/pricelists/savepricelist", new { PriceListId = list, PriceListName = "Retail " + Guid.NewGuid(), LobId = lob, PriceListDate = "2025-04-01" });
            Assert.Equal("Price List Updated Successfully", (string)again["Message"]);
            Assert.Equal(list, (long)again["Result"]["PriceListId"]);

            var read = await _host.GetAsync($"/select/galmelio/transact/pricelists/pricelist?pricelistid={list}");
            Assert.Equal(lob, (long)read["Result"]["LobId"]);
            // The price code is written straight to the table; because the lob is new, the
            // pricecode lookup below returns exactly this one row, which Single() enforces.
            await SqlAsync("insert into galmeliotransact_pricecodes (pricecodename, lobid, percentage, fixedvalue, tenantid) values ('Dealer', @l, 10, 0, 1)", ("l", lob));
            var codes = await _host.GetAsync($"/select/galmelio/transact/pricelists/pricecode?lobid={lob}");
            Assert.Equal("Dealer", (string)codes["Result"].Single()["PriceCodeName"]);

            // Both grid methods take the same id, page, rows and query parameters and are checked
            // against the same cells.
            foreach (var method in new[] { "pricelistitems", "getpricelistitems" })
            {
                var grid = await _host.GetAsync($"/select/galmelio/transact/pricelists/{method}?id={list}&page=1&rows=10&query=");
                // Each grid row's Cells are read by position: index 2 holds the item id and index
                // 3 the list price as a string with four decimals, so 100m reads back as
                // "100.0000".
                var rows = grid["Result"]["_rows"].Select(r => r["Cells"]).ToList();
                Assert.Equal("100.0000", (string)rows.Single(c => (long)c[2] == i1)[3]);
                Assert.Equal("80.0000", (string)rows.Single(c => (long)c[2] == i2)[3]);
            }
            // the second page of the list's two items is empty
            var second = await _host.GetAsync($"/select/galmelio/transact/pricelists/getpricelistitems?id={list}&page=2&rows=10&query=");
            // With rows=10, page 2 starts after the tenth row, and the list holds only two.
            Assert.Empty(second["Result"]["_rows"]);
        }

        [Fact]
        public async Task SavePriceValues_allocates_an_mrp_once()
        {
            var (lob, i1, i2) = await ItemsAsync();
            // Two MRPs for the same item: mrp1 at 120.5 goes into the list, while mrp2 at 135 is
            // allocated afterwards.
            long mrp1 = await SaveMrpAsync(i1, 120.5m), mrp2 = await SaveMrpAsync(i1, 135m);
            long list = await SavePriceListAsync(lob, new { PriceValueId = 0, ItemId = i1, ListPrice = 100m, Mrp = 120.5m, MrpId = mrp1 });
            // PriceValueId 0 with mrp2 asks for a new MRP allocation on the item's list; the same
            // body is sent twice.
            var body = new { PriceListId = list, PriceValueId = 0, ItemId = i1, MrpId = mrp2, Mrp = 135m };
            var allocated = await _host.PostAsync("/action/galmelio/transact/pricelists/savepricevalues", body);
            Assert.Equal("Mrp Allocated Successfully", (string)allocated["Message"]);
            // The allocated row is found by list and mrp2, and it carries the 135 amount that was
            // sent in the body.
            Assert.Equal(135m, Convert.ToDecimal(await SqlAsync("select mrp from galmeliotransact_pricevalues where pricelistid = @l and mrpid = @m", ("l", list), ("m", mrp2))));
            var again = await _host.PostAsync("/action/galmelio/transact/pricelists/savepricevalues", body, ok: false);
            // A repeat of the same allocation is refused with Code "417" and its own message
            // rather than adding a second row.
            Assert.Equal("417", (string)again["Code"]);
            Assert.Equal("Allocated Mrp Already Exists", (string)again["Message"]);
        }

        [Fact]
        public async Task Latest_mrp_and_prices_of_items_come_from_the_newest_list()
        {
            // Lob 1 is reused rather than created, so it may already hold other lists; every check
            // below filters on this test's item ids or MRP id.
            var (lob, i1, i2) = await ItemsAsync(1);
            long mrp = await SaveMrpAsync(i1, 125m);
            // Only i1 gets a PurchasePrice (90) and an MRP; i2 has just a list price of 80.
            long list = await SavePriceListAsync(lob, new { PriceValueId = 0, ItemId = i1, ListPrice = 100m, PurchasePrice = 90m, Mrp = 125m, MrpId = mrp }, new { PriceValueId = 0, ItemId = i2, ListPrice = 80m });

            var latest = await _host.GetAsync($"/select/galmelio/transact/pricelists/getlatestmrp?itemid={i1}");
            Assert.Equal(mrp, (long)latest["Result"]["MrpId"]);
            // getlatestmrp returns both the MRP and the list it belongs to, here the list saved
            // just above.
            Assert.Equal(list, (long)latest["Result"]["PriceListId"]);

            var prices = await _host.GetAsync($"/select/galmelio/transact/pricelists/getlatestprices?itemids={i1},{i2}&lobid={lob}&productid=0");
            Assert.Equal(80m, (decimal)prices["Result"].Single(p => (long)p["ItemId"] == i2)["ListPrice"]);
            // This route uses "pricelist" in the singular. With type=2 the answer holds a single
            // entry, the 90 purchase price of i1, because i2 was given no purchase price.
            var purchase = await _host.GetAsync($"/select/galmelio/transact/pricelist/getlatestpricevalues?itemids={i1},{i2}&lobid={lob}&productid=0&type=2");
            Assert.Equal(90m, (decimal)purchase["Result"].Single()["ListPrice"]);
            // itemids is left empty and itemgroupid=3 matches the product created in ItemsAsync,
            // so i1 is found through its item group alone.
            var group = await _host.GetAsync($"/select/galmelio/transact/pricelists/getlatestpricesbyitemgroupid?itemids=&lobid={lob}&productid=0&itemgroupid=3");
            Assert.Equal(100m, (decimal)group["Result"].Single(p => (long)p["ItemId"] == i1)["ListPrice"]);
            // a points list alone answers getlatestpricevalue
            var value = await _host.GetAsync($"/select/galmelio/transact/pricelist/getlatestpricevalue?itemid={i1}&mrpid={mrp}&lobid={lob}");
            // Before the flag is set the answer's Result is a JSON null rather than an error.
            Assert.Equal(JTokenType.Null, value["Result"].Type);
            // ispoints is switched directly in the table; the same request then returns the list
            // price of 100.
            await SqlAsync("update galmeliotransact_pricelists set ispoints = true where pricelistid = @l", ("l", list));
            value = await _host.GetAsync($"/select/galmelio/transact/pricelist/getlatestpricevalue?itemid={i1}&mrpid={mrp}&lobid={lob}");
            Assert.Equal(100m, (decimal)value["Result"]["ListPrice"]);
        }

        [Fact]
        public async Task Export_writes_the_items_prices_and_custom_prices_as_csv()
        {
            var (lob, i1, i2) = await ItemsAsync();
            // An item-wise price code named Dealer becomes an extra CSV column after the fixed
            // ones.
            var code = await IdAsync("insert into galmeliotransact_pricecodes (pricecodename, lobid, isitemwise, tenantid) values ('Dealer', @l, true, 1) returning pricecodeid", ("l", lob));
            long list = await SavePriceListAsync(lob, new { PriceValueId = 0, ItemId = i1, ListPrice = 100m });
            // The list has a single line, so this select returns that line's id, which the custom
            // price below points at.
            var pv = await IdAsync("select pricevalueid from galmeliotransact_pricevalues where pricelistid = @l", ("l", list));
            // The custom price of 95 for the Dealer code is tied to the list, the item and its
            // price value row.
            await SqlAsync("insert into galmeliotransact_customprices (pricecodeid, pricevalue, pricelistid, itemid, pricevalueid) values (@c, 95, @l, @i, @pv)", ("c", code), ("l", list), ("i", i1), ("pv", pv));

            var file = await _host.GetAsync($"/select/galmelio/transact/pricelist/export?pricelistid={list}");
            // FileData is base64 text; it is decoded as UTF-8 and split on newlines, dropping
            // empty entries so a trailing newline adds no line.
            var lines = Encoding.UTF8.GetString(Convert.FromBase64String((string)file["Result"]["FileData"])).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // The header holds the fixed columns and then the Dealer code name as its last column.
            Assert.Equal("itemname,sku,mrp,listprice,purchaseprice,Dealer", lines[0]);
            var name = (string)await ItemNameAsync(i1);
            // i1's line starts with the item name, carries the list price as "100.0000" and ends
            // with the Dealer custom price "95.0000".
            Assert.Contains(lines, l => l.StartsWith(name) && l.Contains("100.0000") && l.EndsWith("95.0000"));
            // Three lines: the header and two data lines.
            Assert.Equal(3, lines.Length);
        }

        /// <summary>
        /// Returns the raw object from SqlAsync; callers cast it to string or interpolate it into
        /// CSV text.
        /// </summary>
        private static async Task<object> ItemNameAsync(long item) => await SqlAsync("select itemname from galmeliotransact_items where itemid = @i", ("i", item));

        [Fact]
        public async Task Import_saves_the_csv_rows_as_a_list_with_mrps_and_custom_prices()
        {
            var (lob, i1, i2) = await ItemsAsync();
            // The Dealer code gives the CSV's last column a matching price code in this lob.
            await SqlAsync("insert into galmeliotransact_pricecodes (pricecodename, lobid, tenantid) values ('Dealer', @l, 1)", ("l", lob));
            // The app key row is reused when the select finds it; when the select gives null, the
            // ?? falls back to inserting one.
            var key = Convert.ToInt64(await SqlAsync("select appkeyid from unibase_appkeys where uniquename = 'Galmelio_Extension_Transact_PriceLists_AppKey_PriceLists'")
                ?? await SqlAsync("insert into unibase_appkeys (uniquename) values ('Galmelio_Extension_Transact_PriceLists_AppKey_PriceLists') returning appkeyid"));
            // A "Price Lists" series with prefix PL, numbered from 1 with padding 3, is added only
            // when none exists for the key; the import later gives the list a code, and the assert
            // expects it to start with PL.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, appkeyid, installedappid, statusid) select 'Price Lists', 'PL', 1, 3, 1, @k, 0, 1 where not exists (select 1 from unibase_series where appkeyid = @k)", ("k", key));
            var name = "Wholesale " + Guid.NewGuid();
            // A unique temp folder keeps the CSV apart from other runs; the import reads the file
            // from the FilePath sent in the body.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galmelio-pricelists-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            var path = System.IO.Path.Combine(folder, "pl.csv");
            // Two rows of one list: the first names its item and leaves the SKU empty, with Dealer
            // 95; the second leaves the name empty, gives i2's SKU, and has no Dealer value.
            await System.IO.File.WriteAllTextAsync(path, "pricelistname,itemname,itemsku,mrp,listprice,purchaseprice,pricelistdate,Dealer\n"
                + $"{name},{await ItemNameAsync(i1)},,125,100,90,2025-04-01,95\n{name},,{(string)await SqlAsync("select sku from galmeliotransact_items where itemid = @i", ("i", i2))},240,210,190,2025-04-01,\n");

            // The answer only says a notification will follow, yet the asserts right after read
            // the imported rows, so the test expects the import to be finished when the call
            // returns.
            var answer = await _host.PostAsync("/action/galmelio/transact/pricelist/importpricelistdata?isalltenants=false", new { FileName = "pl.csv", FilePath = path });
            Assert.Equal("You will get notification once data imported", (string)answer["Message"]);
            var list = await IdAsync("select pricelistid from galmeliotransact_pricelists where pricelistname = @n and lobid = @l and code like 'PL%'", ("n", name), ("l", lob));
            // The mrp column of 240 became an MRP row, and i2's price value is linked to it
            // through mrpid with list price 210.
            Assert.Equal(210m, Convert.ToDecimal(await SqlAsync("select v.listprice from galmeliotransact_pricevalues v join galmeliotransact_mrps m on m.mrpid = v.mrpid where v.pricelistid = @l and v.itemid = @i and m.mrp = 240", ("l", list), ("i", i2))));
            Assert.Equal(95m, Convert.ToDecimal(await SqlAsync("select pricevalue from galmeliotransact_customprices where pricelistid = @l and itemid = @i", ("l", list), ("i", i1))));

            // a row without its list date is left out; the rows after it are imported
            string undated = "Undated " + Guid.NewGuid(), dated = "Dated " + Guid.NewGuid();
            // The same path is overwritten with a second CSV: the first row lacks its
            // pricelistdate and the second has 2025-05-01.
            await System.IO.File.WriteAllTextAsync(path, "pricelistname,itemname,itemsku,mrp,listprice,purchaseprice,pricelistdate,Dealer\n"
                + $"{undated},{await ItemNameAsync(i1)},,125,100,90,,\n{dated},{await ItemNameAsync(i1)},,125,105,95,2025-05-01,\n");
            answer = await _host.PostAsync("/action/galmelio/transact/pricelist/importpricelistdata?isalltenants=false", new { FileName = "pl.csv", FilePath = path });
            Assert.Equal("You will get notification once data imported", (string)answer["Message"]);
            // No list with the undated name exists after the import.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_pricelists where pricelistname = @n", ("n", undated)));
            var datedList = await IdAsync("select pricelistid from galmeliotransact_pricelists where pricelistname = @n", ("n", dated));
            Assert.Equal(105m, Convert.ToDecimal(await SqlAsync("select listprice from galmeliotransact_pricevalues where pricelistid = @l and itemid = @i", ("l", datedList), ("i", i1))));
        }

        [Fact]
        public async Task Mrps_and_batches_of_an_item_for_a_document_line()
        {
            var (lob, i1, i2) = await ItemsAsync();
            // mrp2 starts on 2025-06-01, later than mrp1's default start, and this date order
            // shows in the lists below.
            long mrp1 = await SaveMrpAsync(i1, 120.5m), mrp2 = await SaveMrpAsync(i1, 135m, "2025-06-01");

            var auto = await _host.GetAsync($"/select/galmelio/transact/pricelists/mrps_auto?itemid={i1}&term=&authtoken=x");
            // The autocomplete labels give the MRP amounts with four decimals, followed by a
            // "Create MRP" entry.
            Assert.Equal(new[] { "120.5000", "135.0000", "Create MRP" }, auto["Result"].Select(o => (string)o["Label"]).ToArray());
            var list = await _host.GetAsync($"/select/galmelio/transact/pricelist/getmrpslistbyitemid?itemid={i1}&dctype=1&branchid=1");
            // The list for a document line puts the newer mrp2 ahead of mrp1.
            Assert.Equal(new[] { mrp2, mrp1 }, list["Result"].Select(m => (long)m["MrpId"]).ToArray());
            var options = await _host.GetAsync($"/select/galmelio/transact/pricelists/MrpsAutoComplete?itemid={i1}&mrpids={mrp2}&invoicetype=Sales&dctype=1&branchid=1&isinvoice=true&term=&authtoken=x");
            // With mrp2 passed in mrpids, the options hold only mrp1 and then an entry whose Id is
            // "-2".
            Assert.Equal(new[] { mrp1.ToString(), "-2" }, options["Result"].Select(o => (string)o["Id"]).ToArray());

            // savebatch ties the batch to an MRP and answers with that MRP's amount, 120.5.
            var batch = await _host.PostAsync("/action/galmelio/transact/pricelists/savebatch", new { BatchId = 0, BatchNo = "B-01", ItemId = i1, MrpId = mrp1, PackedDate = "2025-04-01", ExpiryDate = "2026-03-31" });
            long id = (long)batch["Result"]["BatchId"];
            Assert.Equal(120.5m, (decimal)batch["Result"]["Mrp"]);
            var read = await _host.GetAsync($"/select/galmelio/transact/pricelist/getbatch?batchid={id}");
            Assert.Equal(new DateTime(2026, 3, 31), (DateTime)read["Result"]["ExpiryDate"]);
            // A second batch with the same BatchNo for the same item is refused, even without the
            // dates.
            var again = await _host.PostAsync("/action/galmelio/transact/pricelists/savebatch", new { BatchId = 0, BatchNo = "B-01", ItemId = i1, MrpId = mrp1 }, ok: false);
            Assert.Equal("BatchNo Already Exists", (string)again["Message"]);

            var batches = await _host.GetAsync($"/select/galmelio/transact/pricelist/getbatchlistbyitemid?itemid={i1}&dctype=1&branchid=1");
            Assert.Equal(id, (long)batches["Result"].Single()["BatchId"]);
            var choices = await _host.GetAsync($"/select/galmelio/transact/pricelists/BatchAutoComplete?itemid={i1}&ids=&invoicetype=Purchase&dctype=1&branchid=1&isinvoice=true&term=&authtoken=x");
            // Each batch label shows its number and a quantity, here 0, followed by a "Create
            // Batch" entry.
            Assert.Equal(new[] { "Batch No.( B-01 )Qty( 0 )", "Create Batch" }, choices["Result"].Select(o => (string)o["Label"]).ToArray());
        }

        [Fact]
        public async Task Batch_list_in_pieces_counts_the_whole_pieces_left_after_whole_packs()
        {
            // packs of 4 pieces of 6; 47 received into the batch's MRP at the branch: 1 pack (24), 23 left, 3 whole pieces
            var (lob, i1, _) = await ItemsAsync();
            // The branch is a fresh id, so only the stock inserted below counts toward its
            // quantities.
            long branch = NewId(), mrp = await SaveMrpAsync(i1, 120.5m);
            var guid = Guid.NewGuid().ToString();
            await SqlAsync("update galmeliotransact_items set packcount = 4, packsize = 6 where itemid = @i", ("i", i1));
            // The lob and the branch setting share one version Guid; the setting says purchases at
            // this lob are counted in Pieces, for branchids '0'.
            await SqlAsync("update galmeliocmn_lobs set versionguid = @g where lobid = @l", ("g", guid), ("l", lob));
            await SqlAsync("insert into galmeliotransact_branchsettings (settingname, settingvalue, lobid, branchids, tenantid, versionguid) values ('Galmelio_Extension_Transact_Orders_Setting_PurchaseInventoryType', 'Pieces', @l, '0', 1, @g)", ("l", lob), ("g", guid));
            // An approved delivery challan of type 1 shipped to the branch; StageAsync gives the
            // stage id for stage 3 named Approved.
            var dc = await IdAsync("insert into galmeliotransact_dcs (dctypeid, shiptoaddressid, stageid, tenantid) values (1, @b, @s, 1) returning dcid", ("b", branch), ("s", await StageAsync(3, "Approved")));
            // 47 units are delivered against the MRP the batch below is created with, so they
            // count toward that batch.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, mrpid, in_deliveredqty, tenantid) values (@d, @i, @m, 47, 1)", ("d", dc), ("i", i1), ("m", mrp));
            await _host.PostAsync("/action/galmelio/transact/pricelists/savebatch", new { BatchId = 0, BatchNo = "B-47", ItemId = i1, MrpId = mrp, PackedDate = "2025-04-01", ExpiryDate = "2026-03-31" });

            var batch = (await _host.GetAsync($"/select/galmelio/transact/pricelist/getbatchlistbyitemid?itemid={i1}&dctype=1&branchid={branch}"))["Result"].Single();
            // BatchQuantity keeps the full 47 delivered; Quantity holds the 3 whole pieces worked
            // out in the comment above.
            Assert.Equal(47m, (decimal)batch["BatchQuantity"]);
            Assert.Equal(3m, (decimal)batch["Quantity"]);
        }

        [Fact]
        public async Task PriceCodeByContact_gives_the_contacts_manual_price_code()
        {
            var (lob, _, _) = await ItemsAsync();
            long contact = NewId();
            var code = await IdAsync("insert into galmeliotransact_pricecodes (pricecodename, lobid, taxinclusive, tenantid) values ('Dealer', @l, true, 1) returning pricecodeid", ("l", lob));
            var byContact = $"/select/galmelio/transact/pricelist/getpricecodebycontact?contactid={contact}&lobid={lob}";
            // Before any contact default row exists, the lookup returns a JSON null.
            Assert.Equal(JTokenType.Null, (await _host.GetAsync(byContact))["Result"].Type);
            // The default row marks the code as manual for this contact and lob, with no price
            // code rule (0).
            await SqlAsync("insert into galmeliotransact_contactdefault (contactid, lobid, pricecodeid, pricecoderuleid, manualpricecode, isprimary, lastupdateddate, tenantid) values (@c, @l, @p, 0, true, 1, now(), 1)", ("c", contact), ("l", lob), ("p", code));
            var found = await _host.GetAsync(byContact);
            Assert.Equal(code, (long)found["Result"]["PriceCodeId"]);
            // TaxInclusive is read from the price code, which was inserted with taxinclusive true.
            Assert.True((bool)found["Result"]["TaxInclusive"]);
            // a prospect has no default price code
            await SqlAsync("update galmeliotransact_contactdefault set isprospect = true where contactid = @c", ("c", contact));
            Assert.Equal(JTokenType.Null, (await _host.GetAsync(byContact))["Result"].Type);
        }

        [Fact]
        public async Task Form_actions_of_price_codes_price_values_and_custom_prices()
        {
            // Form routes end in the provider's class name under this namespace prefix.
            const string ns = "/form/Galmelio.Transact.PriceLists.ActionProviders.";
            // All values arrive as strings: the empty percentage is stored as 0.0, the fixed value
            // is 5, and taxinclusive comes back false even though includeexcise is "true".
            var code = await _host.PostAsync(ns + "PriceCodesActionProvider", new { defaultPKValue = 0, requestObject = new { pricecodename = "Dealer", percentage = "", includeexcise = "true", fixedvalue = "5" } });
            Assert.Equal(0.0m, (decimal)code["Result"]["Obj"]["percentage"]);
            Assert.False((bool)code["Result"]["Obj"]["taxinclusive"]);
            // With includeexcise empty, the same kind of request is refused with "Tax Setting
            // Required".
            var noTax = await _host.PostAsync(ns + "PriceCodesActionProvider", new { defaultPKValue = 0, requestObject = new { pricecodename = "Dealer", percentage = "10", includeexcise = "", fixedvalue = "" } }, ok: false);
            Assert.Equal("Tax Setting Required", (string)noTax["Message"]);

            var (lob, i1, _) = await ItemsAsync();
            long mrp1 = await SaveMrpAsync(i1, 120.5m), mrp2 = await SaveMrpAsync(i1, 135m);
            long list = await SavePriceListAsync(lob, new { PriceValueId = 0, ItemId = i1, ListPrice = 100m, MrpId = mrp1 });
            var pv = await IdAsync("select pricevalueid from galmeliotransact_pricevalues where pricelistid = @l", ("l", list));
            // A line for the same list and item but with mrp2 and pricevalueid 0 does not add a
            // row; it lands on the existing row pv, which now holds mrp2 and list price 110.
            var value = await _host.PostAsync(ns + "PriceValuePreActionProvider", new { defaultPKValue = 0, requestObject = new { pricelistid = list.ToString(), itemid = i1.ToString(), mrpid = mrp2.ToString(), pricevalueid = "0", listprice = "110" } });
            Assert.Equal(pv, (long)value["Result"]["Obj"]["pricevalueid"]);
            Assert.Equal(mrp2, await IdAsync("select mrpid from galmeliotransact_pricevalues where pricevalueid = @v and listprice = 110", ("v", pv)));
            // a new line left without its key and list price lands on the item's row too
            value = await _host.PostAsync(ns + "PriceValuePreActionProvider", new { defaultPKValue = 0, requestObject = new { pricelistid = list.ToString(), itemid = i1.ToString(), mrpid = mrp1.ToString(), pricevalueid = "", listprice = "" } });
            Assert.Equal(pv, (long)value["Result"]["Obj"]["pricevalueid"]);

            // The PurPrice code is inserted before the custom price posts, which name no price
            // code.
            var purPrice = await IdAsync("insert into galmeliotransact_pricecodes (pricecodename, lobid, tenantid) values ('PurPrice', @l, 1) returning pricecodeid", ("l", lob));
            await _host.PostAsync(ns + "CustomPricePreActionProvider", new { defaultPKValue = 0, requestObject = new { pricelistid = list.ToString(), itemid = i1.ToString(), pricevalueid = pv.ToString(), pricevalue = "90" } });
            await _host.PostAsync(ns + "CustomPricePreActionProvider", new { defaultPKValue = 0, requestObject = new { pricelistid = list.ToString(), itemid = i1.ToString(), pricevalueid = pv.ToString(), pricevalue = "92" } });
            // After posting 90 and then 92, string_agg over the rows for this price value and code
            // gives "92" alone, so the second post replaced the first rather than adding a row.
            Assert.Equal(92m, Convert.ToDecimal(await SqlAsync("select string_agg(pricevalue::text, ',') from galmeliotransact_customprices where pricevalueid = @v and pricecodeid = @c", ("v", pv), ("c", purPrice))));
        }

        [Fact]
        public async Task Rule_reconfigure_runs_the_provider_its_form_action_names()
        {
            // A rule whose form action names 007's enrolment provider: the customer whose id goes as the VersionGuid is enrolled in the automatic offer of its tag.
            long tagGroup = NewId(), tag = NewId();
            // OffersTests.Offer creates an offer for the tag group; only its id is used here.
            var (offer, _, _) = await OffersTests.Offer(tagGroup);
            // The offer is made automatic, and its included tags are written pipe-delimited, for
            // example "|42|".
            await SqlAsync("update galmeliotransact_offers set isauto = true, includedtags = @t where offerid = @o", ("t", "|" + tag + "|"), ("o", offer));
            var (org, _) = await OffersTests.Customer(await StageAsync(3, "Decided"));
            // The customer gets the tag both in its tag group and as a plain tag item, which the
            // automatic offer matches on.
            await SqlAsync("insert into unibasecmn_groupwisetags (refid, taggroupid, tagid, tenantid) values (@r, @g, @t, 1)", ("r", org), ("g", tagGroup), ("t", tag));
            await SqlAsync("insert into unibasecmn_tagitems (refid, tagid, tenantid) values (@r, @t, 1)", ("r", org), ("t", tag));
            var rule = "Campaign Rule " + tag;
            // The form action's controllerclass is the provider type's assembly-qualified name, so
            // the rule can name that provider by its form action.
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass) values (@n, @c)", ("n", rule), ("c", typeof(Galmelio.Transact.Offers.ActionProviders.CampaignContactTagsPostActionProvider).AssemblyQualifiedName));

            // The organization id goes in the versionguid parameter, and the rule name is
            // URL-escaped because it contains spaces.
            var answer = await _host.GetAsync($"/select/galmelio/transact/pricelists/configureruleactionprovider?versionguid={org}&rulename={Uri.EscapeDataString(rule)}&pkid=0&lobid=0");
            Assert.Equal("rule Reconfigured Successfully", (string)answer["Result"]);
            // Exactly one active (statusid 1) offer contact row now links the customer to the
            // offer.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_offercontacts where offerid = @o and organizationid = @c and statusid = 1", ("o", offer), ("c", org)));

            // The credit limit rule call takes no parameters and answers with the same
            // reconfigured message.
            answer = await _host.GetAsync("/select/galmelio/transact/pricelists/creditlimitrule");
            Assert.Equal("rule Reconfigured Successfully", (string)answer["Result"]);
        }
    }
}
