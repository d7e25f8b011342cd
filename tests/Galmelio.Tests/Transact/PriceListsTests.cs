using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>022_GalmelioTransactPriceLists through the host.</summary>
    [Collection("host")]
    public class PriceListsTests
    {
        private readonly HostFixture _host;

        public PriceListsTests(HostFixture host) { _host = host; }

        private static long NewItem() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        [Fact]
        public async Task SaveMrp_adds_the_row_and_getmrp_reads_it()
        {
            long item = NewItem();
            var saved = await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp",
                new { MrpId = 0, ItemId = item, Mrp = 120.5m, FromDate = "2026-01-01", ToDate = "2026-12-31", StatusId = 1 });
            long id = (long)saved["Result"]["MrpId"];
            Assert.True(id > 0, saved.ToString());
            Assert.Equal(item, Convert.ToInt64(await HostFixture.SqlAsync("select itemid from galmeliotransact_mrps where mrpid = @id", ("id", id))));

            var read = await _host.PostAsync($"/select/galmelio/transact/pricelists/getmrp?mrpid={id}");
            Assert.Equal(120.5m, (decimal)read["Result"]["Mrp"]);
        }

        [Fact]
        public async Task SaveMrp_refuses_a_second_mrp_of_the_same_amount_for_the_item()
        {
            long item = NewItem();
            await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp", new { MrpId = 0, ItemId = item, Mrp = 99m, FromDate = "2026-01-01", ToDate = "2026-12-31", StatusId = 1 });
            var again = await _host.PostAsync("/action/galmelio/transact/pricelists/savemrp", new { MrpId = 0, ItemId = item, Mrp = 99m, FromDate = "2026-02-01", ToDate = "2026-12-31", StatusId = 1 }, ok: false);
            Assert.Equal("Mrp Already Exists", (string)again["Message"]);
            Assert.Equal(1L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from galmeliotransact_mrps where itemid = @i", ("i", item))));
        }
    }
}
