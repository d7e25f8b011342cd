/*
 * Calls the inventory select and action endpoints of the host against rows seeded directly by SQL,
 * and checks the JSON Result or Message each returns. ItemsAsync builds a fresh product, two
 * items, an open stage and a new branch id for each test, with a random tag so serial numbers and
 * SKUs stay apart from other tests' rows. ChallanLineAsync adds inward or outward challan lines
 * whose delivered and damaged quantities feed stock figures. registerstock posts create serial
 * stock rows, and StockIdAsync reads their ids back so contents can point at their box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory through the host: serial scans at a branch and in transit (stock saved by registerstock),
    /// a kit's BoM lines, an item's stock in packs and pieces for a reconciliation, and a reconciliation moved to its reconciled stage.</summary>
    [Collection("host")]
    public class InventoryScanTests
    {
        private readonly HostFixture _host;

        public InventoryScanTests(HostFixture host) { _host = host; }

        /// <summary>Two items (packs of 10 pieces of 1) of a product with its unit, HSN and line of business, an open stage, and a new branch;
        /// a tag for the serial numbers.</summary>
        private static async Task<(string Tag, long Item, long Other, long Lob, long Stage, long Branch)> ItemsAsync()
        {
            // Ten hex characters of a new GUID form the tag; it prefixes every serial number and
            // SKU, so lookups by serialno or sku find only this test's rows.
            var tag = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values (@n) returning lobid", ("n", "Lob " + tag));
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('7306') returning hsnid");
            long product = await IdAsync("insert into galmeliotransact_products (productname, lobid, hsnid, unitid) values ('Pipes', @l, @h, @u) returning productid", ("l", lob), ("h", hsn), ("u", unit));
            // Both items share this text: packcount 10 and packsize 1 give packs of 10 pieces,
            // which the availability test relies on when it splits stock.
            const string item = "insert into galmeliotransact_items (itemname, sku, size, packcount, packsize, productid, isactive, statusid, tenantid) values (@n, @s, '1in', 10, 1, @p, 1, 1, 1) returning itemid";
            long first = await IdAsync(item, ("n", "Steel Pipe"), ("s", "SP-" + tag), ("p", product));
            long second = await IdAsync(item, ("n", "Brass Valve"), ("s", "BV-" + tag), ("p", product));
            // The branch is only a fresh id with no row behind it; the reconciliation test is the
            // only one that later inserts an address row under it.
            return (tag, first, second, lob, await StageAsync(2), NewId());
        }

        /// <summary>A challan of that type (1 inward to the branch, 2 outward from it) dated today, with a line of the item delivered and damaged.</summary>
        private static async Task<long> ChallanLineAsync((string Tag, long Item, long Other, long Lob, long Stage, long Branch) s, int type, decimal delivered, decimal damaged)
        {
            // Type 1 ships to the branch and type 2 ships from it, with the other address set to
            // 0, so inward and outward movements come from separate challans.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, lobid, shiptoaddressid, shipfromaddressid, dcdate, tenantid) values ('DC', @t, @st, @l, @to, @fr, now(), 1) returning dcid",
                ("t", type), ("st", s.Stage), ("l", s.Lob), ("to", type == 1 ? s.Branch : 0L), ("fr", type == 2 ? s.Branch : 0L));
            // The challan type picks the in_ or out_ column prefix; a type 1 line fills
            // in_quantity, in_deliveredqty and in_damagedqty, with quantity and delivered given
            // the same value.
            string side = type == 1 ? "in" : "out";
            return await IdAsync($"insert into galmeliotransact_dcitems (dcid, itemid, {side}_quantity, {side}_deliveredqty, {side}_damagedqty, orderitemid, mrpid) values (@d, @i, @q, @q, @g, 0, 0) returning dcitemid",
                ("d", dc), ("i", s.Item), ("q", delivered), ("g", damaged));
        }

        /// <summary>
        /// Looks a stock row up by serial number alone, so it relies on the tag keeping serials
        /// unique across tests.
        /// </summary>
        private static Task<long> StockIdAsync(string serialNo) => IdAsync("select stockid from galmeliotransact_stocks where serialno = @n", ("n", serialNo));

        [Fact]
        public async Task Serial_scans_at_a_branch_find_an_active_or_inactive_serial_and_an_allocated_box_with_its_allocated_contents()
        {
            var s = await ItemsAsync();
            var (active, inactive, box) = (s.Tag + "ACT", s.Tag + "VAL", s.Tag + "BOX");
            await _host.PostAsync("/action/galmelio/transact/dc/registerstock", new[]
            {
                new { ItemId = s.Item, SerialNo = active, CurrentWarehouseId = s.Branch, StockStatusId = 1, StockTypeId = 1 },
                new { ItemId = s.Item, SerialNo = inactive, CurrentWarehouseId = s.Branch, StockStatusId = 7, StockTypeId = 1 },
                new { ItemId = s.Item, SerialNo = box, CurrentWarehouseId = s.Branch, StockStatusId = 5, StockTypeId = 2 }
            });
            // The box has to be registered before its contents, since the children carry its stock
            // id as CurrentParentId.
            long boxId = await StockIdAsync(box);
            // C1 and C2 both sit in the box, but only C1 shares the box's status 5; the
            // parent-name scan below expects the box and C1 and leaves C2 out.
            await _host.PostAsync("/action/galmelio/transact/dc/registerstock", new[]
            {
                new { ItemId = s.Item, SerialNo = s.Tag + "C1", CurrentWarehouseId = s.Branch, StockStatusId = 5, StockTypeId = 1, CurrentParentId = boxId, CurrentParentName = box },
                new { ItemId = s.Item, SerialNo = s.Tag + "C2", CurrentWarehouseId = s.Branch, StockStatusId = 1, StockTypeId = 1, CurrentParentId = boxId, CurrentParentName = box }
            });
            // Local helper that builds the scan URL with this test's item and branch, so each
            // assertion varies only the method and the serial.
            string Scan(string method, string serialNo) => $"/select/galmelio/transact/dcs/{method}?itemid={s.Item}&branchid={s.Branch}&serialno={serialNo}";

            Assert.Equal(await StockIdAsync(active), (long)(await _host.GetAsync(Scan("getactiveserialnobyitemidandbranchid", active)))["Result"]["StockId"]);
            // The inactive serial is not returned by the active lookup; the endpoint answers with
            // a message asking for validation instead.
            Assert.Equal("Please Validate First", (string)(await _host.GetAsync(Scan("getactiveserialnobyitemidandbranchid", inactive)))["Message"]);
            Assert.Equal(7, (int)(await _host.GetAsync(Scan("getinactiveserialnobyitemidandbranchid", inactive)))["Result"]["StockStatusId"]);
            Assert.Equal(new[] { box, s.Tag + "C1" }, ((JArray)(await _host.GetAsync(Scan("getitemserialnosbyparentname", box)))["Result"]).Select(x => (string)x["SerialNo"]));
            // Scanning the loose active serial by parent name gives a message rather than a list.
            Assert.Equal("Please Scan Allocated Serial Number", (string)(await _host.GetAsync(Scan("getitemserialnosbyparentname", active)))["Message"]);
        }

        [Fact]
        public async Task Transfer_scans_give_a_box_in_transit_with_its_contents_and_a_lines_serials_box_first()
        {
            var s = await ItemsAsync();
            // An outward challan line (type 2) with 3 delivered and none damaged; its id ties the
            // stock registered below to this challan.
            long line = await ChallanLineAsync(s, 2, 3, 0);
            var (box, loose) = (s.Tag + "TRBOX", s.Tag + "TRL1");
            // Box and loose serial both get status 9 and the outward line's id, and the transfer
            // lookups below find them by these values.
            await _host.PostAsync("/action/galmelio/transact/dc/registerstock", new[]
            {
                new { ItemId = s.Item, SerialNo = box, CurrentWarehouseId = s.Branch, OutwardDCItemId = line, StockStatusId = 9, StockTypeId = 2 },
                new { ItemId = s.Item, SerialNo = loose, CurrentWarehouseId = s.Branch, OutwardDCItemId = line, StockStatusId = 9, StockTypeId = 1 }
            });
            // The child goes in a second post because its CurrentParentId is the box's stock id,
            // which can only be read after the first post.
            await _host.PostAsync("/action/galmelio/transact/dc/registerstock", new[]
            {
                new { ItemId = s.Item, SerialNo = s.Tag + "TRC1", CurrentWarehouseId = s.Branch, OutwardDCItemId = line, StockStatusId = 9, StockTypeId = 1, CurrentParentId = await StockIdAsync(box), CurrentParentName = box }
            });
            string Transfer(string serialNo) => $"/select/galmelio/transact/dcs/gettransferserialnobybranchid?serialno={serialNo}&branchid={s.Branch}&itemid={s.Item}";

            // Scanning the box for transfer returns the box followed by its child, and not the
            // loose serial on the same line.
            Assert.Equal(new[] { box, s.Tag + "TRC1" }, ((JArray)(await _host.GetAsync(Transfer(box)))["Result"]).Select(x => (string)x["SerialNo"]));
            Assert.Equal("Serial Number Not Found", (string)(await _host.GetAsync(Transfer(s.Tag + "NONE")))["Message"]);
            var onLine = (JArray)(await _host.GetAsync($"/select/galmelio/transact/dcs/gettransferedstocks?dcitemid={line}"))["Result"];
            // Everything on the challan line comes back box first, then its child, then the loose
            // serial registered alongside the box.
            Assert.Equal(new[] { box, s.Tag + "TRC1", loose }, onLine.Select(x => (string)x["SerialNo"]));
        }

        [Fact]
        public async Task GetItemBOMs_gives_a_kits_lines_that_are_not_deleted_with_their_child_items()
        {
            var s = await ItemsAsync();
            // The kit is a third item that copies the first item's product, so its lines reach the
            // same unit name Nos.
            long kit = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, statusid, tenantid) select 'Pipe Kit', @k, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("k", "KIT-" + s.Tag), ("i", s.Item));
            // The first row gives the first item quantity 2, not flexible, and the second gives
            // the other item quantity 1, flexible. The third repeats the first item with 5 but is
            // marked deleted, so only two lines are expected.
            await SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, quantity, isflexibleqty, isdeleted) values (@k, @a, 2, false, 0), (@k, @b, 1, true, 0), (@k, @a, 5, false, 1)", ("k", kit), ("a", s.Item), ("b", s.Other));

            var lines = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/GetItemBOMs?parentitemid={kit}"))["Result"];

            // Sorting by ItemBoMId follows insertion order, and the :0 format turns the quantity
            // into 2, so the first line reads SP-tag:2:False:Nos.
            Assert.Equal($"SP-{s.Tag}:2:False:Nos,BV-{s.Tag}:1:True:Nos", string.Join(",", lines.OrderBy(x => (long)x["ItemBoMId"])
                .Select(x => $"{x["ChildSKU"]}:{(decimal)x["Quantity"]:0}:{x["IsFlexibleQty"]}:{x["ChildUnitName"]}")));
        }

        [Fact]
        public async Task GetItemAvailability_Rec_splits_the_branchs_stock_and_damaged_stock_into_packs_and_pieces()
        {
            var s = await ItemsAsync();
            // Inward 45 delivered with 3 damaged, then outward 12 with 1 damaged, both at the same
            // branch.
            await ChallanLineAsync(s, 1, 45, 3);
            await ChallanLineAsync(s, 2, 12, 1);

            var availability = (await _host.GetAsync($"/select/galmelio/transact/items/getitemavailability_rec?ItemId={s.Item}&BranchId={s.Branch}"))["Result"];

            // Traced: 45 - 12 = 33 pieces, at 10 per pack, gives 3 packs and 3 pieces; damaged 3 -
            // 1 = 2 is under a pack, so 0 packs and 2 pieces.
            Assert.Equal((33m, 3, 3m, 2m, 0, 2m), ((decimal)availability["Quantity"], (int)availability["Packs"], (decimal)availability["Pieces"],
                (decimal)availability["AvailDamagedQty"], (int)availability["DmgPacks"], (decimal)availability["DmgPieces"]));
        }

        [Fact]
        public async Task UpdateItemReconcileStage_moves_the_reconciliation_to_its_apps_reconciled_stage_or_says_it_is_not_found()
        {
            var s = await ItemsAsync();
            // The app's id scopes both stages inserted next, so the move has to land in this app's
            // Reconciled stage.
            long app = await AppAsync("Galmelio_Extension_Transact_ItemReconciliation_App_ItemReconciliation", "galmeliotransact_itemsrecs");
            // The reconciliation starts in Draft with StageStatusAsync(1); the Reconciled stage
            // uses StageStatusAsync(3), which the final query expects to read back as refstatusid
            // 3.
            long draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(1)));
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Reconciled', @s, 1)", ("a", app), ("s", await StageStatusAsync(3)));
            // The reconciliation's branch id gets a matching contact address row.
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, addressname, aliasname) values (@b, 'HO', 'HO')", ("b", s.Branch));
            long rec = await IdAsync("insert into galmeliotransact_itemsrecs (refno, stageid, lobid, branchid, versionguid, tenantid) values (@n, @s, @l, @b, @g, 1) returning itemrecid",
                ("n", "REC-" + s.Tag), ("s", draft), ("l", s.Lob), ("b", s.Branch), ("g", Guid.NewGuid().ToString()));

            var moved = await _host.PostAsync($"/action/galmelio/transact/itemrecon/updateitemreconcilestage?reconcileid={rec}");
            // An id a million above the real one stands for one no reconciliation holds.
            var unknown = await _host.PostAsync($"/action/galmelio/transact/itemrecon/updateitemreconcilestage?reconcileid={rec + 1000000}", ok: false);

            Assert.Equal("Item Reconciliation Updated Successfully", (string)moved["Message"]);
            // The stage is checked through its app and status reference rather than by name, so
            // app:3 shows the reconciliation now sits in this app's stage with refstatusid 3.
            Assert.Equal($"{app}:3", (string)await SqlAsync("select s.installedappid || ':' || ss.refstatusid from galmeliotransact_itemsrecs r join unibase_stages s on s.stageid = r.stageid " +
                "join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where r.itemrecid = @r", ("r", rec)));
            Assert.Equal("Item Reconciliation Info not Found", (string)unknown["Message"]);
        }
    }
}
