/*
 * Reads, generates and prints e-way bills through the host. The first tests insert bill rows
 * directly and check the getewaybill and getewaybillbyinvoiceid routes, including how a bill's
 * status selects or hides it. The rest start from EInvoiceTests.InvoiceAsync, whose invoice
 * already owns an e-way bill row. Those tests check, in order, the generated payload, generation
 * through the action provider, the refusal to build the payload again, a vehicle update, the
 * payload of a purchase invoice, and a printed template.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Integrations
{
    /// <summary>E-way bills through the host.</summary>
    [Collection("host")]
    public class EwayBillTests
    {
        private readonly HostFixture _host;

        public EwayBillTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task EwayBillComesWithItsSupplyTypeAndTransactionTypeName()
        {
            // The supply type's name is what SupplyTypeName should return.
            var supply = await IdAsync("insert into galmeliotransact_supplytypes (supplytype, supplytypename, tenantid) values ('O', 'Outward', 1) returning supplytypeid");
            // The route resolves transaction type 2 to the name asserted below.
            var bill = await IdAsync("insert into galmeliotransact_ewaybill (supplytypeid, transactiontypeid, vehicleno, approxdistance, ewaybillno, statusid, tenantid) " +
                "values (@s, 2, 'KA01AB1234', 120, '331000123456', 1, 1) returning ewaybillid", ("s", supply));
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybill?ewaybillid={bill}");
            Assert.Equal("Outward", (string)result["Result"]["SupplyTypeName"]);
            Assert.Equal("Bill To - Ship To", (string)result["Result"]["TransactionTypeName"]);
            Assert.Equal("KA01AB1234", (string)result["Result"]["VehicleNo"]);
            // The distance comes back as a number, not text.
            Assert.Equal(120, (long)result["Result"]["ApproxDistance"]);
        }

        [Fact]
        public async Task CancelledEwayBillIsNotFound()
        {
            // Status 2 marks the bill cancelled, and the route then returns a null Result.
            var bill = await IdAsync("insert into galmeliotransact_ewaybill (transactiontypeid, ewaybillno, statusid, tenantid) values (1, '331000654321', 2, 1) returning ewaybillid");
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybill?ewaybillid={bill}");
            Assert.Equal(JTokenType.Null, result["Result"].Type);
        }

        [Fact]
        public async Task EwayBillOfAnInvoiceIsItsActiveOne()
        {
            var invoice = NewId();
            // Two bills for one invoice, the first with status 2.
            await SqlAsync("insert into galmeliotransact_ewaybill (invoiceid, transactiontypeid, ewaybillno, statusid, tenantid) values (@i, 1, '331000000001', 2, 1)", ("i", invoice));
            var active = await IdAsync("insert into galmeliotransact_ewaybill (invoiceid, transactiontypeid, ewaybillno, statusid, tenantid) values (@i, 1, '331000000002', 1, 1) returning ewaybillid", ("i", invoice));
            // The route's parameter is ewaybillinvoiceid, and it returns the status-1 bill.
            var result = await _host.PostAsync($"/select/galmelio/transact/ewaybill/getewaybillbyinvoiceid?ewaybillinvoiceid={invoice}");
            Assert.Equal(active, (long)result["Result"]["EwayBillId"]);
            // This key of the result is lower-case, unlike EwayBillId.
            Assert.Equal("331000000002", (string)result["Result"]["ewaybillno"]);
        }

        [Fact]
        public async Task EwayBill_of_an_invoice_is_generated_with_its_items_and_its_vehicle_updated()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            var bill = await IdAsync("select ewaybillid from galmeliotransact_ewaybill where invoiceid = @i", ("i", invoice.Id));
            // Before generation, the route returns the portal payload built from the invoice.
            var payload = (await _host.GetAsync($"/select/galmelio/transact/ewaybill/getewaybillpayload?ewaybillid={bill}"))["Result"];
            Assert.Equal(invoice.SellerGstin, (string)payload["fromGstin"]);
            Assert.Equal("8471", (string)Assert.Single((JArray)payload["itemList"])["hsnCode"]);
            // totInvValue is the invoice total, 1000 plus 180 of tax.
            Assert.Equal(1180m, (decimal)payload["totInvValue"]);

            // Generation takes the bill id and a transporter mode of 1 in the request.
            var generated = await _host.PostAsync("/form/Galmelio.Transact.Integrations.ActionProviders.AdaequareEwayBillActionProvider", new { defaultPKValue = bill, requestObject = new { RequestObj = new { transportermode = 1 } } });
            Assert.Equal("Success", (string)generated["Message"]);
            // The portal's 12-digit number is written back to the bill.
            Assert.Matches("^[0-9]{12}$", (string)await SqlAsync("select ewaybillno from galmeliotransact_ewaybill where ewaybillid = @b", ("b", bill)));
            var again = await _host.GetAsync($"/select/galmelio/transact/ewaybill/getewaybillpayload?ewaybillid={bill}");
            // Once a number is stored, the payload route refuses with this message instead of a
            // payload.
            Assert.Equal("E-Way Bill Already generated", (string)again["Message"]);

            // The vehicle update reads its new vehicle, reason code, remark, place and state code
            // from the bill row, so they are set here.
            await SqlAsync("update galmeliotransact_ewaybill set vehicleno = 'KA05XY9999', reasoncode = 1, reasonrem = 'Breakdown', fromplace = 'Bangalore', fromstatecode = 29 where ewaybillid = @b", ("b", bill));
            // This provider lives under a different namespace from the other action providers; the
            // route must name it exactly.
            var updated = await _host.PostAsync("/form/Galmelio.Transact.Integrations.EwayBill.Providers.ActionProviders.AdaequareUpdateVehicleNoActionProvider", new { defaultPKValue = bill, requestObject = new { } });
            Assert.Equal("Success", (string)updated["Message"]);
        }

        [Fact]
        public async Task EwayBillPayload_of_a_purchase_invoice_is_sent_from_its_supplier_in_the_suppliers_state()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            var country = await IdAsync("insert into galmeliocrm_countries (countryname) values ('India') returning countryid");
            // A second state, code 33, different from the seller branch's 29.
            var state = await IdAsync("insert into galmeliocrm_states (statename, statecode, countryid) values ('Tamil Nadu', '33', @c) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Chennai', @s) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid) values ('Chennai', @d) returning cityid", ("d", district));
            // Moves the invoice's bill-to address into the new state.
            await SqlAsync("update galmeliocrm_contactaddress set cityid = @c, stateid = @s where contactaddressid = (select billtoaddressid from galmeliotransact_invoices where invoiceid = @i)", ("c", city), ("s", state), ("i", invoice.Id));
            // Invoice type 2 makes the bill a purchase, as the test name says.
            await SqlAsync("update galmeliotransact_invoices set invoicetypeid = 2 where invoiceid = @i", ("i", invoice.Id));
            var bill = await IdAsync("select ewaybillid from galmeliotransact_ewaybill where invoiceid = @i", ("i", invoice.Id));
            var payload = (await _host.GetAsync($"/select/galmelio/transact/ewaybill/getewaybillpayload?ewaybillid={bill}"))["Result"];
            // For a purchase, the payload comes from the supplier: fromGstin is "URP" and the
            // origin state is 33, while the destination is the branch's 29.
            Assert.Equal("URP", (string)payload["fromGstin"]);
            Assert.Equal(33, (int)payload["actFromStateCode"]);
            Assert.Equal(29, (int)payload["toStateCode"]);
        }

        [Fact]
        public async Task PrintEwayBill_fills_the_template_of_its_app_with_the_bill_and_the_invoice_lines()
        {
            var invoice = await EInvoiceTests.InvoiceAsync();
            var bill = await IdAsync("select ewaybillid from galmeliotransact_ewaybill where invoiceid = @i", ("i", invoice.Id));
            // A random unique name keeps this app separate from others, because the template
            // setting is looked up by app.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) values (@u, 'E-Way Bill', 'galmeliotransact_ewaybill') returning installedappid", ("u", "ewb_" + Guid.NewGuid().ToString("N")));
            var supply = await IdAsync("insert into galmeliotransact_supplytypes (supplytype, supplytypename, tenantid) values ('O', 'Outward', 1) returning supplytypeid");
            // The sub-supply type is inserted with an explicit id, so a random one from a wide
            // range avoids key clashes.
            var subSupply = Random.Shared.Next(1_000_000, 1_000_000_000);
            await SqlAsync("insert into galmeliotransact_subsupplytypes (subsupplytypeid, supplytypeid, subsupplytype, tenantid) values (@ss, @s, 'Supply', 1)", ("ss", subSupply), ("s", supply));
            // The bill is tied to the new app and given the supply types and transporter document
            // that printing reads.
            await SqlAsync("update galmeliotransact_ewaybill set installedappid = @a, supplytypeid = @s, subsupplytypeid = @ss, transporterdocno = 'LR-1', transporterdocdate = '2024-05-02' where ewaybillid = @b",
                ("a", app), ("s", supply), ("ss", subSupply), ("b", bill));
            // Placeholders name bill fields and invoice line fields; the item-row table row is
            // filled from the invoice's single line.
            var template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, templateimageurl) values ('E-Way Bill', 'EWayBill', @t, 'logo.png') returning templateid",
                ("t", "<h1>{{ewaybillno}}</h1><table><tr id=\"item-row\"><td>{{Item_ItemName}}</td><td>{{hsncode}}</td></tr></table>"));
            // Object type and additional id 0 bind the template to the app alone.
            await SqlAsync("insert into unibase_templatesettings (objecttypeid, additionalid, installedappid, templateid, statusid, tenantid) values (0, 0, @a, @t, 1, 1)", ("a", app), ("t", template));
            // Generates first so the bill has a number for the heading and the file name.
            await _host.PostAsync("/form/Galmelio.Transact.Integrations.ActionProviders.AdaequareEwayBillActionProvider", new { defaultPKValue = bill, requestObject = new { RequestObj = new { transportermode = 1 } } });
            var number = (string)await SqlAsync("select ewaybillno from galmeliotransact_ewaybill where ewaybillid = @b", ("b", bill));

            var print = await _host.GetAsync($"/select/galmelio/transact/ewaybill/getprintewaybill?ewaybillid={bill}");
            // The printed file is named after the bill number.
            Assert.Equal(number, (string)print["Result"]["FileName"]);
            // The placeholders become the number, the item name Widget and HSN 8471, and all other
            // markup stays unchanged.
            Assert.Equal($"<h1>{number}</h1><table><tr id=\"item-row\"><td>Widget</td><td>8471</td></tr></table>", (string)print["Result"]["PrintHTML"]);
        }
    }
}
