/*
 * Tests the host's automation-rule routes end to end: each test writes its own rows straight into
 * the PostgreSQL database through the fixture's SQL helpers, posts to an action or form route,
 * then reads the stored rows or the JSON reply. Most tests start from TaggedContactAsync, which
 * builds a line of business, a tag and a contact that all share one tag group, so rules naming
 * that tag or group match that contact. The database is shared and outlives each test, so names
 * carry a fresh GUID, apps are found or inserted once, and asserts filter on the new ids.
 * Refreshes for one rule or for all rules are checked through UntilAsync, which polls until the
 * expected value shows up.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Automation rules (028) through the host: a contact tagged in a line of business gets what its rules set.</summary>
    [Collection("host")]
    public class AutomationTests
    {
        /// <summary>
        /// The shared host, given to the constructor by xUnit for the "host" collection; every test
        /// sends its HTTP calls through it.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit builds this class once per test and passes in the collection's single HostFixture,
        /// so the host and its database are shared by all tests.
        /// </summary>
        public AutomationTests(HostFixture host) { _host = host; }

        /// <summary>A new contact with a fresh tag in the tag group of a new line of business.</summary>
        private static async Task<(long Contact, long Lob, long Tag)> TaggedContactAsync()
        {
            // A new id used only as the tag group number; the lob and the tag both point at it,
            // and that shared group is what links them.
            var group = NewId();
            // Tenant 1 matches the tenant every other row in these tests uses, so the host finds
            // the rows together.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, taggroupid, tenantid) values (@n, @g, 1) returning lobid", ("n", "Lob " + Guid.NewGuid()), ("g", group));
            var tag = await IdAsync("insert into unibasecmn_tags (tagname, taggroupid, tenantid) values (@n, @g, 1) returning tagid", ("n", "Tag " + Guid.NewGuid()), ("g", group));
            // The contact is tagged with the new tag only, so no other test's rules can match it
            // by tag.
            return (await ContactTaggedAsync(tag), lob, tag);
        }

        /// <summary>The installed app of that unique name (added once to the shared database).</summary>
        private static async Task<long> AppAsync(string uniqueName)
        {
            // Order by id with limit 1 returns the lowest id when an earlier run left several rows
            // with the same unique name.
            var id = await SqlAsync("select installedappid from unibase_installedapps where uniquename = @u order by installedappid limit 1", ("u", uniqueName));
            // Inserts the app only when the select found nothing, so repeated runs reuse one row;
            // the id matters only where a route takes installedappid.
            return id != null ? Convert.ToInt64(id) : await IdAsync("insert into unibase_installedapps (uniquename, groupid, statusid, tenantid) values (@u, 1, 1, 1) returning installedappid", ("u", uniqueName));
        }

        /// <summary>The query's value once it equals the expected one (a refresh run as a background task), else its last value.</summary>
        private static async Task<object> UntilAsync(object expected, string sql, params (string, object)[] p)
        {
            // First read before any waiting, so a value that is already right returns at once.
            var value = await SqlAsync(sql, p);
            // Compares both sides as strings, so a numeric 4000.00 matches the text "4000.00" and
            // a long 7 matches "7"; a null value never matches. The loop reads, then waits 100 ms,
            // for up to 100 tries (about ten seconds plus query time).
            for (var i = 0; i < 100 && !Equals(value?.ToString(), expected.ToString()); i++, await Task.Delay(100)) value = await SqlAsync(sql, p);
            // On timeout the last value is returned, not thrown, so the caller's assert fails and
            // shows the value actually found.
            return value;
        }

        /// <summary>
        /// Refresh by contact is checked right after the post with no polling, so this route is
        /// expected to have written the limit by the time it replies.
        /// </summary>
        [Fact]
        public async Task CreditLimitRuleRefreshByContactSetsTheRulesLimit()
        {
            var (contact, _, tag) = await TaggedContactAsync();
            // Included tags given as the bare tag id; later tests use the pipe form "|id|". With
            // risk amount 5000 the expected limit is that same 5000.
            var rule = await IdAsync("insert into galmeliotransact_creditrules (rulename, includedtags, avgduration, multiple, riskamount, statusid, tenantid) values (@n, @t, 30, 1, 5000, 1, 1) returning creditruleid",
                ("n", "Rule " + Guid.NewGuid()), ("t", tag.ToString()));
            await _host.PostAsync($"/action/galmelio/transact/automationrules/refreshcreditlimitrulebycontactid?contactid={contact}");
            // The contact details row is looked up by both contact and rule, which proves the
            // limit came from this rule.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select creditlimit from galmeliotransact_contactdetails where contactid = @c and creditruleid = @r", ("c", contact), ("r", rule))));
        }

        /// <summary>
        /// Like the credit test, this route is checked at once after the post.
        /// </summary>
        [Fact]
        public async Task PaymentTermRuleRefreshByContactAndLobSetsTheRulesTerm()
        {
            var (contact, lob, tag) = await TaggedContactAsync();
            // lobid is passed as a string while the payment term is fixed at 7.
            var rule = await IdAsync("insert into galmeliotransact_paymenttermrules (paymentrulename, lobid, paymenttermid, includedtags, priorityid, statusid, tenantid) values (@n, @l, 7, @t, 1, 1, 1) returning paymenttermruleid",
                ("n", "Rule " + Guid.NewGuid()), ("l", lob.ToString()), ("t", tag.ToString()));
            await _host.PostAsync($"/action/galmelio/transact/automationrules/refreshpaymenttermrulebycontactandlob?contactid={contact}&lobid={lob}");
            // The contact default row for this contact, lob and term 7 must point back at the new
            // rule.
            Assert.Equal(rule, await IdAsync("select paymenttermruleid from galmeliotransact_contactdefault where contactid = @c and lobid = @l and paymenttermid = 7", ("c", contact), ("l", lob)));
        }

        /// <summary>
        /// The app id is a new number that is never inserted as an app; it only has to match
        /// between the settings row and the query string.
        /// </summary>
        [Fact]
        public async Task SeriesSettingsAreTheRowOfTheLobBranchAndApp()
        {
            // A fresh id keeps these settings rows apart from other runs that also use lob 5 and
            // branch 1.
            var app = NewId();
            var series = await IdAsync("insert into unibase_series (seriesname, statusid, tenantid) values ('Orders', 1, 1) returning seriesid");
            var id = await IdAsync("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, appinstalledappid, installedappid, statusid, tenantid) values (5, 1, @s, @a, @a, 1, 1) returning seriessettingid", ("s", series), ("a", app));
            // At this point only the row without a payment mode exists for this app, so index 0 is
            // that row.
            var result = await _host.GetAsync($"/select/galmelio/transact/seriessettings/getseriessettings?lobid=5&branchid=1&installedappid={app}");
            Assert.Equal(id, (long)result["Result"][0]["SeriesSettingId"]);

            // A second row for the same lob, branch and app, differing only in payment mode 2.
            var cash = await IdAsync("insert into galmeliotransact_seriessettings (lobid, branchid, seriesid, appinstalledappid, installedappid, paymentmodeid, statusid, tenantid) values (5, 1, @s, @a, @a, 2, 1, 1) returning seriessettingid", ("s", series), ("a", app));
            var byMode = await _host.GetAsync($"/select/galmelio/transact/seriessettings/getseriessettingsbypaymentmode?lobid=5&branchid=1&installedappid={app}&paymentmodeid=2");
            Assert.Equal(cash, (long)byMode["Result"][0]["SeriesSettingId"]);
            // Exactly one row comes back, so the lookup by payment mode leaves out the first row,
            // which has no payment mode.
            Assert.Single(byMode["Result"]);
        }

        /// <summary>
        /// Route prefix for the credit, payment term, price code, SKU and template actions.
        /// </summary>
        private const string Rules = "/action/galmelio/transact/automationrules/";
        /// <summary>
        /// Order approval routes take a URL-encoded segment with spaces (%20) before the action
        /// name, as seen where they are used.
        /// </summary>
        private const string OrderApproval = "/action/automationrules/transact/";

        /// <summary>Another new contact given the same tag.</summary>
        private static async Task<long> ContactTaggedAsync(long tag)
        {
            // A contact with a unique name; callers pass a tag they already made, so several
            // contacts can share one tag.
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values (@n, 1) returning contactid", ("n", "Contact " + Guid.NewGuid()));
            // The tag item links the tag to the contact through refid, which is what tag-based
            // rules match on.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @c, 1)", ("t", tag), ("c", contact));
            return contact;
        }

        /// <summary>
        /// Reads one column of the contact default for a contact and lob; when several rows exist,
        /// the one with the lowest id wins, and null comes back when none exists.
        /// </summary>
        private static Task<object> DefaultAsync(string column, long contact, long lob) =>
            SqlAsync($"select {column} from galmeliotransact_contactdefault where contactid = @c and lobid = @l order by contactdefaultid limit 1", ("c", contact), ("l", lob));

        /// <summary>
        /// Walks one credit rule through refresh one, refresh all, copy to a contact, save a
        /// default and add a contact, each step building on the rows the last one left.
        /// </summary>
        [Fact]
        public async Task CreditLimitRuleRefreshOneAndAllUpdateContactSaveDefaultAndAddContact()
        {
            // The credit limit rule app row must exist before the refresh routes run.
            await AppAsync("Galmelio_Extension_Transact_CreditLimitRule_App_CreditLimitRule");
            var (contact, _, tag) = await TaggedContactAsync();
            // Average duration 3, multiple 1 and risk amount 4000, with included tags in the
            // pipe-delimited form.
            var rule = await IdAsync("insert into galmeliotransact_creditrules (rulename, includedtags, avgduration, multiple, riskamount, statusid, tenantid) values (@n, @t, 3, 1, 4000, 1, 1) returning creditruleid",
                ("n", "Rule " + Guid.NewGuid()), ("t", "|" + tag + "|"));
            const string limit = "select creditlimit from galmeliotransact_contactdetails where contactid = @c and creditruleid = @r";
            // Refresh of one rule is polled with UntilAsync; the expected text is "4000.00"
            // because the stored limit has two decimal places.
            await _host.PostAsync($"{Rules}refreshcreditlimitrule?ruleid={rule}");
            Assert.Equal(4000m, Convert.ToDecimal(await UntilAsync("4000.00", limit, ("c", contact), ("r", rule))));
            // Changing the risk amount directly in the table lets the next refresh show whether it
            // rereads the rule.
            await SqlAsync("update galmeliotransact_creditrules set riskamount = 4500 where creditruleid = @r", ("r", rule));
            await _host.PostAsync($"{Rules}refreshcreditlimitrules");
            // After the refresh of all rules the new amount 4500 is asserted at once, without
            // polling.
            Assert.Equal(4500m, Convert.ToDecimal(await SqlAsync(limit, ("c", contact), ("r", rule))));

            // An untagged contact, so any limit it gets comes from the calls below and not from a
            // tag match.
            var other = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values (@n, 1) returning contactid", ("n", "Contact " + Guid.NewGuid()));
            // The body names the rule and contact; the result is read from the contact's own
            // creditlimit column.
            await _host.PostAsync($"{Rules}updatecreditlimitrulecontact", new { CreditRuleId = rule, ContactId = other });
            // Compared as the string "4500", so the contact's creditlimit column comes back as
            // text.
            Assert.Equal("4500", await SqlAsync("select creditlimit from galmeliocrm_contacts where contactid = @c", ("c", other)));
            var form = "/form/Galmelio.Transact.Automation.ActionProviders.AddCreditLimitRuleContactActionProvider";
            // The form body wraps the ids as strings inside requestObject.
            var added = await _host.PostAsync(form, new { requestObject = new { creditruleid = rule.ToString(), contactid = other.ToString() } });
            Assert.Equal(4500m, (decimal)added["Result"]["Obj"]["creditlimit"]);
            // Saving a default with limit 2500 overrides the rule's 4500 in contact details for
            // this contact and rule.
            await _host.PostAsync($"{Rules}savecreditimitruledefaultcontact", new { CreditRuleId = rule, ContactId = other, CreditLimit = 2500 });
            Assert.Equal(2500m, Convert.ToDecimal(await SqlAsync(limit, ("c", other), ("r", rule))));
            // Same form and same pair as before, so the contact is already in the rule.
            var again = await _host.PostAsync(form, new { requestObject = new { creditruleid = rule.ToString(), contactid = other.ToString() } });
            // The second add is refused with this exact message, not applied twice.
            Assert.Equal("Customer Name Already Exist In Included Contact", (string)again["Message"]);
        }

        /// <summary>
        /// Checks a rule that selects contacts by tag group rather than by included tags and drops
        /// those carrying an excluded tag.
        /// </summary>
        [Fact]
        public async Task CreditLimitRuleOfLineOfBusinessTagGroupsLeavesOutItsExcludedContacts()
        {
            await AppAsync("Galmelio_Extension_Transact_CreditLimitRule_App_CreditLimitRule");
            var (contact, lob, tag) = await TaggedContactAsync();
            // The group the helper made for the lob, read back so the blocked tag and group rows
            // share it.
            var group = await IdAsync("select taggroupid from galmeliocmn_lobs where lobid = @l", ("l", lob));
            var blockedTag = await IdAsync("insert into unibasecmn_tags (tagname, taggroupid, tenantid) values (@n, @g, 1) returning tagid", ("n", "Blocked " + Guid.NewGuid()), ("g", group));
            var blocked = await ContactTaggedAsync(blockedTag);
            // Both contacts are put in the group through groupwisetags, each under its own tag, so
            // only the excluded tag tells them apart.
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, tagid, refid, tenantid) values (@g, @t, @a, 1), (@g, @b, @c, 1)", ("g", group), ("t", tag), ("a", contact), ("b", blockedTag), ("c", blocked));
            // No included tags: the rule names the group in taglobids and the blocked tag in
            // excludedtags, both pipe-delimited.
            var rule = await IdAsync("insert into galmeliotransact_creditrules (rulename, excludedtags, taglobids, avgduration, multiple, riskamount, statusid, tenantid) values (@n, @x, @g, 30, 1, 3000, 1, 1) returning creditruleid",
                ("n", "Rule " + Guid.NewGuid()), ("x", "|" + blockedTag + "|"), ("g", "|" + group + "|"));
            const string limit = "select creditlimit from galmeliotransact_contactdetails where contactid = @c and creditruleid = @r";
            await _host.PostAsync($"{Rules}refreshcreditlimitrule?ruleid={rule}");
            Assert.Equal(3000m, Convert.ToDecimal(await UntilAsync("3000.00", limit, ("c", contact), ("r", rule))));
            // Checked after the poll above has seen the other contact's limit, so an absent row
            // here means the blocked contact was left out.
            Assert.Null(await SqlAsync(limit, ("c", blocked), ("r", rule)));
        }

        /// <summary>
        /// Runs refresh one, refresh all and add contact for a payment term rule on the same
        /// contact and lob.
        /// </summary>
        [Fact]
        public async Task PaymentTermRuleRefreshOneAndAllAndAddRuleContact()
        {
            await AppAsync("Galmelio_Extension_Transact_PaymentTermRules_App_PaymentTermRules");
            var (contact, lob, tag) = await TaggedContactAsync();
            var rule = await IdAsync("insert into galmeliotransact_paymenttermrules (paymentrulename, lobid, paymenttermid, includedtags, priorityid, statusid, tenantid) values (@n, @l, 7, @t, 1, 1, 1) returning paymenttermruleid",
                ("n", "Rule " + Guid.NewGuid()), ("l", lob.ToString()), ("t", tag.ToString()));
            // The query parameter here is paymenttermruleid, not ruleid as for credit rules.
            await _host.PostAsync($"{Rules}refreshpaymenttermrule?paymenttermruleid={rule}");
            // Filtering on the rule id proves the contact default came from this rule and holds
            // term 7.
            Assert.Equal("7", (await UntilAsync(7, "select paymenttermid from galmeliotransact_contactdefault where contactid = @c and lobid = @l and paymenttermruleid = @r", ("c", contact), ("l", lob), ("r", rule)))?.ToString());
            // Switching the rule to term 8 lets the next refresh show whether it rereads the rule.
            await SqlAsync("update galmeliotransact_paymenttermrules set paymenttermid = 8 where paymenttermruleid = @r", ("r", rule));
            await _host.PostAsync($"{Rules}refreshpaymenttermrules");
            // No rule filter here: the contact default for this contact and lob must itself now
            // read 8.
            Assert.Equal("8", (await UntilAsync(8, "select paymenttermid from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)))?.ToString());
            var added = await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.AddPaymentTermRuleContactActionProvider",
                new { requestObject = new { paymenttermruleid = rule.ToString(), contactid = contact.ToString(), lobid = lob.ToString() } });
            // Adding a contact that already has a default returns the id of the existing row, the
            // same one DefaultAsync returns.
            Assert.Equal(Convert.ToInt64(await DefaultAsync("contactdefaultid", contact, lob)), (long)added["Result"]["Obj"]["contactdefaultid"]);
        }

        /// <summary>
        /// Moves the price code from 33 to 36 through each refresh route and a direct update, then
        /// checks that adding the contact reuses its row.
        /// </summary>
        [Fact]
        public async Task PriceCodeRuleRefreshesUpdateRuleContactAndAddRuleContact()
        {
            await AppAsync("Galmelio_Extension_Transact_PriceCodeRules_App_PriceCodeRules");
            var (contact, lob, tag) = await TaggedContactAsync();
            var rule = await IdAsync("insert into galmeliotransact_pricecoderules (pricecoderulename, pricecodeid, includedtags, lobid, priorityid, statusid, tenantid) values (@n, 33, @t, @l, 1, 1, 1) returning pricecoderuleid",
                ("n", "Rule " + Guid.NewGuid()), ("t", tag.ToString()), ("l", lob));
            // Refresh by contact and lob is asserted at once, like the other by-contact routes.
            await _host.PostAsync($"{Rules}refreshpricecoderulebycontactandlob?contactid={contact}&lobid={lob}");
            Assert.Equal(33L, Convert.ToInt64(await DefaultAsync("pricecodeid", contact, lob)));
            await SqlAsync("update galmeliotransact_pricecoderules set pricecodeid = 34 where pricecoderuleid = @r", ("r", rule));
            // Refresh of one rule is polled for the new code 34.
            await _host.PostAsync($"{Rules}refreshpricecoderule?pricecoderuleid={rule}");
            Assert.Equal("34", (await UntilAsync(34, "select pricecodeid from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)))?.ToString());
            await SqlAsync("update galmeliotransact_pricecoderules set pricecodeid = 35 where pricecoderuleid = @r", ("r", rule));
            await _host.PostAsync($"{Rules}refreshpricecoderules");
            Assert.Equal("35", (await UntilAsync(35, "select pricecodeid from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)))?.ToString());

            // The id of the row the refreshes wrote, reused by the update and the add below.
            var id = Convert.ToInt64(await DefaultAsync("contactdefaultid", contact, lob));
            // Sets code 36 on that row directly, with the automated flag set to 1.
            await _host.PostAsync($"{Rules}updatepricecoderulecontact", new { ContactDefaultId = id, PriceCodeRuleId = rule, PriceCodeId = 36, ContactId = contact, LobId = lob, IsPriceCodeAutomated = 1 });
            Assert.Equal(36L, Convert.ToInt64(await DefaultAsync("pricecodeid", contact, lob)));
            var added = await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.AddPriceCodeRuleContactActionProvider",
                new { requestObject = new { pricecoderuleid = rule.ToString(), contactid = contact.ToString(), lobid = lob.ToString() } });
            // The add form returns the same row id rather than a new row.
            Assert.Equal(id, (long)added["Result"]["Obj"]["contactdefaultid"]);
        }

        /// <summary>
        /// Each refresh route is checked on a contact tagged just before it, so each must find
        /// contacts it has not seen.
        /// </summary>
        [Fact]
        public async Task OrderApprovalRuleRefreshesUpdateRuleContactAndAddRuleContact()
        {
            await AppAsync("Galmelio_Extension_Transact_OrderApprovalRules_App_OrderApprovalRules");
            var (contact, lob, tag) = await TaggedContactAsync();
            var rule = await IdAsync("insert into galmeliotransact_orderapprovalrules (rulename, lobid, includedtags, statusid, tenantid) values (@n, @l, @t, 1, 1) returning orderapprovalruleid",
                ("n", "Rule " + Guid.NewGuid()), ("l", lob), ("t", "|" + tag + "|"));
            // The route path holds spaces encoded as %20 before the action name, unlike the Rules
            // routes.
            await _host.PostAsync($"{OrderApproval}refresh%20orderapprovalrule%20by%20contact%20and%20lob/refreshorderapprovalrulebycontactandlob?contactid={contact}&lobid={lob}");
            Assert.Equal(rule, Convert.ToInt64(await DefaultAsync("orderapprovalruleid", contact, lob)));
            // Tagged after the first refresh, so only the refresh of one rule below can give this
            // contact a default.
            var second = await ContactTaggedAsync(tag);
            await _host.PostAsync($"{OrderApproval}refresh%20orderapprovalrule/refreshorderapprovalrule?orderapprovalruleid={rule}");
            Assert.Equal(rule.ToString(), (await UntilAsync(rule, "select orderapprovalruleid from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", second), ("l", lob)))?.ToString());
            // Tagged after both earlier refreshes, so only refresh of all rules can reach it.
            var third = await ContactTaggedAsync(tag);
            await _host.PostAsync($"{OrderApproval}refresh%20orderapprovalrules/refreshorderapprovalrules");
            Assert.Equal(rule.ToString(), (await UntilAsync(rule, "select orderapprovalruleid from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", third), ("l", lob)))?.ToString());

            // The row the first refresh made for the first contact, updated next.
            var id = Convert.ToInt64(await DefaultAsync("contactdefaultid", contact, lob));
            await _host.PostAsync($"{OrderApproval}updateorderapprovalrulecontact/updateorderapprovalrulecontact",
                new { ContactDefaultId = id, OrderApprovalRuleId = rule, ContactId = contact, LobId = lob, IsOrderApprovalAutomated = 1, IsOrderApprovalExcluded = 1 });
            // The update with excluded set to 1 leaves the flag true on that row.
            Assert.True((bool)await DefaultAsync("isorderapprovalexcluded", contact, lob));
            var form = "/form/Galmelio.Transact.Automation.ActionProviders.AddOrderApprovalRuleContactActionProvider";
            var refused = await _host.PostAsync(form, new { requestObject = new { orderapprovalruleid = rule.ToString(), contactid = contact.ToString(), lobid = lob.ToString() } });
            Assert.Equal("Customer Name Already Exist In Excluded Contact", (string)refused["Message"]);
            // Uses a different lob id from the one refreshed, and the reply marks the contact as
            // manual.
            var added = await _host.PostAsync(form, new { requestObject = new { orderapprovalruleid = rule.ToString(), contactid = second.ToString(), lobid = (lob + 1).ToString() } });
            Assert.True((bool)added["Result"]["Obj"]["isorderapprovalmanualcontact"]);
        }

        /// <summary>
        /// Refreshes an SKU recommendation by contact twice and by rule once, checking the rule's
        /// collection reaches the contact default.
        /// </summary>
        [Fact]
        public async Task SkuRecommendationRefreshByContactAndOneGiveTheRulesCollection()
        {
            await AppAsync("Galmelio_Extension_Transact_SkuRecommendationRule_App_SkuRecommendationRule");
            var (contact, lob, tag) = await TaggedContactAsync();
            // Read as a raw object, since it is only passed on as a parameter.
            var group = await SqlAsync("select taggroupid from galmeliocmn_lobs where lobid = @l", ("l", lob));
            // A tag group row with the lob's group id, which the helper did not create, plus a
            // link from it to collection 77, which the rule also names.
            await SqlAsync("insert into unibasecmn_taggroups (taggroupid, groupname, tenantid) values (@g, 'Group', 1)", ("g", group));
            await SqlAsync("insert into unibasecmn_tagcollection (taggroupid, collectionid, tenantid) values (@g, 77, 1)", ("g", group));
            var rule = await IdAsync("insert into galmeliotransact_skurecommendation (rulename, collectionid, includedtags, statusid, tenantid) values (@n, 77, @t, 1, 1) returning skurecommendationid",
                ("n", "Rule " + Guid.NewGuid()), ("t", tag.ToString()));
            // Posted twice on purpose; the assert below needs one row afterwards.
            await _host.PostAsync($"{Rules}refreshskurecommendationrulebycontact?contactid={contact}");
            await _host.PostAsync($"{Rules}refreshskurecommendationrulebycontact?contactid={contact}");
            // string_agg over every row for the contact and lob must give exactly "rule|77", so
            // the second refresh did not add a duplicate row.
            Assert.Equal($"{rule}|77", await SqlAsync("select string_agg(skurecommendationid || '|' || collectionid, ',') from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)));
            var second = await ContactTaggedAsync(tag);
            // Refresh by rule must reach the second contact, tagged only after the by-contact
            // refreshes.
            await _host.PostAsync($"{Rules}refreshskurecommendation?skurecommendationid={rule}");
            Assert.Equal(rule.ToString(), (await UntilAsync(rule, "select skurecommendationid from galmeliotransact_contactdefault where contactid = @c", ("c", second)))?.ToString());
        }

        /// <summary>
        /// Checks that comma-separated tag and lob lists sent in the query string are stored
        /// pipe-separated.
        /// </summary>
        [Fact]
        public async Task RuleTagsAreStoredPipeSeparatedOnTheAppsRule()
        {
            var app = await AppAsync("Galmelio_Extension_Transact_PaymentTermRules_App_PaymentTermRules");
            var rule = await IdAsync("insert into galmeliotransact_paymenttermrules (paymentrulename, statusid, tenantid) values (@n, 1, 1) returning paymenttermruleid", ("n", "Rule " + Guid.NewGuid()));
            // The app id tells the route which rule table pkid belongs to, here payment term
            // rules.
            await _host.PostAsync($"/action/unibase/transact/rules/updateruletagsdetailsbytags?includedtags=11,12&excludedtags=13&lobids=5,6&pkid={rule}&installedappid={app}");
            // "11,12" becomes "11|12" and "5,6" becomes "5|6"; a single tag 13 stays as "13", with
            // no pipes added around it.
            Assert.Equal("11|12;13;5|6", await SqlAsync("select includedtags || ';' || excludedtags || ';' || taglobids from galmeliotransact_paymenttermrules where paymenttermruleid = @r", ("r", rule)));
        }

        /// <summary>
        /// Looks up a template setting by app, branch and lob and checks the reply points at the
        /// inserted row and template.
        /// </summary>
        [Fact]
        public async Task TemplateSettingIsTheActiveRowOfTheLobBranchAndApp()
        {
            var app = NewId();
            // This lob has no tag group, since only the settings row refers to it.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values (@n, 1) returning lobid", ("n", "Lob " + Guid.NewGuid()));
            var templateRule = await IdAsync("insert into galmeliotransact_templaterules (statusid, tenantid) values (1, 1) returning templateruleid");
            var template = await IdAsync("insert into galmeliocommunications_templates (templatename, statusid, tenantid) values ('Order', 1, 1) returning templateid");
            var id = await IdAsync("insert into galmeliotransact_templatesettings (templateruleid, templateid, lobid, branchid, appinstalledappid, groupid, statusid, tenantid) values (@r, @t, @l, 1, @a, 1, 1, 1) returning templatesettingid",
                ("r", templateRule), ("t", template), ("l", lob), ("a", app));
            // Sent as a POST under the Rules prefix; Result is a single object, not a list.
            var result = await _host.PostAsync($"{Rules}gettemplatesetting?installedappid={app}&branchid=1&lobid={lob}");
            Assert.Equal(id, (long)result["Result"]["TemplateSettingId"]);
            Assert.Equal(template, (long)result["Result"]["TemplateId"]);
        }

        /// <summary>
        /// Posts the same ledger posting rule twice and checks which tax account settings exist
        /// afterwards, grouped by status.
        /// </summary>
        [Fact]
        public async Task LedgerPostingRuleWritesATaxAccountSettingForEachLobBranchAndTaxGroupAndRetiresTheEarlierOnes()
        {
            // Two lobs (5, 6), two branches (1, 2) and one tax group (7) give 2 × 2 × 1 = 4 tax
            // account rows per post.
            var rule = await IdAsync("insert into galmeliotransact_ledgerpostingrules (lobids, branches, journaltypeid, ledgerid, taxgroupids, statusid, tenantid) values ('|5|6|', '|1|2|', 3, 40, '|7|', 1, 1) returning ledgerpostingruleid");
            var body = new { requestObject = new { RequestObj = new { ledgerpostingruleid = rule }, DocParameters = new[] { new { DocType = "galmeliotransact_ledgerpostingrules", PrimaryKeyColumn = "ledgerpostingruleid",
                Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { ledgerpostingruleid = rule } } } } };
            // The body carries the rule id twice: in RequestObj and in the DocParameters entry
            // naming the table and key column.
            await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.LedgerPostingRuleActionProvider", body);
            await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.LedgerPostingRuleActionProvider", body);
            // Rows are grouped by status, highest status first, each as lob-branch pairs sorted by
            // lob then branch. The expected text has two groups of the same four pairs, statuses 2
            // then 1, so the second post left the first post's rows with status 2 and wrote four
            // new ones with status 1.
            Assert.Equal("2:5-1,5-2,6-1,6-2;1:5-1,5-2,6-1,6-2", await SqlAsync("select string_agg(s, ';' order by statusid desc) from (select statusid, statusid || ':' || string_agg(lobid || '-' || branchid, ',' order by lobid, branchid) s " +
                "from galmeliotransact_taxaccountsettings where ledgerpostingruleid = @r and taxgroupid = 7 and ledgerid = 40 group by statusid) x", ("r", rule)));
        }

        /// <summary>
        /// Builds a zone down to a city, tags two staff ids, and checks that the zone rule assigns
        /// leads to them in turn and that a later lead gets the next one.
        /// </summary>
        [Fact]
        public async Task ZoneRuleGivesTheZonesLeadsItsStaffInTurnAndANewLeadTheNextOne()
        {
            // Zone, state, district and city are chained so that a lead's city belongs to the
            // rule's zone.
            var zone = await IdAsync("insert into galmeliocrm_zones (zonename, tenantid) values ('Zone', 1) returning zoneid");
            var state = await IdAsync("insert into galmeliocrm_states (statename, zoneid, tenantid) values ('State', @z, 1) returning stateid", ("z", zone));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values ('District', @s, 1) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid) values ('City', @d, 1) returning cityid", ("d", district));
            var staff = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values (@n, 1) returning tagid", ("n", "Staff " + Guid.NewGuid()));
            // A fresh id; it and the next number stand for the two staff members.
            var first = NewId();
            // Both staff ids carry the staff tag, which the zone rule names.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @a, 1), (@t, @b, 1)", ("t", staff), ("a", first), ("b", first + 1));
            // The employees tag category is inserted only if it is missing, so the shared database
            // keeps a single row with that unique key.
            if (await SqlAsync("select 1 from unibasecmn_tagcategories where uniquekey = 'Galmelio_Platform_Crm_Crm_TagCategory_Employees'") == null)
                await SqlAsync("insert into unibasecmn_tagcategories (categoryname, uniquekey, statusid, tenantid) values ('Employees', 'Galmelio_Platform_Crm_Crm_TagCategory_Employees', 1, 1)");
            // Leads start with manager 0 and are dated one day plus m minutes ahead, so they sort
            // after existing leads and in the order created.
            const string lead = "insert into galmeliocrm_leads (organizationname, cityid1, managerid, createddate, tenantid) values ('Lead', @c, 0, now() + @m * interval '1 minute' + interval '1 day', 1) returning leadid";
            var leads = new[] { await IdAsync(lead, ("c", city), ("m", 1)), await IdAsync(lead, ("c", city), ("m", 2)), await IdAsync(lead, ("c", city), ("m", 3)) };
            var rule = await IdAsync("insert into galmeliotransact_zonerules (zoneid, tagid, ruletype, tenantid) values (@z, @t, 1, 1) returning zoneruleid", ("z", zone), ("t", staff));
            await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.ZoneRuleConfigureActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliotransact_zonerules",
                PrimaryKeyColumn = "zoneruleid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { zoneruleid = rule, ruletype = 1, tagid = staff, zoneid = zone } } } } });
            // Three leads in id order get first, first + 1, then first again, so staff are handed
            // out in turn and wrap around.
            Assert.Equal($"{first},{first + 1},{first}", await SqlAsync("select string_agg(managerid::text, ',' order by leadid) from galmeliocrm_leads where leadid = any(@l)", ("l", leads)));
            // Each lead has a follower row whose contact is its manager, so the count is 3.
            Assert.Equal(3L, await IdAsync("select count(*) from galmeliocrm_leads l join unibase_followers f on f.followid = l.leadid and f.contactid = l.managerid where l.leadid = any(@l)", ("l", leads)));

            // The turn follows the newest lead that has a manager (in the whole database): after this zone's staff member, the next one; else the first.
            var last = await IdAsync("select managerid from galmeliocrm_leads where managerid != 0 order by createddate desc limit 1");
            // Dated four minutes ahead, after the three leads above.
            var next = await IdAsync(lead, ("c", city), ("m", 4));
            await _host.PostAsync("/form/Galmelio.Transact.Automation.ActionProviders.ZoneRuleConfigureActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliocrm_leads",
                PrimaryKeyColumn = "leadid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { leadid = next, cityid1 = city } } } } });
            // If the newest managed lead went to the first staff member, the new lead gets first +
            // 1; otherwise it gets first.
            Assert.Equal(last == first ? first + 1 : first, await IdAsync("select managerid from galmeliocrm_leads where leadid = @l", ("l", next)));
            Assert.Equal(1L, await IdAsync("select count(*) from unibase_followers where followid = @l", ("l", next)));
        }

        /// <summary>
        /// Posts the same form twice for one contact and lob, first marking the payment term manual
        /// with term 9, then not manual with term 0.
        /// </summary>
        [Fact]
        public async Task PaymentTermAndPriceCodeFormSavesAManualTermAndClearsItWhenNoLongerManual()
        {
            var (contact, lob, _) = await TaggedContactAsync();
            var form = "/form/Galmelio.Transact.Automation.ActionProviders.PaymentTermRuleAndPriceCodeRuleActionProvider";
            // All values are strings; the price code stays not manual with code 0 in both posts.
            await _host.PostAsync(form, new { defaultPKValue = contact, requestObject = new { lobid = lob.ToString(), manualpaymentterm = "true", paymenttermid = "9", contactid = contact.ToString(), manualpricecode = "false", pricecodeid = "0" } });
            Assert.Equal("9|true", await SqlAsync("select paymenttermid || '|' || manualpaymentterm from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)));
            // With manual false and term 0 the row keeps manual false and term 0, rather than the
            // earlier 9.
            await _host.PostAsync(form, new { defaultPKValue = contact, requestObject = new { lobid = lob.ToString(), manualpaymentterm = "false", paymenttermid = "0", contactid = contact.ToString(), manualpricecode = "false", pricecodeid = "0" } });
            Assert.Equal("0|false", await SqlAsync("select paymenttermid || '|' || manualpaymentterm from galmeliotransact_contactdefault where contactid = @c and lobid = @l", ("c", contact), ("l", lob)));
        }
    }
}
