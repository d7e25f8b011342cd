using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.TM
{
    /// <summary>027_GalmelioTMTargets: the target manager's jobs through the host.</summary>
    [Collection("host")]
    public class TargetsTests
    {
        private readonly HostFixture _host;

        public TargetsTests(HostFixture host) { _host = host; }

        private static async Task<long> DefinitionAsync(string name, long providerId, long stageId = 0) =>
            Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, stageid, breakuptenureid, breakupcolumns, breakupachievedcolumns, fromdate, todate, tenantid, statusid) " +
                "values (@n, @p, @s, 14, 'Jan,', 'Achieved1', '2025-01-01', '2025-01-31', 1, 1) returning targetdefinitionid",
                ("n", name), ("p", providerId), ("s", stageId)));

        [Fact]
        public async Task SavingAContactTargetTwiceKeepsOneRowAndRebuildsTargetsVsAchieve()
        {
            var provider = Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, updatetargetquery, tenantid) values ('Test', 'Test', " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, tagid, contactid, achieved1) select targetdefinitionid, tagid, contactid, sum(targetvalue) " +
                "from galmeliotm_contacttargets where targetdefinitionid = {{TargetDefinitionId}} group by targetdefinitionid, tagid, contactid', 1) returning targetproviderid"));
            var definition = await DefinitionAsync("Saved targets " + Guid.NewGuid().ToString("N"), provider);
            long contact = 800000 + new Random().Next(99999), tag = 55;

            foreach (var value in new[] { 100m, 250m })
            {
                var saved = await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                    new[] { new { ContactId = contact, TagId = tag, BreakupTenureId = 7, TargetDefinitionId = definition, TargetValue = value } });
                Assert.Equal("Ok", (string)saved["Status"]);
            }

            Assert.Equal(1L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", definition))));
            Assert.Equal(250m, Convert.ToDecimal(await HostFixture.SqlAsync("select targetvalue from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", definition))));
            Assert.Equal(250m, Convert.ToDecimal(await HostFixture.SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and contactid = @c", ("d", definition), ("c", contact))));
            Assert.Equal(1L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition))));
        }

        [Fact]
        public async Task AutocompleteOffersOnlyDefinitionsWhoseStageIsRefStatus2Or3()
        {
            var stamp = Guid.NewGuid().ToString("N");
            long StageOf(object id) => Convert.ToInt64(id);
            var activeStatus = StageOf(await HostFixture.SqlAsync("insert into unibase_stagestatus (refstatusid, stagestatusname) values (2, 'Active') returning stagestatusid"));
            var draftStatus = StageOf(await HostFixture.SqlAsync("insert into unibase_stagestatus (refstatusid, stagestatusname) values (1, 'Draft') returning stagestatusid"));
            var active = StageOf(await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid) values ('Active', @s) returning stageid", ("s", activeStatus)));
            var draft = StageOf(await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid) values ('Draft', @s) returning stageid", ("s", draftStatus)));
            var offered = await DefinitionAsync("Active " + stamp, 0, active);
            await DefinitionAsync("Draft " + stamp, 0, draft);

            var options = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitionsautocomplete?term={stamp}"))["Result"];
            Assert.Single(options);
            Assert.Equal(offered.ToString(), (string)options[0]["Id"]);

            var none = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitionsautocomplete?term=nothing{stamp}"))["Result"];
            Assert.Equal("0", (string)none.Single()["Id"]);
        }

        [Fact]
        public async Task BreakupDatesOfAYearByTenureId13AreFourQuartersLatestFirst()
        {
            var dates = (JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2024-04-01&todate=2025-03-31&targetdefinitionid=0&breakuptenureid=13"))["Result"];
            Assert.Equal(new[] { "Quarter4", "Quarter3", "Quarter2", "Quarter1" }, dates.Select(d => (string)d["BreakupTenureName"]).ToArray());
            Assert.Equal(new DateTime(2025, 1, 1), (DateTime)dates[0]["FromDate"]);
            Assert.Equal(new DateTime(2024, 6, 30), (DateTime)dates[3]["Todate"]);
        }
        [Fact]
        public async Task EmployeeTargetGridHasEveryTagAndTenureWithTheStoredTargetsAndZeroElsewhere()
        {
            long Id(object v) => Convert.ToInt64(v);
            var contact = Id(await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, cin, tenantid) values ('Asha', 'CIN-T', 1) returning contactid"));
            var category = 700000 + new Random().Next(99999);
            var parent = Id(await HostFixture.SqlAsync("insert into unibasecmn_tags (tagname, tagcategoryid, tenantid) values ('Products', @c, 1) returning tagid", ("c", category)));
            var first = Id(await HostFixture.SqlAsync("insert into unibasecmn_tags (tagname, parentid, tagcategoryid, tenantid) values ('Pumps', @p, @c, 1) returning tagid", ("p", parent), ("c", category)));
            var second = Id(await HostFixture.SqlAsync("insert into unibasecmn_tags (tagname, parentid, tagcategoryid, tenantid) values ('Valves', @p, @c, 1) returning tagid", ("p", parent), ("c", category)));
            var provider = Id(await HostFixture.SqlAsync("insert into galmeliotm_targetproviders (providername, uniqueid, tagcategoryid, tenantid) values ('Grid', 'Grid', @c, 1) returning targetproviderid", ("c", category)));
            var definition = await DefinitionAsync("Grid " + Guid.NewGuid().ToString("N"), provider);
            await HostFixture.SqlAsync("update galmeliotm_targetdefinitions set tagparentid = @p where targetdefinitionid = @d", ("p", parent), ("d", definition));
            await HostFixture.SqlAsync("insert into galmeliotm_breakuptenuredates (breakuptenureid, breakuptenurename, fromdate, todate, targetdefinitionid) values (7, 'Jan', '2025-01-01', '2025-01-31', @d), (8, 'Feb', '2025-02-01', '2025-02-28', @d)", ("d", definition));
            await HostFixture.SqlAsync("insert into galmeliotm_contacttargets (tagid, breakuptenureid, targetdefinitionid, targetvalue, contactid) values (@a, 7, @d, 100, @c), (@b, 8, @d, 40, @c)", ("a", first), ("b", second), ("d", definition), ("c", contact));

            var grid = (JObject)(await _host.GetAsync($"/select/galmelio/tm/targets/getemptargetdetails?targetdefinitionid={definition}&Contactid={contact}"))["Result"];
            Assert.Equal("Asha", (string)grid["ContactName"]);
            Assert.Equal(new[] { "Jan", "Feb" }, grid["BreakupTenureName"].Select(n => (string)n).ToArray());
            var rows = grid["ContactList"].OrderBy(r => (long)r["TagId"]).ToList();
            Assert.Equal(new[] { first, second }, rows.Select(r => (long)r["TagId"]).ToArray());
            Assert.Equal(new[] { 100m, 0m }, rows[0]["TargetValues"].Select(v => (decimal)v["TargetValue"]).ToArray());
            Assert.Equal(new[] { 0m, 40m }, rows[1]["TargetValues"].Select(v => (decimal)v["TargetValue"]).ToArray());
        }
    }
}
