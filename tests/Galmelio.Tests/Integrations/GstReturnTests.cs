/*
 * Drives GST return filing end to end. Each test seeds rows with SqlAsync and IdAsync, and builds
 * a filing job through FilingAsync. It then posts a save request naming tax classifications and
 * invoices to the host's savegstrtogstportal action. Finally it checks three things: the job's
 * stage in the database, the show and invoice log rows written for the job, and the return the
 * portal's store holds under GSTIN and period. FilingAsync has to run before each post because it
 * supplies the job id, the Saved stage the job should reach and the one-time code the request must
 * carry. FileSectionAsync repeats that sequence for one tax classification at a time.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Integrations
{
    /// <summary>GST return filing through the host, its sections read from invoices, the return saved on the tax portal's replacement.</summary>
    [Collection("host")]
    public class GstReturnTests
    {
        /// <summary>
        /// Collection fixture shared by every test in the "host" collection; it gives both the
        /// program host and the services host the tests post to.
        /// </summary>
        private readonly HostFixture _host;

        public GstReturnTests(HostFixture host) { _host = host; }

        /// <summary>A filing job of the GSTIN in its app's Draft stage; gives the job, the app's Saved stage and the one-time
        /// code the tax portal issued the GSTIN's user.</summary>
        internal static async Task<(long Filing, long Saved, string Otp)> FilingAsync(HostFixture host, string gstin)
        {
            // The OTP request below names this same username, so the GSTIN's detail row is given
            // it before the code is asked for.
            await SqlAsync("update galmeliocrm_gstindetails set gstusername = 'acme_gst' where gstinno = @g", ("g", gstin));
            // A fresh installed app per call, its unique name built from the GSTIN, so the Draft
            // and Saved stages created next belong to this job's app alone.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@n, 'galmeliotransact_gstintegrators', 1) returning installedappid", ("n", "gst_" + gstin));
            // The job starts in this Draft stage; StageStatusAsync(1) gives its status row, and
            // the Saved stage below uses StageStatusAsync(2).
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @ss, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            var saved = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Saved', @ss, 1) returning stageid", ("ss", await StageStatusAsync(2)), ("a", app));
            // The job gets a new version guid on every call and no return period; tests that need
            // a period set it afterwards.
            var filing = await IdAsync("insert into galmeliotransact_gstintegrators (integratorname, installedappid, stageid, versionguid, tenantid) values ('GSTR-1', @a, @s, @v, 1) returning gstintegratorid",
                ("a", app), ("s", draft), ("v", Guid.NewGuid().ToString()));
            // The code comes from the services host, not the program host; its JSON reply's "otp"
            // field is what the filing request must send back as Otp.
            var otp = await host.Services.PostAsync("/gst/otp", new StringContent(new JObject { ["gstin"] = gstin, ["username"] = "acme_gst" }.ToString(), Encoding.UTF8, "application/json"));
            return (filing, saved, (string)JObject.Parse(await otp.Content.ReadAsStringAsync())["otp"]);
        }

        /// <summary>The return the tax portal keeps for the GSTIN and period.</summary>
        internal static JToken Return(string gstin, string period) => OutsideServices.Store.Find("gstreturn", gstin + "|" + period)["return"];

        [Fact]
        public async Task B2BSection_files_the_invoice_of_the_GSTIN_and_logs_it()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            // This first job shares the GSTIN but has no return period, so the assertions below
            // show the save moved and logged the job the request named, not another job of the
            // same GSTIN.
            await FilingAsync(_host, invoice.SellerGstin); // another job, of no return period
            var (filing, saved, otp) = await FilingAsync(_host, invoice.SellerGstin);
            // Period "052024" is month then year, matching RtPeriod and the 2024-05-01 to
            // 2024-05-31 range sent in the request.
            await SqlAsync("update galmeliotransact_gstintegrators set returnperiod = '052024' where gstintegratorid = @f", ("f", filing));
            // One section is sent: classification 1 with this single invoice selected and the rate
            // list "18".
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = invoice.SellerGstin, RtPeriod = "052024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = 1, InvoiceTypeId = 1, InvoiceId = new[] { invoice.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" } } }
            });
            Assert.Equal("Success", (string)result["Message"]);
            // A successful save moves the job from its Draft stage to its app's Saved stage.
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // The section's log takes the stage of the job of its return period.
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstrshowlog where gstintegratorid = @f", ("f", filing)));
            // The invoice log row for this invoice under this job keeps the invoice number.
            Assert.Equal(invoice.No, (string)await SqlAsync("select invoiceno from galmeliotransact_gstrinvoicelog where invoiceid = @i and gstintegratorid = @f", ("i", invoice.Id), ("f", filing)));
            // The b2b section groups invoices, each group holding an "inv" list; with one invoice
            // filed it is the first entry of the first group.
            var b2b = Return(invoice.SellerGstin, "052024")["b2b"][0]["inv"][0];
            Assert.Equal(invoice.No, (string)b2b["inum"]);
            Assert.Equal(18m, (decimal)b2b["itms"][0]["itm_det"]["rt"]);
        }

        /// <summary>Two invoices of one seller whose branch address has no city; the request deletes the second one only.</summary>
        [Fact]
        public async Task B2BSection_deletes_only_the_invoice_the_request_names_and_files_the_tax_of_a_seller_without_a_city_as_IGST()
        {
            var kept = await EInvoiceTests.InvoiceAsync();
            var deleted = await EInvoiceTests.InvoiceAsync();
            // The second invoice is billed from the first one's branch address, so both come from
            // one seller address.
            await SqlAsync("update galmeliotransact_invoices set billfromaddressid = @b where invoiceid = @i", ("b", kept.Branch), ("i", deleted.Id));
            // Clearing the city of that shared address leaves the seller without a state for the
            // tax split checked at the end.
            await SqlAsync("update galmeliocrm_contactaddress set cityid = null where contactaddressid = @b", ("b", kept.Branch));
            var (filing, _, otp) = await FilingAsync(_host, kept.SellerGstin);
            // The portal keeps the return (its check of the entries answers in the filing's message).
            await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = kept.SellerGstin, RtPeriod = "052024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = 1, InvoiceTypeId = 1, InvoiceId = new[] { kept.Id, deleted.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" },
                    DeleteInvoices = new { DeletedInvoiceIds = new[] { deleted.Id }, IsDeleteAll = false } } }
            });
            // Invoices are gathered across all b2b groups, so the check does not depend on how the
            // portal groups them.
            var filed = Return(kept.SellerGstin, "052024")["b2b"].SelectMany(b => b["inv"]).ToList();
            var keptInv = Assert.Single(filed, i => (string)i["inum"] == kept.No);
            Assert.Null((string)keptInv["flag"]);
            // The deleted invoice is still sent to the portal, flagged "D", rather than left out,
            // so the return holds exactly the two invoices.
            Assert.Equal("D", (string)Assert.Single(filed, i => (string)i["inum"] == deleted.No)["flag"]);
            Assert.Equal(2, filed.Count);
            // Only the kept invoice is looked up in this job's invoice log.
            Assert.Equal(kept.No, (string)await SqlAsync("select invoiceno from galmeliotransact_gstrinvoicelog where invoiceid = @i and gstintegratorid = @f", ("i", kept.Id), ("f", filing)));
            // No state for the seller: not a sale within one state, so the whole 18% of 1000 is integrated tax.
            var tax = keptInv["itms"][0]["itm_det"];
            // Worked figure: 18% of 1000 is 180, all of it as iamt, with camt left at 0.
            Assert.Equal(180m, (decimal)tax["iamt"]);
            Assert.Equal(0m, (decimal)tax["camt"]);
        }

        /// <summary>A second filing of the job that deletes the only B2B invoice of its first marks the B2B section's log deleted.</summary>
        [Fact]
        public async Task B2BSection_whose_only_invoice_is_deleted_is_itself_deleted()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            var (filing, _, otp) = await FilingAsync(_host, invoice.SellerGstin);
            // Builds a request around a single section; both posts below share the GSTIN, period,
            // OTP and filing job.
            object Filing(object section) => new { GstNo = invoice.SellerGstin, RtPeriod = "052024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1, TaxClassificationData = new[] { section } };
            await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", Filing(new { TaxclassificationId = 1, InvoiceTypeId = 1, InvoiceId = new[] { invoice.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" } }));
            // After the first filing with the invoice, the section's log row for classification 1
            // has status 1.
            Assert.Equal(1L, await IdAsync("select statusid from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 1", ("f", filing)));

            // The second filing names no InvoiceId, only the deletion list holding the one invoice
            // filed before.
            await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", Filing(new { TaxclassificationId = 1, InvoiceTypeId = 1, isSelectedInvoicesChecked = true, Rates = new[] { "18" },
                DeleteInvoices = new { DeletedInvoiceIds = new[] { invoice.Id }, IsDeleteAll = false } }));

            // With its only invoice deleted, the same log row now has status 3.
            Assert.Equal(3L, await IdAsync("select statusid from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 1", ("f", filing)));
        }

        /// <summary>Files one section (a tax classification) of an invoice of that classification; gives the invoice and the filing job.</summary>
        private async Task<(EInvoiceTests.Invoice Invoice, long Filing, long Saved)> FileSectionAsync(int classification, int rate = 18)
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            // Sets the rate on the tax groups of the invoice's journal entries; the journal is
            // found by the invoice id, so the two ids are expected to match.
            await SqlAsync("update galmeliotransact_taxgroups set rate = @r where taxgroupid in (select taxgroupid from galmeliotransact_journalentries where journalid = @i)", ("r", rate), ("i", invoice.Id));
            // Adds the classification row only if it is missing, always named 'B2C' whatever its
            // number, so repeated calls and shared ids do not clash.
            await SqlAsync("insert into galmeliotransact_taxclassifications (taxclassificationid, name) select @c, 'B2C' where not exists (select 1 from galmeliotransact_taxclassifications where taxclassificationid = @c)", ("c", classification));
            // Tags the invoice's journal with the classification, so the section being filed can
            // select it.
            await SqlAsync("update galmeliotransact_journals set taxclassificationid = @c where journalid = @i", ("c", classification), ("i", invoice.Id));
            var (filing, saved, otp) = await FilingAsync(_host, invoice.SellerGstin);
            // SupplyType is "INTRAB2B" only for classification 5 and "INTRA" otherwise; place of
            // supply and HSN code 8471 are sent for every section.
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = invoice.SellerGstin, RtPeriod = "052024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = classification, InvoiceTypeId = 1, InvoiceId = new[] { invoice.Id }, isSelectedInvoicesChecked = true, Rates = new[] { rate.ToString() }, SupplyType = new[] { classification == 5 ? "INTRAB2B" : "INTRA" }, Pos = new[] { "29-Karnataka" }, HSNCodes = new[] { "8471" } } }
            });
            // Success is checked here, so each caller only asserts on its own section's log and
            // return entry.
            Assert.Equal("Success", (string)result["Message"]);
            return (invoice, filing, saved);
        }

        [Fact]
        public async Task B2CSSection_files_the_small_consumer_invoices_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(3);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // Exactly one show log row is written for classification 3 under this job.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 3", ("f", filing)));
            // The b2cs section takes the 18 rate the helper set on the invoice's tax groups.
            Assert.Equal(18m, (decimal)Return(invoice.SellerGstin, "052024")["b2cs"][0]["rt"]);
        }

        [Fact]
        public async Task B2CLSection_files_the_large_consumer_invoices_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(2);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // b2cl lists invoices one by one, so the invoice number itself reaches the return.
            Assert.Equal(invoice.No, (string)Return(invoice.SellerGstin, "052024")["b2cl"][0]["inv"][0]["inum"]);
            Assert.Equal(invoice.No, (string)await SqlAsync("select invoiceno from galmeliotransact_gstrinvoicelog where invoiceid = @i and gstintegratorid = @f", ("i", invoice.Id), ("f", filing)));
        }

        [Fact]
        public async Task HsnSection_files_the_HSN_summary_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(10);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // For this section the log row's note carries the message "Saved Successfully".
            Assert.Equal("Saved Successfully", (string)await SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 10", ("f", filing)));
            // The HSN summary's first row takes the "8471" code sent in the request's HSNCodes.
            Assert.Equal("8471", (string)Return(invoice.SellerGstin, "052024")["hsn"]["data"][0]["hsn_sc"]);
        }

        [Fact]
        public async Task NilSection_files_the_nil_rated_supplies_of_the_GSTIN()
        {
            // Rate 0 makes the invoice's 1000 a nil-rated supply.
            var (invoice, filing, saved) = await FileSectionAsync(5, rate: 0);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // The nil view reports the full 1000 of the invoice as nil-rated.
            Assert.Equal(1000m, (decimal)await SqlAsync("select nilratedsupplies from vw_galmeliotransact_nil where invoiceid = @i", ("i", invoice.Id)));
            Assert.Equal("Saved Successfully", (string)await SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 5", ("f", filing)));
            // The same 1000 reaches the return's nil section as nil_amt.
            Assert.Equal(1000m, (decimal)Return(invoice.SellerGstin, "052024")["nil"]["inv"][0]["nil_amt"]);
        }

        /// <summary>Classification 4 files a sales return to a registered buyer (cdnr), 9 a credit note to an unregistered one (cdnur).</summary>
        [Theory]
        [InlineData(4, 3)]
        [InlineData(9, 7)]
        public async Task CreditNoteSection_files_the_return_of_an_invoice_of_the_GSTIN(int classification, int invoiceType)
        {
            var sale = await EInvoiceTests.InvoiceAsync();
            var note = await EInvoiceTests.InvoiceAsync();
            // The second invoice becomes a note of the given type, referring to the sale and
            // billed from the sale's own address, so both belong to one seller GSTIN.
            await SqlAsync("update galmeliotransact_invoices set invoicetypeid = @t, refinvoiceid = @s, billfromaddressid = (select billfromaddressid from galmeliotransact_invoices where invoiceid = @s) where invoiceid = @n", ("t", invoiceType), ("s", sale.Id), ("n", note.Id));
            // For classification 9 the buyer's bill-to address loses its GSTIN detail link, making
            // the note's buyer unregistered.
            if (classification == 9)
                await SqlAsync("update galmeliocrm_contactaddress set gstindetailid = null where contactaddressid = (select billtoaddressid from galmeliotransact_invoices where invoiceid = @n)", ("n", note.Id));
            await SqlAsync("insert into galmeliotransact_taxclassifications (taxclassificationid, name) select @c, 'CDN' where not exists (select 1 from galmeliotransact_taxclassifications where taxclassificationid = @c)", ("c", classification));
            // Tags only the note's journal, so the sale itself is not filed in this section.
            await SqlAsync("update galmeliotransact_journals set taxclassificationid = @c where journalid = @n", ("c", classification), ("n", note.Id));
            // The job is created for the sale's GSTIN, which the note shares through the copied
            // bill-from address.
            var (filing, saved, otp) = await FilingAsync(_host, sale.SellerGstin);
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = sale.SellerGstin, RtPeriod = "052024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = classification, InvoiceTypeId = 1, InvoiceId = new[] { note.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" } } }
            });
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            // The credit and debit note view resolves the note back to the number of the sale it
            // refers to.
            Assert.Equal(sale.No, (string)await SqlAsync("select invoiceno from vw_galmeliotransact_gstcrdrnotedetails where invoiceid = @n", ("n", note.Id)));
            Assert.Equal("Saved Successfully", (string)await SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = @c", ("f", filing), ("c", classification)));
            var filed = Return(sale.SellerGstin, "052024");
            // cdnr groups notes per buyer under "nt", while cdnur is a flat list of notes.
            var notes = classification == 4 ? filed["cdnr"][0]["nt"] : filed["cdnur"];
            Assert.Equal(note.No, (string)notes[0]["nt_num"]);
            // Worked figure: the note's value is 1000 plus 18% tax (180), giving 1180.
            Assert.Equal(1180m, (decimal)notes[0]["val"]);
        }
    }
}
