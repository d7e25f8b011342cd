/*
 * Runs order-side actions and selects of the host. These are the order description action, the
 * payment gateway transaction lookup and status update, the app permission lookup and the purchase
 * plan calculations. Each test keys its seeded rows with a fresh GUID, unique app names or a
 * random estimate id, so its queries match only its own rows in the shared database. Results are
 * read from the JSON envelope the host returns, or straight from the tables with HostFixture's SQL
 * helpers.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>009_GalmelioTransactOrders providers through the host.</summary>
    [Collection("host")]
    public class OrdersTests
    {
        /// <summary>
        /// The host fixture shared by the "host" collection.
        /// </summary>
        private readonly HostFixture _host;

        public OrdersTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Posts the description action for order 5. The version guid in the order's DocParameters
        /// is stored as the comment's refguid, so each test's guid keeps its comments apart from
        /// the others.
        /// </summary>
        private Task<Newtonsoft.Json.Linq.JToken> DescribeAsync(string guid, string description) =>
            _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_OrderDescription", new
            {
                defaultPKValue = 5,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_orders", Parameters = new { versionguid = guid } } },
                    RequestObj = new { description, orderid = 5 }
                }
            });

        [Fact]
        public async Task OrderDescription_saves_a_new_description_as_a_comment_once()
        {
            var guid = Guid.NewGuid().ToString();
            await DescribeAsync(guid, "Deliver before noon");
            // The description becomes the comment's subject, and the order id 5 from RequestObj
            // its refid.
            Assert.Equal("Deliver before noon", (string)await HostFixture.SqlAsync("select commentsubject from unibase_comments where refguid = @g", ("g", guid)));
            Assert.Equal(5L, await HostFixture.IdAsync("select refid from unibase_comments where refguid = @g", ("g", guid)));

            // The same description again adds no comment; a changed one does.
            await DescribeAsync(guid, "Deliver before noon");
            Assert.Equal(1L, await HostFixture.IdAsync("select count(*) from unibase_comments where refguid = @g", ("g", guid)));
            await DescribeAsync(guid, "Deliver after noon");
            // Two comments, not three: the repeated text added none, and only the changed text
            // added a second.
            Assert.Equal(2L, await HostFixture.IdAsync("select count(*) from unibase_comments where refguid = @g", ("g", guid)));
        }

        [Fact]
        public async Task GetPaymentGatewayTransactionByRefTransactionId_gives_the_transaction_of_that_reference()
        {
            var reference = Guid.NewGuid().ToString();
            // The fresh GUID is the ref_transactionid, so the lookup by reference can find only
            // this row.
            await HostFixture.SqlAsync("insert into galmeliotransact_paymentgatewaytransaction (refid, ref_transactionid, totalorderamount, orderstatus, tenantid) values (42, @r, 1250.50, 'PENDING', 1)", ("r", reference));

            var found = await _host.GetAsync("/select/galmelio/transact/orders/getpaymentgatewaytransactionbyreftransactionid?reftransactionid=" + reference);
            Assert.Equal(42L, (long)found["Result"]["RefId"]);
            // The amount has to keep its two decimals through the JSON envelope.
            Assert.Equal(1250.50m, (decimal)found["Result"]["TotalOrderAmount"]);
        }

        [Fact]
        public async Task UpdatePaymentTransactionStatus_reports_an_unknown_reference()
        {
            var reference = Guid.NewGuid().ToString();
            // The call is made with ok: false because the action is expected to fail for a
            // reference that no transaction row carries.
            var result = await _host.PostAsync("/action/galmelio/transact/orders/updatepaymenttransactionstatus?refid=" + reference, ok: false);
            Assert.Equal("PaymentGateWayTransaction Not Found For " + reference, (string)result["Message"]);
        }

        [Fact]
        public async Task GetPermissions_reports_the_app_settings_it_has_and_the_create_permissions_found_by_system_name()
        {
            var name = Guid.NewGuid().ToString("N");
            // The two apps get unique names. The settings are attached to the first app and the
            // create-DC permission to the second.
            long app = await HostFixture.IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "orders_" + name));
            long other = await HostFixture.IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "dc_" + name));
            await HostFixture.SqlAsync("insert into unibase_apppermissions (installedappid, permissionname, settingname, tenantid) values (@a, 'Edit Price', 'Edit Price', 1)", ("a", app));
            // Any earlier row with this system name is removed, so the lookup can only find the
            // one inserted next, which belongs to the other app.
            await HostFixture.SqlAsync("delete from unibase_apppermissions where systemname = 'Galmelio_Extension_Transact_DC_RoleSetting_CreateDC'");
            await HostFixture.SqlAsync("insert into unibase_apppermissions (installedappid, permissionname, settingname, systemname, tenantid) values (@a, 'Create DC', 'Create DC', 'Galmelio_Extension_Transact_DC_RoleSetting_CreateDC', 1)", ("a", other));

            var found = await _host.GetAsync("/select/galmelio/transact/orders/getpermissions?installedappid=" + app);
            // The create-DC permission is found by its system name in another app; the app's own
            // settings by name; settings the app lacks are left out. User 7 is no administrator.
            Assert.Equal("None", (string)found["Result"]["CreateDC"]);
            Assert.Equal("None", (string)found["Result"]["EditPrice"]);
            // The app has no setting for ShowExchangeDC, so that key is expected to be null.
            Assert.Null(found["Result"]["ShowExchangeDC"]);
        }

        [Fact]
        public async Task GetPurchasePlanCalculations_gives_the_rows_of_the_item_tenant_and_branch()
        {
            // A random estimate id in a six-digit range keeps these rows apart from those of other
            // runs.
            long estimate = new Random().Next(100000, 900000);
            // Three rows differ from the query's filters in one field each. The second has branch
            // 3 and the third has item 12, so only the first matches all four filters.
            await HostFixture.SqlAsync("insert into galmeliotransact_purchaseplancalculations (estimateid, itemid, tenant_id, branch_id, itemname) values (@e, 11, 1, 2, 'Bolt'), (@e, 11, 1, 3, 'Bolt at 3'), (@e, 12, 1, 2, 'Nut')", ("e", estimate));

            // The attribute names no package or module: the method is served at its manager's (galmelio, orders).
            var found = await _host.GetAsync($"/select/galmelio/transact/orders/getpurchaseplancalculations?estimateid={estimate}&itemid=11&tenant_id=1&branch_id=2");
            // Result is an array here, unlike the single objects the other selects return.
            var rows = (Newtonsoft.Json.Linq.JArray)found["Result"];
            Assert.Single(rows);
            Assert.Equal("Bolt", (string)rows[0]["ItemName"]);
        }
    }
}
