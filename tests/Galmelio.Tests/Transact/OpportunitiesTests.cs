using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Opportunities.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>026's OpportunityManager as the entry points that resolve it reach it through the host.</summary>
    [Collection("host")]
    public class OpportunitiesTests
    {
        private readonly HostFixture _host;

        public OpportunitiesTests(HostFixture host) { _host = host; }

        private static async Task<long> IdAsync(string sql, params (string, object)[] parameters) =>
            Convert.ToInt64(await HostFixture.SqlAsync(sql, parameters));

        [Fact]
        public async Task GetEBsDetailsByOrderId_gives_the_end_buyers_of_the_order_opportunity()
        {
            var n = Guid.NewGuid().ToString("N").Substring(0, 10);
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Lubes', 1) returning lobid");
            long status = await IdAsync("insert into unibase_stagestatus (refstatusid, stagestatusname) values (1, 'Open') returning stagestatusid");
            long stage = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Open', @s, 1) returning stageid", ("s", status));
            long series = await IdAsync("insert into unibase_series (seriesname, tenantid) values ('SO', 1) returning seriesid");
            long type = await IdAsync("insert into galmeliotransact_ordertypes (ordertypename) values ('Sales') returning ordertypeid");
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Kiran Motors', 1) returning contactid");
            long address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, tenantid) values (@c, 'Main road', 1) returning contactaddressid", ("c", org));
            long opportunity = await IdAsync("insert into galmeliotransact_opportunities (opportunityno, lobid, stageid, organizationid, tenantid) values (@no, @l, @s, @o, 1) returning opportunityid",
                ("no", "OP-" + n), ("l", lob), ("s", stage), ("o", org));
            long order = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, seriesid, lobid, salespersonid, stageid, organizationid, shippingaddressid, shipfromaddressid, billingaddressid, billfromaddressid, refopportunityid, totalamount, taxamount, discountamount, scrapdiscountamount, tenantid) "
                + "values (@no, @t, @se, @l, @o, @s, @o, @a, @a, @a, @a, @op, 100, 18, 0, 0, 1) returning orderid",
                ("no", "SO-" + n), ("t", type), ("se", series), ("l", lob), ("o", org), ("s", stage), ("a", address), ("op", opportunity));
            // The EB rows of an opportunity carry its id in their orderid column.
            await HostFixture.SqlAsync("insert into galmeliotransact_eb (orderid, ebcontactid, volume, notes, tenantid) values (@op, -1, 120, @m, 1)", ("op", opportunity), ("m", "eb-" + n));

            var found = await _host.GetAsync("/select/galmelio/transact/invoices/getebsdetailsbyorderid?orderid=" + order);

            var ebs = found["Result"].Where(e => (string)e["Notes"] == "eb-" + n).ToList();
            Assert.Single(ebs);
            Assert.Equal("NA", (string)ebs[0]["EBName"]);
            Assert.Equal(120m, (decimal)ebs[0]["Volume"]);
        }

        [Fact]
        public async Task SaveOpportunity_from_mobile_saves_its_lines_and_totals_them_and_a_deleted_line_drops_out()
        {
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Lubes', 1) returning lobid");
            long stage = await IdAsync("insert into unibase_stages (stagename, tenantid) values ('Open', 1) returning stageid");
            long oil = await IdAsync("insert into galmeliotransact_items (itemname, sku) values ('Engine oil', 'EO-1') returning itemid");
            long grease = await IdAsync("insert into galmeliotransact_items (itemname, sku) values ('Grease', 'GR-1') returning itemid");
            var manager = DependencyConfig.Resolve<IOpportunityManager>();
            var request = new ActionRequest { Identity = new AppIdentity { UserId = 7, TenantId = 1 } };

            var saved = await manager.SaveOpportunityAsync(request, new Galmelio.Transact.Opportunities.Requests.Opportunity
            {
                OpportunityNo = "OP-" + Guid.NewGuid().ToString("N").Substring(0, 8), LobId = lob, StageId = stage, OpportunityDate = DateTime.Today,
                OpportunityItems = new List<Galmelio.Transact.Opportunities.Requests.OpportunityItem>
                {
                    new() { ItemId = oil, Quantity = 2, UnitPrice = 50, RowTotal = 100, TaxTotal = 18 },
                    new() { ItemId = grease, Quantity = 1, UnitPrice = 40, RowTotal = 40, TaxTotal = 7.2m, RowDiscount = 4 }
                }
            }, true);

            Assert.Equal(ResponseStatus.Success, saved.Status);
            long id = Convert.ToInt64(saved.PkValue);
            var opportunity = await manager.GetOpportunityAsync(new SelectRequest(request.Identity), id);
            Assert.Equal(140m, opportunity.Result.TotalAmount);
            Assert.Equal(25.2m, opportunity.Result.TaxAmount);
            Assert.Equal(4m, opportunity.Result.DiscountAmount);

            var line = await manager.GetOpportunityItembyOpportunityandItemAsync(new SelectRequest(request.Identity), id, grease);
            var deleted = await manager.DeleteopportunityItemAsync(request, line.Result.OpportunityItemId);
            Assert.Equal("Grease", deleted.Result.ItemName);
            var lines = await manager.GetOpportunityItemsAsync(new SelectRequest(request.Identity), id);
            Assert.Equal(oil, Assert.Single(lines.Result).ItemId);
        }
    }
}
