/*
 * Tests the estimate endpoints, form action providers and scheduled jobs by calling the shared
 * host over HTTP and checking the database with direct SQL. Each test first builds its own
 * estimate through EstimateAsync, which creates a sales estimate app with four stages, new items
 * and an estimate in its draft stage. Some tests then change rows to set up a case, call an
 * endpoint, and read back the response JSON and the tables it should have written. Tests that
 * change shared rows, such as order types or an extra expired stage, put them back in a finally
 * block so later tests see the same data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>025_GalmelioTransactEstimates jobs through the host.</summary>
    [Collection("host")]
    public class EstimatesTests
    {
        /// <summary>
        /// Shared host from the "host" collection fixture; xUnit gives every test in this class the
        /// same instance.
        /// </summary>
        private readonly HostFixture _host;

        public EstimatesTests(HostFixture host) { _host = host; }

        /// <summary>An estimate (type 7, org 100) of a new sales estimate app (stages of kinds 1, 5, 7, 8) at its draft stage, with two items
        /// of new SKUs: x 2 @ 100 and x 1 @ 250. Gives the estimate, its app, stage of kind 5 and the SKUs.</summary>
        private static async Task<(long Estimate, long App, long Negotiation, string Sku1, string Sku2, long Widget, long Gadget)> EstimateAsync(bool lines = true)
        {
            // Eight hex characters from a new Guid make the SKUs and the estimate number unique,
            // so repeated runs and other tests on the same database never collide.
            string name = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Order type 7 is inserted only when it is absent, so the helper can run any number of
            // times without a key conflict.
            await HostFixture.SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) select 7, 'Sales Estimate' where not exists (select 1 from galmeliotransact_ordertypes where ordertypeid = 7)");
            long hsn = await HostFixture.IdAsync("insert into galmeliotransact_hsns (hsncode) values ('8471') returning hsnid");
            long unit = await HostFixture.IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            long lob = await HostFixture.IdAsync("insert into galmeliocmn_lobs (lobname) values ('Retail') returning lobid");
            // The product links the new HSN, unit and line of business; both items below share it,
            // so they also share its lob.
            long product = await HostFixture.IdAsync("insert into galmeliotransact_products (productname, hsnid, unitid, lobid) values ('Widget', @h, @u, @l) returning productid", ("h", hsn), ("u", unit), ("l", lob));
            long item1 = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname, sku, productid, tenantid, statusid) values ('Widget', @s, @p, 1, 1) returning itemid", ("s", "W-" + name), ("p", product));
            long item2 = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname, sku, productid, tenantid, statusid) values ('Gadget', @s, @p, 1, 1) returning itemid", ("s", "G-" + name), ("p", product));
            // Every call makes a new installed app with the sales estimate unique name, so several
            // apps with that name can exist at once.
            long app = await HostFixture.IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values ('Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate', 'galmeliotransact_estimates', 1) returning installedappid");
            // The draft stage has index 1 and the stage status for kind 1; the estimate starts
            // here, which is why StageKindAsync reads 1 before any move.
            long draft = await HostFixture.IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Draft', @s, 1, 1) returning stageid", ("a", app), ("s", await HostFixture.StageStatusAsync(1)));
            // The negotiation stage id is returned so tests can check that a save moves the
            // estimate to exactly this stage.
            long negotiation = await HostFixture.IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Negotiation', @s, 5, 1) returning stageid", ("a", app), ("s", await HostFixture.StageStatusAsync(5)));
            // The void and expired stages are not returned; tests reach them only through their
            // kinds, 7 and 8, by way of StageKindAsync.
            await HostFixture.SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Void', @s, 9, 1)", ("a", app), ("s", await HostFixture.StageStatusAsync(7)));
            await HostFixture.SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Expired', @s, 10, 1)", ("a", app), ("s", await HostFixture.StageStatusAsync(8)));
            // Type 7 matches the order type ensured above, and org 100 is the organization later
            // tests read back. Valid and due dates are 30 days ahead, and the version Guid is new
            // for each estimate.
            long estimate = await HostFixture.IdAsync("insert into galmeliotransact_estimates (estimateno, estimatetypeid, organizationid, installedappid, stageid, versionguid, tenantid, estimatedate, estimatevaliddate, duedate) values (@n, 7, 100, @a, @s, @g, 1, now(), now() + interval '30 days', now() + interval '30 days') returning estimateid",
                ("n", "QT-" + name), ("a", app), ("s", draft), ("g", Guid.NewGuid().ToString()));
            // Two lines: 2 x 100 gives row total 200 and 1 x 250 gives 250, 450 in all. Tests that
            // pass lines: false add their own lines instead.
            if (lines) await HostFixture.SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, quantity, unitprice, rowtotal, estimateitemindex, packs, discountgroupid, tenantid) values (@e, @i1, 2, 100, 200, 1, 0, 0, 1), (@e, @i2, 1, 250, 250, 2, 0, 0, 1)",
                ("e", estimate), ("i1", item1), ("i2", item2));
            // The SKUs are rebuilt from the same prefixes and name that were inserted, so they
            // match the item rows exactly.
            return (estimate, app, negotiation, "W-" + name, "G-" + name, item1, item2);
        }

        /// <summary>
        /// Reads one estimate, its item list and then a single item, checking that each of the
        /// three select endpoints points back to the same estimate.
        /// </summary>
        [Fact]
        public async Task GetEstimate_and_GetEstimateItembyId_give_the_estimate_and_its_items()
        {
            var e = await EstimateAsync();
            // The select response wraps its data in a "Result" object, which the casts below read.
            var estimate = await _host.GetAsync("/select/galmelio/transact/estimates/getestimate?id=" + e.Estimate);
            Assert.Equal(e.Estimate, (long)estimate["Result"]["EstimateId"]);
            Assert.Equal(7, (int)estimate["Result"]["EstimateTypeId"]);

            var items = (JArray)(await _host.GetAsync("/select/galmelio/transact/estimates/getestimateitembyid?estimateid=" + e.Estimate))["Result"];
            // Exactly the two lines inserted by EstimateAsync; no other estimate's lines may
            // appear.
            Assert.Equal(2, items.Count);
            Assert.Contains(items, i => (string)i["SKU"] == e.Sku1 && (decimal)i["Quantity"] == 2 && (decimal)i["UnitPrice"] == 100);
            Assert.Contains(items, i => (string)i["SKU"] == e.Sku2 && (decimal)i["Quantity"] == 1 && (decimal)i["UnitPrice"] == 250);

            // The first listed line's id is enough, because the check is only that the line leads
            // back to its estimate.
            var one = await _host.GetAsync("/select/galmelio/transact/estimates/getestimateitem?estimateitemid=" + (long)items[0]["EstimateItemId"]);
            Assert.Equal(e.Estimate, (long)one["Result"]["EstimateId"]);
        }

        /// <summary>
        /// Saves expected prices for both lines, then checks the stage move, the negotiation flag
        /// and that no rows were added, and finally two refused calls.
        /// </summary>
        [Fact]
        public async Task SaveEstimateItem_saves_the_expected_prices_and_moves_the_estimate_to_negotiation()
        {
            var e = await EstimateAsync();
            // The count over all estimates is taken before the save, so a save that wrote a new
            // estimate would make it differ at the end.
            long estimates = await HostFixture.IdAsync("select count(*) from galmeliotransact_estimates");
            var saved = await _host.PostAsync("/action/galmelio/transact/estimates/saveestimateitem", new
            {
                EstimateId = e.Estimate,
                EstimateItems = new object[] { new { SKU = e.Sku1, UnitPrice = 100, ExpectedPrice = 90 }, new { SKU = e.Sku2, UnitPrice = 250, ExpectedPrice = 240 } }
            });
            Assert.Equal("Item saved successfully", (string)saved["Message"]);
            // The lines are told apart by quantity, 2 for the widget and 1 for the gadget, because
            // the test keeps no line ids.
            Assert.Equal(90m, Convert.ToDecimal(await HostFixture.SqlAsync("select expectedprice from galmeliotransact_estimateitems where estimateid = @e and quantity = 2", ("e", e.Estimate))));
            Assert.Equal(240m, Convert.ToDecimal(await HostFixture.SqlAsync("select expectedprice from galmeliotransact_estimateitems where estimateid = @e and quantity = 1", ("e", e.Estimate))));
            Assert.Equal(e.Negotiation, await HostFixture.IdAsync("select stageid from galmeliotransact_estimates where estimateid = @e", ("e", e.Estimate)));
            // The negotiation column is read back as text and compared with "true".
            Assert.Equal("true", (string)await HostFixture.SqlAsync("select negotiation from galmeliotransact_estimates where estimateid = @e", ("e", e.Estimate)));
            // The totals refresh updates the estimate itself; no other estimate is written.
            Assert.Equal(2L, await HostFixture.IdAsync("select count(*) from galmeliotransact_estimateitems where estimateid = @e", ("e", e.Estimate)));
            Assert.Equal(estimates, await HostFixture.IdAsync("select count(*) from galmeliotransact_estimates"));

            // A price the estimate has no line at is no line of it: nothing is saved.
            var other = await _host.PostAsync("/action/galmelio/transact/estimates/saveestimateitem", new { EstimateId = e.Estimate, EstimateItems = new object[] { new { SKU = e.Sku1, UnitPrice = 95, ExpectedPrice = 80 } } }, ok: false);
            Assert.Equal("Quotation Items Not Found", (string)other["Message"]);
            // The expected price set by the first save is still 90, so the refused call changed
            // nothing.
            Assert.Equal(90m, Convert.ToDecimal(await HostFixture.SqlAsync("select expectedprice from galmeliotransact_estimateitems where estimateid = @e and quantity = 2", ("e", e.Estimate))));

            // Id 999999999 is taken as an estimate that does not exist, and the empty item array
            // shows the lookup of the estimate fails first.
            var missing = await _host.PostAsync("/action/galmelio/transact/estimates/saveestimateitem", new { EstimateId = 999999999, EstimateItems = new object[0] }, ok: false);
            Assert.Equal("Record Not Found", (string)missing["Message"]);
            Assert.Equal("InternalServerError", (string)missing["Code"]);
        }

        /// <summary>
        /// Turns the test estimate into a sales order for a new customer with a credit limit below
        /// its total, and checks the note the save leaves.
        /// </summary>
        [Fact]
        public async Task SaveEstimateItem_notes_a_sales_order_over_its_customers_credit_limit()
        {
            var e = await EstimateAsync();
            // A fresh id serves as the organization, so no earlier contact details can change the
            // limit read.
            long organization = HostFixture.NewId();
            // Order type 1 is ensured with the same insert-if-absent pattern as type 7 in
            // EstimateAsync.
            await HostFixture.SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) select 1, 'Outward' where not exists (select 1 from galmeliotransact_ordertypes where ordertypeid = 1)");
            // A sales order (type 1) of 450 for a customer whose credit limit is 300.
            await HostFixture.SqlAsync("update galmeliotransact_estimates set estimatetypeid = 1, organizationid = @o where estimateid = @e", ("o", organization), ("e", e.Estimate));
            // The contact row is keyed by the organization id, which is how the limit of 300 is
            // tied to this order of 450.
            await HostFixture.SqlAsync("insert into galmeliotransact_contactdetails (contactid, creditlimit, createddate, tenantid) values (@o, 300, now(), 1)", ("o", organization));
            var saved = await _host.PostAsync("/action/galmelio/transact/estimates/saveestimateitem", new { EstimateId = e.Estimate, EstimateItems = new object[] { new { SKU = e.Sku1, UnitPrice = 100, ExpectedPrice = 90 } } });
            Assert.Equal("Item saved successfully", (string)saved["Message"]);
            // Only the start of the note is checked, since the text after the available limit is
            // not fixed here.
            Assert.StartsWith("Credit limit exceed, Available limit is 300", Convert.ToString(await HostFixture.SqlAsync("select notes from galmeliotransact_estimates where estimateid = @e", ("e", e.Estimate))));
        }

        [Fact]
        public async Task AdjustEstimateItem_removes_a_line_and_refuses_no_item()
        {
            var e = await EstimateAsync();
            // The gadget line is the one with quantity 1, chosen so that the widget line survives
            // for the invoiced case.
            long line = await HostFixture.IdAsync("select estimateitemid from galmeliotransact_estimateitems where estimateid = @e and quantity = 1", ("e", e.Estimate));
            await _host.PostAsync("/action/galmelio/transact/estimates/adjustestimateitem?estimateitemid=" + line);
            Assert.Equal(1L, await HostFixture.IdAsync("select count(*) from galmeliotransact_estimateitems where estimateid = @e", ("e", e.Estimate)));
            // Count 1 on the estimate alone could hide a wrong delete, so the removed line's id is
            // checked too.
            Assert.Equal(0L, await HostFixture.IdAsync("select count(*) from galmeliotransact_estimateitems where estimateitemid = @l", ("l", line)));
            // A line already invoiced is refused, and neither it nor its sub-item is removed.
            long invoiced = await HostFixture.IdAsync("select estimateitemid from galmeliotransact_estimateitems where estimateid = @e", ("e", e.Estimate));
            // An invoiced quantity of 1 is enough to make the line undeletable.
            await HostFixture.SqlAsync("update galmeliotransact_estimateitems set invoicedqty = 1 where estimateitemid = @l", ("l", invoiced));
            // A sub-item with parentid pointing at the invoiced line; the count of 2 afterwards
            // shows the child was not removed either.
            await HostFixture.SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, parentid, quantity, tenantid) values (@e, @i, @l, 2, 1)", ("e", e.Estimate), ("i", e.Gadget), ("l", invoiced));
            var refused = await _host.PostAsync("/action/galmelio/transact/estimates/adjustestimateitem?estimateitemid=" + invoiced, ok: false);
            Assert.Equal("Item has invoiced or delivered quantity and cannot be deleted.", (string)refused["Message"]);
            Assert.Equal(2L, await HostFixture.IdAsync("select count(*) from galmeliotransact_estimateitems where estimateid = @e", ("e", e.Estimate)));

            // Item id 0 is refused before any lookup, with its own message.
            var result = await _host.PostAsync("/action/galmelio/transact/estimates/adjustestimateitem?estimateitemid=0", ok: false);
            Assert.Equal("Invalid Item.", (string)result["Message"]);
        }

        /// <summary>
        /// Prints the test estimate through a small template and checks the header, the repeated
        /// item rows and the net total.
        /// </summary>
        [Fact]
        public async Task GetEstimateHtml_fills_the_template_with_the_estimate()
        {
            var e = await EstimateAsync();
            // The row with id "item-row" is the part repeated for each line; {{estimateno}} and
            // {{NetItemTotal}} are filled once from the estimate.
            long template = await HostFixture.IdAsync("insert into unibase_templates (templatename, templatetext, tenantid) values ('Quote', @t, 1) returning templateid",
                ("t", "<p>Quote {{estimateno}}</p><table><tr id=\"item-row\"><td>{{itemname}}</td></tr></table><p>Net {{NetItemTotal}}</p>"));
            var print = await _host.GetAsync($"/select/galmelio/transact/estimate/getestimatehtml?estimateid={e.Estimate}&templateid={template}");
            Assert.Equal("Html generated Successfully", (string)print["Message"]);
            // Estimate numbers start with "QT-", so the start of the filled template can be
            // checked without knowing the random part.
            Assert.StartsWith("<p>Quote QT-", (string)print["Result"]["PrintHTML"]);
            Assert.Contains("<td>Widget</td>", (string)print["Result"]["PrintHTML"]);
            Assert.Contains("<td>Gadget</td>", (string)print["Result"]["PrintHTML"]);
            // The net total of the lines: 2 x 100 and 1 x 250.
            Assert.Contains("<p>Net 450.00</p>", (string)print["Result"]["PrintHTML"]);
        }

        [Fact]
        public async Task GetEstimateHtml_gives_a_line_its_unit_price_less_one_units_discount()
        {
            // No lines are made, so the single discounted line below is the only row printed.
            var e = await EstimateAsync(lines: false);
            // 2 Widgets at 100 less 10 %: each unit 90.
            await HostFixture.SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, quantity, unitprice, discountpercent, discountvalue, rowtotal, rowdiscount, estimateitemindex, packs, discountgroupid, tenantid) values (@e, @i, 2, 100, 10, 0, 200, 20, 1, 0, 0, 1)",
                ("e", e.Estimate), ("i", e.Widget));
            long template = await HostFixture.IdAsync("insert into unibase_templates (templatename, templatetext, tenantid) values ('Quote', @t, 1) returning templateid",
                ("t", "<table><tr id=\"item-row\"><td>{{sku}}</td><td>{{unitpricewithdiscount}}</td></tr></table>"));
            var print = await _host.GetAsync($"/select/galmelio/transact/estimate/getestimatehtml?estimateid={e.Estimate}&templateid={template}");
            // Values are printed with two decimals, so 90 appears as 90.00.
            Assert.Contains($"<td>{e.Sku1}</td><td>90.00</td>", (string)print["Result"]["PrintHTML"]);
        }

        /// <summary>
        /// Posts the estimate form's item lines through the action provider, checks the saved lines
        /// and order types, then saves again and checks that an offer line is dropped.
        /// </summary>
        [Fact]
        public async Task EstimateItemsActionProvider_saves_the_form_lines_of_a_new_estimate()
        {
            var e = await EstimateAsync(lines: false);
            // EstimateItems is passed as a JSON string, not as an array: 3 widgets at 100 and 1
            // gadget at 250.
            string items = "[{\"ItemId\":" + e.Widget + ",\"Quantity\":3,\"UnitPrice\":100},{\"ItemId\":" + e.Gadget + ",\"Quantity\":1,\"UnitPrice\":250}]";
            // The parameters stand for the estimate form's own fields; address, contact, branch,
            // lob and stage ids are 0, and organization 100 matches EstimateAsync.
            var parameters = new Dictionary<string, object>
            {
                ["__IsNewEntity"] = true, ["estimateid"] = e.Estimate, ["installedappid"] = e.App, ["estimatetypeid"] = 7, ["shipfromaddressid"] = 0, ["shippingaddressid"] = 0,
                ["billingaddressid"] = 0, ["organizationid"] = 100, ["orgcontactid"] = 0, ["branchid"] = 0, ["lobid"] = 0, ["istaxinclusive"] = false, ["stageid"] = 0
            };
            // The first save where no order type is kept yet makes them, 1 onward (the other tests' types are put back after).
            string kept = "tc_ordertypes_" + HostFixture.NewId();
            // All order types are copied to a table with a unique name and then deleted, so the
            // save meets an empty table and creates its own types.
            await HostFixture.SqlAsync($"create table {kept} as select * from galmeliotransact_ordertypes; delete from galmeliotransact_ordertypes");
            // Declared outside the try, because it is asserted after the finally has put the order
            // types back.
            JToken result;
            try
            {
                // The form endpoint takes the estimate id as defaultPKValue and the lines through
                // RequestObj; user 103 is the caller for the form calls in this file.
                result = await _host.PostAsync("/form/Galmelio.Transact.Estimates.ActionProviders.EstimateItemsActionProvider", new
                {
                    defaultPKValue = e.Estimate,
                    requestObject = new { RequestObj = new { EstimateItems = items }, DocParameters = new[] { new { DocType = "galmeliotransact_estimates", Parameters = parameters } } }
                }, user: 103);
                // Types 1 and 11 are read as id:name pairs in id order, so both their ids and
                // their names are checked in one string.
                Assert.Equal("1:Outward,11:Calibration", (string)await HostFixture.SqlAsync("select string_agg(ordertypeid || ':' || ordertypename, ',' order by ordertypeid) from galmeliotransact_ordertypes where ordertypeid in (1, 11)"));
            }
            finally
            {
                // Runs even when the post or assertion fails, so the saved types are always put
                // back and the copy table dropped.
                await HostFixture.SqlAsync($"delete from galmeliotransact_ordertypes; insert into galmeliotransact_ordertypes select * from {kept}; drop table {kept}");
            }
            Assert.Equal("success", (string)result["Message"]);
            // The widget line now has quantity 3 from the posted JSON, not the 2 of EstimateAsync,
            // since no lines were made here.
            Assert.Equal(3m, Convert.ToDecimal(await HostFixture.SqlAsync("select quantity from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Widget))));
            Assert.Equal(250m, Convert.ToDecimal(await HostFixture.SqlAsync("select unitprice from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Gadget))));
            // The stage id posted was 0, and the estimate ends in the kind 1 stage.
            Assert.Equal(1, await StageKindAsync(e.Estimate));

            // Saved again with a half-price offer line that no offer of the customer gives any more: the save takes the line off.
            await HostFixture.SqlAsync("insert into galmeliotransact_estimateitems (estimateid, itemid, quantity, unitprice, discountpercent, rowtotal, rowdiscount, packs, discountgroupid, isfoc, tenantid) values (@e, @i, 1, 200, 50, 200, 100, 0, 0, true, 1)", ("e", e.Estimate), ("i", e.Gadget));
            // The second post is an update of the existing estimate, not a new entity.
            parameters["__IsNewEntity"] = false;
            // RequestObj is empty this time, so no lines are posted; the free line can only be
            // removed by the save itself.
            var again = await _host.PostAsync("/form/Galmelio.Transact.Estimates.ActionProviders.EstimateItemsActionProvider", new
            {
                defaultPKValue = e.Estimate,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliotransact_estimates", Parameters = parameters } } }
            }, user: 103, ok: false);
            Assert.Equal("success", (string)again["Message"]);
            // No isfoc line is left, because the customer has no offer that gives one.
            Assert.Equal(0L, await HostFixture.SqlAsync("select count(*) from galmeliotransact_estimateitems where estimateid = @e and isfoc", ("e", e.Estimate)));
        }

        /// <summary>
        /// Follows estimate to stage to stage status and returns its refstatusid, the stage kind
        /// that StageStatusAsync was given when the stage was made.
        /// </summary>
        private static async Task<int> StageKindAsync(long estimate)
        {
            return Convert.ToInt32(await HostFixture.SqlAsync("select ss.refstatusid from galmeliotransact_estimates e join unibase_stages s on s.stageid = e.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where e.estimateid = @e", ("e", estimate)));
        }

        /// <summary>
        /// Confirms one estimate, then accepts a second by number and voids it, checking the stage
        /// kind after each step.
        /// </summary>
        [Fact]
        public async Task ConfirmEstimate_ConfirmOrRejectEstimate_and_VoidEstimate_move_the_estimate_between_stages()
        {
            var e = await EstimateAsync();
            // Each estimate starts in its draft stage, so confirming it moves it to negotiation.
            var confirmed = await _host.PostAsync("/action/galmelio/transact/estimates/confirmestimate?estimateid=" + e.Estimate);
            Assert.Equal("Ok", (string)confirmed["Status"]);
            Assert.Equal("Moved to Negotiation", (string)confirmed["Message"]);

            var other = await EstimateAsync();
            // The number is read from the database, because confirm-or-reject finds the estimate
            // by number, not by id.
            string number = (string)await HostFixture.SqlAsync("select estimateno from galmeliotransact_estimates where estimateid = @e", ("e", other.Estimate));
            // boolvalue=1 accepts the estimate; the result must be the same estimate and its stage
            // of kind 5.
            var accepted = await _host.PostAsync($"/action/galmelio/transact/estimates/confirmorrejectestimate?estimateno={number}&boolvalue=1");
            Assert.Equal(other.Estimate, (long)accepted["Result"]["EstimateId"]);
            Assert.Equal(5, await StageKindAsync(other.Estimate));

            // Voiding the accepted estimate moves it to the stage of kind 7, named Void in
            // EstimateAsync.
            await _host.PostAsync("/action/galmelio/transact/estimates/voidestimate?estimateid=" + other.Estimate);
            Assert.Equal(7, await StageKindAsync(other.Estimate));
        }

        /// <summary>
        /// Sets one estimate's expiry date a day past and another a day ahead, runs the expiry job
        /// for type 7, and checks that only the past one moves.
        /// </summary>
        [Fact]
        public async Task UpdateEstimtesStageToExpired_moves_estimates_past_their_expiry_to_the_expired_stage()
        {
            var past = await EstimateAsync();
            var current = await EstimateAsync();
            // Only expirydate is set; the valid and due dates from EstimateAsync stay 30 days
            // ahead.
            await HostFixture.SqlAsync("update galmeliotransact_estimates set expirydate = now() - interval '1 day' where estimateid = @e", ("e", past.Estimate));
            await HostFixture.SqlAsync("update galmeliotransact_estimates set expirydate = now() + interval '1 day' where estimateid = @e", ("e", current.Estimate));
            // The job takes the expired stage (kind 8) of the first installed sales estimate app, which may be one with no stages.
            long expired = await HostFixture.IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) select min(installedappid), 'Expired', @s, 10, 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate' returning stageid",
                ("s", await HostFixture.StageStatusAsync(8)));
            try
            {
                // The job is run for estimate type 7, the type EstimateAsync gives every test
                // estimate.
                var result = await _host.PostAsync("/action/galmelio/transact/estimates/updateestimtesstagetoexpired?estimatetypeid=7");
                Assert.Equal("Stage Updated Successfully", (string)result["Message"]);
                Assert.Equal(8, await StageKindAsync(past.Estimate));
                // The estimate whose expiry is still ahead stays in its draft stage, kind 1.
                Assert.Equal(1, await StageKindAsync(current.Estimate));
            }
            finally
            {
                // The extra stage is deleted even on failure, so no later test sees two expired
                // stages for that app.
                await HostFixture.SqlAsync("delete from unibase_stages where stageid = @s", ("s", expired));
            }
        }

        /// <summary>
        /// Copies an estimate through its form and checks the new number, the copied lines, the
        /// stage of the copy and the error for a missing estimate.
        /// </summary>
        [Fact]
        public async Task DuplicateEstimate_creates_a_numbered_copy_with_the_same_lines_through_the_estimate_form()
        {
            var e = await EstimateAsync();
            // The prefix is unique per run, so the new series starts at 0001 and the copy's number
            // can be predicted.
            string prefix = "QD-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "-";
            long series = await HostFixture.IdAsync("insert into unibase_series (seriesname, prefix, tenantid) values ('Quote copies', @p, 1) returning seriesid", ("p", prefix));
            // The series is set on the estimate, which is where the copy's number comes from.
            await HostFixture.SqlAsync("update galmeliotransact_estimates set seriesid = @s where estimateid = @e", ("s", series), ("e", e.Estimate));
            // The sales estimate form of the test's app, with the estimate form's lines action as its action.
            const string form = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate_CreateForm";
            // The form's name, table and key tie it to estimates; forminstalledappid then ties it
            // to this test's app.
            await HostFixture.AddFormAsync(form, "galmeliotransact_estimates", "estimateid");
            await HostFixture.SqlAsync("update unibase_forms set forminstalledappid = @a where uniquename = @u", ("a", e.App), ("u", form));
            // The form's EstimateItems action is the provider that saves the copied lines.
            await HostFixture.AddFormActionAsync(form, "EstimateItems", "Galmelio.Transact.Providers.ActionProviders.Estimates.EstimateItemsActionProvider");

            var result = await _host.PostAsync("/action/galmelio/transact/estimate/duplicateestimate?estimateid=" + e.Estimate);
            Assert.Equal("Duplicate Estimate Created Successfully", (string)result["Message"]);
            long copy = (long)result["Result"]["EstimateId"];
            Assert.NotEqual(e.Estimate, copy);
            // The first number of the new series: prefix then four digits, 0001.
            Assert.Equal(prefix + "0001", (string)result["Result"]["EstimateNo"]);
            // The copy keeps organization 100 and type 7; the query finds no row unless both hold.
            Assert.Equal(100L, await HostFixture.IdAsync("select organizationid from galmeliotransact_estimates where estimateid = @e and estimatetypeid = 7", ("e", copy)));
            // Builds a query that lists the lines as itemid x quantity @ unit price in item order,
            // for example the widget line as its id followed by x2@100.
            string Lines(long estimate) => "select string_agg(itemid || 'x' || quantity::int || '@' || unitprice::int, ',' order by itemid) from galmeliotransact_estimateitems where estimateid = " + estimate;
            string expected = $"{e.Widget}x2@100,{e.Gadget}x1@250";
            Assert.Equal(expected, (string)await HostFixture.SqlAsync(Lines(copy)));
            // The original's lines are unchanged, so duplicating does not move or alter them.
            Assert.Equal(expected, (string)await HostFixture.SqlAsync(Lines(e.Estimate)));
            // The copy starts in the draft stage, kind 1, not in the stage of the original.
            Assert.Equal(1, await StageKindAsync(copy));

            // Id 0 finds no estimate and gives its own message.
            var missing = await _host.PostAsync("/action/galmelio/transact/estimate/duplicateestimate?estimateid=0", ok: false);
            Assert.Equal("Estimate not Found", (string)missing["Message"]);
        }

        /// <summary>
        /// Sets up an app, lob, branch, series and lead, then checks that the lead details endpoint
        /// fills a new estimate from them.
        /// </summary>
        [Fact]
        public async Task GetLeadDetails_gives_a_new_estimate_the_app_line_of_business_series_and_lead_address()
        {
            // AppAsync returns the installed app id for the sales estimate app, which the series
            // settings below point at.
            long app = await HostFixture.AppAsync("Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate", "galmeliotransact_estimates");
            long lob = await HostFixture.IdAsync("insert into galmeliocmn_lobs (lobname) values ('Projects') returning lobid");
            long branch = HostFixture.NewId();
            long series = await HostFixture.IdAsync("insert into unibase_series (seriesname, prefix, installedappid, tenantid) values ('Project Quotes', 'PQ-', @a, 1) returning seriesid", ("a", app));
            // The series setting ties the lob, branch and app to the series; appisactive is 1 so
            // it can be chosen.
            await HostFixture.SqlAsync("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, installedappid, appisactive, tenantid) values (@l, @b, @s, @a, 1, 1)", ("l", lob), ("b", branch), ("s", series), ("a", app));
            // The lead is in the same branch as the series setting; its address name is what the
            // estimate should receive.
            long lead = await HostFixture.IdAsync("insert into galmeliocrm_leads (organizationname, addressname1, branchid, contactid, statusid, tenantid) values ('Lead Co', 'Lead Office', @b, 0, 1, 1) returning leadid", ("b", branch));

            // Lob, order type 7 and branch are the keys the endpoint is given to find the series
            // setting.
            var details = await _host.GetAsync($"/select/galmelio/transact/estimates/getleaddetails?leadid={lead}&lobid={lob}&ordertypeid=7&branchid={branch}");
            // A successful call returns an empty message rather than a text.
            Assert.Equal("", (string)details["Message"]);
            var estimate = details["Result"];
            Assert.Equal(app, (long)estimate["InstalledAppId"]);
            Assert.Equal(branch, (long)estimate["BranchId"]);
            Assert.Equal("Projects", (string)estimate["LobName"]);
            Assert.Equal(series, (long)estimate["SeriesId"]);
            Assert.Equal("Project Quotes", (string)estimate["SeriesName"]);
            Assert.Equal("Lead Office", (string)estimate["AddressName1"]);
        }

        /// <summary>
        /// Posts new unit prices for both lines, checks the returned estimate and the saved rows,
        /// then sends a line without a key.
        /// </summary>
        [Fact]
        public async Task ManagePrice_saves_the_new_line_prices_and_totals_and_gives_back_the_estimate()
        {
            var e = await EstimateAsync();
            // Packs are set equal to quantity on both lines before the price change.
            await HostFixture.SqlAsync("update galmeliotransact_estimateitems set packs = quantity where estimateid = @e", ("e", e.Estimate));
            long widget = await HostFixture.IdAsync("select estimateitemid from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Widget));
            long gadget = await HostFixture.IdAsync("select estimateitemid from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Gadget));
            // The total of 460 is 2 x 110 = 220 plus 1 x 240 = 240, passed as given with no tax.
            var result = await _host.PostAsync("/action/galmelio/transact/estimates/manageprice", new
            {
                EstimateId = e.Estimate, TotalAmount = 460, TaxAmount = 0,
                EstimateItems = new object[] { new { EstimateItemId = widget, Quantity = 2, UnitPrice = 110 }, new { EstimateItemId = gadget, Quantity = 1, UnitPrice = 240 } }
            });
            Assert.Equal("Quotation Updated successfully", (string)result["Message"]);
            Assert.Equal(e.Estimate, (long)result["Result"]["EstimateId"]);
            Assert.Equal(460m, (decimal)result["Result"]["TotalAmount"]);
            // Unit price and row total are read as text, so they show the column's four decimal
            // places.
            Assert.Equal("110.0000 220.0000", (string)await HostFixture.SqlAsync("select unitprice || ' ' || rowtotal from galmeliotransact_estimateitems where estimateitemid = @i", ("i", widget)));
            Assert.Equal("240.0000 240.0000", (string)await HostFixture.SqlAsync("select unitprice || ' ' || rowtotal from galmeliotransact_estimateitems where estimateitemid = @i", ("i", gadget)));
            // A line that is not on the estimate (a new one, without key) is refused.
            var refused = await _host.PostAsync("/action/galmelio/transact/estimates/manageprice", new { EstimateId = e.Estimate, TotalAmount = 460, TaxAmount = 0, EstimateItems = new object[] { new { EstimateItemId = 0, Quantity = 1, UnitPrice = 50 } } }, ok: false);
            Assert.Equal("Eror in Items.", (string)refused["Message"]);
        }

        /// <summary>
        /// Imports estimate lines from rows keyed by estimate number and SKU, checking a plain
        /// line, a line split into packs and pieces, and an unknown number.
        /// </summary>
        [Fact]
        public async Task EstimateItemsPortabilityActionProvider_imports_a_line_by_estimate_number_and_sku()
        {
            var e = await EstimateAsync(lines: false);
            // One unit a pack, so the first import has no pack arithmetic.
            await HostFixture.SqlAsync("update galmeliotransact_items set packcount = 1, packsize = 1 where itemid = @i", ("i", e.Widget));
            // The estimate's lob is set to the widget product's lob, so it matches the item being
            // imported.
            await HostFixture.SqlAsync("update galmeliotransact_estimates set lobid = (select p.lobid from galmeliotransact_items i join galmeliotransact_products p on p.productid = i.productid where i.itemid = @i) where estimateid = @e", ("i", e.Widget), ("e", e.Estimate));
            string number = (string)await HostFixture.SqlAsync("select estimateno from galmeliotransact_estimates where estimateid = @e", ("e", e.Estimate));
            const string provider = "/form/Galmelio.Transact.Estimates.ActionProviders.EstimateItemsPortabilityActionProvider";

            // Quantity and price come as strings, as an import row gives them; 3 x 120 makes row
            // total 360.
            var result = await _host.PostAsync(provider, new { defaultPKValue = 0, requestObject = new { RequestObj = new { estimateid_estimateno = number, itemid_sku = e.Sku1, quantity = "3", unitprice = "120" }, DocParameters = new object[0] } }, user: 103);
            Assert.Equal("success", (string)result["Message"]);
            // The provider returns the estimate it found by number as PkValue, though
            // defaultPKValue was 0.
            Assert.Equal(e.Estimate, (long)result["Result"]["PkValue"]);
            Assert.Equal("3.0000 120.0000 360.0000", (string)await HostFixture.SqlAsync("select quantity || ' ' || unitprice || ' ' || rowtotal from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Widget)));

            // Packs of 10 x 6: 150 is 2 whole packs and 30 units left, 5 pieces.
            await HostFixture.SqlAsync("update galmeliotransact_items set packcount = 10, packsize = 6 where itemid = @i", ("i", e.Gadget));
            // For the numbers below to hold, a whole pack is 10 x 6 = 60 units: 150 - 2 x 60 = 30,
            // and 30 / 6 = 5 pieces.
            Assert.Equal("success", (string)(await _host.PostAsync(provider, new { defaultPKValue = 0, requestObject = new { RequestObj = new { estimateid_estimateno = number, itemid_sku = e.Sku2, quantity = "150", unitprice = "5" }, DocParameters = new object[0] } }, user: 103))["Message"]);
            Assert.Equal("150.0000 2 5", (string)await HostFixture.SqlAsync("select quantity || ' ' || packs || ' ' || pieces from galmeliotransact_estimateitems where estimateid = @e and itemid = @i", ("e", e.Estimate), ("i", e.Gadget)));

            // A fresh Guid as number matches no estimate.
            var unknown = await _host.PostAsync(provider, new { defaultPKValue = 0, requestObject = new { RequestObj = new { estimateid_estimateno = "NO-" + Guid.NewGuid().ToString("N"), itemid_sku = e.Sku1, quantity = "1" }, DocParameters = new object[0] } }, user: 103, ok: false);
            Assert.StartsWith("Estimate with EstimateNo", (string)unknown["Message"]);
        }

        /// <summary>
        /// Runs the confirm-order pre action for an estimate and checks the saved sales order, its
        /// number and the lines handed to the form.
        /// </summary>
        [Fact]
        public async Task ConfirmOrderPreActionProvider_saves_a_numbered_sales_order_from_the_estimate_and_hands_its_lines_to_the_form()
        {
            var e = await EstimateAsync();
            long lob = await HostFixture.IdAsync("insert into galmeliocmn_lobs (lobname) values ('Orders') returning lobid");
            long branch = HostFixture.NewId();
            // The estimate gets a new lob and a fresh branch, so only the series setting made
            // below matches it.
            await HostFixture.SqlAsync("update galmeliotransact_estimates set lobid = @l, branchid = @b where estimateid = @e", ("l", lob), ("b", branch), ("e", e.Estimate));
            long app = await HostFixture.AppAsync("Galmelio_Extension_Transact_SalesOrder_App_SalesOrder", "galmeliotransact_orders");
            // The order series of the estimate's line of business and branch in the sales order app.
            string prefix = "SE-" + lob + "-";
            long series = await HostFixture.IdAsync("insert into unibase_series (seriesname, prefix, installedappid, tenantid) values ('Orders from quotes', @p, @a, 1) returning seriesid", ("p", prefix), ("a", app));
            // The setting ties this lob and branch to the order series in the sales order app.
            await HostFixture.SqlAsync("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, installedappid, appisactive, tenantid) values (@l, @b, @s, @a, 1, 1)", ("l", lob), ("b", branch), ("s", series), ("a", app));

            var result = await _host.PostAsync("/form/Galmelio.Transact.Estimates.ActionProviders.ConfirmOrderPreActionProvider", new
            {
                defaultPKValue = 0, requestObject = new { refestimateid = e.Estimate.ToString(), expecteddeliverydate = "2026-12-20" }
            }, user: 103);
            Assert.Equal("Sucess", (string)result["Message"]);
            var form = result["Result"]["Obj"];
            // The new series starts at 0001, so the order number is the prefix followed by 0001.
            Assert.Equal(prefix + "0001", (string)form["orderno"]);
            long order = (long)form["orderid"];
            // One string checks the number, series, source estimate, order type 1 and lob of the
            // saved order together.
            Assert.Equal($"{prefix}0001 {series} {e.Estimate} 1 {lob}", (string)await HostFixture.SqlAsync("select orderno || ' ' || seriesid || ' ' || refestimateid || ' ' || ordertypeid || ' ' || lobid from galmeliotransact_orders where orderid = @o", ("o", order)));
            // OrderItems is a JSON string in the form object, so it is parsed before its lines are
            // read.
            var lines = JArray.Parse((string)form["OrderItems"]);
            Assert.Equal(2, lines.Count);
            // Every line already carries the id of the saved order.
            Assert.All(lines, l => Assert.Equal(order, (long)l["OrderId"]));
            Assert.Contains(lines, l => (string)l["SKU"] == e.Sku1 && (decimal)l["Quantity"] == 2 && (decimal)l["UnitPrice"] == 100);
            Assert.Contains(lines, l => (string)l["SKU"] == e.Sku2 && (decimal)l["Quantity"] == 1 && (decimal)l["UnitPrice"] == 250);
        }
    }
}
