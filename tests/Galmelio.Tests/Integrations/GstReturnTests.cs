using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>GST return filing (013) through the host, its sections read from invoices, the return saved on the tax portal's replacement.</summary>
    [Collection("host")]
    public class GstReturnTests
    {
        private readonly HostFixture _host;

        public GstReturnTests(HostFixture host) { _host = host; }

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await HostFixture.SqlAsync(sql, p));

        /// <summary>A filing job of the GSTIN in its app's Draft stage; gives the job and the app's Saved stage.</summary>
        private static async Task<(long Filing, long Saved)> FilingAsync(string gstin)
        {
            await HostFixture.SqlAsync("update galmeliocrm_gstindetails set gstusername = 'acme_gst' where gstinno = @g", ("g", gstin));
            var app = await Id("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@n, 'galmeliotransact_gstintegrators', 1) returning installedappid", ("n", "gst_" + gstin));
            var draft = await Id("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @ss, 1) returning stageid", ("ss", await HostFixture.StageStatusAsync(1)), ("a", app));
            var saved = await Id("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Saved', @ss, 1) returning stageid", ("ss", await HostFixture.StageStatusAsync(2)), ("a", app));
            var filing = await Id("insert into galmeliotransact_gstintegrators (integratorname, installedappid, stageid, versionguid, tenantid) values ('GSTR-1', @a, @s, @v, 1) returning gstintegratorid",
                ("a", app), ("s", draft), ("v", Guid.NewGuid().ToString()));
            return (filing, saved);
        }

        [Fact]
        public async Task B2BSection_files_the_invoice_of_the_GSTIN_and_logs_it()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            var (filing, saved) = await FilingAsync(invoice.SellerGstin);
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = invoice.SellerGstin, RtPeriod = "052024", Otp = "123456", GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = 1, InvoiceTypeId = 1, InvoiceId = new[] { invoice.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" } } }
            });
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal(invoice.No, (string)await HostFixture.SqlAsync("select invoiceno from galmeliotransact_gstrinvoicelog where invoiceid = @i and gstintegratorid = @f", ("i", invoice.Id), ("f", filing)));
        }

        /// <summary>Files one section (a tax classification) of an invoice of that classification; gives the invoice and the filing job.</summary>
        private async Task<(EInvoiceTests.Invoice Invoice, long Filing, long Saved)> FileSectionAsync(int classification, int rate = 18)
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            await HostFixture.SqlAsync("update galmeliotransact_taxgroups set rate = @r where taxgroupid in (select taxgroupid from galmeliotransact_journalentries where journalid = @i)", ("r", rate), ("i", invoice.Id));
            await HostFixture.SqlAsync("insert into galmeliotransact_taxclassifications (taxclassificationid, name) select @c, 'B2C' where not exists (select 1 from galmeliotransact_taxclassifications where taxclassificationid = @c)", ("c", classification));
            await HostFixture.SqlAsync("update galmeliotransact_journals set taxclassificationid = @c where journalid = @i", ("c", classification), ("i", invoice.Id));
            var (filing, saved) = await FilingAsync(invoice.SellerGstin);
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = invoice.SellerGstin, RtPeriod = "052024", Otp = "123456", GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = classification, InvoiceTypeId = 1, InvoiceId = new[] { invoice.Id }, isSelectedInvoicesChecked = true, Rates = new[] { rate.ToString() }, SupplyType = new[] { classification == 5 ? "INTRAB2B" : "INTRA" }, Pos = new[] { "29-Karnataka" }, HSNCodes = new[] { "8471" } } }
            });
            Assert.Equal("Success", (string)result["Message"]);
            return (invoice, filing, saved);
        }

        [Fact]
        public async Task B2CSSection_files_the_small_consumer_invoices_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(3);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal(1L, await Id("select count(*) from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 3", ("f", filing)));
        }

        [Fact]
        public async Task B2CLSection_files_the_large_consumer_invoices_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(2);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal(invoice.No, (string)await HostFixture.SqlAsync("select invoiceno from galmeliotransact_gstrinvoicelog where invoiceid = @i and gstintegratorid = @f", ("i", invoice.Id), ("f", filing)));
        }

        [Fact]
        public async Task HsnSection_files_the_HSN_summary_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(10);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal("Saved Successfully", (string)await HostFixture.SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 10", ("f", filing)));
        }

        [Fact]
        public async Task NilSection_files_the_nil_rated_supplies_of_the_GSTIN()
        {
            var (invoice, filing, saved) = await FileSectionAsync(5, rate: 0);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal(1000m, (decimal)await HostFixture.SqlAsync("select nilratedsupplies from vw_galmeliotransact_nil where invoiceid = @i", ("i", invoice.Id)));
            Assert.Equal("Saved Successfully", (string)await HostFixture.SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 5", ("f", filing)));
        }

        [Fact]
        public async Task CreditNoteSection_files_the_return_of_an_invoice_of_the_GSTIN()
        {
            var sale = await EInvoiceTests.InvoiceAsync();
            var note = await EInvoiceTests.InvoiceAsync();
            await HostFixture.SqlAsync("update galmeliotransact_invoices set invoicetypeid = 3, refinvoiceid = @s, billfromaddressid = (select billfromaddressid from galmeliotransact_invoices where invoiceid = @s) where invoiceid = @n", ("s", sale.Id), ("n", note.Id));
            await HostFixture.SqlAsync("insert into galmeliotransact_taxclassifications (taxclassificationid, name) select 4, 'CDNR' where not exists (select 1 from galmeliotransact_taxclassifications where taxclassificationid = 4)");
            await HostFixture.SqlAsync("update galmeliotransact_journals set taxclassificationid = 4 where journalid = @n", ("n", note.Id));
            var (filing, saved) = await FilingAsync(sale.SellerGstin);
            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = sale.SellerGstin, RtPeriod = "052024", Otp = "123456", GSTIntegratorId = filing, FromDate = "2024-05-01", ToDate = "2024-05-31", InvoiceTypeId = 1,
                TaxClassificationData = new[] { new { TaxclassificationId = 4, InvoiceTypeId = 1, InvoiceId = new[] { note.Id }, isSelectedInvoicesChecked = true, Rates = new[] { "18" } } }
            });
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(saved, await Id("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal(sale.No, (string)await HostFixture.SqlAsync("select invoiceno from vw_galmeliotransact_gstcrdrnotedetails where invoiceid = @n", ("n", note.Id)));
            Assert.Equal("Saved Successfully", (string)await HostFixture.SqlAsync("select note from galmeliotransact_gstrshowlog where gstintegratorid = @f and taxclassificationid = 4", ("f", filing)));
        }
    }
}
