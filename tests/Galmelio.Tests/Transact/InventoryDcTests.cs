/*
 * Exercises the inventory side of the transaction module through the shared test host: challans
 * and their lines, items, products, units and specifications, stock serials, stock valuation,
 * warranty, reconciliation and print. Each test seeds its own rows straight into the database with
 * the statically imported helpers (IdAsync for a returned id or scalar, SqlAsync for statements
 * and single values, StageStatusAsync, NewId). It then calls a select, action, form or provider
 * route through the fixture and checks the JSON reply or reads the tables back. Most tests start
 * from NewItemsAsync, and random GUID tags keep names, SKUs and serials apart from rows left by
 * other tests and runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory's challans (DCs), their lines and the items they carry, through the host.</summary>
    [Collection("host")]
    public class InventoryDcTests
    {
        /// <summary>
        /// Fixture handed in through the "host" collection; every HTTP call of these tests goes
        /// through it, while database seeding and read-back go through the static helpers.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit passes the collection's fixture to each test class instance, so all tests in the
        /// collection talk to the same host.
        /// </summary>
        public InventoryDcTests(HostFixture host) { _host = host; }

        /// <summary>A line of business, a stage (open), a series, a product of a new HSN and unit, and two items of it.</summary>
        private static async Task<(long Lob, long Stage, long Series, long Unit, long First, long Second)> NewItemsAsync()
        {
            // Eight hex characters of a new GUID suffix every name that must not clash with rows
            // already in the shared database, such as the line of business, series, unit and SKUs.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values (@n) returning lobid", ("n", "Lob " + tag));
            // The Draft stage below is linked to the status id the helper returns for "Open";
            // every challan, reconciliation and stock seeded from these items sits in this stage.
            long status = await StageStatusAsync(2, "Open");
            long stage = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Draft', @s, 1) returning stageid", ("s", status));
            long series = await IdAsync("insert into unibase_series (seriesname, tenantid) values (@n, 1) returning seriesid", ("n", "DC " + tag));
            // The HSN code is a fixed value rather than a tagged one; the product test reads it
            // back through the id returned here, so copies left by other runs do not matter.
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('7306') returning hsnid");
            // The unit name carries the tag, so the units-list test can find this exact unit and
            // the autocomplete label can be checked by its "Nos " start.
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values (@n) returning unitid", ("n", "Nos " + tag));
            // Both items hang off this one product, which lets the product test expect exactly
            // these two items for it.
            long product = await IdAsync("insert into galmeliotransact_products (productname, lobid, hsnid, unitid) values ('Pipes', @l, @h, @u) returning productid", ("l", lob), ("h", hsn), ("u", unit));
            // The sales prices 120 and 200 and the SKU starts SP1- and SP2- are what the item read
            // and the print test later check.
            long item1 = await IdAsync("insert into galmeliotransact_items (itemname, sku, salesprice, productid, statusid, tenantid) values ('Steel Pipe 1in', @s, 120, @p, 1, 1) returning itemid", ("s", "SP1-" + tag), ("p", product));
            long item2 = await IdAsync("insert into galmeliotransact_items (itemname, sku, salesprice, productid, statusid, tenantid) values ('Steel Pipe 2in', @s, 200, @p, 1, 1) returning itemid", ("s", "SP2-" + tag), ("p", product));
            // Only the ids later tests use are returned; the product and HSN ids are looked up
            // again from the item where a test needs them.
            return (lob, stage, series, unit, item1, item2);
        }

        /// <summary>
        /// Seeds one challan with two lines and reads it back by id, by number, as a line list, by
        /// line id and by item and challan; the route segments (dcs, dc, Dc) are used as they
        /// stand.
        /// </summary>
        [Fact]
        public async Task GetDc_and_its_lines_read_back_the_saved_challan()
        {
            var s = await NewItemsAsync();
            // A tagged challan number lets the read by number find this challan alone.
            var dcno = "DC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The challan is written with ship-to address 31 and order 0; the read by id below
            // expects BranchId 31, so that read reports the ship-to column as the branch.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shiptoaddressid, orderid, tenantid) values (@n, 1, @st, @se, @l, 31, 0, 1) returning dcid",
                ("n", dcno), ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // Only the first line's id is kept, for the by-line read that checks its item name and
            // its quantity of 4.
            long line = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 4, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            // The second line is found later by its item and challan, so its id is not needed.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 1, 0, 0)", ("d", dc), ("i", s.Second));

            var byId = (await _host.GetAsync($"/select/galmelio/transact/dcs/getdc?dcid={dc}"))["Result"];
            Assert.Equal(dcno, (string)byId["DcNo"]);
            Assert.Equal(1, (int)byId["DcTypeId"]);
            Assert.Equal(s.Stage, (long)byId["StageId"]);
            // BranchId here equals the ship-to address id seeded above.
            Assert.Equal(31L, (long)byId["BranchId"]);
            Assert.Equal(dc, (long)(await _host.GetAsync($"/select/galmelio/transact/dc/getdcbydcno?dcno={dcno}"))["Result"]["DcId"]);

            var lines = (JArray)(await _host.GetAsync($"/select/galmelio/transact/dc/getdcitem?dcid={dc}"))["Result"];
            // The returned item ids are sorted, so the check does not depend on the order the host
            // lists the lines in.
            Assert.Equal(new[] { s.First, s.Second }, lines.Select(l => (long)l["ItemId"]).OrderBy(i => i));
            var first = (await _host.GetAsync($"/select/galmelio/transact/dc/getdcitembydcitemid?dcitemid={line}"))["Result"];
            Assert.Equal("Steel Pipe 1in", (string)first["ItemName"]);
            Assert.Equal(4m, (decimal)first["In_Quantity"]);
            // This read gives a single object, not a list, since only one line of the challan
            // carries the second item.
            var byItem = (await _host.GetAsync($"/select/galmelio/transact/Dc/getdcitemsbyitemidanddcid?itemid={s.Second}&dcid={dc}"))["Result"];
            Assert.Equal(s.Second, (long)byItem["ItemId"]);
        }

        /// <summary>
        /// Reads an item through the unibase route and the unit list through the galmelio route.
        /// </summary>
        [Fact]
        public async Task GetItem_gives_the_item_with_its_SKU_and_price_and_the_units_list_holds_its_unit()
        {
            var s = await NewItemsAsync();

            var item = (await _host.GetAsync($"/select/unibase/transact/items/getitem?itemid={s.First}"))["Result"];
            Assert.Equal("Steel Pipe 1in", (string)item["ItemName"]);
            // Only the SKU's start is checked, since the tag follows it.
            Assert.StartsWith("SP1-", (string)item["SKU"]);
            Assert.Equal(120m, (decimal)item["SalesPrice"]);

            // The unit list spans every unit in the shared database, so the test asks only that
            // its own unit is among them.
            var units = (JArray)(await _host.GetAsync("/select/galmelio/transact/items/getuomslist"))["Result"];
            Assert.Contains(units, u => (long)u["UnitId"] == s.Unit);
        }

        /// <summary>
        /// Seeds two inward receipts of one item at a fresh branch, checks the average inward price
        /// at a date between them and after both, then refreshes the stock value report over a
        /// period that starts between them.
        /// </summary>
        [Fact]
        public async Task GetStockValue_averages_the_inward_prices_up_to_the_date_and_RefreshStockValue_writes_the_period()
        {
            var s = await NewItemsAsync();
            // A new branch id keeps the valuation and report rows of this test apart from all
            // others.
            long branch = NewId();
            // Two receipts of the first item: 10 at 100, then 30 at 120, the first before the
            // earlier query date and the second after it.
            foreach (var (date, qty, price) in new[] { ("2024-04-10", 10m, 100m), ("2024-04-20", 30m, 120m) })
            {
                long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shiptoaddressid, dcdate, tenantid) values ('GRN', 1, @st, @se, @l, @b, @d::timestamp, 1) returning dcid",
                    ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("b", branch), ("d", date));
                // Each line's received and delivered quantities are the same, and uprice holds the
                // unit price the average is taken over.
                await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, in_deliveredqty, uprice) values (@d, @i, @q, @q, @p)", ("d", dc), ("i", s.First), ("q", qty), ("p", price));
            }

            // At the earlier date only the first receipt counts, so the average is 100.
            Assert.Equal(100m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/dc/getstockvalue?branchid={branch}&itemid={s.First}&date=2024-04-15"))["Result"]);
            // With both receipts the average is weighted by quantity: (10 × 100 + 30 × 120) / 40 =
            // 4600 / 40 = 115.
            Assert.Equal(115m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/dc/getstockvalue?branchid={branch}&itemid={s.First}&date=2024-04-30"))["Result"]);

            var refreshed = await _host.PostAsync("/action/galmelio/transact/dc/refreshstockvalue?fromdate=2024-04-15&todate=2024-04-30");
            // The message text is compared exactly as the host returns it.
            Assert.Equal("StokValue Report Refreshed Successfully", (string)refreshed["Message"]);
            // Opening 10 is the stock received before the period, inward 30 the receipt within it,
            // closing 40 = 10 + 30, and closing value 4600 = 40 × 115; the expected text carries
            // four decimal places on each value.
            Assert.Equal("10.0000|30.0000|40.0000|4600.0000", (string)await SqlAsync(
                "select openingqty || '|' || inwardqty || '|' || closingqty || '|' || closingvalue from galmeliotransact_stockvaluereport where itemid = @i and branchid = @b and fromdate = '2024-04-15'",
                ("i", s.First), ("b", branch)));
        }

        /// <summary>
        /// Registers two serials against an inward line, reads them back by that line, then moves
        /// one onto an outward line and reads the active stock of that line.
        /// </summary>
        [Fact]
        public async Task RegisterStock_saves_the_serials_on_the_inward_line_and_the_stock_reads_find_them()
        {
            var s = await NewItemsAsync();
            // One challan holds both an inward line and an outward line of the same item.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('GRN', 1, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            long inward = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 2, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            long outward = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, orderitemid, mrpid) values (@d, @i, 1, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            // Two serials of "SN" and ten hex characters each, so they are new to the database.
            var serials = new[] { "SN" + Guid.NewGuid().ToString("N").Substring(0, 10), "SN" + Guid.NewGuid().ToString("N").Substring(0, 10) };

            // One stock record is sent per serial, each pointing at the inward line, with
            // warehouse 31 and status and type 1.
            var saved = await _host.PostAsync("/action/galmelio/transact/dc/registerstock", serials.Select(n => new { ItemId = s.First, SerialNo = n, CurrentWarehouseId = 31, InwardDCItemId = inward, StockStatusId = 1, StockTypeId = 1 }).ToArray());
            // The message is compared with its double space, as the host returns it.
            Assert.Equal("stock  saved", (string)saved["Message"]);

            var scanned = (JArray)(await _host.GetAsync($"/select/galmelio/transact/dcs/getscannedserialnosbydcitemid?dcitemid={inward}"))["Result"];
            // Both lists are sorted, as the host's order of serials is not fixed.
            Assert.Equal(serials.OrderBy(n => n), scanned.Select(x => (string)x["SerialNo"]).OrderBy(n => n));
            // Both new rows must carry in-charge id 7, a value the request does not send, so it is
            // set on the registering side.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_stocks where inwarddcitemid = @d and itemid = @i and currentinchargeid = 7", ("d", inward), ("i", s.First)));

            // Only the first serial is marked as leaving on the outward line.
            await SqlAsync("update galmeliotransact_stocks set outwarddcitemid = @o where serialno = @n", ("o", outward), ("n", serials[0]));
            // The active stocks of the outward line with status 1 give just that serial; the
            // second serial is tied to the inward line only.
            var active = (JArray)(await _host.GetAsync($"/select/galmelio/transact/dcs/getactivestocks?dcitemid={outward}&stockstatusid=1"))["Result"];
            Assert.Equal(serials[0], (string)Assert.Single(active)["SerialNo"]);
        }

        /// <summary>
        /// Renames the first item to a unique name, attaches a specification to it and checks the
        /// autocompletes, product reads, items of the product, HSN code and specifications of the
        /// group.
        /// </summary>
        [Fact]
        public async Task Item_reads_and_autocompletes_give_the_items_of_the_product_its_unit_HSN_and_specifications()
        {
            var s = await NewItemsAsync();
            // The product id is read from the item, since NewItemsAsync does not return it.
            long product = await IdAsync("select productid from galmeliotransact_items where itemid = @i", ("i", s.First));
            var name = "Valve " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The tagged "Valve" name makes the autocomplete term match this item alone.
            await SqlAsync("update galmeliotransact_items set itemname = @n where itemid = @i", ("n", name), ("i", s.First));
            long spec = await IdAsync("insert into galmeliotransact_specifications (specificationname) values ('Diameter') returning specificationid");
            // One past the largest product group id in use, so the group holds only the
            // specification row inserted next.
            long group = await IdAsync("select coalesce(max(productgroupid), 0) + 1 from galmeliotransact_specificationitems");
            await SqlAsync("insert into galmeliotransact_specificationitems (specificationid, productgroupid, itemid, description) values (@s, @g, @i, '1 inch')", ("s", spec), ("g", group), ("i", s.First));

            var found = (JArray)(await _host.GetAsync($"/select/unibase/transact/items/autocomplete?term={name}"))["Result"];
            // The autocomplete gives the id as a string.
            Assert.Equal(s.First.ToString(), (string)Assert.Single(found)["Id"]);
            var withUnit = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/itemsautocompletewithuom?term={name}"))["Result"];
            // The label is the item name followed by its unit name in parentheses; only its start
            // is checked, as the unit name carries a tag.
            Assert.StartsWith(name + " (Nos ", (string)Assert.Single(withUnit)["Label"]);

            Assert.Equal("Pipes", (string)(await _host.GetAsync($"/select/galmelio/transact/items/getproduct?productid={product}"))["Result"]["ProductName"]);
            // The products of the line of business include this product; other products may be
            // listed too.
            Assert.Contains((JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getproductsbylobid?lobid={s.Lob}"))["Result"], p => (long)p["ProductId"] == product);
            var items = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getitemsbyproductId?productid={product}"))["Result"];
            Assert.Equal(new[] { s.First, s.Second }, items.Select(i => (long)i["ItemId"]).OrderBy(i => i));
            long hsn = await IdAsync("select hsnid from galmeliotransact_products where productid = @p", ("p", product));
            // The HSN code comes back by the id the product points at.
            Assert.Equal("7306", (string)(await _host.GetAsync($"/select/galmelio/transact/items/gethsncode?hsnid={hsn}"))["Result"]["HSNCode"]);

            var specs = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getspecificationsbyitemgroup?productgroupid={group}"))["Result"];
            Assert.Equal("Diameter", (string)Assert.Single(specs)["SpecificationName"]);
        }

        /// <summary>
        /// Posts the master code and scrap forms with input they must refuse and checks each
        /// refusal message.
        /// </summary>
        [Fact]
        public async Task Master_code_and_scrap_forms_refuse_an_empty_scan_list_and_a_missing_serial()
        {
            // The scan list is sent as JSON text of an empty array; ok: false marks this post as
            // one whose failure the test expects.
            var master = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.GenerateMasterCode, new { defaultPKValue = 0, requestObject = new { MasterScanSerialNumber = "[]" } }, ok: false);
            Assert.Equal("Please Scan Serial Number", (string)master["Message"]);

            // The scrap request names a challan and item but gives no SerialNo.
            var scrap = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.SerialNoScrapped, new { defaultPKValue = 0, requestObject = new { dcid = 1, itemid = 1 } }, ok: false);
            Assert.Equal("SerialNo is Mandatory", (string)scrap["Message"]);
        }

        /// <summary>
        /// Sets up a reconciliation with one existing line and a price list, then posts the
        /// pre-action form for an item not yet on it and for one already on it.
        /// </summary>
        [Fact]
        public async Task ItemReconciliationPre_prices_a_new_line_from_the_latest_purchase_price_and_finds_an_existing_one()
        {
            var s = await NewItemsAsync();
            // The reconciliation header sits at branch 31 in the test's stage.
            long rec = await IdAsync("insert into galmeliotransact_itemsrecs (stageid, lobid, branchid, refno, tenantid) values (@st, @l, 31, 'REC', 1) returning itemrecid", ("st", s.Stage), ("l", s.Lob));
            // Address 31 is added only if absent, since earlier tests or runs may have created it.
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, aliasname, addressname) values (31, 'Main WH', 'Main WH') on conflict do nothing");
            // The first item is already on the reconciliation, with available quantity 5 and
            // physical quantity 4.
            long line = await IdAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty) values (@r, @i, 5, 4) returning itemrecdetailid", ("r", rec), ("i", s.First));
            long list = await IdAsync("insert into galmeliotransact_pricelists (pricelistname, lobid, statusid, pricelistdate) values ('April', @l, 1, '2024-04-01') returning pricelistid", ("l", s.Lob));
            // Only the second item is priced, with list price 250 and purchase price 180.
            await SqlAsync("insert into galmeliotransact_pricevalues (pricelistid, itemid, listprice, purchaseprice) values (@p, @i, 250, 180)", ("p", list), ("i", s.Second));
            const string form = "/form/Galmelio.Transact.Inventory.ItemReconciliation.ItemReconciliationPreActionProvider";

            // The second item has no line in this reconciliation, so the form fills its zero price
            // with the purchase price 180, not the list price 250.
            var priced = await _host.PostAsync(form, new { defaultPKValue = 0, requestObject = new { itemid = s.Second, price = 0, itemrecid = rec } });
            Assert.Equal(180m, (decimal)priced["Result"]["Obj"]["price"]);

            // The first item already has a line, so the form returns that line's id.
            var existing = await _host.PostAsync(form, new { defaultPKValue = 0, requestObject = new { itemid = s.First, price = 0, itemrecid = rec } });
            Assert.Equal(line, (long)existing["Result"]["Obj"]["itemrecdetailid"]);
        }

        /// <summary>
        /// Runs the refresh twice and checks the table then holds each of the four inventory types
        /// exactly once, so a second run adds no rows.
        /// </summary>
        [Fact]
        public async Task RefreshInventoryType_writes_the_four_inventory_types_once()
        {
            for (int run = 0; run < 2; run++)
                Assert.Equal("Inventory Types Refreshed Successfully", (string)(await _host.PostAsync("/action/galmelio/transact/items/refreshinventorytype"))["Message"]);

            // string_agg ordered by id folds every row into one string, so a duplicate or extra
            // type would break the match.
            Assert.Equal("1 Transaction|2 Service|3 Lease|4 Fixed", (string)await SqlAsync(
                "select string_agg(inventorytypeid || ' ' || inventorytypename, '|' order by inventorytypeid) from galmeliotransact_inventorytypes"));
        }

        /// <summary>
        /// Builds addresses, a company, a template and an order-backed challan with two lines, then
        /// checks the printed HTML from the print provider and from both template providers.
        /// </summary>
        [Fact]
        public async Task DC_print_fills_the_challan_template_with_its_number_addresses_and_company_and_its_item_row_once_a_line()
        {
            var s = await NewItemsAsync();
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // State, district and city are chained so the ship-to address resolves to a tagged
            // city name the template prints.
            long state = await IdAsync("insert into galmeliocrm_states (statename, statecode) values ('Kerala', '32') returning stateid");
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Ernakulam', @s) returning districtid", ("s", state));
            long city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid) values (@n, @d) returning cityid", ("n", "Kochi " + tag), ("d", district));
            // Ship-from and ship-to addresses share the city; only the ship-to zip code appears in
            // the print.
            long from = await IdAsync("insert into galmeliocrm_contactaddress (aliasname, addressname, addressline1, cityid, zipcode) values ('Main WH', 'Main WH', 'Dock Rd', @c, '682001') returning contactaddressid", ("c", city));
            long to = await IdAsync("insert into galmeliocrm_contactaddress (aliasname, addressname, addressline1, cityid, zipcode) values ('Buyer', 'Buyer', 'MG Rd', @c, '682011') returning contactaddressid", ("c", city));
            long company = await IdAsync("insert into galmeliocrm_companies (companyname) values (@n) returning companyid", ("n", "Acme " + tag));
            // Placeholders use double braces; the row marked id="item-row" is the one repeated
            // once per challan line.
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('DC', 'DC', " +
                "'<h1>{{dcno}}</h1><p>{{shipto_cityname}} {{shiptozipcode}} {{companyname}}</p><table><tr id=\"item-row\"><td>{{itemname}}</td><td>{{quantity}}</td><td>{{unitprice}}</td><td>{{rowtotal}}</td></tr></table>', 1) returning templateid");
            // The challan delivers two lines of an order: 3 of the first item at 120 and 1 of the second at 200.
            long order = await IdAsync("insert into galmeliotransact_orders (orderno, tenantid) values (@n, 1) returning orderid", ("n", "SO-" + tag));
            // The order lines carry the unit prices the print shows: 120 for the first item and
            // 200 for the second.
            long first = await IdAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, unitprice, discountvalue) values (@o, @i, 3, 120, 0) returning orderitemid", ("o", order), ("i", s.First));
            long second = await IdAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, unitprice, discountvalue) values (@o, @i, 1, 200, 0) returning orderitemid", ("o", order), ("i", s.Second));
            // A type 2 challan that names the template, the company and the order, with the buyer
            // address as both ship-to and bill-to.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, companyid, shipfromaddressid, shiptoaddressid, billtoaddressid, templateid, dcdate, orderid, tenantid) " +
                "values (@n, 2, @st, @se, @l, @c, @f, @t, @t, @tp, '2024-04-10', @o, 1) returning dcid",
                ("n", "DC-" + tag), ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("c", company), ("f", from), ("t", to), ("tp", template), ("o", order));
            // Both lines go out with quantities 3 and 1, each linked to its order line.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, orderitemid, out_quantity, out_deliveredqty, mrpid) values (@d, @i, @l, 3, 3, 0), (@d, @j, @m, 1, 1, 0)",
                ("d", dc), ("i", s.First), ("l", first), ("j", s.Second), ("m", second));

            // TemplateId is 0 in the request, yet the expected HTML comes from the challan's own
            // template.
            var print = await _host.PostAsync("/provider/DCandGrnPrintprovider/GetHtmlAsync", new { obj = new { TemplateId = 0, PkId = dc } });

            // Row totals are quantity times unit price: 3 × 120 = 360 and 1 × 200 = 200, each
            // written with the decimal places the host produces.
            string printed = $"<h1>DC-{tag}</h1><p>Kochi {tag} 682011 Acme {tag}</p><table><tr id=\"item-row\"><td>Steel Pipe 1in</td><td>3.00</td><td>120.0000</td><td>360.00000000</td></tr>" +
                "<tr id=\"item-row\"><td>Steel Pipe 2in</td><td>1.00</td><td>200.0000</td><td>200.00000000</td></tr></table>";
            Assert.Equal(printed, (string)print["Result"]["PrintHTML"]);
            // 026: the DC and GRN template providers print it through the same manager.
            foreach (var provider in new[] { "DcTemplateProvider", "GrnTemplateProvider" })
                Assert.Equal(printed, (string)await _host.PostAsync($"/provider/{provider}/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={dc}"));
        }

        /// <summary>
        /// Sets up a serial series for both items and an inward challan receiving 2 and 1 units,
        /// posts the generate form and checks one serial per received unit.
        /// </summary>
        [Fact]
        public async Task GenerateSerialNo_numbers_each_received_unit_of_an_inward_challan_from_the_items_series()
        {
            var s = await NewItemsAsync();
            // An upper-case tagged prefix keeps these serials apart from any in the database.
            var prefix = "P" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            // The series starts at 1 with padding 3, so the serials expected are the prefix plus
            // 001, 002 and 003.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Serials', @p, 1, 3, 1) returning seriesid", ("p", prefix));
            // Both items draw from the same series, so numbering runs on across the two lines.
            foreach (var item in new[] { s.First, s.Second })
                await SqlAsync("insert into galmeliotransact_serialnumbersettings (itemid, snoseriesid, seriestypeid, enableserialno, stageid) values (@i, @s, 3, true, @st)", ("i", item), ("s", series), ("st", s.Stage));
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shiptoaddressid, tenantid) values ('GRN', 1, @st, @se, @l, 31, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // Two units of the first item and one of the second are received, three units in all.
            long first = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, in_deliveredqty, orderitemid, mrpid) values (@d, @i, 2, 2, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            long second = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, in_deliveredqty, orderitemid, mrpid) values (@d, @i, 1, 1, 0, 0) returning dcitemid", ("d", dc), ("i", s.Second));

            // The form is given the challan as a document parameter with its type, transfer flag
            // and ship-to address.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.GenerateSerialNoActionProvider", new
            {
                defaultPKValue = dc,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliotransact_dcs", Parameters = new { dcid = dc, dctypeid = 1, istransfer = false, shiptoaddressid = 31 } } }, RequestObj = new { } }
            });

            // The reply speaks of a later notification, yet the serials are read right after it
            // and must already be there.
            Assert.Equal("You will get notification once serial numbers generated", (string)result["Message"]);
            // Joins challan-stock links to stock rows in warehouse 31 and yields "line id:serial"
            // pairs split on commas.
            var serials = ((string)await SqlAsync(
                "select string_agg(ds.dcitemid || ':' || st.serialno, ',') from galmeliotransact_dcstocks ds join galmeliotransact_stocks st on st.stockid = ds.stockid where ds.dcitemid in (@a, @b) and st.currentwarehouseid = 31",
                ("a", first), ("b", second))).Split(',');
            // Two serials belong to the first line and one to the second.
            Assert.Equal(2, serials.Count(x => x.StartsWith(first + ":")));
            Assert.Equal(1, serials.Count(x => x.StartsWith(second + ":")));
            // The serials are sorted before the compare, so the check does not fix which line got
            // which number.
            Assert.Equal(new[] { prefix + "001", prefix + "002", prefix + "003" }, serials.Select(x => x.Split(':')[1]).OrderBy(x => x));
        }

        /// <summary>
        /// Adds demand forecast rows, posts the forecast form and checks it deletes all of them and
        /// reports how many.
        /// </summary>
        [Fact]
        public async Task ForeCast_form_clears_the_demand_forecast_lines_and_counts_them()
        {
            // Two rows are added; rows from other tests may also be present.
            await SqlAsync("insert into ft_demandforecastitems (tenantid) values (1), (1)");
            // The count is taken just before the post, so the expected message covers every row
            // then in the table.
            long lines = await IdAsync("select count(*) from ft_demandforecastitems");

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.ForeCast, new { defaultPKValue = 0, requestObject = new { } });

            Assert.Equal("Data deleted successfully. Record count : " + lines, (string)result["Message"]);
            // The table is empty afterward, not just rid of the two rows added here.
            Assert.Equal(0L, await IdAsync("select count(*) from ft_demandforecastitems"));
        }

        /// <summary>
        /// Saves a warranty for a delivered serial and checks a second save for the same serial is
        /// refused.
        /// </summary>
        [Fact]
        public async Task SaveWarranty_registers_a_delivered_serial_for_the_items_term_once()
        {
            var s = await NewItemsAsync();
            var serial = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The stock row of the serial has status 2.
            long stock = await IdAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, tenantid) values (@i, 1, @n, 2, 1) returning stockid", ("i", s.First), ("n", serial));
            // The item's warranty term has tenure type id 2 and a tenure value of 12.
            await SqlAsync("insert into galmeliotransact_itemwarranties (itemid, tenuretypeid, tenuretype) values (@i, 2, 12)", ("i", s.First));

            // The first save names the serial, a from date, a contact name and a phone number.
            var saved = await _host.PostAsync("/action/galmelio/transact/items/savewarrantyasync", new { SerialNo = serial, WarrantyFromDate = "2024-04-01", ContactName = "Ravi", PhoneNumber = 9876543210 });
            Assert.Equal("Warranty Saved Successfully", (string)saved["Message"]);
            // The expected to-date lies one year past the from date sent.
            Assert.Equal("Ravi 2025-04-01", (string)await SqlAsync("select contactname || ' ' || to_char(warrantytodate, 'YYYY-MM-DD') from galmeliotransact_warranty where stockid = @s and itemid = @i", ("s", stock), ("i", s.First)));

            // The second save is refused; its message joins the serial, the refusal text and the
            // SKU given in this request.
            var again = await _host.PostAsync("/action/galmelio/transact/items/savewarrantyasync", new { SerialNo = serial, WarrantyFromDate = "2024-05-01", SKU = "SP1" }, ok: false);
            Assert.Equal(serial + " - Warranty already Activated - SP1", (string)again["Message"]);
        }

        /// <summary>
        /// Gives the first item a serial series with next number 7 and padding 3, then asks for its
        /// master serial.
        /// </summary>
        [Fact]
        public async Task GenerateMasterSerialNo_takes_the_items_next_serial_ending_in_O()
        {
            var s = await NewItemsAsync();
            var prefix = "M" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Masters', @p, 7, 3, 1) returning seriesid", ("p", prefix));
            await SqlAsync("insert into galmeliotransact_serialnumbersettings (itemid, snoseriesid, seriestypeid, enableserialno) values (@i, @s, 3, true)", ("i", s.First), ("s", series));

            var master = await _host.PostAsync("/action/galmelio/transact/dc/generatemasterserialno", new { ItemId = s.First });

            // The expected serial is the prefix, then "00" and a final letter O, as the test name
            // states.
            Assert.Equal(prefix + "00O", (string)master["Result"]["SerialNo"]);
        }

        /// <summary>
        /// Makes sure the serial number app and its Scrapped stage exist, then scraps a stock and
        /// checks it moved into that stage.
        /// </summary>
        [Fact]
        public async Task ScrappedSNo_moves_the_stock_to_the_serial_number_apps_Scrapped_stage()
        {
            var s = await NewItemsAsync();
            // The app row is added only if absent, since the shared database may already hold it.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, statusid, tenantid) select 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers', 'galmeliotransact_stocks', 'stockid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers')");
            // limit 1 picks a single app id even if several rows share the name.
            long app = await IdAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers' limit 1");
            // The Scrapped stage of the app is added only if absent; the lowest such stage id is
            // then taken.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, tenantid) select @a, 'Scrapped', 1 where not exists (select 1 from unibase_stages where installedappid = @a and stagename = 'Scrapped')", ("a", app));
            long scrapped = await IdAsync("select stageid from unibase_stages where installedappid = @a and stagename = 'Scrapped' order by stageid limit 1", ("a", app));
            // The stock starts in the test's Draft stage with a fresh version GUID.
            long stock = await IdAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, stageid, versionguid, tenantid) values (@i, 1, @n, 1, @st, @g, 1) returning stockid",
                ("i", s.First), ("n", "SN" + Guid.NewGuid().ToString("N").Substring(0, 10)), ("st", s.Stage), ("g", Guid.NewGuid().ToString()));

            var result = await _host.PostAsync("/action/galmelio/transact/generatemastercode/scrappedsno", new { StockId = stock });

            Assert.Equal("Serial No Scrapped Successfully.", (string)result["Message"]);
            // Afterward the stock's stage is the app's Scrapped stage.
            Assert.Equal(scrapped, await IdAsync("select stageid from galmeliotransact_stocks where stockid = @s", ("s", stock)));
        }

        /// <summary>
        /// Seeds branch settings for the line of business, some for branch list '0' and some for
        /// '31', and reads the resolved settings at branch 31.
        /// </summary>
        [Fact]
        public async Task GetLobSettings_gives_the_batch_availability_and_MRP_settings_of_the_line_of_business_at_the_branch()
        {
            var s = await NewItemsAsync();
            // PurchaseBatch has an 'All' row for '0' and an 'MRP' row for '31'; CheckAvailability
            // has only a '31' row and AutoMrp only a '0' row.
            await SqlAsync("insert into galmeliotransact_branchsettings (settingname, settingvalue, lobid, branchids) values " +
                "('Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch', 'All', @l, '0'), ('Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch', 'MRP', @l, '31'), " +
                "('Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability', 'Yes', @l, '31'), ('Galmelio_Extension_Transact_Orders_Setting_Sales_AutoMrp', 'No', @l, '0')", ("l", s.Lob));

            var settings = (await _host.GetAsync($"/select/galmelio/transact/dc/getlobsettings?lobid={s.Lob}&branchid=31&dctypeid=1"))["Result"];

            // Branch 31's own PurchaseBatch row wins over the '0' row.
            Assert.Equal("MRP", (string)settings["ItemType"]);
            Assert.Equal("Yes", (string)settings["CheckAvailability"]);
            // AutoMrp has only a '0' row, yet it applies at branch 31.
            Assert.Equal("No", (string)settings["AutoMrp"]);
        }

        /// <summary>
        /// Posts the item pre-action form with a known SKU and with a new one.
        /// </summary>
        [Fact]
        public async Task ItemPre_takes_the_id_of_the_item_of_that_SKU_and_leaves_a_new_SKU_without_one()
        {
            var s = await NewItemsAsync();
            // The second item's SKU is read from the table, tag included.
            var sku = (string)await SqlAsync("select sku from galmeliotransact_items where itemid = @i", ("i", s.Second));
            const string form = "/form/Galmelio.Transact.Providers.Inventory.ActionProviders.ItemPreActionProvider";

            var known = await _host.PostAsync(form, new { defaultPKValue = 0, requestObject = new { sku } });
            Assert.Equal(s.Second, (long)known["Result"]["Obj"]["itemid"]);

            var fresh = await _host.PostAsync(form, new { defaultPKValue = 0, requestObject = new { sku = "NEW-" + Guid.NewGuid().ToString("N") } });
            // For a SKU no item has, itemid is left null.
            Assert.Null(fresh["Result"]["Obj"]["itemid"]);
        }

        /// <summary>
        /// Saves a challan line that names an invoice line and checks the invoice line now points
        /// at the saved challan line.
        /// </summary>
        [Fact]
        public async Task SaveDcItemList_links_the_invoice_line_it_names_to_the_saved_line()
        {
            var s = await NewItemsAsync();
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('DC', 2, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // An invoice journal line of 2 at 120 for the first item, not yet linked to any
            // challan line.
            long invoiceLine = await IdAsync("insert into galmeliotransact_journalitems (itemid, quantity, unitprice, tenantid) values (@i, 2, 120, 1) returning journalitemid", ("i", s.First));

            var saved = await _host.PostAsync("/action/galmelio/transact/dc/savedcitemlist", new[] { new { DcId = dc, ItemId = s.First, Quantity = 2m, LobId = s.Lob, BranchId = 31L, DcTypeId = 2, InvoiceItemId = invoiceLine } });

            Assert.Equal("DcItems saved successfully", (string)saved["Message"]);
            long line = await IdAsync("select dcitemid from galmeliotransact_dcitems where dcid = @d", ("d", dc));
            // coalesce turns a missing link into 0, which cannot equal the saved line's id.
            Assert.Equal(line, await IdAsync("select coalesce(dcitemid, 0) from galmeliotransact_journalitems where journalitemid = @j", ("j", invoiceLine)));
        }

        /// <summary>
        /// Saves challan lines through the action and checks quantities, pack split and the MRP lot
        /// split.
        /// </summary>
        [Fact]
        public async Task SaveDcItemList_saves_two_lines_for_the_challan_with_their_items_and_quantities()
        {
            var s = await NewItemsAsync();
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('DC', 2, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));

            var saved = await _host.PostAsync("/action/galmelio/transact/dc/savedcitemlist", new[]
            {
                new { DcId = dc, ItemId = s.First, Quantity = 2m, LobId = s.Lob, BranchId = 31L, DcTypeId = 2 },
                new { DcId = dc, ItemId = s.Second, Quantity = 1m, LobId = s.Lob, BranchId = 31L, DcTypeId = 2 }
            });

            Assert.Equal("DcItems saved successfully", (string)saved["Message"]);
            // The saved lines carry creator id 7 though the request sends none; the expected text
            // is ordered by item id.
            Assert.Equal($"{s.First}:2.0000,{s.Second}:1.0000", (string)await SqlAsync(
                "select string_agg(itemid || ':' || out_quantity, ',' order by itemid) from galmeliotransact_dcitems where dcid = @d and createdby = 7", ("d", dc)));

            // Packs and pieces of a line given neither come from the delivered quantity: 66 of packs of 12 are 5 packs and 6 pieces.
            await SqlAsync("update galmeliotransact_items set packcount = 12 where itemid = @i", ("i", s.First));
            long dc2 = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('DC', 2, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // DeliveredQty is given but neither packs nor pieces.
            await _host.PostAsync("/action/galmelio/transact/dc/savedcitemlist", new[] { new { DcId = dc2, ItemId = s.First, Quantity = 66m, DeliveredQty = 66m, LobId = s.Lob, BranchId = 31L, DcTypeId = 2 } });
            // The int casts drop the decimal places, leaving "5:6".
            Assert.Equal("5:6", (string)await SqlAsync("select packs::int || ':' || pieces::int from galmeliotransact_dcitems where dcid = @d", ("d", dc2)));

            // A line beyond the MRP lots of an MRP-batched line of business keeps the rest: 10 of 4 in stock under the lot and 6 without MRP are 4 under the lot and 6 without MRP.
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @i); update galmeliotransact_items set enablemrp = true where itemid = @i; " +
                "insert into galmeliotransact_branchsettings (settingname, settingvalue, lobid, branchids) values ('Galmelio_Extension_Transact_Orders_Setting_SalesBatch', 'MRP', @l, '31')", ("i", s.Second), ("l", s.Lob));
            // One MRP lot of 250 for the second item.
            long mrp = await IdAsync("insert into galmeliotransact_mrps (itemid, mrp, fromdate) values (@i, 250, '2024-01-01') returning mrpid", ("i", s.Second));
            long grn = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shipbranchid, tenantid) values ('GRN', 1, @st, @se, @l, 31, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // A receipt at branch 31 brings 4 units under the lot and 6 with MRP id 0.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, in_deliveredqty, out_deliveredqty, mrpid, orderitemid) values (@d, @i, 4, 4, 0, @m, 0), (@d, @i, 6, 6, 0, 0, 0)", ("d", grn), ("i", s.Second), ("m", mrp));
            long dc3 = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('DC', 2, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // The request asks for 10, more than the 4 under the lot.
            await _host.PostAsync("/action/galmelio/transact/dc/savedcitemlist", new[] { new { DcId = dc3, ItemId = s.Second, Quantity = 10m, LobId = s.Lob, BranchId = 31L, DcTypeId = 2 } });
            // Ordered by quantity, the lot line of 4 comes first and the line of 6 without MRP
            // second.
            Assert.Equal($"{mrp}:4.0000,0:6.0000", (string)await SqlAsync("select string_agg(mrpid || ':' || out_quantity, ',' order by out_quantity) from galmeliotransact_dcitems where dcid = @d", ("d", dc3)));
        }
    }
}
