/*
 * Integration tests that call the host's order routes over HTTP and then read the database
 * directly to check what each call did. Most tests begin with NewSaleAsync, which seeds a fresh
 * sales order numbered for that test, together with its customer, addresses, line of business,
 * app, series, two stages and two items. SaveOrderFormAsync then posts the order form, giving the
 * order a Widget line of 2 at 100 and a Gadget line of 1 at 250. Helpers such as CustomerAsync,
 * CompanyOfBranchAsync, PurchasePlanningAppAsync and SixtyWidgetsOutAsync add the extra rows a
 * particular job reads, and they must run before the call under test. All tests in the xUnit
 * collection share one host fixture, so each sale's number goes into its names and SKUs to keep
 * rows apart. Jobs that run as tasks of their own are checked by polling the database, up to fifty
 * times at 200 ms intervals.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>009_GalmelioTransactOrders: the order jobs through the host, each over a sales order of its own
    /// (the rows no job of the program creates: customer, addresses, line of business, app, series, stages,
    /// items, template rule, and the order row the platform's form saves).</summary>
    [Collection("host")]
    public class OrderJobsTests
    {
        /// <summary>
        /// The fixture shared by the "host" collection; its GetAsync and PostAsync reach the host's
        /// routes, while the SQL helpers imported statically from HostFixture seed rows and read
        /// them back.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit hands the one collection fixture to every instance of this class; the constructor
        /// only stores it.
        /// </summary>
        public OrderJobsTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Holds the ids of the rows NewSaleAsync seeds for one sale, plus its order number, so
        /// every job in a test is called with ids that belong to the same order.
        /// </summary>
        internal sealed class Sale
        {
            /// <summary>
            /// Org is the customer and OrgContact its contact person. Address belongs to the
            /// customer and is both billing and shipping address. Branch is an address of the sales
            /// person's contact and is both bill-from and ship-from. Draft and Confirmed are the
            /// two stages of the sale's own app, at stage indexes 1 and 2.
            /// </summary>
            public long Org, OrgContact, Lob, App, Series, Draft, Confirmed, Order, Widget, Gadget, Address, Branch, SalesPerson, Term;
            /// <summary>
            /// SO- followed by the first 8 characters of a GUID in N format, 11 characters in all;
            /// the same value is the suffix that keeps the line of business name, the app's unique
            /// name and both SKUs apart from those of other sales.
            /// </summary>
            public string No;
        }

        /// <summary>
        /// Seeds rows in dependency order: contacts before their addresses, the app before its
        /// series and stages, unit and HSN before the product, the product before the items, and
        /// all of them before the order row that points at them. Every insert ends in returning, so
        /// IdAsync hands back the new key for the next step.
        /// </summary>
        internal static async Task<Sale> NewSaleAsync()
        {
            // The N format gives 32 hex digits with no dashes, and only the first 8 are kept.
            var s = new Sale { No = "SO-" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            // Order type 1 is the sales order; its name is the OrderType the code parses.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (1, 'Sales') on conflict (ordertypeid) do update set ordertypename = excluded.ordertypename");
            // The order type above is inserted with an explicit id, which does not move a
            // PostgreSQL serial sequence. setval moves the sequence to the highest id, or at least
            // 1, so a later insert that takes its id from the sequence cannot collide with the row
            // written here.
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliotransact_ordertypes', 'ordertypeid'), greatest((select max(ordertypeid) from galmeliotransact_ordertypes), 1))");
            // The customer, its contact person and the sales person are all rows of the contacts
            // table, told apart by contacttypeid; only the sales person is flagged isemployee.
            s.Org = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid, tenantid, statusid) values ('Acme Traders', 2, 1, 1) returning contactid");
            s.OrgContact = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid, tenantid, statusid) values ('Ravi Kumar', 1, 1, 1) returning contactid");
            s.SalesPerson = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid, isemployee, tenantid, statusid) values ('Sales Person Sam', 1, true, 1, 1) returning contactid");
            // The customer's address, used on the order as both billing address and shipping
            // address.
            s.Address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, tenantid, statusid) values (@c, 'Acme HQ', 1, 1) returning contactaddressid", ("c", s.Org));
            // The branch address hangs off the sales person's contact, not the customer. Later
            // tests key the branches table, the template rule and branch settings by this address
            // id, so it serves as the sale's branch id.
            s.Branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, aliasname, tenantid, statusid) values (@c, 'Our Branch', 'Our Branch', 1, 1) returning contactaddressid", ("c", s.SalesPerson));
            s.Term = await IdAsync("insert into galmeliotransact_paymentterms (paymenttermname, tenantid, statusid) values ('Net 30', 1, 1) returning paymenttermid");
            // The order number goes into the name because lines of business from earlier tests
            // stay in the shared database; GetOrdersFromBiz later finds the line of business by
            // exactly this text.
            s.Lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid, statusid) values (@n, 1, 1) returning lobid", ("n", "Retail " + s.No));
            // Each sale gets an app of its own, bound to the orders table with orderid as its key,
            // so its stages and series do not mix with those of other sales.
            s.App = await IdAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) values (@n, 'galmeliotransact_orders', 'orderid', 1, 1) returning installedappid", ("n", "orders_" + s.No));
            // With prefix SO-, next number 1 and padding 4, the first number this series hands out
            // is SO-0001, which the duplicate test expects.
            s.Series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) values ('SO Series', 'SO-', 1, 4, @a, 1, 1, 1, 1) returning seriesid", ("a", s.App));
            // Stage status rows for the two stages, made with 1 and 2 and their names; the stages
            // below point at them.
            long draft = await StageStatusAsync(1, "Draft");
            long confirmed = await StageStatusAsync(2, "Confirmed");
            // Stage indexes 1 and 2 put Draft before Confirmed in the sale's app.
            s.Draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'Draft', 1, @s, 1, 1) returning stageid", ("a", s.App), ("s", draft));
            s.Confirmed = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'Confirmed', 2, @s, 1, 1) returning stageid", ("a", s.App), ("s", confirmed));
            // Unit, HSN and product come first because each item points at the product, and the
            // product points at the unit, the HSN and the sale's line of business. The unit's name
            // is what GetOrderItems returns as UnitName.
            long unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname, tenantid) values ('Nos', 1) returning unitid");
            long hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode, tenantid) values ('8471', 1) returning hsnid");
            long product = await IdAsync("insert into galmeliotransact_products (productname, unitid, hsnid, lobid, tenantid) values ('Gadgets', @u, @h, @l, 1) returning productid", ("u", unit), ("h", hsn), ("l", s.Lob));
            // packsize 1 and packcount 1 give each item a trivial pack. Tests of pack splitting or
            // of a zero pack count change these columns afterwards.
            s.Widget = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount, tenantid, statusid) values ('Widget', @k, @p, 1, 1, 1, 1) returning itemid", ("k", "W-" + s.No), ("p", product));
            s.Gadget = await IdAsync("insert into galmeliotransact_items (itemname, sku, productid, packsize, packcount, tenantid, statusid) values ('Gadget', @k, @p, 1, 1, 1, 1) returning itemid", ("k", "G-" + s.No), ("p", product));
            // The template rule of the line of business, the branch (the bill-from address) and the app.
            await SqlAsync("insert into unibase_templatesettings (objecttypeid, additionalid, installedappid, templateid, tenantid, statusid) values (@l, @b, @a, 1, 1, 1)", ("l", s.Lob), ("b", s.Branch), ("a", s.App));
            // Stands in for the row the platform's form saves before the order form's action runs.
            // Shipping and billing point at the customer's address, ship-from and bill-from at the
            // branch, the stage is Draft, and a fresh versionguid lets the stage change providers
            // find the order. No lines are written here; SaveOrderFormAsync adds them.
            s.Order = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, organizationid, orgcontactid, stageid, seriesid, lobid, salespersonid, shippingaddressid, billingaddressid, " +
                "shipfromaddressid, billfromaddressid, installedappid, paymenttermid, orderstatusid, orderdate, versionguid, createdby, tenantid, statusid) " +
                "values (@no, 1, @o, @oc, @st, @se, @l, @sp, @a, @a, @b, @b, @app, @t, 1, now(), @g, 7, 1, 1) returning orderid",
                ("no", s.No), ("o", s.Org), ("oc", s.OrgContact), ("st", s.Draft), ("se", s.Series), ("l", s.Lob), ("sp", s.SalesPerson), ("a", s.Address), ("b", s.Branch),
                ("app", s.App), ("t", s.Term), ("g", Guid.NewGuid().ToString()));
            // The sale's rows are left in place once the test ends.
            return s;
        }

        /// <summary>The order's line of the item.</summary>
        private static Task<long> LineAsync(Sale s, long item) =>
            IdAsync("select orderitemid from galmeliotransact_orderitems where orderid = @o and itemid = @i", ("o", s.Order), ("i", item));

        /// <summary>The company the sale's branch belongs to: the branch is keyed by its address, the company by the company's contact; its id.</summary>
        private static async Task<long> CompanyOfBranchAsync(Sale s)
        {
            // The company needs an id that is also a contact id, so its contact row is inserted
            // first and its id reused as companyid.
            long company = await IdAsync("insert into galmeliocrm_contacts (contactname, contacttypeid, tenantid, statusid) values ('Galmelio Co', 3, 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, tenantid, statusid) values (@c, 'Galmelio Co', 1, 1)", ("c", company));
            // The branches row takes the sale's branch address id as branchid, which ties the
            // order's bill-from address to the new company. Each call adds another company
            // contact.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, tenantid, statusid) values (@b, @c, 1, 1)", ("b", s.Branch), ("c", company));
            // Returned so callers can compare it with the companyid an order ends up with.
            return company;
        }

        /// <summary>The order form's action (OrderItemsActionProvider) for a new order with a Widget 2 x 100 and a Gadget 1 x 250.</summary>
        private Task<JToken> SaveOrderFormAsync(Sale s, bool withCompanyAndSalesPerson = true)
        {
            // Widget 2 x 100 makes a row total of 200 and Gadget 1 x 250 makes 250, so a saved
            // order totals 450; several tests assert these numbers.
            var items = new[]
            {
                new { ItemId = s.Widget, SKU = "W-" + s.No, Quantity = 2m, UnitPrice = 100m },
                new { ItemId = s.Gadget, SKU = "G-" + s.No, Quantity = 1m, UnitPrice = 250m }
            };
            // The header values match the order row NewSaleAsync inserted. __IsNewEntity marks
            // this as the first save of the order's lines.
            var parameters = new JObject
            {
                ["orderid"] = s.Order, ["organizationid"] = s.Org, ["orgcontactid"] = s.OrgContact, ["ordertypeid"] = 1, ["lobid"] = s.Lob, ["paymenttermid"] = s.Term,
                ["stageid"] = s.Draft, ["billingaddressid"] = s.Address, ["shippingaddressid"] = s.Address, ["shipfromaddressid"] = s.Branch, ["billfromaddressid"] = s.Branch,
                ["branchid"] = s.Branch, ["installedappid"] = s.App, ["seriesid"] = s.Series, ["scrapdiscountamount"] = "0", ["__IsNewEntity"] = true
            };
            // Leaving out companyid and salespersonid is how the first test gets the refusal that
            // names both fields.
            if (withCompanyAndSalesPerson)
            {
                // companyid is fixed at 1 rather than the branch's company. Tests that need the
                // branch tied to a company set that up separately.
                parameters["companyid"] = 1;
                parameters["salespersonid"] = s.SalesPerson;
            }
            // The lines travel as a JSON string in RequestObj.OrderItems and the header under
            // DocParameters for the orders table. ok: false is passed on every call, so callers
            // read Status or Message themselves.
            return _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderItemsActionProvider", new
            {
                defaultPKValue = s.Order,
                requestObject = new
                {
                    RequestObj = new { lobid = s.Lob.ToString(), ordertypeid = "1", ispointsorder = "false", OrderItems = JsonConvert.SerializeObject(items) },
                    DocParameters = new[] { new { DocType = "galmeliotransact_orders", Parameters = parameters } }
                }
            }, ok: false);
        }

        /// <summary>
        /// A save without company and sales person must leave no lines behind. The full save then
        /// writes both lines, puts the branch on the header, and gives the Widget row total 2 x 100
        /// = 200 and the order total 200 + 250 = 450.
        /// </summary>
        [Fact]
        public async Task OrderItems_form_saves_the_lines_of_the_order_and_refuses_an_order_without_company_and_sales_person()
        {
            var s = await NewSaleAsync();

            var refused = await SaveOrderFormAsync(s, withCompanyAndSalesPerson: false);
            Assert.Equal("Company,SalesPerson are mandatory", (string)refused["Message"]);
            // Counting the lines after the refusal shows that the check comes before any line is
            // written.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_orderitems where orderid = @o", ("o", s.Order)));

            var saved = await SaveOrderFormAsync(s);
            Assert.Equal("Ok", (string)saved["Status"]);
            // Exactly two lines, one per posted item, with none written twice.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_orderitems where orderid = @o", ("o", s.Order)));
            Assert.Equal(200m, Convert.ToDecimal(await SqlAsync("select rowtotal from galmeliotransact_orderitems where orderid = @o and itemid = @i", ("o", s.Order), ("i", s.Widget))));
            // The order's header takes the branch (its bill-from address) and the template of the rule.
            Assert.Equal(s.Branch, await IdAsync("select branchid from galmeliotransact_orders where orderid = @o", ("o", s.Order)));
            Assert.Equal(450m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_orders where orderid = @o", ("o", s.Order))));
        }

        /// <summary>
        /// Reads the lines three ways: the whole order, a single line by its id, and the lines
        /// still to invoice, read as a user who has a default branch.
        /// </summary>
        [Fact]
        public async Task GetOrderItems_lists_the_lines_of_the_order_with_item_and_unit_and_what_is_left_to_invoice()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);

            var found = await _host.GetAsync("/select/galmelio/transact/orders/getorderitems?orderid=" + s.Order);
            // Sorting by item name fixes the order of the results, Gadget before Widget, so the
            // test does not depend on the endpoint's own order.
            var lines = ((JArray)found["Result"]).OrderBy(l => (string)l["ItemName"]).ToList();
            Assert.Equal(new[] { "Gadget", "Widget" }, lines.Select(l => (string)l["ItemName"]));
            Assert.Equal(new[] { 1m, 2m }, lines.Select(l => (decimal)l["Quantity"]));
            Assert.Equal("Nos", (string)lines[0]["UnitName"]);

            // After the sort, index 1 is the Widget line, so getorderitem must answer with the
            // Widget's item id.
            long line = (long)lines[1]["OrderItemId"];
            var one = await _host.GetAsync("/select/galmelio/transact/orders/getorderitem?orderitemid=" + line);
            Assert.Equal(s.Widget, (long)one["Result"]["ItemId"]);

            // What is left to invoice, for a user of a branch (the tax account of a line is the branch's): all of both lines, nothing in stock.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b where contactid = @u", ("b", s.Branch), ("u", s.SalesPerson));
            // user: s.SalesPerson makes the call as the sales person whose default branch was just
            // set, so the branch-based lookups have a branch.
            var pending = ((JArray)(await _host.GetAsync($"/select/galmelio/transact/Orders/getpendingitemsforinvoice?orderid={s.Order}&ismergeorder=false", user: s.SalesPerson))["Result"])
                .OrderBy(l => (string)l["ItemName"]).ToList();
            Assert.Equal(new[] { 1m, 2m }, pending.Select(l => (decimal)l["Quantity"]));
            // pending[1] is the Widget line. Nothing has ever been received, so its available
            // quantity is 0.
            Assert.Equal(0m, (decimal)pending[1]["AvailableQty"]);

            // An item whose pack count was never set (0) still gives its line, with no packs.
            await SqlAsync("update galmeliotransact_items set packcount = 0 where itemid = @i", ("i", s.Widget));
            // With a pack count of 0 the Widget line is still returned, and its AvailablePacks is
            // 0 instead of the row being dropped.
            var unpacked = (JArray)(await _host.GetAsync($"/select/galmelio/transact/Orders/getpendingitemsforinvoice?orderid={s.Order}&ismergeorder=false", user: s.SalesPerson))["Result"];
            Assert.Equal(0m, (decimal)unpacked.Single(l => (long)l["ItemId"] == s.Widget)["AvailablePacks"]);
        }

        /// <summary>
        /// A line fully delivered on a challan in a stage made from 3 drops out of the lines to
        /// deliver. An order with no challans lists both lines with their whole quantity.
        /// </summary>
        [Fact]
        public async Task GetOrderItemsByOrderId_lists_the_lines_to_deliver_and_leaves_out_a_line_of_a_delivery_at_a_closed_stage()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            // dctype=0 and orderitemid=0 ask for every line of the order, and branchid is the
            // sale's branch.
            string path = $"/select/galmelio/transact/orders/getorderitemsbyorderid?id={s.Order}&dctype=0&orderitemid=0&branchid={s.Branch}";

            // Neither line has a delivery note yet (no stage of one to read): both are to deliver, all of their quantity.
            var lines = (JArray)(await _host.GetAsync(path))["Result"];
            Assert.Equal(new[] { "Gadget", "Widget" }, lines.Select(l => (string)l["ItemName"]));
            Assert.Equal(new[] { 1m, 2m }, lines.Select(l => (decimal)l["PendingQty"]));
            // An order id that no order has: no lines to deliver.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getorderitemsbyorderid?id=-1&dctype=0&orderitemid=0&branchid={s.Branch}"))["Result"]);

            // The Widget line is the one fully delivered on the challan below, so only the Gadget
            // should remain.
            long widgetLine = await LineAsync(s, s.Widget);
            // The challan's stage comes from StageAsync with 3 and the name Closed.
            long closed = await StageAsync(3, "Closed");
            // dctypeid 2 is the same challan type the other challans in these tests use. orderid
            // ties the challan to the sale's order, so its lines count against the order's lines.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dctypeid, orderid, stageid, dcdate, tenantid) values (2, @o, @s, now(), 1) returning dcid", ("o", s.Order), ("s", closed));
            // out_quantity 2 is the Widget line's whole quantity, so nothing of that line is left
            // to deliver.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, orderitemid, out_quantity, tenantid) values (@d, @i, @l, 2, 1)", ("d", dc), ("i", s.Widget), ("l", widgetLine));
            // Assert.Single shows the Widget line is left out entirely rather than listed with a
            // pending quantity of 0.
            Assert.Equal("Gadget", (string)Assert.Single((JArray)(await _host.GetAsync(path))["Result"])["ItemName"]);
        }

        /// <summary>
        /// Two challan lines are saved through the savedcitemlist action, then read back for
        /// invoicing with the quantity each delivers and the order line's price.
        /// </summary>
        [Fact]
        public async Task GetPendingDcItemsForInvoice_gives_a_row_a_line_of_an_outward_challan_of_the_order_with_its_quantity_and_price()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            // An order past approval (a stage of kind 3) takes challans.
            await SqlAsync("update galmeliotransact_orders set stageid = @s where orderid = @o", ("s", await StageAsync(3, "Open")), ("o", s.Order));
            // The challan header is inserted directly, in the sale's Confirmed stage and with the
            // sale's series, line of business and branch; only its lines go through the action.
            long dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dctypeid, stageid, seriesid, lobid, orderid, shipfromaddressid, dcdate, tenantid) values ('DC', 2, @st, @se, @l, @o, @b, now(), 1) returning dcid",
                ("st", s.Confirmed), ("se", s.Series), ("l", s.Lob), ("o", s.Order), ("b", s.Branch));
            // Builds one challan line. Each line carries the challan, order, order line, line of
            // business, branch and challan type, so the action can match it to the order line.
            object Line(long item, long line, decimal qty) => new { DcId = dc, OrderId = s.Order, OrderItemId = line, ItemId = item, Quantity = qty, LobId = s.Lob, BranchId = s.Branch, DcTypeId = 2 };
            // The action answers with the saved lines in the posted order, Widget first, so
            // saved[0] and saved[1] give the DcItemIds to expect.
            var saved = (JArray)(await _host.PostAsync("/action/galmelio/transact/dc/savedcitemlist", new[] { Line(s.Widget, await LineAsync(s, s.Widget), 2), Line(s.Gadget, await LineAsync(s, s.Gadget), 1) }))["Result"];

            // One row a challan line: its item, the quantity it delivers, the line and the order's price (for a user of a branch, as the tax account is the branch's).
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b where contactid = @u", ("b", s.Branch), ("u", s.SalesPerson));
            var rows = (JArray)(await _host.GetAsync("/select/galmelio/transact/Dc/getpendingdcitemsforinvoice?dcid=" + dc, user: s.SalesPerson))["Result"];
            // Each row is flattened to item:quantity:dcitemid:price. Ordering by whether the name
            // is Gadget puts false, the Widget, first to match the expected array. The prices 100
            // and 250 are the order lines' unit prices.
            Assert.Equal(new[] { $"{s.Widget}:2:{saved[0]["DcItemId"]}:100", $"{s.Gadget}:1:{saved[1]["DcItemId"]}:250" },
                rows.OrderBy(r => (string)r["ItemName"] == "Gadget").Select(r => $"{r["ItemId"]}:{(int)r["Quantity"]}:{r["DcItemId"]}:{(int)r["UnitPrice"]}"));

            // An item whose pack count was never set (0) still gives its row, with no packs.
            await SqlAsync("update galmeliotransact_items set packcount = 0 where itemid = @i", ("i", s.Widget));
            // Reads the rows again after the Widget's pack count is set to 0, the same zero-pack
            // case as the order's pending lines.
            rows = (JArray)(await _host.GetAsync("/select/galmelio/transact/Dc/getpendingdcitemsforinvoice?dcid=" + dc, user: s.SalesPerson))["Result"];
            Assert.Equal(0m, (decimal)rows.Single(r => (long)r["ItemId"] == s.Widget)["AvailablePacks"]);
        }

        /// <summary>
        /// A copy that refers back to the order through reforderid gives three reads: the order by
        /// id, both orders by organization, and the copy by the order it refers to.
        /// </summary>
        [Fact]
        public async Task GetOrder_reads_an_order_by_id_by_organization_and_by_the_order_it_refers_to()
        {
            var s = await NewSaleAsync();
            // The copy repeats the sale's header columns, with orderno plus -R, reforderid set to
            // the original and a total of 500, so both orders share one organization.
            long copy = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, organizationid, orgcontactid, stageid, seriesid, lobid, salespersonid, shippingaddressid, billingaddressid, " +
                "shipfromaddressid, billfromaddressid, installedappid, reforderid, totalamount, tenantid, statusid) " +
                "select orderno || '-R', ordertypeid, organizationid, orgcontactid, stageid, seriesid, lobid, salespersonid, shippingaddressid, billingaddressid, shipfromaddressid, billfromaddressid, installedappid, orderid, 500, 1, 1 " +
                "from galmeliotransact_orders where orderid = @o returning orderid", ("o", s.Order));
            // The original's total of 1180, with tax 180, differs from the copy's 500, so the read
            // by id is seen to return the original's own row.
            await SqlAsync("update galmeliotransact_orders set totalamount = 1180, taxamount = 180 where orderid = @o", ("o", s.Order));

            var order = (await _host.GetAsync("/select/galmelio/transact/orders/getorderbyorderid?id=" + s.Order))["Result"];
            Assert.Equal(s.No, (string)order["OrderNo"]);
            Assert.Equal("Acme Traders", (string)order["OrganizationName"]);
            Assert.Equal(1180m, (decimal)order["TotalAmount"]);
            Assert.Equal("Draft", (string)order["StageName"]);

            var ofOrg = (JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getorderbyorganizationid?organizationid=" + s.Org))["Result"];
            // The ids are sorted before the comparison, and the expected array lists the original
            // before the copy.
            Assert.Equal(new[] { s.Order, copy }, ofOrg.Select(o => (long)o["OrderId"]).OrderBy(o => o));

            var referring = (await _host.GetAsync("/select/galmelio/transact/orders/getorderbyreforderid?reforderid=" + s.Order))["Result"];
            // The read by reference answers a single object rather than an array, and that object
            // is the copy.
            Assert.Equal(copy, (long)referring["OrderId"]);
        }
    
        /// <summary>
        /// A draft without lines is refused. Once the form has saved lines, confirming moves the
        /// order to the sale's Confirmed stage, the app's stage at index 2.
        /// </summary>
        [Fact]
        public async Task ConfirmOrder_moves_a_draft_order_with_lines_to_the_confirmed_stage_and_refuses_one_without_lines()
        {
            var s = await NewSaleAsync();
            var empty = await _host.PostAsync("/action/galmelio/transact/orders/confirmorder?orderid=" + s.Order, ok: false);
            Assert.Equal("Without Items Order Cannot be Confirmed", (string)empty["Message"]);

            await SaveOrderFormAsync(s);
            var confirmed = await _host.PostAsync("/action/galmelio/transact/orders/confirmorder?orderid=" + s.Order);
            Assert.Equal("Order Confirmed", (string)confirmed["Message"]);
            var order = (await _host.GetAsync("/select/galmelio/transact/orders/getorderbyorderid?id=" + s.Order))["Result"];
            Assert.Equal("Confirmed", (string)order["StageName"]);
            Assert.Equal(s.Confirmed, (long)order["StageId"]);
        }
    
        /// <summary>The sales order form (in the app given), with the order form's action (the lines) as its action; its id.</summary>
        internal static async Task<long> SalesOrderFormAsync(long app)
        {
            // The unique name of the sales order create form that the duplicate and re-save tests
            // need in place.
            const string form = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder_CreateForm";
            await AddFormAsync(form, "galmeliotransact_orders", "orderid");
            // The form is attached to the app passed in, which is the sale's own app in these
            // tests.
            await SqlAsync("update unibase_forms set forminstalledappid = @a where uniquename = @f", ("a", app), ("f", form));
            // The form's action is the same order lines provider that SaveOrderFormAsync posts to.
            await AddFormActionAsync(form, "OrderItems", "Galmelio.Transact.Orders.ActionProviders.OrderItemsActionProvider");
            // min returns a single id even when more than one form row carries this name.
            return await IdAsync("select min(formid) from unibase_forms where uniquename = @f", ("f", form));
        }

        /// <summary>
        /// The copy takes the series' first number, SO-0001 from prefix SO-, next number 1 and
        /// padding 4. It starts in Draft although the original was moved to Confirmed, and it keeps
        /// both lines. An order id of 0 is refused.
        /// </summary>
        [Fact]
        public async Task DuplicateOrder_saves_a_numbered_copy_with_the_lines_through_the_sales_order_form_in_its_first_stage()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            // The company is the one of the order's branch (its bill-from address).
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1) on conflict (branchid) do update set companyid = 1", ("b", s.Branch));
            await SalesOrderFormAsync(s.App);
            // Moving the original to Confirmed first means the copy's Draft stage shows it starts
            // in the app's first stage, not in the source's stage.
            await SqlAsync("update galmeliotransact_orders set stageid = @c where orderid = @o", ("c", s.Confirmed), ("o", s.Order));

            var dup = await _host.PostAsync("/action/galmelio/transact/orders/duplicateorder?orderid=" + s.Order);
            Assert.Equal("Duplicate Order Created Successfully", (string)dup["Message"]);
            var copy = dup["Result"];
            long copyId = (long)copy["OrderId"];
            Assert.NotEqual(s.Order, copyId);
            Assert.Equal("SO-0001", (string)copy["OrderNo"]);
            Assert.Equal("Draft", (string)copy["StageName"]);
            // The copy's quantities are cast to integers and joined in ascending order, '1,2',
            // then split and parsed to compare with the original's 1 and 2.
            Assert.Equal(new[] { 1m, 2m }, (await SqlAsync("select string_agg(quantity::int::text, ',' order by quantity) from galmeliotransact_orderitems where orderid = @o", ("o", copyId)) as string).Split(',').Select(decimal.Parse));
            // No order has id 0, so this checks the not-found answer without any setup.
            Assert.Equal("Order not Found", (string)(await _host.PostAsync("/action/galmelio/transact/orders/duplicateorder?orderid=0", ok: false))["Message"]);
        }

        /// <summary>
        /// Before any challan, every pending figure equals what was ordered: 1 and 2 per line, 2
        /// for the Widget line alone, and 3 for the whole order in each completion check.
        /// </summary>
        [Fact]
        public async Task Pending_quantities_and_delivery_checks_give_the_whole_order_pending_before_any_challan()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            // O is the shared prefix of the select routes used below.
            const string O = "/select/galmelio/transact/orders/";
            long widgetLine = await LineAsync(s, s.Widget);

            var summary = ((JArray)(await _host.GetAsync($"{O}getorderitemsummary?orderid={s.Order}&ispendingqty=true"))["Result"]).OrderBy(l => (string)l["ItemName"]).ToList();
            Assert.Equal(new[] { 1m, 2m }, summary.Select(l => (decimal)l["PendingQty"]));
            // Two routes give the Widget line's pending quantity, one by line id and one by order,
            // item, challan type and line; both should return the full 2.
            Assert.Equal(2m, (decimal)(await _host.GetAsync($"{O}getpendingorderitemqty?orderitemid={widgetLine}"))["Result"]["PendingQty"]);
            Assert.Equal(2m, (decimal)(await _host.GetAsync($"{O}getitempendingqty?orderid={s.Order}&itemid={s.Widget}&dctype=2&orderitemid={widgetLine}"))["Result"]["PendingQty"]);
            // A sales order is no payback claim: its claim summary is empty.
            Assert.Equal(0L, (long)(await _host.GetAsync($"{O}getclaimpendingquantity?claimid={s.Order}"))["Result"]["OrderItemId"]);

            // Each of the three checks answers the order quantity 2 + 1 = 3 and a challan quantity
            // of 0, so none of them treats the order as done.
            foreach (var check in new[] { "checkorderdccompleted", "checkorderdccompleted_new", "checkorderstockreservationcompleted" })
            {
                var done = (await _host.GetAsync($"{O}{check}?orderid={s.Order}&dctypeid=2"))["Result"];
                Assert.Equal(3m, (decimal)done["OrderQuantity"]);
                Assert.Equal(0m, (decimal)done["DcQty"]);
            }
        }

        /// <summary>
        /// Both refresh jobs answer with their messages and leave the challan and invoiced
        /// quantities at 0. Adjusting the Widget line by item is then refused, while adjusting the
        /// whole order succeeds and leaves the total quantity at 3.
        /// </summary>
        [Fact]
        public async Task Quantities_refresh_and_a_line_with_nothing_delivered_is_not_adjusted_to_zero()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            const string A = "/action/galmelio/transact/orders/";
            long widgetLine = await LineAsync(s, s.Widget);

            Assert.Equal("Order DC, Invoice Quantities are Refreshed.", (string)(await _host.PostAsync($"{A}refreshdcandinvoiceqty?orderid={s.Order}"))["Message"]);
            Assert.Equal("Order Items are Refreshed", (string)(await _host.PostAsync($"{A}refreshinvoicedqty?orderid={s.Order}"))["Message"]);
            // dcqty plus invoicedqty, summed over both lines, is 0 because no challan or invoice
            // exists.
            Assert.Equal(0m, Convert.ToDecimal(await SqlAsync("select sum(dcqty + invoicedqty) from galmeliotransact_orderitems where orderid = @o", ("o", s.Order))));

            // Adjusting the Widget line, which has nothing delivered, is refused with a message
            // naming the line's SKU.
            var refused = await _host.PostAsync($"{A}adjustorderitemquantitybyitem?orderitemid={widgetLine}", ok: false);
            Assert.Equal("Quantity can't be zero for item with SKU 'W-" + s.No + "'", (string)refused["Message"]);
            // Adjusting by order succeeds, yet the quantities still sum to 2 + 1 = 3, so lines
            // with nothing delivered are not set to zero.
            Assert.Equal("Adjusted Order Quantity Successfully.", (string)(await _host.PostAsync($"{A}adjustorderitemquantitybyorder?orderid={s.Order}"))["Message"]);
            Assert.Equal(3m, Convert.ToDecimal(await SqlAsync("select sum(quantity) from galmeliotransact_orderitems where orderid = @o", ("o", s.Order))));
        }

        /// <summary>
        /// The Void stage belongs to the shared sales order app, not the sale's app. It is added
        /// only when that app has no stage of ref status 7, so its id is looked up afterwards
        /// instead of taken from the insert.
        /// </summary>
        [Fact]
        public async Task VoidOrder_moves_an_order_without_challans_or_invoices_to_the_void_stage_of_the_sales_order_app()
        {
            var s = await NewSaleAsync();
            long salesApp = await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            // insert ... select ... where not exists makes the insert conditional, so a Void stage
            // left by an earlier test is reused.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Void', 9, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 7)",
                ("a", salesApp), ("s", await StageStatusAsync(7)));
            // min(stageid) picks one stage when several qualify, and the assertion below expects
            // that one.
            long voidStage = await IdAsync("select min(stageid) from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 7", ("a", salesApp));

            var voided = await _host.PostAsync("/action/galmelio/transact/orders/voidorder?orderid=" + s.Order);
            Assert.Equal("Order moved to Void", (string)voided["Message"]);
            Assert.Equal(voidStage, await IdAsync("select stageid from galmeliotransact_orders where orderid = @o", ("o", s.Order)));
            // orderstatusid becomes 7, the same number as the void stage's ref status.
            Assert.Equal(7L, await IdAsync("select orderstatusid from galmeliotransact_orders where orderid = @o", ("o", s.Order)));
        }

        /// <summary>
        /// A kept form request holding only the Widget line at 5 is replayed. The order keeps that
        /// one line, its total becomes 5 x 100 = 500, and the Gadget line is gone.
        /// </summary>
        [Fact]
        public async Task ReSaveOrder_replays_the_kept_form_request_onto_the_order_and_drops_the_lines_it_no_longer_holds()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            // The branch must belong to company 1, the companyid the kept request posts.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1) on conflict (branchid) do update set companyid = 1", ("b", s.Branch));
            long form = await SalesOrderFormAsync(s.App);
            long widgetLine = await LineAsync(s, s.Widget);
            // The order's form request as kept for re-saving (a user's edit: no stage sent): the Widget line alone, now 5.
            var kept = new JObject
            {
                ["organizationid"] = s.Org, ["orgcontactid"] = s.OrgContact, ["companyid"] = 1, ["seriesid"] = s.Series, ["lobid"] = s.Lob, ["salespersonid"] = s.SalesPerson,
                ["billingaddressid"] = s.Address, ["shippingaddressid"] = s.Address, ["billfromaddressid"] = s.Branch, ["shipfromaddressid"] = s.Branch, ["branchid"] = s.Branch,
                ["paymenttermid"] = s.Term, ["ordertypeid"] = 1, ["installedappid"] = s.App, ["ispointsorder"] = "false", ["scrapdiscountamount"] = "0",
                ["OrderItems"] = JsonConvert.SerializeObject(new[] { new { OrderItemId = widgetLine, ItemId = s.Widget, SKU = "W-" + s.No, Quantity = 5m, UnitPrice = 100m } })
            };
            // The kept request is tied to a user through unibaseid. This row gives that id to the
            // sales person, and on conflict lets a row that already exists stand.
            await SqlAsync("insert into unibasecmn_users (userid, unibaseid, tenantid) values (@u, @g, 1) on conflict do nothing", ("u", s.SalesPerson), ("g", "u-" + s.No));
            // The kept row holds the order id, the form id and the request's JSON text;
            // resaveorder is then called with the same order, tenant and form.
            await SqlAsync("insert into temp_galmeliotransact_orders (orderid, formid, requestobject, unibaseid, tenantid) values (@o, @f, @r, @g, 1)",
                ("o", s.Order), ("f", form), ("r", kept.ToString()), ("g", "u-" + s.No));

            var resaved = await _host.PostAsync($"/action/galmelio/transact/orders/resaveorder?orderid={s.Order}&tenantid=1&formid={form}");
            Assert.Equal("Sales Order Saved successfully", (string)resaved["Message"]);
            // string_agg over the order's lines returns the single value 5.0000, so exactly one
            // line remains and its quantity is 5, written with four decimals.
            Assert.Equal("5.0000", (string)await SqlAsync("select string_agg(quantity::text, ',') from galmeliotransact_orderitems where orderid = @o", ("o", s.Order)));
            Assert.Equal(500m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_orders where orderid = @o", ("o", s.Order))));
        }

        /// <summary>
        /// Tokens are collected from a template's text, rewritten in lower case and then one of
        /// them replaced, all on a template made here without a sale.
        /// </summary>
        [Fact]
        public async Task Template_tokens_are_listed_written_in_lower_case_and_replaced()
        {
            long template = await IdAsync("insert into galmeliocommunications_templates (templatename, templatetext, tenantid) values ('Order', '<p>{{OrderNo}} for {{CustomerName}}</p>', 1) returning templateid");

            var refreshed = await _host.PostAsync("/action/galmelio/transact/orders/refreshtokens?templateids=" + template);
            Assert.Equal("Tokens Refreshed Successfully", (string)refreshed["Message"]);
            // Ordered by token, {{CustomerName}} sorts before {{OrderNo}} because C comes before
            // O.
            Assert.Equal("{{CustomerName}},{{OrderNo}}", (string)await SqlAsync("select string_agg(token, ',' order by token) from templatetext_tokens where templateid = @t", ("t", template)));

            // Only the templatetext column is named; after this call both tokens are in lower
            // case.
            await _host.PostAsync($"/action/galmelio/transact/orders/updatetokenstolowercase?templateids={template}&columns=templatetext");
            // The replace is given the lower-case token, so it depends on the lowering call before
            // it having run.
            await _host.PostAsync("/action/galmelio/transact/orders/replacetokens", new { FromValue = "{{customername}}", ToValue = "{{organizationname}}", TemplateIds = template.ToString() });
            Assert.Equal("<p>{{orderno}} for {{organizationname}}</p>", (string)await SqlAsync("select templatetext from galmeliocommunications_templates where templateid = @t", ("t", template)));
        }
    
        /// <summary>
        /// Two sales share one line of business; one is confirmed with lines and the other stays a
        /// draft without lines. Only the confirmed one is exported. The by-last-updated read finds
        /// it in a window around now and finds nothing in a window that ends a day ago.
        /// </summary>
        [Fact]
        public async Task GetOrdersFromBiz_exports_the_confirmed_orders_of_the_line_of_business_with_their_lines()
        {
            var s = await NewSaleAsync();
            var draft = await NewSaleAsync();
            // Moving the second order into the first sale's line of business gives Assert.Single a
            // second order to filter out.
            await SqlAsync("update galmeliotransact_orders set lobid = @l where orderid = @o", ("l", s.Lob), ("o", draft.Order));
            await SaveOrderFormAsync(s);
            // Confirming is the change that makes the order exportable, and it sets the
            // last-updated time that the by-date read filters on.
            await _host.PostAsync("/action/galmelio/transact/orders/confirmorder?orderid=" + s.Order);
            // The window runs from one day before to one day after the current UTC time, each end
            // written as fourteen digits in yyyyMMddHHmmss form.
            var period = $"fromdate={DateTime.UtcNow.AddDays(-1):yyyyMMddHHmmss}&todate={DateTime.UtcNow.AddDays(1):yyyyMMddHHmmss}&ordertypeid=1";

            // The line of business is named by its text, escaped because it contains a space.
            var found = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getordersfrombiz?lobname={Uri.EscapeDataString("Retail " + s.No)}&{period}"))["Result"];
            var order = Assert.Single(found);
            Assert.Equal(s.No, (string)order["OrderNumber"]);
            Assert.Equal("Sales Person Sam", (string)order["SalesPersonName"]);
            // The lines come nested under the exported order's OrderItems; their names are sorted
            // before the comparison.
            Assert.Equal(new[] { "Gadget", "Widget" }, order["OrderItems"].Select(i => (string)i["ItemName"]).OrderBy(n => n));

            // An empty lobname is refused with its own message.
            var noLob = await _host.GetAsync("/select/galmelio/transact/orders/getordersfrombiz?lobname=&" + period);
            Assert.Equal("LobName is Mandatory", (string)noLob["Message"]);

            // By the date it was last changed (the confirmation), the same order; none changed before yesterday.
            var changed = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getordersfrombizbylastupdateddate?lobname={Uri.EscapeDataString("Retail " + s.No)}&{period}"))["Result"];
            Assert.Equal(s.No, (string)Assert.Single(changed)["OrderNumber"]);
            // This window starts nine days back and ends one day back, so an order changed today
            // falls outside it.
            var before = $"fromdate={DateTime.UtcNow.AddDays(-9):yyyyMMddHHmmss}&todate={DateTime.UtcNow.AddDays(-1):yyyyMMddHHmmss}&ordertypeid=1";
            Assert.Equal("Order data not found", (string)(await _host.GetAsync($"/select/galmelio/transact/orders/getordersfrombizbylastupdateddate?lobname={Uri.EscapeDataString("Retail " + s.No)}&{before}"))["Message"]);
        }
    
        /// <summary>
        /// The form action spreads one branch settings row over its branches, writing one orders
        /// setting per branch that carries the row's updateguid. The read by line of business then
        /// returns the setting for branch 2.
        /// </summary>
        [Fact]
        public async Task OrderSettings_form_writes_the_setting_for_each_branch_and_the_lob_setting_reads_back()
        {
            // A line of business with a plain name and no sale; this test needs no order.
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid, statusid) values ('Retail', 1, 1) returning lobid");
            // The branch settings row the platform's form saved; the action writes it out per branch.
            long setting = await IdAsync("insert into galmeliotransact_branchsettings (lobid, branchids, ordertypeid, settingname, settingvalue, tenantid) values (@l, '0|2', 1, 'InventoryApplyType', 'Direct', 1) returning branchsettingid", ("l", lob));

            // The posted branchids '|0|2|' are pipe-separated with a pipe at each end; the action
            // turns them into one row for branch 0 and one for branch 2.
            var saved = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderSettingsActionProvider", new
            {
                defaultPKValue = setting,
                requestObject = new
                {
                    RequestObj = new { branchsettingid = "0", branchids = "|0|2|", lobid = lob.ToString(), ordertypeid = "1", settingname = "InventoryApplyType", settingvalue = "Direct", dctype = "0", deviationquantity = "0", autocreate = "false" },
                    DocParameters = new[] { new { DocType = "galmeliotransact_branchsettings", PrimaryKeyColumn = "branchsettingid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { branchsettingid = setting, updateguid = "" } } }
                }
            });
            Assert.Equal("OrdersSettings Saved Successfully", (string)saved["Message"]);
            // Ordered by branch id and joined, the two rows give '0,2', one settings row per
            // listed branch.
            Assert.Equal("0,2", (string)await SqlAsync("select string_agg(branchid::text, ',' order by branchid) from galmeliotransact_orderssettings where lobid = @l", ("l", lob)));
            // The updateguid written on the branch settings row must equal the one on the
            // per-branch rows; min reduces those rows to a single value to compare.
            Assert.Equal((string)await SqlAsync("select updateguid from galmeliotransact_branchsettings where branchsettingid = @s", ("s", setting)),
                (string)await SqlAsync("select min(updateguid) from galmeliotransact_orderssettings where lobid = @l", ("l", lob)));

            // Asked for branch 2, the read answers that branch's row with the value Direct.
            var read = await _host.GetAsync($"/select/galmelio/transact/orders/getordersettingsbylob?settingname=InventoryApplyType&lobid={lob}&branchid=2");
            Assert.Equal("Direct", (string)read["Result"]["SettingValue"]);
            Assert.Equal(2L, (long)read["Result"]["BranchId"]);
        }
    
        /// <summary>
        /// Both stage change providers find the order by its versionguid. An unknown guid is
        /// refused, and a draft without lines cannot be confirmed. Once lines exist, both providers
        /// accept the same Draft to Confirmed change.
        /// </summary>
        [Fact]
        public async Task Order_stage_change_checks_find_the_order_by_its_guid_and_refuse_confirming_one_without_lines()
        {
            var s = await NewSaleAsync();
            // The providers are given the versionguid that NewSaleAsync set, not the order id.
            var guid = (string)await SqlAsync("select versionguid from galmeliotransact_orders where orderid = @o", ("o", s.Order));
            // Posts a field change from the sale's Draft stage to its Confirmed stage for the
            // given provider and guid; ok: false keeps a refusal readable.
            Task<JToken> Change(string provider, string versionguid) =>
                _host.PostAsync("/field/" + provider, new { versionguid, oldId = s.Draft, newId = s.Confirmed }, ok: false);
            const string order = "Galmelio.Transact.Providers.ActionProviders.Orders.OrderStageChangeActionProvider";

            Assert.Equal("Order Not Found.", (string)(await Change(order, Guid.NewGuid().ToString()))["Message"]);
            Assert.Equal("Without Items Order Cannot be Confirmed", (string)(await Change(order, guid))["Message"]);
            await SaveOrderFormAsync(s);
            Assert.Equal("Order Stage Changed Successfully", (string)(await Change(order, guid))["Message"]);
            // The approve provider is called after the first provider has already accepted, with
            // the same Draft and Confirmed ids.
            Assert.Equal("Order Stage Changed Successfully", (string)(await Change("Galmelio.Transact.Orders.ActionProviders.OrderApproveStageChangeActionProvider", guid))["Message"]);
        }
    
        /// <summary>
        /// Imports a line by order number and SKU. An unknown SKU is refused with its code in the
        /// message; a known one adds a line of 3 and writes the portability reference on the order.
        /// </summary>
        [Fact]
        public async Task OrderItemsPre_imports_a_line_by_order_number_and_material_code()
        {
            var s = await NewSaleAsync();
            // AppAsync brings in the shared sales order app before the import.
            await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            // The order is named by its number and the item by its SKU rather than by ids, and the
            // quantity is sent as text.
            Task<JToken> Import(string sku) => _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderItemsPreActionProvider",
                new { requestObject = new { orderid_orderno = s.No, itemid_sku = sku, quantity = "3", portabilityrefid = "P-" + s.No } }, ok: false);

            // X- plus the order number is a SKU that no item has.
            Assert.Equal("X-" + s.No + " MaterialCode not found", (string)(await Import("X-" + s.No))["Message"]);
            Assert.Equal("success", (string)(await Import("W-" + s.No))["Message"]);
            // The Widget line holds the imported quantity of 3.
            Assert.Equal(3m, Convert.ToDecimal(await SqlAsync("select quantity from galmeliotransact_orderitems where orderid = @o and itemid = @i", ("o", s.Order), ("i", s.Widget))));
            Assert.Equal("P-" + s.No, (string)await SqlAsync("select portabilityrefid from galmeliotransact_orders where orderid = @o", ("o", s.Order)));
        }

        /// <summary>An imported line's quantity is split into whole packs and the pieces left over.</summary>
        [Fact]
        public async Task OrderItemsPre_splits_the_quantity_into_whole_packs_and_the_pieces_left_over()
        {
            var s = await NewSaleAsync();
            await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            // Only the Gadget is given packs; the Widget keeps the 1 x 1 pack from NewSaleAsync.
            await SqlAsync("update galmeliotransact_items set packcount = 10, packsize = 6 where itemid = @i", ("i", s.Gadget));
            // The import fields are passed as given, so each call can add or leave out fields such
            // as confirmedqty.
            Task<JToken> Import(object line) => _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderItemsPreActionProvider", new { requestObject = line }, ok: false);

            // 130 with packs of 10 x 6: 2 packs of 60 and 10 left, which is 2 pieces of 6 (rounded).
            Assert.Equal("success", (string)(await Import(new { orderid_orderno = s.No, itemid_sku = "G-" + s.No, quantity = "130", portabilityrefid = "P-" + s.No }))["Message"]);
            // Packs and pieces are stored in separate columns of the line.
            Assert.Equal(2m, Convert.ToDecimal(await SqlAsync("select packs from galmeliotransact_orderitems where orderid = @o and itemid = @i", ("o", s.Order), ("i", s.Gadget))));
            Assert.Equal(2m, Convert.ToDecimal(await SqlAsync("select pieces from galmeliotransact_orderitems where orderid = @o and itemid = @i", ("o", s.Order), ("i", s.Gadget))));
        }
    
        /// <summary>A confirmed quantity is made a challan only when the order setting is Invoice First with auto-create.</summary>
        [Fact]
        public async Task OrderItemsPre_makes_a_challan_of_a_confirmed_quantity_only_when_the_order_setting_is_invoice_first_with_auto_create()
        {
            var s = await NewSaleAsync();
            // The order's branch (in a city) and the sales order app's stage the import names; the challan app with its series.
            await CustomerAsync(s);
            // CompanyOfBranchAsync ties the branch to a company of its own.
            await CompanyOfBranchAsync(s);
            // The stage the import names, Approved plus the order number, is added to the shared
            // sales order app with a stage status made from 3.
            long app = await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, @n, 3, @s, 1, 1)", ("a", app), ("n", "Approved " + s.No), ("s", await StageStatusAsync(3)));
            // The challan app is bound to the challans table.
            long dcApp = await AppAsync("Galmelio_Extension_Transact_DC_App_DC", "galmeliotransact_dcs");
            // A DC- series is added only if the challan app has none, so a run that reuses the app
            // keeps its first series.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) select 'DC Series', 'DC-', 1, 4, @a, 1, 1, 1, 1 " +
                "where not exists (select 1 from unibase_series where installedappid = @a)", ("a", dcApp));
            // A Dispatched stage of the challan app, at index 1, with a stage status made from 3.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'Dispatched', 1, @s, 1, 1)", ("a", dcApp), ("s", await StageStatusAsync(3)));
            // NewSaleAsync left branchid unset on the order; the branch settings below are keyed
            // by the same branch id.
            await SqlAsync("update galmeliotransact_orders set branchid = @b where orderid = @o", ("b", s.Branch), ("o", s.Order));
            // The branch's sales order setting: DC First, with auto-create on.
            await SqlAsync("insert into galmeliotransact_branchsettings (lobid, branchids, ordertypeid, settingname, settingvalue, autocreate, tenantid, statusid) values (@l, @b, 1, 'Galmelio_Extension_Transact_Orders_Setting_SalesOrder', 'DC First', true, 1, 1)",
                ("l", s.Lob), ("b", s.Branch.ToString()));
            Task<JToken> Import(object line) => _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderItemsPreActionProvider", new { requestObject = line }, ok: false);

            // The first import has no confirmed quantity and only adds the line; its portability
            // reference is the order id as text.
            Assert.Equal("success", (string)(await Import(new { orderid_orderno = s.No, itemid_sku = "W-" + s.No, quantity = "3", portabilityrefid = s.Order.ToString() }))["Message"]);
            // The second import names the approved stage and confirms 2. Under DC First no challan
            // is made, as the count of 0 below shows.
            Assert.Equal("success", (string)(await Import(new { orderid_orderno = s.No, itemid_sku = "W-" + s.No, quantity = "3", confirmedqty = "2", stageid_stagename = "Approved " + s.No, portabilityrefid = s.Order.ToString() }))["Message"]);
            Assert.Equal(2m, Convert.ToDecimal(await SqlAsync("select confirmedqty from galmeliotransact_orderitems where orderid = @o", ("o", s.Order))));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_dcs where orderid = @o", ("o", s.Order)));

            // Invoice First with auto-create on: the next confirmed quantity is made a challan.
            await SqlAsync("update galmeliotransact_branchsettings set settingvalue = 'Invoice First' where lobid = @l", ("l", s.Lob));
            // Confirming 1 more under Invoice First produces exactly one challan for the order.
            Assert.Equal("success", (string)(await Import(new { orderid_orderno = s.No, itemid_sku = "W-" + s.No, quantity = "3", confirmedqty = "1", stageid_stagename = "Approved " + s.No, portabilityrefid = s.Order.ToString() }))["Message"]);
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_dcs where orderid = @o", ("o", s.Order)));
        }

        /// <summary>
        /// The order print fills the template's header tokens once and repeats the item-row table
        /// row once per line. Four template providers give the same HTML, a net item total token
        /// prints 450.00, and a purchase indent prints its quotation lines.
        /// </summary>
        [Fact]
        public async Task Order_and_purchase_indent_prints_fill_the_template_from_the_document()
        {
            var s = await NewSaleAsync();
            // The order's lines, saved by the order form with no price code (a NULL column of the lines' print rows).
            await SaveOrderFormAsync(s);
            // The print names who created the order and the billing address's city.
            long state = await IdAsync("insert into galmeliocrm_states (statename, statecode, tenantid, statusid) values ('Karnataka', '29', 1, 1) returning stateid");
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid, statusid) values ('Bengaluru Urban', @s, 1, 1) returning districtid", ("s", state));
            long city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid, statusid) values ('Bengaluru', @d, 1, 1) returning cityid", ("d", district));
            // Both the customer's address and the branch address are placed in that city.
            await SqlAsync("update galmeliocrm_contactaddress set cityid = @c where contactaddressid in (@a, @b)", ("c", city), ("a", s.Address), ("b", s.Branch));
            // createdby becomes the sales person, a contact that exists, and branchid ties the
            // order to the branch.
            await SqlAsync("update galmeliotransact_orders set createdby = @sp, branchid = @b where orderid = @o", ("sp", s.SalesPerson), ("b", s.Branch), ("o", s.Order));
            // The company is kept for the purchase indent below, which is stored with it.
            long company = await CompanyOfBranchAsync(s);
            // CompanyOfBranchAsync inserted explicit ids into companies and branches. setval moves
            // both sequences to the current maximum, so later inserts that take ids from them do
            // not collide.
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliocrm_companies', 'companyid'), (select max(companyid) from galmeliocrm_companies)), " +
                "setval(pg_get_serial_sequence('galmeliocrm_branches', 'branchid'), (select max(branchid) from galmeliocrm_branches))");
            // The template text is stored escaped with Uri.EscapeDataString; the row with id
            // item-row is the part repeated for each line.
            long template = await IdAsync("insert into unibase_templates (templatename, templatetext, templateheader, tenantid) values ('Print', @t, '', 1) returning templateid",
                ("t", Uri.EscapeDataString("<p>{{orderno}} for {{organizationname}}</p><table><tr id=\"item-row\"><td>{{sku}}</td><td>{{quantity}}</td><td>{{rowtotal}}</td></tr></table>")));
            var order = await _host.GetAsync($"/select/galmelio/transact/orders/getorderhtml?orderid={s.Order}&templateid={template}");
            // The expected HTML fills the header tokens once, then has one item-row per line,
            // Widget first. Quantities and row totals have two decimals: 2.00 and 200.00, then
            // 1.00 and 250.00.
            string orderHtml = $"<p>{s.No} for Acme Traders</p><table><tr id=\"item-row\"><td>W-{s.No}</td><td>2.00</td><td>200.00</td></tr><tr id=\"item-row\"><td>G-{s.No}</td><td>1.00</td><td>250.00</td></tr></table>";
            Assert.Equal(orderHtml, (string)order["Result"]["PrintHTML"]);
            // 026: the order and claim template providers print it through the same manager.
            foreach (var provider in new[] { "SalesOrderTemplateProvider", "PurchaseOrderTemplateProvider", "SalesClaimTemplateProvider", "PurchaseClaimTemplateProvider" })
                Assert.Equal(orderHtml, (string)await _host.PostAsync($"/provider/{provider}/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={s.Order}"));
            // The net item total is the printed lines' quantity times price: 2 x 100 + 1 x 250.
            long netTemplate = await IdAsync("insert into unibase_templates (templatename, templatetext, templateheader, tenantid) values ('Net', @t, '', 1) returning templateid",
                ("t", Uri.EscapeDataString("<table><tr id=\"item-row\"><td>{{sku}}</td></tr></table><p>{{netitemtotal}}</p>")));
            // EndsWith compares only the paragraph after the table, so the SKU rows are not
            // checked here.
            Assert.EndsWith("</table><p>450.00</p>", (string)(await _host.GetAsync($"/select/galmelio/transact/orders/getorderhtml?orderid={s.Order}&templateid={netTemplate}"))["Result"]["PrintHTML"]);

            // This template prints SKU and quantity per line; indent quantities come out with four
            // decimals, unlike the order print.
            long indentTemplate = await IdAsync("insert into unibase_templates (templatename, templatetext, templateheader, tenantid) values ('Indent', @t, '', 1) returning templateid",
                ("t", Uri.EscapeDataString("<table><tr id=\"item-row\"><td>{{sku}}</td><td>{{quantity}}</td></tr></table>")));
            // The indent names its own template, and the print calls below pass TemplateId 0 yet
            // get this template's rows, so the indent's own templateid is the one used.
            long indent = await IdAsync("insert into galmeliotransact_purchaseindent (indentno, purchaseindentdate, companyid, branchid, stageid, installedappid, templateid, tenantid, versionguid) " +
                "values (@no, now(), @c, @b, @st, @a, @t, 1, @g) returning purchaseindentid", ("no", "PI-" + s.No), ("c", company), ("b", s.Branch), ("st", s.Draft), ("a", s.App), ("t", indentTemplate), ("g", Guid.NewGuid().ToString()));
            // Indent lines for 5 Widgets and 4 Gadgets.
            await SqlAsync("insert into galmeliotransact_purchaseindentitems (purchaseindentid, itemid, qty, tenantid) values (@p, @w, 5, 1), (@p, @g, 4, 1)", ("p", indent), ("w", s.Widget), ("g", s.Gadget));
            // The print's lines are the quotations asked for the indent's lines.
            await SqlAsync("insert into galmeliotransact_purchaseindentrfq (purchaseindentitemid, purchaseindentid, itemid, contactid, qty, tenantid) " +
                "select purchaseindentitemid, purchaseindentid, itemid, @c, qty, 1 from galmeliotransact_purchaseindentitems where purchaseindentid = @p order by purchaseindentitemid", ("c", s.Org.ToString()), ("p", indent));
            // The print provider receives an obj with TemplateId 0 and the indent as PkId;
            // FileName in the answer is the indent's number.
            var printed = await _host.PostAsync("/provider/PurchaseIndentPrintProvider/GetHtmlAsync", new { obj = new { TemplateId = 0, PkId = indent } });
            Assert.Equal("PI-" + s.No, (string)printed["Result"]["FileName"]);
            Assert.Contains($"<tr id=\"item-row\"><td>W-{s.No}</td><td>5.0000</td></tr>", (string)printed["Result"]["PrintHTML"]);
            Assert.Contains($"<tr id=\"item-row\"><td>G-{s.No}</td><td>4.0000</td></tr>", (string)printed["Result"]["PrintHTML"]);
            // One row a line, the rest of the template once.
            Assert.Equal(2, ((string)printed["Result"]["PrintHTML"]).Split("</table>").Length);
            // The template provider route returns the same HTML as the print provider.
            Assert.Equal((string)printed["Result"]["PrintHTML"], (string)await _host.PostAsync($"/provider/PurchaseIndentTemplateProvider/GetHtmlAsync?TemplateId=0&IsExcise=false&Id={indent}"));
        }

        /// <summary>
        /// Four estimate and contract providers fill the same one-token template from an estimate
        /// with two lines; each returns only the estimate number inside a paragraph.
        /// </summary>
        [Fact]
        public async Task Estimate_and_contract_template_providers_fill_the_template_from_the_estimate()
        {
            var s = await NewSaleAsync();
            // Escaped like the other templates; it uses only the estimateno token.
            long template = await IdAsync("insert into unibase_templates (templatename, templatetext, templateheader, tenantid) values ('Quote', @t, '', 1) returning templateid",
                ("t", Uri.EscapeDataString("<p>{{estimateno}}</p>")));
            // The estimate carries its own template and a total of 450 = 200 + 250, which matches
            // the lines below.
            long estimate = await IdAsync("insert into galmeliotransact_estimates (estimateno, estimatedate, organizationid, lobid, salespersonid, billingaddressid, shippingaddressid, shipfromaddressid, totalamount, templateid, tenantid) " +
                "values (@no, now(), @o, @l, @sp, @a, @a, @b, 450, @t, 1) returning estimateid", ("no", "EST-" + s.No), ("o", s.Org), ("l", s.Lob), ("sp", s.SalesPerson), ("a", s.Address), ("b", s.Branch), ("t", template));
            await SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, quantity, unitprice, rowtotal, tenantid) values (@e, @w, 2, 100, 200, 1), (@e, @g, 1, 250, 250, 1)",
                ("e", estimate), ("w", s.Widget), ("g", s.Gadget));
            foreach (var provider in new[] { "SalesEstimateTemplateProvider", "PurchaseEstimateTemplateProvider", "SalesContractTemplateProvider", "PurchaseContractTemplateProvider" })
                Assert.Equal($"<p>EST-{s.No}</p>", (string)await _host.PostAsync($"/provider/{provider}/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={estimate}"));
        }

        /// <summary>
        /// An indent of 5 Widgets and 4 Gadgets lists both items with their product's HSN code, and
        /// searching its items for Wid finds only the Widget, labelled with its name and SKU.
        /// </summary>
        [Fact]
        public async Task Purchase_indent_items_are_listed_and_found_by_name()
        {
            var s = await NewSaleAsync();
            long indent = await IdAsync("insert into galmeliotransact_purchaseindent (indentno, purchaseindentdate, branchid, stageid, installedappid, tenantid) values (@no, now(), @b, @st, @a, 1) returning purchaseindentid",
                ("no", "PI-" + s.No), ("b", s.Branch), ("st", s.Draft), ("a", s.App));
            await SqlAsync("insert into galmeliotransact_purchaseindentitems (purchaseindentid, itemid, qty, tenantid) values (@p, @w, 5, 1), (@p, @g, 4, 1)", ("p", indent), ("w", s.Widget), ("g", s.Gadget));

            var items = (JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getpurchaseindentitems?purchaseindentid=" + indent))["Result"];
            // The quantities are sorted before the comparison, so the listing order does not
            // matter.
            Assert.Equal(new[] { 4m, 5m }, items.Select(i => (decimal)i["Quantity"]).OrderBy(q => q));
            // Both items share one product, so items[0] carries the same HSN code whichever item
            // comes first.
            Assert.Equal("8471", (string)items[0]["HsnCode"]);

            // The term Wid matches only the Widget's name; authtoken is sent empty.
            var found = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/purchaseindentitemsautocomplete?purchaseindentid={indent}&term=Wid&authtoken="))["Result"];
            Assert.Equal($"Widget (W-{s.No})", (string)Assert.Single(found)["Label"]);
        }
    
        /// <summary>
        /// A work order operation on the sale's order is listed and found through the production
        /// template and operation lookups. The Widget's bill of materials shows a Gadget with no
        /// stock, and the two work order actions leave exactly one task for the operation's
        /// resource.
        /// </summary>
        [Fact]
        public async Task Work_order_operations_are_listed_and_each_gets_one_job_card_task_for_its_resource()
        {
            var s = await NewSaleAsync();
            // The job card app is brought in by its unique name before any tasks are made.
            await AppAsync("JobCard_App_6e6bb823-4047-44c3-b87c-c91f6a7396bb");
            // The production template's item and parent item are both the Widget, so lookups by
            // bomitemid find it.
            long template = await IdAsync("insert into galmeliotransact_productiontemplate (bomitemid, parentbomitemid, template, tenantid) values (@i, @i, 'Widget assembly', 1) returning bomtemplateid", ("i", s.Widget));
            long master = await IdAsync("insert into galmeliotransact_operationmasters (operationname, tenantid) values ('Cutting', 1) returning operationmasterid");
            long operation = await IdAsync("insert into galmeliotransact_operations (operationmasterid, bomtemplateid, tenantid) values (@m, @t, 1) returning operationid", ("m", master), ("t", template));
            // The operation is planned on the sale's order with the sales person as resource, for
            // 2 days starting now.
            await SqlAsync("insert into galmeliotransact_workorderoperations (operationid, orderid, resourceid, time, timeunit, actualstartdate, actualenddate, tenantid) " +
                "values (@op, @o, @r, '2', 'days', now(), now() + interval '2 days', 1)", ("op", operation), ("o", s.Order), ("r", s.SalesPerson));

            var listed = (JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getworkorderoperations?orderid=" + s.Order))["Result"];
            Assert.Equal("Cutting", (string)Assert.Single(listed)["OperationName"]);
            var templates = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getproductiontemplatesautocomplete?bomitemid={s.Widget}&term=assembly&authtoken="))["Result"];
            Assert.Equal("Widget assembly", (string)Assert.Single(templates)["Label"]);
            Assert.Equal(template, (long)Assert.Single((JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getproductiontemplates?bomitemid=" + s.Widget))["Result"])["BomTemplateId"]);
            var operations = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getoperationsautocomplete?bomtemplateid={template}&term=&authtoken="))["Result"];
            // The label joins the operation name and the template item's name with a hyphen.
            Assert.Equal("Cutting - Widget", (string)Assert.Single(operations)["Label"]);
            // The Widget is made of 3 Gadgets: its bill of materials, with no Gadget in stock at the branch.
            await SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, quantity, createdby, lastupdatedby, tenantid) values (@p, @c, 3, 7, 7, 1)", ("p", s.Widget), ("c", s.Gadget));
            // The bill of materials is read for the sale's branch, where nothing is in stock, so
            // the child's available quantity is 0.
            var bom = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getitembomsdetails?parentitemid={s.Widget}&branchid={s.Branch}"))["Result"]);
            Assert.Equal("Gadget", (string)bom["ChildItemName"]);
            Assert.Equal(3m, (decimal)bom["Quantity"]);
            Assert.Equal(0m, (decimal)bom["AvailableQuantity"]);

            // Both actions get the same body: an empty RequestObj and the order id under the work
            // order operations table.
            var body = new { defaultPKValue = s.Order, requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliotransact_workorderoperations", Parameters = new { orderid = s.Order } } } } };
            await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.WorkOrderOperationsActionProvider", body);
            // Runs after the operations action; the checks below find the tasks by the order's
            // versionguid.
            await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.WorkOrderAutoTaskActionProvider", body);
            var guid = (string)await SqlAsync("select versionguid from galmeliotransact_orders where orderid = @o", ("o", s.Order));
            // Exactly one task is left for the single operation.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecommunications_tasks where refguid = @g", ("g", guid)));
            Assert.Equal(s.SalesPerson, await IdAsync("select assignedto from unibasecommunications_tasks where refguid = @g", ("g", guid)));
            // The subject is the order number, a hyphen, and the operation name.
            Assert.Equal(s.No + " - Cutting", (string)await SqlAsync("select subject from unibasecommunications_tasks where refguid = @g", ("g", guid)));
        }

        /// <summary>A work order is started (a stage of status Progress) only with its raw materials in stock at its branch; it is
        /// cancelled whatever the stock.</summary>
        [Fact]
        public async Task WorkOrderStageChange_checks_the_raw_materials_stock_when_the_work_order_starts_and_not_when_it_is_cancelled()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            long master = await IdAsync("insert into galmeliotransact_operationmasters (operationname, tenantid) values ('Cutting', 1) returning operationmasterid");
            // This operation has no template; it refers only to its master.
            long operation = await IdAsync("insert into galmeliotransact_operations (operationmasterid, tenantid) values (@m, 1) returning operationid", ("m", master));
            var guid = (string)await SqlAsync("select versionguid from galmeliotransact_orders where orderid = @o", ("o", s.Order));
            // The Widget is made from 6 Gadgets (raw material, item type 2), none of which is in stock.
            var rawMaterials = JsonConvert.SerializeObject(new[] { new { ItemId = s.Widget, ItemTypeId = 1, Quantity = 1m }, new { ItemId = s.Gadget, ItemTypeId = 2, Quantity = 6m } });
            var operations = JsonConvert.SerializeObject(new[] { new { OperationId = operation, ResourceId = s.SalesPerson, Time = "1", TimeUnit = "days" } });
            // The work order items action is addressed through the Actions constant; its
            // DocParameters name the order, the app and the versionguid.
            await _host.PostAsync("/form/" + Galmelio.Transact.Actions.WorkOrderItems, new
            {
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_orders", Parameters = new { orderid = s.Order, installedappid = s.App, versionguid = guid } } },
                    RequestObj = new { WorkOrderItems = JsonConvert.SerializeObject(new[] { new { RawMaterials = rawMaterials, Operations = operations } }) }
                }
            });
            // Two more stages of the sale's app: In Progress with a stage status made from 12 and
            // Cancelled with one made from 14, at indexes 3 and 4 after Draft and Confirmed.
            long progress = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'In Progress', 3, @s, 1, 1) returning stageid", ("a", s.App), ("s", await StageStatusAsync(12, "In Progress")));
            long cancelled = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'Cancelled', 4, @s, 1, 1) returning stageid", ("a", s.App), ("s", await StageStatusAsync(14, "Cancelled")));
            // Every change starts from Draft; only the target stage differs between calls.
            Task<JToken> Change(long stage) => _host.PostAsync("/field/Galmelio.Transact.Orders.ActionProviders.WorkOrderStageChangeActionProvider", new { versionguid = guid, oldId = s.Draft, newId = stage }, ok: false);

            // The refusal names the SKU of the raw material without stock, here the Gadget's.
            Assert.Equal($"Stock Not Available for Items with SKU -  'G-{s.No}'", (string)(await Change(progress))["Message"]);
            Assert.Equal("Work Order Stage Changed Successfully", (string)(await Change(cancelled))["Message"]);
        }

        /// <summary>
        /// The cart read filters on both the customer and the line of business.
        /// </summary>
        [Fact]
        public async Task GetCartItems_gives_the_cart_of_the_customer_in_the_line_of_business()
        {
            var s = await NewSaleAsync();
            // The Gadget row is placed in line of business @l + 1, a different one, so it must not
            // come back.
            await SqlAsync("insert into galmeliotransact_cartitems (itemid, contactid, lobid, quantity, unitprice, tenantid) values (@w, @c, @l, 2, 100, 1), (@g, @c, @l + 1, 1, 250, 1)",
                ("w", s.Widget), ("g", s.Gadget), ("c", s.Org), ("l", s.Lob));
            var cart = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getcartitems?contactid={s.Org}&lobid={s.Lob}"))["Result"];
            Assert.Equal(s.Widget, (long)Assert.Single(cart)["ItemId"]);
        }
    
        [Fact]
        public async Task GetTotals_sums_the_discounted_lines_with_the_taxes_of_each_item_tax_group_and_keeps_the_changed_cart_line()
        {
            var s = await NewSaleAsync();
            // A status row with id 1, which the tax rows below use as their statusid; on conflict
            // keeps a row that already exists.
            await SqlAsync("insert into unibase_status (statusid) values (1) on conflict do nothing");
            // Agency, classification and code form the chain each tax row points at; one code
            // serves both items.
            long agency = await IdAsync("insert into galmeliotransact_taxagencies (taxagencyname, tenantid) values ('GST', 1) returning taxagencyid");
            long taxClass = await IdAsync("insert into galmeliotransact_taxclassifications (taxclassname, tenantid) values ('Goods', 1) returning taxclassid");
            long code = await IdAsync("insert into galmeliotransact_taxcodes (taxcodename, agencyid, taxclassid, tenantid) values ('GST', @a, @c, 1) returning taxcodeid", ("a", agency), ("c", taxClass));
            // Each item's tax group: two halves of 18% on the Widget, of 5% on the Gadget.
            foreach (var (item, half) in new[] { (s.Widget, 9m), (s.Gadget, 2.5m) })
            {
                // Each item gets a new tax group, so the two items' taxes stay separate.
                long group = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, tenantid) values ('GST', 1) returning taxgroupid");
                // Both rows of a group use the same code and rate and differ only in ledger id.
                await SqlAsync("insert into galmeliotransact_taxes (taxgroupid, taxcodeid, ledgerid, amountpercent, statusid, tenantid) values (@g, @c, 11, @p, 1, 1), (@g, @c, 12, @p, 1, 1)", ("g", group), ("c", code), ("p", half));
                // The item is pointed at its new group.
                await SqlAsync("update galmeliotransact_items set taxgroupid = @g where itemid = @i", ("g", group), ("i", item));
            }
            // The Widget line is also sent as ModifiedItem, the changed cart line the job is
            // expected to keep.
            var widget = new { ItemId = s.Widget, Quantity = 4m, UnitPrice = 250m, DiscountPercent = 10m, DiscountValue = 0m };
            // IsCalculateTax is true, so the answer includes taxes; ItemId names the changed item.
            var totals = (await _host.PostAsync("/action/galmelio/transact/orders/gettotals", new
            {
                BranchId = 1, IsCalculateTax = true, OrderTypeId = 1, ItemId = s.Widget, ContactId = s.Org, LobId = s.Lob, ModifiedItem = widget,
                OrderItems = new[] { widget, new { ItemId = s.Gadget, Quantity = 2m, UnitPrice = 100m, DiscountPercent = 0m, DiscountValue = 5m } }
            }))["Result"];
            // Gross is 4 x 250 + 2 x 100 = 1200. The Widget's 10% takes 100, and the Gadget's
            // discount value of 5 counts for each of its 2 units, taking 10, so the discount is
            // 110 and the assessable amount 1090. Adding the tax of 171.5 gives a net total of
            // 1261.5.
            Assert.Equal(new[] { 1200m, 110m, 1090m, 171.5m, 1261.5m }, new[] { "GrossAmount", "TotalDiscount", "AssessableAmount", "TotalTax", "NetTotal" }.Select(k => (decimal)totals[k]));
            Assert.Equal(new[] { 162m, 9.5m }, totals["OrderItems"].Select(l => (decimal)l["TaxTotal"])); // 18% of 900, 5% of 190
            // The Widget's cart row holds the modified line's quantity 4, price 250 and discount
            // 10, each written with four decimals.
            Assert.Equal("4.0000:250.0000:10.0000", await SqlAsync("select quantity || ':' || unitprice || ':' || discountpercent from galmeliotransact_cartitems where contactid = @c and lobid = @l and itemid = @i",
                ("c", s.Org), ("l", s.Lob), ("i", s.Widget)));
        }

        /// <summary>
        /// Before any challan, each line's delivered-out quantity is 0 and its ordered quantity is
        /// the 1 or 2 the form saved.
        /// </summary>
        [Fact]
        public async Task GetOrderItemQuantity_gives_each_line_ordered_and_nothing_delivered_before_any_challan()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            var lines = ((JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getorderitemquantity?orderid=" + s.Order))["Result"]).OrderBy(l => (string)l["ItemName"]).ToList();
            Assert.Equal(new[] { 1m, 2m }, lines.Select(l => (decimal)l["OrderedQty"]));
            Assert.All(lines, l => Assert.Equal(0m, (decimal)l["Out_DcQty"]));
        }
    
        /// <summary>
        /// Per-branch calculation rows of one item are gathered into a single result whose
        /// Calculations hold each branch's JSON; the other item's row is left out.
        /// </summary>
        [Fact]
        public async Task GetTenantWisePurchasePlanCalculations_gives_the_item_calculations_of_all_branches_of_the_tenant()
        {
            // A new id from NewId with no estimate row behind it; the calculations table is filled
            // directly.
            long estimate = NewId();
            // Item 11 has rows for branches 2 and 3 and item 12 a single row for branch 2, all in
            // tenant 1.
            await SqlAsync("insert into galmeliotransact_purchaseplancalculations (estimateid, itemid, tenant_id, branch_id, itemname, calculations) " +
                "values (@e, 11, 1, 2, 'Bolt', '{\"moq\":5}'), (@e, 11, 1, 3, 'Bolt', '{\"moq\":7}'), (@e, 12, 1, 2, 'Nut', '{\"moq\":1}')", ("e", estimate));

            var found = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/gettenantwisepurchaseplancalculations?estimateid={estimate}&itemid=11&tenantid=1"))["Result"];
            var bolt = Assert.Single(found);
            Assert.Equal("Bolt", (string)bolt["ItemName"]);
            // Calculations comes back as JSON text of an array; parsed, it holds the moq of both
            // branches, 5 and 7.
            Assert.Equal(new[] { 5, 7 }, JArray.Parse((string)bolt["Calculations"]).Select(c => (int)c["moq"]));
        }
    
        /// <summary>
        /// An estimate with two lines is converted in the sale's app. The new order refers to the
        /// estimate, takes its number, lands in the sale's Confirmed stage and copies both
        /// quantities.
        /// </summary>
        [Fact]
        public async Task ConvertEstimateToOrder_makes_a_sales_order_with_the_estimate_lines_in_the_app_first_confirmed_stage()
        {
            var s = await NewSaleAsync();
            // The estimate names the sale's series and addresses; its total of 450 equals 2 x 100
            // + 1 x 250.
            long estimate = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, salespersonid, billingaddressid, shippingaddressid, shipfromaddressid, seriesid, totalamount, tenantid) " +
                "values (@no, @o, @l, @sp, @a, @a, @b, @se, 450, 1) returning estimateid", ("no", "EST-" + s.No), ("o", s.Org), ("l", s.Lob), ("sp", s.SalesPerson), ("a", s.Address), ("b", s.Branch), ("se", s.Series));
            await SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, quantity, unitprice, rowtotal, tenantid) values (@e, @w, 2, 100, 200, 1), (@e, @g, 1, 250, 250, 1)",
                ("e", estimate), ("w", s.Widget), ("g", s.Gadget));

            // The call is made in the sales order app (X-App-Id); 7 is a sales estimate.
            var made = await _host.GetAsync($"/select/galmelio/transact/orders/convert_estimate_or_opportunity_to_order?pkid={estimate}&ordertype=7", app: s.App);

            // The order is found by refestimateid, the link back to the estimate.
            long order = await IdAsync("select orderid from galmeliotransact_orders where refestimateid = @e", ("e", estimate));
            Assert.Equal(order, (long)made["Result"]["OrderId"]);
            // The order number is the estimate's number rather than one drawn from the series.
            Assert.Equal("EST-" + s.No, (string)made["Result"]["OrderNo"]);
            Assert.Equal(s.Confirmed, await IdAsync("select stageid from galmeliotransact_orders where orderid = @o", ("o", order)));
            Assert.Equal(2m, Convert.ToDecimal(await SqlAsync("select quantity from galmeliotransact_orderitems where orderid = @o and itemid = @w", ("o", order), ("w", s.Widget))));
            Assert.Equal(1m, Convert.ToDecimal(await SqlAsync("select quantity from galmeliotransact_orderitems where orderid = @o and itemid = @g", ("o", order), ("g", s.Gadget))));
        }
    
        /// <summary>The order's customer as an organization with a default address in a city, and its line of business's sales person
        /// managing it there (what a new order and an integration order read).</summary>
        private static async Task CustomerAsync(Sale s)
        {
            // Tenant 1 is added only if it is missing.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'T1', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            // The shared sales order app is brought in here as well.
            await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            // The customer is an organization with a default address; the line of business's sales person is its manager there.
            long country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid, statusid) values ('India', 1, 1) returning countryid");
            long state = await IdAsync("insert into galmeliocrm_states (statename, statecode, countryid, tenantid, statusid) values ('Karnataka', '29', @c, 1, 1) returning stateid", ("c", country));
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid, statusid) values ('Bengaluru Urban', @s, 1, 1) returning districtid", ("s", state));
            long city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid, statusid) values ('Bengaluru', @d, 1, 1) returning cityid", ("d", district));
            await SqlAsync("update galmeliocrm_contactaddress set cityid = @c where contactaddressid in (@a, @b)", ("c", city), ("a", s.Address), ("b", s.Branch));
            // The customer's default address is the sale's customer address, which GetDetails
            // returns as both billing and shipping address.
            await SqlAsync("update galmeliocrm_contacts set defaultaddressid = @a where contactid = @o", ("a", s.Address), ("o", s.Org));
            // The organization row reuses the customer contact's id and names OrgContact as its
            // default contact, which the integration order takes as its orgcontactid.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, defaultorgcontactid, stageid, tenantid, statusid) values (@o, @oc, @st, 1, 1)",
                ("o", s.Org), ("oc", s.OrgContact), ("st", s.Draft));
            // The manager row links the line of business and the customer's address to the sales
            // person, whom GetDetails returns as SalesPersonId.
            await SqlAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, tenantid, statusid) values (@l, @a, @sp, 1, 1)", ("l", s.Lob), ("a", s.Address), ("sp", s.SalesPerson));
        }

        /// <summary>
        /// With the customer set up by CustomerAsync, the details for a new order return the line
        /// of business's sales person, the customer's default address for billing and shipping, and
        /// the branch passed in.
        /// </summary>
        [Fact]
        public async Task GetDetails_gives_a_new_order_the_customer_addresses_and_the_sales_person_of_its_line_of_business()
        {
            var s = await NewSaleAsync();
            await CustomerAsync(s);

            var details = await _host.GetAsync($"/select/galmelio/transact/orders/getdetails?organizationid={s.Org}&lobid={s.Lob}&ordertypeid=1&ispointsorder=false&branchid={s.Branch}&islead=false");
            Assert.Equal(s.SalesPerson, (long)details["Result"]["SalesPersonId"]);
            Assert.Equal(s.Address, (long)details["Result"]["BillingAddressId"]);
            Assert.Equal(s.Address, (long)details["Result"]["ShippingAddressId"]);
            Assert.Equal(s.Branch, (long)details["Result"]["BranchId"]);
        }
    
        /// <summary>
        /// Moving an indent to RFQ Sent saves one purchase quotation per supplier asked. Each is
        /// numbered from the quotation app's PQ- series, placed in that app's first stage, and
        /// given the indent line's quantity.
        /// </summary>
        [Fact]
        public async Task SendRFQ_saves_a_numbered_quotation_for_each_supplier_of_the_indent_when_it_moves_to_RFQ_sent()
        {
            var s = await NewSaleAsync();
            await CustomerAsync(s);
            // The sales person, who makes the stage change, is given the sale's branch as default
            // branch.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b where contactid = @u", ("b", s.Branch), ("u", s.SalesPerson));
            // The purchase quotation app (its first stage and its series) and its form, with the quotation lines' action.
            const string quotes = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate";
            // The quotation app is added only if missing and its id read back with min, so runs
            // that find the app already present use it.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) select @n, 'galmeliotransact_estimates', 'estimateid', 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = @n)", ("n", quotes));
            long app = await IdAsync("select min(installedappid) from unibase_installedapps where uniquename = @n", ("n", quotes));
            // A Draft stage is added only if the app has no stage at all, so the first stage read
            // below may be one an earlier run added.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Draft', 1, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages where installedappid = @a)", ("a", app), ("s", await StageStatusAsync(1)));
            // The first stage by index and then id is the one the new quotation must land in.
            long draft = await IdAsync("select stageid from unibase_stages where installedappid = @a order by stageindex, stageid limit 1", ("a", app));
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) select 'PQ', 'PQ-', 1, 3, @a, 1, 1, 1, 1 " +
                "where not exists (select 1 from unibase_series where installedappid = @a)", ("a", app));
            // Order type 8 is written with its name only if missing.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (8, 'Purchase Estimate') on conflict (ordertypeid) do nothing");
            const string form = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate_CreatePurchaseEstimate";
            await AddFormAsync(form, "galmeliotransact_estimates", "estimateid");
            await SqlAsync("update unibase_forms set forminstalledappid = @a where uniquename = @f", ("a", app), ("f", form));
            // The quotation form and its lines action are set up, so the quotations can be saved
            // through the form.
            await AddFormActionAsync(form, "EstimateItems", "Galmelio.Transact.Estimates.ActionProviders.EstimateItemsActionProvider");
            // The indent: 5 Widgets, whose quotation is asked from the customer (here a supplier).
            long rfqSent = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) values (@a, 'RFQ Sent', 2, @s, 1, 1) returning stageid", ("a", s.App), ("s", await StageStatusAsync(4)));
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname) values (1, 'Galmelio Co') on conflict (companyid) do nothing");
            // The branch belongs to company 1, the same company the indent names.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1) on conflict (branchid) do update set companyid = 1", ("b", s.Branch));
            // The indent's versionguid is what the stage change provider is given to find it.
            var guid = Guid.NewGuid().ToString();
            long indent = await IdAsync("insert into galmeliotransact_purchaseindent (indentno, companyid, branchid, stageid, versionguid, tenantid) values (@n, 1, @b, @st, @g, 1) returning purchaseindentid",
                ("n", "PI-" + s.No), ("b", s.Branch), ("st", s.Draft), ("g", guid));
            // One indent line: 5 Widgets.
            long line = await IdAsync("insert into galmeliotransact_purchaseindentitems (purchaseindentid, itemid, qty, tenantid) values (@p, @i, 5, 1) returning purchaseindentitemid", ("p", indent), ("i", s.Widget));
            await SqlAsync("insert into galmeliotransact_purchaseindentrfq (purchaseindentitemid, purchaseindentid, itemid, contactid, qty, tenantid) values (@l, @p, @i, @c, 5, 1)",
                ("l", line), ("p", indent), ("i", s.Widget), ("c", s.Org.ToString()));

            var moved = await _host.PostAsync("/field/Galmelio.Transact.Orders.ActionProviders.SendRFQStageChangeActionProvider", new { versionguid = guid, oldId = s.Draft, newId = rfqSent }, user: s.SalesPerson, ok: false);
            Assert.Equal("Indent Stage Changed Successfully", (string)moved["Message"]);
            // The quotation is found by indent and supplier; here there is one supplier and so one
            // quotation.
            long quote = await IdAsync("select estimateid from galmeliotransact_estimates where indentid = @p and organizationid = @o", ("p", indent), ("o", s.Org));
            // Padding 3 gives numbers such as PQ-001; the pattern accepts any three digits because
            // the series may have been used before.
            Assert.Matches("^PQ-[0-9]{3}$", (string)await SqlAsync("select estimateno from galmeliotransact_estimates where estimateid = @e", ("e", quote)));
            Assert.Equal(draft, await IdAsync("select stageid from galmeliotransact_estimates where estimateid = @e", ("e", quote)));
            Assert.Equal(5m, Convert.ToDecimal(await SqlAsync("select quantity from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", quote), ("i", s.Widget))));
        }

        /// <summary>
        /// The customer's last order is picked by order date, not by insertion order. The stage
        /// asked for by order type and ref status is the sales order app's first stage with that
        /// ref status.
        /// </summary>
        [Fact]
        public async Task GetLastOrder_gives_the_newest_order_of_the_customer_default_contact_and_the_stage_of_a_kind_is_the_sales_order_app_first()
        {
            var s = await NewSaleAsync();
            await CustomerAsync(s);
            // The customer's default contact (a user of its organization).
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, tenantid, statusid) values (@oc, @o, 1, 1)", ("oc", s.OrgContact), ("o", s.Org));
            await SqlAsync("insert into unibasecmn_users (userid, unibaseid, tenantid) values (@u, @g, 1) on conflict do nothing", ("u", s.OrgContact), ("g", "oc-" + s.No));
            // two orders of the contact: 2024-06-01 and, saved after it, 2024-05-01; the last is the June one
            await SqlAsync("update galmeliotransact_orders set orderdate = '2024-06-01' where orderid = @o", ("o", s.Order));
            // The second order is inserted later but carries the earlier order date; the read must
            // still return the sale's order.
            await SqlAsync("insert into galmeliotransact_orders (orderno, ordertypeid, organizationid, orgcontactid, orderdate, tenantid, statusid) values (@no, 1, @o, @oc, '2024-05-01', 1, 1)",
                ("no", s.No + "-MAY"), ("o", s.Org), ("oc", s.OrgContact));
            // contactid carries the organization's id.
            var last = await _host.GetAsync("/select/galmelio/transact/orders/getlastorder?contactid=" + s.Org);
            Assert.Equal(s.No, (string)last["Result"]["OrderNo"]);
            Assert.Equal(new DateTime(2024, 6, 1), (DateTime)last["Result"]["OrderDate"]);

            long salesApp = await AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder");
            // A Confirmed stage with ref status 2 is added to the shared app only if none exists;
            // the expected id is then the first such stage by index and id.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Confirmed', 2, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 2)",
                ("a", salesApp), ("s", await StageStatusAsync(2)));
            long confirmed = await IdAsync("select st.stageid from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 2 order by st.stageindex, st.stageid limit 1", ("a", salesApp));
            // Order type 1 with ref status 2 must resolve to that same stage.
            Assert.Equal(confirmed, (long)(await _host.GetAsync("/select/galmelio/transact/orders/getstageidbyordertypeandrefstatus?ordertypeid=1&refstatusid=2"))["Result"]);
        }

        /// <summary>
        /// Two items with no stock and no purchase invoices: both get 0 available quantity and 0
        /// purchase price, and the latest purchase prices come back as an empty list.
        /// </summary>
        [Fact]
        public async Task GetItemDetails_gives_the_items_with_no_stock_and_no_purchase_price_before_any_challan_or_purchase_invoice()
        {
            var s = await NewSaleAsync();
            // The calling user gets a default branch, as for the other stock reads in this file.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b where contactid = @u", ("b", s.Branch), ("u", s.SalesPerson));
            var items = ((JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getitemdetails?itemids={s.Widget},{s.Gadget}", user: s.SalesPerson))["Result"]).OrderBy(i => (string)i["ItemName"]).ToList();
            Assert.Equal(new[] { "Gadget", "Widget" }, items.Select(i => (string)i["ItemName"]));
            Assert.All(items, i => { Assert.Equal(0m, (decimal)i["AvailableQuantity"]); Assert.Equal(0m, (decimal)i["PurchasePrice"]); });
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getlatestpurchaseprice?itemids={s.Widget},{s.Gadget}"))["Result"]);
        }

        /// <summary>
        /// A purchase claim's details, read for the sale's order id, give the order's branch and
        /// line of business, the customer and sales person names, and the customer's address as
        /// ship-from.
        /// </summary>
        [Fact]
        public async Task GetClaimDetails_gives_a_purchase_claim_the_claim_order_customer_and_line_of_business_at_the_user_branch()
        {
            var s = await NewSaleAsync();
            await CustomerAsync(s);
            // The purchase claim app is brought in before the read.
            await AppAsync("Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim");
            // The user's branch, of company 1 (the sign-in's company), is the claim order's branch.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b, installedappid = @a where contactid = @u", ("b", s.Branch), ("a", s.App), ("u", s.SalesPerson));
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname) values (1, 'Galmelio Co') on conflict (companyid) do nothing");
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1) on conflict (branchid) do update set companyid = 1", ("b", s.Branch));
            await SqlAsync("update galmeliotransact_orders set branchid = @b where orderid = @o", ("b", s.Branch), ("o", s.Order));

            // claimid is the sale's order id, and the read is made as the sales person.
            var claim = (await _host.GetAsync("/select/galmelio/transact/orders/getclaimdetails?claimid=" + s.Order, user: s.SalesPerson))["Result"];
            Assert.Equal(s.Branch, (long)claim["BranchId"]);
            Assert.Equal(s.Lob, (long)claim["LobId"]);
            Assert.Equal("Acme Traders", (string)claim["OrganizationName"]);
            Assert.Equal("Sales Person Sam", (string)claim["SalesPersonName"]);
            // ShipFromAddressId is the customer's address, not the branch the order ships from.
            Assert.Equal(s.Address, (long)claim["ShipFromAddressId"]);
        }

        /// <summary>
        /// Deleting the Gadget line marks the row rather than removing it and takes it out of the
        /// order's lines and total, 450 - 250 = 200. An unknown line id is refused.
        /// </summary>
        [Fact]
        public async Task DeleteOrderItem_takes_the_line_out_of_the_order_reads_and_total_and_refuses_an_unknown_line()
        {
            var s = await NewSaleAsync();
            await SaveOrderFormAsync(s);
            long gadget = await LineAsync(s, s.Gadget);

            var deleted = await _host.PostAsync("/action/galmelio/transact/orders/deleteorderitem?orderitemid=" + gadget);
            Assert.Equal("Item Deleted Successfully", (string)deleted["Message"]);
            // The row remains with orderitemstatusid and statusid both 3, joined here as '3:3'.
            Assert.Equal("3:3", (string)await SqlAsync("select orderitemstatusid || ':' || statusid from galmeliotransact_orderitems where orderitemid = @l", ("l", gadget)));
            // the deleted line leaves the order's reads and its total (the job's own refresh)
            var lines = (JArray)(await _host.GetAsync("/select/galmelio/transact/orders/getorderitems?orderid=" + s.Order))["Result"];
            // Only the Widget line is still listed.
            Assert.Equal(new[] { s.Widget }, lines.Select(l => (long)l["ItemId"]));
            Assert.Equal(200m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_orders where orderid = @o", ("o", s.Order))));
            Assert.Equal("OrderItem not found.", (string)(await _host.PostAsync("/action/galmelio/transact/orders/deleteorderitem?orderitemid=-1", ok: false))["Message"]);
        }

        /// <summary>
        /// A points order saved through the order form gets its two lines, while the customer's
        /// 1000 points are left unchanged.
        /// </summary>
        [Fact]
        public async Task A_points_order_saved_through_the_order_form_leaves_the_customer_loyalty_points_alone()
        {
            var s = await NewSaleAsync();
            // A points order whose header the form saved with its total; the customer holds 1000 points.
            await SqlAsync("update galmeliotransact_orders set ispointsorder = true, totalamount = 300 where orderid = @o", ("o", s.Order));
            await SqlAsync("insert into galmeliopaybacks_loyaltypoints (contactid, points, tenantid, statusid) values (@c, 1000, 1, 1)", ("c", s.Org));

            Assert.Equal("Ok", (string)(await SaveOrderFormAsync(s))["Status"]);
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_orderitems where orderid = @o", ("o", s.Order)));
            // No totals are worked out for a points order, so there is no change of its total to move the points by.
            Assert.Equal(1000m, Convert.ToDecimal(await SqlAsync("select points from galmeliopaybacks_loyaltypoints where contactid = @c", ("c", s.Org))));
        }

        /// <summary>The purchase planning app (once) with its stages of ref status 3 (loaded), 4 (in progress) and 6 (ordered); its id.</summary>
        private static async Task<long> PurchasePlanningAppAsync()
        {
            // The purchase planning app's unique name; the app is added once and reused by later
            // calls.
            const string app = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
            // A purchase plan is an estimate of type 14.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (14, 'Purchase Plan') on conflict (ordertypeid) do nothing");
            // Bound to the estimates table, since plans are stored as estimates.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) select @n, 'galmeliotransact_estimates', 'estimateid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = @n)", ("n", app));
            // min returns the app's id whether it was just added or already present.
            long id = await IdAsync("select min(installedappid) from unibase_installedapps where uniquename = @n", ("n", app));
            // Each stage is added only if the app has no stage of that ref status. stageindex is
            // set to the ref status itself, 3, 4 and 6, so the stages sort in ref status order.
            foreach (var (name, refStatus) in new[] { ("Loaded", 3), ("In Progress", 4), ("Ordered", 6) })
                await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, @n, @r, @s, 1, 1 " +
                    "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = @r)",
                    ("a", id), ("n", name), ("r", refStatus), ("s", await StageStatusAsync(refStatus)));
            return id;
        }

        /// <summary>60 Widgets out this month on a completed challan of the order, which is of the sale's branch; the Widget bought in
        /// from the customer with a lead time of 60 days at a service level of 95%.</summary>
        private static async Task SixtyWidgetsOutAsync(Sale s)
        {
            // The Widget is flagged isifb.
            await SqlAsync("update galmeliotransact_items set isifb = true where itemid = @w", ("w", s.Widget));
            // The alias row makes the customer the Widget's supplier, with lead time 60, a lead
            // time deviation of 0 and a service level of 95.
            await SqlAsync("insert into galmeliotransact_itemalias (itemid, contactid, leadtime, sdleadtime, servicelevel, tenantid) values (@i, @o, 60, 0, 95, 1)", ("i", s.Widget), ("o", s.Org));
            // The challan's stage is a Completed stage of the sale's app with a stage status made
            // from 6 and no stage index.
            long done = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid, statusid) values (@a, 'Completed', @s, 1, 1) returning stageid", ("a", s.App), ("s", await StageStatusAsync(6)));
            long dc = await IdAsync("insert into galmeliotransact_dcs (dctypeid, orderid, stageid, dcdate, tenantid) values (2, @o, @s, now(), 1) returning dcid", ("o", s.Order), ("s", done));
            // The challan line records only out_deliveredqty 60 and points at no order line.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, itemid, out_deliveredqty, tenantid) values (@d, @i, 60, 1)", ("d", dc), ("i", s.Widget));
            // The order is given the sale's branch, so the challan counts at that branch.
            await SqlAsync("update galmeliotransact_orders set branchid = @b where orderid = @o", ("b", s.Branch), ("o", s.Order));
        }

        /// <summary>
        /// Returns the app's first stage with the given ref status, ordered by stage index and then
        /// id; the plan tests compare the plan's stage with it.
        /// </summary>
        private static Task<long> PlanStageAsync(long app, int refStatus) =>
            IdAsync("select st.stageid from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = @r order by st.stageindex, st.stageid limit 1", ("a", app), ("r", refStatus));

        /// <summary>
        /// Choosing the plan's branches stores them with their names. Refreshing one item then
        /// writes its plan line from the branch's open sales and stock levels, writes a detail row
        /// for each open sales order, and moves the plan to its stage of ref status 3.
        /// </summary>
        [Fact]
        public async Task GetReorderItems_for_one_item_saves_its_plan_line_and_the_open_sales_lines_of_the_plan_branches()
        {
            var s = await NewSaleAsync();
            long app = await PurchasePlanningAppAsync();
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, branchid, billingaddressid, estimatetypeid, installedappid, versionguid, tenantid) " +
                "values (@no, @o, @l, @b, @b, 14, @a, @g, 1) returning estimateid", ("no", "PP-" + s.No), ("o", s.Org), ("l", s.Lob), ("b", s.Branch), ("a", app), ("g", Guid.NewGuid().ToString()));
            // The plan's branches are chosen on the plan (updatepurchaseplandetails).
            var updated = await _host.PostAsync("/action/galmelio/transact/orders/updatepurchaseplandetails", new { EstimateId = plan, BranchIds = s.Branch.ToString(), BranchNames = "Our Branch", CompanyIds = "1", CompanyNames = "Galmelio Co", IsGenerateForAllBranches = false });
            Assert.Equal("Updated Successfully", (string)updated["Message"]);
            // The branch id is stored as text in branchids and its name in branchids_text.
            Assert.Equal("Our Branch", (string)await SqlAsync("select branchids_text from galmeliotransact_estimates where estimateid = @p and branchids = @b", ("p", plan), ("b", s.Branch.ToString())));
            // EstimateId 0 matches no plan.
            Assert.Equal("Purchase Plan Not Found", (string)(await _host.PostAsync("/action/galmelio/transact/orders/updatepurchaseplandetails", new { EstimateId = 0 }, ok: false))["Message"]);

            // A sales order of the branch in a stage of ref status 3 (confirmed) holds 2 Widgets; the Widget's levels there: minimum 5, reorder 10.
            await SaveOrderFormAsync(s);
            // An Approved stage of the sale's app with a stage status made from 3 and no index.
            long confirmed = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid, statusid) values (@a, 'Approved', @s, 1, 1) returning stageid", ("a", s.App), ("s", await StageStatusAsync(3)));
            // The order moves to the Approved stage, and its date is set to an hour before now.
            await SqlAsync("update galmeliotransact_orders set stageid = @st, orderdate = now() - interval '1 hour' where orderid = @o", ("st", confirmed), ("o", s.Order));
            // Both lines of the order are given orderitemstatusid 1.
            await SqlAsync("update galmeliotransact_orderitems set orderitemstatusid = 1 where orderid = @o", ("o", s.Order));
            // The Widget's levels at the branch: minimum 5, reorder 10, average 3, not entered by
            // hand.
            await SqlAsync("insert into galmeliotransact_itembranches (itemid, branchid, minqty, roq, avg, ismanualentry, tenantid) values (@i, @b, 5, 10, 3, false, 1)", ("i", s.Widget), ("b", s.Branch));
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1) on conflict (branchid) do nothing", ("b", s.Branch));

            // The refresh covers one item, the Widget, in the plan's line of business and branch.
            var refreshed = await _host.PostAsync("/action/galmelio/transact/orders/getreorderitems", new { EstimateId = plan, LobId = s.Lob, BranchId = s.Branch, ItemId = s.Widget });
            Assert.Equal("You will receive a notification once Purchase Plan is Refreshed.", (string)refreshed["Message"]);
            // Nothing in stock and 2 going out: below the minimum, one reorder lot of 10.
            Assert.Equal("Widget:10:2", (string)await SqlAsync("select string_agg(itemname || ':' || suggestedpacks::int || ':' || outwardorderpacks::int, ',') from galmeliotransact_purchaseplanitems where estimateid = @p", ("p", plan)));
            // One detail row, for the sale's order, with 2 pending and the branch address's name.
            Assert.Equal(s.No + ":2:Our Branch", (string)await SqlAsync("select string_agg(orderno || ':' || pendingpacks::int || ':' || branchname, ',' order by orderno) from galmeliotransact_purchaseplandetails where estimateid = @p and itemid = @i", ("p", plan), ("i", s.Widget)));
            // After the refresh the plan sits in the planning app's first stage of ref status 3,
            // which PurchasePlanningAppAsync named Loaded.
            Assert.Equal(await PlanStageAsync(app, 3), await IdAsync("select stageid from galmeliotransact_estimates where estimateid = @p", ("p", plan)));

            // A purchase order of the branch, confirmed, for 8 Widgets of which 3 came in: in a warehouse mode (10) the plan line keeps the 5 still to come.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (2, 'Purchase') on conflict (ordertypeid) do nothing");
            // The purchase order uses the Approved stage and the sale's line of business and
            // branch; order type 2 was added just above if missing.
            long purchase = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, organizationid, stageid, lobid, branchid, installedappid, orderdate, versionguid, tenantid, statusid) " +
                "values (@no, 2, @o, @st, @l, @b, @a, now() - interval '1 hour', @g, 1, 1) returning orderid", ("no", "PO-" + s.No), ("o", s.Org), ("st", confirmed), ("l", s.Lob), ("b", s.Branch), ("a", s.App), ("g", Guid.NewGuid().ToString()));
            // 8 ordered with a dcqty of 3 already in leaves 8 - 3 = 5 still to come.
            await SqlAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, dcqty, orderitemstatusid, tenantid, statusid) values (@o, @i, 8, 3, 1, 1, 1)", ("o", purchase), ("i", s.Widget));
            // InventoryApplyType 10 is sent in the refresh request itself.
            await _host.PostAsync("/action/galmelio/transact/orders/getreorderitems", new { EstimateId = plan, LobId = s.Lob, BranchId = s.Branch, ItemId = s.Widget, InventoryApplyType = 10 });
            // Reads the Widget's newest plan line, the highest purchaseplanitemid; both inward
            // packs and total inward quantity are 5.
            Assert.Equal("5:5", (string)await SqlAsync("select inwardorderpacks::int || ':' || total_inwardquantity::int from galmeliotransact_purchaseplanitems where estimateid = @p and itemid = @i order by purchaseplanitemid desc limit 1", ("p", plan), ("i", s.Widget)));
        }

        /// <summary>
        /// Predicting a production plan for the Widget, a purchasable parent whose bill of
        /// materials holds 2 Gadgets, saves a plan line for the Widget.
        /// </summary>
        [Fact]
        public async Task PredictPurchasePlan_of_a_production_plan_for_one_item_saves_the_line_of_that_bill_of_materials_parent()
        {
            var s = await NewSaleAsync();
            // The production planning app is brought in on the estimates table.
            await AppAsync("Galmelio_Extension_Transact_ProductionPlanning_App_ProductionPlanning", "galmeliotransact_estimates");
            // A production plan is an estimate of type 16; the Widget, purchasable, is made of Gadgets.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (16, 'Production Plan') on conflict (ordertypeid) do nothing");
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, branchid, billingaddressid, branchids, estimatetypeid, versionguid, tenantid) " +
                "values (@no, @o, @l, @b, @b, @bs, 16, @g, 1) returning estimateid", ("no", "PR-" + s.No), ("o", s.Org), ("l", s.Lob), ("b", s.Branch), ("bs", s.Branch.ToString()), ("g", Guid.NewGuid().ToString()));
            // Only the Widget is marked purchasable in this test.
            await SqlAsync("update galmeliotransact_items set purchasable = true where itemid = @w", ("w", s.Widget));
            await SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, quantity, tenantid) values (@w, @g, 2, 1)", ("w", s.Widget), ("g", s.Gadget));

            var predicted = await _host.PostAsync("/action/galmelio/transact/orders/predictpurchaseplan",
                new { EstimateId = plan, LobId = s.Lob, BranchIds = s.Branch.ToString(), BranchId = s.Branch, ItemId = s.Widget, OrderTypeId = 16 });
            Assert.Equal("You will receive a notification once Purchase Plan is Refreshed.", (string)predicted["Message"]);
            // The prediction runs as a task of its own.
            object line = null;
            // Polls up to 50 times, 200 ms apart, for about 10 seconds. The delay sits in the
            // loop's iterator, so it follows every pass. If no row ever appears, line stays null
            // and the assert below fails.
            for (int i = 0; i < 50 && line == null; i++, await Task.Delay(200))
                line = await SqlAsync("select itemname from galmeliotransact_purchaseplanitems where estimateid = @p", ("p", plan));
            Assert.Equal("Widget", line);
        }

        /// <summary>
        /// Once the plan's Widget line is confirmed at 8 x 40, saving the plan's order makes one
        /// numbered purchase order with that line in a task of its own and moves the plan to its
        /// stage of ref status 6. A second save is refused and names the existing order.
        /// </summary>
        [Fact]
        public async Task SavePurchasePlanOrder_makes_a_numbered_purchase_order_of_the_confirmed_plan_lines_and_only_one()
        {
            var s = await NewSaleAsync();
            long app = await PurchasePlanningAppAsync();
            const string O = "/action/galmelio/transact/orders/";
            // The plan carries what a purchase order header needs: organization, contact, company
            // 1, sales person, line of business, branch, addresses, payment term and the planning
            // app.
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, orgcontactid, companyid, salespersonid, lobid, branchid, billingaddressid, shippingaddressid, shipfromaddressid, " +
                "paymenttermid, branchids, estimatetypeid, installedappid, versionguid, tenantid) values (@no, @o, @oc, 1, @sp, @l, @b, @b, @b, @a, @t, @bs, 14, @app, @g, 1) returning estimateid",
                ("no", "PP-" + s.No), ("o", s.Org), ("oc", s.OrgContact), ("sp", s.SalesPerson), ("l", s.Lob), ("b", s.Branch), ("a", s.Address), ("t", s.Term), ("bs", s.Branch.ToString()),
                ("app", app), ("g", Guid.NewGuid().ToString()));
            await SqlAsync("update galmeliotransact_items set purchasable = true where itemid in (@w, @g)", ("w", s.Widget), ("g", s.Gadget));
            // The Widget's branch levels: minimum 5 and reorder 10.
            await SqlAsync("insert into galmeliotransact_itembranches (itemid, branchid, minqty, roq, avg, ismanualentry, tenantid) values (@i, @b, 5, 10, 3, false, 1)", ("i", s.Widget), ("b", s.Branch));
            // The _proc route is not polled; the plan lines it writes are updated right after it
            // returns.
            await _host.PostAsync($"{O}predictpurchaseplan_proc?estimateid={plan}");
            // The buyer confirms 8 Widgets at 40 on the plan (the plan grid's own save).
            await SqlAsync("update galmeliotransact_purchaseplanitems set isconfirmed = true, confirmedqty = 8, confirmedpacks = 8, confirmedunitprice = 40 where estimateid = @p and itemid = @i", ("p", plan), ("i", s.Widget));

            // The purchase order app, its first stage of ref status 2 and series, and its form, whose action saves the lines.
            long po = await IdAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) select 'Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder', 'galmeliotransact_orders', 'orderid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder'); " +
                "select min(installedappid) from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder'");
            // The app's first stage with ref status 2, named Open, added only if missing.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Open', 1, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 2)", ("a", po), ("s", await StageStatusAsync(2)));
            // Prefix PO- with padding 4 gives numbers such as PO-0001.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) select 'PO Series', 'PO-', 1, 4, @a, 1, 1, 1, 1 " +
                "where not exists (select 1 from unibase_series where installedappid = @a)", ("a", po));
            // A template rule for the purchase order app, keyed like the sale's rule by line of
            // business and branch.
            await SqlAsync("insert into unibase_templatesettings (objecttypeid, additionalid, installedappid, templateid, tenantid, statusid) values (@l, @b, @a, 1, 1, 1)", ("l", s.Lob), ("b", s.Branch), ("a", po));
            // Order type 2 is named Purchase, and the name is updated if the row already exists.
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (2, 'Purchase') on conflict (ordertypeid) do update set ordertypename = excluded.ordertypename");
            const string form = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder_CreatePurchaseOrder";
            // The form row is written directly, bound to the purchase order app, and only if
            // missing.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, tenantid) select @f, 'galmeliotransact_orders', 'orderid', @a, 1 where not exists (select 1 from unibase_forms where uniquename = @f)", ("f", form), ("a", po));
            await AddFormActionAsync(form, "OrderItems", "Galmelio.Transact.Orders.ActionProviders.OrderItemsActionProvider");

            var saved = await _host.PostAsync($"{O}savepurchaseplanorder?estimateid={plan}");
            Assert.Equal("Purchase Plan Order Saved Successfully", (string)saved["Message"]);
            // The order is saved by a task of its own.
            object found = null;
            // Polls for the order that refers to the plan, in the same way as the prediction test.
            for (int i = 0; i < 50 && found == null; i++, await Task.Delay(200))
                found = await SqlAsync("select orderid from galmeliotransact_orders where refestimateid = @p", ("p", plan));
            long order = Convert.ToInt64(found);
            // The order has type 2 and a number from the PO series.
            Assert.Matches("^PO-[0-9]{4}$", (string)await SqlAsync("select orderno from galmeliotransact_orders where orderid = @o and ordertypeid = 2", ("o", order)));
            // Exactly one line, 8 at 40: the confirmed quantity and price.
            Assert.Equal("8:40", (string)await SqlAsync("select string_agg(quantity::int || ':' || unitprice::int, ',') from galmeliotransact_orderitems where orderid = @o", ("o", order)));
            // The plan is now in its stage of ref status 6, named Ordered.
            Assert.Equal(await PlanStageAsync(app, 6), await IdAsync("select stageid from galmeliotransact_estimates where estimateid = @p", ("p", plan)));

            var again = await _host.PostAsync($"{O}savepurchaseplanorder?estimateid={plan}", ok: false);
            // The refusal names the order already made, by its PO number.
            Assert.StartsWith("Already Order (PO-", (string)again["Message"]);
        }

        /// <summary>
        /// Resetting the branch levels runs as a task of its own and writes minimum, reorder and
        /// average from six months of challans.
        /// </summary>
        [Fact]
        public async Task ResetMOQ_recomputes_the_branch_levels_of_the_line_of_business_items_from_six_months_of_challans()
        {
            var s = await NewSaleAsync();
            // A purchase plan for the sale's branch, with no stage or app, for which the reset is
            // requested.
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, billingaddressid, branchids, estimatetypeid, tenantid) values (@no, @o, @l, @b, @bs, 14, 1) returning estimateid",
                ("no", "PP-" + s.No), ("o", s.Org), ("l", s.Lob), ("b", s.Branch), ("bs", s.Branch.ToString()));
            // 60 Widgets out this month on a completed challan; lead time 60 days, service level 95%: minimum 57, reorder 77, average 10 (as resetmoq_proc).
            await SixtyWidgetsOutAsync(s);

            // The planning app and its stages must exist before the reset is requested.
            await PurchasePlanningAppAsync();
            // The reset is scoped by line of business, branch, supplier contact and plan.
            var reset = await _host.PostAsync($"/action/galmelio/transact/orders/resetmoq?lobid={s.Lob}&branchid={s.Branch}&contactid={s.Org}&estimateid={plan}");
            Assert.Equal("You will receive a notification once Reset MOQ is Completed.", (string)reset["Message"]);
            // The reset runs as a task of its own.
            string levels = null;
            // The levels are joined into one text, so an absent row reads as null and the polling
            // continues.
            for (int i = 0; i < 50 && levels == null; i++, await Task.Delay(200))
                levels = await SqlAsync("select minqty::int || ',' || roq::int || ',' || avg::int from galmeliotransact_itembranches where itemid = @i and branchid = @b", ("i", s.Widget), ("b", s.Branch)) as string;
            Assert.Equal("57,77,10", levels);
        }

        /// <summary>
        /// A confirmed order with a total of 1000 gets a payment gateway transaction, which is then
        /// marked paid. Updating its status raises a sales invoice for the order, with a
        /// provisional number, in the invoice app's first stage of ref status 3.
        /// </summary>
        [Fact]
        public async Task UpdatePaymentTransactionStatus_of_a_paid_order_raises_its_sales_invoice_in_the_first_stage_of_its_process()
        {
            var s = await NewSaleAsync();
            // The order is confirmed with total 1000, tax 180 and no discounts.
            await SqlAsync("update galmeliotransact_orders set stageid = @c, totalamount = 1000, taxamount = 180, discountamount = 0, scrapdiscountamount = 0 where orderid = @o", ("c", s.Confirmed), ("o", s.Order));
            // The order's payment link (its payment form action) gives the gateway transaction; the gateway is told it is paid (the test's own call).
            await AddFormAsync("Galmelio_Extension_Transact_App_SalesOrder_Form_CreatePaymentGateWayTransaction", "galmeliotransact_paymentgatewaytransaction", "paymentgatewaytransactionid");
            // The payment post action, posted with ispaymentintegration true, makes the gateway
            // transaction for the order.
            await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderPaymentPostActionProvider", new { defaultPKValue = s.Order, requestObject = new { RequestObj = new { ispaymentintegration = true } } });
            // The transaction's reference is read back and then posted as paid to the test
            // services' payments route.
            var reference = (string)(await _host.GetAsync("/select/galmelio/transact/orders/getpaymentgatewaytransaction?refid=" + s.Order))["Result"]["Ref_TransactionId"];
            (await _host.Services.PostAsync($"/payments/{reference}/paid", null)).EnsureSuccessStatusCode();

            // The sales invoice app with its active series, its form and the first stage of its process (ref status 3); the order's payment term item.
            const string app = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
            // The sales invoice app is added only if missing and its id read back with min.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) select @n, 'galmeliotransact_invoices', 'invoiceid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = @n)", ("n", app));
            long invoiceApp = await IdAsync("select min(installedappid) from unibase_installedapps where uniquename = @n", ("n", app));
            // An SI- series with padding 4, added only if the app has none.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) select 'SI Series', 'SI-', 1, 4, @a, 1, 1, 1, 1 " +
                "where not exists (select 1 from unibase_series where installedappid = @a)", ("a", invoiceApp));
            // A Draft stage of ref status 1 and a Paid stage of ref status 3, each added only if
            // missing.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Draft', 1, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 1)", ("a", invoiceApp), ("s", await StageStatusAsync(1)));
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid, statusid) select @a, 'Paid', 3, @s, 1, 1 " +
                "where not exists (select 1 from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 3)", ("a", invoiceApp), ("s", await StageStatusAsync(3)));
            const string form = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm";
            // The sales invoice form, given its app and its parent journals table just below.
            await AddFormAsync(form, "galmeliotransact_invoices", "invoiceid");
            // The invoice is a journal: the invoice manager makes the journal and the form saves the invoice under its key.
            await SqlAsync("update unibase_forms set forminstalledappid = @a, parenttablename = 'galmeliotransact_journals', parentpkcolumn = 'journalid' where uniquename = @f", ("a", invoiceApp), ("f", form));
            // One payment term item covering the whole amount, with a due rate of 100.
            await SqlAsync("insert into galmeliotransact_paymenttermitems (paymenttermid, description, duetypeid, duerate, tenantid) values (@t, 'Full', 1, 100, 1)", ("t", s.Term));
            // The journal types (the sales invoice's journal is of the Sales type) as the program writes them.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            // The customer's account, named in the organization's contact details.
            await SqlAsync("insert into galmeliotransact_contactdetails (contactid, ledgerid, tenantid) values (@o, @l, 1)", ("o", s.Org), ("l", await AccountingTests.NewLedgerAsync("Acme Traders", s.Org)));

            var paid = await _host.PostAsync("/action/galmelio/transact/orders/updatepaymenttransactionstatus?refid=" + reference);
            Assert.Equal("Payment Status Updated Successfully", (string)paid["Message"]);
            // The invoice is found by its order.
            long invoice = await IdAsync("select invoiceid from galmeliotransact_invoices where orderid = @o", ("o", s.Order));
            // Saved unconfirmed, the sales invoice has a provisional number until it is confirmed.
            Assert.Matches("^#[0-9]{13}$", (string)await SqlAsync("select journalno from galmeliotransact_journals where journalid = @i", ("i", invoice)));
            // The expected stage is the invoice app's first stage of ref status 3, by index and
            // then id.
            Assert.Equal(await IdAsync("select st.stageid from unibase_stages st join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid where st.installedappid = @a and ss.refstatusid = 3 order by st.stageindex, st.stageid limit 1", ("a", invoiceApp)),
                await IdAsync("select stageid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice)));
        }

        /// <summary>
        /// The edit ROQ pre-action writes three places at once: the plan line's reorder quantity,
        /// the Widget's supplier lead time and its branch levels.
        /// </summary>
        [Fact]
        public async Task EditROQ_writes_the_plan_line_the_supplier_lead_times_and_the_branch_stock_levels()
        {
            var s = await NewSaleAsync();
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, branchid, estimatetypeid, tenantid) values (@no, @o, @l, @b, 14, 1) returning estimateid",
                ("no", "PP-" + s.No), ("o", s.Org), ("l", s.Lob), ("b", s.Branch));
            // A plan line with minimum 1 and reorder 2, which the edit replaces.
            await SqlAsync("insert into galmeliotransact_purchaseplanitems (estimateid, itemid, itemname, sku, branchid, minqty, reorderqty) values (@p, @i, 'Widget', @k, @b, 1, 2)",
                ("p", plan), ("i", s.Widget), ("k", "W-" + s.No), ("b", s.Branch));

            // Every value is posted as text; ismanualentry true marks the levels as entered by
            // hand.
            var edited = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.EditROQPreAction, new
            {
                defaultPKValue = plan,
                requestObject = new { estimateid = plan.ToString(), itemid = s.Widget.ToString(), minqty = "3", roq = "6", avg = "2", leadtime = "4", ismanualentry = "true" }
            });
            Assert.Equal("Edit ROQ Successful", (string)edited["Message"]);
            Assert.Equal(6m, Convert.ToDecimal(await SqlAsync("select reorderqty from galmeliotransact_purchaseplanitems where estimateid = @p", ("p", plan))));
            // The lead time 4 is read from the Widget's alias row.
            Assert.Equal(4m, Convert.ToDecimal(await SqlAsync("select leadtime from galmeliotransact_itemalias where itemid = @i", ("i", s.Widget))));
            // The branch reorder level becomes 6, the same as the plan line's.
            Assert.Equal(6m, Convert.ToDecimal(await SqlAsync("select roq from galmeliotransact_itembranches where itemid = @i", ("i", s.Widget))));
        }
    
        /// <summary>
        /// These procedure routes are checked right after they return. Prediction writes a line for
        /// each purchasable item, and calculations are saved per branch. Saving an order with
        /// nothing confirmed is refused, and the MOQ reset rewrites both the branch levels and the
        /// plan's suggestion.
        /// </summary>
        [Fact]
        public async Task PurchasePlan_procedures_predict_the_lines_keep_the_branch_figures_and_reset_the_MOQ_from_six_months_of_challans()
        {
            var s = await NewSaleAsync();
            const string O = "/action/galmelio/transact/orders/";
            long plan = await IdAsync("insert into galmeliotransact_estimates (estimateno, organizationid, lobid, billingaddressid, branchids, estimatetypeid, tenantid) values (@no, @o, @l, @b, @bs, 14, 1) returning estimateid",
                ("no", "PP-" + s.No), ("o", s.Org), ("l", s.Lob), ("b", s.Branch), ("bs", s.Branch.ToString()));
            // Both items are purchasable, so both get plan lines; only the Widget has branch
            // levels.
            await SqlAsync("update galmeliotransact_items set purchasable = true where itemid in (@w, @g)", ("w", s.Widget), ("g", s.Gadget));
            await SqlAsync("insert into galmeliotransact_itembranches (itemid, branchid, minqty, roq, avg, ismanualentry, tenantid) values (@i, @b, 5, 10, 3, false, 1)", ("i", s.Widget), ("b", s.Branch));

            // No stock and no open orders: the Widget is below its minimum of 5 and its reorder quantity 10 is suggested; the Gadget has no levels.
            await _host.PostAsync($"{O}predictpurchaseplan_proc?estimateid={plan}");
            // Each line reads name:suggested packs:load type. The Gadget, with no levels, gets 0
            // and load type 2; the Widget gets 10 and load type 1.
            Assert.Equal("Gadget:0:2,Widget:10:1", (string)await SqlAsync("select string_agg(itemname || ':' || suggestedpacks::int || ':' || loadtypeid, ',' order by itemname) from galmeliotransact_purchaseplanitems where estimateid = @p", ("p", plan)));
            // loadtypeid=1 lists only the lines of that load type, here the Widget; the empty
            // search term and itemid 0 add no further filter.
            var toOrder = (JArray)(await _host.GetAsync($"/select/galmelio/transact/orders/getpurchaseplanitems?estimateid={plan}&loadtypeid=1&searchterm=&itemid=0"))["Result"];
            Assert.Equal(s.Widget, (long)Assert.Single(toOrder)["ItemId"]);
            // Nothing of the plan is confirmed yet: no purchase order is made of it.
            var notSelected = await _host.PostAsync($"{O}savepurchaseplanorder?estimateid={plan}", ok: false);
            // With no line confirmed, the refusal comes before any order is made.
            Assert.Equal("Purchase Plan Items not selected", (string)notSelected["Message"]);

            // The calculations are refreshed for the Widget only.
            await _host.PostAsync($"{O}refreshpurchaseplancalculations_proc?estimateid={plan}&itemid={s.Widget}");
            // The row is keyed by plan, item and branch, and its calculations column holds JSON
            // text.
            var figures = JObject.Parse((string)await SqlAsync("select calculations from galmeliotransact_purchaseplancalculations where estimateid = @p and itemid = @i and branch_id = @b", ("p", plan), ("i", s.Widget), ("b", s.Branch)));
            Assert.Equal(5m, (decimal)figures["MinQty"]);
            Assert.Equal(10m, (decimal)figures["ReorderQty"]);

            // 60 Widgets out this month on a completed challan, none the five months before; lead time 60 days, service level 95%:
            // average 10, deviation sqrt(600), safety stock round(sqrt(2 x 600) x 1.6449) = 57, reorder 2 x 10 + 57 = 77.
            await SixtyWidgetsOutAsync(s);

            // The reset runs within the call, unlike the polled resetmoq route, and rewrites the
            // branch levels.
            await _host.PostAsync($"{O}resetmoq_proc?estimateid={plan}");
            Assert.Equal("57,77,10", (string)await SqlAsync("select minqty::int || ',' || roq::int || ',' || avg::int from galmeliotransact_itembranches where itemid = @i and branchid = @b", ("i", s.Widget), ("b", s.Branch)));
            // The Widget line's suggestedpacks becomes 77, the new reorder quantity.
            Assert.Equal(77m, Convert.ToDecimal(await SqlAsync("select suggestedpacks from galmeliotransact_purchaseplanitems where estimateid = @p and itemid = @i", ("p", plan), ("i", s.Widget))));
        }

        /// <summary>The sales order app's active series, which numbers an integration order.</summary>
        private static Task SalesOrderSeriesAsync() =>
            SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid, isdefault, isactive) " +
                "select 'SO Series', 'SO-', 1, 4, min(installedappid), 1, 1, 1, 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_SalesOrder_App_SalesOrder'");

        /// <summary>
        /// The integration order's pre-action fills in the header and the lines: the contact from
        /// the organization's default contact, and the items from their SKUs in the order posted.
        /// Without an organization it refuses.
        /// </summary>
        [Fact]
        public async Task OrderPre_fills_an_integration_order_from_the_customer_and_the_items_by_code()
        {
            var s = await NewSaleAsync();
            await CustomerAsync(s);
            await CompanyOfBranchAsync(s);
            // The series must exist before the pre-action runs.
            await SalesOrderSeriesAsync();
            // Lines are named by lowercase sku and quantity rather than by item id.
            var items = JsonConvert.SerializeObject(new[] { new { sku = "W-" + s.No, quantity = 2 }, new { sku = "G-" + s.No, quantity = 1 } });

            // defaultPKValue 0 marks a new order.
            var filled = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderPreActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new { isintegration = true, organizationid = s.Org, branchid = s.Branch, lobid = s.Lob, orderitems = items }
            });
            Assert.Equal("Success", (string)filled["Message"]);
            // orgcontactid comes from the organization's defaultorgcontactid, which CustomerAsync
            // set.
            Assert.Equal(s.OrgContact, (long)filled["Result"]["Obj"]["orgcontactid"]);
            // The filled lines come back as a JSON string under Obj.OrderItems.
            var lines = JArray.Parse((string)filled["Result"]["Obj"]["OrderItems"]);
            Assert.Equal(new[] { s.Widget, s.Gadget }, lines.Select(l => (long)l["ItemId"]));

            // Only a branch is posted.
            var refused = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderPreActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new { isintegration = true, branchid = s.Branch }
            }, ok: false);
            Assert.Equal("OrganizationId is Mandatory", (string)refused["Message"]);
        }

        /// <summary>
        /// Through the generic form save, a pre-action's answer is laid over the posted values.
        /// When the pre-action answers nothing, the posted values are saved as they are; the
        /// integration order's filled values end up on the saved row.
        /// </summary>
        [Fact]
        public async Task A_pre_actions_answer_is_laid_over_the_posted_values_through_the_form_save()
        {
            // Two form names: a forecast form on the item groups table and an integration order
            // form on the orders table.
            const string forecast = "Galmelio_Transact_ForeCast_Form", orders = "Galmelio_Transact_IntegrationOrder_Form";
            await AddFormAsync(forecast, "galmeliotransact_itemgroups", "itemgroupid");
            await AddFormActionAsync(forecast, "ForeCast", "Galmelio.Transact.Inventory.ActionProviders.ForeCastPreActionProvider");
            await AddFormAsync(orders, "galmeliotransact_orders", "orderid");
            await AddFormActionAsync(orders, "OrderPre", "Galmelio.Transact.Orders.ActionProviders.OrderPreActionProvider");

            // 021's forecast action answers no values: the posted ones are saved, new and again onto its own row.
            var group = (long)(await _host.PostAsync($"/forms/{forecast}/save", new { itemgroupid = 0, itemgroupname = "Forecast group" }))["Result"];
            // Saving again with that id updates the same row rather than adding one.
            var again = await _host.PostAsync($"/forms/{forecast}/save", new { itemgroupid = group, itemgroupname = "Forecast group 2" });
            Assert.Equal(group, (long)again["Result"]);
            Assert.Equal("Forecast group 2", (string)await SqlAsync("select itemgroupname from galmeliotransact_itemgroups where itemgroupid = @g", ("g", group)));

            // The integration order's action answers orderitems and OrderItems, and the post names the organization in two cases (the later stands).
            var s = await NewSaleAsync();
            await CustomerAsync(s);
            var company = await CompanyOfBranchAsync(s);
            await SalesOrderSeriesAsync();
            var items = JsonConvert.SerializeObject(new[] { new { sku = "W-" + s.No, quantity = 2 } });
            // The body carries both OrganizationId 0 and organizationid; the saved row holds the
            // sale's organization, the value under the lowercase key.
            var order = (long)(await _host.PostAsync($"/forms/{orders}/save", new { orderid = 0, isintegration = true, OrganizationId = 0, organizationid = s.Org, branchid = s.Branch, lobid = s.Lob, ordertypeid = 1, orderitems = items }))["Result"];
            // Joins organization, contact, company and the first three characters of the order
            // number: the contact comes from the organization, the company from the branch, and
            // the prefix from the SO- series.
            Assert.Equal($"{s.Org}|{s.OrgContact}|{company}|SO-", (string)await SqlAsync("select organizationid || '|' || orgcontactid || '|' || companyid || '|' || left(orderno, 3) from galmeliotransact_orders where orderid = @o", ("o", order)));
        }
    }
}
