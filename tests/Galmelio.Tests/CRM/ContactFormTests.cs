/*
 * Tests CRM contact action providers end to end through a shared host. Each test seeds rows with
 * raw SQL through the fixture's static helpers. It then posts either to a provider by its full
 * class name or to a form save route whose actions it registered first. Finally it checks the
 * reply's Message or Result together with rows read back from the database. All tests share the
 * "host" collection fixture and so one database, so most seeded keys and unique names come from
 * NewId or a GUID. Shared rows such as tenant 1 are inserted only when absent, and
 * OrganizationAsync and StagedOrganizationAsync build the organizations most tests start from.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 form actions of contacts, their tags, e-mails, GSTINs, followers and managers through the host
    /// (by provider class name).</summary>
    [Collection("host")]
    public class ContactFormTests
    {
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit hands the single "host" collection fixture to this constructor; the field is kept
        /// for PostAsync, while the SQL helpers are reached statically.
        /// </summary>
        public ContactFormTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Turns a class name into a route, so "TagLogPreActionProvider" posts to
        /// "/form/Galmelio.CRM.Contacts.ActionProviders.TagLogPreActionProvider"; every call passes
        /// ok: false, and several tests read failure messages such as "Organization Name Exists"
        /// from the reply.
        /// </summary>
        private Task<JToken> FormAsync(string provider, object body) =>
            _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders." + provider, body, ok: false);

        /// <summary>An organization of the name (its contact row too), type 1.</summary>
        private static async Task<long> OrganizationAsync(string name, string cin = null)
        {
            // One NewId serves as both contactid and organizationid, so the organization and its
            // contact row share a key and later lookups by either table reach the same value.
            var org = NewId();
            // The versionguid is "g-" plus the id, which the follower test expects back as
            // followguid; cin stays null unless given.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, cin, versionguid, statusid, tenantid) values (@o, @n, @c, @g, 1, 1)", ("o", org), ("n", name), ("c", cin), ("g", "g-" + org));
            // Organization type 1 here contrasts with the type 2 the contact provider gives a
            // person without an organization.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, statusid, tenantid) values (@o, 1, 1, 1)", ("o", org));
            return org;
        }

        [Fact]
        public async Task TagsTakenOffAContactAreLogged()
        {
            // No contact row is inserted; the id only serves as the tag items' refid and as the
            // userid the log is searched by.
            var contact = NewId();
            var (kept, dropped) = (await IdAsync("insert into unibasecmn_tags (tagname, statusid, tenantid) values ('Gold', 1, 1) returning tagid"), await IdAsync("insert into unibasecmn_tags (tagname, statusid, tenantid) values ('Silver', 1, 1) returning tagid"));
            // Both tags start attached to the contact, so the request below keeps one and drops
            // the other.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, statusid, tenantid) values (@k, @c, 1, 1), (@d, @c, 1, 1)", ("k", kept), ("d", dropped), ("c", contact));

            // TagControl is JSON inside a string: an array whose first element lists the tags that
            // stay, so with kept = 7 it reads [{"TagItems":[{"TagId":7}]}] and the dropped tag is
            // the one missing.
            var result = await FormAsync("TagLogPreActionProvider", new { requestObject = new { contactid = contact, TagControl = "[{\"TagItems\":[{\"TagId\":" + kept + "}]}]" } });

            Assert.Equal("Success", (string)result["Message"]);
            // string_agg joins all logged tag ids with commas, so the assertion holds only if the
            // dropped tag alone was logged; logging both would give a list such as "7,8".
            Assert.Equal(dropped.ToString(), (await SqlAsync("select string_agg(tagid::text, ',') from galmeliocrm_taglogs where userid = @c", ("c", contact))).ToString());
        }

        [Fact]
        public async Task AnOrganizationsCinAndGroupChangesAreLoggedAndItsLinesOffered()
        {
            var org = await OrganizationAsync("Acme", "C-OLD");
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, statusid, tenantid) values (@u, 'Customers', 'galmeliocrm_organizations', 1, 1) returning installedappid", ("u", "Customers" + NewId()));
            // Inserted only if tenant 1 is absent, so whichever test runs first creates it and
            // later ones leave it.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            var status = await StageStatusAsync(1, "Lead");
            // Two stages of one app: "Lead" under the status made from 1, "Customer" under the one
            // made from 2; the request moves the organization from the first to the second.
            var (from, to) = (await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Lead', @s, 1, 1) returning stageid", ("a", app), ("s", status)),
                await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Customer', @s, 1, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(2))));
            // Places the organization at the Lead stage of the new app and sets versionguid to
            // "g-" plus its id.
            await SqlAsync("update galmeliocrm_organizations set installedappid = @a, stageid = @s, versionguid = @g where organizationid = @o", ("a", app), ("s", from), ("g", "g-" + org), ("o", org));
            var group = NewId();
            // The line of business belongs to a tag group keyed by a fresh id, which the second
            // call must offer back as a key.
            await SqlAsync("insert into galmeliocmn_lobs (lobname, taggroupid, isactive, statusid, tenantid) values ('Retail', @g, 1, 1, 1)", ("g", group));

            // The request carries the new CIN, group 3 and the target stage but no old CIN, so the
            // "C-OLD" logged below can only come from the stored contact.
            var logged = await FormAsync("UpdateCinLogPreActionProvider", new { requestObject = new { organizationid = org, organizationgroupid = 3, cin = "C-NEW", stageid = to } });
            // An empty request object suffices for listing lines; the reply's TagControl string is
            // searched for the group key.
            var lines = await FormAsync("LobsAssigntoPreActionProvider", new { requestObject = new { } });

            Assert.Equal("Success", (string)logged["Message"]);
            // The log row joins old CIN, new CIN and newid, and newid holds the requested group,
            // giving "C-OLD|C-NEW|3".
            Assert.Equal("C-OLD|C-NEW|3", await SqlAsync("select oldcin || '|' || newcin || '|' || newid from galmeliocrm_groupchangelogs where organizationid = @o", ("o", org)));
            Assert.Equal(to, await IdAsync("select stageid from galmeliocrm_organizations where organizationid = @o", ("o", org)));
            // TagControl is checked as text, so the key must appear as "key": directly followed by
            // the group id, with no space.
            Assert.Contains("\"key\":" + group, (string)lines["Result"]["Obj"]["TagControl"]);
        }

        [Fact]
        public async Task AHallHearsTheSessionsCase()
        {
            // The hall starts on case 5, so a switch to case 9 is visible afterwards.
            var hall = await IdAsync("insert into galmeliosm_hall (activecaseid, statusid, tenantid) values (5, 1, 1) returning hallid");

            var result = await FormAsync("SessionCasesPreActionProvider", new { requestObject = new { caseid = 9, hallid = hall } });

            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(9, await IdAsync("select activecaseid from galmeliosm_hall where hallid = @h", ("h", hall)));
        }

        [Fact]
        public async Task ANewContactIsAPersonUnlessNamedWithAnOrganizationAndAnOrganizationNameIsTakenOnce()
        {
            // The GUID suffix makes the name unique in the shared database, so the duplicate check
            // can only match the organization seeded next.
            var name = "Acme " + Guid.NewGuid().ToString("N");
            await OrganizationAsync(name);

            // An empty organizationid means the contact stands alone; the reply's Obj then carries
            // organizationtypeid 2.
            var person = await FormAsync("ContactPreActionProvider", new { requestObject = new { organizationid = "", contactname = "Person " + Guid.NewGuid().ToString("N"), phonenumber = "98" } });
            // Here organizationid holds the organization's name rather than a key, and that name
            // already exists.
            var taken = await FormAsync("ContactPreActionProvider", new { requestObject = new { organizationid = name, contactname = "Owner", phonenumber = "98" } });

            Assert.Equal(2, (int)person["Result"]["Obj"]["organizationtypeid"]);
            Assert.Equal("Organization Name Exists", (string)taken["Message"]);

            // a name with an apostrophe is found as it is stored
            var quoted = "O'Neil " + Guid.NewGuid().ToString("N");
            await OrganizationAsync(quoted);
            var takenQuoted = await FormAsync("ContactPreActionProvider", new { requestObject = new { organizationid = quoted, contactname = "Owner", phonenumber = "98" } });
            Assert.Equal("Organization Name Exists", (string)takenQuoted["Message"]);
        }

        [Fact]
        public async Task AContactsFirstEmailBecomesItsDefaultAndAValidGstinIsSaved()
        {
            var contact = NewId();
            // defaultemailid starts at 0, so the contact has no default email before the post
            // action runs.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultemailid, statusid, tenantid) values (@c, 'Bravo', 0, 1, 1)", ("c", contact));
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, statusid, tenantid) values (@c, 'b@x.in', 1, 1) returning contactemailid", ("c", contact));

            // The post action learns of the saved email only through DocParameters, which name its
            // table, key column and key value; RequestObj stays empty.
            var defaults = await FormAsync("ContactValidateDefaultPostActionProvider", new { requestObject = new { RequestObj = new { },
                DocParameters = new[] { new { DocType = "galmeliocrm_contactemails", PrimaryKeyColumn = "contactemailid", Parameters = new { contactemailid = email } } } } });
            // gstindetailid carries the GSTIN text in the request, while the reply returns a
            // numeric gstindetailid under Obj that the query below uses to find the saved gstinno.
            var gstin = await FormAsync("SaveGstinDetailsActionProvider", new { requestObject = new { gstindetailid = "29ABCDE1234F1Z5", contactid = contact } });
            var invalid = await FormAsync("SaveGstinDetailsActionProvider", new { requestObject = new { gstindetailid = "29-bad", contactid = contact } });

            Assert.Equal("Success", (string)defaults["Message"]);
            // Both defaultemailid and defaultloginemail must equal the key of the contact's only
            // email.
            Assert.Equal($"{email}|{email}", await SqlAsync("select defaultemailid || '|' || defaultloginemail from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            Assert.Equal("29ABCDE1234F1Z5", await SqlAsync("select gstinno from galmeliocrm_gstindetails where gstindetailid = @g", ("g", (long)gstin["Result"]["Obj"]["gstindetailid"])));
            Assert.Equal("Please Enter Valid GST No.", (string)invalid["Message"]);
        }

        [Fact]
        public async Task AContactsNewEmailAndNumberChangeItsUsersLoginAndNoOtherUsers()
        {
            // The contact's user and another tenant's have no unibase id.
            var (contact, other) = (NewId(), NewId());
            // Both defaults start at 0, so the email and number saved below are the contact's
            // first.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultemailid, defaultnumberid, statusid, tenantid) values (@c, 'Kumar', 0, 0, 1, 1)", ("c", contact));
            // The contact's user shares the contact's id; the other user sits in a tenant numbered
            // by its own id and must keep its email and phone.
            await SqlAsync("insert into unibasecmn_users (userid, username, emailaddress, phonenumber, statusid, tenantid) values (@c, 'Kumar', 'old@x.in', '9800000000', 1, 1), (@o, 'Other', 'other@x.in', '9811111111', 1, @o)", ("c", contact), ("o", other));
            // Creates a fresh form over the given table and key, then attaches the two contact
            // post actions by looking the form up by its unique name.
            async Task<string> DefaultsFormAsync(string table, string pk)
            {
                var form = table + NewId();
                await AddFormAsync(form, table, pk);
                // If the form lookup finds no row, the insert-select adds no action and the save
                // below runs without them.
                foreach (var action in new[] { "ContactValidateDefault", "ContactDefaults" })
                    await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) select @n, @c, formid from unibase_forms where uniquename = @f",
                        ("n", action), ("c", $"Galmelio.CRM.Contacts.ActionProviders.{action}PostActionProvider"), ("f", form));
                return form;
            }

            // Key 0 saves a new email row through the form route, so the registered actions run as
            // part of the save instead of being posted directly.
            await _host.PostAsync($"/forms/{await DefaultsFormAsync("galmeliocrm_contactemails", "contactemailid")}/save", new { contactemailid = 0, contactid = contact, emailaddress = "kumar@x.in" });
            await _host.PostAsync($"/forms/{await DefaultsFormAsync("galmeliocrm_contactnumbers", "contactnumberid")}/save", new { contactnumberid = 0, contactid = contact, phonenumber = "9822222222", phonetype = 1 });

            Assert.Equal("kumar@x.in|9822222222", await SqlAsync("select emailaddress || '|' || phonenumber from unibasecmn_users where userid = @c", ("c", contact)));
            Assert.Equal("other@x.in|9811111111", await SqlAsync("select emailaddress || '|' || phonenumber from unibasecmn_users where userid = @o", ("o", other)));
        }

        [Fact]
        public async Task AFollowerIsAddedOnceWithTheFollowedContactsGuid()
        {
            var cin = "C" + NewId();
            var org = await OrganizationAsync("Acme", cin);
            var (follower, other) = (NewId(), NewId());
            await SqlAsync("insert into unibase_followers (followid, contactid, tenantid) values (@o, @u, 1)", ("o", org), ("u", follower));

            var again = await FormAsync("FollowerPreActionProvider", new { requestObject = new { followid_cin = cin, userid = follower, followid = org, followguid = "" } });
            var added = await FormAsync("FollowerPreActionProvider", new { requestObject = new { followid_cin = cin, userid = other, followid = org, followguid = "" } });

            Assert.Equal("Follower Already Exists", (string)again["Message"]);
            Assert.Equal("g-" + org, (string)added["Result"]["Obj"]["followguid"]);
        }

        [Fact]
        public async Task AnOrgContactsNameIsTakenOncePerOrganizationAndANewOneIsKeyedByItsContact()
        {
            var orgName = "Acme " + Guid.NewGuid().ToString("N");
            var org = await OrganizationAsync(orgName);
            var (first, second) = (NewId(), NewId());
            foreach (var (person, name) in new[] { (first, "Ravi"), (second, "Anil") })
            {
                await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@p, @n, 1, 1)", ("p", person), ("n", name));
                await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, statusid, tenantid) values (@p, @n, @u, 1, 1)", ("p", person), ("n", name), ("u", "U" + person));
                await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, contactid, statusid, tenantid) values (@p, @o, @p, 1, 1)", ("p", person), ("o", org));
            }
            var form = "OrgContacts" + NewId();
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, parenttablename, parentpkcolumn, tenantid) values (@f, 'galmeliocrm_orgcontacts', 'orgcontactid', 'galmeliocrm_contacts', 'contactid', 1)", ("f", form));
            await AddFormActionAsync(form, "SpocValidation", "Galmelio.CRM.Contacts.ActionProviders.SpocValidationPreActionProvider");
            // Each save sends the same id as orgcontactid and contactid, matching the seeding; id
            // 0 asks for a new row.
            Task<JToken> SaveAsync(long person, string name) => _host.PostAsync($"/forms/{form}/save", new { orgcontactid = person, contactid = person, orgid = org, contactname = name }, ok: false);

            // The second person tries the first's name in lower case, and the check treats it as
            // the same name.
            var taken = await SaveAsync(second, "ravi");
            // Saving the first person under its own name is not a duplicate, and its key comes
            // back as Result.
            var own = await SaveAsync(first, "Ravi");
            // A new org contact is keyed by its new contact (its table gives no key of its own).
            var added = await SaveAsync(0, "New Spoc");

            // The message quotes the stored "Ravi" rather than the requested "ravi", followed by
            // the organization's name.
            Assert.Equal("Ravi Already Exists for Organization : " + orgName, (string)taken["Message"]);
            // The refused save leaves the second contact's name as it was.
            Assert.Equal("Anil", await SqlAsync("select contactname from galmeliocrm_contacts where contactid = @p", ("p", second)));
            Assert.Equal(first, (long)own["Result"]);
            Assert.Equal("Saved", (string)added["Message"]);
            // Contacts are joined on orgcontactid, so the new org contact's key must equal the new
            // contact's id, which is also Result and the stored contactid, with orgid the
            // organization.
            Assert.Equal($"New Spoc|{added["Result"]}|{org}", await SqlAsync("select c.contactname || '|' || o.contactid || '|' || o.orgid from galmeliocrm_orgcontacts o join galmeliocrm_contacts c on c.contactid = o.orgcontactid where o.orgcontactid = @k", ("k", (long)added["Result"])));
        }

        [Fact]
        public async Task AManagerChangeMovesTheLinesOpportunitiesInItsPeriod()
        {
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, statusid, tenantid) values (@u, 'Change Managers', 'galmeliocrm_changemanagers', 1, 1) returning installedappid", ("u", "ChangeManagers" + NewId()));
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, statusid, tenantid) values (@a, 'Draft', @ss, 0, 1, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            var applied = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, statusid, tenantid) values (@a, 'Applied', @ss, 1, 1, 1) returning stageid", ("ss", await StageStatusAsync(2)), ("a", app));
            // The change starts at Draft, the stage with index 0, and its versionguid "cm-" plus
            // the app id is what moved opportunities must carry as remoteid.
            var change = await IdAsync("insert into galmeliocrm_changemanagers (stageid, installedappid, versionguid, statusid, tenantid) values (@s, @a, @g, 1, 1) returning changemanagerid", ("s", draft), ("a", app), ("g", "cm-" + app));
            // Three fresh ids stand for the line and both managers; no rows are seeded for them.
            var (lob, oldManager, newManager) = (NewId(), NewId(), NewId());
            var inside = await IdAsync("insert into galmeliotransact_opportunities (lobid, salespersonid, opportunitydate, statusid, tenantid) values (@l, @m, '2026-06-01', 1, 1) returning opportunityid", ("l", lob), ("m", oldManager));
            // Dated before the requested period, so it must keep the old manager.
            var before = await IdAsync("insert into galmeliotransact_opportunities (lobid, salespersonid, opportunitydate, statusid, tenantid) values (@l, @m, '2025-06-01', 1, 1) returning opportunityid", ("l", lob), ("m", oldManager));

            // defaultPKValue names the change row; RequestObj holds the line, both managers, the
            // period bounds and the flags, and DocParameters is empty.
            var result = await FormAsync("ChangeManagerForOpportunityPostAction", new { defaultPKValue = change, requestObject = new { RequestObj = new { lobid = lob, oldmanagerid = oldManager, newmanagerid = newManager,
                fromdate = "2026-01-01", todate = "2026-12-31", isnewmanagersameforall = true, ismanager = false, isapplyforopportunity = true }, DocParameters = new object[0] } });

            Assert.Equal("Success", (string)result["Message"]);
            // The opportunity inside the period gets the new manager and the change's versionguid
            // as remoteid.
            Assert.Equal($"{newManager}|cm-{app}", await SqlAsync("select salespersonid || '|' || remoteid from galmeliotransact_opportunities where opportunityid = @o", ("o", inside)));
            Assert.Equal(oldManager, await IdAsync("select salespersonid from galmeliotransact_opportunities where opportunityid = @o", ("o", before)));
            // Once applied, the change sits at Applied, the stage with index 1.
            Assert.Equal(applied, await IdAsync("select stageid from galmeliocrm_changemanagers where changemanagerid = @c", ("c", change)));
        }

        /// <summary>An organization of a fresh Customers app at its Lead stage (the Organization info's joins: tenant, stage status).</summary>
        private static async Task<(long Org, long App)> StagedOrganizationAsync(string name)
        {
            var org = await OrganizationAsync(name);
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            // The unique name is suffixed with the organization id, so each call adds its own
            // Customers app.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, statusid, tenantid) values (@u, 'Customers', 'galmeliocrm_organizations', 1, 1) returning installedappid", ("u", "Customers" + org));
            var lead = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Lead', @s, 1, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(1)));
            // Unlike the CIN test, this leaves versionguid as OrganizationAsync set it.
            await SqlAsync("update galmeliocrm_organizations set installedappid = @a, stageid = @s where organizationid = @o", ("a", app), ("s", lead), ("o", org));
            return (org, app);
        }

        [Fact]
        public async Task AContactPointBecomesTheUsersLoginAndFollowsItsOrganization()
        {
            var (org, _) = await StagedOrganizationAsync("Acme");
            var person = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@p, 'Bravo', 1, 1)", ("p", person));
            await SqlAsync("insert into unibasecmn_users (userid, username, statusid, tenantid) values (@p, 'Bravo', 1, 1)", ("p", person));
            // Contact, user and org contact all share the person's id, and the org contact links
            // it to the organization.
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, contactid, statusid, tenantid) values (@p, @o, @p, 1, 1)", ("p", person), ("o", org));
            var number = await IdAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, statusid, tenantid) values (@p, '9811111111', 1, 1) returning contactnumberid", ("p", person));
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, statusid, tenantid) values (@p, 'b@x.in', 1, 1) returning contactemailid", ("p", person));
            // The PhoneBook app has a fixed unique name, so it is inserted only if absent and then
            // read back by that name.
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) select 'Galmelio_Platform_CRM_PhoneBook_App_PhoneBook', 'PhoneBook', 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Platform_CRM_PhoneBook_App_PhoneBook')");
            var app = await IdAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Platform_CRM_PhoneBook_App_PhoneBook'");
            var form = await IdAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, statusid, tenantid) values (@u, 'galmeliocrm_contacts', 'contactid', @a, 1, 1) returning formid", ("u", "PhoneBook" + NewId()), ("a", app));
            // Series settings are keyed to the PhoneBook app with series id 0.
            await SqlAsync("insert into galmeliocrm_contactseriessettings (contactseriesid, appinstalledappid, createddate) values (0, @a, now())", ("a", app));

            // idValue names the PhoneBook form; DocParameters carry the number, the email, the org
            // contact link and a new contact name, each tagged with its table.
            var result = await FormAsync("ContactPointActionProvider", new { idValue = form, requestObject = new { DocParameters = new object[] {
                new { DocType = "galmeliocrm_contactnumbers", Parameters = new { contactnumberid = number, phonenumber = "9811111111" } },
                new { DocType = "galmeliocrm_contactemails", Parameters = new { contactemailid = email, emailaddress = "b@x.in" } },
                new { DocType = "galmeliocrm_orgcontacts", PrimaryKeyColumn = "orgcontactid", Parameters = new { orgcontactid = person, orgid = org } },
                new { DocType = "galmeliocrm_contacts", Parameters = new { contactname = "Bravo Stores" } } } } });

            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal("Bravo Stores|b@x.in|9811111111", await SqlAsync("select username || '|' || emailaddress || '|' || phonenumber from unibasecmn_users where userid = @p", ("p", person)));
            // The contact's defaults become the keys of its single email and number rows.
            Assert.Equal($"{email}|{number}", await SqlAsync("select defaultemailid || '|' || defaultnumberid from galmeliocrm_contacts where contactid = @p", ("p", person)));
            // The number row gets phonenameid 1 and phonetype 1.
            Assert.Equal("1|1", await SqlAsync("select phonenameid || '|' || phonetype from galmeliocrm_contactnumbers where contactnumberid = @n", ("n", number)));
            // Exactly one follower row links the person to the organization.
            Assert.Equal(1, await IdAsync("select count(*) from unibase_followers where contactid = @p and followid = @o", ("p", person), ("o", org)));
            Assert.Equal(app, await IdAsync("select installedappid from galmeliocrm_orgcontacts where orgcontactid = @p", ("p", person)));
            Assert.Equal(person, await IdAsync("select defaultorgcontactid from galmeliocrm_organizations where organizationid = @o", ("o", org)));
        }

        [Fact]
        public async Task AnOrganizationMovedToAGroupGetsItsGlobalCinOnceAndCanBeUnlockedToTheLeadStage()
        {
            var (org, _) = await StagedOrganizationAsync("Acme");
            // The group is an installed app with no table name.
            var group = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Customers', 1, 1) returning installedappid", ("u", "Group" + org));
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Customer', @s, 1, 1) returning stageid", ("a", group), ("s", await StageStatusAsync(2)));
            var prefix = "G" + org + "-";
            // The series has next number 5 and padding 3, so a CIN drawn from it is the prefix
            // followed by "005".
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Global', @p, 5, 3, 1) returning seriesid", ("p", prefix));
            // This row links the series as the global series of the group app.
            await SqlAsync("insert into galmeliocrm_contactseriessettings (contactseriesid, contactglobalseriesid, appinstalledappid, createddate) values (0, @s, @a, now())", ("s", series), ("a", group));

            var moved = await FormAsync("UpdateOrganizationGroupActionProvider", new { requestObject = new { organizationgroupid = group, organizationid = org, stageid = stage, cin = "C-1" } });
            // Same move again, differing only in the CIN.
            var again = await FormAsync("UpdateOrganizationGroupActionProvider", new { requestObject = new { organizationgroupid = group, organizationid = org, stageid = stage, cin = "C-2" } });

            Assert.Equal("Success", (string)moved["Message"]);
            Assert.Equal("Success", (string)again["Message"]);
            // The organization's installedappid and organizationgroupid both become the group app,
            // and its stage becomes the group's Customer stage.
            Assert.Equal($"{group}|{group}|{stage}", await SqlAsync("select installedappid || '|' || organizationgroupid || '|' || stageid from galmeliocrm_organizations where organizationid = @o", ("o", org)));
            // globalcin still ends in "005" after the second move, so only one number was drawn,
            // while cin follows the latest request, "C-2"; the contact row moves to the group app
            // too.
            Assert.Equal($"{prefix}005|C-2|{group}", await SqlAsync("select globalcin || '|' || cin || '|' || installedappid from galmeliocrm_contacts where contactid = @o", ("o", org)));

            // Unlocking by the global CIN moves the organization to the Lead stage of a Customers app (the first the whole
            // database holds) and clears its system lock.
            await SqlAsync("update galmeliocrm_organizations set issystemlock = true, assaignedtenantid = 1 where organizationid = @o", ("o", org));
            // globalcin matches the one issued above; userid carries the organization id.
            var unlocked = await FormAsync("UnlockOrganizationPrimaryPreActionProvider", new { requestObject = new { globalcin = prefix + "005", userid = org } });
            // No CIN ending in 999 was issued from this prefix.
            var unknown = await FormAsync("UnlockOrganizationPrimaryPreActionProvider", new { requestObject = new { globalcin = prefix + "999", userid = org } });

            // This provider replies with lower-case "success".
            Assert.Equal("success", (string)unlocked["Message"]);
            // lower() lets the stage and app titles match in any case.
            Assert.Equal("false|lead|customers", await SqlAsync("select o.issystemlock || '|' || lower(s.stagename) || '|' || lower(i.apptitle) from galmeliocrm_organizations o join unibase_stages s on s.stageid = o.stageid join unibase_installedapps i on i.installedappid = s.installedappid where o.organizationid = @o", ("o", org)));
            // The failure message appends the unknown CIN directly after "Global Cin Not found -".
            Assert.Equal("Global Cin Not found -" + prefix + "999", (string)unknown["Message"]);
        }
    }
}
