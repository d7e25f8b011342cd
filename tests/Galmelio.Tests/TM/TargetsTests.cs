/*
 * Integration tests that drive the target manager through HTTP calls on the shared host and check
 * the results by querying the database directly. Each test seeds providers, definitions, stages,
 * tags, contacts and sales with raw SQL through the fixture's IdAsync and SqlAsync helpers. It
 * then calls select, action, form or field endpoints and compares the JSON reply or the stored
 * rows. Providers hold SQL templates with {{TargetDefinitionId}}, {{breakupcolumns}} and
 * {{breakupAchievedcolumns}} placeholders, and the rows they write into
 * galmeliotm_targetsvsachieve show how those placeholders were filled. WorldAsync builds one full
 * sales-team scenario that most of the later tests reuse.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.TM
{
    /// <summary>027_GalmelioTMTargets: the target manager's jobs through the host.</summary>
    [Collection("host")]
    public class TargetsTests
    {
        /// <summary>
        /// Host shared by every test in the "host" collection, so database rows written by one test
        /// stay visible to the others.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit passes in the collection's single HostFixture instance.
        /// </summary>
        public TargetsTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Inserts a bare definition for providerId with fixed breakup tenure 14, one breakup
        /// column 'Jan,', one achieved column Achieved1, a January 2025 range, tenant 1 and status
        /// 1. stageId defaults to 0 when the caller gives no stage. Returns the new
        /// targetdefinitionid.
        /// </summary>
        private static async Task<long> DefinitionAsync(string name, long providerId, long stageId = 0) =>
            await IdAsync(
                "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, stageid, breakuptenureid, breakupcolumns, breakupachievedcolumns, fromdate, todate, tenantid, statusid) " +
                "values (@n, @p, @s, 14, 'Jan,', 'Achieved1', '2025-01-01', '2025-01-31', 1, 1) returning targetdefinitionid",
                ("n", name), ("p", providerId), ("s", stageId));

        /// <summary>
        /// Saving the same contact, tag and tenure twice must update the stored target rather than
        /// add a second row. The rebuilt achievement must then reflect only the latest value.
        /// </summary>
        [Fact]
        public async Task SavingAContactTargetTwiceKeepsOneRowAndRebuildsTargetsVsAchieve()
        {
            // The update query copies the summed targetvalue of the definition's contact targets
            // into achieved1. A duplicate 100 row left beside the 250 row would therefore show as
            // 350 instead of 250. The string is not interpolated, so {{TargetDefinitionId}}
            // reaches the database with its double braces intact.
            var provider = await IdAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, updatetargetquery, tenantid) values ('Test', 'Test', " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, tagid, contactid, achieved1) select targetdefinitionid, tagid, contactid, sum(targetvalue) " +
                "from galmeliotm_contacttargets where targetdefinitionid = {{TargetDefinitionId}} group by targetdefinitionid, tagid, contactid', 1) returning targetproviderid");
            // A GUID in the name keeps this definition apart from those left by other tests.
            var definition = await DefinitionAsync("Saved targets " + Guid.NewGuid().ToString("N"), provider);
            // NewId gives a contact id unused by other tests. Tag 55 needs no matching tag row,
            // because the query only copies the id.
            long contact = NewId(), tag = 55;

            // The first post stores 100 and the second posts 250 for the same key, which exercises
            // the update path.
            foreach (var value in new[] { 100m, 250m })
            {
                var saved = await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                    new[] { new { ContactId = contact, TagId = tag, BreakupTenureId = 7, TargetDefinitionId = definition, TargetValue = value } });
                Assert.Equal("Ok", (string)saved["Status"]);
            }

            // Exactly one contact-target row is expected after both saves.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", definition)));
            Assert.Equal(250m, Convert.ToDecimal(await SqlAsync("select targetvalue from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", definition))));
            // 250, not 350, proves the rebuild summed the single updated row.
            Assert.Equal(250m, Convert.ToDecimal(await SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and contactid = @c", ("d", definition), ("c", contact))));
            // One achievement row shows the rebuild replaced the earlier row instead of adding a
            // second.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
        }

        /// <summary>
        /// Only definitions whose stage has reference status 2 or 3 are offered. The draft stage is
        /// created with status 1 to be left out.
        /// </summary>
        [Fact]
        public async Task AutocompleteOffersOnlyDefinitionsWhoseStageIsRefStatus2Or3()
        {
            // The stamp goes into both definition names and the search term, so only this test's
            // definitions can match.
            var stamp = Guid.NewGuid().ToString("N");
            // StageAsync with a null app creates stages not tied to an installed app.
            var active = await StageAsync(null, "Active", 2);
            var draft = await StageAsync(null, "Draft", 1);
            var provider = await IdAsync("insert into galmeliotm_targetproviders (providername, uniqueid, updatetargetquery, tenantid) values ('Offered', 'Offered', 'select 1', 1) returning targetproviderid");
            var offered = await DefinitionAsync("Active " + stamp, provider, active);
            await DefinitionAsync("Draft " + stamp, provider, draft);

            // The term matches both names, yet only the Active one is expected back.
            var options = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitionsautocomplete?term={stamp}"))["Result"];
            Assert.Single(options);
            Assert.Equal(offered.ToString(), (string)options[0]["Id"]);

            // A term that matches nothing still yields one entry, whose Id is "0".
            var none = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitionsautocomplete?term=nothing{stamp}"))["Result"];
            Assert.Equal("0", (string)none.Single()["Id"]);
        }

        /// <summary>
        /// Checks getbreakupdates directly with targetdefinitionid 0. The reply lists periods
        /// latest first, and a malformed date surfaces the parse error text.
        /// </summary>
        [Fact]
        public async Task BreakupDatesSplitAYearIntoQuartersAndAFiveWeekMonthIntoFiveWeeksLatestFirst()
        {
            // A financial year from 2024-04-01 to 2025-03-31 with breakup tenure 13 is expected to
            // come back as four quarters.
            var dates = (JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2024-04-01&todate=2025-03-31&targetdefinitionid=0&breakuptenureid=13"))["Result"];
            // Quarter4 comes first, so dates[0] is the latest quarter and dates[3] the earliest.
            Assert.Equal(new[] { "Quarter4", "Quarter3", "Quarter2", "Quarter1" }, dates.Select(d => (string)d["BreakupTenureName"]).ToArray());
            // Quarter4 of that year runs January to March 2025, so it starts on 2025-01-01.
            Assert.Equal(new DateTime(2025, 1, 1), (DateTime)dates[0]["FromDate"]);
            // Quarter1 runs April to June 2024, so it ends on 2024-06-30. The field name is
            // "Todate", while the start field is "FromDate".
            Assert.Equal(new DateTime(2024, 6, 30), (DateTime)dates[3]["Todate"]);

            // June 2025 with breakup tenure 15 is expected to come back as five entries, Week5
            // down to Week1.
            var weeks = (JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2025-06-01&todate=2025-06-30&targetdefinitionid=0&breakuptenureid=15"))["Result"];
            Assert.Equal(new[] { "Week5", "Week4", "Week3", "Week2", "Week1" }, weeks.Select(d => (string)d["BreakupTenureName"]).ToArray());
            // The first, latest entry ends on the range's last day, 30 June.
            Assert.Equal(new DateTime(2025, 6, 30), (DateTime)weeks[0]["Todate"]);
            // The last entry, Week1, starts on the range's first day, 1 June.
            Assert.Equal(new DateTime(2025, 6, 1), (DateTime)weeks[4]["FromDate"]);

            // The raw HttpClient is used here so the body can be read as text. HttpClient.GetAsync
            // returns a response whatever its status code. Month 13 and day 45 make the fromdate
            // unparseable.
            var response = await _host.Client.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2025-13-45&todate=2026-03-31&targetdefinitionid=0&breakuptenureid=13");
            Assert.Contains("String '2025-13-45' was not recognized as a valid DateTime.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AWeekFromMondayToSundayIsOneWeek()
        {
            // A range from Monday 2 June to Sunday 8 June 2025 is expected to give exactly one
            // week covering the whole range.
            var week = Assert.Single((JArray)(await _host.GetAsync("/select/galmelio/tm/targets/getbreakupdates?fromdate=2025-06-02&todate=2025-06-08&targetdefinitionid=0&breakuptenureid=15"))["Result"]);
            Assert.Equal("Week1", (string)week["BreakupTenureName"]);
            Assert.Equal(new DateTime(2025, 6, 2), (DateTime)week["FromDate"]);
            Assert.Equal(new DateTime(2025, 6, 8), (DateTime)week["Todate"]);
        }

        /// <summary>
        /// The sales provider's calculatedtype is switched to 3 before the breakup dates are saved.
        /// The achievement rows are then expected to hold how many sales each employee made in each
        /// quarter, instead of the amounts.
        /// </summary>
        [Fact]
        public async Task ACountProviderCountsEachQuartersOwnSales()
        {
            var provider = await SalesProviderAsync();
            // This update must precede SaveBreakupDatesAsync, which builds the breakup columns
            // from the provider row.
            await SqlAsync("update galmeliotm_targetproviders set calculatedtype = 3 where targetproviderid = @p", ("p", provider));
            var definition = await DefinitionAsync("Counted " + Guid.NewGuid().ToString("N"), provider);
            // Saves quarterly dates from April 2025 to March 2026, so the seeded April and May
            // sales fall in Quarter1.
            await SaveBreakupDatesAsync(definition, "[{\"IsPortabilityData\":true}]", provider);
            // Saving a target triggers the rebuild. The target value itself plays no part in the
            // counts checked below.
            Assert.Equal("Ok", (string)(await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                new[] { new { ContactId = 8, TagId = 101, BreakupTenureId = 3, TargetDefinitionId = definition, TargetValue = 5m } }))["Status"]);
            // Employee 8 has two Quarter1 sales (10 Apr and 3 May) and employee 9 has one (20
            // Apr), so the expected result is 8:2:0 and 9:1:0. Quarter2 has no sales in either
            // case.
            Assert.Equal("8:2:0,9:1:0", (string)await SqlAsync(
                "select string_agg(salespersonid || ':' || achieved1::int || ':' || achieved2::int, ',' order by salespersonid) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
        }

        /// <summary>A sales-by-value provider whose achievement query sums three made-up sales (employee, tag, date, amount).</summary>
        private static async Task<long> SalesProviderAsync(string uniqueId = "Galmelio_TM_SalesTargetByValue", long? targetType = null) =>
            await IdAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, calculatedcolumn, breakupdatecolumn, targettype, updatetargetquery, tenantid) values ('Sales', @u, 1, 's.amount', 's.invoicedate', @t, " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, tagid, {{breakupAchievedcolumns}}) select {{TargetDefinitionId}}, s.emp, s.tag, {{breakupcolumns}} " +
                "from (values (8, 101, date ''2025-04-10'', 500, 1), (8, 101, date ''2025-05-03'', 700, 1), (9, 102, date ''2025-04-20'', 300, 1)) as s(emp, tag, invoicedate, amount, invoicetypeid) " +
                "where s.invoicetypeid = {{InvoiceTypeId}} group by s.emp, s.tag', 1) returning targetproviderid", ("u", uniqueId), ("t", (object)targetType));

        /// <summary>
        /// Posts to the breakup-date form provider for a definition over the fixed range 2025-04-01
        /// to 2026-03-31 with breakup tenure 13. The provider id and the breakup tenure JSON go in
        /// RequestObj. It asserts the reply status is "Ok", so a failed save stops the calling test
        /// at once.
        /// </summary>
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

        /// <summary>
        /// Saves a definition through a registered form whose save action is the breakup-date
        /// provider. It then checks the stored quarters, the achievement columns, and the sums the
        /// provider's sales produce.
        /// </summary>
        [Fact]
        public async Task ADefinitionsFormSavesItsQuarterlyBreakupDatesWithAchievementColumnsThatSumTheSalesOfEachQuarter()
        {
            var provider = await SalesProviderAsync();
            // NewId gives the form a name no other test uses, so AddFormAsync registers a fresh
            // form on the definitions table.
            var form = "TargetDefinitions" + NewId();
            await AddFormAsync(form, "galmeliotm_targetdefinitions", "targetdefinitionid");
            await AddFormActionAsync(form, "TargetSaveBreakupTenureDates", "Galmelio.TM.Targets.ActionProviders.TargetSaveBreakupTenureDatesPostActionProvider");
            // Definition(0) creates a new record. Passing the returned id saves the same record
            // again with identical fields.
            object Definition(long id) => new { targetdefinitionid = id, targetdefinitionname = "Quarters", providerid = provider, fromdate = "2025-04-01", todate = "2026-03-31", breakuptenureid = 13, breakuptenure = "[{\"IsPortabilityData\":true}]" };

            // The saved dates reach the action as dates, which it reads back as the host's culture (en-IN) writes them; saved again, the same quarters.
            var definition = (long)(await _host.PostAsync($"/forms/{form}/save", Definition(0)))["Result"];
            // The second save goes through the action again with the stored dates. The assertions
            // below show it still yields the same four quarters and no duplicates.
            await _host.PostAsync($"/forms/{form}/save", Definition(definition));

            // Each quarter gets the next refachievecolumn: April–June is Achieved1, July–September
            // Achieved2, and so on up to January–March 2026 as Achieved4.
            Assert.Equal("Quarter1=Achieved1 2025-04-01 2025-06-30,Quarter2=Achieved2 2025-07-01 2025-09-30,Quarter3=Achieved3 2025-10-01 2025-12-31,Quarter4=Achieved4 2026-01-01 2026-03-31", (string)await SqlAsync(
                "select string_agg(breakuptenurename || '=' || refachievecolumn || ' ' || fromdate::date || ' ' || todate::date, ',' order by breakuptenureid) from galmeliotm_breakuptenuredates where targetdefinitionid = @d", ("d", definition)));
            // The definition's breakupachievedcolumns is expected to list the four columns in
            // order, comma-separated, with no trailing comma.
            Assert.Equal("Achieved1,Achieved2,Achieved3,Achieved4", await SqlAsync("select breakupachievedcolumns from galmeliotm_targetdefinitions where targetdefinitionid = @d", ("d", definition)));
            // Saving a target triggers the provider's update query for this definition.
            var saved = await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                new[] { new { ContactId = 8, TagId = 101, BreakupTenureId = 3, TargetDefinitionId = definition, TargetValue = 1000m } });
            Assert.Equal("Ok", (string)saved["Status"]);
            // Employee 8 sold 500 on 10 April and 700 on 3 May, both in Quarter1, so achieved1 is
            // 500 + 700 = 1200.
            Assert.Equal(1200m, Convert.ToDecimal(await SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 8", ("d", definition))));
            // Neither sale falls in July–September, so achieved2 is 0.
            Assert.Equal(0m, Convert.ToDecimal(await SqlAsync("select achieved2 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 8", ("d", definition))));
            // Employee 9's single sale of 300 on 20 April lands in Quarter1.
            Assert.Equal(300m, Convert.ToDecimal(await SqlAsync("select achieved1 from galmeliotm_targetsvsachieve where targetdefinitionid = @d and salespersonid = 9", ("d", definition))));

            // Monthly, the twelve months through September, which the host's culture writes as the program names it (Sep).
            var monthly = (long)(await _host.PostAsync($"/forms/{form}/save", new { targetdefinitionid = 0, targetdefinitionname = "Months", providerid = provider, fromdate = "2025-04-01", todate = "2026-03-31", breakuptenureid = 14, breakuptenure = "[{\"IsPortabilityData\":true}]" }))["Result"];
            // The count covers all twelve monthly rows. The filtered max picks only the September
            // row: its name Sep, breakuptenureid 15, and Achieved9, September being the ninth
            // month from April.
            Assert.Equal("12 Sep=15 Achieved9 2025-09-01 2025-09-30", await SqlAsync("select count(*) || ' ' || max(breakuptenurename || '=' || breakuptenureid || ' ' || refachievecolumn || ' ' || fromdate::date || ' ' || todate::date) " +
                "filter (where breakuptenurename = 'Sep') from galmeliotm_breakuptenuredates where targetdefinitionid = @d", ("d", monthly)));
        }

        /// <summary>
        /// The definition is stored with providerid 0, and the form supplies the provider only by
        /// name in providerid_providername.
        /// </summary>
        [Fact]
        public async Task ADefinitionWhoseProviderIsChosenByNameOnlyTakesThatProvidersBreakupColumns()
        {
            // Another provider already exists, so the assertion shows the columns come from the
            // provider matched by name and not from some other one.
            await SalesProviderAsync();
            var name = "Visits" + Guid.NewGuid().ToString("N");
            // The name is GUID-stamped and doubles as uniqueid, so exactly one provider carries
            // it. Its breakupdatecolumn is v.visitdate.
            await IdAsync("insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, breakupdatecolumn, tenantid, updatetargetquery) values (@n, @n, 2, 'v.visitdate', 1, 'select 1') returning targetproviderid", ("n", name));
            var definition = await DefinitionAsync(name, 0);
            Assert.Equal("Ok", (string)(await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.TargetSaveBreakupTenureDatesPostActionProvider", new
            {
                defaultPKValue = definition,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "targetdefinitions", Parameters = new { targetdefinitionid = definition, fromdate = "2025-04-01", todate = "2026-03-31", breakuptenureid = "13" } } },
                    RequestObj = new { providerid = "0", providerid_providername = name, breakuptenure = "[{\"IsPortabilityData\":true}]" }
                }
            }))["Status"]);
            // COUNT skips nulls, and the CASE yields 0 only for dates inside Quarter1, so each
            // generated column counts the rows in its quarter. The dates are compared as
            // YYYY/MM/DD text, which keeps string order the same as date order.
            Assert.StartsWith("Count(CASE WHEN to_char(v.visitdate, 'YYYY/MM/DD') BETWEEN '2025/04/01' AND '2025/06/30' THEN 0 END) as Quarter1A,",
                (string)await SqlAsync("select breakupcolumns from galmeliotm_targetdefinitions where targetdefinitionid = @d", ("d", definition)));
        }

        /// <summary>
        /// A utility refresh rebuilds the achievements of a definition whose range covers today,
        /// replacing any rows stored before.
        /// </summary>
        [Fact]
        public async Task RefreshingTheUtilityProvidersRecountsTheCountTargetsRunningToday()
        {
            // The inline values give employee 8 two visits today and employee 9 one visit 400 days
            // ago.
            var provider = await IdAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, tenantid, updatetargetquery) values ('Visits', @u, 2, 1, " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, {{breakupAchievedcolumns}}) select {{TargetDefinitionId}}, s.emp, {{breakupcolumns}} " +
                "from (values (8, current_date), (8, current_date), (9, current_date - 400)) as s(emp, visitdate) group by s.emp') returning targetproviderid", ("u", "Visits" + Guid.NewGuid().ToString("N")));
            // The range runs from yesterday to tomorrow, so today is inside it. The breakup column
            // counts only visits in that window: employee 8 gets 2 and employee 9 gets 0.
            var definition = await IdAsync(
                "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, breakuptenureid, fromdate, todate, breakupachievedcolumns, tenantid, breakupcolumns) " +
                "values ('Visits today', @p, 23, current_date - 1, current_date + 1, 'Achieved1', 1, 'Count(CASE WHEN s.visitdate BETWEEN current_date - 1 AND current_date + 1 THEN 0 END) as Day1A,') returning targetdefinitionid", ("p", provider));
            // A stale row for salesperson 77 is seeded so the assertion can show the refresh
            // removes rows the query no longer produces.
            await SqlAsync("insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, achieved1) values (@d, 77, 5)", ("d", definition));

            var refreshed = await _host.PostAsync("/action/galmelio/tm/targets/updateapputilityprocedure");
            Assert.Equal("Refershed Sucessfully", (string)refreshed["Message"]);
            // The expected 8:2,9:0 has no 77 entry. Employee 9 still gets a row with 0, because
            // the query groups every employee in the values list.
            Assert.Equal("8:2,9:0", (string)await SqlAsync(
                "select string_agg(salespersonid || ':' || achieved1::int, ',' order by salespersonid) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
        }

        /// <summary>An invoice of a fresh installed app, and a definition (computed quarters) of a sales provider whose target type is that app.</summary>
        private async Task<(long App, string VersionGuid, long Definition)> InvoiceTargetAsync()
        {
            // One fresh id serves as both the invoice id and the installed app id. The invoice
            // form test later posts that single value for both fields.
            var app = NewId();
            var versionGuid = Guid.NewGuid().ToString();
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, versionguid, installedappid, invoicetypeid) values (@i, @g, @a, 1)", ("i", (long)app), ("g", versionGuid), ("a", (long)app));
            // The provider's targettype is set to the app id, which links the invoice's app to
            // this provider.
            var provider = await SalesProviderAsync("InvoiceSales", app);
            var definition = await DefinitionAsync("Invoiced " + versionGuid, provider);
            // Quarterly dates from April 2025 give the provider's April and May sales a Quarter1
            // column to land in.
            await SaveBreakupDatesAsync(definition, "[{\"IsPortabilityData\":true}]", provider);
            return (app, versionGuid, definition);
        }

        /// <summary>
        /// Returns salespersonid:achieved1 pairs ordered by salesperson and joined by commas, for
        /// example "8:1200,9:300". The result is null when the definition has no achievement rows.
        /// </summary>
        private static async Task<string> AchievedAsync(long definition) =>
            (string)await SqlAsync("select string_agg(salespersonid || ':' || achieved1::int, ',' order by salespersonid) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition));

        [Fact]
        public async Task AnInvoiceStageChangeRebuildsTheTargetsOfTheProvidersOfItsApp()
        {
            var (_, versionGuid, definition) = await InvoiceTargetAsync();
            // A stage change on the invoice's versionguid should find the provider through the app
            // and rebuild its definition's achievements.
            var changed = await _host.PostAsync("/field/Galmelio.TM.Targets.ActionProviders.UpdateInvoiceTargetActionProvider?event=changed", new { versionguid = versionGuid, oldId = 1, newId = 2 });
            Assert.Equal("Success", (string)changed["Message"]);
            // 500 + 700 = 1200 for employee 8 and 300 for employee 9, all in Quarter1.
            Assert.Equal("8:1200,9:300", await AchievedAsync(definition));
        }

        [Fact]
        public async Task AnInvoiceSaveRebuildsTheTargetsOfTheProvidersOfItsApp()
        {
            var (app, _, definition) = await InvoiceTargetAsync();
            // The form payload identifies the invoice with installedappid and invoiceid both set
            // to the shared app id.
            var saved = await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.ToUpdateTargetAchievements",
                new { defaultPKValue = app, requestObject = new { DocParameters = new[] { new { DocType = "invoices", Parameters = new { installedappid = app, invoiceid = app } } } } });
            Assert.Equal("Sucess", (string)saved["Message"]);
            Assert.Equal("8:1200,9:300", await AchievedAsync(definition));
        }

        [Fact]
        public async Task EmployeeTargetGridHasEveryTagAndTenureWithTheStoredTargetsAndZeroElsewhere()
        {
            // The employee-target grid should list every child tag of the definition's tag parent
            // against every breakup tenure, filling 0 where no target is stored.
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, cin, tenantid) values ('Asha', 'CIN-T', 1) returning contactid");
            // A fresh category id keeps these tags apart from tags made by other tests.
            var category = NewId();
            var parent = await IdAsync("insert into unibasecmn_tags (tagname, tagcategoryid, tenantid) values ('Products', @c, 1) returning tagid", ("c", category));
            var first = await IdAsync("insert into unibasecmn_tags (tagname, parentid, tagcategoryid, tenantid) values ('Pumps', @p, @c, 1) returning tagid", ("p", parent), ("c", category));
            var second = await IdAsync("insert into unibasecmn_tags (tagname, parentid, tagcategoryid, tenantid) values ('Valves', @p, @c, 1) returning tagid", ("p", parent), ("c", category));
            var provider = await IdAsync("insert into galmeliotm_targetproviders (providername, uniqueid, tagcategoryid, tenantid, updatetargetquery) values ('Grid', 'Grid', @c, 1, 'select 1') returning targetproviderid", ("c", category));
            var definition = await DefinitionAsync("Grid " + Guid.NewGuid().ToString("N"), provider);
            // The tag parent is set after creation, because DefinitionAsync does not take one.
            await SqlAsync("update galmeliotm_targetdefinitions set tagparentid = @p where targetdefinitionid = @d", ("p", parent), ("d", definition));
            // Two tenures are stored directly, Jan as 7 and Feb as 8, instead of going through the
            // breakup-date action.
            await SqlAsync("insert into galmeliotm_breakuptenuredates (breakuptenureid, breakuptenurename, fromdate, todate, targetdefinitionid) values (7, 'Jan', '2025-01-01', '2025-01-31', @d), (8, 'Feb', '2025-02-01', '2025-02-28', @d)", ("d", definition));
            // Only two of the four tag-and-tenure cells have targets: Pumps in Jan with 100 and
            // Valves in Feb with 40.
            await SqlAsync("insert into galmeliotm_contacttargets (tagid, breakuptenureid, targetdefinitionid, targetvalue, contactid) values (@a, 7, @d, 100, @c), (@b, 8, @d, 40, @c)", ("a", first), ("b", second), ("d", definition), ("c", contact));

            var grid = (JObject)(await _host.GetAsync($"/select/galmelio/tm/targets/getemptargetdetails?targetdefinitionid={definition}&Contactid={contact}"))["Result"];
            Assert.Equal("Asha", (string)grid["ContactName"]);
            Assert.Equal(new[] { "Jan", "Feb" }, grid["BreakupTenureName"].Select(n => (string)n).ToArray());
            // The rows are sorted by TagId because the assertions do not rely on the order of the
            // reply.
            var rows = grid["ContactList"].OrderBy(r => (long)r["TagId"]).ToList();
            Assert.Equal(new[] { first, second }, rows.Select(r => (long)r["TagId"]).ToArray());
            // Pumps holds 100 for Jan and 0 for Feb.
            Assert.Equal(new[] { 100m, 0m }, rows[0]["TargetValues"].Select(v => (decimal)v["TargetValue"]).ToArray());
            // Valves holds 0 for Jan and 40 for Feb.
            Assert.Equal(new[] { 0m, 40m }, rows[1]["TargetValues"].Select(v => (decimal)v["TargetValue"]).ToArray());
        }

        /// <summary>A sales team with its targets: manager M (the signed-in user) over A over B, all on board in one line of
        /// business; products Pumps and Motors under Products; customers C1 and C2 (approved, tagged under Customers, their
        /// address managed by M); a yearly, quarterly definition "Active" in a fresh targets app, its quarters saved through
        /// the form provider; targets A/Pumps Q1 1000 and Q2 1500, B/Motors Q1 400, C1/Pumps Q1 5000, C2/Motors Q2 800; sold
        /// A to C1 Pumps 500 (10 Apr) and 700 (3 May), B to C2 Motors 300 (20 Apr).</summary>
        private async Task<World> WorldAsync()
        {
            // The GUID-stamped name identifies this world's definition and installed app among
            // rows left by other tests.
            var w = new World { Name = "FY25 " + Guid.NewGuid().ToString("N") };
            // A fresh installed app on the definitions table gives this world its own Active and
            // Completed stages.
            w.App = await IdAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn) values (@u, 'galmeliotm_targetdefinitions', 'targetdefinitionid') returning installedappid", ("u", w.Name));
            // Active uses reference status 2 and Completed status 3. The closing test expects the
            // definition to move to this app's Completed stage.
            w.Active = await StageAsync(w.App, "Active", 2);
            w.Completed = await StageAsync(w.App, "Completed", 3);
            // OnBoard and Approved are created without an app. Employees get OnBoard and customer
            // organizations get Approved.
            var onBoard = await StageAsync(null, "OnBoard", 2);
            var approved = await StageAsync(null, "Approved", 3);
            // The one fresh id is used as the tag category, the lob's tag group, and the
            // employees' group.
            var category = NewId();
            // Inserts a tag under the shared category with the given parent and root. Top-level
            // tags pass null for both.
            async Task<long> Tag(string name, object parent, object root) => await IdAsync(
                "insert into unibasecmn_tags (tagname, parentid, parentrootid, tagcategoryid, tenantid) values (@n, @p, @r, @c, 1) returning tagid", ("n", name), ("p", parent), ("r", root), ("c", category));
            w.Products = await Tag("Products", null, null);
            w.Pumps = await Tag("Pumps", w.Products, w.Products);
            w.Motors = await Tag("Motors", w.Products, w.Products);
            w.Customers = await Tag("Customers", null, null);
            // Customers are tagged under Dealers, a child of Customers, which the definition later
            // names as its contact tag parent.
            var dealers = await Tag("Dealers", w.Customers, w.Customers);
            var group = category;
            w.Lob = await IdAsync("insert into galmeliocmn_lobs (lobname, taggroupid, tenantid) values ('Sales', @g, 1) returning lobid", ("g", (long)group));
            async Task<long> Contact(string name) => await IdAsync("insert into galmeliocrm_contacts (contactname, cin, tenantid) values (@n, @n, 1) returning contactid", ("n", name));
            // Creates a contact, then an onboarded employee row with the same id under the given
            // manager. It also adds the employee to the lob's tag group.
            async Task<long> Employee(string first, string last, object manager)
            {
                var id = await Contact(first + " " + last);
                await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, code, managerid, stageid, tenantid) values (@i, @f, @l, @f, @m, @s, 1)", ("i", id), ("f", first), ("l", last), ("m", manager), ("s", onBoard));
                await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, refid, tenantid) values (@g, @i, 1)", ("g", (long)group), ("i", id));
                return id;
            }
            // w.M has no manager. w.A reports to w.M and w.B to w.A, which forms the chain the
            // team-tree tests walk.
            w.M = await Employee("Asha", "Rao", null);
            w.A = await Employee("Ravi", "Kumar", w.M);
            w.B = await Employee("Meena", "Iyer", w.A);
            // Creates an approved organization tagged under Dealers. It gives the organization a
            // default address and makes w.M the manager of that address.
            async Task<long> Customer(string name)
            {
                var id = await Contact(name);
                await SqlAsync("insert into galmeliocrm_organizations (organizationid, stageid, tenantid) values (@i, @s, 1)", ("i", id), ("s", approved));
                await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @i, 1)", ("t", dealers), ("i", id));
                var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, tenantid) values (@i, 1) returning contactaddressid", ("i", id));
                await SqlAsync("update galmeliocrm_contacts set defaultaddressid = @a where contactid = @i", ("a", address), ("i", id));
                // Only w.M is recorded as an address manager. This is why w.A sees no customers
                // and why the alias test links w.B to w.M.
                await SqlAsync("insert into galmeliocrm_managers (contactaddressid, employeeid, tenantid) values (@a, @m, 1)", ("a", address), ("m", w.M));
                return id;
            }
            w.C1 = await Customer("Sunrise Traders");
            w.C2 = await Customer("Blue Hill Stores");
            // The query template reads the stored achievement columns back. The update template
            // fills them from three inline sales, with the world's ids interpolated in, so the
            // rows carry real employee, customer and tag ids. Doubled quotes are SQL escapes that
            // become single quotes in the stored text.
            w.Provider = await IdAsync(
                "insert into galmeliotm_targetproviders (providername, uniqueid, tagcategoryid, calculatedtype, calculatedcolumn, breakupdatecolumn, tenantid, query, updatetargetquery) values ('Sales', 'Galmelio_TM_SalesTargetByValue', @c, 1, 's.amount', 's.invoicedate', 1, " +
                "'select {{breakupcolumns}} from galmeliotm_targetsvsachieve where targetdefinitionid = @TargetDefinitionId', " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, contactid, tagid, {{breakupAchievedcolumns}}) select {{TargetDefinitionId}}, s.emp, s.customer, s.tag, {{breakupcolumns}} " +
                $"from (values ({w.A}, {w.C1}, {w.Pumps}, date ''2025-04-10'', 500), ({w.A}, {w.C1}, {w.Pumps}, date ''2025-05-03'', 700), ({w.B}, {w.C2}, {w.Motors}, date ''2025-04-20'', 300)) as s(emp, customer, tag, invoicedate, amount) group by s.emp, s.customer, s.tag') returning targetproviderid",
                ("c", (long)category));
            // Tenure types are seeded first, so tenuretypeid 11 and breakuptenureid 13, used by
            // the definition below, exist.
            Assert.Equal("Ok", (string)(await _host.PostAsync("/action/galmelio/tm/targetgroups/refreshtenuretypes"))["Status"]);
            // allowothercontacts starts at 1, and one test later sets it to 0 to see the effect.
            // The stage is Active so the contact-wise listing includes this definition.
            w.Definition = await IdAsync(
                "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, lobid, tagparentid, contacttagparentid, allowothercontacts, fromdate, todate, tenuretypeid, breakuptenureid, stageid, installedappid, versionguid, tenantid) " +
                "values (@n, @p, @l, @t, @c, 1, '2025-04-01', '2026-03-31', 11, 13, @s, @a, @g, 1) returning targetdefinitionid",
                ("n", w.Name), ("p", w.Provider), ("l", w.Lob), ("t", w.Products), ("c", w.Customers), ("s", w.Active), ("a", w.App), ("g", Guid.NewGuid().ToString()));
            // Breakup dates must be saved before targets, because the target save rebuilds
            // achievements from the breakup columns this step writes.
            await SaveBreakupDatesAsync(w.Definition, "[{\"IsPortabilityData\":true}]", w.Provider);
            // Employee targets and customer targets go in two separate posts. BreakupTenureId 3
            // and 4 are read back by the tag-wise test as the first and second quarter.
            foreach (var targets in new[] { new[] { (w.A, w.Pumps, 3, 1000m), (w.A, w.Pumps, 4, 1500m), (w.B, w.Motors, 3, 400m) }, new[] { (w.C1, w.Pumps, 3, 5000m), (w.C2, w.Motors, 4, 800m) } })
                Assert.Equal("Ok", (string)(await _host.PostAsync("/action/galmelio/tm/targets/savecontacttargets",
                    targets.Select(t => new { ContactId = t.Item1, TagId = t.Item2, BreakupTenureId = t.Item3, TargetDefinitionId = w.Definition, TargetValue = t.Item4 })))["Status"]);
            return w;
        }

        /// <summary>
        /// Gets a stage status id for refStatus and name from the fixture's StageStatusAsync, then
        /// inserts a stage with it. A null app makes a stage that belongs to no installed app.
        /// </summary>
        private async Task<long> StageAsync(object app, string name, int refStatus)
        {
            var status = await StageStatusAsync(refStatus, name);
            return await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid) values (@a, @n, @s) returning stageid", ("a", app), ("n", name), ("s", status));
        }

        /// <summary>
        /// Ids produced by WorldAsync, held together so each test can build its requests and
        /// expected values from them.
        /// </summary>
        private class World
        {
            /// <summary>
            /// The GUID-stamped name shared by the installed app and the definition.
            /// </summary>
            public string Name;
            /// <summary>
            /// App, stage, tag, lob, employee, customer, provider and definition ids, set in the
            /// order WorldAsync creates them.
            /// </summary>
            public long App, Active, Completed, Products, Pumps, Motors, Customers, Lob, M, A, B, C1, C2, Provider, Definition;
        }

        /// <summary>
        /// Expects one row per product tag for w.A, each with per-quarter targets and achievements.
        /// </summary>
        [Fact]
        public async Task TagWiseTargetsOfAnEmployeeListEachProductWithItsQuarterTargetsAndAchievements()
        {
            var w = await WorldAsync();
            var tags = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettagwisetargetdetails?targetdefinitionid={w.Definition}&Contactid={w.A}"))["Result"];
            var pumps = tags.Single(t => (long)t["TagId"] == w.Pumps);
            Assert.Equal("Ravi Kumar", (string)pumps["ContactName"]);
            // The targets are 1000 for Q1 and 1500 for Q2, with nothing in Q3 or Q4.
            Assert.Equal(new[] { 1000m, 1500m, 0m, 0m }, pumps["Breakupdatalist"].Select(v => (decimal)v).ToArray());
            // The sales of 500 and 700 both fall in Q1, giving 1200 there.
            Assert.Equal(new[] { 1200m, 0m, 0m, 0m }, pumps["AchivedList"].Select(v => (decimal)v).ToArray());
            // TotalT is 1000 + 1500 = 2500.
            Assert.Equal(2500m, (decimal)pumps["TotalT"]);
            // Each quarter is followed by its achievement column, with an A suffix.
            Assert.Equal("Quarter1,Quarter1A,Quarter2,Quarter2A,Quarter3,Quarter3A,Quarter4,Quarter4A", (string)pumps["breakuplist"]);
            var motors = tags.Single(t => (long)t["TagId"] == w.Motors);
            // w.A has no Motors targets or sales, so both totals are 0. The Motors sale belongs to
            // w.B.
            Assert.Equal(0m, (decimal)motors["TotalT"]);
            Assert.Equal(0m, (decimal)motors["TotalA"]);
        }

        /// <summary>
        /// Sums w.A's targets and achievements per definition. The world's row is picked by its
        /// unique name.
        /// </summary>
        [Fact]
        public async Task ContactWiseTargetsSumAnEmployeesTargetsAndAchievementsOfEachActiveDefinition()
        {
            var w = await WorldAsync();
            var item = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getcontactwisetargetdetails?Contactid={w.A}"))["Result"]).Single(d => (string)d["TargetDefinitionname"] == w.Name);
            Assert.Equal("Products", (string)item["TagName"]);
            // Target 2500 minus achieved 1200 leaves 1300 pending.
            Assert.Equal(2500m, (decimal)item["TotalT"]);
            Assert.Equal(1200m, (decimal)item["TotalA"]);
            Assert.Equal(1300m, (decimal)item["PendingTarget"]);
            Assert.Equal(new[] { 1000m, 1500m, 0m, 0m }, item["Breakupdatalist"].Select(v => (decimal)v).ToArray());
            // The first quarter's status is 1200 / 1000 × 100 = 120.
            Assert.Equal(120m, (decimal)item["AchieveStatus"][0]);
        }

        /// <summary>
        /// With allowothercontacts set to 0, the contact-wise total for w.A is expected to reach
        /// 1500, that is 1200 + 300 and so including w.B's sale. The tag-wise Pumps row stays at
        /// 1200.
        /// </summary>
        [Fact]
        public async Task ADefinitionOpenToEveryContactGivesItsContactWiseAndTagWiseAchievements()
        {
            var w = await WorldAsync();
            await SqlAsync("update galmeliotm_targetdefinitions set allowothercontacts = 0 where targetdefinitionid = @d", ("d", w.Definition));
            var item = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getcontactwisetargetdetails?Contactid={w.A}"))["Result"]).Single(d => (string)d["TargetDefinitionname"] == w.Name);
            Assert.Equal(1500m, (decimal)item["TotalA"]);
            var tags = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/gettagwisetargetdetails?targetdefinitionid={w.Definition}&Contactid={w.A}"))["Result"];
            Assert.Equal(new[] { 1200m, 0m, 0m, 0m }, tags.Single(t => (long)t["TagId"] == w.Pumps)["AchivedList"].Select(v => (decimal)v).ToArray());
        }

        [Fact]
        public async Task TheManagersTeamTreeCarriesEachMembersOwnAndTeamTargets()
        {
            var w = await WorldAsync();
            // The tree is requested with w.M as the helper's second argument. Nodes are keyed by
            // EmployeeId and reduced to target value and parent id.
            var tree = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/createempwisetarget?authToken=x&TargetDefinitionId={w.Definition}", w.M))["Result"])
                .ToDictionary(n => (string)n["EmployeeId"], n => ((decimal)n["TargetValue"], (long?)n["ParentId"]));
            // The "p" node for w.M is the root with no parent, holding the whole team's 2500 + 400
            // = 2900.
            Assert.Equal((2900m, (long?)null), tree[w.M + "p"]);
            // w.M's own node holds 0, because no target names w.M.
            Assert.Equal((0m, (long?)w.M), tree[w.M.ToString()]);
            // w.A's team node under w.M holds w.A's 2500 plus w.B's 400.
            Assert.Equal((2900m, (long?)w.M), tree[w.A + "p"]);
            Assert.Equal((2500m, (long?)w.A), tree[w.A.ToString()]);
            Assert.Equal((400m, (long?)w.A), tree[w.B.ToString()]);
            // Five nodes in total: team and own for w.M, team and own for w.A, and one own node
            // for w.B, who manages nobody.
            Assert.Equal(5, tree.Count);
        }

        [Fact]
        public async Task TheManagersTeamTargetVsAchievementGivesEachNodesPercentage()
        {
            var w = await WorldAsync();
            var tree = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getemployeetargetvsachive?authToken=x&targetdefinitionid={w.Definition}", w.M))["Result"])
                .ToDictionary(n => (string)n["EmployeeId"], n => ((decimal)n["TargetValue"], (decimal)n["AchievedTarget"], (decimal)n["Percentage"]));
            // The team achieved 1200 + 300 = 1500 of 2900, and 1500 / 2900 × 100 = 51.724…, given
            // to two places as 51.72.
            Assert.Equal((2900m, 1500m, 51.72m), tree[w.M + "p"]);
            // w.A achieved 1200 of 2500, which is 48%.
            Assert.Equal((2500m, 1200m, 48m), tree[w.A.ToString()]);
            // w.B achieved 300 of 400, which is 75%.
            Assert.Equal((400m, 300m, 75m), tree[w.B.ToString()]);
        }

        [Fact]
        public async Task EmployeesUnderAManagerAreOfferedByName()
        {
            var w = await WorldAsync();
            // An empty term lists both w.A and w.B under w.M, w.B being reached through w.A. The
            // values are sorted numerically because the reply order is not asserted.
            var all = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getemployeesbymanageridautocomplete?managerid={w.M}&term=&authtoken=x", w.M))["Result"];
            Assert.Equal(new[] { w.A.ToString(), w.B.ToString() }, all.Select(o => (string)o["Value"]).OrderBy(v => long.Parse(v)).ToArray());
            // The term "mee" is expected to match only Meena Iyer.
            var meena = (JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getemployeesbymanageridautocomplete?managerid={w.M}&term=mee&authtoken=x", w.M))["Result"];
            Assert.Equal("Meena Iyer", (string)meena.Single()["Label"]);
        }

        [Fact]
        public async Task TheManagersCustomersCarryTheirTargets()
        {
            var w = await WorldAsync();
            // Rows are keyed by the EmployeeId field, which here holds customer contact ids.
            var customers = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/createcustomerwisetarget?authToken=x&TargetDefinitionId={w.Definition}", w.M))["Result"])
                .ToDictionary(n => (string)n["EmployeeId"], n => (decimal)n["TargetValue"]);
            // Only the two customers whose addresses w.M manages are expected.
            Assert.Equal(2, customers.Count);
            Assert.Equal(5000m, customers[w.C1.ToString()]);
            Assert.Equal(800m, customers[w.C2.ToString()]);
        }

        [Fact]
        public async Task AContactWithAnAliasManagerSeesTheAliasManagersCustomersWithTheirTargets()
        {
            var w = await WorldAsync();
            // After this row, w.B is expected to see the same customers as w.M, although w.B
            // manages no address.
            await SqlAsync("insert into galmeliotm_aliasmanagers (contactid, managerid, tenantid) values (@c, @m, 1)", ("c", w.B), ("m", w.M));
            var customers = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/createcustomerwisetarget?authToken=x&TargetDefinitionId={w.Definition}", w.B))["Result"])
                .ToDictionary(n => (string)n["EmployeeId"], n => (decimal)n["TargetValue"]);
            Assert.Equal(2, customers.Count);
            Assert.Equal(5000m, customers[w.C1.ToString()]);
            Assert.Equal(800m, customers[w.C2.ToString()]);
        }

        [Fact]
        public async Task TheManagersCustomersTargetVsAchievementGivesEachCustomersPercentage()
        {
            var w = await WorldAsync();
            var customers = ((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getcustomertargetvsachive?authToken=x&targetdefinitionid={w.Definition}", w.M))["Result"])
                .ToDictionary(n => (string)n["EmployeeId"], n => ((decimal)n["TargetValue"], (decimal)n["AchievedTarget"], (decimal)n["Percentage"]));
            // C1 achieved 500 + 700 = 1200 of 5000, which is 24%.
            Assert.Equal((5000m, 1200m, 24m), customers[w.C1.ToString()]);
            // C2 achieved 300 of 800, which is 37.5%.
            Assert.Equal((800m, 300m, 37.5m), customers[w.C2.ToString()]);
        }

        [Fact]
        public async Task AnEmployeeWhoManagesNoCustomersGetsNoCustomerTargets()
        {
            var w = await WorldAsync();
            // w.A manages no customer address, so both customer endpoints should return empty
            // arrays.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/createcustomerwisetarget?authToken=x&TargetDefinitionId={w.Definition}", w.A))["Result"]);
            Assert.Empty((JArray)(await _host.GetAsync($"/select/galmelio/tm/targets/getcustomertargetvsachive?authToken=x&targetdefinitionid={w.Definition}", w.A))["Result"]);
        }

        [Fact]
        public async Task ADefinitionReadsByIdAndByNameWithItsTenuresAndTagParent()
        {
            var w = await WorldAsync();
            var byId = (JObject)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitiondetails?targetdefinitionid={w.Definition}"))["Result"];
            Assert.Equal(w.Name, (string)byId["TargetDefinitionName"]);
            // The breakup columns stored by SaveBreakupDatesAsync include the Quarter4 achievement
            // column.
            Assert.Contains("Quarter4A", (string)byId["BreakupColumns"]);
            var byName = (JObject)(await _host.GetAsync($"/select/galmelio/tm/targets/gettargetdefinitiondetailsbytargetname?targetdefinitionname={w.Name}"))["Result"];
            Assert.Equal(w.Definition, (long)byName["TargetDefinitionId"]);
            // The seeded names of tenure type 11 and breakup tenure 13.
            Assert.Equal("Yearly", (string)byName["TenureTypeName"]);
            Assert.Equal("Quarterly", (string)byName["BreakupTenureType"]);
            // TagName is the name of the definition's tag parent.
            Assert.Equal("Products", (string)byName["TagName"]);
        }

        [Fact]
        public async Task ClosingADefinitionMovesItToItsAppsCompletedStage()
        {
            var w = await WorldAsync();
            // Closing should move the definition to Completed, the status-3 stage of the
            // definition's own app.
            var closed = await _host.PostAsync($"/action/galmelio/mobil/targets/changedbptargetdefinitionstatus?targetdefinitionid={w.Definition}");
            Assert.Equal("Stage Change Successfully", (string)closed["Message"]);
            Assert.Equal(w.Completed, await IdAsync("select stageid from galmeliotm_targetdefinitions where targetdefinitionid = @d", ("d", w.Definition)));

            // Id 0 matches no definition, and the reply is expected to carry code 417 with a
            // message, so the post is made with ok: false.
            var missing = await _host.PostAsync("/action/galmelio/mobil/targets/changedbptargetdefinitionstatus?targetdefinitionid=0", ok: false);
            Assert.Equal("417", (string)missing["Code"]);
            Assert.Equal("Target definition not found", (string)missing["Message"]);
        }

        [Fact]
        public async Task RecomputingEveryDefinitionRebuildsItsAchievements()
        {
            var w = await WorldAsync();
            // Achievements are zeroed first, so only the recompute can restore the 1200 + 300 =
            // 1500 total.
            await SqlAsync("update galmeliotm_targetsvsachieve set achieved1 = 0 where targetdefinitionid = @d", ("d", w.Definition));
            var all = await _host.PostAsync("/action/galmelio/tm/targets/updatealltargetvsachievee");
            Assert.Equal("Targets vs achievements updated successfully", (string)all["Message"]);
            Assert.Equal(1500m, Convert.ToDecimal(await SqlAsync("select sum(achieved1) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", w.Definition))));
        }

        [Fact]
        public async Task RefreshingTenureTypesSeedsTheFixedTenuresOnceOnly()
        {
            // Two refreshes in a row both report success. The counts below then show the second
            // one added no duplicates.
            for (var i = 0; i < 2; i++)
                Assert.Equal("Tenure Types are Inserted Successfully", (string)(await _host.PostAsync("/action/galmelio/tm/targetgroups/refreshtenuretypes"))["Message"]);
            // 16 tenure types and 60 breakup tenures, whatever number of refreshes ran before,
            // including those from WorldAsync in other tests.
            Assert.Equal(16L, await IdAsync("select count(*) from galmeliotm_tenuretypes"));
            Assert.Equal(60L, await IdAsync("select count(*) from galmeliotm_breakuptenures"));
            Assert.Equal("Quarterly", (string)await SqlAsync("select tenuretypename from galmeliotm_tenuretypes where tenuretypeid = 13"));
        }

        [Fact]
        public async Task ChangingADefinitionsKeyFieldsClearsItsTargets()
        {
            var w = await WorldAsync();
            // Builds the change form for the world's definition. Only todate varies, and every
            // other field matches the stored definition.
            object Form(string todate) => new
            {
                defaultPKValue = w.Definition,
                requestObject = new { targetdefinitionid = w.Definition.ToString(), targetdefinitionname = w.Name, lobid = w.Lob.ToString(), providerid = w.Provider.ToString(), tagparentid = w.Products.ToString(), allowothercontacts = "1", contacttagparentid = w.Customers.ToString(), tenuretypeid = "11", breakuptenureid = "13", fromdate = "2025-04-01", todate }
            };
            // With unchanged fields, the reply is a success and nothing is deleted.
            var same = await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.DeleteContactTargetActionProvider", Form("2026-03-31"));
            Assert.Equal("Sucess", (string)same["Message"]);
            // All five world targets remain: three employee targets and two customer targets.
            Assert.Equal(5L, await IdAsync("select count(*) from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", w.Definition)));

            // Moving todate to 2026-06-30 changes a key field, so the definition's targets and
            // achievements are expected to be cleared.
            await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.DeleteContactTargetActionProvider", Form("2026-06-30"));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotm_contacttargets where targetdefinitionid = @d", ("d", w.Definition)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", w.Definition)));
        }

        [Fact]
        public async Task ALeadSaveOrStageChangeRecountsTheLeadAndConfirmedCountTargets()
        {
            // Two providers are matched by their uniqueid, and each gets its own one-month
            // definition.
            var definitions = new System.Collections.Generic.List<long>();
            foreach (var (unique, leads) in new[] { ("Galmelio_TM_LeadsCountTargetforEmployee", "(8), (8), (9)"), ("Galmelio_TM_ConfirmedCountTargetforEmployee", "(8), (9), (9)") })
            {
                var provider = await IdAsync(
                    "insert into galmeliotm_targetproviders (providername, uniqueid, calculatedtype, tenantid, updatetargetquery) values ('Leads', @u, 2, 1, " +
                    $"'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, {{{{breakupAchievedcolumns}}}}) select {{{{TargetDefinitionId}}}}, s.emp, {{{{breakupcolumns}}}} from (values {leads}) as s(emp) group by s.emp') returning targetproviderid", ("u", unique));
                // A single breakup column counts employees and writes the count into Achieved1.
                definitions.Add(await IdAsync(
                    "insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, breakuptenureid, breakupcolumns, breakupachievedcolumns, fromdate, todate, tenantid) values ('Leads', @p, 14, 'Count(s.emp) as AprA,', 'Achieved1', '2025-04-01', '2025-04-30', 1) returning targetdefinitionid", ("p", provider)));
            }

            // A lead save is expected to rebuild both definitions. The lead id and name are not
            // part of the provider queries.
            Assert.Equal("Sucess", (string)(await _host.PostAsync("/form/Galmelio.TM.Targets.ActionProviders.LeadsCountTargetActionProvider", new { defaultPKValue = 55, requestObject = new { leadid = 55, leadname = "New lead" } }))["Message"]);
            // Leads (8),(8),(9) count to 8:2 and 9:1.
            Assert.Equal("8:2,9:1", await AchievedAsync(definitions[0]));
            // Confirmed (8),(9),(9) count to 8:1 and 9:2.
            Assert.Equal("8:1,9:2", await AchievedAsync(definitions[1]));

            // The rows are deleted first, so the next assertions can only pass if the stage change
            // itself rebuilds them. The ids go in as one array for = any(@d).
            await SqlAsync("delete from galmeliotm_targetsvsachieve where targetdefinitionid = any(@d)", ("d", definitions.ToArray()));
            // A stage change on versionguid "lead" is expected to give the same counts as the lead
            // save.
            Assert.Equal("Success", (string)(await _host.PostAsync("/field/Galmelio.TM.Targets.ActionProviders.ConfirmedCountStageChangeActionProvider?event=changed", new { versionguid = "lead", oldId = 1, newId = 2 }))["Message"]);
            Assert.Equal("8:2,9:1", await AchievedAsync(definitions[0]));
            Assert.Equal("8:1,9:2", await AchievedAsync(definitions[1]));
        }
    }
}
