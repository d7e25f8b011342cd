/*
 * Runs the organization update form through the shared host and checks what it does when an
 * organization is moved to the Account stage. Each test first calls SetUpAsync, which builds the
 * tenant, the customers app's stages, a contact with its organization in a new Prospect stage, the
 * doc types and the reference series, and returns the ids the assertions need. Then the test posts
 * the move and reads back the returned object and the rows in the database. The statically
 * imported HostFixture helpers (SqlAsync, IdAsync, AppAsync, StageStatusAsync, NewId) talk to the
 * same database the host uses. Under xUnit, the "host" collection shares one fixture and keeps
 * these tests from running in parallel with the collection's other tests.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 UpdateOrganizationPreActionProvider through the host: an organization moved to the account
    /// stage gets its reference number, merged tags, account name, account doc type, the customers tag item
    /// and the account stage's status.</summary>
    [Collection("host")]
    public class UpdateOrganizationTests
    {
        /// <summary>
        /// Route key the host resolves to the organization update action; every post in this class
        /// goes to it.
        /// </summary>
        private const string Path = "/form/Galmelio_ADMIN_CRM_CRM_ACTION_UpdateOrganization";
        private readonly HostFixture _host;

        public UpdateOrganizationTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task AnOrganizationMovedToTheAccountStageIsMadeAnAccount()
        {
            // The fresh organization sits in a Prospect stage, so posting stageid as the Account
            // stage is the move under test.
            var (org, account, accountStatus, partner, next) = await SetUpAsync();

            // idValue and defaultPKValue both carry the organization id. The doc parameter names
            // the organizations table, and the provider swaps its DocTypeId (checked below).
            // organizationfullname is posted empty so that it can be filled from accountname.
            var result = await _host.PostAsync(Path, new
            {
                idValue = org,
                defaultPKValue = org,
                docParametersList = new[] { new { docType = "galmeliocrm_organizations" } },
                requestObject = new
                {
                    stageid = account.ToString(), contactid = org.ToString(), orgtype = "Channel Partner", accountname = "Kiran Traders Pvt Ltd",
                    organizationfullname = "", PAN = "ABCDE1234F", OrganizationRelationshipScore = "5", OrganizationKamGrade = "A"
                }
            });

            var obj = result["Result"]["Obj"];
            // The reference is the series prefix plus the series' next number, padded to four
            // digits. With the seeded series (next 7), "ORG" + "7".PadLeft(4,'0') gives "ORG0007".
            // next is read from the database because an existing series may already have moved on.
            Assert.Equal("ORG" + next.ToString().PadLeft(4, '0'), (string)obj["organizationreference"]);
            // Relationship score "5" and KAM grade "A" are joined with a comma into the tags
            // field.
            Assert.Equal("5,A", (string)obj["OrganizationTags"]);
            // The grade, account name and PAN come back null. They were consumed into other fields
            // and are not saved as posted.
            Assert.Null(obj["OrganizationKamGrade"]);
            Assert.Null(obj["accountname"]);
            Assert.Null(obj["PAN"]);
            // The empty full name was filled from the posted account name.
            Assert.Equal("Kiran Traders Pvt Ltd", (string)obj["organizationfullname"]);
            // The status is the Account stage's stagestatusid, read in SetUpAsync rather than
            // assumed to be the "Active" status.
            Assert.Equal(accountStatus, (long)obj["statusid"]);
            Assert.Equal("Automatically Updated To Active While Moving To Account", (string)obj["orgstatusremarks"]);
            // The first doc parameter's type becomes the "Channel Partner" doc type, matching the
            // posted orgtype.
            Assert.Equal(partner, (long)result["Result"]["DocParameterList"][0]["DocTypeId"]);
            // Exactly one tag item with tagid 1 and entityurn 2070 is written for the
            // organization, so a repeated move must not duplicate it.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tagitems where refid = @o and tagid = 1 and entityurn = 2070", ("o", org)));
        }

        [Fact]
        public async Task TheKindOfOrganizationIsTaggedUnderItsGroup()
        {
            // Only the organization and the Account stage are needed here; the other tuple values
            // are discarded.
            var (org, account, _, _, _) = await SetUpAsync();
            // "on conflict do nothing" lets the fixed group id 2 survive repeated runs against the
            // same database.
            await SqlAsync("insert into unibasecmn_taggroups (taggroupid, groupname, tenantid) values (2, 'Kind Of Organization', 1) on conflict do nothing");
            // The tag's name equals the orgtype posted below, which is how the provider finds it
            // under group 2.
            var kind = await IdAsync("insert into unibasecmn_tags (tagname, shortcode, parentrootid, tenantid) values ('Channel Partner', 'CP', 2, 1) returning tagid");
            // The group's parentrootid is pointed at the new tag.
            await SqlAsync("update unibasecmn_taggroups set parentrootid = @k where taggroupid = 2", ("k", kind));

            // defaultPKValue is 77, deliberately unlike the organization id, so the assertion can
            // show the tag item's entityurn comes from it.
            await _host.PostAsync(Path, new
            {
                idValue = org,
                defaultPKValue = 77,
                requestObject = new { stageid = account.ToString(), contactid = org.ToString(), orgtype = "Channel Partner" }
            });

            // One tag item links the organization to this run's tag under group 2, with entityurn
            // 77 from the posted defaultPKValue.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tagitems where refid = @o and tagid = @k and parentrootid = 2 and entityurn = 77", ("o", org), ("k", kind)));
            // At least one, not exactly one, because the query is not limited to this run's tag
            // and other runs leave same-named tags behind.
            Assert.True(await IdAsync("select count(*) from unibasecmn_tags where tagname = 'Channel Partner' and parentrootid = 2 and ispopular") >= 1);
        }

        /// <summary>
        /// Shared setup for both tests. Rows that must be unique per app or table are inserted only
        /// when absent and then read back, while per-test rows (Prospect stage, contact, Channel
        /// Partner doc type) are new on every call.
        /// </summary>
        private static async Task<(long Org, long Account, long AccountStatus, long Partner, long Next)> SetUpAsync()
        {
            // Tenant 1, which every inserted row references.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (1, 'Tenant') on conflict do nothing");
            const string customers = "Galmelio_ADMIN_CRM_CRM_ACTION_Customers";
            var app = await AppAsync(customers);
            // The "Active" stage status used for both stages created here.
            var active = await StageStatusAsync(1, "Active");
            // The Account stage is created only if the app has none, matched case-insensitively,
            // so every run shares one.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Account', @s, 1 where not exists (select 1 from unibase_stages where installedappid = @a and lower(stagename) = 'account')", ("a", app), ("s", active));
            var account = await IdAsync("select stageid from unibase_stages where installedappid = @a and lower(stagename) = 'account'", ("a", app));
            // Read back because an Account stage that already existed may carry a status other
            // than "Active".
            var accountStatus = await IdAsync("select stagestatusid from unibase_stages where stageid = @s", ("s", account));
            var prospect = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Prospect', @s, 1) returning stageid", ("a", app), ("s", active));
            // The organization row reuses the contact's id as organizationid (next line), which is
            // why one id serves as org everywhere.
            var org = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, 'Kiran Traders', 1, 1) returning contactid", ("c", NewId()));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, installedappid, stageid, statusid, tenantid) values (@o, @a, @s, 1, 1)", ("o", org), ("a", app), ("s", prospect));
            // A new "Channel Partner" doc type on every call; its id is what the move must put on
            // the doc parameter.
            var partner = await IdAsync("insert into unibase_doctypes (doctypename, classid, tenantid) values ('Channel Partner', 20, 1) returning doctypeid");
            await SqlAsync("insert into unibase_doctypes (doctypename, tablename, tenantid) select 'Organizations', 'galmeliocrm_organizations', 1 where not exists (select 1 from unibase_doctypes where tablename = 'galmeliocrm_organizations')");
            // The lowest id wins if more than one organizations doc type exists, matching how the
            // series is keyed on tableurn.
            var orgTable = await IdAsync("select doctypeid from unibase_doctypes where tablename = 'galmeliocrm_organizations' order by doctypeid limit 1");
            // Seeds the reference series (prefix ORG, next 7, padding 4) for the organizations
            // table and column 3137, only if none exists yet.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tableurn, columnurn, tenantid) select 'Organization Reference', 'ORG', 7, 4, @t, 3137, 1 where not exists (select 1 from unibase_series where tableurn = @t and columnurn = 3137)", ("t", orgTable));
            var next = await IdAsync("select nextnumber from unibase_series where tableurn = @t and columnurn = 3137 order by seriesid limit 1", ("t", orgTable));
            return (org, account, accountStatus, partner, next);
        }
    }
}
