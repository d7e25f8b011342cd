using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>021_GalmelioTransactInventory through the host.</summary>
    [Collection("host")]
    public class InventoryTests
    {
        private readonly HostFixture _host;

        public InventoryTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task SchedulerSaveInvoice_invoices_no_challan_type_whose_flow_is_not_the_scheduled_one()
        {
            await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, statusid, tenantid) select 'Galmelio_Extension_Transact_DC_App_DC', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_DC_App_DC')");
            long app = await HostFixture.IdAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_DC_App_DC' limit 1");
            await HostFixture.SqlAsync("delete from galmeliotransact_dctypeflows where installedappid = @a", ("a", app));
            await HostFixture.SqlAsync("insert into galmeliotransact_dctypeflows (dctypeid, installedappid, flowactionid, actiontype, statusid, tenantid) values (1, @a, 1, 1, 1, 1)", ("a", app));

            var resp = await _host.PostAsync("/action/galmelio/transact/dc/schedulersaveinvoice?fromdate=2026-01-01&todate=2026-12-31");

            Assert.Equal("0 Auto Invoice Completed", (string)resp["Message"]);
            Assert.Empty((JArray)resp["Result"]);
        }

        [Fact]
        public async Task GetItemGroup_gives_the_group_of_the_id()
        {
            long first = await HostFixture.IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tenantid) values ('Spares', 1) returning itemgroupid");
            long second = await HostFixture.IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tenantid) values ('Tyres', 1) returning itemgroupid");

            var resp = await _host.GetAsync($"/select/galmelio/transact/items/getitemgroup?itemgroupid={second}");

            Assert.Equal(second, (long)resp["Result"]["ItemGroupId"]);
            Assert.Equal("Tyres", (string)resp["Result"]["ItemGroupName"]);
        }

        [Fact]
        public async Task UpdateIsReconcil_marks_only_that_detail_line_as_reconciled_by_the_user()
        {
            long item = await HostFixture.IdAsync("insert into galmeliotransact_items (itemname) values ('Reconciled item') returning itemid");
            long rec = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecs (tenantid) values (1) returning itemrecid");
            long line = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, createdby) values (@r, @i, 5, 4, 7) returning itemrecdetailid", ("r", rec), ("i", item));
            long other = await HostFixture.IdAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, phylqty, createdby) values (@r, @i, 3, 3, 7) returning itemrecdetailid", ("r", rec), ("i", item));

            var resp = await _host.PostAsync($"/action/galmelio/transact/itemrecon/updateisreconcil?ItemRecDetailId={line}");
            Assert.Equal("Reconciled", (string)resp["Message"]);

            var details = (JArray)(await _host.GetAsync($"/select/galmelio/transact/items/GetItemRecDetails?itemrecid={rec}&itemid=0"))["Result"];
            Assert.Equal(2, details.Count);
            Assert.True((bool)details.Single(d => (long)d["ItemRecDetailId"] == line)["IsReconcil"]);
            Assert.False((bool)details.Single(d => (long)d["ItemRecDetailId"] == other)["IsReconcil"]);
            Assert.Equal(7L, await HostFixture.IdAsync("select lastupdatedby from galmeliotransact_itemsrecsdetails where itemrecdetailid = @l", ("l", line)));
        }
        [Fact]
        public async Task ChangeItemsStage_moves_the_sales_order_record_to_the_POS_SALE_stage_of_its_app()
        {
            await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, appid, tablename, primarykeycolumn, statusid, tenantid) select 'salesorder', 9100, 'galmeliotransact_orders', 'orderid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'salesorder')");
            long appId = await HostFixture.IdAsync("select appid from unibase_installedapps where uniquename = 'salesorder' limit 1");
            long stage = await HostFixture.IdAsync("insert into unibase_stages (appid, uniquename, stagename, tenantid) values (@a, 'POS_SALE', 'POS Sale', 1) returning stageid", ("a", appId));
            await HostFixture.SqlAsync("insert into galmeliotransact_orders (orderid, stageid) values (822, null) on conflict (orderid) do update set stageid = null");

            var resp = await _host.PostAsync("/action/galmelio/transact/items/itemsstage");

            Assert.NotEqual("Error", (string)resp["Status"]);
            Assert.Equal(stage, await HostFixture.IdAsync("select stageid from galmeliotransact_orders where orderid = 822"));
        }
    }
}
