/*
 * Exercises the inventory side of the hosted application end to end. Each test seeds rows directly
 * with SQL through the static helpers imported from the host fixture, then calls routes on the
 * shared host: select reads, actions, form providers and field events. It then checks both the
 * JSON answer and the rows the call left behind. A per-test tag taken from a GUID keeps names,
 * SKUs, part numbers and series unique, so searches see only that test's rows even though the rows
 * of all tests sit side by side. Suite-wide apps, stages, series and forms are added behind
 * insert-if-absent guards, so tests may run in any order and repeat without duplicating them.
 * Coupon generation, the one background result awaited, is polled for rather than read at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory through the host: item reads (autocompletes, BOM definitions, item print,
    /// POS pack offers) and the serial-number, GRN and coupon jobs of a challan.</summary>
    [Collection("host")]
    public class InventoryJobsTests
    {
        /// <summary>
        /// The fixture instance xUnit shares across every class in the "host" collection. All calls
        /// to the host in this class go through it, while the SQL helpers used beside it are static
        /// and need no instance.
        /// </summary>
        private readonly HostFixture _host;

        public InventoryJobsTests(HostFixture host) { _host = host; }

        /// <summary>A line of business, an open stage, a series, a product (unit, HSN) and two sellable items of it (part numbers tag + 1 / 2).</summary>
        private static async Task<(string Tag, long Lob, long Stage, long Series, long First, long Second)> NewItemsAsync()
        {
            // Nine characters: "T" plus the first eight hex digits of a new GUID, whose "N" format
            // has no hyphens. The tag goes into the LOB and series names, both SKUs and both part
            // numbers, so a search term equal to the tag matches these two items and nothing
            // seeded by other tests.
            var tag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values (@n) returning lobid", ("n", "Lob " + tag));
            long stage = await StageAsync(2, "Draft");
            long series = await IdAsync("insert into unibase_series (seriesname, tenantid) values (@n, 1) returning seriesid", ("n", "DC " + tag));
            // The unit and HSN rows are inserted afresh on every call rather than looked up. The
            // reads later in the file expect the unit name "Nos" back as UnitName.
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('7306') returning hsnid");
            // Both items hang off this one product, so a later update of "the product of the first
            // item" also changes the second item. Several tests rely on that, e.g. the variants
            // read returns both items once the product's inventory type is 2.
            long product = await IdAsync("insert into galmeliotransact_products (productname, lobid, hsnid, unitid) values ('Pipes', @l, @h, @u) returning productid", ("l", lob), ("h", hsn), ("u", unit));
            const string item = "insert into galmeliotransact_items (itemname, sku, partno, salesprice, productid, itemtypeid, originid, cansellable, statusid, tenantid) values (@n, @s, @pn, @p, @pr, 1, 1, true, 1, 1) returning itemid";
            // Part numbers are the tag followed by 1 or 2, so the first item's autocomplete label
            // reads "Steel Pipe 1in (SP1-<tag>)  - <tag>1". Sales prices 120 and 200 let price
            // assertions tell a list price from a sales price.
            long first = await IdAsync(item, ("n", "Steel Pipe 1in"), ("s", "SP1-" + tag), ("pn", tag + "1"), ("p", 120m), ("pr", product));
            long second = await IdAsync(item, ("n", "Steel Pipe 2in"), ("s", "SP2-" + tag), ("pn", tag + "2"), ("p", 200m), ("pr", product));
            return (tag, lob, stage, series, first, second);
        }

        /// <summary>The installed app of that unique name (one for the whole suite), on the table given.</summary>
        private static async Task<long> AppAsync(string uniqueName, string table, string pk)
        {
            // The insert runs only when no app of that unique name exists, so repeated calls from
            // different tests leave one row, and the table and key arguments of later calls do not
            // replace it.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, statusid, tenantid) select @u, @t, @k, 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = @u)", ("u", uniqueName), ("t", table), ("k", pk));
            // Fills in the table and key column only when the app row has none, e.g. when it was
            // created elsewhere without them. An app that already names a table keeps it even if a
            // later caller passes a different one.
            await SqlAsync("update unibase_installedapps set tablename = @t, primarykeycolumn = @k where uniquename = @u and tablename is null", ("u", uniqueName), ("t", table), ("k", pk));
            // Ordering by id and taking one row gives a stable answer even if two rows of the name
            // exist.
            return await IdAsync("select installedappid from unibase_installedapps where uniquename = @u order by installedappid limit 1", ("u", uniqueName));
        }

        /// <summary>A stage of that kind (refstatusid) in the app, added when it has none.</summary>
        private static async Task EnsureStageAsync(long app, int kind)
        {
            // The stage's kind is the refstatusid of its stage status, not the stage's own id. A
            // non-null result means the app already has a stage of that kind, and the early return
            // keeps this helper from adding a second one.
            if (await SqlAsync("select 1 from unibase_stages s join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where s.installedappid = @a and ss.refstatusid = @k", ("a", app), ("k", kind)) != null) return;
            // The new stage is named 'Stage' and takes the stage status the fixture resolves for
            // the kind, so the join above finds it on the next call.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Stage', @s, 1)", ("a", app), ("s", await StageStatusAsync(kind)));
        }

        /// <summary>
        /// Follows stock to stage to stage status and returns the refstatusid as a raw object,
        /// which callers pass through Convert.ToInt32. Because the joins are inner, a stock with no
        /// stage yields no row.
        /// </summary>
        private static Task<object> KindOfStockStageAsync(long stock) => SqlAsync(
            "select ss.refstatusid from galmeliotransact_stocks st join unibase_stages s on s.stageid = st.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where st.stockid = @s", ("s", stock));

        /// <summary>The GRN app (one for the suite) with a stage of kind 0, an active series and its create form (each once); its id.</summary>
        private static async Task<long> GrnAppAsync()
        {
            // GRNs are stored in the challans table, so the GRN app points at galmeliotransact_dcs
            // with dcid as its key, like the DC app.
            long app = await AppAsync("Galmelio_Extension_Transact_GRN_App_GRN", "galmeliotransact_dcs", "dcid");
            await EnsureStageAsync(app, 0);
            // The series is added only when the app has none at all, so a series another test
            // already added for this app is reused. The prefix, starting number and padding here
            // apply only when this insert runs.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, statusid, tenantid) select 'GRN', 'GRN-', 1, 4, @a, 1, 1 where not exists (select 1 from unibase_series where installedappid = @a)", ("a", app));
            // Guarded by the form's unique name alone, so the form keeps the app id of whichever
            // call created it first.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid) select 'Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm', 'galmeliotransact_dcs', 'dcid', @a " +
                "where not exists (select 1 from unibase_forms where uniquename = 'Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm')", ("a", app));
            return app;
        }

        /// <summary>
        /// Serial numbers are "SN" plus ten hex digits of a GUID. Warehouse 31, status 1 and tenant
        /// 1 are fixed; stock type and stock status come from the caller, and the tests pass type 2
        /// for the stock used as a box and type 1 for single serials.
        /// </summary>
        private static Task<long> NewStockAsync(long item, int type, int status) => IdAsync(
            "insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, currentwarehouseid, statusid, tenantid) values (@i, @t, @n, @st, 31, 1, 1) returning stockid",
            ("i", item), ("t", type), ("n", "SN" + Guid.NewGuid().ToString("N").Substring(0, 10)), ("st", status));

        [Fact]
        public async Task Item_autocompletes_offer_the_sellable_items_of_the_part_number_less_the_ones_given()
        {
            var s = await NewItemsAsync();

            // Excludes the second item by passing its id in itemids and limits the search to the
            // test's LOB. The term is the tag, which both part numbers contain, so the single
            // remaining hit must be the first item.
            var items = (JArray)(await _host.GetAsync($"/select/unibase/transact/items/getitems?itemids={s.Second}&lobid={s.Lob}&term={s.Tag}"))["Result"];
            Assert.Equal(s.First.ToString(), (string)Assert.Single(items)["Id"]);
            // The label joins the name, the SKU in parentheses, and the part number after two
            // spaces and a hyphen; the exact string pins that spacing.
            Assert.Equal($"Steel Pipe 1in (SP1-{s.Tag})  - {s.Tag}1", (string)items[0]["Label"]);

            var byType = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/itemautocompletebyinventorytype?inventorytypeid=1&lobid={s.Lob}&invoicetypeid=1&term={s.Tag}"))["Result"];
            // Both items come back, first then second, followed by an extra entry whose Id is
            // "-1", so this read appends one option after its matches.
            Assert.Equal(new[] { s.First.ToString(), s.Second.ToString(), "-1" }, byType.Select(o => (string)o["Id"]));

            // The invoice autocompletes offer sell items of inventory types 1 and 2 whose internal name holds the term.
            await SqlAsync("update galmeliotransact_items set issellitem = true, internalname = partno where itemid in (@a, @b); " +
                "update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @a)", ("a", s.First), ("b", s.Second));
            // On this route ItemIds is an exclusion list: naming the second item leaves only the
            // first.
            var other = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getitemsdcitemsandinvoiceitems", new { term = s.Tag, LobId = s.Lob, ItemIds = new[] { s.Second } }))["Result"];
            Assert.Equal(s.First.ToString(), (string)Assert.Single(other)["Id"]);
            // The same request on this route returns only the second item, so here ItemIds names
            // the items to offer rather than the ones to leave out.
            var chosen = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getebitemsforinvoice", new { term = s.Tag, LobId = s.Lob, ItemIds = new[] { s.Second } }))["Result"];
            Assert.Equal(s.Second.ToString(), (string)Assert.Single(chosen)["Id"]);

            // A term found in the SKU alone (not in the part number or the internal name) finds the item.
            var bySku = (JArray)(await _host.GetAsync($"/select/unibase/transact/items/getitems?itemids=,&lobid={s.Lob}&term=SP1-{s.Tag}"))["Result"];
            // itemids is just a comma, so no id is excluded. "SP1-<tag>" occurs only in the first
            // item's SKU: the second SKU starts with SP2-, and neither part number nor internal
            // name holds that prefix.
            Assert.Equal(s.First.ToString(), (string)Assert.Single(bySku)["Id"]);
            // An empty long array plays the same role on the POST route: nothing is excluded, and
            // the SKU term again finds only the first item.
            var skuOther = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getitemsdcitemsandinvoiceitems", new { term = "SP1-" + s.Tag, LobId = s.Lob, ItemIds = new long[0] }))["Result"];
            Assert.Equal(s.First.ToString(), (string)Assert.Single(skuOther)["Id"]);
        }

        [Fact]
        public async Task GetItemDefinitionByItemId_gives_the_option_group_lines_with_their_child_items_and_units()
        {
            var s = await NewItemsAsync();
            // The kit copies the first item's product through insert … select, so it shares the
            // product's unit, which the definition read reports as UnitName.
            long kit = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid) select 'Pipe Kit', @k, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("k", "KIT-" + s.Tag), ("i", s.First));
            // One option group on the kit: type 1, at most 2 and at least 1 choice, required. The
            // read later echoes its name and its limit.
            long definition = await IdAsync("insert into galmeliotransact_itemdefinitions (definitionname, type, maxlimit, minlimit, isrequired, itemid) values ('Pipes', 1, 2, 1, true, @k) returning definitionid", ("k", kit));
            // Two BOM lines under that group: two of the first item and one of the second.
            await SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, definitionid, quantity) values (@k, @a, @d, 2), (@k, @b, @d, 1)", ("k", kit), ("a", s.First), ("b", s.Second), ("d", definition));

            // Price code, contact and warehouse are all 0, so this call checks only which lines
            // come back and their fields, not any pricing.
            var lines = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getitemdefinitionbyitemidasync?itemid={kit}&pricecodeid=0&contactid=0&ordertype=1&isexcise=false&warehouseid=0"))["Result"];

            // Lines come back in the order first item, second item, each carrying its child item
            // id.
            Assert.Equal(new[] { s.First, s.Second }, lines.Select(l => (long)l["ChildItemId"]));
            Assert.All(lines, l => { Assert.Equal("Pipes", (string)l["DefinitionName"]); Assert.Equal(2, (int)l["Maxlimit"]); Assert.Equal("Nos", (string)l["UnitName"]); });
            // Qty arrives as the text "2.0000", a numeric with four decimal places, so comparing
            // strings also pins the scale.
            Assert.Equal("2.0000", (string)lines[0]["Qty"]);
        }

        [Fact]
        public async Task GetItemsHtml_fills_the_template_with_the_item()
        {
            var s = await NewItemsAsync();
            // The template wraps {{itemname}} and {{sku}} placeholders in plain markup, including
            // a row with id "item-row".
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Item', 'Item', '<h1>{{itemname}}</h1><table><tr id=\"item-row\"><td>{{sku}}</td></tr></table>', 1) returning templateid");

            // The answer is an object holding the filled HTML and a file name, not raw HTML.
            var print = (await _host.GetAsync($"/select/galmelio/transact/items/getitemshtml?itemid={s.First}&templateid={template}"))["Result"];

            // Only the placeholders are replaced; the markup, including the quoted id attribute,
            // comes back unchanged.
            Assert.Equal($"<h1>Steel Pipe 1in</h1><table><tr id=\"item-row\"><td>SP1-{s.Tag}</td></tr></table>", (string)print["PrintHTML"]);
            // The download name is the item's SKU, with no extension.
            Assert.Equal("SP1-" + s.Tag, (string)print["FileName"]);
        }

        [Fact]
        public async Task GetRelatedOfferWithPrice_gives_a_row_for_each_pack_tier_with_the_pack_items_price()
        {
            var s = await NewItemsAsync();
            // The list prices only the second item, at 180, which differs from its sales price of
            // 200, so the assertion below shows which price a pack uses.
            long list = await IdAsync("insert into galmeliotransact_pricelists (pricelistname) values ('Retail') returning pricelistid");
            await SqlAsync("insert into galmeliotransact_pricevalues (pricelistid, itemid, listprice) values (@l, @i, 180)", ("l", list), ("i", s.Second));
            // Two pack tiers for the first item, both using the second item as the pack, at
            // minimum quantities 5 and 10.
            await SqlAsync("insert into galmeliotransact_pospacks (itemid, packitemid, minqty) values (@i, @p, 5), (@i, @p, 10)", ("i", s.First), ("p", s.Second));

            // ProductIds carries item ids here: the first item's id selects its pack rows.
            var offers = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getrelatedofferwithprice", new { ProductIds = new[] { s.First } }))["Result"];

            // One offer per pack row, with PackCount taken from minqty: 5, then 10.
            Assert.Equal(new[] { 5, 10 }, offers.Select(o => (int)o["Pack"]["PackCount"]));
            Assert.All(offers, o =>
            {
                Assert.Equal(s.First, (long)o["ItemId"]);
                Assert.Equal("Steel Pipe 2in", (string)o["Pack"]["PackName"]);
                Assert.Equal("SP2-" + s.Tag, (string)o["Pack"]["Sku"]);
                // AmountPerPack is 180, the pack item's list price from the Retail list, not its
                // sales price of 200.
                Assert.Equal(180m, (decimal)o["Pack"]["AmountPerPack"]);
            });

            // An item without packs takes its packs from the taxonomy of the content type given.
            long contentType = NewId();
            // The taxonomy's detailsjson is an array naming the first item by GS2Id with a FetchID
            // of 4. It is keyed only by the content type.
            await SqlAsync("insert into galmeliodcms_taxonomies (contenttypeid, detailsjson) values (@c, @d)", ("c", contentType), ("d", $"[{{\"GS2Id\":{s.First},\"GS2Name\":\"Steel Pipe 1in\",\"FetchID\":4}}]"));
            // The second item has no pack rows, so with BacklogTid naming the content type the
            // read falls back to the taxonomy and yields exactly one offer.
            var taxonomy = Assert.Single((JArray)(await _host.PostAsync("/action/galmelio/transact/items/getrelatedofferwithprice", new { ProductIds = new[] { s.Second }, BacklogTid = contentType }))["Result"]);
            Assert.Equal(s.Second, (long)taxonomy["ItemId"]);
            // The pack count 4 is the entry's FetchID, and the SKU is that of the item named by
            // GS2Id, while ItemId stays the requested second item.
            Assert.Equal(4, (int)taxonomy["Pack"]["PackCount"]);
            Assert.Equal("SP1-" + s.Tag, (string)taxonomy["Pack"]["Sku"]);
        }

        [Fact]
        public async Task Serial_number_deletes_put_a_lines_stock_back_and_drop_its_links()
        {
            var s = await NewItemsAsync();
            // Serial numbers live in the stocks table, so this app points at
            // galmeliotransact_stocks.
            long app = await AppAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "galmeliotransact_stocks", "stockid");
            // Stages of kinds 10 and 11 must exist for the deletes below, which move stocks to
            // those kinds.
            foreach (var kind in new[] { 10, 11 }) await EnsureStageAsync(app, kind);
            // An inward challan (type 1) at the Draft stage from NewItemsAsync; its number 'GRN'
            // is only a label.
            long inward = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, tenantid) values ('GRN', 1, @st, @se, @l, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // orderitemid and mrpid are 0, so the line is tied to no order line and no MRP.
            long inLine = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 2, 0, 0) returning dcitemid", ("d", inward), ("i", s.First));
            long a = await NewStockAsync(s.First, 1, 1), b = await NewStockAsync(s.First, 1, 1);
            // Each serial is tied to the line twice, by its inwarddcitemid column and by a
            // dcstocks row, so the delete has both to deal with.
            await SqlAsync("update galmeliotransact_stocks set inwarddcitemid = @l where stockid in (@a, @b); insert into galmeliotransact_dcstocks (dcitemid, stockid) values (@l, @a), (@l, @b)", ("l", inLine), ("a", a), ("b", b));

            // The user works at branch 41 (its contact's default branch).
            long user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid) values ('Storekeeper', 41) returning contactid");

            // Deletes serial a from the inward line, acting as that contact; the assertions that
            // follow read serial b.
            var deleted = await _host.PostAsync($"/action/galmelio/transact/dc/deleteitemserialnoasync?dcitemid={inLine}&stockid={a}", new { }, user);

            Assert.Equal("SerialNo Deleted Successfully", (string)deleted["Message"]);
            // After the call, serial b is at stock status 11 with inwarddcitemid 0, the caller as
            // in-charge, and warehouse 41, the caller's default branch. Joining the four columns
            // with || checks them in one assert; in PostgreSQL a null in any of them makes the
            // whole string null, so the assert would fail.
            Assert.Equal($"11|0|{user}|41", (string)await SqlAsync("select stockstatusid || '|' || inwarddcitemid || '|' || currentinchargeid || '|' || currentwarehouseid from galmeliotransact_stocks where stockid = @b", ("b", b)));
            // b's stage is of kind 11, one of the two kinds ensured above.
            Assert.Equal(11, Convert.ToInt32(await KindOfStockStageAsync(b)));
            // The line's dcstocks rows now hold b alone, so a's link row is gone.
            Assert.Equal(b.ToString(), Convert.ToString(await SqlAsync("select string_agg(stockid::text, ',') from galmeliotransact_dcstocks where dcitemid = @l", ("l", inLine))));

            // A box on an outward transfer line: the box and its serials go back, out for delivery, to the user's branch.
            long outward = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, istransfer, stageid, seriesid, lobid, shipfromaddressid, tenantid) values ('DC', 2, true, @st, @se, @l, 33, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            // out_quantity and scannedqty are both 2, so the drop in scannedqty after the delete
            // can be measured.
            long outLine = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, scannedqty, orderitemid, mrpid) values (@d, @i, 2, 2, 0, 0) returning dcitemid", ("d", outward), ("i", s.First));
            // The box is stock type 2; the serial inside it and a loose serial are type 1. All
            // three start at stock status 5.
            long box = await NewStockAsync(s.First, 2, 5), inBox = await NewStockAsync(s.First, 1, 5), loose = await NewStockAsync(s.First, 1, 5);
            // All three sit on the outward line, and the inner serial names the box as its current
            // parent, which ties it to the box.
            await SqlAsync("update galmeliotransact_stocks set outwarddcitemid = @l where stockid in (@x, @y, @z); update galmeliotransact_stocks set currentparentid = @x where stockid = @y; " +
                "insert into galmeliotransact_dcstocks (dcitemid, stockid) values (@l, @x), (@l, @y), (@l, @z)", ("l", outLine), ("x", box), ("y", inBox), ("z", loose));

            // Posts the line and the box as a body rather than as query parameters, again acting
            // as the contact.
            var boxDeleted = await _host.PostAsync("/action/galmelio/transact/dc/deleteserialno", new { DCItemId = outLine, StockId = box }, user);

            Assert.Equal("Serial Numbers Deleted Successfully", (string)boxDeleted["Message"]);
            foreach (var stock in new[] { box, inBox })
            {
                // The box and its inner serial both end at status 10, with no outward line, at
                // warehouse 41. That is the user's branch, not the ship-from address 33.
                Assert.Equal("10|0|41", (string)await SqlAsync("select stockstatusid || '|' || outwarddcitemid || '|' || currentwarehouseid from galmeliotransact_stocks where stockid = @s", ("s", stock)));
                Assert.Equal(10, Convert.ToInt32(await KindOfStockStageAsync(stock)));
            }
            // Only the loose serial's link remains.
            Assert.Equal(loose.ToString(), Convert.ToString(await SqlAsync("select string_agg(stockid::text, ',') from galmeliotransact_dcstocks where dcitemid = @l", ("l", outLine))));
            // Scanned quantity drops from 2 to 1: the box counts as one scan even though its inner
            // serial left the line with it.
            Assert.Equal(1m, (decimal)await SqlAsync("select scannedqty from galmeliotransact_dcitems where dcitemid = @l", ("l", outLine)));
        }

        [Fact]
        public async Task ChangeSerialNoStage_clears_a_transfer_lines_serials_back_to_the_ship_from_branch_as_allocated()
        {
            var s = await NewItemsAsync();
            long app = await AppAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "galmeliotransact_stocks", "stockid");
            // Kind 5 is the stage the cleared serial moves to below.
            await EnsureStageAsync(app, 5);
            // A transfer shipping from address 33; the cleared serial is expected back there.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, istransfer, stageid, seriesid, lobid, shipfromaddressid, tenantid) values ('DC', 2, true, @st, @se, @l, 33, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob));
            long line = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, scannedqty, orderitemid, mrpid) values (@d, @i, 1, 1, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            // The serial starts at stock status 10, so the change to 5 below is the call's work.
            long stock = await NewStockAsync(s.First, 1, 10);
            await SqlAsync("update galmeliotransact_stocks set outwarddcitemid = @l where stockid = @s; insert into galmeliotransact_dcstocks (dcitemid, stockid) values (@l, @s)", ("l", line), ("s", stock));

            // Passes the line, the challan, its type and its transfer flag in the query string; no
            // user is given, unlike the deletes above.
            var changed = await _host.PostAsync($"/action/galmelio/transact/dc/ChangeSerialNoStage?dcitemid={line}&dcid={dc}&dctypeid=2&istransfer=true", new { });

            Assert.Equal("SerialNo Deleted Successfully", (string)changed["Message"]);
            // The serial ends at status 5 with no outward line and at warehouse 33, the challan's
            // ship-from branch.
            Assert.Equal("5|0|33", (string)await SqlAsync("select stockstatusid || '|' || outwarddcitemid || '|' || currentwarehouseid from galmeliotransact_stocks where stockid = @s", ("s", stock)));
            Assert.Equal(5, Convert.ToInt32(await KindOfStockStageAsync(stock)));
            // No dcstocks row of the line remains; a null result means no row was found.
            Assert.Null(await SqlAsync("select 1 from galmeliotransact_dcstocks where dcitemid = @l", ("l", line)));
            // Scanned quantity goes from 1 to 0 for the single serial cleared.
            Assert.Equal(0m, (decimal)await SqlAsync("select scannedqty from galmeliotransact_dcitems where dcitemid = @l", ("l", line)));
        }

        [Fact]
        public async Task SaveGRN_completes_an_outward_transfer_and_receives_its_lines_on_a_GRN_once()
        {
            var s = await NewItemsAsync();
            // Both apps are needed because saving the GRN moves the DC and creates a GRN row for
            // the GRN app.
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            await GrnAppAsync();
            // A stage of kind 4 in the DC app, where the challan is expected to end up after the
            // save.
            await EnsureStageAsync(dcApp, 4);
            // A transfer from address 32 to address 31 of company 5, with a fresh versionguid; the
            // GRN checked below carries these values over.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, istransfer, stageid, seriesid, lobid, shipfromaddressid, shiptoaddressid, companyid, orderid, versionguid, tenantid) " +
                "values ('DC', 2, true, @st, @se, @l, 32, 31, 5, 0, @g, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("g", Guid.NewGuid().ToString()));
            // Two units go out, both delivered, at unit price 120. The GRN's line is checked
            // against the delivered quantity and this price.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, out_deliveredqty, uprice, orderitemid, mrpid) values (@d, @i, 2, 2, 120, 0, 0)", ("d", dc), ("i", s.First));

            // Saved twice: both calls report success, yet the count below shows only one GRN
            // exists.
            for (int i = 0; i < 2; i++)
                Assert.Equal("GRN Saved Successfully", (string)(await _host.PostAsync("/action/galmelio/transact/dc/savegrn", new { DcId = dc }))["Message"]);

            // The challan has moved from the Draft stage of NewItemsAsync to a stage of kind 4.
            Assert.Equal(4, Convert.ToInt32(await SqlAsync("select ss.refstatusid from galmeliotransact_dcs d join unibase_stages st on st.stageid = d.stageid join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where d.dcid = @d", ("d", dc))));
            // GRNs point back at their challan through refdcid; one row means the second save
            // raised no second GRN.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_dcs where refdcid = @d", ("d", dc)));
            // The GRN is inward (type 1) and keeps ship-to 31 and ship-from 32 as on the challan.
            // It takes the challan's company 5 as its organization and receives the 2 delivered
            // units at 120.
            Assert.Equal($"1|31|32|5|{s.First}|2.0000|120.0000", (string)await SqlAsync(
                "select g.dctypeid || '|' || g.shiptoaddressid || '|' || g.shipfromaddressid || '|' || g.organizationid || '|' || i.itemid || '|' || i.in_quantity || '|' || i.uprice " +
                "from galmeliotransact_dcs g join galmeliotransact_dcitems i on i.dcid = g.dcid where g.refdcid = @d", ("d", dc)));
        }

        [Fact]
        public async Task GenerateCouponForSNo_answers_the_notice_with_the_challan_when_no_line_is_serial_numbered()
        {
            var s = await NewItemsAsync();
            // The DC app carries the kind-4 stage, and the challan names this app through
            // installedappid.
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            await EnsureStageAsync(dcApp, 4);
            // An inward challan (type 1) whose product has no serial numbering enabled, which is
            // the case this test covers.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, installedappid, versionguid, tenantid) values ('DC', 1, @st, @se, @l, @a, @g, 1) returning dcid",
                ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("a", dcApp), ("g", Guid.NewGuid().ToString()));
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 1, 0, 0)", ("d", dc), ("i", s.First));

            // Only the challan id is posted; the route decides from the lines whether coupons are
            // needed.
            var result = await _host.PostAsync("/action/galmelio/transact/dc/generatecouponforsno", new { DcId = dc });

            Assert.Equal("You will get notification once coupons generated.", (string)result["Message"]);
            // The result echoes the challan id, and nothing is left to poll for.
            Assert.Equal(dc, (long)result["Result"]["DcId"]);
        }

        [Fact]
        public async Task GenerateCouponForSNo_gives_each_serial_of_a_serial_numbered_line_a_coupon_of_the_offer_with_the_slabs_lucky_share()
        {
            var s = await NewItemsAsync();
            // Turns on serial numbering, series type 3, for the product of the first item, which
            // also owns the second item; only the first item is on the challan.
            await SqlAsync("update galmeliotransact_products set enableserialno = true, seriestypeid = 3 where productid = (select productid from galmeliotransact_items where itemid = @i)", ("i", s.First));
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            await EnsureStageAsync(dcApp, 4);
            // A stage of kind 1 in the serial numbers app; the stocks are expected at stock status
            // 1 once the job finishes.
            await EnsureStageAsync(await AppAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "galmeliotransact_stocks", "stockid"), 1);
            // The coupon form (one for the suite) on the coupons table, and an active series of its app.
            long couponApp = await AppAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "galmeliopaybacks_coupons", "couponid");
            // The coupon create form is added once for the suite; if it already exists, its app is
            // kept.
            await SqlAsync("insert into unibase_forms (uniquename, forminstalledappid, tenantid) select 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon', @a, 1 where not exists (select 1 from unibase_forms where uniquename = 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon')", ("a", couponApp));
            // Sets the form's table and key only when they are missing, so an earlier definition
            // is not overwritten.
            await SqlAsync("update unibase_forms set tablename = 'galmeliopaybacks_coupons', pkcolumn = 'couponid' where uniquename = 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon' and tablename is null");
            // Adds a coupon series to the form's own app only when that app has no active series,
            // so numbering uses whichever active series the app already holds.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, statusid, installedappid) select 'Coupons', 'CPN-', 1, 6, 1, 1, f.forminstalledappid from unibase_forms f " +
                "where f.uniquename = 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon' and not exists (select 1 from unibase_series x where x.installedappid = f.forminstalledappid and x.statusid = 1)");
            // A running offer whose plan holds the item: a slab of base 100, discount 20 and a lucky 50 for half the serials.
            long offer = await IdAsync("insert into galmeliotransact_offers (offername, fromdate, todate, tenantid, statusid) values ('Coupons', now() - interval '10 days', now() + interval '10 days', 1, 1) returning offerid");
            // A plan of the offer, with the first item as its only plan item.
            long plan = await IdAsync("insert into galmeliotransact_plans (offerid, planname, tenantid, statusid) values (@o, 'Lucky Plan', 1, 1) returning planid", ("o", offer));
            await SqlAsync("insert into galmeliotransact_planitems (planid, itemid, tenantid, statusid) values (@p, @i, 1, 1)", ("p", plan), ("i", s.First));
            // payoutvalue 100 and payoutpercent 20 make up the base coupon; opayoutvalue 50 with
            // opayoutpercent 50 is the lucky share for half the serials.
            await SqlAsync("insert into galmeliotransact_planvolumes (planid, payoutvalue, payoutpercent, opayoutvalue, opayoutpercent, tenantid, statusid) values (@p, 100, 20, 50, 50, 1, 1)", ("p", plan));
            // dcdate now() places the challan inside the offer window.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, installedappid, dcdate, versionguid, tenantid) values ('DC', 1, @st, @se, @l, @a, now(), @g, 1) returning dcid",
                ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("a", dcApp), ("g", Guid.NewGuid().ToString()));
            // Two units in, one for each serial below.
            long line = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_quantity, orderitemid, mrpid) values (@d, @i, 2, 0, 0) returning dcitemid", ("d", dc), ("i", s.First));
            // Both serials start at stock status 7 and are linked to the line only through
            // inwarddcitemid, with no dcstocks row.
            const string stock = "insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, inwarddcitemid, statusid, tenantid) values (@i, 1, @n, 7, @l, 1, 1) returning stockid";
            long first = await IdAsync(stock, ("i", s.First), ("n", "SN1-" + s.Tag), ("l", line));
            long second = await IdAsync(stock, ("i", s.First), ("n", "SN2-" + s.Tag), ("l", line));

            var result = await _host.PostAsync("/action/galmelio/transact/dc/generatecouponforsno", new { DcId = dc });

            Assert.Equal("You will get notification once coupons generated.", (string)result["Message"]);
            // The coupons are made in the background: the first serial takes the lucky share (100 + 20 + 50), the second none.
            string coupons = null;
            // Polls up to 50 times, 200 ms apart (about ten seconds in all), and stops as soon as
            // the expected pair appears. If time runs out, the assert after the loop reports the
            // last value read.
            for (int i = 0; i < 50 && coupons != "SN1-" + s.Tag + ":170.00:50.00|SN2-" + s.Tag + ":120.00:0.00"; i++)
            {
                await Task.Delay(200);
                // Coupons are found through the plan, and ordering by ref1 (the serial number)
                // puts SN1 first. The second serial's 120.00 is 100 plus 20, with a lucky value of
                // 0.00.
                coupons = (string)await SqlAsync("select string_agg(ref1 || ':' || couponvalue || ':' || luckycouponvalue, '|' order by ref1) from galmeliopaybacks_coupons where planid = @p", ("p", plan));
            }
            Assert.Equal("SN1-" + s.Tag + ":170.00:50.00|SN2-" + s.Tag + ":120.00:0.00", coupons);
            // Both serials moved from stock status 7 to 1; this is read after the polling loop,
            // once the coupons exist.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_stocks where stockid in (@a, @b) and stockstatusid = 1", ("a", first), ("b", second)));
        }
    
        /// <summary>A challan of that type of the branch (ship-to for inward, ship-from for outward) dated then, with one line of the item.</summary>
        private static async Task<(long Dc, long Line)> NewChallanAsync((string Tag, long Lob, long Stage, long Series, long First, long Second) s, int type, long branch, string date, long item, decimal qty, long mrp = 0, long app = 0)
        {
            // Inward challans (type 1) carry the branch as ship-to and outward ones (type 2) as
            // ship-from, with the other side set to 0. shipbranchid is the branch in both cases,
            // and the date string is cast to a timestamp in SQL.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shiptoaddressid, shipfromaddressid, shipbranchid, dcdate, installedappid, orderid, versionguid, tenantid) " +
                "values ('DC', @t, @st, @se, @l, @to, @fr, @b, @d::timestamp, @a, 0, @g, 1) returning dcid",
                ("t", type), ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("to", type == 1 ? branch : 0L), ("fr", type == 2 ? branch : 0L), ("b", branch), ("d", date), ("a", app), ("g", Guid.NewGuid().ToString()));
            // Picks the quantity columns by direction: type 1 fills in_quantity and
            // in_deliveredqty, any other type fills the out_ pair.
            string column = type == 1 ? "in" : "out";
            // Ordered and delivered quantities are both set to qty, e.g. an outward line of 3 gets
            // out_quantity 3 and out_deliveredqty 3. mrp and app default to 0.
            long line = await IdAsync($"insert into galmeliotransact_dcitems (dcid, itemid, {column}_quantity, {column}_deliveredqty, mrpid, orderitemid) values (@d, @i, @q, @q, @m, 0) returning dcitemid",
                ("d", dc), ("i", item), ("q", qty), ("m", mrp));
            return (dc, line);
        }

        /// <summary>A branch of that short code with its address (city, district, state, country) and its company; the branch and company ids.</summary>
        private static async Task<(long Branch, long Company)> NewWarehouseAsync(string code)
        {
            // Branch and company ids come from NewId and are written as explicit keys, not taken
            // from sequences.
            long branch = NewId();
            long company = NewId();
            // A fresh country, state, district and city chain on each call, so every branch gets a
            // complete address hierarchy of its own.
            long country = await IdAsync("insert into galmeliocrm_countries (countryname) values ('India') returning countryid");
            long state = await IdAsync("insert into galmeliocrm_states (statename, countryid) values ('Kerala', @c) returning stateid", ("c", country));
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Ernakulam', @s) returning districtid", ("s", state));
            long city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid) values ('Kochi', @d) returning cityid", ("d", district));
            // The company id serves as both a contact id and a company id, and the branch id as
            // both an address id and a branch id. That is why tests can put the branch id into a
            // challan's or invoice's address columns and the reads still find the branch and its
            // company.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname) values (@c, 'Acme'); insert into galmeliocrm_companies (companyid, companyname) values (@c, 'Acme'); " +
                "insert into galmeliocrm_contactaddress (contactaddressid, addressname, cityid) values (@b, 'Warehouse', @ci); insert into galmeliocrm_branches (branchid, shortcode, companyid) values (@b, @code, @c)",
                ("c", company), ("b", branch), ("ci", city), ("code", code));
            // The short code given here is how the availability import finds the branch.
            return (branch, company);
        }

        [Fact]
        public async Task Item_availability_reads_count_the_delivered_inward_less_outward_quantity_at_the_branch()
        {
            var s = await NewItemsAsync();
            // Sets inventory type 1 on the product, as the tests of the availability reads do
            // before counting stock.
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @i)", ("i", s.First));
            // An MRP of 150 for the first item; both challans' lines carry it, so the MRP-scoped
            // reads see them.
            long mrp = await IdAsync("insert into galmeliotransact_mrps (itemid, mrp, fromdate) values (@i, 150, '2024-01-01') returning mrpid", ("i", s.First));
            // A fresh branch id with no branch row, used only as the challans' ship-to and
            // ship-from.
            long branch = NewId();
            await NewChallanAsync(s, 1, branch, "2024-04-01", s.First, 10, mrp);
            await NewChallanAsync(s, 2, branch, "2024-04-02", s.First, 3, mrp);

            // 10 delivered in on the first challan less 3 delivered out on the second gives 7.
            Assert.Equal(7m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getavailableqty?itemid={s.First}&branchid={branch}&isclaim=false&isdcqty=false"))["Result"]);
            // Scoped to the MRP the answer is still 7, since both lines carry it.
            Assert.Equal(7m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getavailablemrpqty?itemid={s.First}&branchid={branch}&mrpid={mrp}&isdcqty=false"))["Result"]);
            // With isdcqty=true the read returns 3, the quantity on the outward challan, instead
            // of the balance.
            Assert.Equal(3m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getavailablemrpqty?itemid={s.First}&branchid={branch}&mrpid={mrp}&isdcqty=true"))["Result"]);
            // The availability object reports the same balance of 7 in its Quantity.
            Assert.Equal(7m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getitemavailability?ItemId={s.First}&BranchId={branch}&IsClaim=false"))["Result"]["Quantity"]);
            Assert.Equal(7m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getitemmrpavailability?itemid={s.First}&branchid={branch}&mrpid={mrp}"))["Result"]["Quantity"]);
            // Items and branches go in as comma lists; the second item has no movement, and only
            // the first item's entry is checked.
            var many = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getitemsavailability?itemids={s.First},{s.Second}&branchids={branch}&isclaim=false"))["Result"];
            Assert.Equal(7m, (decimal)many.Single(a => (long)a["ItemId"] == s.First)["Quantity"]);
        }

        [Fact]
        public async Task SaveItemAvailability_records_the_stock_of_an_item_by_name_at_the_branch_of_the_code()
        {
            var s = await NewItemsAsync();
            // A third item whose name and SKU are both "Pipe <tag>", the name the import's
            // Material gives.
            long item = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid) select @n, @n, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("n", "Pipe " + s.Tag), ("i", s.First));
            // The branch's short code "W<tag>" is what the import's Location names.
            var (branch, _) = await NewWarehouseAsync("W" + s.Tag);

            // One entry, with the quantity as the string "12.5" and the date as a string.
            var saved = await _host.PostAsync("/action/galmelio/transact/dc/SaveItemAvailability", new[] { new { Material = "Pipe " + s.Tag, BatchNumber = "No batch", Location = "W" + s.Tag, UnrestrictedUseStock = "12.5", LastUpdatedDate = "2024-04-01" } });

            Assert.Equal("Item Availabilities Saved Successfully", (string)saved["Message"]);
            // The DC-side availability read with mrpid 0 returns what the import stored for the
            // item at the branch.
            var availability = (await _host.GetAsync($"/select/galmelio/transact/dc/getitemavailability?itemid={item}&mrpid=0&branchid={branch}&isclaim=false"))["Result"];
            // The string "12.5" was stored as 12.5.
            Assert.Equal(12.5m, (decimal)availability["Quantity"]);
            // The posted LastUpdatedDate comes back as OldLastUpdatedDate.
            Assert.Equal(new DateTime(2024, 4, 1), (DateTime)availability["OldLastUpdatedDate"]);

            // An entry at a location that is no branch's is passed over; the entries after it are still saved.
            long rod = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid) select @n, @n, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("n", "Rod " + s.Tag), ("i", s.First));
            // The first entry's Location matches no branch short code; the second names a fresh
            // Rod item at the real branch.
            await _host.PostAsync("/action/galmelio/transact/dc/SaveItemAvailability", new[] { new { Material = "Pipe " + s.Tag, BatchNumber = "No batch", Location = "NONE" + s.Tag, UnrestrictedUseStock = "3", LastUpdatedDate = "2024-04-02" },
                new { Material = "Rod " + s.Tag, BatchNumber = "No batch", Location = "W" + s.Tag, UnrestrictedUseStock = "4", LastUpdatedDate = "2024-04-02" } });
            // Rod's 4 was stored even though the entry before it in the same post was passed over.
            Assert.Equal(4m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/dc/getitemavailability?itemid={rod}&mrpid=0&branchid={branch}&isclaim=false"))["Result"]["Quantity"]);
        }

        [Fact]
        public async Task VoidDC_voids_an_outward_challan_and_refuses_an_inward_one_whose_stock_went_out()
        {
            var s = await NewItemsAsync();
            // Inventory type 1, so the availability read at the end counts the item.
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @i)", ("i", s.First));
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            // Kind 5 is the stage the voided outward challan moves to.
            await EnsureStageAsync(dcApp, 5);
            long branch = NewId();
            // 4 units in on the first date and 3 out on the next, both challans in the DC app and
            // at the same branch.
            var inward = await NewChallanAsync(s, 1, branch, "2024-04-01", s.First, 4, 0, dcApp);
            var outward = await NewChallanAsync(s, 2, branch, "2024-04-02", s.First, 3, 0, dcApp);

            // Three of the inward challan's four units have gone out, so voiding it is refused
            // with a message naming the item.
            var refused = await _host.PostAsync($"/action/galmelio/transact/dcs/voiddc?dcid={inward.Dc}&isinvoice=true", new { });
            // The message holds two spaces before the item name; the assert pins the exact text.
            Assert.Equal("Stock Delivered For this  Steel Pipe 1in. You Can't Change Stage to Void", (string)refused["Message"]);

            // isinvoice is false here and true in the refused call; this void of the outward
            // challan succeeds.
            var voided = await _host.PostAsync($"/action/galmelio/transact/dcs/voiddc?dcid={outward.Dc}&isinvoice=false", new { });

            Assert.Equal("Success", (string)voided["Message"]);
            // The outward challan now sits at a stage of kind 5.
            Assert.Equal(5, Convert.ToInt32(await SqlAsync("select ss.refstatusid from galmeliotransact_dcs d join unibase_stages st on st.stageid = d.stageid join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where d.dcid = @d", ("d", outward.Dc))));
            // Its line's status becomes 4.
            Assert.Equal(4, Convert.ToInt32(await SqlAsync("select dcitemstatusid from galmeliotransact_dcitems where dcitemid = @l", ("l", outward.Line))));
            // The voided outward line no longer counts: 4 in and 0 out give 4, rather than 4 − 3 =
            // 1.
            Assert.Equal(4m, (decimal)(await _host.GetAsync($"/select/galmelio/transact/items/getavailableqty?itemid={s.First}&branchid={branch}&isclaim=false&isdcqty=false"))["Result"]);
        }

        [Fact]
        public async Task VoidDC_keeps_the_challan_and_its_lines_when_the_refresh_of_its_order_fails()
        {
            var s = await NewItemsAsync();
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            await EnsureStageAsync(dcApp, 5);
            // A sales order at no stage yet, in an app that names no table: the refresh's move of the order to its New stage fails.
            var sale = await OrderJobsTests.NewSaleAsync();
            await SqlAsync("update unibase_installedapps set tablename = null where installedappid = @a; update galmeliotransact_orders set stageid = null where orderid = @o", ("a", sale.App), ("o", sale.Order));
            var outward = await NewChallanAsync(s, 2, NewId(), "2024-04-02", s.First, 3, 0, dcApp);
            // Links the challan to that order, so voiding the challan refreshes the order.
            await SqlAsync("update galmeliotransact_dcs set orderid = @o where dcid = @d", ("o", sale.Order), ("d", outward.Dc));

            var failed = await _host.PostAsync($"/action/galmelio/transact/dcs/voiddc?dcid={outward.Dc}&isinvoice=false", new { });

            // The stage change's failure message comes back as the call's message.
            Assert.Equal("The app has no table to change the stage in.", (string)failed["Message"]);
            // The challan is still at its original Draft stage from NewItemsAsync.
            Assert.Equal(s.Stage, await IdAsync("select stageid from galmeliotransact_dcs where dcid = @d", ("d", outward.Dc)));
            // The line's status is still empty; coalesce turns the null into 0 so IdAsync reads a
            // number.
            Assert.Equal(0L, await IdAsync("select coalesce(dcitemstatusid, 0) from galmeliotransact_dcitems where dcitemid = @l", ("l", outward.Line)));
        }

        [Fact]
        public async Task StockReservationStatus_releases_a_line_and_voids_the_challan_once_every_line_is_released()
        {
            var s = await NewItemsAsync();
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            // Kind 5 is where the challan goes once all lines are released, and kind 2 is where it
            // sits while only some are.
            await EnsureStageAsync(dcApp, 5);
            await EnsureStageAsync(dcApp, 2);
            long branch = NewId();
            // The challan with one line of 1 unit of the first item.
            var first = await NewChallanAsync(s, 2, branch, "2024-04-02", s.First, 1, 0, dcApp);
            // A second line, of the second item, added directly with no delivered quantity.
            long second = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, mrpid, orderitemid) values (@d, @i, 1, 0, 0) returning dcitemid", ("d", first.Dc), ("i", s.Second));
            // Query text reused twice below to read the challan's stage kind.
            const string kind = "select ss.refstatusid from galmeliotransact_dcs d join unibase_stages st on st.stageid = d.stageid join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where d.dcid = @d";

            var one = await _host.PostAsync($"/action/galmelio/transact/dc/stockreservationstatus?dcid={first.Dc}&dcitemid={first.Line}", new { });
            Assert.Equal("StockReserved status changed successfully", (string)one["Message"]);
            // The released line's status is 4.
            Assert.Equal(4, Convert.ToInt32(await SqlAsync("select dcitemstatusid from galmeliotransact_dcitems where dcitemid = @l", ("l", first.Line))));
            // With one line still reserved, the challan moves to a stage of kind 2.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync(kind, ("d", first.Dc))));

            await _host.PostAsync($"/action/galmelio/transact/dc/stockreservationstatus?dcid={first.Dc}&dcitemid={second}", new { });
            // Once the second and last line is released, the challan moves to kind 5.
            Assert.Equal(5, Convert.ToInt32(await SqlAsync(kind, ("d", first.Dc))));
        }

        [Fact]
        public async Task DC_form_item_reads_give_the_lines_and_the_item_with_the_quantity_available_at_the_branch()
        {
            var s = await NewItemsAsync();
            // Type 1 on the product, so AvailableQty counts its stock.
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @i)", ("i", s.First));
            long branch = NewId();
            // 6 units in, then 2 out, at the same branch.
            await NewChallanAsync(s, 1, branch, "2024-04-01", s.First, 6);
            var outward = await NewChallanAsync(s, 2, branch, "2024-04-02", s.First, 2);

            // Reads the outward challan's lines for the branch with type 2.
            var line = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/dc/getdcitemdetails?dcid={outward.Dc}&branchid={branch}&dctypeid=2"))["Result"]);
            Assert.Equal(outward.Line, (long)line["DcItemId"]);
            Assert.Equal(2m, (decimal)line["Out_Quantity"]);
            // AvailableQty is the branch balance 6 − 2 = 4, with this challan's own delivered
            // units already subtracted.
            Assert.Equal(4m, (decimal)line["AvailableQty"]);

            // Order line and order are both 0: the item is read without an order behind it.
            var item = (await _host.GetAsync($"/select/galmelio/transact/dc/getitemdetails?itemid={s.First}&orderitemid=0&orderid=0&branchid={branch}&isclaim=false&dctypeid=2"))["Result"];
            Assert.Equal("SP1-" + s.Tag, (string)item["Sku"]);
            // The product's inventory type shows up in the item read.
            Assert.Equal(1, (int)item["InventoryTypeId"]);
        }

        [Fact]
        public async Task Reconciliation_forms_list_the_LOBs_stock_items_with_their_available_quantity_and_purchase_price()
        {
            var s = await NewItemsAsync();
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @i); " +
                "update galmeliotransact_items set packsize = 1, packcount = 1 where itemid in (@i, @j)", ("i", s.First), ("j", s.Second));
            long branch = NewId();
            // Five units in at the branch.
            await NewChallanAsync(s, 1, branch, "2024-04-01", s.First, 5);
            // Sets ship-to to the branch on every challan shipped to it.
            await SqlAsync("update galmeliotransact_dcs set shiptoaddressid = @b where shipbranchid = @b", ("b", branch));
            // A 'Buy' list for the LOB, active and dated before the reconciliation date, whose
            // purchase price the reconciliation picks up.
            long list = await IdAsync("insert into galmeliotransact_pricelists (pricelistname, lobid, statusid, pricelistdate) values ('Buy', @l, 1, '2024-03-01') returning pricelistid", ("l", s.Lob));
            // List price 130 and purchase price 95 for the first item; the second item has no
            // price row.
            await SqlAsync("insert into galmeliotransact_pricevalues (pricelistid, itemid, listprice, purchaseprice) values (@p, @i, 130, 95)", ("p", list), ("i", s.First));
            // The reconciliation header for the branch and LOB, with no lines yet.
            long rec = await IdAsync("insert into galmeliotransact_itemsrecs (stageid, lobid, branchid, tenantid) values (@st, @l, @b, 1) returning itemrecid", ("st", s.Stage), ("l", s.Lob), ("b", branch));

            // The post action receives the header's key plus the branch, LOB and date in the shape
            // the form sends them.
            var posted = await _host.PostAsync("/form/Galmelio.Transact.Inventory.ItemReconciliation.ItemReconciliationPostActionProvider",
                new { defaultPKValue = rec, requestObject = new { RequestObj = new { branchid = branch, lobid = s.Lob, recdate = "2024-04-30" } } });

            // The result names the header it filled.
            Assert.Equal(rec, (long)posted["Result"]["PkValue"]);
            // One line per item of the LOB. The first item has 5 available and price 95 (the
            // purchase price, not the list price 130); the second has 0 and 0. Neither is marked
            // reconciled.
            Assert.Equal($"{s.First}:5.0000:95.0000:false,{s.Second}:0.0000:0.0000:false", (string)await SqlAsync(
                "select string_agg(itemid || ':' || avalqty || ':' || price || ':' || isreconcil, ',' order by itemid) from galmeliotransact_itemsrecsdetails where itemrecid = @r", ("r", rec)));

            // The portability form makes the reconciliation of a new reference and fills the line's stock and price.
            var refno = "REC-" + s.Tag;
            // With defaultPKValue 0 and a new reference number, the provider creates the
            // reconciliation header itself.
            var line = (await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.ItemReconcilationPortabilityFormActionProvider",
                new { defaultPKValue = 0, requestObject = new { refno, branchid = branch, itemid = s.First, lobid = s.Lob, price = 0, recdate = "2024-04-30" } }))["Result"]["Obj"];

            // Same stock and price the post action found: 5 units at 95.
            Assert.Equal(5m, (decimal)line["avalqty"]);
            Assert.Equal(95m, (decimal)line["price"]);
            // The header it made carries the reference, LOB and branch, and the returned line
            // points at it.
            Assert.Equal((long)line["itemrecid"], await IdAsync("select itemrecid from galmeliotransact_itemsrecs where refno = @n and lobid = @l and branchid = @b", ("n", refno), ("l", s.Lob), ("b", branch)));
        }

        [Fact]
        public async Task BoMItem_form_prices_the_parent_at_the_sum_of_its_childrens_list_prices_in_the_latest_list()
        {
            var s = await NewItemsAsync();
            // The kit shares the first item's product.
            long kit = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid) select 'Pipe Kit', @k, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("k", "KIT-" + s.Tag), ("i", s.First));
            // A BOM of two of the first item and one of the second, with no definition.
            await SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, quantity) values (@k, @a, 2), (@k, @b, 1)", ("k", kit), ("a", s.First), ("b", s.Second));
            // The latest list is looked up on line of business 1 (PriceListManager.GetLatestPriceListAsync).
            long list = await IdAsync("insert into galmeliotransact_pricelists (pricelistname, lobid, statusid, pricelistdate) values ('May', 1, 1, '2099-05-01') returning pricelistid");
            // List prices 100 and 50 for the children and 0 for the kit, which the save replaces.
            await SqlAsync("insert into galmeliotransact_pricevalues (pricelistid, itemid, listprice) values (@p, @a, 100), (@p, @b, 50), (@p, @k, 0)", ("p", list), ("a", s.First), ("b", s.Second), ("k", kit));

            // The request names the parent and one child, as when a single BOM line is saved; the
            // key 1 is fixed.
            var saved = await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.BoMItemActionProvider",
                new { defaultPKValue = 1, requestObject = new { DocParameters = new object[0], RequestObj = new { parentitemid = kit, childitemid = s.First } } });

            Assert.Equal("BOM Item Saved Successfully", (string)saved["Message"]);
            // 2 × 100 + 1 × 50 = 250 replaces the kit's 0 in the same list.
            Assert.Equal(250m, (decimal)await SqlAsync("select listprice from galmeliotransact_pricevalues where pricelistid = @p and itemid = @k", ("p", list), ("k", kit)));
        }

        [Fact]
        public async Task WelviviaGenerateSerialNo_numbers_each_received_unit_of_an_inward_challan()
        {
            var s = await NewItemsAsync();
            // "W" plus six upper-case hex digits, so this run's serial numbers differ from those
            // of other runs.
            var prefix = "W" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            // Numbering starts at 1 with three-digit padding, giving <prefix>001 first.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Serials', @p, 1, 3, 1) returning seriesid", ("p", prefix));
            // Enables serial numbers for the first item only, with this series and series type 3.
            await SqlAsync("insert into galmeliotransact_serialnumbersettings (itemid, snoseriesid, seriestypeid, enableserialno, stageid) values (@i, @s, 3, true, @st)", ("i", s.First), ("s", series), ("st", s.Stage));
            long branch = NewId();
            var inward = await NewChallanAsync(s, 1, branch, "2024-04-01", s.First, 2);

            // The challan's fields travel as a document parameter named after the challans table,
            // with the branch as ship-to.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.WelviviaGenerateSerialNoActionProvider", new
            {
                defaultPKValue = inward.Dc,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliotransact_dcs", Parameters = new { dcid = inward.Dc, dctypeid = 1, istransfer = false, shiptoaddressid = branch } } }, RequestObj = new { } }
            });

            // The message promises a later notification, yet the assertion below reads the serials
            // straight away without polling.
            Assert.Equal("You will get notification once serial numbers generated", (string)result["Message"]);
            // One serial per unit, <prefix>001 and <prefix>002, each linked to the line through
            // dcstocks and placed at the ship-to branch.
            Assert.Equal($"{prefix}001,{prefix}002", (string)await SqlAsync(
                "select string_agg(st.serialno, ',' order by st.serialno) from galmeliotransact_dcstocks ds join galmeliotransact_stocks st on st.stockid = ds.stockid where ds.dcitemid = @l and st.currentwarehouseid = @b",
                ("l", inward.Line), ("b", branch)));
        }

        [Fact]
        public async Task Internal_transfer_forms_take_the_DC_apps_stage_and_series_and_receive_the_transfer_on_a_draft_GRN()
        {
            var s = await NewItemsAsync();
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs", "dcid");
            // The GRN app gets its kind-0 stage, series and create form from GrnAppAsync.
            long grnApp = await GrnAppAsync();
            // Kind 20 is the stage the pre action is expected to give a new transfer.
            await EnsureStageAsync(dcApp, 20);
            // A 'Draft' stage of kind 1 in the GRN app, added once by name; the GRN raised below
            // lands on it.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Draft', @s, 1 where not exists (select 1 from unibase_stages where installedappid = @a and stagename = 'Draft')",
                ("a", grnApp), ("s", await StageStatusAsync(1)));
            // The DC app's series, which the pre action is expected to return.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, statusid, tenantid) select 'DC', 'DC-', 1, 4, @a, 1, 1 where not exists (select 1 from unibase_series where installedappid = @a)", ("a", dcApp));
            long from = NewId(), to = NewId();

            // seriesid is sent empty, and the pre action answers with both a stage and a series.
            var pre = (await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.InternalTransferPreActionProvider",
                new { defaultPKValue = 0, requestObject = new { dctypeid = 2, istransfer = true, lobid = s.Lob, shipfromaddressid = from, seriesid = "" } }))["Result"]["Obj"];
            // The returned stage is of kind 20.
            Assert.Equal(20, Convert.ToInt32(await SqlAsync("select ss.refstatusid from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.stageid = @s", ("s", (long)pre["stageid"]))));
            // The returned series belongs to the DC app.
            Assert.Equal(dcApp, await IdAsync("select installedappid from unibase_series where seriesid = @s", ("s", (long)pre["seriesid"])));

            // Inserts the transfer with the stage and series the pre action chose, from one fresh
            // branch to the other.
            long transfer = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, istransfer, stageid, seriesid, lobid, shipfromaddressid, shiptoaddressid, companyid, orderid, installedappid, versionguid, tenantid) " +
                "values ('PDC', 2, true, @st, @se, @l, @f, @t, 5, 0, @a, @g, 1) returning dcid", ("st", (long)pre["stageid"]), ("se", (long)pre["seriesid"]), ("l", s.Lob), ("f", from), ("t", to), ("a", dcApp), ("g", Guid.NewGuid().ToString()));
            // Lines of 3 at 100 and 2 at 180, fully delivered.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, out_deliveredqty, uprice, mrpid, orderitemid) values (@d, @i, 3, 3, 100, 0, 0), (@d, @j, 2, 2, 180, 0, 0)",
                ("d", transfer), ("i", s.First), ("j", s.Second));

            var post = await _host.PostAsync("/form/Galmelio.Transact.Inventory.ActionProviders.InternalTransferPostActionProvider", new { defaultPKValue = transfer, requestObject = new { } });

            // After success, the GRN found through refdcid is inward, ships to the destination
            // from the source, and sits on the GRN app's Draft stage. Its lines repeat 3 at 100
            // and 2 at 180; the ::int casts drop the decimals for comparison.
            Assert.Equal("Success", (string)post["Message"]);
            // the transfer's lines received at their quantities and prices
            Assert.Equal($"1|{to}|{from}|Draft|{s.First} 3 100,{s.Second} 2 180", (string)await SqlAsync(
                "select g.dctypeid || '|' || g.shiptoaddressid || '|' || g.shipfromaddressid || '|' || st.stagename || '|' || string_agg(i.itemid || ' ' || i.in_quantity::int || ' ' || i.uprice::int, ',' order by i.itemid) " +
                "from galmeliotransact_dcs g join unibase_stages st on st.stageid = g.stageid join galmeliotransact_dcitems i on i.dcid = g.dcid where g.refdcid = @d " +
                "group by g.dctypeid, g.shiptoaddressid, g.shipfromaddressid, st.stagename", ("d", transfer)));
        }

        [Fact]
        public async Task Invoice_reads_of_the_DC_form_give_the_invoices_parties_and_its_lines()
        {
            var s = await NewItemsAsync();
            // The branch's address id and company come from NewWarehouseAsync, so the invoice's
            // ship-from resolves to that company.
            var (branch, company) = await NewWarehouseAsync("I" + s.Tag);
            await SqlAsync("update galmeliotransact_items set packsize = 1, packcount = 1 where itemid = @i", ("i", s.First));
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices", "invoiceid");
            // The buying organization, contact type 2, with its address below.
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid) values ('Buyer', 2) returning contactid");
            long buyer = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname) values (@o, 'Buyer HQ') returning contactaddressid", ("o", org));
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename) values ('Sales') returning journaltypeid");
            // The journal row and the invoice row share one key: the invoice insert below uses
            // this journal id as invoiceid. The total is 1000.
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, journaltypeid, contactid, branchid, tenantid) values ('2024-05-01', '2024-05-01', 'INV', @r, 1000, @t, @o, @b, 1) returning journalid",
                ("r", "R-" + s.Tag), ("t", type), ("o", org), ("b", branch));
            long salesPerson = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Sam Sales') returning contactid");
            // Bill-from and ship-from are the branch; bill-to and ship-to are the buyer's address.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, installedappid, stageid, invoicetypeid, lobid, organizationid, salespersonid, billfromaddressid, billtoaddressid, shipfromaddressid, shiptoaddressid, versionguid, tenantid, createddate) " +
                "values (@i, @a, @st, 1, @l, @o, @sp, @b, @c, @b, @c, @g, 1, now())", ("i", invoice), ("a", app), ("st", s.Stage), ("l", s.Lob), ("o", org), ("sp", salesPerson), ("b", branch), ("c", buyer), ("g", Guid.NewGuid().ToString()));
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername) values ('Sales') returning ledgerid");
            long tax = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, rate) values ('GST 18', 18) returning taxgroupid");
            // A journal entry with a ledger and an 18 percent tax group; its id is reused as the
            // invoice term's key.
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, taxgroupid) values (@j, @l, @t) returning journalentryid", ("j", invoice), ("l", ledger), ("t", tax));
            await SqlAsync("insert into galmeliotransact_invoiceterms (invoicetermid, invoiceid, description, totalamount, ledgerid) values (@e, @i, 'Sales', 1000, @l)", ("e", entry), ("i", invoice), ("l", ledger));
            // 10 at 100 each gives the row total 1000. The invoice item row below reuses this
            // journal item id as its key, with row number '1'.
            long line = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal) values (@e, @i, 10, 100, 1000) returning journalitemid", ("e", entry), ("i", s.First));
            await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '1')", ("l", line));

            // Type 2 asks for the invoice as the source of an outward challan.
            var details = (await _host.GetAsync($"/select/galmelio/transact/dc/getinvoicedetails?invoiceid={invoice}&dctypeid=2"))["Result"];
            // CompanyId is the branch's company, reached through the ship-from branch.
            Assert.Equal(company, (long)details["CompanyId"]);
            Assert.Equal(branch, (long)details["ShipFromAddressId"]);
            Assert.Equal(buyer, (long)details["ShipToAddressId"]);
            Assert.Equal(org, (long)details["OrganizationId"]);
            Assert.Equal("R-" + s.Tag, (string)details["RefNo"]);
            // The sales person's name is looked up from their contact row.
            Assert.Equal("Sam Sales", (string)details["SalesPersonName"]);

            // The invoice lines read for the branch: one line, of the first item.
            var item = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/dc/getinvoiceitems?invoiceid={invoice}&branchid={branch}&dctypeid=2"))["Result"]);
            Assert.Equal(s.First, (long)item["ItemId"]);
            // UnitPrice is 100, from the journal item.
            Assert.Equal(100m, (decimal)item["UnitPrice"]);
        }

        [Fact]
        public async Task BOM_operation_reads_give_the_operations_of_the_items_production_templates_with_their_resource_and_cost()
        {
            var s = await NewItemsAsync();
            // The employee's id is given explicitly and returned; the operations name it as their
            // resource.
            long employee = await IdAsync("insert into galmeliocrm_employees (employeeid, firstname) values (@e, 'Ravi') returning employeeid", ("e", NewId()));
            long cutting = await IdAsync("insert into galmeliotransact_operationmasters (operationname) values ('Cutting') returning operationmasterid");
            long welding = await IdAsync("insert into galmeliotransact_operationmasters (operationname) values ('Welding') returning operationmasterid");
            // Two production templates, A and B, of the same item.
            long first = await IdAsync("insert into galmeliotransact_productiontemplate (bomitemid, template) values (@i, 'A') returning bomtemplateid", ("i", s.First));
            long second = await IdAsync("insert into galmeliotransact_productiontemplate (bomitemid, template) values (@i, 'B') returning bomtemplateid", ("i", s.First));
            // Every operation uses workstation 'Saw', time '2' as text and cost 40; only master,
            // template, index and cost per hour vary.
            const string operation = "insert into galmeliotransact_operations (operationmasterid, bomtemplateid, operationindex, workstation_text, resourceid, time, cost, costperhour) values (@m, @t, @x, 'Saw', @e, '2', 40, @c)";
            // Template A: cutting at index 1, 20 an hour.
            await SqlAsync(operation, ("m", cutting), ("t", first), ("x", 1), ("e", employee), ("c", 20m));
            // Template A: welding at index 2, 30 an hour.
            await SqlAsync(operation, ("m", welding), ("t", first), ("x", 2), ("e", employee), ("c", 30m));
            // Template B: welding at index 1, 35 an hour.
            await SqlAsync(operation, ("m", welding), ("t", second), ("x", 1), ("e", employee), ("c", 35m));

            // Without a template filter, the read returns all three operations of the item.
            var all = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getoperationsbybom?bomitemid={s.First}"))["Result"];
            Assert.Equal(3, all.Count);
            // Each carries the employee's first name as ResourceName and the workstation text as
            // WorkStationNames.
            Assert.All(all, o => { Assert.Equal("Ravi", (string)o["ResourceName"]); Assert.Equal("Saw", (string)o["WorkStationNames"]); });

            var ofFirst = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/getoperationsbybomandproductiontemplate?bomitemid={s.First}&productiontemplateid={first}"))["Result"];
            // Limited to template A, the operations come in index order, Cutting then Welding,
            // with hourly costs 20 and 30. The double cast goes through decimal to int.
            Assert.Equal(new[] { "Cutting:20", "Welding:30" }, ofFirst.Select(o => (string)o["OperationName"] + ":" + (int)(decimal)o["CostPerHour"]));
        }

        [Fact]
        public async Task Order_item_reads_offer_the_items_of_the_search_term_of_their_inventory_types_with_their_units()
        {
            var s = await NewItemsAsync();
            // Flags both items as digital-shelf and sellable with app 0, and sets inventory type 1
            // on their shared product.
            await SqlAsync("update galmeliotransact_items set isdigitalshelf = 1, sellable = true, installedappid = 0 where itemid in (@a, @b); " +
                "update galmeliotransact_products set inventorytypeid = 1 where productid = (select productid from galmeliotransact_items where itemid = @a)", ("a", s.First), ("b", s.Second));
            // The same request body feeds all three routes: LOB, tag as search term, order type 1,
            // first page of ten.
            var order = new { LobId = s.Lob, SearchTerm = s.Tag, OrderType = 1, Page = 1, Rows = 10 };

            var items = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getitemsfororder", order))["Result"];
            // Both items come back; the test sorts the ids, so their order is not pinned.
            Assert.Equal(new[] { s.First, s.Second }, items.Select(i => (long)i["ItemId"]).OrderBy(i => i));
            Assert.All(items, i => Assert.Equal("Nos", (string)i["UnitName"]));

            var options = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/itemsautocompletefororder", order))["Result"];
            // Contains rather than equality, since the autocomplete may offer other entries; the
            // first item's label has the same form as in the items autocomplete.
            Assert.Contains(options, o => (string)o["Id"] == s.First.ToString() && (string)o["Label"] == $"Steel Pipe 1in (SP1-{s.Tag})  - {s.Tag}1");

            // The variants read offers the service, receivable/payable and fixed-asset items only.
            Assert.Empty((JArray)(await _host.PostAsync("/action/galmelio/transact/items/getvariantsfororder", order))["Result"]);
            // Type 2 on the shared product, so both items change at once.
            await SqlAsync("update galmeliotransact_products set inventorytypeid = 2 where productid = (select productid from galmeliotransact_items where itemid = @a)", ("a", s.First));
            var variants = (JArray)(await _host.PostAsync("/action/galmelio/transact/items/getvariantsfororder", order))["Result"];
            // Both items now come back, since they share the product.
            Assert.Equal(new[] { s.First, s.Second }, variants.Select(i => (long)i["ItemId"]).OrderBy(i => i));
        }

        [Fact]
        public async Task Item_warranty_and_specification_saves_keep_one_setting_a_name_and_the_specifications_description()
        {
            var s = await NewItemsAsync();
            // ItemSettingId stays 0 on both posts below.
            var warranty = new { ItemId = s.First, ItemSettingId = 0, Warranty_HasWarranty = true, Warranty_Duration_Number = 12, Warranty_Duration_Tenure = "Months", Warranty_AppliedFrom = "Invoice", WarrantyProvider = "Maker" };

            for (int i = 0; i < 2; i++)
                Assert.Equal("Warranty Setting Saved Successfully", (string)(await _host.PostAsync("/action/galmelio/transact/items/saveitemwarranty", warranty))["Message"]);

            // Five settings with one row per name despite two posts. The boolean is stored as
            // "True", as .NET writes it, and the applied-from setting has no item prefix.
            // createdby 7 is the creator id this file expects on rows written through the host.
            Assert.Equal("GalmelioTransact_Items_Warranty_Duration_Number=12,GalmelioTransact_Items_Warranty_Duration_Tenure=Months,GalmelioTransact_Items_Warranty_HasWarranty=True,GalmelioTransact_Items_Warranty_Provider=Maker,Warranty_AppliedFrom=Invoice",
                (string)await SqlAsync("select string_agg(settingname || '=' || settingvalue, ',' order by settingname) from galmeliotransact_itemsettings where itemid = @i and createdby = 7", ("i", s.First)));

            long specification = await IdAsync("insert into galmeliotransact_specifications (specificationname) values ('Diameter') returning specificationid");
            // The specification's line for the first item starts with an empty description.
            await SqlAsync("insert into galmeliotransact_specificationitems (specificationid, itemid, description) values (@s, @i, '')", ("s", specification), ("i", s.First));

            // Items carry the specification id and the new description; no item is named.
            var described = await _host.PostAsync("/action/galmelio/transact/items/saveitemspecificationdescription", new { Items = new[] { new { SpecificationId = specification, Description = "1 inch" } } });

            Assert.Equal("Description Added Successfully", (string)described["Message"]);
            // The description becomes "1 inch".
            Assert.Equal("1 inch", (string)await SqlAsync("select description from galmeliotransact_specificationitems where specificationid = @s", ("s", specification)));
        }

        [Fact]
        public async Task Logistics_post_books_the_shipment_with_the_picked_courier_and_keeps_its_tracking()
        {
            // Deconstructs the seeded tuple, keeping only the tag and the first item.
            var (tag, _, _, _, item, _) = await NewItemsAsync();
            // The lead supplies the shipment's organization, contact person, street and pin code.
            long lead = await IdAsync("insert into galmeliocrm_leads (organizationname, contactpersonname, addressline11, pincode1) values ('Acme', 'Ravi', '1 Main St', '600001') returning leadid");
            // Code "LG-<tag>", two units of the item.
            long logistic = await IdAsync("insert into galmeliotransact_logistics (code, leadid, itemid, quantity, contactnumber) values (@c, @l, @i, 2, '9876543210') returning logisticid", ("c", "LG-" + tag), ("l", lead), ("i", item));

            // LogisticPicker is a JSON array, passed as text, holding the picked courier 3 and
            // price 250.
            await _host.PostAsync("/form/" + Galmelio.Transact.Actions.Logistic, new { defaultPKValue = logistic, requestObject = new { logisticid = logistic, LogisticPicker = "[{\"CourierId\":3,\"Price\":250}]" } });

            // Courier id, a courier name, price to two decimals, whether an order id was set, and
            // the tracking id, joined into one string.
            var booked = await SqlAsync("select courierid || '|' || couriername || '|' || price::numeric(18,2) || '|' || (orderid > 0) || '|' || trackingid from galmeliotransact_logistics where logisticid = @l", ("l", logistic));
            // StartsWith because the tracking id's tail varies; only its "PKR" start is pinned.
            Assert.StartsWith("3|Courier 3|250.00|true|PKR", (string)booked);
        }

        [Fact]
        public async Task ItemsPost_saves_an_item_of_each_tag_combination_of_the_product_numbered_by_the_items_series()
        {
            // The items create form and app; the app's series numbers the generated items.
            await AddFormAsync("Galmelio_Extension_Transact_Items_App_Items_CreateForm", "galmeliotransact_items", "itemid");
            long app = await AppAsync("Galmelio_Extension_Transact_Items_App_Items", "galmeliotransact_items", "itemid");
            // ITM- with three-digit padding, added only when the app has no series.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, statusid, tenantid) select 'Items', 'ITM-', 1, 3, @a, 1, 1 where not exists (select 1 from unibase_series where installedappid = @a)", ("a", app));
            // A product form, T_Products, with the items post action attached below, so saving a
            // product runs the action.
            await AddFormAsync("T_Products", "galmeliotransact_products", "productid");
            await AddFormActionAsync("T_Products", "ItemPostAction", "Galmelio.Transact.Providers.Inventory.ActionProviders.Items");
            // Two root tags; the child tags below name them as both parent and root.
            long size = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values ('Size', 1) returning tagid");
            long material = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values ('Material', 1) returning tagid");
            var tags = new System.Collections.Generic.List<long>();
            // 1in and 2in go under Size and Brass under Material; their ids are collected into
            // tags in that order.
            foreach (var (name, root) in new[] { ("1in", size), ("2in", size), ("Brass", material) })
                tags.Add(await IdAsync("insert into unibasecmn_tags (tagname, parentid, parentrootid, tenantid) values (@n, @r, @r, 1) returning tagid", ("n", name), ("r", root)));
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values ('Valves') returning lobid");
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('8481') returning hsnid");
            // The product's tags are the ones its form's tag control names, kept by the save before the action reads them.
            object Product(long id, params long[] named) => new { productid = id, productname = "Valve", lobid = lob, unitid = unit, hsnid = hsn, TagControl = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { TagItems = named.Select(t => new { TagId = t }) } }) };
            // The product's tag links, with ids sorted and comma-joined.
            Task<object> TagsOf(long product) => SqlAsync("select string_agg(tagid::text, ',' order by tagid) from unibasecmn_tagitems where refid = @p", ("p", product));
            // Each generated item's name and SKU, ordered by SKU.
            const string items = "select string_agg(itemname || '|' || sku, ',' order by sku) from galmeliotransact_items where productid = @p";

            // Tag items are keyed by refid alone: the new product takes a key far from the items' keys.
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliotransact_products', 'productid'), @k)", ("k", NewId()));
            // Id 0 saves a new product with all three tags.
            var saved = await _host.PostAsync("/forms/T_Products/save", Product(0, tags.ToArray()));

            Assert.Equal("Saved", (string)saved["Message"]);
            long product = (long)saved["Result"];
            // The product keeps its three tag links.
            Assert.Equal(string.Join(",", tags), await TagsOf(product));
            // Size has two tags and Material one, so 2 × 1 = 2 items. Each is named product, size
            // and material joined with " - " and numbered ITM-001 and ITM-002.
            Assert.Equal("Valve - 1in - Brass|ITM-001,Valve - 2in - Brass|ITM-002", (await SqlAsync(items, ("p", product))).ToString());
            // Each of the two items is tagged with its size and its material: 2 × 2 = 4 links.
            Assert.Equal(4L, await IdAsync("select count(*) from unibasecmn_tagitems i join unibasecmn_tags t on t.tagid = i.tagid where t.tagname in ('1in', '2in', 'Brass') and i.refid in (select itemid from galmeliotransact_items where productid = @p)", ("p", product)));

            // Saved again without 2in: the product's tags are 1in and Brass, and its 2in item is dropped.
            await _host.PostAsync("/forms/T_Products/save", Product(product, tags[0], tags[2]));
            // The product's tags no longer include 2in.
            Assert.Equal($"{tags[0]},{tags[2]}", await TagsOf(product));
            // The 1in item stays, keeping its number ITM-001; the 2in item is gone.
            Assert.Equal("Valve - 1in - Brass|ITM-001", (await SqlAsync(items, ("p", product))).ToString());

            // A tag whose name holds a hyphen tags its item whole.
            long gloss = await IdAsync("insert into unibasecmn_tags (tagname, parentid, parentrootid, tenantid) values (@n, @r, @r, 1) returning tagid", ("n", "Semi-Gloss " + product), ("r", material));
            await _host.PostAsync("/forms/T_Products/save", Product(product, tags[0], gloss));
            // Exactly one link to the new tag among the product's items, so its name was not split
            // at the hyphen.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tagitems i join galmeliotransact_items it on it.itemid = i.refid where i.tagid = @t and it.productid = @p", ("t", gloss), ("p", product)));
        }

        [Fact]
        public async Task ItemHSNPre_saves_the_existing_HSN_of_the_code_under_its_tax_slab_and_gives_its_id_to_the_item()
        {
            // The HSN create form the pre action saves through.
            await AddFormAsync("Galmelio_Extension_Transact_HSN_App_HSN_CreateForm", "galmeliotransact_hsns", "hsnid");
            // A random eight-hex code and a slab name containing it, both unique to this run.
            string code = Guid.NewGuid().ToString("N").Substring(0, 8), slabName = "GST 18 " + code;
            // An existing HSN of the code with an older effective date, linked to the slab below.
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode, effectivedate) values (@c, '2023-04-01') returning hsnid", ("c", code));
            long slab = await IdAsync("insert into galmeliotransact_taxslabs (taxslabsname) values (@n) returning taxslabsid", ("n", slabName));
            await SqlAsync("insert into galmeliotransact_taxslabhsns (taxslabid, hsnid) values (@s, @h)", ("s", slab), ("h", hsn));
            // The posted JSON names the same code, a later effective date, the slab by name, and a
            // description.
            var hsnJson = "[{\"HSNCode\":\"" + code + "\",\"EffectiveDate\":\"2024-04-01\",\"TaxSlabName\":\"" + slabName + "\",\"Description\":\"Pipes\"}]";

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.ItemHSNPreAction, new { defaultPKValue = 0, requestObject = new { HSN = hsnJson, itemname = "Pipe" } });

            // The item gets the existing HSN's id, not a new one.
            Assert.Equal(hsn, (long)result["Result"]["Obj"]["hsnid"]);
            // The effective date is updated to the posted one.
            Assert.Equal(new DateTime(2024, 4, 1), (DateTime)await SqlAsync("select effectivedate from galmeliotransact_hsns where hsnid = @h", ("h", hsn)));
            // There is still only one HSN with the code.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_hsns where hsncode = @c", ("c", code)));
        }

        [Fact]
        public async Task CouponItemPre_refuses_a_coupon_item_whose_service_HSN_cannot_be_made()
        {
            // The coupon product is numbered by the products app's series; the service HSN takes the item groups app's, which has none.
            long products = await AppAsync("Galmelio_Extension_Transact_Products_App_Products", "galmeliotransact_products", "productid");
            // A series for the products app only, added when absent.
            await SqlAsync("insert into unibase_series (seriesname, installedappid, statusid, tenantid) select 'Products', @a, 1, 1 where not exists (select 1 from unibase_series where installedappid = @a)", ("a", products));
            // The item groups app, which gets no series here.
            long groups = await AppAsync("Galmelio_Extension_Transact_ItemGroups_App_ItemGroups", "galmeliotransact_itemgroups", "itemgroupid");
            // The two create forms; each is tied to its app after being added.
            foreach (var (form, table, pk, app) in new[] { ("Galmelio_Extension_Transact_Products_App_Products_CreateForm", "galmeliotransact_products", "productid", products),
                ("Galmelio_Extension_Transact_ItemGroups_App_ItemGroups_CreateForm", "galmeliotransact_itemgroups", "itemgroupid", groups) })
            {
                await AddFormAsync(form, table, pk);
                await SqlAsync("update unibase_forms set forminstalledappid = @a where uniquename = @f", ("a", app), ("f", form));
            }
            await AddFormAsync("Galmelio_Extension_Transact_HSN_App_HSN_CreateForm", "galmeliotransact_hsns", "hsnid");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The LOB's short code is the tag; the product name checked below is built from it.
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode) values ('Coupons', @t) returning lobid", ("t", tag));

            // ok: false, since this call is expected to fail.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.CouponItemPreAction, new { defaultPKValue = 0,
                requestObject = new { itemid = 0, itemname = "Coupon 100", lobid = lob.ToString(), inventorytypeid = "5", accountid = "0" } }, ok: false);

            Assert.Equal("No Series Found", (string)result["Message"]);
            // No product "Coupons_<tag>" was left behind by the failed call.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_products where productname = @n", ("n", "Coupons_" + tag)));
        }
            [Fact]
        public async Task Item_group_forms_flag_the_group_a_child_names_and_keep_the_group_as_a_tag_group()
        {
            var name = "Pipes " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var guid = Guid.NewGuid().ToString();
            // tariffgroupid 0 makes this a top-level group; its versionguid later reappears as the
            // tag group's remoteid.
            long parent = await IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tariffgroupid, versionguid, tenantid) values (@n, 0, @g, 1) returning itemgroupid", ("n", name), ("g", guid));
            // The child names the parent in tariffgroupid.
            long child = await IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tariffgroupid, tenantid) values ('Fittings', @p, 1) returning itemgroupid", ("p", parent));

            // The post action runs on the child, with the parent id sent as text.
            var flagged = await _host.PostAsync("/form/Galmelio.Transact.Providers.Inventory.ActionProviders.ItemGroupPostActionProvider",
                new { defaultPKValue = child, requestObject = new { RequestObj = new { tariffgroupid = parent.ToString() } } });
            Assert.Equal("Success", (string)flagged["Message"]);
            // The parent is flagged haschild true, last updated by 7.
            Assert.Equal("true|7", (string)await SqlAsync("select haschild || '|' || lastupdatedby from galmeliotransact_itemgroups where itemgroupid = @p", ("p", parent)));

            // The item group is kept as a tag group (the platform's tag group form), found again by the item group's versionguid.
            await AddFormAsync("Unibase_Platform_Cmn_TagGroup_App_TagGroupForm", "unibasecmn_taggroups", "taggroupid");
            const string tagPost = "/form/Galmelio.Transact.Providers.Inventory.ActionProviders.ItemGroupTagPostActionProvider";
            // Saves the parent as a tag group with short code PF.
            Assert.Equal("Success", (string)(await _host.PostAsync(tagPost, new { defaultPKValue = parent, requestObject = new { RequestObj = new { itemgroupname = name, shortcode = "PF" } } }))["Message"]);
            // The tag group is found by the parent's versionguid as remoteid, together with the
            // group name and code.
            long tagGroup = await IdAsync("select taggroupid from unibasecmn_taggroups where remoteid = @g and groupname = @n and shortcode = 'PF'", ("g", guid), ("n", name));
            await _host.PostAsync(tagPost, new { defaultPKValue = parent, requestObject = new { RequestObj = new { itemgroupname = name + " & Fittings", shortcode = "PFF" } } });
            // There is still one tag group for the remoteid: the same id, now with the new name
            // and code.
            Assert.Equal($"{tagGroup}|{name} & Fittings|PFF", (string)await SqlAsync("select string_agg(taggroupid || '|' || groupname || '|' || shortcode, ',') from unibasecmn_taggroups where remoteid = @g", ("g", guid)));
        }

        [Fact]
        public async Task SerialNoStageChange_scraps_an_item_serial_and_moves_its_unredeemed_coupons_to_the_coupon_apps_scrapped_stage()
        {
            var s = await NewItemsAsync();
            long serials = await AppAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "galmeliotransact_stocks", "stockid");
            long coupons = await AppAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "galmeliopaybacks_coupons", "couponid");
            // A stage status of kind 20 named Scrapped, shared by both apps' new stages.
            long status = await StageStatusAsync(20, "Scrapped");
            // The serial numbers app's Scrapped stage, posted below as the new stage.
            long scrapped = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Scrapped', @s, 1) returning stageid", ("a", serials), ("s", status));
            // The coupons app gets a Scrapped stage only if it has none with that status name.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Scrapped', @s, 1 where not exists " +
                "(select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.stagestatusname = 'Scrapped')", ("a", coupons), ("s", status));
            var guid = Guid.NewGuid().ToString();
            // An item serial (type 1, status 1, no parent) with a versionguid, which the field
            // event posts to name it.
            long stock = await IdAsync("insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, currentparentid, currentwarehouseid, versionguid, statusid, tenantid) " +
                "values (@i, 1, @n, 1, 0, 31, @g, 1, 1) returning stockid", ("i", s.First), ("n", "SN" + s.Tag), ("g", guid));
            // An unredeemed coupon linked to the serial through refid1, in the coupons table.
            long coupon = await IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, refid1, stagename, tenantid) values (@n, @i, @s, 'UnRedeemed', 1) returning couponid", ("n", "CP" + s.Tag), ("i", s.First), ("s", stock));
            // Its copy in the active coupons table, under the same key.
            await SqlAsync("insert into galmeliopaybacks_coupons_active (couponid, couponno, itemid, refid1, stagename, tenantid) values (@c, @n, @i, @s, 'UnRedeemed', 1)", ("c", coupon), ("n", "CP" + s.Tag), ("i", s.First), ("s", stock));

            // A field change event that moves the stock named by versionguid from the Draft stage
            // to the Scrapped one.
            var moved = await _host.PostAsync("/field/Galmelio.Transact.Inventory.ActionProviders.SerialNoStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = s.Stage, newId = scrapped });

            Assert.Equal("Success", (string)moved["Message"]);
            // The stock now sits at a kind-20 stage.
            Assert.Equal(20, Convert.ToInt32(await KindOfStockStageAsync(stock)));
            // {0} takes the table name, so both coupon tables are checked with one query.
            const string couponStage = "select c.stagename || '|' || ss.stagestatusname from {0} c join unibase_stages st on st.stageid = c.stageid join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where c.refid1 = @s";
            foreach (var table in new[] { "galmeliopaybacks_coupons", "galmeliopaybacks_coupons_active" })
                Assert.Equal("Scrapped|Scrapped", (string)await SqlAsync(string.Format(couponStage, table), ("s", stock)));
        }

        /// <summary>The DC and GRN forms (each saves its lines through the DC lines' form action), their apps' stage (kind 4) and series.</summary>
        private static async Task ChallanFormsAsync()
        {
            // The DC app and the GRN app, each with its create form and series prefix.
            foreach (var (app, form, prefix) in new[] { ("Galmelio_Extension_Transact_DC_App_DC", "Galmelio_Extension_Transact_Dc_App_Dc_CreateForm", "DC"), ("Galmelio_Extension_Transact_GRN_App_GRN", "Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm", "GRN") })
            {
                long id = await AppAsync(app, "galmeliotransact_dcs", "dcid");
                // Each app gets a kind-4 stage.
                await EnsureStageAsync(id, 4);
                // A series whose prefix is the given prefix plus a hyphen, added only when the app
                // has none.
                await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, statusid, tenantid) select @p, @p || '-', 1, 4, @a, 1, 1 where not exists (select 1 from unibase_series where installedappid = @a)", ("p", prefix), ("a", id));
                // The form, created once, on the challans table and tied to the app.
                await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid) select @f, 'galmeliotransact_dcs', 'dcid', @a where not exists (select 1 from unibase_forms where uniquename = @f)", ("f", form), ("a", id));
                // Attaches the DcItems action to the form, once.
                await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) select 'DcItems', 'Galmelio.Transact.Inventory.ActionProviders.DcItemActionProvider', formid from unibase_forms f " +
                    "where uniquename = @f and not exists (select 1 from unibase_formactions a where a.formid = f.formid and a.controllerclass = 'Galmelio.Transact.Inventory.ActionProviders.DcItemActionProvider')", ("f", form));
            }
        }

        [Fact]
        public async Task ItemRecStageChange_raises_a_DC_of_the_shortfall_and_a_GRN_of_the_excess_and_locks_the_reconciliation()
        {
            var s = await NewItemsAsync();
            // The branch where the reconciliation happens; its id doubles as an address id.
            var (branch, _) = await NewWarehouseAsync("R" + s.Tag);
            // DC and GRN forms, so the stage change can raise both kinds of challan.
            await ChallanFormsAsync();
            long recApp = await AppAsync("Galmelio_Extension_Transact_ItemReconciliation_App_ItemReconciliation", "galmeliotransact_itemsrecs", "itemrecid");
            // Draft (kind 1) and Reconciled (kind 3) stages of the reconciliation app.
            long draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @s, 1) returning stageid", ("a", recApp), ("s", await StageStatusAsync(1)));
            long reconciled = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Reconciled', @s, 1) returning stageid", ("a", recApp), ("s", await StageStatusAsync(3)));
            var guid = Guid.NewGuid().ToString();
            // The header starts at Draft, with the reference the raised challans take and the
            // versionguid the event posts.
            long rec = await IdAsync("insert into galmeliotransact_itemsrecs (stageid, lobid, branchid, refno, versionguid, tenantid) values (@st, @l, @b, @n, @g, 1) returning itemrecid",
                ("st", draft), ("l", s.Lob), ("b", branch), ("n", "REC-" + s.Tag), ("g", guid));
            // 10 of the first item on the books, 8 counted; 5 of the second, 6 counted.
            await SqlAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, phydmgqty, price, isreconcil, dcitemid) values (@r, @i, 10, 8, 0, 120, true, 0), (@r, @j, 5, 6, 0, 200, true, 0)",
                ("r", rec), ("i", s.First), ("j", s.Second));

            // Moves the header from Draft to Reconciled.
            var moved = await _host.PostAsync("/field/Galmelio.Transact.Inventory.ActionProviders.ItemRecStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = draft, newId = reconciled });

            // The first item's 10 on the books against 8 counted gives an outward challan of 2.
            // The second's 5 against 6 gives an inward one of 1. Each detail's dcitemid and dcid
            // name the line and challan, which carry the reconciliation's reference.
            Assert.Equal("Success", (string)moved["Message"]);
            // Each reconciliation line points at the challan line that settles it.
            Assert.Equal($"{s.First}:2:out 2.0000,{s.Second}:1:in 1.0000", (string)await SqlAsync(
                "select string_agg(d.itemid || ':' || c.dctypeid || ':' || case when c.dctypeid = 2 then 'out ' || i.out_quantity else 'in ' || i.in_quantity end, ',' order by d.itemid) " +
                "from galmeliotransact_itemsrecsdetails d join galmeliotransact_dcitems i on i.dcitemid = d.dcitemid join galmeliotransact_dcs c on c.dcid = i.dcid and c.dcid = d.dcid where d.itemrecid = @r and c.refno = @n",
                ("r", rec), ("n", "REC-" + s.Tag)));
            // The reconciliation is locked after posting.
            Assert.True((bool)await SqlAsync("select issystemlock from galmeliotransact_itemsrecs where itemrecid = @r", ("r", rec)));

            // -4 on the books and 4 counted: the GRN takes in the whole difference, 8, so the stock comes to the count.
            var negative = Guid.NewGuid().ToString();
            // A second reconciliation, with its own reference and versionguid.
            long rec2 = await IdAsync("insert into galmeliotransact_itemsrecs (stageid, lobid, branchid, refno, versionguid, tenantid) values (@st, @l, @b, @n, @g, 1) returning itemrecid",
                ("st", draft), ("l", s.Lob), ("b", branch), ("n", "RECN-" + s.Tag), ("g", negative));
            await SqlAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, phydmgqty, price, isreconcil, dcitemid) values (@r, @i, -4, 4, 0, 120, true, 0)", ("r", rec2), ("i", s.First));
            Assert.Equal("Success", (string)(await _host.PostAsync("/field/Galmelio.Transact.Inventory.ActionProviders.ItemRecStageChangeActionProvider?event=changed", new { versionguid = negative, oldId = draft, newId = reconciled }))["Message"]);
            // Under the new reference there is one inward line of 8, i.e. 4 − (−4), and no outward
            // challan.
            Assert.Equal("1:8.0000", (string)await SqlAsync("select string_agg(c.dctypeid || ':' || i.in_quantity, ',') from galmeliotransact_dcitems i join galmeliotransact_dcs c on c.dcid = i.dcid where c.refno = @n",
                ("n", "RECN-" + s.Tag)));
        }

        [Fact]
        public async Task DcItems_form_saves_the_lines_of_a_challan_from_an_active_branch_and_refuses_an_inactive_one()
        {
            var s = await NewItemsAsync();
            var (branch, _) = await NewWarehouseAsync("A" + s.Tag);
            var guid = Guid.NewGuid().ToString();
            // An outward challan dated the same day as the posted document.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, shipfromaddressid, billfromaddressid, dcdate, orderid, versionguid, tenantid) " +
                "values ('DC', 2, @st, @se, @l, @b, @b, '2024-04-10', 0, @g, 1) returning dcid", ("st", s.Stage), ("se", s.Series), ("l", s.Lob), ("b", branch), ("g", guid));
            // Two lines as JSON text: two of the first item and one of the second, all delivered.
            var lines = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { ItemId = s.First, Quantity = 2m, DeliveredQty = 2m }, new { ItemId = s.Second, Quantity = 1m, DeliveredQty = 1m } });
            // Builds the whole request (document parameters plus lines) on every call, so it can
            // be posted again after the branch is deactivated.
            object Posted() => new
            {
                defaultPKValue = dc,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_dcs", PrimaryKeyColumn = "dcid", Parameters = new {
                        __IsNewEntity = false, dcid = dc, dctypeid = 2, shipfromaddressid = branch, billfromaddressid = branch, shiptoaddressid = 0, billtoaddressid = 0,
                        lobid = s.Lob, installedappid = 0, istransfer = false, versionguid = guid, dcdate = "2024-04-10" } } },
                    RequestObj = new { DcItem = lines }
                }
            };
            const string form = "/form/Galmelio.Transact.Inventory.ActionProviders.DcItemActionProvider";

            // The message here is lower-case "success".
            Assert.Equal("success", (string)(await _host.PostAsync(form, Posted()))["Message"]);
            // Both lines are saved with their out_quantity and creator 7.
            Assert.Equal($"{s.First}:2.0000:7,{s.Second}:1.0000:7", (string)await SqlAsync(
                "select string_agg(itemid || ':' || out_quantity || ':' || createdby, ',' order by itemid) from galmeliotransact_dcitems where dcid = @d", ("d", dc)));

            // Lines posted without the challan's document (it is read from the store) take the line the user removed off the challan.
            long removed = await IdAsync("select dcitemid from galmeliotransact_dcitems where dcid = @d and itemid = @i", ("d", dc), ("i", s.Second));
            // No document parameters; one entry with ItemId 0 carries only the ids to delete.
            var linesOnly = new { defaultPKValue = dc, requestObject = new { DocParameters = new object[0],
                RequestObj = new { DcItem = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { DcId = dc, ItemId = 0L, DeleteDcItems = new[] { removed } } }) } } };
            Assert.Equal("success", (string)(await _host.PostAsync(form, linesOnly))["Message"]);
            // Only the first item's line remains.
            Assert.Equal($"{s.First}", (string)await SqlAsync("select string_agg(itemid::text, ',') from galmeliotransact_dcitems where dcid = @d", ("d", dc)));

            await SqlAsync("update galmeliocrm_branches set isactive = 0 where branchid = @b", ("b", branch));
            // The same full request is now refused with a message about the bill-from address; ok:
            // false since the call fails.
            Assert.Equal("BillFrom Address is In-Active", (string)(await _host.PostAsync(form, Posted(), ok: false))["Message"]);
        }

        [Fact]
        public async Task A_challan_saved_again_through_its_form_gives_the_lines_action_the_row_as_stored_and_keeps_its_lines_as_posted()
        {
            var s = await NewItemsAsync();
            // The branch serves as all four addresses.
            var (branch, _) = await NewWarehouseAsync("F" + s.Tag);
            // DC and GRN forms with the lines action attached.
            await ChallanFormsAsync();
            const string path = "/forms/Galmelio_Extension_Transact_Dc_App_Dc_CreateForm/save";
            // The DC form's app, sent as the challan's installedappid.
            long app = await IdAsync("select forminstalledappid from unibase_forms where uniquename = 'Galmelio_Extension_Transact_Dc_App_Dc_CreateForm'");
            // Builds the form body; DcItem holds the lines as JSON text.
            object Challan(long dc, params object[] lines) => new { dcid = dc, dctypeid = 2, installedappid = app, seriesid = s.Series, lobid = s.Lob, shipfromaddressid = branch, billfromaddressid = branch, shiptoaddressid = branch, billtoaddressid = branch,
                istransfer = false, orderid = 0, DcItem = Newtonsoft.Json.JsonConvert.SerializeObject(lines) };

            // Id 0 saves a new challan, and the answer is its id.
            long dc = (long)(await _host.PostAsync(path, Challan(0, new { ItemId = s.First, Quantity = 1m, DeliveredQty = 1m })))["Result"];
            long line = await IdAsync("select dcitemid from galmeliotransact_dcitems where dcid = @d", ("d", dc));
            // Saved again, its line changed and a second added: the lines' action reads the row's versionguid from the document.
            var again = await _host.PostAsync(path, Challan(dc, new { DcItemId = line, ItemId = s.First, Quantity = 3m, DeliveredQty = 3m }, new { ItemId = s.Second, Quantity = 1m, DeliveredQty = 1m }));

            // The second save keeps the same challan id.
            Assert.Equal(dc, (long)again["Result"]);
            // The line named by DcItemId is updated to 3 ordered and 3 delivered, and the second
            // item is added with 1, rather than the first line being duplicated.
            Assert.Equal($"{s.First}:3.0000:3.0000,{s.Second}:1.0000:1.0000", (string)await SqlAsync(
                "select string_agg(itemid || ':' || out_quantity || ':' || out_deliveredqty, ',' order by itemid) from galmeliotransact_dcitems where dcid = @d", ("d", dc)));
        }
    }
}
