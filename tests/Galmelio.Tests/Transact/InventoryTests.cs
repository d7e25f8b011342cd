/*
 * Drives inventory and challan endpoints of the host over HTTP, then checks what they did by
 * querying the shared database directly. Each test seeds rows with the fixture's SqlAsync and
 * IdAsync helpers, calls one action or select route, and asserts both the JSON reply and the
 * stored rows. The scheduler test builds its invoice form, ledgers and sales orders with helpers
 * from the tax, invoice, accounting and order-job tests. Its last step deletes the form action it
 * added, because the other tests in the "host" collection share the same database and form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory through the host.</summary>
    [Collection("host")]
    public class InventoryTests
    {
        /// <summary>
        /// The shared host fixture, passed in by xUnit for the "host" collection; every HTTP call
        /// in these tests goes through it.
        /// </summary>
        private readonly HostFixture _host;

        public InventoryTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The scheduler is run three times over one date window: with the flow's action type 1 it
        /// invoices nothing, after switching to 0 it invoices both challans, and a further run adds
        /// no invoice or challan.
        /// </summary>
        [Fact]
        public async Task SchedulerSaveInvoice_invoices_each_challan_of_the_scheduled_flow_once_through_the_sales_invoice_form()
        {
            // The sales invoice app and its form (the invoice a journal, with the invoice line post-action); the Sales journal type;
            // an 18% tax group to its tax ledger, and the sales ledger of its tax account settings; a user of a branch.
            long invoiceApp = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            // Gives the invoice app a Draft stage at index 1, using the stage status id returned
            // by StageStatusAsync(1).
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, statusid, tenantid) values (@a, 'Draft', 1, @s, 1, 1)", ("a", invoiceApp), ("s", await StageStatusAsync(1)));
            // Only the tax group id is kept; the other two tuple members are discarded.
            var (taxGroup, _, _) = await TaxesTests.TaxGroupAsync();
            // formId is kept so the form's actions can be deleted at the end, and taxLedger is the
            // ledger the tax credit is later expected on.
            var (formId, taxLedger) = await InvoicesTests.SalesInvoiceFormAsync(invoiceApp, taxGroup);
            // min() picks a single id even if several journal types share this system name.
            long journalType = await IdAsync("select min(journaltypeid) from galmeliotransact_journaltypes where systemname = 'Galmelio_Sales_Transact_Transact_Sample_Sales'");
            // The ledger expected to take the 1150 net credit of each invoice.
            long sales = await AccountingTests.NewLedgerAsync("Sales");
            // A bare posting rule; only its id is used, in the tax account settings.
            long rule = await IdAsync("insert into galmeliotransact_ledgerpostingrules (statusid, tenantid) values (1, 1) returning ledgerpostingruleid");
            // No branch row is inserted; the fresh id is used as the user's default branch and as
            // the branch of the tax account settings.
            long branch = NewId();
            // This contact is sent as the user on every scheduler call.
            long user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values ('Biller', @b, 1) returning contactid", ("b", branch));
            // The DC app's invoice-on-page-load flow for a challan type of its own, not the scheduled one (action type 1) at first.
            await SqlAsync("insert into unibase_installedapps (uniquename, statusid, tenantid) select 'Galmelio_Extension_Transact_DC_App_DC', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_DC_App_DC')");
            // The insert above runs only when no row has this unique name, so limit 1 reads
            // whichever row exists.
            long app = await IdAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_DC_App_DC' limit 1");
            // A fresh challan type for this test, narrowed to int for the dctypeid parameter.
            int type = (int)NewId();
            // Clears any flows other runs left on the DC app, so this type's flow is the only one
            // for the app.
            await SqlAsync("delete from galmeliotransact_dctypeflows where installedappid = @a", ("a", app));
            await SqlAsync("insert into galmeliotransact_dctypeflows (dctypeid, installedappid, flowactionid, actiontype, statusid, tenantid) values (@t, @a, 1, 1, 1, 1)", ("t", type), ("a", app));
            // The same approved stage is given to the orders and to the challans.
            long approved = await StageAsync(3, "Approved");

            // A challan of that type of an approved sales order (Widget 4 x 250, Gadget 2 x 75 under the tax group), with the settings of the order's
            // line of business its invoice reads: "DC First" (the challan is there), the invoice series and the tax group's sales account.
            async Task<(long Dc, OrderJobsTests.Sale Sale, long Party)> ChallanAsync()
            {
                // Each call creates its own sale, so the two challans have separate orders, lines
                // of business, series and organizations.
                var s = await OrderJobsTests.NewSaleAsync();
                await SqlAsync("update galmeliotransact_orders set stageid = @st where orderid = @o", ("st", approved), ("o", s.Order));
                // Widget 4 x 250 = 1000 with 180 tax and Gadget 2 x 75 = 150 with 27 tax, both
                // 18%; these give the 1150, 207 and 1357 asserted later.
                await SqlAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, unitprice, rowtotal, taxtotal, taxgroupid, tenantid) values (@o, @w, 4, 250, 1000, 180, @g, 1), (@o, @d, 2, 75, 150, 27, @g, 1)",
                    ("o", s.Order), ("w", s.Widget), ("d", s.Gadget), ("g", taxGroup));
                // One payment term line with a due rate of 100.
                await SqlAsync("insert into galmeliotransact_paymenttermitems (paymenttermid, description, duetypeid, duerate, tenantid) values (@t, 'Full', 1, 100, 1)", ("t", s.Term));
                await SqlAsync("insert into galmeliotransact_branchsettings (settingname, settingvalue, lobid, branchids, tenantid) values ('Galmelio_Extension_Transact_Orders_Setting_SalesOrder', 'DC First', @l, '0', 1)", ("l", s.Lob));
                // Links the sale's line of business, branch and series to the invoice app, marked
                // active.
                await SqlAsync("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, installedappid, appisactive, tenantid) values (@l, @b, @s, @a, 1, 1)", ("l", s.Lob), ("b", s.Branch), ("s", s.Series), ("a", invoiceApp));
                // Unlike the series setting, this uses the user's branch rather than the sale's.
                await SqlAsync("insert into galmeliotransact_taxaccountsettings (lobid, taxgroupid, journaltypeid, branchid, ledgerid, ledgerpostingruleid, tenantid) values (@l, @g, @j, @b, @s, @r, 1)",
                    ("l", s.Lob), ("g", taxGroup), ("j", journalType), ("b", branch), ("s", sales), ("r", rule));
                // The challan date lies inside the scheduler's from and to dates.
                long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, orderid, organizationid, dcdate, tenantid) values ('DC', @t, @st, @se, @l, @o, @org, '2026-12-05', 1) returning dcid",
                    ("t", type), ("st", approved), ("se", s.Series), ("l", s.Lob), ("o", s.Order), ("org", s.Org));
                // The customer's account, named in its contact details.
                long party = await AccountingTests.NewLedgerAsync("Acme Traders", s.Org);
                // Ties the organization to its own ledger; the debit line asserted later is on
                // this ledger.
                await SqlAsync("insert into galmeliotransact_contactdetails (contactid, ledgerid, tenantid) values (@o, @l, 1)", ("o", s.Org), ("l", party));
                return (dc, s, party);
            }
            // The array initializer awaits the two calls in order, so challans[0] is created
            // first; the Result comparison below relies on that order.
            var challans = new[] { await ChallanAsync(), await ChallanAsync() };
            // The dates day first, as the host's culture writes them: 1 to 5 December, the challans' day the last.
            const string path = "/action/galmelio/transact/dc/schedulersaveinvoice?fromdate=01/12/2026&todate=05/12/2026";

            // The flow still has action type 1, so this run invoices nothing.
            var none = await _host.PostAsync(path, user: user);
            Assert.Equal("0 Auto Invoice Completed", (string)none["Message"]);
            Assert.Empty((JArray)none["Result"]);

            // Setting action type 0 on this challan type lets the next run invoice its challans.
            await SqlAsync("update galmeliotransact_dctypeflows set actiontype = 0 where dctypeid = @t", ("t", type));
            var done = await _host.PostAsync(path, user: user);
            // Compares the whole sequence: Result holds the challan ids as strings, in creation
            // order.
            Assert.Equal(challans.Select(c => c.Dc.ToString()), done["Result"].Select(d => (string)d));
            foreach (var (dc, s, party) in challans)
            {
                // Its invoice, linked to it: the party debited 1150 + 18% tax, the sales and tax ledgers credited, the order's lines, its own allocation.
                long invoice = (long)(await _host.GetAsync($"/select/galmelio/transact/invoices/getinvoicebydc?dcid={dc}"))["Result"]["InvoiceId"];
                // Entries in id order: party debit 1357 (1150 + 207), sales credit 1150 (1000 +
                // 150), tax credit 207 (180 + 27).
                Assert.Equal($"{party}:1357.00:0.00,{sales}:0.00:1150.00,{taxLedger}:0.00:207.00", await SqlAsync("select string_agg(ledgerid || ':' || debit::numeric(18,2) || ':' || credit::numeric(18,2), ',' order by journalentryid) from galmeliotransact_journalentries where journalid = @i", ("i", invoice)));
                // Invoice items share their ids with journal items, hence the join on
                // invoiceitemid = journalitemid; one row per order line in entry order.
                Assert.Equal($"{s.Widget}:4:1000.00,{s.Gadget}:2:150.00", await SqlAsync("select string_agg(ji.itemid || ':' || ji.quantity::int || ':' || ji.rowtotal::numeric(18,2), ',' order by ji.journalitemid) from galmeliotransact_journalitems ji " +
                    "join galmeliotransact_invoiceitems ii on ii.invoiceitemid = ji.journalitemid join galmeliotransact_journalentries je on je.journalentryid = ji.journalentryid where je.journalid = @i", ("i", invoice)));
                // Exactly one allocation, of type 1, on the party ledger for the full 1357.
                Assert.Equal($"1:{party}:1357.00", await SqlAsync("select string_agg(alloctypeid || ':' || ledgerid || ':' || debit::numeric(18,2), ',') from galmeliotransact_journalallocs where journalid = @i", ("i", invoice)));
            }

            // No challan made for the orders ("DC First"); run again, nothing new: each challan has its invoice.
            await _host.PostAsync(path, user: user);
            // Counts across both orders: "2:2" means one invoice and one challan per order after
            // the third run.
            Assert.Equal("2:2", await SqlAsync("select (select count(*) from galmeliotransact_invoices where orderid = any(@o)) || ':' || (select count(*) from galmeliotransact_dcs where orderid = any(@o))", ("o", challans.Select(c => c.Sale.Order).ToArray())));
            // The form's action taken off again: the other tests save through this form without it.
            await SqlAsync("delete from unibase_formactions where formid = @f", ("f", formId));
        }

        /// <summary>
        /// Two groups are inserted and the second one is requested, so a reply holding the first
        /// row would fail.
        /// </summary>
        [Fact]
        public async Task GetItemGroup_gives_the_group_of_the_id()
        {
            // An extra group whose id is not requested.
            await HostFixture.IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tenantid) values ('Spares', 1) returning itemgroupid");
            long second = await HostFixture.IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tenantid) values ('Tyres', 1) returning itemgroupid");

            var resp = await _host.GetAsync($"/select/galmelio/transact/items/getitemgroup?itemgroupid={second}");

            Assert.Equal(second, (long)resp["Result"]["ItemGroupId"]);
            Assert.Equal("Tyres", (string)resp["Result"]["ItemGroupName"]);
        }

        /// <summary>
        /// Two detail lines of the same reconciliation and item are seeded; only the one posted may
        /// be flagged.
        /// </summary>
        [Fact]
        public async Task UpdateIsReconcil_marks_only_that_detail_line_as_reconciled_by_the_user()
        {
            long item = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname) values ('Reconciled item') returning itemid");
            long rec = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecs (tenantid) values (1) returning itemrecid");
            // Both lines are created by 7; the last assertion expects lastupdatedby to read 7
            // after the call, which sends no user.
            long line = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, createdby) values (@r, @i, 5, 4, 7) returning itemrecdetailid", ("r", rec), ("i", item));
            long other = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, createdby) values (@r, @i, 3, 3, 7) returning itemrecdetailid", ("r", rec), ("i", item));

            var resp = await _host.PostAsync($"/action/galmelio/transact/itemrecon/updateisreconcil?ItemRecDetailId={line}");
            Assert.Equal("Reconciled", (string)resp["Message"]);

            // itemid=0 is passed, and a count of 2 shows both lines of the reconciliation come
            // back.
            var details = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/GetItemRecDetails?itemrecid={rec}&itemid=0"))["Result"];
            Assert.Equal(2, details.Count);
            Assert.True((bool)details.Single(d => (long)d["ItemRecDetailId"] == line)["IsReconcil"]);
            Assert.False((bool)details.Single(d => (long)d["ItemRecDetailId"] == other)["IsReconcil"]);
            // IdAsync is used here only to read back a single numeric column.
            Assert.Equal(7L, await HostFixture.IdAsync("select lastupdatedby from galmeliotransact_itemsrecsdetails where itemrecdetailid = @l", ("l", line)));
        }
        /// <summary>
        /// An app named 'salesorder' with a POS_SALE stage is seeded, order 822 is left without a
        /// stage, and the call must set that stage on it.
        /// </summary>
        [Fact]
        public async Task ChangeItemsStage_moves_the_sales_order_record_to_the_POS_SALE_stage_of_its_app()
        {
            // Inserted only when absent, so appId is read back below instead of assumed to be
            // 9100.
            await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, appid, tablename, primarykeycolumn, statusid, tenantid) select 'salesorder', 9100, 'galmeliotransact_orders', 'orderid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'salesorder')");
            long appId = await HostFixture.IdAsync("select appid from unibase_installedapps where uniquename = 'salesorder' limit 1");
            long stage = await HostFixture.IdAsync("insert into unibase_stages (appid, uniquename, stagename, tenantid) values (@a, 'POS_SALE', 'POS Sale', 1) returning stageid", ("a", appId));
            // The upsert resets order 822 to a null stage even if an earlier run already moved it.
            await HostFixture.SqlAsync("insert into galmeliotransact_orders (orderid, stageid) values (822, null) on conflict (orderid) do update set stageid = null");

            // No parameters are sent; the endpoint finds the order on its own.
            var resp = await _host.PostAsync("/action/galmelio/transact/items/itemsstage");

            // Checks only that the status is not "Error", then verifies the stored stage.
            Assert.NotEqual("Error", (string)resp["Status"]);
            Assert.Equal(stage, await HostFixture.IdAsync("select stageid from galmeliotransact_orders where orderid = 822"));
        }
    }
}
