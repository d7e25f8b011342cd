using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>Automation rules (028) through the host: a contact tagged in a line of business gets what its rules set.</summary>
    [Collection("host")]
    public class AutomationTests
    {
        private readonly HostFixture _host;

        public AutomationTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await Sql(sql, p));

        /// <summary>A new contact with a fresh tag in the tag group of a new line of business.</summary>
        private static async Task<(long Contact, long Lob, long Tag)> TaggedContactAsync()
        {
            var group = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var lob = await Id("insert into galmeliocmn_lobs (lobname, taggroupid, tenantid) values (@n, @g, 1) returning lobid", ("n", "Lob " + Guid.NewGuid()), ("g", group));
            var tag = await Id("insert into unibasecmn_tags (tagname, taggroupid, tenantid) values (@n, @g, 1) returning tagid", ("n", "Tag " + Guid.NewGuid()), ("g", group));
            var contact = await Id("insert into galmeliocrm_contacts (contactname, tenantid) values (@n, 1) returning contactid", ("n", "Contact " + Guid.NewGuid()));
            await Sql("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @c, 1)", ("t", tag), ("c", contact));
            return (contact, lob, tag);
        }

        [Fact]
        public async Task CreditLimitRuleRefreshByContactSetsTheRulesLimit()
        {
            var (contact, _, tag) = await TaggedContactAsync();
            var rule = await Id("insert into galmeliotransact_creditrules (rulename, includedtags, avgduration, multiple, riskamount, statusid, tenantid) values (@n, @t, 30, 1, 5000, 1, 1) returning creditruleid",
                ("n", "Rule " + Guid.NewGuid()), ("t", tag.ToString()));
            await _host.PostAsync($"/action/galmelio/transact/automationrules/refreshcreditlimitrulebycontactid?contactid={contact}");
            Assert.Equal(5000m, Convert.ToDecimal(await Sql("select creditlimit from galmeliotransact_contactdetails where contactid = @c and creditruleid = @r", ("c", contact), ("r", rule))));
        }

        [Fact]
        public async Task PaymentTermRuleRefreshByContactAndLobSetsTheRulesTerm()
        {
            var (contact, lob, tag) = await TaggedContactAsync();
            var rule = await Id("insert into galmeliotransact_paymenttermrules (paymentrulename, lobid, paymenttermid, includedtags, priorityid, statusid, tenantid) values (@n, @l, 7, @t, 1, 1, 1) returning paymenttermruleid",
                ("n", "Rule " + Guid.NewGuid()), ("l", lob.ToString()), ("t", tag.ToString()));
            await _host.PostAsync($"/action/galmelio/transact/automationrules/refreshpaymenttermrulebycontactandlob?contactid={contact}&lobid={lob}");
            Assert.Equal(rule, Convert.ToInt64(await Sql("select paymenttermruleid from galmeliotransact_contactdefault where contactid = @c and lobid = @l and paymenttermid = 7", ("c", contact), ("l", lob))));
        }

        [Fact]
        public async Task SeriesSettingsAreTheRowOfTheLobBranchAndApp()
        {
            var app = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var id = await Id("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, appinstalledappid, installedappid, statusid, tenantid) values (5, 1, 44, @a, @a, 1, 1) returning seriessettingid", ("a", app));
            var result = await _host.GetAsync($"/select/galmelio/transact/seriessettings/getseriessettings?lobid=5&branchid=1&installedappid={app}");
            Assert.Equal(id, (long)result["Result"][0]["SeriesSettingId"]);
        }
    }
}
