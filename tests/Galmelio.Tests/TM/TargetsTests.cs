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
        public async Task BreakupDatesSplitAYearIntoQuartersAndAFiveWeekMonthIntoFiveWeeksLatestFirst()
        {
            var dates = (JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2024-04-01&todate=2025-03-31&targetdefinitionid=0&breakuptenureid=13"))["Result"];
            Assert.Equal(new[] { "Quarter4", "Quarter3", "Quarter2", "Quarter1" }, dates.Select(d => (string)d["BreakupTenureName"]).ToArray());
            Assert.Equal(new DateTime(2025, 1, 1), (DateTime)dates[0]["FromDate"]);
            Assert.Equal(new DateTime(2024, 6, 30), (DateTime)dates[3]["Todate"]);

            var weeks = (JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2025-06-01&todate=2025-06-30&targetdefinitionid=0&breakuptenureid=15"))["Result"];
            Assert.Equal(new[] { "Week5", "Week4", "Week3", "Week2", "Week1" }, weeks.Select(d => (string)d["BreakupTenureName"]).ToArray());
            Assert.Equal(new DateTime(2025, 6, 30), (DateTime)weeks[0]["Todate"]);
            Assert.Equal(new DateTime(2025, 6, 1), (DateTime)weeks[4]["FromDate"]);

            var response = await _host.Client.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2025-13-45&todate=2026-03-31&targetdefinitionid=0&breakuptenureid=13");
            Assert.Contains("String '2025-13-45' was not recognized as a valid DateTime.", await response.Content.ReadAsStringAsync());
        }

        /// <summary>A sales-by-value provider whose achievement query sums three made-up sales (employee, tag, date, amount).</summary>
        private static async Task<long> SalesProviderAsync(string uniqueId = "Galmelio_TM_SalesTargetByValue", long? targetType = null) =>
            Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, calculatedcolumn, breakupdatecolumn, targettype, updatetargetquery, tenantid) values ('Sales', @u, 1, 's.amount', 's.invoicedate', @t, " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, tagid, {{breakupAchievedcolumns}}) select {{TargetDefinitionId}}, s.emp, s.tag, {{breakupcolumns}} " +
                "from (values (8, 101, date ''2025-04-10'', 500, 1), (8, 101, date ''2025-05-03'', 700, 1), (9, 102, date ''2025-04-20'', 300, 1)) as s(emp, tag, invoicedate, amount, invoicetypeid) " +
                "where s.invoicetypeid = {{InvoiceTypeId}} group by s.emp, s.tag', 1) returning targetproviderid", ("u", uniqueId), ("t", (object)targetType)));

        private async Task SaveBreakupDatesAsync(long definition, string breakupTenure, long provider) =>
            Assert.Equal("Ok", (string)(await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.TargetSaveBreakupTenureDatesPostActionProvider", new
            {
                defaultPKValue = definition,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "targetdefinitions", Parameters = new { targetdefinitionid = definition, fromdate = "2025-04-01", todate = "2026-03-31", breakuptenureid = "13" } } },
                    RequestObj = new { providerid = provider.ToString(), breakuptenure = breakupTenure }
                }
            }))["Status"]);

        [Fact]
        public async Task ComputedQuarterlyBreakupDatesGiveAchievementColumnsThatSumTheSalesOfEachQuarter()
        {
            var provider = await SalesProviderAsync();
            var definition = await DefinitionAsync("Quarters " + Guid.NewGuid().ToString("N"), provider);
            await SaveBreakupDatesAsync(definition, "[{\"IsPortabilityData\":true}]", provider);

            Assert.Equal("Quarter1=Achieved1,Quarter2=Achieved2,Quarter3=Achieved3,Quarter4=Achieved4", (string)await HostFixture.SqlAsync(
                "select string_agg(breakuptenurename || '=' || refachievecolumn, ',' order by breakuptenureid) from galmeliotm_breakuptenuredates where targetdefinitionid = @d", ("d", definition)));
            var saved = await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                new[] { new { ContactId = 8, TagId = 101, BreakupTenureId = 3, TargetDefinitionId = definition, TargetValue = 1000m } });
            Assert.Equal("Ok", (string)saved["Status"]);
            Assert.Equal(1200m, Convert.ToDecimal(await HostFixture.SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 8", ("d", definition))));
            Assert.Equal(0m, Convert.ToDecimal(await HostFixture.SqlAsync("select achieved2 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 8", ("d", definition))));
            Assert.Equal(300m, Convert.ToDecimal(await HostFixture.SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 9", ("d", definition))));
        }

        [Fact]
        public async Task RefreshingTheUtilityProvidersRecountsTheCountTargetsRunningToday()
        {
            var provider = Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, tenantid, updatetargetquery) values ('Visits', @u, 2, 1, " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, {{breakupAchievedcolumns}}) select {{TargetDefinitionId}}, s.emp, {{breakupcolumns}} " +
                "from (values (8, current_date), (8, current_date), (9, current_date - 400)) as s(emp, visitdate) group by s.emp') returning targetproviderid", ("u", "Visits" + Guid.NewGuid().ToString("N"))));
            var definition = Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, breakuptenureid, fromdate, todate, breakupachievedcolumns, tenantid, breakupcolumns) " +
                "values ('Visits today', @p, 23, current_date - 1, current_date + 1, 'Achieved1', 1, 'Count(CASE WHEN s.visitdate BETWEEN current_date - 1 AND current_date + 1 THEN 0 END) as Day1A,') returning targetdefinitionid", ("p", provider)));
            await HostFixture.SqlAsync("insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, achieved1) values (@d, 77, 5)", ("d", definition));

            var refreshed = await _host.PostAsync("/action/galmelio/tm/targets/updateapputilityprocedure");
            Assert.Equal("Refershed Sucessfully", (string)refreshed["Message"]);
            Assert.Equal("8:2,9:0", (string)await HostFixture.SqlAsync(
                "select string_agg(salespersonid || ':' || achieved1::int, ',' order by salespersonid) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
        }

        /// <summary>An invoice of a fresh installed app, and a definition (computed quarters) of a sales provider whose target type is that app.</summary>
        private async Task<(long App, string VersionGuid, long Definition)> InvoiceTargetAsync()
        {
            var app = 900000 + new Random().Next(99999);
            var versionGuid = Guid.NewGuid().ToString();
            await HostFixture.SqlAsync("insert into galmeliotransact_invoices (invoiceid, versionguid, installedappid, invoicetypeid) values (@i, @g, @a, 1)", ("i", (long)app), ("g", versionGuid), ("a", (long)app));
            var provider = await SalesProviderAsync("InvoiceSales", app);
            var definition = await DefinitionAsync("Invoiced " + versionGuid, provider);
            await SaveBreakupDatesAsync(definition, "[{\"IsPortabilityData\":true}]", provider);
            return (app, versionGuid, definition);
        }

        private static async Task<string> AchievedAsync(long definition) =>
            (string)await HostFixture.SqlAsync("select string_agg(salespersonid || ':' || achieved1::int, ',' order by salespersonid) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition));

        [Fact]
        public async Task AnInvoiceStageChangeRebuildsTheTargetsOfTheProvidersOfItsApp()
        {
            var (_, versionGuid, definition) = await InvoiceTargetAsync();
            var changed = await _host.PostAsync("/field/Galmelio.TM.Targets.ActionProviders.UpdateInvoiceTargetActionProvider?event=changed", new { versionguid = versionGuid, oldId = 1, newId = 2 });
            Assert.Equal("Success", (string)changed["Message"]);
            Assert.Equal("8:1200,9:300", await AchievedAsync(definition));
        }

        [Fact]
        public async Task AnInvoiceSaveRebuildsTheTargetsOfTheProvidersOfItsApp()
        {
            var (app, _, definition) = await InvoiceTargetAsync();
            var saved = await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.ToUpdateTargetAchievements",
                new { defaultPKValue = app, requestObject = new { DocParameters = new[] { new { DocType = "invoices", Parameters = new { installedappid = app, invoiceid = app } } } } });
            Assert.Equal("Sucess", (string)saved["Message"]);
            Assert.Equal("8:1200,9:300", await AchievedAsync(definition));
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
