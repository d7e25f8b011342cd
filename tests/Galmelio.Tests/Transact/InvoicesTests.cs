/*
 * Runs the host's invoice endpoints against rows each test writes straight into the database, then
 * checks both the JSON the host returns and the rows it leaves behind. The endpoints covered are
 * selects, actions, form pre- and post-actions, field stage-change providers and print providers.
 * InvoiceAsync builds a complete sales invoice: a journal, an invoice sharing its key, one entry,
 * one term and one 10 x 100 line. Most tests start from it and add rows or stage changes on top.
 * AppAsync and StageAsync find or create the installed app and its stages, while SalesFormAsync,
 * CreditNoteAsync and CostOfGoodsAsync wrap larger setups that several tests reuse. Every test
 * shares one fixture and database through the "host" collection, so each invoice gets a new
 * organization and number, and several tests delete the form actions or target providers they
 * register.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>014_GalmelioTransactInvoices jobs through the host, over invoices the tests insert (the invoice form is the platform's).</summary>
    [Collection("host")]
    public class InvoicesTests
    {
        /// <summary>
        /// The fixture xUnit hands in for the "host" collection. Every HTTP call goes through it,
        /// while the SQL helpers are reached statically through the using static import.
        /// </summary>
        private readonly HostFixture _host;

        public InvoicesTests(HostFixture host) { _host = host; }

        /// <summary>The installed app of the unique name (made once).</summary>
        private static Task<long> AppAsync(string uniqueName, string table) =>
            IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) select @u, @u, @t where not exists (select 1 from unibase_installedapps where uniquename = @u); " +
                    "select installedappid from unibase_installedapps where uniquename = @u order by installedappid limit 1", ("u", uniqueName), ("t", table));

        /// <summary>
        /// Inserts a new stage on every call and never reuses an existing one. The stage status id
        /// comes from StageStatusAsync for the ref status and name, and the index defaults to 1.
        /// Some tests pass negative indexes so their stage sorts ahead of the default-index stages
        /// other tests add to the same app.
        /// </summary>
        private static async Task<long> StageAsync(long app, string name, int refStatus, int index = 1)
        {
            long status = await StageStatusAsync(refStatus, name);
            // The stage is written with statusid 1, and its new id comes back through the
            // returning clause, which IdAsync reads as a long.
            return await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, statusid) values (@a, @n, @i, @s, 1) returning stageid",
                ("a", app), ("n", name), ("i", index), ("s", status));
        }

        /// <summary>
        /// Holds the keys a test needs from InvoiceAsync. Id is both the journal key and the
        /// invoice key. ItemLine is the journal item that also keys the invoice line. Guid is the
        /// versionguid that field and form providers are posted. No is the journal number.
        /// SalesPerson is the salesperson column, which is a different contact from the org
        /// contact.
        /// </summary>
        internal record Invoice(long Id, long Org, long Lob, long Stage, long Item, long ItemLine, string Guid, string No, long SalesPerson);

        /// <summary>A sales invoice of a new organization: its journal (same key), one line of 10 x 100 under an 18% tax group.</summary>
        private static async Task<Invoice> InvoiceAsync(int type = 1, int refStatus = 3, decimal paid = 0, string stageName = "Approved")
        {
            // Every invoice lands in the same sales invoice app, but InvoiceAsync adds a new stage
            // per call, so each invoice's ref status and stage name stay under the calling test's
            // control.
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            long stage = await StageAsync(app, stageName, refStatus);
            // An md5 of random() is appended to the line of business and organization names so
            // rows from other tests or runs do not share a name. Lists asserted per organization
            // with Assert.Single rely on each invoice having its own organization.
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode) values ('L' || md5(random()::text), 'LB') returning lobid");
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid) values ('Acme ' || md5(random()::text), 2) returning contactid");
            // The spoc becomes orgcontactid and the next contact becomes salespersonid. Because
            // they are two separate contacts, a test can tell which column an endpoint reads.
            long spoc = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Spoc') returning contactid");
            long salesPerson = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Sam Sales') returning contactid");
            long city = await IdAsync("insert into galmeliocrm_cities (cityname) values ('Chennai') returning cityid");
            // This one address is used as bill-from, bill-to, ship-from and ship-to on the
            // invoice. Later tests read billtoaddressid or billfromaddressid back to reuse it.
            long address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid) values (@o, 'HQ', @c) returning contactaddressid", ("o", org), ("c", city));
            long journaltype = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename) values ('Sales') returning journaltypeid");
            // Eight hex digits of a new Guid make a journal number that other invoices in the
            // shared database will not repeat, so list lookups by number find just this one.
            string no = "INV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The total is stored as 1180, which is the 1000 assessable amount plus 180 tax. It is
            // written as a value rather than derived from the line, so later tests that change the
            // line leave it at 1180 unless they update the journal themselves.
            long id = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, journaltypeid, contactid, tenantid) " +
                                    "values ('2024-05-01', '2024-05-01', @n, 'R1', 1180, @t, @o, 1) returning journalid", ("n", no), ("t", journaltype), ("o", org));
            // The invoice row's versionguid. Field and form action providers are posted this value
            // in their bodies to locate the invoice.
            string guid = Guid.NewGuid().ToString();
            // The invoice reuses the journal id as its invoiceid, and the due date is fixed at the
            // end of the journal's month. Tests that check overdue and aging buckets depend on
            // that fixed due date lying well in the past. The paid parameter fills paidamount,
            // which is 0 by default.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, installedappid, stageid, invoicetypeid, lobid, organizationid, orgcontactid, salespersonid, duedate, " +
                                       "billfromaddressid, billtoaddressid, shipfromaddressid, shiptoaddressid, assessableamount, taxamount, paidamount, versionguid, tenantid, createddate) " +
                                       "values (@i, @a, @s, @ty, @l, @o, @sp, @sa, '2024-05-31', @ad, @ad, @ad, @ad, 1000, 180, @p, @g, 1, now())",
                ("sa", salesPerson), ("i", id), ("a", app), ("s", stage), ("ty", type), ("l", lob), ("o", org), ("sp", spoc), ("ad", address), ("p", paid), ("g", guid));
            // An 18% tax group. The line's 1000 at 18% gives the 180 tax that several assertions
            // expect.
            long tax = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, rate) values ('GST 18', 18) returning taxgroupid");
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername) values ('Sales') returning ledgerid");
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('8471') returning hsnid");
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            // The product shares the invoice's line of business. The item built on it gets the SKU
            // "W-" plus the invoice id, so every invoice has its own item.
            long product = await IdAsync("insert into galmeliotransact_products (hsnid, unitid, inventorytypeid, lobid) values (@h, @u, 1, @l) returning productid", ("h", hsn), ("u", unit), ("l", lob));
            long item = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount) values ('Widget', @s, @p, 1, 1) returning itemid", ("s", "W-" + id), ("p", product));
            // One entry ties the journal to the sales ledger and the tax group. The entry's id is
            // then reused as the invoice term key, just as the journal item's id below keys the
            // invoice item.
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, taxgroupid) values (@j, @l, @t) returning journalentryid", ("j", id), ("l", ledger), ("t", tax));
            await SqlAsync("insert into galmeliotransact_invoiceterms (invoicetermid, invoiceid, description, totalamount, ledgerid) values (@e, @i, 'Sales', 1000, @l)", ("e", entry), ("i", id), ("l", ledger));
            // 10 units at 100 give a row total of 1000, which matches the assessable amount on the
            // invoice row.
            long line = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal, description) values (@e, @i, 10, 100, 1000, 'Widgets') returning journalitemid", ("e", entry), ("i", item));
            // rowno is written as text. The invoice item has no key of its own beyond the journal
            // item id it shares.
            await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '1')", ("l", line));
            // Returns the keys of the rows built above. The tax group, ledger, address and journal
            // type are not returned, so tests that need them select them back by invoice id.
            return new Invoice(id, org, lob, stage, item, line, guid, no, salesPerson);
        }

        /// <summary>
        /// The item endpoint gives the single line with its tax taken from the entry's tax group.
        /// The return pick list keys each option as line:item and filters out items named in the
        /// itemids query value, which leaves it with no result at all once the invoice's only item
        /// is listed.
        /// </summary>
        [Fact]
        public async Task GetInvoiceItems_gives_the_lines_saved_for_the_invoice()
        {
            var invoice = await InvoiceAsync();
            // Result is read as a JArray. isreturn=false and itemid=0 are passed as query values,
            // so no item filter is applied.
            var items = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getinvoiceitemsbyinvoiceid?invoiceid={invoice.Id}&isreturn=false&itemid=0"))["Result"];
            var line = Assert.Single(items);
            Assert.Equal(invoice.ItemLine, (long)line["InvoiceItemId"]);
            Assert.Equal(invoice.Item, (long)line["ItemId"]);
            Assert.Equal(10m, (decimal)line["Quantity"]);
            Assert.Equal(180m, (decimal)line["TaxAmount"]); // 1000 at the tax group's 18%
            // Packs matches the quantity of 10 here; the item's pack size and pack count are both
            // 1.
            Assert.Equal(10m, (decimal)line["Packs"]);

            // The returnable lines of the invoice are offered for a return, but not an item already picked.
            var options = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingreturnitemforinvoice?invoiceid={invoice.Id}&itemids=&term=undefined"))["Result"];
            Assert.Equal($"{invoice.ItemLine}:{invoice.Item}", (string)Assert.Single(options)["Id"]);
            // The itemids value is the item id, not the line id, so the one returnable line is
            // left out.
            var none = await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingreturnitemforinvoice?invoiceid={invoice.Id}&itemids={invoice.Item}&term=undefined");
            // An empty answer may come back as no token or as a JSON null, so both pass. The token
            // text becomes the failure message.
            Assert.True(none == null || none.Type == JTokenType.Null, none?.ToString());
        }

        /// <summary>
        /// Linking a delivery challan writes its id into the invoice's dcid. The DC lookup then
        /// returns a single object, not a list, carrying the invoice id and the DC number.
        /// </summary>
        [Fact]
        public async Task UpdateConnectedDc_links_the_dc_and_the_invoice_is_found_by_it()
        {
            var invoice = await InvoiceAsync();
            // The DC row is minimal, with only its number. The link action and the lookup need
            // nothing more from it here.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno) values ('DC-1') returning dcid");
            var result = await _host.PostAsync($"/action/galmelio/transact/invoices/Updateconnecteddc?dcid={dc}&invoiceid={invoice.Id}");
            Assert.Equal("Invoice Updated Successfully.", (string)result["Message"]);
            // The dcid column is read back with IdAsync, which returns the first column as a long.
            Assert.Equal(dc, await IdAsync("select dcid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));

            var found = await _host.GetAsync($"/select/galmelio/transact/invoices/getinvoicebydc?dcid={dc}");
            Assert.Equal(invoice.Id, (long)found["Result"]["InvoiceId"]);
            Assert.Equal("DC-1", (string)found["Result"]["DcNo"]);
        }

        /// <summary>
        /// The bulk print answers at once with a notice, and the PDF is made in the background. The
        /// test therefore waits for a reminder row made after the call and checks that the file
        /// named in it exists.
        /// </summary>
        [Fact]
        public async Task BulkInvoicePrint_makes_one_pdf_of_the_invoices_and_sends_its_link()
        {
            var invoice = await InvoiceAsync();
            // A template with a single placeholder is enough; this test does not check the PDF's
            // content.
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext) values ('Invoice', 'Invoice', '<h1>{{invoiceno}}</h1>') returning templateid");
            await SqlAsync("update galmeliotransact_invoices set templateid = @t where invoiceid = @i", ("t", template), ("i", invoice.Id));
            // The baseline is the highest reminder id before the call, or 0 on an empty table
            // because of coalesce. Only reminders above it count, so one left by an earlier run
            // cannot satisfy the wait.
            long last = await IdAsync("select coalesce(max(reminderid), 0) from unibase_reminders");
            // The organization, type 1 and a date range covering the invoice's journal date select
            // this invoice; salespersonid=0 is passed as the value of that filter.
            var answer = await _host.GetAsync($"/select/galmelio/transact/invoices/getbulkinvoiceprint?organizationid={invoice.Org}&salespersonid=0&fromdate=2024-05-01&todate=2024-05-31&invoicetype=1");
            Assert.Equal("You will receive a notification once your report is ready to download!", (string)answer["Message"]);
            // The print is made in the background: its reminder carries the PDF's path.
            string url = null;
            // Polls up to 50 times. The Task.Delay sits in the iterator, so it runs after every
            // attempt, about five seconds in total. If no reminder appears, url stays null and
            // Assert.Matches fails.
            for (var i = 0; i < 50 && url == null; i++, await Task.Delay(100))
                url = (string)await SqlAsync("select reminderurl from unibase_reminders where reminderid > @r and subject = 'Bulk Invoice Print'", ("r", last));
            // The regex requires a folder of 32 lowercase hex characters under /temp/ and the file
            // name exactly as the host writes it.
            Assert.Matches("/temp/[0-9a-f]{32}/invoice_builkprint.pdf$", url); // in a temporary folder of its own
            // The reminder's URL is a local file path, so File.Exists can check it on the test
            // machine.
            Assert.True(System.IO.File.Exists(url));
        }

        /// <summary>
        /// The endpoint averages one customer's net sales over the months the tenure type selects.
        /// Three invoices of different kinds are moved onto one organization and into last month,
        /// and the expected value comes from their quantities.
        /// </summary>
        [Fact]
        public async Task GetCustomerMonthlyAverage_is_the_last_months_sales_less_returns_a_month()
        {
            // A sale of 10 and a return of 4 last month, at approved stages (kind 3); a draft sale (kind 1) is left out.
            var sale = await InvoiceAsync();
            // Each call makes its own organization. The update below moves all three onto the
            // sale's organization and clears the transfer and opening-balance flags on them.
            var returned = await InvoiceAsync(type: 3);
            var draft = await InvoiceAsync(refStatus: 1, stageName: "Draft");
            await SqlAsync("update galmeliotransact_invoices set organizationid = @o, istransferinvoice = false, isobinvoice = false where invoiceid in (@a, @b, @c)",
                ("o", sale.Org), ("a", sale.Id), ("b", returned.Id), ("c", draft.Id));
            // date_trunc followed by minus one month gives the first day of the previous month, so
            // the three journals fall in last month whenever the test runs.
            await SqlAsync("update galmeliotransact_journals set journaldate = date_trunc('month', current_date) - interval '1 month' where journalid in (@a, @b, @c)", ("a", sale.Id), ("b", returned.Id), ("c", draft.Id));
            // Only the return's line changes, to 4 units, while the sale keeps its 10.
            await SqlAsync("update galmeliotransact_journalitems set quantity = 4 where journalitemid = @l", ("l", returned.ItemLine));
            // tenuretype=3 is the value the expected average divides by three months.
            var average = await _host.GetAsync($"/select/galmelio/transact/invoices/getcustomermonthlyaverage?organizationid={sale.Org}&tenuretype=3");
            Assert.Equal(2.000m, (decimal)average["Result"]); // (10 - 4) / 3
        }

        /// <summary>
        /// Two approved-kind stages of the sales invoice app get indexes -20 and -19. These sort
        /// below the default index 1 that other tests' stages use, so the lookup's first stage is
        /// the one at -20.
        /// </summary>
        [Fact]
        public async Task GetStageIdByInvoiceTypeAndRefStatus_gives_the_first_stage_of_that_kind()
        {
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            long first = await StageAsync(app, "Approved", 3, -20);
            await StageAsync(app, "Approved-2", 3, -19);
            var stage = await _host.GetAsync("/select/galmelio/transact/invoice/getstageidbyinvoicetypeandrefstatus?invoicetypeid=1&refstatusid=3");
            Assert.Equal(first, (long)stage["Result"]);
            // An unknown ref status gives 0 instead of an error.
            Assert.Equal(0L, (long)(await _host.GetAsync("/select/galmelio/transact/invoice/getstageidbyinvoicetypeandrefstatus?invoicetypeid=1&refstatusid=77"))["Result"]);
        }

        /// <summary>
        /// The retrieve action refuses a request without a line of business, answering code 417.
        /// The select method refuses while no form action row names the ITP retrieve provider.
        /// </summary>
        [Fact]
        public async Task Loyalty_points_need_a_line_of_business_and_the_ITP_action()
        {
            // With ok: false the refusal comes back as a token whose Code and Message are then
            // compared.
            var refused = await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPointsActionProvider", new { requestObject = new { organizationid = 201 } }, ok: false);
            Assert.Equal("417", (string)refused["Code"]);
            Assert.Equal("LoB is Null", (string)refused["Message"]);

            // No form action row names the ITP provider: the look-up answers that ITP is not enabled.
            var response = await _host.Client.GetAsync("/select/galmelio/transact/invoice/getitp_loyaltipoints?organizationid=201&lobid=1");
            Assert.Equal("ITP Not Enabled", (string)JToken.Parse(await response.Content.ReadAsStringAsync())["Message"]);
        }

        /// <summary>
        /// An open invoice appears among its organization's pending invoices, both with and without
        /// the overdue filter, and among the recent five. A fully paid one drops out of the pending
        /// list. An allocated credit note is listed among the credit notes, and the salesperson's
        /// first pending invoice is the open one.
        /// </summary>
        [Fact]
        public async Task Invoice_lists_of_a_customer_keep_the_open_ones()
        {
            var open = await InvoiceAsync();
            // The lookup is by the invoice's new organization, so the one row must be this
            // invoice, with the journal number as InvoiceNo.
            var pending = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getpendingsalesinvoicesbycontactid?contactid={open.Org}&isoverdue=false"))["Result"];
            Assert.Equal(open.No, (string)Assert.Single(pending)["InvoiceNo"]);
            // Due on 31 May 2024, it is overdue today.
            Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getpendingsalesinvoicesbycontactid?contactid={open.Org}&isoverdue=true"))["Result"]);

            var recent = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getrecentfiveinvoicesbyspocid?orgcontactid={open.Org}"))["Result"];
            // TotalAmount is the journal's stored 1180.
            Assert.Equal(1180m, (decimal)Assert.Single(recent)["TotalAmount"]);

            // A paid invoice is no longer pending; an open credit note is listed among the credit notes.
            var paid = await InvoiceAsync(paid: 1180);
            // The paid amount of 1180 covers the whole total. The paid invoice's own organization
            // then has nothing pending, and Result comes back as a JSON null rather than an empty
            // array.
            Assert.Equal(JTokenType.Null, (await _host.GetAsync($"/select/galmelio/transact/invoices/getpendingsalesinvoicesbycontactid?contactid={paid.Org}&isoverdue=false"))["Result"].Type);
            // Type 7 is the credit note type, the one RefreshInvoiceTypes names Credit Note.
            var note = await InvoiceAsync(type: 7);
            // A type 1 allocation crediting 1180 to the note's journal.
            await SqlAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, credit) values (@i, 1, 1180)", ("i", note.Id));
            var notes = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getcreditnotesbycontactid?contactid={note.Org}"))["Result"];
            Assert.Equal(note.Id, (long)Assert.Single(notes)["InvoiceId"]);

            // The first pending invoice of the sales person is an invoice of theirs.
            var first = await _host.GetAsync($"/select/galmelio/transact/invoices/getfirstpendinginvoices?salespersionid={open.SalesPerson}");
            // Each invoice's salesperson is a new contact, so the one pending invoice found for it
            // is this invoice.
            Assert.Equal(open.Id, (long)first["Result"]["InvoiceId"]);
        }

        /// <summary>
        /// Voiding deletes the invoice items and journal items, zeroes the journal total and moves
        /// the invoice to the app's Void stage. The second part shows the void is refused while a
        /// receipt is allocated against one of the invoice's allocations, and the total then stays
        /// at 1180.
        /// </summary>
        [Fact]
        public async Task VoidInvoice_removes_the_lines_and_moves_the_invoice_to_void()
        {
            var invoice = await InvoiceAsync();
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            // Makes sure the app has a stage whose status has ref status 6. A Void stage at index
            // 99 is inserted only when no such stage exists, so repeated runs keep one.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, statusid) select @a, 'Void', @ss, 99, 1 where not exists (select 1 from unibase_stages s join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where s.installedappid = @a and ss.refstatusid = 6)", ("ss", await StageStatusAsync(6)), ("a", app));
            var result = await _host.PostAsync($"/action/galmelio/transact/invoices/voidinvoice?invoiceid={invoice.Id}");
            Assert.Equal("Invoice voided successfully.", (string)result["Message"]);
            // The line is gone from both the invoice items and the journal items, looked up by the
            // shared line id.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_invoiceitems where invoiceitemid = @l", ("l", invoice.ItemLine)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_journalitems where journalitemid = @l", ("l", invoice.ItemLine)));
            Assert.Equal("Void", (string)await SqlAsync("select s.stagename from galmeliotransact_invoices i join unibase_stages s on s.stageid = i.stageid where i.invoiceid = @i", ("i", invoice.Id)));
            // After the void the journal total reads 0 rather than the 1180 it was written with.
            Assert.Equal(0m, (decimal)await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @i", ("i", invoice.Id)));

            // One whose later allocation another entry is adjusted against is not voided.
            var adjusted = await InvoiceAsync();
            // The second invoice is only needed as a journal to hold the receipt-side allocation
            // row.
            var receipt = await InvoiceAsync();
            // The adjusted invoice gets a type 1 allocation debiting 1000 and a later type 2
            // allocation debiting 180.
            await SqlAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, debit) values (@i, 1, 1000)", ("i", adjusted.Id));
            long later = await IdAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, debit) values (@i, 2, 180) returning journalallocid", ("i", adjusted.Id));
            // The receipt credits 180 with refallocid pointing at the later allocation, on a
            // ledger made for the adjusted invoice's organization. This is the link the void
            // refuses over.
            await SqlAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, credit, refallocid, ledgerid) values (@r, 2, 180, @l, @a)", ("r", receipt.Id), ("l", later), ("a", await AccountingTests.NewLedgerAsync("Acme", adjusted.Org)));
            var refused = await _host.PostAsync($"/action/galmelio/transact/invoices/voidinvoice?invoiceid={adjusted.Id}", ok: false);
            Assert.StartsWith("The connected Invoice is Adjusted with", (string)refused["Message"]);
            // The refused void leaves the journal total as it was.
            Assert.Equal(1180m, (decimal)await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @i", ("i", adjusted.Id)));
        }

        /// <summary>
        /// A valid salesperson id is written into the invoice. Salesperson 0 is refused, and the
        /// expected message keeps its trailing space.
        /// </summary>
        [Fact]
        public async Task UpdateInvoiceSalesPerson_writes_the_new_sales_person()
        {
            var invoice = await InvoiceAsync();
            long other = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Nina New') returning contactid");
            Assert.Equal("Sales Person Updated Successfully", (string)(await _host.PostAsync($"/action/galmelio/transact/invoices/updateinvoicesalesperson?invoiceid={invoice.Id}&salespersonid={other}"))["Message"]);
            Assert.Equal(other, await IdAsync("select salespersonid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));
            var missing = await _host.PostAsync($"/action/galmelio/transact/invoices/updateinvoicesalesperson?invoiceid={invoice.Id}&salespersonid=0", ok: false);
            Assert.Equal("Sales Person mandatory ", (string)missing["Message"]);
        }

        [Fact]
        public async Task UpdateInvoiceItemTaxAllocs_writes_the_adjustments_and_refuses_an_unsaved_allocation()
        {
            var invoice = await InvoiceAsync();
            // Two tax allocations of 90 each on the line, the two halves of its 180 tax.
            long first = await IdAsync("insert into galmeliotransact_invoicetaxallocs (invoiceitemid, taxcodeid, taxamount) values (@l, 1, 90) returning invoicetaxallocid", ("l", invoice.ItemLine));
            long second = await IdAsync("insert into galmeliotransact_invoicetaxallocs (invoiceitemid, taxcodeid, taxamount) values (@l, 2, 90) returning invoicetaxallocid", ("l", invoice.ItemLine));
            // The first allocation sets both Adjustment and AssesableAdjustment, and the second
            // sets only a negative Adjustment. Each value is read back separately below.
            await _host.PostAsync("/action/galmelio/transact/invoices/updateinvoiceitemtaxallocs", new
            {
                InvItemTaxAllocs = new object[] { new { InvoiceTaxAllocId = first, InvoiceItemId = invoice.ItemLine, Adjustment = 1.5m, AssesableAdjustment = 2m }, new { InvoiceTaxAllocId = second, InvoiceItemId = invoice.ItemLine, Adjustment = -0.5m } }
            });
            Assert.Equal(1.5m, (decimal)await SqlAsync("select adjustment from galmeliotransact_invoicetaxallocs where invoicetaxallocid = @i", ("i", first)));
            Assert.Equal(2m, (decimal)await SqlAsync("select assesableadjustment from galmeliotransact_invoicetaxallocs where invoicetaxallocid = @i", ("i", first)));
            Assert.Equal(-0.5m, (decimal)await SqlAsync("select adjustment from galmeliotransact_invoicetaxallocs where invoicetaxallocid = @i", ("i", second)));

            // An InvoiceTaxAllocId of 0 names no saved allocation, and the whole call is refused
            // with the message checked below.
            var refused = await _host.PostAsync("/action/galmelio/transact/invoices/updateinvoiceitemtaxallocs", new { InvItemTaxAllocs = new[] { new { InvoiceTaxAllocId = 0, Adjustment = 3m } } }, ok: false);
            Assert.Equal("TaxAllocs updation failed.", (string)refused["Message"]);
        }

        [Fact]
        public async Task RefreshInvoiceTypes_writes_the_invoice_types_and_tax_classifications()
        {
            // Renaming type 7 first shows that the refresh rewrites existing rows, not just
            // inserts missing ones.
            await SqlAsync("update galmeliotransact_invoicetypes set invoicetypename = 'old' where invoicetypeid = 7");
            await _host.PostAsync("/action/galmelio/transact/invoices/refreshinvoicetypes");
            Assert.Equal("Credit Note", (string)await SqlAsync("select invoicetypename from galmeliotransact_invoicetypes where invoicetypeid = 7"));
            // After the refresh the table holds 6 invoice types.
            Assert.Equal(6L, await IdAsync("select count(*) from galmeliotransact_invoicetypes"));
            Assert.Equal("Exports Invoices", (string)await SqlAsync("select name from galmeliotransact_taxclassifications where taxclassificationid = 6"));
        }

        [Fact]
        public async Task SaveTCSDeclaration_is_read_back_by_its_partition()
        {
            // NewId gives a partition id no other test uses, so the read-back can only find this
            // declaration.
            long partition = NewId();
            // DeclarationDate is posted as a day-first string; the read-back comparison below
            // depends on the host parsing it that way.
            await _host.PostAsync("/action/galmelio/transact/invoices/savetcsdeclaration", new { Declared = true, UserId = 7, DeclarationDate = "05/04/2026", PartitionId = partition });
            var saved = await _host.GetAsync($"/select/galmelio/transact/invoices/gettcsdeclarationbypartitionid?partitionid={partition}");
            Assert.True((bool)saved["Result"]["Declared"]);
            // Its date posted day first, as the host's culture writes it.
            Assert.Equal(new DateTime(2026, 4, 5), (DateTime)saved["Result"]["DeclarationDate"]);
            Assert.Equal(7L, (long)saved["Result"]["UserId"]);
        }

        /// <summary>
        /// Approving a manager change rewrites the salesperson on the old manager's invoices in the
        /// line of business and date range, and the employee on the managers row. It also moves the
        /// change to its Approved stage, and a later confirm moves it back to Draft.
        /// </summary>
        [Fact]
        public async Task UpdateManagerDetails_approves_the_change_and_moves_the_invoices_to_the_new_manager()
        {
            var invoice = await InvoiceAsync();
            long app = await AppAsync("Galmelio_Platform_Crm_ChangeManagers_App_ChangeManagers", "galmeliocrm_changemanagers");
            // Draft (ref 1) and Approved (ref 2) both sit at index -10 in the change managers app.
            // The change record starts at the draft stage.
            long draft = await StageAsync(app, "Draft", 1, -10);
            long approved = await StageAsync(app, "Approved", 2, -10);
            long newManager = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Nina New') returning contactid");
            string guid = Guid.NewGuid().ToString();
            // The change replaces the invoice's salesperson with the new contact, for the
            // invoice's line of business and a date range that contains the invoice date, with
            // ismanager and isnewmanagersameforall set and opportunities left out.
            long change = await IdAsync("insert into galmeliocrm_changemanagers (stageid, oldmanagerid, newmanagerid, lobid, fromdate, todate, ismanager, isnewmanagersameforall, isapplyforopportunity, installedappid, versionguid) " +
                                        "values (@s, @o, @n, @l, '2024-01-01', '2024-12-31', true, true, false, @a, @g) returning changemanagerid", ("o", invoice.SalesPerson), ("s", draft), ("n", newManager), ("l", invoice.Lob), ("a", app), ("g", guid));
            // A managers row naming the old salesperson under the same line of business. The
            // approval is expected to rewrite its employee.
            long manager = await IdAsync("insert into galmeliocrm_managers (lobid, employeeid) values (@l, @o) returning managerid", ("l", invoice.Lob), ("o", invoice.SalesPerson));

            // isconfirm=false performs the change. The call made with isconfirm=true later sends
            // the change back to draft.
            var result = await _host.PostAsync($"/action/galmelio/transact/invoices/updatemanagerdetails?changemanagerid={change}&isconfirm=false");
            Assert.Equal("Manager Updated Successfully", (string)result["Message"]);
            Assert.Equal(approved, await IdAsync("select stageid from galmeliocrm_changemanagers where changemanagerid = @c", ("c", change)));
            Assert.Equal(newManager, await IdAsync("select salespersonid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));
            Assert.Equal(newManager, await IdAsync("select employeeid from galmeliocrm_managers where managerid = @m", ("m", manager)));

            // Confirmed again, the change goes back to its draft stage.
            await _host.PostAsync($"/action/galmelio/transact/invoices/updatemanagerdetails?changemanagerid={change}&isconfirm=true");
            Assert.Equal(draft, await IdAsync("select stageid from galmeliocrm_changemanagers where changemanagerid = @c", ("c", change)));
        }

        [Fact]
        public async Task LobOutstandingSummary_breaks_the_outstanding_up_by_line_of_business()
        {
            var invoice = await InvoiceAsync();
            // A paid amount of 180 leaves 1180 - 180 = 1000 outstanding.
            await SqlAsync("update galmeliotransact_invoices set paidamount = 180 where invoiceid = @i", ("i", invoice.Id));
            // The summary call answers with a message. The figures are then read from
            // galmeliotransact_lobbreakup by the invoice's own line of business.
            var summary = await _host.GetAsync("/select/galmelio/transact/invoices/loboutstandingsummary");
            Assert.Equal("Success", (string)summary["Message"]);
            Assert.Equal(1000m, (decimal)await SqlAsync("select outstandingamount from galmeliotransact_lobbreakup where lobid = @l", ("l", invoice.Lob)));
            // Due on 31 May 2024, it is more than 90 days past due.
            Assert.Equal(1000m, (decimal)await SqlAsync("select overdue_above_90 from galmeliotransact_lobbreakup where lobid = @l", ("l", invoice.Lob)));
        }

        [Fact]
        public async Task Invoice_setup_look_ups_give_the_next_number_the_tenant_and_the_permissions()
        {
            // A series with prefix INV/, next number 12 and padding 4. The prefix plus 12
            // zero-padded to four digits gives INV/0012.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('INV', 'INV/', 12, 4, 1) returning seriesid");
            var next = await _host.GetAsync($"/select/galmelio/transact/invoices/getinvoicenextnumber?seriesid={series}&invoicedate=2024-05-01");
            Assert.Equal("INV/0012", (string)next["Result"]["SeriesName"]);
            // Only a preview: the series keeps its number.
            Assert.Equal(12L, await IdAsync("select nextnumber from unibase_series where seriesid = @s", ("s", series)));

            // The new tenant id is one above the highest existing one, or 1 on an empty table,
            // computed inside the insert itself.
            long tenant = await IdAsync("insert into unibase_tenants (tenantid, tenantname) select coalesce(max(tenantid), 0) + 1, 'Second Co' from unibase_tenants returning tenantid");
            Assert.Equal("Second Co", (string)(await _host.GetAsync($"/select/galmelio/transact/invoices/gettenant?tenantid={tenant}"))["Result"]["TenantName"]);

            // The debit notes app. Invoice type 6 is the debit note type, and its permissions are
            // read from this app.
            long app = await AppAsync("Galmelio_Extension_Transact_DebitNotes_App_DebitNotes", "galmeliotransact_invoices");
            await SqlAsync("insert into unibase_apppermissions (installedappid, permissionname) values (@a, 'AllowEditPrice'), (@a, 'AllowBackDate')", ("a", app));
            var permissions = (JArray)(await _host.GetAsync("/select/galmelio/transact/invoices/getinvoicepermissions?invoicetypeid=6"))["Result"];
            // Names are sorted before comparing, so the order in which the endpoint returns rows
            // does not matter.
            Assert.Equal(new[] { "AllowBackDate", "AllowEditPrice" }, permissions.Select(x => (string)x["PermissionName"]).OrderBy(x => x).ToArray());
            // A type whose app is not installed (purchase returns) has none.
            Assert.Empty((JArray)(await _host.GetAsync("/select/galmelio/transact/invoices/getinvoicepermissions?invoicetypeid=4"))["Result"]);
        }

        /// <summary>
        /// An invoice whose parties' addresses carry a valid GSTIN gets tax classification 1 when
        /// its journal date falls in the requested range. An invoice outside the range keeps no
        /// classification.
        /// </summary>
        [Fact]
        public async Task RefreshTaxClassifications_classes_an_invoice_between_registered_parties_as_B2B()
        {
            var invoice = await InvoiceAsync();
            // One of the year before, between the same parties, lies outside the dates asked for.
            var earlier = await InvoiceAsync();
            // The earlier invoice is moved to the previous year, before the requested range, and
            // its classification is cleared so the check below sees whether the refresh touched
            // it.
            await SqlAsync("update galmeliotransact_journals set journaldate = '2023-05-01', taxclassificationid = null where journalid = @i", ("i", earlier.Id));
            // One GSTIN row whose validity window spans both invoices' dates. The next statement
            // puts it on both organizations' addresses, which are the invoices' billing addresses.
            long gst = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, gstvalidfromdate, gstvalidtodate) values ('33AAACA1234A1Z5', '2020-01-01', '2030-01-01') returning gstindetailid");
            await SqlAsync("update galmeliocrm_contactaddress set gstindetailid = @g where contactid in (@o, @e)", ("g", gst), ("o", invoice.Org), ("e", earlier.Org));
            // RefreshInvoiceTypes is run first because it writes the tax classifications the next
            // call assigns, as the earlier refresh test shows with classification 6.
            await _host.PostAsync("/action/galmelio/transact/invoices/refreshinvoicetypes");
            var result = await _host.PostAsync("/action/galmelio/transact/invoices/refreshtaxclassificaions?fromdate=2024-01-01&todate=2024-12-31");
            Assert.Equal("Invoice TaxClassifications refreshed successfully.", (string)result["Message"]);
            Assert.Equal(1L, await IdAsync("select taxclassificationid from galmeliotransact_journals where journalid = @i", ("i", invoice.Id)));
            // coalesce turns the earlier invoice's null classification into 0 so IdAsync can
            // return it.
            Assert.Equal(0L, await IdAsync("select coalesce(taxclassificationid, 0) from galmeliotransact_journals where journalid = @i", ("i", earlier.Id)));
        }

        /// <summary>
        /// The print fills the template's item-row once per invoice line, in line order, and the
        /// header fields once. The same HTML comes out of each of the six template providers.
        /// </summary>
        [Fact]
        public async Task InvoicePrint_fills_the_invoice_template_and_its_item_row_once_a_line()
        {
            var invoice = await InvoiceAsync();
            // A second line: 2 Gadgets at 50.
            long gadget = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount) select 'Gadget', 'G-' || itemid, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("i", invoice.Item));
            // The second line is copied under the first line's entry: 2 units at 50, row total
            // 100.
            long second = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal, description) select journalentryid, @g, 2, 50, 100, 'Gadgets' from galmeliotransact_journalitems where journalitemid = @l returning journalitemid",
                ("g", gadget), ("l", invoice.ItemLine));
            // It is numbered row 2 after the widget's row 1.
            await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '2')", ("l", second));
            // Stored URL-encoded, as the program's other prints read their templates.
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext) values ('Invoice', 'Invoice', @t) returning templateid",
                ("t", Uri.EscapeDataString("<h1>{{invoiceno}}</h1><table><tr id=\"item-row\"><td>{{item_itemname}}</td><td>{{quantity}}</td><td>{{unitprice}}</td><td>{{rowtotal}}</td></tr></table><p>{{totalamount}}</p>")));
            // The invoice's templateid points at the new template; the print provider is posted
            // only the invoice key as PkId.
            await SqlAsync("update galmeliotransact_invoices set templateid = @t where invoiceid = @i", ("t", template), ("i", invoice.Id));
            var print = await _host.PostAsync("/provider/InvoicePrintProvider/GetHtmlAsync", new { obj = new { PkId = invoice.Id } });
            // Values print with two decimals. The closing total is still the journal's stored
            // 1180, because adding the second line did not touch the journal row.
            string printed = $"<h1>{invoice.No}</h1><table><tr id=\"item-row\"><td>Widget</td><td>10.00</td><td>100.00</td><td>1000.00</td></tr>" +
                "<tr id=\"item-row\"><td>Gadget</td><td>2.00</td><td>50.00</td><td>100.00</td></tr></table><p>1180.00</p>";
            // The loop below posts the template, invoice id and IsExcise=false as query values to
            // each provider. The response is the HTML string itself, not an object with Result.
            Assert.Equal(printed, (string)print["Result"]["PrintHTML"]);
            // 026: the invoice, note and return template providers print it through the same manager.
            foreach (var provider in new[] { "SalesInvoiceTemplateProvider", "PurchaseInvoiceTemplateProvider", "CreditNotesTemplateProvider", "DebitNotesTemplateProvider", "SalesReturnTemplateProvider", "PurchaseReturnTemplateProvider" })
                Assert.Equal(printed, (string)await _host.PostAsync($"/provider/{provider}/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={invoice.Id}"));
        }

        /// <summary>
        /// A line of quantity 0 with unit price 50 and no discount still gets its own item-row,
        /// printing 0.00 and a unit price after discount of 50.00.
        /// </summary>
        [Fact]
        public async Task InvoicePrint_prints_a_line_of_quantity_zero()
        {
            var invoice = await InvoiceAsync();
            long gadget = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount) select 'Gadget', 'G-' || itemid, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("i", invoice.Item));
            // Quantity, row total and row discount are 0 and the unit price is 50, copied under
            // the first line's entry.
            long free = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal, rowdiscount, description) select journalentryid, @g, 0, 50, 0, 0, 'Sample' from galmeliotransact_journalitems where journalitemid = @l returning journalitemid",
                ("g", gadget), ("l", invoice.ItemLine));
            await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '2')", ("l", free));
            // This template has only the item table, so the assertion checks the end of the HTML,
            // which is the zero line as row 2.
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext) values ('Invoice', 'Invoice', @t) returning templateid",
                ("t", Uri.EscapeDataString("<table><tr id=\"item-row\"><td>{{item_itemname}}</td><td>{{quantity}}</td><td>{{unitpriceinclusivediscount}}</td></tr></table>")));
            await SqlAsync("update galmeliotransact_invoices set templateid = @t where invoiceid = @i", ("t", template), ("i", invoice.Id));
            var print = await _host.PostAsync("/provider/InvoicePrintProvider/GetHtmlAsync", new { obj = new { PkId = invoice.Id } });
            Assert.EndsWith("<tr id=\"item-row\"><td>Gadget</td><td>0.00</td><td>50.00</td></tr></table>", (string)print["Result"]["PrintHTML"]);
        }

        /// <summary>
        /// Three field providers react to a stage change posted with the invoice's versionguid and
        /// the old and new stage ids. Moving to a ref 13 stage locks the invoice, moving to a ref 7
        /// stage drops its landing costs, and moving to a ref 6 stage voids it.
        /// </summary>
        [Fact]
        public async Task Stage_changes_void_the_invoice_lock_it_and_drop_its_landing_costs()
        {
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            var invoice = await InvoiceAsync();
            long won = await StageAsync(app, "Locked", 13);
            // event=changed is a query value. oldId stays the invoice's first stage in all three
            // posts, because the invoice row itself is not moved.
            await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders.InvoiceLokedActionProvider?event=changed", new { versionguid = invoice.Guid, oldId = invoice.Stage, newId = won });
            Assert.True((bool)await SqlAsync("select issystemlock from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));

            long voidLanding = await StageAsync(app, "Void", 7);
            // The landing cost row points at the invoice both as invoiceid and as refjournalid,
            // and the check below counts by refjournalid.
            await SqlAsync("insert into galmeliotransact_productlandingcost (invoiceid, amount, refjournalid) values (@i, 50, @i)", ("i", invoice.Id));
            await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders.VoidProductLandingCostActionProvider?event=changed", new { versionguid = invoice.Guid, oldId = invoice.Stage, newId = voidLanding });
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_productlandingcost where refjournalid = @i", ("i", invoice.Id)));

            long voidStage = await StageAsync(app, "Void", 6);
            await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders.InvoiceStageChangeActionProvider?event=changed", new { versionguid = invoice.Guid, oldId = invoice.Stage, newId = voidStage });
            // The ref 6 change removes the line and zeroes the total, the same result as the
            // voidinvoice action earlier.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_invoiceitems where invoiceitemid = @l", ("l", invoice.ItemLine)));
            Assert.Equal(0m, (decimal)await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @i", ("i", invoice.Id)));
        }

        /// <summary>
        /// Voiding is refused when a coupon for a serial the invoice's DC delivered has been
        /// redeemed. Both void routes refuse it, and the journal total stays at 1180.
        /// </summary>
        [Fact]
        public async Task Void_is_refused_while_a_coupon_of_a_serial_the_invoices_dc_delivered_is_redeemed()
        {
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            var invoice = await InvoiceAsync();
            long series = await IdAsync("insert into unibase_series (seriesname) values ('DC') returning seriesid");
            // A type 2 DC on the invoice's stage and line of business with a new series, which the
            // next statement links to the invoice.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, lobid, seriesid) values ('DC-V', 2, @s, @l, @se) returning dcid", ("s", invoice.Stage), ("l", invoice.Lob), ("se", series));
            await SqlAsync("update galmeliotransact_invoices set dcid = @d where invoiceid = @i", ("d", dc), ("i", invoice.Id));
            long dcItem = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity) values (@d, @i, 1) returning dcitemid", ("d", dc), ("i", invoice.Item));
            // The serial is SN plus the DC item id, with stock status 2 and outwarddcitemid naming
            // the DC item. The dcstocks row below joins the two as well.
            long stock = await IdAsync("insert into galmeliotransact_stocks (itemid, serialno, stockstatusid, outwarddcitemid) values (@i, @s, 2, @l) returning stockid", ("i", invoice.Item), ("s", "SN" + dcItem), ("l", dcItem));
            await SqlAsync("insert into galmeliotransact_dcstocks (dcitemid, stockid) values (@l, @s)", ("l", dcItem), ("s", stock));
            long redeemed = await StageAsync(app, "Redeemed", 3);
            // An active coupon for the same item whose refid1 is the stock id, flagged redeemed
            // and at a ref 3 stage.
            await SqlAsync("insert into galmeliopaybacks_coupons_active (couponno, itemid, refid1, isredeemed, stageid) values (@n, @i, @s, true, @st)", ("n", "C" + stock), ("i", invoice.Item), ("s", stock), ("st", redeemed));

            // The invoice stage change takes a void stage as 6, the cost of goods one (before the change) as the platform's Void.
            foreach (var (path, refStatus) in new[] { ("InvoiceStageChangeActionProvider?event=changed", 6), ("CostOfGoodsStageChangeActionProvider", 7) })
            {
                // Each round adds its own Void stage with the ref status that provider reads as
                // void, 6 or 7, in the same sales invoice app.
                long voidStage = await StageAsync(app, "Void", refStatus);
                var refused = await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders." + path, new { versionguid = invoice.Guid, oldId = invoice.Stage, newId = voidStage }, ok: false);
                Assert.Equal("Coupons are Redeemed. You Can't Change Stage to Void", (string)refused["Message"]);
            }
            // Neither refusal changed the journal total.
            Assert.Equal(1180m, (decimal)await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @i", ("i", invoice.Id)));
        }

        /// <summary>
        /// A target provider's update query, a template with placeholders, is run for the invoice's
        /// app when the action fires. The single achievement row of the definition then holds the
        /// sum the query computes.
        /// </summary>
        [Fact]
        public async Task UpdateInvoiceTarget_recomputes_the_achievements_of_the_invoice_apps_targets()
        {
            var invoice = await InvoiceAsync();
            // The query has {{TargetDefinitionId}} and {{InvoiceTypeId}} placeholders for the host
            // to fill. Its where clause pins this invoice, so the sum is its journal total, 1180.
            long provider = await IdAsync("insert into galmeliotm_targetproviders (providername, targettype, updatetargetquery) values ('Sales', @a, @q) returning targetproviderid",
                ("a", await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices")),
                ("q", "insert into galmeliotm_targetsvsachieve (targetdefinitionid, achieved1) select {{TargetDefinitionId}}, sum(j.totalamount) from galmeliotransact_journals j join galmeliotransact_invoices i on i.invoiceid = j.journalid where i.invoicetypeid = {{InvoiceTypeId}} and i.invoiceid = " + invoice.Id));
            // The definition uses breakup tenure 1, no tag parent, and breakup column lists "a,"
            // and "b".
            long definition = await IdAsync("insert into galmeliotm_targetdefinitions (providerid, breakuptenureid, tagparentid, breakupcolumns, breakupachievedcolumns) values (@p, 1, 0, 'a,', 'b') returning targetdefinitionid", ("p", provider));
            // A preexisting achievement of 5. After the action there is still one row and it holds
            // 1180, so the row is replaced rather than added to.
            await SqlAsync("insert into galmeliotm_targetsvsachieve (targetdefinitionid, achieved1) values (@d, 5)", ("d", definition));

            // oldId and newId are the same stage; only the versionguid decides which invoice is
            // acted on.
            await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders.UpdateInvoiceTargetActionProvider?event=changed", new { versionguid = invoice.Guid, oldId = invoice.Stage, newId = invoice.Stage });
            Assert.Equal(1180m, (decimal)await SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
            // The provider is deleted so it does not act when other tests fire the same action on
            // their invoices.
            await SqlAsync("delete from galmeliotm_targetproviders where targetproviderid = @p", ("p", provider));
        }

        [Fact]
        public async Task Invoice_form_actions_touch_the_invoice_and_refresh_its_dc()
        {
            var invoice = await InvoiceAsync();
            // The pre-action gets the invoice key as defaultPKValue and a journalno of the id as
            // text. It stamps lastupdateddate on both the invoice and the journal row.
            await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.UpdateInvoiceDatePreActionProvider", new { defaultPKValue = invoice.Id, requestObject = new { journalno = invoice.Id.ToString() } });
            Assert.NotNull(await SqlAsync("select lastupdateddate from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));
            Assert.NotNull(await SqlAsync("select lastupdateddate from galmeliotransact_journals where journalid = @i", ("i", invoice.Id)));

            // A confirmed invoice's DC gets its delivery status anew (no lines delivered: 1).
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, dcstatusid) values ('DC-2', 2, 9) returning dcid");
            // The DC starts with status 9, and the stage change action is expected to set it to 1.
            await SqlAsync("update galmeliotransact_invoices set dcid = @d where invoiceid = @i", ("d", dc), ("i", invoice.Id));
            // DocParameters pairs the invoice table's doc type with its versionguid, and
            // RequestObj carries the invoice id.
            await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.InvoiceToDCStageChangeActionProvider", new
            {
                defaultPKValue = invoice.Id,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliotransact_invoices", Parameters = new { versionguid = invoice.Guid } } }, RequestObj = new { invoiceid = invoice.Id } }
            });
            Assert.Equal(1L, await IdAsync("select dcstatusid from galmeliotransact_dcs where dcid = @d", ("d", dc)));
        }

        /// <summary>
        /// Turnover is summed from the organization's lines plus tax within the financial year of
        /// the requesting user's partition, excluding the invoice the request names, here 0. The
        /// answer also flags whether a PAN is on file and whether the tenant declared TCS for that
        /// partition.
        /// </summary>
        [Fact]
        public async Task CustomerTurnover_sums_the_customers_approved_sales_of_the_users_financial_year_and_tells_whether_it_has_a_PAN_and_the_tenant_declared_TCS()
        {
            // Three approved sales of the organization at a branch (its billing address): 1000 + 180 tax, 500 + 90 tax, and one of the year before.
            var invoice = await InvoiceAsync();
            // The half invoice's line total is lowered to 500 below, so it counts 500 + 90 tax
            // even though its journal still says 1180.
            var half = await InvoiceAsync();
            var before = await InvoiceAsync();
            long branch = NewId();
            await SqlAsync("insert into galmeliocrm_branches (branchid, branchname, tenantid) values (@b, 'Chennai', 1)", ("b", branch));
            // All three invoices are moved onto the first invoice's organization and billing
            // address, and onto the new branch.
            await SqlAsync("update galmeliotransact_invoices set branchid = @b, organizationid = @o, billtoaddressid = (select billtoaddressid from galmeliotransact_invoices where invoiceid = @i) where invoiceid in (@i, @h, @e)",
                ("b", branch), ("o", invoice.Org), ("i", invoice.Id), ("h", half.Id), ("e", before.Id));
            await SqlAsync("update galmeliotransact_journalitems set rowtotal = 500 where journalitemid = @l", ("l", half.ItemLine));
            // The third invoice goes to the previous year and counts only after the user switches
            // partitions.
            await SqlAsync("update galmeliotransact_journals set journaldate = '2023-05-01' where journalid = @e", ("e", before.Id));
            // The user's financial year is 2024-25 (the platform's users row names it).
            long year = await IdAsync("insert into unibase_partitions (partitionname, fromdate, todate, tenantid) values ('2024-25', '2024-04-01', '2025-03-31', 1) returning partitionid");
            // The current-year partition contains the invoice date sent in the path; this one
            // holds the previous year.
            long lastYear = await IdAsync("insert into unibase_partitions (partitionname, fromdate, todate, tenantid) values ('2023-24', '2023-04-01', '2024-03-31', 1) returning partitionid");
            long user = NewId();
            // The user's default partition is the current year, and the turnover endpoint reads
            // the year from it.
            await SqlAsync("insert into unibasecmn_users (userid, unibaseid, defaultpartitionid, tenantid) values (@u, @g, @p, 1)", ("u", user), ("g", "u" + user), ("p", year));
            // excludeinvoiceid=0 excludes nothing; applytype=1 is passed as the value of that
            // filter.
            string path = $"/select/galmelio/transact/invoices/getcustomerturnover?organizationid={invoice.Org}&excludeinvoiceid=0&invoicedate=2024-05-01&applytype=1";

            // The second argument sends the request as that user, so the user's partition applies.
            var turnover = (await _host.GetAsync(path, user))["Result"];
            Assert.False((bool)turnover["PanAvailable"]);
            // 1180 + 590 = 1770 for the two invoices in the current year.
            Assert.Equal(1770m, (decimal)turnover["TurnOver"]);

            // A PAN row for the organization and a TCS declaration for the user's partition. Both
            // flags turn true while the turnover stays 1770.
            await SqlAsync("insert into galmeliotransact_contactdetails (contactid, panno) values (@o, @p)", ("o", invoice.Org), ("p", "P" + Guid.NewGuid().ToString("N").Substring(0, 9)));
            await SqlAsync("insert into galmeliotransact_tcsdeclaration (declared, userid, partitionid) values (true, @u, @p)", ("u", user), ("p", year));
            turnover = (await _host.GetAsync(path, user))["Result"];
            Assert.True((bool)turnover["PanAvailable"]);
            Assert.True((bool)turnover["EnableTenantTcs"]);
            Assert.Equal(1770m, (decimal)turnover["TurnOver"]);

            // The user changes to the year before: the identity made again carries it, and the turnover is that year's.
            var changed = await _host.PostAsync($"/action/galmelio/crm/companies/changebranch?branchid={branch}&partitionid={lastYear}", user: user);
            // The changebranch answer carries the rebuilt identity's settings, and its partitionid
            // is now the previous year.
            Assert.Equal(lastYear, (long)changed["Result"]["Settings"]["partitionid"]);
            // The previous year holds only the third invoice: 1000 + 180.
            Assert.Equal(1180m, (decimal)(await _host.GetAsync(path, user))["Result"]["TurnOver"]);
        }

        [Fact]
        public async Task Pick_lists_offer_the_lines_still_to_be_invoiced_of_an_order_and_a_dc()
        {
            var invoice = await InvoiceAsync();
            long order = await IdAsync("insert into galmeliotransact_orders (stageid) values (@s) returning orderid", ("s", invoice.Stage));
            // An order line of 10 with 4 already invoiced, so 6 remain for the pick list.
            long orderItem = await IdAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, invoicedqty, unitprice) values (@o, @i, 10, 4, 100) returning orderitemid", ("o", order), ("i", invoice.Item));
            var options = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingorderitemforinvoice?orderid={order}&itemids=&term=undefined"))["Result"];
            Assert.Equal($"{orderItem}:{invoice.Item}", (string)Assert.Single(options)["Id"]);
            // The EB lists key their options by item id alone, unlike the line:item keys of the
            // order, DC and return lists.
            Assert.Equal(invoice.Item.ToString(), (string)Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingebitemsforinvoice?orderid={order}&itemids=&term=undefined"))["Result"])["Id"]);
            Assert.Equal(invoice.Item.ToString(), (string)Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingebitemsforinvoicebyinvoiceid?invoiceid={invoice.Id}&itemids=&term=undefined"))["Result"])["Id"]);

            long series = await IdAsync("insert into unibase_series (seriesname) values ('DC') returning seriesid");
            // A type 2 DC on the same order, stage and line of business, with its own series.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, lobid, orderid, seriesid) values ('DC-3', 2, @s, @l, @o, @se) returning dcid", ("s", invoice.Stage), ("l", invoice.Lob), ("o", order), ("se", series));
            // The DC item delivers 6 of the order line.
            long dcItem = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_quantity, orderitemid) values (@d, @i, 6, @oi) returning dcitemid", ("d", dc), ("i", invoice.Item), ("oi", orderItem));
            foreach (var method in new[] { "autodcitemforinvoice", "autodcitemforinvoicewithoutorder" })
            {
                // Both DC lists, with and without the order, offer the DC line as dcitem:item.
                var dcOptions = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/{method}?dcid={dc}&itemids=&term=undefined"))["Result"];
                Assert.Equal($"{dcItem}:{invoice.Item}", (string)Assert.Single(dcOptions)["Id"]);
            }
            // A line already picked is not offered again.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autodcitemforinvoice?dcid={dc}&itemids={dcItem}&term=undefined"))["Result"]);
            // The EB list by DC gives the item id.
            Assert.Equal(invoice.Item.ToString(), (string)Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingebdcitemsforinvoice?dcid={dc}&itemids=&term=undefined"))["Result"])["Id"]);
            // Part of the item's name finds it, in the return and EB pick lists.
            Assert.Equal($"{invoice.ItemLine}:{invoice.Item}", (string)Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingreturnitemforinvoice?invoiceid={invoice.Id}&itemids=&term=idge"))["Result"])["Id"]);
            // The term "idge" is part of the item's name, so it finds the line here as it did in
            // the return list.
            Assert.Equal(invoice.Item.ToString(), (string)Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autopendingebitemsforinvoicebyinvoiceid?invoiceid={invoice.Id}&itemids=&term=idge"))["Result"])["Id"]);
            // One item already picked is not offered again by the DC list without order.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/autodcitemforinvoicewithoutorder?dcid={dc}&itemids={invoice.Item}&term=undefined"))["Result"]);
        }

        [Fact]
        public async Task EB_look_ups_list_the_open_end_buyers_their_share_of_an_invoice_and_the_pipeline_flag()
        {
            // The EBs app sits on the organizations table. Its open stage has ref 1 and its closed
            // stage ref 4.
            long app = await AppAsync("Galmelio_Platform_Crm_EBs_App_EBs", "galmeliocrm_organizations");
            long open = await StageAsync(app, "Open", 1);
            long closed = await StageAsync(app, "Closed", 4);
            // Both contacts share this random prefix, so searching for it finds them and nothing
            // else.
            string name = "EB" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long buyer = await IdAsync("insert into galmeliocrm_contacts (contactname) values (@n || ' Traders') returning contactid", ("n", name));
            long gone = await IdAsync("insert into galmeliocrm_contacts (contactname) values (@n || ' Closed') returning contactid", ("n", name));
            // Both contacts become organizations of the EBs app, one at the open stage and one at
            // the closed stage.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, installedappid, stageid, statusid) values (@b, @a, @o, 1), (@g, @a, @c, 1)", ("b", buyer), ("g", gone), ("a", app), ("o", open), ("c", closed));
            var ebs = (JArray)(await _host.GetAsync($"/select/galmelio/crm/contacts/getcontactebs?term={name}"))["Result"];
            // The closed buyer is left out. The list holds the open buyer's id followed by a "-1"
            // entry.
            Assert.Equal(new[] { buyer.ToString(), "-1" }, ebs.Select(x => (string)x["Id"]).ToArray());

            var invoice = await InvoiceAsync();
            // An EB row on order 10 for the buyer with volume 5, tied to the invoice.
            await SqlAsync("insert into galmeliotransact_eb (orderid, ebcontactid, volume, invoiceid) values (10, @b, 5, @i)", ("b", buyer), ("i", invoice.Id));
            var shares = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getopportunityebsbyinvoiceid?InvoiceId={invoice.Id}"))["Result"];
            // The one share read back has Volume 5.
            Assert.Equal(5m, (decimal)Assert.Single(shares)["Volume"]);

            // A service invoice of the MOBIL line for an industrial customer runs through the sales pipeline.
            await SqlAsync("insert into unibase_syncsettings (sourcename) select 'Mobil_L360' where not exists (select 1 from unibase_syncsettings where sourcename = 'Mobil_L360')");
            // A new line of business with the name the check is asked about. Its id is passed as
            // lobid below.
            long mobil = await IdAsync("insert into galmeliocmn_lobs (lobname) values ('MOBIL') returning lobid");
            // The tag is inserted only when missing, then the lowest id with that name and tenant
            // is selected, so repeated runs reuse one tag.
            long industrial = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) select 'Industrial', 1 where not exists (select 1 from unibasecmn_tags where tagname = 'Industrial' and tenantid = 1); select tagid from unibasecmn_tags where tagname = 'Industrial' and tenantid = 1 order by tagid limit 1");
            long kind = await IdAsync("insert into unibasecmn_tags (tagname, parentid) values ('Cement', @p) returning tagid", ("p", industrial));
            // The child tag is recorded both with parentid and in unibasecmn_tagparents.
            await SqlAsync("insert into unibasecmn_tagparents (tagid, parentid) values (@k, @p)", ("k", kind), ("p", industrial));
            // The open buyer is tagged with the child tag; the closed contact gets no tag.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid) values (@k, @b)", ("k", kind), ("b", buyer));
            // Type 14 for the tagged buyer gives true. The untagged closed contact gives false,
            // and type 1 for the same buyer gives false.
            Assert.True((bool)(await _host.GetAsync($"/select/galmelio/transact/invoice/CheckIsEnableSalesPipeline?invoicetype=14&lobid={mobil}&organizationid={buyer}"))["Result"]);
            Assert.False((bool)(await _host.GetAsync($"/select/galmelio/transact/invoice/CheckIsEnableSalesPipeline?invoicetype=14&lobid={mobil}&organizationid={gone}"))["Result"]);
            Assert.False((bool)(await _host.GetAsync($"/select/galmelio/transact/invoice/CheckIsEnableSalesPipeline?invoicetype=1&lobid={mobil}&organizationid={buyer}"))["Result"]);
        }

        /// <summary>A sale of 10 widgets dated on its own day, a purchase of 20 of them at 60 before it, the COG ledger setting of the
        /// sale's line of business and the voucher form the cost of goods is posted through.</summary>
        private static async Task<(Invoice Sale, long Debit, long Credit)> CostOfGoodsAsync(DateTime day)
        {
            // Builds the sale, moves its journal to the given day, and adds a purchase of the same
            // item the day before. It also adds a cost-of-goods ledger setting for the sale's line
            // of business and registers the voucher form, then returns the sale with the debit and
            // credit ledgers.
            var sale = await InvoiceAsync();
            await SqlAsync("update galmeliotransact_journals set journaldate = @d where journalid = @i", ("d", day), ("i", sale.Id));
            // The purchase journal is dated one day before the sale and totals 1200, that is 20 at
            // 60.
            long purchase = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount) values (@d, 'PI', 1200) returning journalid", ("d", day.AddDays(-1)));
            // The purchase is an invoice of type 2 with the sale's stage, line of business and
            // organization, but no versionguid or app.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, stageid, invoicetypeid, lobid, organizationid) values (@p, @s, 2, @l, @o)", ("p", purchase), ("s", sale.Stage), ("l", sale.Lob), ("o", sale.Org));
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid) values (@p) returning journalentryid", ("p", purchase));
            // The purchase line has a quantity and unit price only; there is no invoice item row
            // for it.
            await SqlAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice) values (@e, @i, 20, 60)", ("e", entry), ("i", sale.Item));
            long debit = await IdAsync("insert into galmeliotransact_ledgers (ledgername) values ('Cost of goods') returning ledgerid");
            long credit = await IdAsync("insert into galmeliotransact_ledgers (ledgername) values ('Stock') returning ledgerid");
            // Setting type 2 for the sale's line of business at branch 0, with stock as the credit
            // account and cost of goods as the debit.
            await SqlAsync("insert into galmeliotransact_inventoryledgersettings (inventoryledgersettingtypeid, creditaccount, debitaccount, lobid, branchid) values (2, @c, @d, @l, 0)", ("c", credit), ("d", debit), ("l", sale.Lob));
            // Registers the voucher generation form on the journals table, keyed by journalid.
            await AddFormAsync("GalmelioTransact_itemreconciliation_vouchergenerate", "galmeliotransact_journals", "journalid");
            return (sale, debit, credit);
        }

        /// <summary>
        /// Polls for the system-generated journal whose refid is the invoice id as text, reading
        /// one column. It makes up to 50 tries 100 ms apart and returns null when nothing appears,
        /// which then fails the caller's cast or comparison.
        /// </summary>
        private static async Task<object> VoucherAsync(long invoice, string column)
        {
            for (int i = 0; i < 50; i++)
            {
                // The column name is put into the SQL text, and the invoice id is compared as a
                // string parameter.
                var value = await SqlAsync($"select {column} from galmeliotransact_journals where refid = @r and issystemgenerated", ("r", invoice.ToString()));
                if (value != null) return value;
                await Task.Delay(100);
            }
            return null;
        }

        /// <summary>
        /// Cost of goods comes out of a resave over a date range, a stage change from draft to
        /// final, UpdateCOG by invoice number, and the post form action. Each route yields a 600
        /// voucher taken first in, first out from the earlier purchase, and a second UpdateCOG
        /// leaves a single voucher.
        /// </summary>
        [Fact]
        public async Task Cost_of_goods_is_allocated_first_in_first_out_and_posted_as_a_voucher()
        {
            // Each CostOfGoodsAsync call gets its own day, so a one-day range reaches only that
            // sale.
            var (sale, debit, credit) = await CostOfGoodsAsync(new DateTime(2023, 2, 3));
            var result = await _host.PostAsync("/action/galmelio/transact/invoice/ResaveCOG?FromDate=2023-02-03&ToDate=2023-02-03&InvoiceTypeId=1");
            Assert.Equal("COG Saved Successfully", (string)result["Message"]);
            Assert.Equal(600m, (decimal)await VoucherAsync(sale.Id, "totalamount")); // 10 taken from the purchase at 60
            // The voucher's first ledger is the debit (cost of goods) and its second the credit
            // (stock).
            Assert.Equal(debit, Convert.ToInt64(await VoucherAsync(sale.Id, "firstledgerid")));
            Assert.Equal(credit, Convert.ToInt64(await VoucherAsync(sale.Id, "secondledgerid")));
            // The allocation row records all 10 sold units against the sale's line.
            Assert.Equal(10m, (decimal)await SqlAsync("select allocatedquantity from galmeliotransact_cogsallocation where salesinvoiceitemid = @l", ("l", sale.ItemLine)));

            // A sale moved from draft to final gets its cost of goods when the stage change is saved.
            var (final, _, _) = await CostOfGoodsAsync(new DateTime(2023, 3, 4));
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            // Draft is ref 9 and final ref 11. The invoice is set to the final stage first, then
            // the provider is posted the draft as old and the final as new.
            long draft = await StageAsync(app, "Draft", 9);
            long done = await StageAsync(app, "Final", 11);
            await SqlAsync("update galmeliotransact_invoices set stageid = @s where invoiceid = @i", ("s", done), ("i", final.Id));
            await _host.PostAsync("/field/Galmelio.Transact.Invoices.ActionProviders.CostOfGoodsStageChangeActionProvider?event=changed", new { versionguid = final.Guid, oldId = draft, newId = done });
            Assert.Equal(600m, (decimal)await VoucherAsync(final.Id, "totalamount"));

            // The same by invoice number (UpdateCOG), and from the invoice form's posted values (CostOfGoodsPost).
            var (listed, _, _) = await CostOfGoodsAsync(new DateTime(2023, 4, 5));
            // InvoiceList takes journal numbers, not ids.
            Assert.Equal("COG Updated Successfully", (string)(await _host.PostAsync("/action/galmelio/transact/invoice/UpdateCOG", new { InvoiceList = new[] { listed.No } }))["Message"]);
            Assert.Equal(600m, (decimal)await VoucherAsync(listed.Id, "totalamount"));
            // Saved again, the invoice keeps its one voucher.
            await _host.PostAsync("/action/galmelio/transact/invoice/UpdateCOG", new { InvoiceList = new[] { listed.No } });
            // After the second UpdateCOG the count of system-generated journals for the refid is
            // still 1.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_journals where refid = @r and issystemgenerated", ("r", listed.Id.ToString())));
            var (posted, _, _) = await CostOfGoodsAsync(new DateTime(2023, 5, 6));
            // The post action gets the invoice fields in RequestObj.invoiceitem: type 1, status 3,
            // line of business and an ISO date string.
            await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.CostOfGoodsPostActionProvider", new
            {
                defaultPKValue = posted.Id,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_invoices", Parameters = new { versionguid = posted.Guid } } },
                    RequestObj = new { invoiceitem = new { InvoiceId = posted.Id, InvoiceTypeId = 1, InvoiceStatusId = 3, LobId = posted.Lob, InvoiceDate = "2023-05-06" } }
                }
            });
            Assert.Equal(600m, (decimal)await VoucherAsync(posted.Id, "totalamount"));
        }

        /// <summary>
        /// The Biz pre-action finds an integration's cancelled invoice by number and returns its
        /// journal id with iscancelled set, and it refuses an unknown number. The parsing
        /// pre-action refuses a request without a buyer and places a named one onto its
        /// organization and address. The portability pre-action passes a non-integration request
        /// through.
        /// </summary>
        [Fact]
        public async Task Integration_pre_actions_find_the_invoice_to_void_and_refuse_what_they_cannot_place()
        {
            var invoice = await InvoiceAsync();
            // isintegration=true with defaultPKValue 0 means the invoice is found by InvoiceNo
            // alone.
            const string biz = "/form/Galmelio.Transact.Invoices.ActionProviders.Biz_InvoiceActionProvider";
            var cancel = await _host.PostAsync(biz, new { defaultPKValue = 0, requestObject = new { isintegration = true, InvoiceNo = invoice.No, Cancelled = true } });
            Assert.Equal(invoice.Id, (long)cancel["Result"]["Obj"]["journalid"]);
            Assert.True((bool)cancel["Result"]["Obj"]["iscancelled"]);
            // A number built from a new Guid matches no invoice.
            var unknown = await _host.PostAsync(biz, new { defaultPKValue = 0, requestObject = new { isintegration = true, InvoiceNo = "NO-" + Guid.NewGuid(), Cancelled = true } }, ok: false);
            Assert.StartsWith("Invoice is not generated yet with InvoiceNo", (string)unknown["Message"]);

            // A parsed invoice names its buyer; without one it is refused.
            var parsed = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.InvoiceParsingActionProvider", new { defaultPKValue = 0, requestObject = new { isintegration = true, InvoiceNo = invoice.No } }, ok: false);
            Assert.Equal("Buyer Name not found", (string)parsed["Message"]);
            // A buyer named is placed: the values go on with its organization and address.
            string buyer = (string)await SqlAsync("select contactname from galmeliocrm_contacts where contactid = @o", ("o", invoice.Org));
            // The buyer name is read back from the invoice's contact. InvoiceItems is an empty
            // array.
            parsed = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.InvoiceParsingActionProvider", new { defaultPKValue = 0, requestObject = new { isintegration = true, InvoiceNo = invoice.No, BuyerName = buyer, InvoiceItems = new object[0] } });
            Assert.Equal(invoice.Org, (long)parsed["Result"]["Obj"]["organizationid"]);
            // The address placed is the invoice's billing address, which is the organization's
            // only address.
            Assert.Equal(await IdAsync("select billtoaddressid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)), (long)parsed["Result"]["Obj"]["billtoaddressid"]);

            // Outside an integration the form's values go on unchanged.
            var plain = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.InvoiceItemPortabilityPreactionProvider", new { defaultPKValue = 0, requestObject = new { invoiceid = invoice.Id } });
            // CanContinue is true, and the invoiceid comes back in Obj as it was sent.
            Assert.True((bool)plain["Result"]["CanContinue"]);
            Assert.Equal(invoice.Id, (long)plain["Result"]["Obj"]["invoiceid"]);
        }

        /// <summary>
        /// The split expense pre-action refuses when the shares would exceed the split total. An
        /// edited share counts with its new amount instead of its saved one, while shares posted as
        /// a SplitItems JSON string are added to the saved ones.
        /// </summary>
        [Fact]
        public async Task SplitExpenses_refuses_shares_beyond_the_split_total()
        {
            // A split total of 1000 with saved shares of 400 and 300.
            long split = await IdAsync("insert into galmeliotransact_splitexpenses (splittotal) values (1000) returning splitexpenseid");
            await SqlAsync("insert into galmeliotransact_splitexpenseitems (splitexpenseid, splititemamount) values (@s, 400)", ("s", split));
            long second = await IdAsync("insert into galmeliotransact_splitexpenseitems (splitexpenseid, splititemamount) values (@s, 300) returning splititemid", ("s", split));
            const string path = "/form/Galmelio.Transact.Invoices.ActionProviders.SplitExpensesPreActionProvider";

            // The share being edited replaces its saved amount: 400 + 600 fits 1000, 400 + 700 does not.
            await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { splitexpenseid = split, splititemid = second, splititemamount = 600 } });
            // 400 + 700 = 1100 exceeds 1000.
            var over = await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { splitexpenseid = split, splititemid = second, splititemamount = 700 } }, ok: false);
            Assert.Equal("Sum of Split Item's Total should not be Greater Than Split Total", (string)over["Message"]);

            // New shares add to the saved ones: 400 + 300 + 200 fits, + 400 does not.
            await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { SplitItems = $"[{{\"splitexpenseid\":{split},\"splititemamount\":200}}]" } });
            // SplitItems is a JSON text, not an array: 400 + 300 + 400 = 1100 is refused with code
            // "1".
            var beyond = await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { SplitItems = $"[{{\"splitexpenseid\":{split},\"splititemamount\":400}}]" } }, ok: false);
            Assert.Equal("1", (string)beyond["Code"]);
            // A saved share posted in the list again stands for its saved amount: 400 + 500 fits.
            Assert.Equal("Sucess", (string)(await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { SplitItems = $"[{{\"splitexpenseid\":{split},\"splititemid\":{second},\"splititemamount\":500}}]" } }))["Message"]);
        }

        [Fact]
        public async Task ChangeManagers_hands_the_customers_of_a_line_of_business_to_the_new_manager()
        {
            // ChangeManagers moves the managers row for the old employee in the given line of
            // business to the new employee. The customers app is made sure of, and the
            // organization gets a versionguid before the call.
            var invoice = await InvoiceAsync();
            await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers", "galmeliocrm_contacts");
            await SqlAsync("update galmeliocrm_contacts set versionguid = @g where contactid = @o", ("g", Guid.NewGuid().ToString()), ("o", invoice.Org));
            // The organization's address, which InvoiceAsync made the invoice's only one.
            long address = await IdAsync("select contactaddressid from galmeliocrm_contactaddress where contactid = @o", ("o", invoice.Org));
            // A managers row for the old salesperson, tied to the line of business and that
            // address.
            long manager = await IdAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid) values (@l, @a, @e) returning managerid", ("l", invoice.Lob), ("a", address), ("e", invoice.SalesPerson));
            long newManager = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Nina New') returning contactid");

            // The body names the line of business, the old and new employee, and a date range that
            // contains the invoice's date.
            var result = await _host.PostAsync("/action/galmelio/transact/invoices/changemanagers", new { LobId = invoice.Lob, OldEmployeeId = invoice.SalesPerson, EmployeeId = newManager, InvoiceDate = "2024-01-01", InvoiceToDate = "2024-12-31" });
            Assert.Equal("Manager Updated Successfully", (string)result["Message"]);
            Assert.Equal(newManager, await IdAsync("select employeeid from galmeliocrm_managers where managerid = @m", ("m", manager)));
        }

        [Fact]
        public async Task InvoiceItem_post_action_saves_the_posted_lines_under_their_terms()
        {
            var invoice = await InvoiceAsync();
            // The ledger and tax group are read back from the invoice's one entry and reused for
            // the posted term and line.
            long account = await IdAsync("select ledgerid from galmeliotransact_journalentries where journalid = @i", ("i", invoice.Id));
            long taxGroup = await IdAsync("select taxgroupid from galmeliotransact_journalentries where journalid = @i", ("i", invoice.Id));
            const string path = "/form/Galmelio.Transact.Invoices.ActionProviders.InvoiceItemActionProvider";
            // The same DocParameters are reused for the save and for the cancellation post.
            var docs = new[] { new { DocType = "galmeliotransact_invoices", Parameters = new { versionguid = invoice.Guid, invoiceid = invoice.Id } } };
            // Invoice type 2 with one term of 1500 and 270 tax, and one line of 5 at 100.
            await _host.PostAsync(path, new
            {
                defaultPKValue = invoice.Id,
                requestObject = new
                {
                    DocParameters = docs,
                    RequestObj = new
                    {
                        invoiceitem = new
                        {
                            InvoiceId = invoice.Id, InvoiceTypeId = 2, LobId = invoice.Lob, OrganizationId = invoice.Org, InvoiceDate = "2024-05-01",
                            InvoiceTerms = new[] { new { AccountId = account, TaxGroupId = taxGroup, TotalAmount = 1500m, TaxAmount = 270m } },
                            InvoiceItems = new[] { new { ItemId = invoice.Item, Quantity = 5m, UnitPrice = 100m, TaxGroupId = taxGroup, AccountId = account } }
                        }
                    }
                }
            });
            // The term total saved is the posted 1500, not derived from the line's 500.
            Assert.Equal(1500m, (decimal)await SqlAsync("select totalamount from galmeliotransact_invoiceterms where invoiceid = @i", ("i", invoice.Id)));
            var lines = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getinvoiceitemsbyinvoiceid?invoiceid={invoice.Id}&isreturn=true&itemid=0"))["Result"];
            // With isreturn=true both lines come back: the original 10 and the posted 5.
            Assert.Equal(new[] { 10m, 5m }, lines.Select(x => (decimal)x["Quantity"]).ToArray());
            // The new line's row total is 5 x 100 = 500.
            Assert.Equal(500m, (decimal)lines[1]["RowTotal"]);

            // A cancelled invoice is voided instead.
            await _host.PostAsync(path, new { defaultPKValue = invoice.Id, requestObject = new { DocParameters = docs, RequestObj = new { iscancelled = true, invoiceid = invoice.Id } } });
            // After the cancellation post, no term remains for the invoice.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_invoiceterms where invoiceid = @i", ("i", invoice.Id)));

            // A return of an original with nothing left to pay (total 0) moves the original to its returned stage.
            var original = await InvoiceAsync(refStatus: 5, stageName: "Paid");
            // Both returned stages below share ref status 20 in the sales invoice app, at indexes
            // 98 and 99.
            var sales = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            long returned = await StageAsync(sales, "Returned", 20, 98);
            await StageAsync(sales, "Partial Returned", 20, 99);
            // A journal total of 0 marks the original as having nothing left to pay.
            await SqlAsync("update galmeliotransact_journals set totalamount = 0 where journalid = @i", ("i", original.Id));
            var salesReturn = await InvoiceAsync(type: 3);
            // refinvoiceid ties the return to the original.
            await SqlAsync("update galmeliotransact_invoices set refinvoiceid = @o where invoiceid = @r", ("o", original.Id), ("r", salesReturn.Id));
            // The return is posted with no terms and no items; the assertion below reads the
            // original's stage.
            await _host.PostAsync(path, new
            {
                defaultPKValue = salesReturn.Id,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_invoices", Parameters = new { versionguid = salesReturn.Guid, invoiceid = salesReturn.Id } } },
                    RequestObj = new { invoiceitem = new { InvoiceId = salesReturn.Id, InvoiceTypeId = 3, LobId = salesReturn.Lob, OrganizationId = salesReturn.Org, InvoiceDate = "2024-05-01", InvoiceTerms = new object[0], InvoiceItems = new object[0] } }
                }
            });
            // The original moves to the stage named Returned, not to Partial Returned.
            Assert.Equal(returned, await IdAsync("select stageid from galmeliotransact_invoices where invoiceid = @i", ("i", original.Id)));
        }

        /// <summary>
        /// The ITP save action pushes a confirmed invoice and then flags it pushed and locked. The
        /// retrieve action reads the customer's points as a discount value at 10%, and the adjust
        /// action redeems points from that balance. The select method answers only once a form
        /// action names the retrieve provider.
        /// </summary>
        [Fact]
        public async Task ITP_pushes_a_confirmed_MOBIL_invoice_and_reads_the_customers_loyalty_points()
        {
            var invoice = await InvoiceAsync();
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            // A new ref 13 stage; the invoice is moved to it below together with the new line of
            // business.
            long won = await StageAsync(app, "Won", 13);
            long mobil = await IdAsync("insert into galmeliocmn_lobs (lobname) values ('MOBIL') returning lobid");
            long customers = await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers", "galmeliocrm_contacts");
            // A globalcin of GC plus 10 hex characters, written on the organization along with
            // tenant 1.
            string gcin = "GC" + Guid.NewGuid().ToString("N").Substring(0, 10);
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) select 1, 'Tenant' where not exists (select 1 from unibase_tenants where tenantid = 1)");
            await SqlAsync("update galmeliocrm_contacts set globalcin = @g, tenantid = 1 where contactid = @o", ("g", gcin), ("o", invoice.Org));
            // The organization is registered in the customers app at the invoice's first stage.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, installedappid, stageid, statusid) values (@o, @a, @s, 1)", ("o", invoice.Org), ("a", customers), ("s", invoice.Stage));
            await SqlAsync("update galmeliotransact_invoices set lobid = @l, stageid = @s where invoiceid = @i", ("l", mobil), ("s", won), ("i", invoice.Id));
            // The points item with SKU ITPLoyaltyPoints is added only when no item has that SKU
            // yet.
            await SqlAsync("insert into galmeliotransact_items (itemname, sku, productid) select 'Loyalty points', 'ITPLoyaltyPoints', productid from galmeliotransact_items where itemid = @i " +
                                       "and not exists (select 1 from galmeliotransact_items where sku = 'ITPLoyaltyPoints')", ("i", invoice.Item));

            // A push that does not reach the programme leaves the invoice open to be pushed again.
            string services = Environment.GetEnvironmentVariable("GALMELIO_INTEGRATIONS");
            // The integrations address is swapped for one the push cannot reach. The finally
            // restores the old value even if the post throws, since the variable is shared by the
            // whole test process.
            Environment.SetEnvironmentVariable("GALMELIO_INTEGRATIONS", "http://127.0.0.1:9");
            try { await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_SaveInvoiceActionProvider", new { defaultPKValue = invoice.Id, requestObject = new { isconfirmed = true } }); }
            finally { Environment.SetEnvironmentVariable("GALMELIO_INTEGRATIONS", services); }
            // coalesce makes a null flag read as false. After the failed push the invoice is
            // neither pushed nor locked.
            Assert.False((bool)await SqlAsync("select coalesce(isitppushed or issystemlock, false) from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));
            await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_SaveInvoiceActionProvider", new { defaultPKValue = invoice.Id, requestObject = new { isconfirmed = true } });
            // The retry, with the real address, sets both isitppushed and issystemlock.
            Assert.True((bool)await SqlAsync("select isitppushed and issystemlock from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));

            // The invoice pushed, the customer has points in the programme, offered as a discount line.
            var points = await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPointsActionProvider", new { requestObject = new { organizationid = invoice.Org, lobid = mobil } });
            Assert.True((decimal)points["Result"]["Obj"]["AddlDisountValue"] > 0, points.ToString());
            // The discount percent comes back as 10.
            Assert.Equal(10m, (decimal)points["Result"]["Obj"]["AddlDiscountPercent"]);

            // Redeeming one point of the balance read adjusts the customer's balance.
            decimal balance = (decimal)points["Result"]["Obj"]["AddlDisountValue"];
            // The lock is cleared and the balance read is stored with 1 redemption point at 10%,
            // which is what the adjust action reads from the invoice.
            await SqlAsync("update galmeliotransact_invoices set issystemlock = false, pointsbalance = @b, redemptionpoints = 1, redemptionpercentage = 10 where invoiceid = @i", ("b", balance), ("i", invoice.Id));
            await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_AdjustLoyaltyPointsActionProvider", new { defaultPKValue = invoice.Id, requestObject = new { isconfirmed = true } });
            points = await _host.PostAsync("/form/Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPointsActionProvider", new { requestObject = new { organizationid = invoice.Org, lobid = mobil } });
            // The balance read again is one point lower.
            Assert.Equal(balance - 1, (decimal)points["Result"]["Obj"]["AddlDisountValue"]);

            // Through the select method once the ITP action is enabled.
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, uniqueid, statusid) values ('ITP', 'Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPoints', @u, 1)", ("u", Galmelio.Transact.Actions.ITP_RetrieveLoyaltyPoints.ToString()));
            // With the form action row in place, the select method returns the same value the
            // retrieve action just gave.
            var selected = await _host.GetAsync($"/select/galmelio/transact/invoice/getitp_loyaltipoints?organizationid={invoice.Org}&lobid={mobil}");
            Assert.Equal((decimal)points["Result"]["Obj"]["AddlDisountValue"], (decimal)selected["Result"]["AddlDisountValue"]);
            // The row is deleted so the earlier refusal test still finds ITP not enabled.
            await SqlAsync("delete from unibase_formactions where controllerclass = 'Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPoints'");
        }

        [Fact]
        public async Task UpdateInvoice_refuses_an_unknown_invoice_number_and_lets_a_cancellation_through()
        {
            // SalesFormAsync registers the sales invoice form with its line action. Only the
            // invoice and form id are needed here, and the post builder is discarded.
            var (invoice, _, form) = await SalesFormAsync();
            const string path = "/form/Galmelio.Transact.Invoices.ActionProviders.UpdateInvoiceActionProvider";
            // "NO-" plus the invoice id matches no journal number, and the message quotes it.
            var unknown = await _host.PostAsync(path, new { defaultPKValue = 0, requestObject = new { InvoiceNo = "NO-" + invoice.Id } }, ok: false);
            Assert.Equal($"this invoice :NO-{invoice.Id}' not found", (string)unknown["Message"]);
            long app = await AppAsync("Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice", "galmeliotransact_invoices");
            // The same make-sure step as in the void test: a ref 6 Void stage at index 99,
            // inserted only if the app has none.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, statusid) select @a, 'Void', @ss, 99, 1 where not exists (select 1 from unibase_stages s join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where s.installedappid = @a and ss.refstatusid = 6)", ("ss", await StageStatusAsync(6)), ("a", app));
            var cancelled = await _host.PostAsync(path, new { defaultPKValue = invoice.Id, requestObject = new { InvoiceNo = invoice.No, Cancelled = true } });
            // PkValue is the invoice id, which was passed as defaultPKValue.
            Assert.Equal(invoice.Id, (long)cancelled["Result"]["PkValue"]);
            // The cancellation is saved through the sales invoice form, whose line action voids the invoice.
            Assert.Equal("Void|0.00|0", (string)await SqlAsync("select s.stagename || '|' || j.totalamount::numeric(18,2) || '|' || (select count(*) from galmeliotransact_invoiceitems where invoiceitemid = @l) from galmeliotransact_invoices i " +
                "join galmeliotransact_journals j on j.journalid = i.invoiceid join unibase_stages s on s.stageid = i.stageid where i.invoiceid = @i", ("i", invoice.Id), ("l", invoice.ItemLine)));
            // The test removes the form's actions so other tests use the shared form without the
            // line action.
            await SqlAsync("delete from unibase_formactions where formid = @f", ("f", form));
        }

        /// <summary>The sales invoice form as the program keeps it, in the app given (the invoice a journal, its parent; the invoice line post-action),
        /// the Sales journal type, and 18% of the tax group given to a new Output GST ledger; gives the form and the ledger.</summary>
        internal static async Task<(long Form, long TaxLedger)> SalesInvoiceFormAsync(long app, long taxGroup)
        {
            // Registers the sales invoice form on the invoices table and points it at the given
            // app, with journals as its parent table. It joins the invoice item action once, makes
            // sure the Sales journal type exists, and adds an 18% tax of the given group posting
            // to a new Output GST ledger.
            const string form = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm";
            await AddFormAsync(form, "galmeliotransact_invoices", "invoiceid");
            // The update's returning clause gives the form id that the action rows below need.
            long formId = await IdAsync("update unibase_forms set forminstalledappid = @a, parenttablename = 'galmeliotransact_journals', parentpkcolumn = 'journalid' where uniquename = @f returning formid", ("a", app), ("f", form));
            // The action row is inserted only if the form does not already have it, since several
            // tests call this.
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) select 'InvoiceItem', @c, @f where not exists (select 1 from unibase_formactions where formid = @f and controllerclass = @c)",
                ("c", "Galmelio.Transact.Providers.ActionProviders.Invoices.InvoiceItemActionProvider"), ("f", formId));
            // The Sales journal type is identified by its systemname and inserted once.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname) select 'Sales', @s where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", "Galmelio_Sales_Transact_Transact_Sample_Sales"));
            // Only the tax code from TaxesTests.TaxGroupAsync is used; the tax row ties it to the
            // given group.
            var (_, code, _) = await TaxesTests.TaxGroupAsync();
            long ledger = await AccountingTests.NewLedgerAsync("Output GST");
            // An 18% rate and amount percent, so a 700 line total gives 126 tax.
            await SqlAsync("insert into galmeliotransact_taxes (taxgroupid, taxcodeid, ledgerid, amountpercent, rate, statusid, tenantid) values (@g, @c, @l, 18, 18, 1, 1)", ("g", taxGroup), ("c", code), ("l", ledger));
            // Returns the form id and the Output GST ledger.
            return (formId, ledger);
        }

        /// <summary>The sales invoice form (SalesInvoiceFormAsync, in the app and tax group of a new invoice) and what its save reads for
        /// the customer of that invoice: the customer's account (Acme), a series; the form's post of a confirmed invoice of the key, number and lines (item, quantity, price) given.
        /// The test takes the line action off the form again (the other tests keep the shared form without it).</summary>
        private static async Task<(Invoice Invoice, Func<long, string, (long Line, long Item, decimal Quantity, decimal Price)[], object> Post, long Form)> SalesFormAsync()
        {
            var invoice = await InvoiceAsync();
            // The invoice's own tax group is reused for the form's lines, so they carry the 18%
            // tax added to it.
            long tax = await IdAsync("select taxgroupid from galmeliotransact_journalentries where journalid = @i", ("i", invoice.Id));
            // The form is attached to the app read from the invoice row.
            long formId = (await SalesInvoiceFormAsync(await IdAsync("select installedappid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)), tax)).Form;
            // The customer's ledger in contact details is the account that the form's save debits.
            await SqlAsync("insert into galmeliotransact_contactdetails (contactid, ledgerid) values (@o, @l)", ("o", invoice.Org), ("l", await AccountingTests.NewLedgerAsync("Acme", invoice.Org)));
            // The sales ledger of the invoice's term is the account every posted line credits.
            long sales = await IdAsync("select ledgerid from galmeliotransact_invoiceterms where invoiceid = @i", ("i", invoice.Id));
            // Each invoice gets its own prefix "SI" + id + "/", next number 1 and padding 4, so
            // the first save gets SI{id}/0001 and the next SI{id}/0002.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('SI', @p, 1, 4, 1) returning seriesid", ("p", "SI" + invoice.Id + "/"));
            // The billing address is used as both bill-from and bill-to in the posted body.
            long address = await IdAsync("select billfromaddressid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id));
            // The post builder takes an id and number, 0 and "" for a new invoice or the saved id
            // and number to save again. Each line tuple gives the line id (0 for a new line),
            // item, quantity and price; the sales ledger and tax group are filled in. The header
            // uses the invoice's stage, salesperson, organization, line of business, the series,
            // type 1 and status 3.
            return (invoice, (id, no, lines) => new
            {
                invoiceid = id, journalid = id, journalno = no, invoicetypeid = 1, invoicestatusid = 3, stageid = invoice.Stage, salespersonid = invoice.SalesPerson, organizationid = invoice.Org, billfromaddressid = address, billtoaddressid = address, lobid = invoice.Lob, seriesid = series, journaldate = "2024-06-10",
                invoiceitem = new { InvoiceItems = lines.Select(l => new { InvoiceItemId = l.Line, ItemId = l.Item, l.Quantity, UnitPrice = l.Price, AccountId = sales, TaxGroupId = tax }) }
            }, formId);
        }

        /// <summary>The invoice's number and total | its entries (ledger debit/credit) | its allocations (type debit/credit) | its lines (quantity x price).</summary>
        private static async Task<string> BooksAsync(long id) => (string)await SqlAsync("select j.journalno || '|' || j.totalamount::numeric(18,2) || '|' || " +
            "(select string_agg(l.ledgername || ' ' || e.debit::numeric(18,2) || '/' || e.credit::numeric(18,2), ', ' order by e.debit desc, e.credit desc) from galmeliotransact_journalentries e join galmeliotransact_ledgers l on l.ledgerid = e.ledgerid where e.journalid = j.journalid) || '|' || " +
            "(select string_agg(a.alloctypeid || ' ' || a.debit::numeric(18,2) || '/' || a.credit::numeric(18,2), ', ' order by a.alloctypeid) from galmeliotransact_journalallocs a where a.journalid = j.journalid) || '|' || " +
            "(select string_agg(ji.quantity::int || 'x' || ji.unitprice::int, ', ' order by ji.unitprice desc) from galmeliotransact_journalitems ji join galmeliotransact_invoiceitems ii on ii.invoiceitemid = ji.journalitemid " +
            "join galmeliotransact_journalentries e on e.journalentryid = ji.journalentryid where e.journalid = j.journalid) from galmeliotransact_journals j where j.journalid = @i", ("i", id));

        [Fact]
        public async Task Sales_invoice_form_saves_a_new_invoice_and_a_changed_one_through_the_invoice_journal()
        {
            // Saving through the form numbers the invoice from the series and writes the journal's
            // entries, allocation and lines. Saving again with the line ids keeps the same
            // journal, recomputes the total, and splits lines under different ledgers into
            // separate terms.
            var (invoice, post, form) = await SalesFormAsync();
            // A second item on the widget's product, with SKU N- plus the widget's id.
            long nut = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount) select 'Nut', 'N-' || itemid, productid, 1, 1 from galmeliotransact_items where itemid = @i returning itemid", ("i", invoice.Item));
            // The form save endpoint; its Result is the new journal and invoice id.
            const string path = "/forms/Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm/save";
            // The header's refno and description are the journal's; the lines keep their own (none posted).
            var body = JObject.FromObject(post(0, "", new[] { (0L, invoice.Item, 2m, 250m), (0L, nut, 4m, 50m) }));
            // The header refno and description are added to the post body; the assertion below
            // reads the refno from the journal.
            body["refno"] = "PO-77";
            body["description"] = "December supply";
            // Its dates day first, as the host's culture writes them.
            body["journaldate"] = "10/12/2026";
            // Both dates are day-first strings, and they are read back below in ISO form.
            body["duedate"] = "09/01/2027";
            var saved = await _host.PostAsync(path, body);
            Assert.Equal("Saved", (string)saved["Message"]);
            long id = (long)saved["Result"];
            // The series' first number with padding 4.
            string no = $"SI{invoice.Id}/0001";
            // The books are 2 x 250 + 4 x 50 = 700 credited to Sales, and 700 x 18% = 126 credited
            // to Output GST. The customer ledger is debited 826 = 700 + 126, and an allocation of
            // type 1 debits the same 826.
            Assert.Equal($"{no}|826.00|Acme 826.00/0.00, Sales 0.00/700.00, Output GST 0.00/126.00|1 826.00/0.00|2x250, 4x50", await BooksAsync(id));
            // Both dates come back as the year-month-day of the day-first strings posted.
            Assert.Equal("2026-12-10|2027-01-09", (string)await SqlAsync("select to_char(j.journaldate, 'YYYY-MM-DD') || '|' || to_char(i.duedate, 'YYYY-MM-DD') from galmeliotransact_journals j join galmeliotransact_invoices i on i.invoiceid = j.journalid where j.journalid = @i", ("i", id)));
            // The journal keeps the refno, while each line's refno and description read as empty,
            // joined as ":, :".
            Assert.Equal("PO-77|:, :", (string)await SqlAsync("select j.refno || '|' || (select string_agg(coalesce(ji.refno, '') || ':' || coalesce(ji.description, ''), ', ') from galmeliotransact_journalitems ji " +
                "join galmeliotransact_journalentries e on e.journalentryid = ji.journalentryid where e.journalid = j.journalid) from galmeliotransact_journals j where j.journalid = @i", ("i", id)));

            // Saved again with 8 nuts: the same journal, number and lines, for 900 and its 162 tax.
            Task<long> LineAsync(long item) => IdAsync("select ji.journalitemid from galmeliotransact_journalitems ji join galmeliotransact_journalentries e on e.journalentryid = ji.journalentryid where e.journalid = @i and ji.itemid = @t", ("i", id), ("t", item));
            // LineAsync finds each saved line by item, so the resave updates those lines instead
            // of adding new ones.
            Assert.Equal("Saved", (string)(await _host.PostAsync(path, post(id, no, new[] { (await LineAsync(invoice.Item), invoice.Item, 2m, 250m), (await LineAsync(nut), nut, 8m, 50m) })))["Message"]);
            // With 8 nuts the lines total 500 + 400 = 900, the tax is 162 and the total 1062, with
            // the same number.
            Assert.Equal($"{no}|1062.00|Acme 1062.00/0.00, Sales 0.00/900.00, Output GST 0.00/162.00|1 1062.00/0.00|2x250, 8x50", await BooksAsync(id));

            // Lines under two ledgers make two terms; the invoice's own tax and assessable adjustments go to the first term only.
            var twoTerms = JObject.FromObject(post(0, "", new[] { (0L, invoice.Item, 2m, 250m), (0L, nut, 4m, 50m) }));
            // The nut line now credits a new Services ledger, so the lines fall under two terms.
            twoTerms["invoiceitem"]["InvoiceItems"][1]["AccountId"] = await AccountingTests.NewLedgerAsync("Services");
            // The invoice's own tax adjustment of 1 and assessable adjustment of 10 go only to the
            // first term, the Sales term.
            twoTerms["invoiceitem"]["TaxAdjustment"] = 1m;
            twoTerms["invoiceitem"]["AssessableAdjustment"] = 10m;
            long split = (long)(await _host.PostAsync(path, twoTerms))["Result"];
            // Sales is 500 + 10 = 510 and Services 200, the tax is 126 + 1 = 127, and the total is
            // 510 + 200 + 127 = 837, numbered 0002.
            Assert.Equal($"SI{invoice.Id}/0002|837.00|Acme 837.00/0.00, Sales 0.00/510.00, Services 0.00/200.00, Output GST 0.00/127.00|1 837.00/0.00|2x250, 4x50", await BooksAsync(split));
            await SqlAsync("delete from unibase_formactions where formid = @f", ("f", form));
        }

        [Fact]
        public async Task UpdateInvoice_saves_the_invoice_again_through_the_sales_invoice_form()
        {
            var (invoice, post, form) = await SalesFormAsync();
            // A one-line save: 2 at 250.
            long id = (long)(await _host.PostAsync("/forms/Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm/save", post(0, "", new[] { (0L, invoice.Item, 2m, 250m) })))["Result"];
            string books = await BooksAsync(id);
            // The books are 500 to Sales, 90 to Output GST, and 590 to the customer ledger and its
            // allocation.
            Assert.Equal($"SI{invoice.Id}/0001|590.00|Acme 590.00/0.00, Sales 0.00/500.00, Output GST 0.00/90.00|1 590.00/0.00|2x250", books);
            // The stored total is zeroed, so the equality after the update shows the total was
            // rebuilt.
            await SqlAsync("update galmeliotransact_journals set totalamount = 0 where journalid = @i", ("i", id));
            var result = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.UpdateInvoiceActionProvider", new { defaultPKValue = id, requestObject = new { InvoiceNo = $"SI{invoice.Id}/0001" } });
            // The update's success message is spelled "Sucess".
            Assert.Equal("Sucess", (string)result["Message"]);
            // Saved again from its stored lines through the invoice journal: its total made again, the same entries, allocation and lines, each once.
            Assert.Equal(books, await BooksAsync(id));
            // Made a cash sale, whose receipts have no account configured, the invoice form refuses it: so does the update, nothing changed.
            await SqlAsync("update galmeliotransact_invoices set paymentmethodid = 1 where invoiceid = @i", ("i", id));
            // paymentmethodid 1 makes it a cash sale. The refused update answers with Status ERROR
            // and leaves the books string unchanged.
            var refused = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.UpdateInvoiceActionProvider", new { defaultPKValue = id, requestObject = new { InvoiceNo = $"SI{invoice.Id}/0001" } }, ok: false);
            Assert.Equal("ERROR", (string)refused["Status"]);
            Assert.Equal(books, await BooksAsync(id));
            // The outstanding summary is rebuilt after the new invoice.
            Assert.Equal("Success", (string)(await _host.GetAsync("/select/galmelio/transact/invoices/loboutstandingsummary"))["Message"]);
            // With no due date it ages from its journal date (10 June 2024): more than 90 days past, beside the 1180 of its line of business's first invoice.
            Assert.Equal(1770m, (decimal)await SqlAsync("select overdue_above_90 from galmeliotransact_lobbreakup where lobid = @l", ("l", invoice.Lob)));
            // The form's actions are removed again for the other tests.
            await SqlAsync("delete from unibase_formactions where formid = @f", ("f", form));
        }

        [Fact]
        public async Task LastFiveClearedInvoices_lists_the_paid_invoices_of_a_contact()
        {
            // A ref 5 stage named Paid. The cleared list for this invoice's spoc and organization
            // holds its number alone.
            var paid = await InvoiceAsync(refStatus: 5, stageName: "Paid");
            // The spoc is read back from orgcontactid because the Invoice record does not return
            // it.
            long spoc = await IdAsync("select orgcontactid from galmeliotransact_invoices where invoiceid = @i", ("i", paid.Id));
            var cleared = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getlastfiveclearedinvoices?orgcontactid={spoc}&orgid={paid.Org}"))["Result"];
            Assert.Equal(paid.No, (string)Assert.Single(cleared)["InvoiceNo"]);
            var open = await InvoiceAsync();
            long openSpoc = await IdAsync("select orgcontactid from galmeliotransact_invoices where invoiceid = @i", ("i", open.Id));
            // An open invoice's spoc and organization give an empty list.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getlastfiveclearedinvoices?orgcontactid={openSpoc}&orgid={open.Org}"))["Result"]);
        }

        /// <summary>A one-line credit note (or another type: 6 a debit note, 4 a purchase return) to the customer of a new invoice (its ledger, the account, named in its contact details), saved through the credit note form in the branch given, numbered from a series of the prefix from 7.</summary>
        internal static async Task<(JToken Result, Invoice Invoice, long Stage, long SalesPerson, long Ledger, long Account)> CreditNoteAsync(HostFixture host, decimal total, string prefix, int type = 7, long branch = 0)
        {
            // Saves a one-line note through the credit note form's pre-action for the customer of
            // a new invoice. Along the way it makes sure of the form, its line action, the journal
            // type and the stage, and makes a customer ledger under Sundry Debtors, a series, an
            // employee salesperson, tenant 1 and a customers-app organization. It returns the
            // action's answer with the invoice, stage, salesperson, sales ledger and customer
            // account.
            var invoice = await InvoiceAsync();
            long app = await AppAsync("Galmelio_Extension_Transact_CreditNote_App_CreditNote", "galmeliotransact_invoices");
            // SqlAsync returns null when the app has no stage at index -30, so the pattern fails
            // and a Draft stage is made. Later calls reuse the lowest existing one.
            long stage = await SqlAsync("select min(stageid) from unibase_stages where installedappid = @a and stageindex = -30", ("a", app)) is long first ? first : await StageAsync(app, "Draft", 1, -30);
            // The credit note form keeps the note as a journal (its parent) and an invoice, with the invoice line post-action joined.
            long form = await IdAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, parenttablename, parentpkcolumn) values (@u, 'galmeliotransact_invoices', 'invoiceid', @a, 'galmeliotransact_journals', 'journalid') returning formid",
                ("u", "Galmelio_Extension_Transact_CreditNote_App_CreditNote_CreateCreditNote"), ("a", app));
            // The invoice item action is joined to the new form, so the note's lines are written
            // when it is saved.
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) values ('InvoiceItem', 'Galmelio.Transact.Providers.ActionProviders.Invoices.InvoiceItemActionProvider', @f)", ("f", form));
            // Type 6 maps to the debit note names, 4 to purchase return, and any other type to
            // credit note.
            var (typeName, kind) = type switch { 6 => ("Debit Note", "DebitNote"), 4 => ("Purchase Return", "PurchaseReturn"), _ => ("Credit Note", "CreditNote") };
            // The journal type is keyed by systemname and inserted once.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname) select @n, @s where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("n", typeName), ("s", "Galmelio_Sales_Transact_Transact_Sample_" + kind));
            // A 0% group, so the note's line adds no tax and the journal total equals the posted
            // total.
            long untaxed = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, rate) values ('Nil', 0) returning taxgroupid");
            // The customer's account: its ledger under Sundry Debtors, named in its contact details.
            long assets = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename) values ('Assets') returning ledgertypeid");
            // Sundry Debtors is an asset group of tenant 1 holding the customer's ledger.
            long debtors = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid, statusid) values ('Sundry Debtors', @t, 1, 1) returning ledgergroupid", ("t", assets));
            long account = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, tenantid, statusid) values ('Acme', @g, @o, 1, 1) returning ledgerid", ("g", debtors), ("o", invoice.Org));
            await SqlAsync("insert into galmeliotransact_contactdetails (contactid, ledgerid) values (@o, @l)", ("o", invoice.Org), ("l", account));
            // The series starts at 7 with padding 3, so the first note gets the prefix followed by
            // 007.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('CN', @p, 7, 3, 1) returning seriesid", ("p", prefix));
            // The salesperson is an employee contact with a matching employees row at the
            // invoice's stage.
            long salesPerson = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Ravi', true, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, code, stageid, statusid, tenantid) values (@e, 'Ravi', @c, @s, 1, 1)", ("e", salesPerson), ("c", "E" + salesPerson), ("s", invoice.Stage));
            // The sales ledger of the invoice's term, which the note's line is posted under.
            long ledger = await IdAsync("select ledgerid from galmeliotransact_invoiceterms where invoiceid = @i", ("i", invoice.Id));
            long customers = await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers", "galmeliocrm_contacts");
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) select 1, 'Tenant' where not exists (select 1 from unibase_tenants where tenantid = 1)");
            // The organization is moved to tenant 1 and registered in the customers app, matching
            // the tenant of the ledger and series.
            await SqlAsync("update galmeliocrm_contacts set tenantid = 1 where contactid = @o", ("o", invoice.Org));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, installedappid, stageid, statusid) values (@o, @a, @s, 1)", ("o", invoice.Org), ("a", customers), ("s", invoice.Stage));
            // totalamount is sent as an invariant-culture string. refdate is a day-first string
            // that differs from the ISO journaldate, so a test can tell which one the journal
            // stores.
            var note = new
            {
                journalno = "", refno = "CN-REF", refdate = "02/05/2024", journaldate = "2024-05-10", totalamount = total.ToString(System.Globalization.CultureInfo.InvariantCulture), seriesid = series, lobid = invoice.Lob, invoicetypeid = type,
                contactid = invoice.Org, salespersonid = salesPerson, itemid = invoice.Item, branchid = branch, taxgroupid = untaxed, ledgerid = ledger, systemnotes = "Rate difference"
            };
            // defaultPKValue 0 marks a new note.
            var result = await host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.CreditDebitNoteInvoiceActionProvider", new { defaultPKValue = 0, requestObject = note });
            // The action's answer is returned as is; callers read journalid from Result.Obj as a
            // string.
            return (result, invoice, stage, salesPerson, ledger, account);
        }

        /// <summary>
        /// The note's invoice row carries type 7, the customer, salesperson, assessable amount,
        /// stage and notes. Its journal is numbered from the series with the credit note type and
        /// total, and its one line is 1 at the total under the sales ledger. An unknown series is
        /// refused.
        /// </summary>
        [Fact]
        public async Task CreditDebitNote_saves_a_one_line_credit_note_through_the_credit_note_form()
        {
            var (result, invoice, stage, salesPerson, ledger, _) = await CreditNoteAsync(_host, 1500.00m, "CN/");
            // journalid comes back as a string in Obj, so it is parsed.
            long id = long.Parse((string)result["Result"]["Obj"]["journalid"]);
            Assert.Equal(invoice.Org, (long)result["Result"]["Obj"]["organizationid"]); // filled in from the contact
            var saved = await SqlAsync("select invoicetypeid || '|' || organizationid || '|' || salespersonid || '|' || assessableamount::numeric(18,2) || '|' || stageid || '|' || systemnotes from galmeliotransact_invoices where invoiceid = @i", ("i", id));
            // The assessable amount equals the note's 1500 total because the line is untaxed.
            Assert.Equal($"7|{invoice.Org}|{salesPerson}|1500.00|{stage}|Rate difference", saved);
            // Its journal: numbered from the series, of the credit note type, for the note's total, with the one line under the ledger.
            var journal = await SqlAsync("select j.journalno || '|' || t.systemname || '|' || j.totalamount::numeric(18,2) from galmeliotransact_journals j join galmeliotransact_journaltypes t on t.journaltypeid = j.journaltypeid where j.journalid = @i", ("i", id));
            // The series has next number 7 and padding 3 behind the CN/ prefix, giving CN/007.
            Assert.Equal("CN/007|Galmelio_Sales_Transact_Transact_Sample_CreditNote|1500.00", journal);
            Assert.Equal(new DateTime(2024, 5, 2), await SqlAsync("select refdate from galmeliotransact_journals where journalid = @i", ("i", id))); // the reference date posted, not the note's date
            Assert.Equal("CN/007", (string)result["Result"]["Obj"]["journalno"]);
            var line = await SqlAsync("select ji.itemid || '|' || ji.quantity::numeric(18,2) || '|' || ji.unitprice::numeric(18,2) || '|' || je.ledgerid from galmeliotransact_journalitems ji join galmeliotransact_journalentries je on je.journalentryid = ji.journalentryid " +
                "join galmeliotransact_invoiceitems ii on ii.invoiceitemid = ji.journalitemid where je.journalid = @i", ("i", id));
            // The single line has quantity 1 and a unit price of the full 1500, under the sales
            // ledger.
            Assert.Equal($"{invoice.Item}|1.00|1500.00|{ledger}", line);
            var notes = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getcreditnotesbycontactid?contactid={invoice.Org}"))["Result"];
            // Other notes may belong to the same organization, so the note is picked out by its
            // id.
            Assert.Equal(1500m, (decimal)Assert.Single(notes, n => (long)n["InvoiceId"] == id)["TotalAmount"]);

            // An unknown series saves nothing.
            var refused = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.CreditDebitNoteInvoiceActionProvider", new { defaultPKValue = 0, requestObject = new { seriesid = -1, contactid = invoice.Org } }, ok: false);
            // Series -1 names no series, and nothing is saved.
            Assert.Equal("Series Name Does Not Exist", (string)refused["Message"]);
        }

        [Fact]
        public async Task Credit_note_form_refuses_a_wallet_adjustment_over_the_notes_due_with_the_payments_against_it()
        {
            // NewId gives the series a prefix of its own, so the note's number cannot collide with
            // other runs.
            var (saved, invoice, _, _, ledger, account) = await CreditNoteAsync(_host, 500m, "CN" + NewId() + "/");
            long note = long.Parse((string)saved["Result"]["Obj"]["journalid"]);
            long line = await IdAsync("select ji.journalitemid from galmeliotransact_journalitems ji join galmeliotransact_journalentries e on e.journalentryid = ji.journalentryid where e.journalid = @j", ("j", note));
            // The 0% group is the one on the note's entry for the sales ledger.
            long untaxed = await IdAsync("select taxgroupid from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", note), ("l", ledger));
            // A payment of 300 already made against the note's own allocation.
            await SqlAsync("with pay as (insert into galmeliotransact_journals (journalno, journaltypeid, tenantid) select 'PAY-1', journaltypeid, 1 from galmeliotransact_journals where journalid = @j returning journalid) " +
                "insert into galmeliotransact_journalallocs (journalid, alloctypeid, ledgerid, refallocid, debit, credit, tenantid) select pay.journalid, 2, a.ledgerid, a.journalallocid, 300, 0, 1 from pay, galmeliotransact_journalallocs a where a.journalid = @j", ("j", note));
            // The books string of the note before the two saves; the refused save must leave it
            // unchanged.
            string books = await BooksAsync(note);
            // The note saved again through its form with an adjustment from the customer's wallet, its invoice: 300 more is 600 against its 500.
            long wallet = await IdAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, ledgerid, debit, credit, tenantid) values (@i, 1, @l, 1180, 0, 1) returning journalallocid", ("i", invoice.Id), ("l", account));
            // The note is saved again with its line and one type 2 allocation referring to the
            // invoice's wallet allocation. The invoice's wallet is a type 1 allocation of 1180 on
            // the customer's account.
            object Note(decimal adjustment) => new
            {
                invoiceid = note, journalid = note, journalno = (string)saved["Result"]["Obj"]["journalno"], invoicetypeid = 7, organizationid = invoice.Org, lobid = invoice.Lob, journaldate = "2024-05-10", totalamount = 500m,
                invoiceitem = new { InvoiceItems = new[] { new { InvoiceItemId = line, ItemId = invoice.Item, Quantity = 1m, UnitPrice = 500m, AccountId = ledger, TaxGroupId = untaxed } }, JournalAlloc = new[] { new { RefAllocId = wallet, AllocType = 2, Debit = adjustment } } }
            };
            const string path = "/forms/Galmelio_Extension_Transact_CreditNote_App_CreditNote_CreateCreditNote/save";
            // The note is 500 with 300 already paid, so an adjustment of 300 makes 600 and is
            // refused.
            var refused = await _host.PostAsync(path, Note(300m), ok: false);
            Assert.Equal("Invalid Adjustment. Adjustement Amt. can't be greater than Due Amt.", (string)refused["Message"]);
            Assert.Equal(books, await BooksAsync(note));

            // 200 is within its due: kept as an allocation of the note beside its own.
            Assert.Equal("Saved", (string)(await _host.PostAsync(path, Note(200m)))["Message"]);
            // 300 + 200 = 500 fits. The note's allocations become its own type 1 credit of 500 and
            // a type 2 debit of 200.
            Assert.Equal(books.Replace("|1 0.00/500.00|", "|1 0.00/500.00, 2 200.00/0.00|"), await BooksAsync(note));
        }

        /// <summary>
        /// The GSTR1 export runs each report defined under the platform's report names over the
        /// GSTIN and period. It returns every result as a JSON table string: the summary first,
        /// then the sales B2B and the purchase B2B rows apart.
        /// </summary>
        [Fact]
        public async Task ExportGstr1ReturnDetails_runs_each_defined_report_over_the_gstin_and_period_with_sales_and_purchase_b2b_apart()
        {
            // The GST reports are the platform's definitions (by unique name): here the summary and the B2B invoices, each over the invoices' journals.
            const string invoices = "select j.journalno, j.totalamount, i.billfrom_gstno as fromgstno, t.journaltypename as type from galmeliotransact_invoices i " +
                "join galmeliotransact_journals j on j.journalid = i.invoiceid join galmeliotransact_journaltypes t on t.journaltypeid = j.journaltypeid where j.journaldate between @fromdate::date and @todate::date";
            // Each report is inserted only if no report has that unique name. The summary groups
            // the same invoice query by GSTIN.
            foreach (var (name, query) in new[] { ("GSTSummaryReport", $"select fromgstno, count(*) as invoices, sum(totalamount) as total from ({invoices}) x group by fromgstno"), ("B2BInvoices_d", invoices) })
                await SqlAsync("insert into unibase_reports (reportname, uniquename, query, statusid, tenantid) select @u, @u, @q, 1, 1 where not exists (select 1 from unibase_reports where uniquename = @u)",
                    ("u", "Galmelio_Platform_Analytics_Reports_" + name), ("q", query));
            // A 15-character GSTIN-shaped value, 29 followed by hex from a new Guid, uppercased.
            string gstin = ("29" + Guid.NewGuid().ToString("N")).Substring(0, 15).ToUpperInvariant();
            // This local function hides the class's InvoiceAsync within this method. It writes a
            // bare journal of a new type with its date, number and total, and an invoice row with
            // the bill-from GSTIN.
            async Task<string> InvoiceAsync(string type, string date, string from, decimal total)
            {
                // The first letter of the type, S or P, is added to I- and the Guid digits.
                string no = type[0] + "I-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                long journalType = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename) values (@t) returning journaltypeid", ("t", type));
                long id = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, journaltypeid, tenantid) values (@d::date, @n, @a, @t, 1) returning journalid", ("d", date), ("n", no), ("a", total), ("t", journalType));
                await SqlAsync("insert into galmeliotransact_invoices (invoiceid, billfrom_gstno, tenantid) values (@i, @g, 1)", ("i", id), ("g", from));
                return no;
            }
            string sale = await InvoiceAsync("Sales", "2026-11-05", gstin, 1180);
            string purchase = await InvoiceAsync("Purchase", "2026-11-20", gstin, 2360);
            // This sale is dated the day before the period, so it is excluded.
            await InvoiceAsync("Sales", "2026-10-31", gstin, 500); // before the period
            // Replacing 29 with 27 gives a different GSTIN, so this sale is excluded.
            await InvoiceAsync("Sales", "2026-11-05", gstin.Replace("29", "27"), 4000); // another GSTIN

            var result = await _host.GetAsync($"/select/galmelio/transact/invoices/exportgstr1returndetails?gstno={gstin}&fromdate=2026-11-01&todate=2026-11-30");

            // Each Result entry is a JSON string that is parsed into its own JArray.
            var tables = result["Result"].Select(t => JArray.Parse((string)t)).ToList();
            Assert.Equal(3, tables.Count); // the summary, the sales B2B and the purchase B2B
            var summary = Assert.Single(tables[0]);
            // Two invoices in the period for this GSTIN: 1180 + 2360 = 3540.
            Assert.Equal((2L, 3540m), ((long)summary["invoices"], (decimal)summary["total"]));
            Assert.Equal(sale, (string)Assert.Single(tables[1])["journalno"]);
            // The purchase's journal type name keeps it out of the sales table and puts it in the
            // third table.
            Assert.Equal(purchase, (string)Assert.Single(tables[2])["journalno"]);
        }
    }
}
