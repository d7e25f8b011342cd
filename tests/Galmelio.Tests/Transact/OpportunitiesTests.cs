/*
 * Checks that the end-buyer lookup for an order reaches the EB rows through the order's link to
 * its opportunity. The test seeds the rows the order needs: a line of business, a stage, a series,
 * an order type, an organization and its address. It then adds an opportunity, an order whose
 * refopportunityid points at it, and one EB row keyed by the opportunity's id. Finally it reads
 * the select endpoint with the order's id and checks the row that comes back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Opportunities.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>026's OpportunityManager as the entry points that resolve it reach it through the host.</summary>
    [Collection("host")]
    public class OpportunitiesTests
    {
        private readonly HostFixture _host;

        public OpportunitiesTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GetEBsDetailsByOrderId_gives_the_end_buyers_of_the_order_opportunity()
        {
            // Ten hex characters of a fresh GUID go into the opportunity number, the order number
            // and the EB note. Rows left in the shared database by other runs then never match
            // this test's filters.
            var n = Guid.NewGuid().ToString("N").Substring(0, 10);
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Lubes', 1) returning lobid");
            long stage = await StageAsync(1, "Open");
            long series = await IdAsync("insert into unibase_series (seriesname, tenantid) values ('SO', 1) returning seriesid");
            long type = await IdAsync("insert into galmeliotransact_ordertypes (ordertypename) values ('Sales') returning ordertypeid");
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Kiran Motors', 1) returning contactid");
            long address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, tenantid) values (@c, 'Main road', 1) returning contactaddressid", ("c", org));
            long opportunity = await IdAsync("insert into galmeliotransact_opportunities (opportunityno, lobid, stageid, organizationid, tenantid) values (@no, @l, @s, @o, 1) returning opportunityid",
                ("no", "OP-" + n), ("l", lob), ("s", stage), ("o", org));
            // The organization id also fills salespersonid, and the one address fills all four
            // address columns. The column this test depends on is refopportunityid, which ties the
            // order to the opportunity whose id the EB row carries.
            long order = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, seriesid, lobid, salespersonid, stageid, organizationid, shippingaddressid, shipfromaddressid, billingaddressid, billfromaddressid, refopportunityid, totalamount, taxamount, discountamount, scrapdiscountamount, tenantid) "
                + "values (@no, @t, @se, @l, @o, @s, @o, @a, @a, @a, @a, @op, 100, 18, 0, 0, 1) returning orderid",
                ("no", "SO-" + n), ("t", type), ("se", series), ("l", lob), ("o", org), ("s", stage), ("a", address), ("op", opportunity));
            // The EB rows of an opportunity carry its id in their orderid column.
            await SqlAsync("insert into galmeliotransact_eb (orderid, ebcontactid, volume, notes, tenantid) values (@op, -1, 120, @m, 1)", ("op", opportunity), ("m", "eb-" + n));

            // The request passes the order's id, not the opportunity's, so the endpoint itself
            // must follow refopportunityid to find the EB rows.
            var found = await _host.GetAsync("/select/galmelio/transact/invoices/getebsdetailsbyorderid?orderid=" + order);

            // Other tests may leave EB rows that the same lookup returns, so the result is
            // narrowed to this run's note before counting.
            var ebs = found["Result"].Where(e => (string)e["Notes"] == "eb-" + n).ToList();
            Assert.Single(ebs);
            // No contact was made for the EB contact id -1, and the test expects the name "NA" for
            // it rather than a missing row.
            Assert.Equal("NA", (string)ebs[0]["EBName"]);
            Assert.Equal(120m, (decimal)ebs[0]["Volume"]);
        }

    }
}
