using System;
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
            long app = Convert.ToInt64(await HostFixture.SqlAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_DC_App_DC' limit 1"));
            await HostFixture.SqlAsync("delete from galmeliotransact_dctypeflows where installedappid = @a", ("a", app));
            await HostFixture.SqlAsync("insert into galmeliotransact_dctypeflows (dctypeid, installedappid, flowactionid, actiontype, statusid, tenantid) values (1, @a, 1, 1, 1, 1)", ("a", app));

            var resp = await _host.PostAsync("/action/galmelio/transact/dc/schedulersaveinvoice?fromdate=2026-01-01&todate=2026-12-31");

            Assert.Equal("0 Auto Invoice Completed", (string)resp["Message"]);
            Assert.Empty((JArray)resp["Result"]);
        }
    }
}
