/*
 * Seeds e-invoice and e-way bill data and checks it through the host. It reads select routes for
 * stored rows and generated payloads, and posts form action providers that call the portal and
 * write back the IRN or e-way bill number. InvoiceAsync builds a full approved sales invoice and
 * its pre-generation e-invoice and e-way bill rows; EwayBillTests reuses it too. Later calls find
 * an invoice by those stored numbers: refresh by IRN, cancel, refresh-all. The static using of
 * HostFixture lets IdAsync, SqlAsync, NewId and StageStatusAsync be called unqualified.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Integrations
{
    /// <summary>E-invoices through the host.</summary>
    [Collection("host")]
    public class EInvoiceTests
    {
        private readonly HostFixture _host;

        public EInvoiceTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Returned by InvoiceAsync so tests can find the rows by id, assert the number and seller
        /// GSTIN, and reach the branch.
        /// </summary>
        internal record Invoice(long Id, string No, string SellerGstin, long Branch);

        /// <summary>An approved B2B sales invoice of 10 x 100 at 18% within Karnataka, the seller's GSTIN with its e-invoice
        /// credentials, and the invoice's e-invoice and e-way bill rows the invoice form makes before generation.</summary>
        internal static async Task<Invoice> InvoiceAsync()
        {
            // Inserts the sales-invoice app only when it is missing, then selects the lowest id,
            // so repeated calls share one app row.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) select @u, @u, 'galmeliotransact_invoices' where not exists (select 1 from unibase_installedapps where uniquename = @u); " +
                "select installedappid from unibase_installedapps where uniquename = @u order by installedappid limit 1", ("u", "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice"));
            // StageStatusAsync(3) gives the stage the approved kind that generation requires.
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, statusid) values (@a, 'Approved', 1, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(3)));
            // md5 of random() makes each lob name unique while keeping the short code fixed.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode) values ('L' || md5(random()::text), 'LB') returning lobid");
            var country = await IdAsync("insert into galmeliocrm_countries (countryname) values ('India') returning countryid");
            // The state code '29' is the prefix of the seller GSTIN built below.
            var state = await IdAsync("insert into galmeliocrm_states (statename, statecode, countryid) values ('Karnataka', '29', @c) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Bangalore', @s) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid) values ('Bangalore', @d) returning cityid", ("d", district));
            // Built as "29", ten uppercased GUID hex characters and "1Z5": 15 characters, unique
            // per call, so tests can assert it.
            var sellerGstin = "29" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant() + "1Z5";
            // The seller row holds login columns for both the e-invoice and e-way bill portals.
            var fromGst = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, einvgstusername, einvgstpassword, ewbillgspusername, ewbillgsppassword, tenantid) values (@g, 'seller_api', 'secret', 'seller_ewb', 'secret', 1) returning gstindetailid", ("g", sellerGstin));
            // The buyer GSTIN is fixed; the payload test asserts it as BuyerDtls.Gstin.
            var toGst = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, tenantid) values ('29BBBBB0000B1Z5', 1) returning gstindetailid");
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid) values ('Acme Buyer', 2) returning contactid");
            var salesPerson = await IdAsync("insert into galmeliocrm_contacts (contactname) values ('Sam Sales') returning contactid");
            // The company and the branch (an address) take keys of their own: other tests give branch and company ids of their own choosing.
            var company = await IdAsync("insert into galmeliocrm_companies (companyid, companyname) values (@c, 'Seller Co') returning companyid", ("c", NewId()));
            // The branch address carries the seller's GSTIN, city and state; it serves as
            // bill-from and ship-from below.
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactaddressid, contactid, addressname, aliasname, addressline1, zipcode, cityid, stateid, gstindetailid) values (@k, @o, 'Branch', 'Main Branch', '1 Seller Rd', '560001', @c, @s, @g) returning contactaddressid",
                ("k", NewId()), ("o", org), ("c", city), ("s", state), ("g", fromGst));
            // Links the branch address to the company under the same id.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, @c)", ("b", branch), ("c", company));
            // The buyer sits in the same city and state, which makes the sale intra-state.
            var buyer = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, addressline1, zipcode, cityid, stateid, gstindetailid) values (@o, 'HQ', '2 Buyer St', '560002', @c, @s, @g) returning contactaddressid",
                ("o", org), ("c", city), ("s", state), ("g", toGst));
            // Classification 1 (B2B) is inserted only if missing, since the journal points to it.
            await SqlAsync("insert into galmeliotransact_taxclassifications (taxclassificationid, name) select 1, 'B2B' where not exists (select 1 from galmeliotransact_taxclassifications where taxclassificationid = 1)");
            var journalType = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename) values ('Sales') returning journaltypeid");
            var no = "INV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The total 1180 is the 1000 assessable value plus 180 of tax.
            var id = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, journaltypeid, contactid, taxclassificationid, branchid, tenantid) " +
                "values ('2024-05-01', '2024-05-01', @n, 'R1', 1180, @t, @o, 1, @b, 1) returning journalid", ("n", no), ("t", journalType), ("o", org), ("b", branch));
            // The invoice shares the journal's id; bill-from and ship-from are the branch, and
            // bill-to and ship-to the buyer.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, installedappid, stageid, invoicetypeid, lobid, organizationid, salespersonid, branchid, duedate, billfromaddressid, billtoaddressid, " +
                "shipfromaddressid, shiptoaddressid, assessableamount, taxamount, paidamount, discountamount, aftertaxdiscount, aftertaxexpense, adjustment, tcsamount, versionguid, tenantid, createddate) " +
                "values (@i, @a, @s, 1, @l, @o, @sp, @b, '2024-05-31', @b, @to, @b, @to, 1000, 180, 0, 0, 0, 0, 0, 0, @g, 1, now())",
                ("i", id), ("a", app), ("s", stage), ("l", lob), ("o", org), ("sp", salesPerson), ("b", branch), ("to", buyer), ("g", Guid.NewGuid().ToString()));
            // The 18% tax group is the one attached to the item's journal entry.
            var tax = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, rate) values ('GST 18', 18) returning taxgroupid");
            var ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername) values ('Sales') returning ledgerid");
            var hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('8471') returning hsnid");
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            var product = await IdAsync("insert into galmeliotransact_products (hsnid, unitid, inventorytypeid, lobid) values (@h, @u, 1, @l) returning productid", ("h", hsn), ("u", unit), ("l", lob));
            // The SKU "W-" plus the invoice id makes the item name unique per invoice.
            var item = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount) values ('Widget', @s, @p, 1, 1) returning itemid", ("s", "W-" + id), ("p", product));
            var entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, taxgroupid) values (@j, @l, @t) returning journalentryid", ("j", id), ("l", ledger), ("t", tax));
            // A quantity of 10 at 100 gives the row total of 1000.
            var line = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal, description, taxid) values (@e, @i, 10, 100, 1000, 'Widgets', 1) returning journalitemid", ("e", entry), ("i", item));
            // The invoice item row reuses the journal item's id.
            await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '1')", ("l", line));
            // The status-1 e-invoice row, without an IRN, is the one that generation fills in.
            await SqlAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, tenantid) values (@i, 1, 1)", ("i", id));
            // The e-way bill row also holds a cancel reason code and remark, which the cancel step
            // can use.
            await SqlAsync("insert into galmeliotransact_ewaybill (invoiceid, branchid, transactiontypeid, vehicleno, approxdistance, transmode, cancelrsncode, cancelrmrk, statusid, tenantid) values (@i, @b, 1, 'KA01AB1234', 150, 1, 2, 'Order cancelled', 1, 1)", ("i", id), ("b", branch));
            return new Invoice(id, no, sellerGstin, branch);
        }

        [Fact]
        public async Task EInvoiceOfAnInvoiceIsItsGeneratedOne()
        {
            var invoice = NewId();
            // The same invoice gets an older status-2 row first.
            await SqlAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, irn, ackno, tenantid) values (@i, 2, 'IRN-OLD', '1001', 1)", ("i", invoice));
            var generated = await IdAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, irn, ackno, tenantid) values (@i, 1, 'IRN-NEW', '1002', 1) returning einvoiceid", ("i", invoice));
            // The route must return the status-1 row, IRN-NEW, not the earlier one.
            var result = await _host.PostAsync($"/select/galmelio/transactintegrations/einvoice/geteinvoicebyinvoiceid?invoiceid={invoice}");
            Assert.Equal(generated, (long)result["Result"]["EInvoiceId"]);
            Assert.Equal("IRN-NEW", (string)result["Result"]["IRN"]);
        }

        [Fact]
        public async Task IrnWithEwayBillPayload_carries_seller_buyer_items_and_values_of_the_invoice()
        {
            var invoice = await InvoiceAsync();
            // The payload route is read with GET and returns the JSON body sent to the portal for
            // IRN generation.
            var payload = (await _host.GetAsync($"/select/galmelio/transactintegrations/einvoice/getirnwithwaybillpayload?invoiceid={invoice.Id}"))["Result"];
            Assert.Equal(invoice.No, (string)payload["DocDtls"]["No"]);
            Assert.Equal(invoice.SellerGstin, (string)payload["SellerDtls"]["Gstin"]);
            Assert.Equal("29BBBBB0000B1Z5", (string)payload["BuyerDtls"]["Gstin"]);
            // Assert.Single also returns the one line, so its fields can be checked.
            var line = Assert.Single((JArray)payload["ItemList"]);
            Assert.Equal("8471", (string)line["HsnCd"]);
            Assert.Equal(90m, (decimal)line["CgstAmt"]); // 18% of 1000, halved within one state
            // TotInvVal is the invoice total of 1000 plus 180.
            Assert.Equal(1180m, (decimal)payload["ValDtls"]["TotInvVal"]);
        }

        [Fact]
        public async Task IrnWithEwayBill_keeps_the_portal_numbers_which_refresh_and_cancel_find()
        {
            var invoice = await InvoiceAsync();
            // The form route names the provider class; defaultPKValue and invoiceid are both the
            // invoice id, and isewaybill asks for the e-way bill in the same call.
            var generated = await _host.PostAsync("/form/Galmelio.Transact.Integrations.Actionproviders.AdaequareGenerateIRNwithEWayBillActionProvider",
                new { defaultPKValue = invoice.Id, requestObject = new { RequestObj = new { invoiceid = invoice.Id, gstinvoicetypeid = "1", isewaybill = true } } });
            Assert.Equal("Success", (string)generated["Message"]);
            var irn = (string)await SqlAsync("select irn from galmeliotransact_einvoice where invoiceid = @i", ("i", invoice.Id));
            var ewbNo = (string)await SqlAsync("select ewaybillno from galmeliotransact_ewaybill where invoiceid = @i", ("i", invoice.Id));
            // The IRN is stored as 64 lowercase hex characters and the e-way bill number as 12
            // digits.
            Assert.Matches("^[0-9a-f]{64}$", irn);
            Assert.Matches("^[0-9]{12}$", ewbNo);

            // The portal knows the IRN: a refresh by it logs no error for the invoice.
            var refreshed = await _host.PostAsync($"/action/galmelio/transactintegrations/einvoice/refresheinvoices?irn={irn}");
            Assert.Equal("Success", (string)refreshed["Message"]);
            // Errors for an invoice are logged with messages starting with its number and a dash,
            // so a count of 0 means the refresh raised none.
            Assert.Equal(0L, await IdAsync("select count(*) from unibase_errorlogs where message like @m", ("m", invoice.No + "-%")));

            var bill = await IdAsync("select ewaybillid from galmeliotransact_ewaybill where invoiceid = @i", ("i", invoice.Id));
            // The cancel is keyed by the bill's id and sends an empty request object.
            var cancelBill = await _host.PostAsync("/form/Galmelio.Transact.Integrations.ActionProviders.AdaequareCancelEwayBillActionProvider", new { defaultPKValue = bill, requestObject = new { } });
            Assert.Equal("Success", (string)cancelBill["Message"]);
            // A cancelled bill has statusid 2.
            Assert.Equal(2L, await IdAsync("select statusid from galmeliotransact_ewaybill where ewaybillid = @b", ("b", bill)));

            var cancelIrn = await _host.PostAsync("/form/Galmelio.Transact.Integrations.Actionproviders.AdaequareCancelEInvoiceActionProvider",
                new { defaultPKValue = invoice.Id, requestObject = new { invoiceid = invoice.Id, einvoicecancelreason = "Wrong entry" } });
            // The e-invoice cancel sends the invoice id and a free-text reason.
            Assert.Equal("Success", (string)cancelIrn["Message"]);
            // A cancelled e-invoice has einvoicestatusid 2.
            Assert.Equal(2L, await IdAsync("select einvoicestatusid from galmeliotransact_einvoice where invoiceid = @i", ("i", invoice.Id)));
        }

        [Fact]
        public async Task GenerateEInvoice_keeps_the_portal_IRN_and_refresh_of_all_writes_its_status_to_the_invoice()
        {
            var invoice = await InvoiceAsync();
            // This provider takes the invoice id as journalid and produces the IRN without an
            // e-way bill.
            var generated = await _host.PostAsync("/form/Galmelio.Transact.Integrations.Actionproviders.AdaequareEInvoiceActionProvider",
                new { defaultPKValue = invoice.Id, requestObject = new { journalid = invoice.Id, gstinvoicetypeid = 1 } });
            // The success message is compared exactly, as the provider returns it.
            Assert.Equal("E-Invoice Saved Successully", (string)generated["Message"]);
            Assert.Matches("^[0-9a-f]{64}$", (string)await SqlAsync("select irn from galmeliotransact_einvoice where invoiceid = @i", ("i", invoice.Id)));

            // Refresh-all takes no parameters and visits stored e-invoices.
            var refreshed = await _host.PostAsync("/action/galmelio/transactintegrations/einvoice/refreshalleinvoices");
            Assert.Equal("Success", (string)refreshed["Message"]);
            // Refresh writes the portal status "ACT" and a signed QR code onto the invoice row.
            Assert.Equal("ACT", (string)await SqlAsync("select einvoicetatus from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id)));
            Assert.False(string.IsNullOrEmpty((string)await SqlAsync("select signedqrcode from galmeliotransact_invoices where invoiceid = @i", ("i", invoice.Id))));
        }

        [Fact]
        public async Task SaveEInvoiceItems_saves_the_item_amounts_of_the_e_invoice()
        {
            // A standalone e-invoice row, unlinked to any seeded invoice; its random 12-character
            // barcode later finds the saved items.
            var einvoice = await IdAsync("insert into galmeliotransact_einvoice (invoiceid, einvoicestatusid, assamt, barcde, cesamt, cesnonadvlamt, cesrt, cgstamt, discount, freeqty, tenantid) " +
                "values (@i, 1, 1000, @b, 0, 0, 0, 90, 5, 1, 1) returning einvoiceid", ("i", NewId()), ("b", Guid.NewGuid().ToString("N").Substring(0, 12)));
            var barcode = (string)await SqlAsync("select barcde from galmeliotransact_einvoice where einvoiceid = @e", ("e", einvoice));
            // The GET call copies the e-invoice's item amounts into
            // galmeliotransact_einvoiceitems, keyed by barcode.
            await _host.GetAsync($"/select/galmelio/transactintegrations/einvoice/savingeinvoiceitems?einvoiceid={einvoice}");
            Assert.Equal(1000m, (decimal)await SqlAsync("select assamt from galmeliotransact_einvoiceitems where barcode = @b", ("b", barcode)));
            Assert.Equal(90m, (decimal)await SqlAsync("select cgstamt from galmeliotransact_einvoiceitems where barcode = @b", ("b", barcode)));
        }
    }
}
