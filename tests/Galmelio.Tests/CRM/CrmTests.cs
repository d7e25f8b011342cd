/*
 * Drives the CRM routes of the running host end to end. Each test seeds its own rows straight into
 * the database through the fixture's static SQL helpers, posts to one route through the shared
 * HostFixture client, and then asserts on the JSON reply, on rows read back, or on both. Seeded
 * names carry a fresh Guid and seeded ids come from NewId, so tests sharing the "host"
 * collection's database can tell their own rows apart. Most assertions therefore check for the
 * test's own ids or names rather than counting a whole table. NewLobAsync, NewVisitorAsync and
 * NewBranchAsync build the row graphs that several tests reuse, and ok: false marks calls that are
 * expected to be refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>CRM (032 sign-in, 017 Contacts and Leads, 011 Companies, 019 Visitors) through the host. The visitor
    /// reads run as a user who is no contact, so that sign-in adds no settings to the identity.</summary>
    [Collection("host")]
    public class CrmTests
    {
        /// <summary>
        /// Fixture shared by every test in the "host" collection and given to the constructor by
        /// xUnit; its PostAsync sends requests to the running host.
        /// </summary>
        private readonly HostFixture _host;

        public CrmTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Inserts a line of business with shortcode 'L', status 1 and tenant 1, and returns the
        /// generated lobid from the returning clause; active goes into isactive, and the tests pass
        /// 1 or 0.
        /// </summary>
        private static Task<long> NewLobAsync(string name, int active) =>
            IdAsync("insert into galmeliocmn_lobs (lobname, shortcode, isactive, statusid, tenantid) values (@n, 'L', @a, 1, 1) returning lobid", ("n", name), ("a", active));

        [Fact]
        public async Task GetLobByLobIdGivesTheLine()
        {
            // The Guid keeps the name unique, so the LobName assertion can only match this test's
            // row.
            var name = "Lob " + Guid.NewGuid();
            var id = await NewLobAsync(name, 1);

            // The id travels in the query string of a POST, and the reply's Result is a single
            // object with PascalCase keys.
            var result = await _host.PostAsync($"/select/galmelio/crm/lobs/getlobbylobid?lobid={id}");

            Assert.Equal(id, (long)result["Result"]["LobId"]);
            Assert.Equal(name, (string)result["Result"]["LobName"]);
        }

        [Fact]
        public async Task GetActiveLobsLeavesOutInactiveLines()
        {
            // One active and one inactive line are seeded, so the test checks both sides of the
            // isactive filter.
            var active = await NewLobAsync("Active " + Guid.NewGuid(), 1);
            var inactive = await NewLobAsync("Inactive " + Guid.NewGuid(), 0);

            // Here Result is an array; only its LobId values are kept for the membership checks
            // below.
            var ids = (await _host.PostAsync("/select/galmelio/crm/lobs/getactivelobs"))["Result"].Select(l => (long)l["LobId"]).ToList();

            // Contains and DoesNotContain are used rather than a count, because other tests also
            // insert lines into the same table.
            Assert.Contains(active, ids);
            Assert.DoesNotContain(inactive, ids);
        }

        /// <summary>A visitor (with number, e-mail and host) in a stage of the given reference status; gives its code.</summary>
        private static async Task<string> NewVisitorAsync(int refStatus, string name)
        {
            // Format "N" gives 32 hex digits with no hyphens; the first 10 become the visitor
            // code, which later routes use to find the visitor.
            var code = Guid.NewGuid().ToString("N").Substring(0, 10);
            // The host is a contact with a fresh id, and the employee row below reuses that id, so
            // the visitor's employeeid leads to a contact named 'Host'.
            var host = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, 'Host', 1, 1) returning contactid", ("c", NewId()));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, tenantid) values (@e, 'Host', 'One', 1)", ("e", host));
            // This city has no district, unlike the city chain built in NewBranchAsync.
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Pune', 1) returning cityid");
            // The stage's reference status comes from the caller: 1 for an ordinary visitor, 2 in
            // the checked-out refusal test and 3 for an invitee.
            var stage = await StageAsync(refStatus, "Visit");
            // purposeofvisit is stored as 2; the pass template test expects it to appear as
            // "Official Meeting" in the rendered pass.
            var visitor = await IdAsync("insert into galmeliocrm_visitors (code, fullname, purposeofvisit, employeeid, cityid, stageid, checkindate, createddate, statusid, tenantid) " +
                "values (@c, @n, 2, @e, @city, @s, now(), now(), 1, 1) returning visitorid", ("c", code), ("n", name), ("e", host), ("city", city), ("s", stage));
            // One number row and one e-mail row are added; later tests overwrite mobilenumber with
            // a unique value so that a lookup finds only their own visitor.
            await SqlAsync("insert into galmeliocrm_visitornumbers (visitorid, mobilenumber, tenantid) values (@v, '9000000000', 1)", ("v", visitor));
            await SqlAsync("insert into galmeliocrm_visitoremails (visitorid, emailid, tenantid) values (@v, 'visitor@example.com', 1)", ("v", visitor));
            return code;
        }

        [Fact]
        public async Task GetPreVisitorIdGivesTheVisitorWithHostAndCity()
        {
            var name = "Visitor " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);

            // Each user: NewId() call gives a different, freshly drawn user id.
            var result = await _host.PostAsync($"/select/galmelio/crm/visitors/getprevisitorid?code={code}", user: NewId());

            // Result is a JSON string holding an array of rows, so it is parsed again; its keys
            // are the lowercase column names.
            var rows = JArray.Parse((string)result["Result"]);
            Assert.Equal(name, (string)rows[0]["fullname"]);
            Assert.Equal("Host", (string)rows[0]["contactname"]);
            Assert.Equal("Pune", (string)rows[0]["cityname"]);
        }

        [Fact]
        public async Task GetPreVisitorIdRefusesACheckedOutVisitor()
        {
            var code = await NewVisitorAsync(2, "Visitor " + Guid.NewGuid());

            var result = await _host.PostAsync($"/select/galmelio/crm/visitors/getprevisitorid?code={code}", user: NewId());

            // Code is read as a string and compared with "417"; the message is compared word for
            // word.
            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal("you have been already checked out", (string)result["Message"]);
        }
    
        /// <summary>A branch (Kochi) of a new company: the branch id, the company id and name.</summary>
        private static async Task<(long Branch, long Company, string CompanyName)> NewBranchAsync()
        {
            // The company id comes from NewId and is also used as the contact id, so the company
            // and its contact row share one id and one name.
            var company = NewId();
            var companyName = "Company " + Guid.NewGuid();
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, shortcode) values (@c, @n, 'CO')", ("c", company), ("n", companyName));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, @n, 1, 1)", ("c", company), ("n", companyName));
            // Country, state, district and city are linked in a chain so that a query can go from
            // the branch's city up the hierarchy.
            var country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid) values ('India', 1) returning countryid");
            var state = await IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid) values ('Kerala', @c, 1) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values ('Ernakulam', @s, 1) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid) values ('Kochi', @d, 1) returning cityid", ("d", district));
            // The branch is an address row of the company's contact; the contactaddressid it
            // returns is then used as the branchid, so branch and address share one id.
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, aliasname, addressname, cityid, statusid, tenantid) values (@c, 'Kochi Branch', 'Kochi Branch', @city, 1, 1) returning contactaddressid",
                ("c", company), ("city", city));
            // branchtypeid is 2 and the short code is 'KB'; GetBranchByBranchId asserts this code
            // later.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, shortcode, branchtypeid, statusid, tenantid) values (@b, @c, 'KB', 2, 1, 1)", ("b", branch), ("c", company));
            return (branch, company, companyName);
        }

        [Fact]
        public async Task ChangeBranchSignsInAgainWithTheNewBranch()
        {
            var user = NewId();
            // The user, contact and employee rows all share one id; the contact starts with
            // defaultbranchid 0, so the assertion on the new branch shows that the route changed
            // it.
            await SqlAsync("insert into unibasecmn_users (userid, unibaseid, tenantid) values (@u, @g, 1)", ("u", user), ("g", "u" + user));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, userid, statusid, tenantid) values (@u, 'Employee', 0, @u, 1, 1)", ("u", user));
            var stage = await StageAsync(1, "Active");
            // installedappid 41 is set only on the employee row, and the test later expects it in
            // the returned Settings.
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, installedappid, tenantid) values (@u, 'Employee', @s, 41, 1)", ("u", user), ("s", stage));
            var (branch, company, companyName) = await NewBranchAsync();

            // partitionid=3 is sent with the branch, and the test checks that it is stored as the
            // user's defaultpartitionid.
            var result = await _host.PostAsync($"/action/galmelio/crm/companies/changebranch?branchid={branch}&partitionid=3", user: user);

            // Settings holds the new sign-in values; the company name and the city 'Kochi' can
            // only be reached through the branch's address and company.
            Assert.Equal(branch, (long)result["Result"]["Settings"]["branchid"]);
            Assert.Equal(41, (long)result["Result"]["Settings"]["installedappid"]);
            Assert.Equal(company, (long)result["Result"]["Settings"]["companyid"]);
            Assert.Equal(companyName, (string)result["Result"]["Settings"]["companyname"]);
            Assert.Equal("Kochi", (string)result["Result"]["Settings"]["cityname"]);
            // Besides the reply, the contact's stored defaultbranchid must now equal the chosen
            // branch.
            Assert.Equal(branch, await IdAsync("select defaultbranchid from galmeliocrm_contacts where contactid = @u", ("u", user)));
            Assert.Equal(3L, await IdAsync("select defaultpartitionid from unibasecmn_users where userid = @u", ("u", user)));
        }
    
        [Fact]
        public async Task TcsContactsRefusesACompanyTheContactHasAlready()
        {
            // The contact id is only a fresh number; no contact row is inserted, and only the
            // tcscontacts link below refers to it.
            var contact = NewId();
            var name = "Company " + Guid.NewGuid();
            var linked = await IdAsync("insert into galmeliocrm_companies (companyname) values (@n) returning companyid", ("n", name));
            var other = await IdAsync("insert into galmeliocrm_companies (companyname) values ('Other') returning companyid");
            await SqlAsync("insert into galmeliocrm_tcscontacts (contactid, companyid, statusid, tenantid) values (@c, @co, 1, 1)", ("c", contact), ("co", linked));

            // Posting the company that is already linked must fail with "<company name> Already
            // Exists"; posting another company must succeed.
            var refused = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_TcsContactsAction",
                new { defaultPKValue = contact, requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = linked } } } }, ok: false);
            var passed = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_TcsContactsAction",
                new { defaultPKValue = contact, requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = other } } } });

            Assert.Equal(name + " Already Exists", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }
    
        [Fact]
        public async Task ChangeDefaultAddressMakesTheAddressTheContactsDefault()
        {
            var contact = NewId();
            // defaultaddressid starts at 0, and the address is seeded with statusid 2, so both the
            // new default and a StatusId of 1 in the read-back come from the change route.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultaddressid, statusid, tenantid) values (@c, 'Customer', 0, 1, 1)", ("c", contact));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Nagpur', 1) returning cityid");
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, activestatus, tenantid) values (@c, 'Godown', @city, 2, 2, 1) returning contactaddressid",
                ("c", contact), ("city", city));

            // The change is posted as a JSON body with PascalCase keys, and then the default is
            // read through a separate select route.
            await _host.PostAsync("/action/galmelio/crm/address/changedefaultaddress", new { ContactId = contact, ContactAddressId = address });
            var result = await _host.PostAsync($"/select/galmelio/crm/address/getdefaultaddressbycontactid?contactid={contact}");

            Assert.Equal(address, (long)result["Result"]["ContactAddressId"]);
            Assert.Equal("Nagpur", (string)result["Result"]["CityName"]);
            Assert.Equal(1, (int)result["Result"]["StatusId"]);
        }
    
        [Fact]
        public async Task GetLeadByLeadIdGivesTheLeadWithItsCities()
        {
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Indore', 1) returning cityid");
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, tenantid) values ('Buyer', 1) returning designationid");
            var name = "Lead " + Guid.NewGuid();
            // The city is stored in cityid1, and the reply is expected to return its name as
            // Address_CityName1 next to the designation name.
            var lead = await IdAsync("insert into galmeliocrm_leads (organizationname, contactpersonname, email, designationid, cityid1, leadtype, statusid, tenantid) " +
                "values (@n, 'Person', 'lead@example.com', @d, @c, 1, 1, 1) returning leadid", ("n", name), ("d", designation), ("c", city));

            var result = await _host.PostAsync($"/select/galmelio/crm/leads/getleadbyleadid?leadid={lead}");

            Assert.Equal(lead, (long)result["Result"]["LeadId"]);
            Assert.Equal(name, (string)result["Result"]["OrganizationName"]);
            Assert.Equal("Indore", (string)result["Result"]["Address_CityName1"]);
            Assert.Equal("Buyer", (string)result["Result"]["DesignationName"]);
        }
    
        [Fact]
        public async Task RefreshBranchTypesWritesTheThreeTypesOnceAndOnlyForASignedInCaller()
        {
            // A new HttpClient shares only the fixture client's base address and none of its other
            // settings; the test expects this unauthenticated call to get 401.
            using var anonymous = new System.Net.Http.HttpClient { BaseAddress = _host.Client.BaseAddress };
            var refused = await anonymous.PostAsync("/apis/galmelio/crm/companies/refreshbranchtypes", null);

            // The route is called twice as a signed-in user; a count of exactly 3 matching type
            // names afterwards shows that the second call added no duplicates.
            await _host.PostAsync("/apis/galmelio/crm/companies/refreshbranchtypes");
            await _host.PostAsync("/apis/galmelio/crm/companies/refreshbranchtypes");

            Assert.Equal(401, (int)refused.StatusCode);
            var types = await IdAsync(
                "select count(*) from galmeliocrm_branchtypes where branchtypename in ('Warehouse', 'Branch', 'Warehouse/Branch')");
            Assert.Equal(3L, types);
        }
    
        [Fact]
        public async Task VisitorTemplateFillsTheVisitorsPass()
        {
            const string provider = "Galmelio_Extension_CRM_CRM_TemplateProvider_Visitors";
            // The template row is inserted only when tenant 1 has none for this provider, so
            // running the test again adds no second template.
            if (await IdAsync("select count(*) from unibase_templates where providername = @p and tenantid = 1", ("p", provider)) == 0)
                await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Pass', @p, @t, 1)",
                    ("p", provider), ("t", "{{fullname}} meets {{HostName}} in {{cityname}} for {{purposeofvisit}}"));
            var name = "Visitor " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);
            var visitor = await IdAsync("select visitorid from galmeliocrm_visitors where code = @c", ("c", code));

            // TemplateId 0 is sent with the visitor id, and the reply body is the rendered text
            // itself rather than a JSON object.
            var html = await _host.PostAsync("/provider/VisitorTemplateProvider/GetHtmlAsync", new { TemplateId = 0, IsExcise = false, visitorid = visitor }, user: NewId());
            var unknown = await _host.PostAsync("/provider/VisitorTemplateProvider/GetHtmlAsync", new { TemplateId = 0, IsExcise = false, visitorid = NewId() }, user: NewId());

            // Worked example: fullname is the Guid-named visitor, the host is 'Host', the city is
            // 'Pune' and purposeofvisit 2 renders as "Official Meeting".
            Assert.Equal(name + " meets Host in Pune for Official Meeting", (string)html);
            // An unknown visitor id yields the exact text "visitor  Not Found", with its double
            // space, and the comparison is exact.
            Assert.Equal("visitor  Not Found", (string)unknown);
        }
    
        [Fact]
        public async Task AConvertedLeadMovesOnlyToClosedUnwon()
        {
            // Three "Lead" stages are made with reference statuses 3, 1 and 4; the test name
            // treats 3 as converted and 4 as closed unwon.
            var converted = await StageAsync(3, "Lead");
            var open = await StageAsync(1, "Lead");
            var unwon = await StageAsync(4, "Lead");
            var guid = Guid.NewGuid().ToString();
            // The lead is identified to the field route only by its versionguid, so a new Guid
            // keeps it apart from other leads.
            await SqlAsync("insert into galmeliocrm_leads (organizationname, versionguid, statusid, tenantid) values ('Lead', @g, 1, 1)", ("g", guid));
            const string field = "/field/Galmelio_ADMIN_CRM_CRM_ACTION_LeadPreviousStageChange";

            // Going from the converted stage back to the open stage must be refused.
            var back = await _host.PostAsync(field, new { versionguid = guid, oldId = converted, newId = open }, ok: false);
            // Going from the converted stage to the unwon stage must succeed.
            var closed = await _host.PostAsync(field, new { versionguid = guid, oldId = converted, newId = unwon });
            // Going from the open stage straight to the converted stage is also refused, with a
            // message pointing to the confirm button.
            var skipped = await _host.PostAsync(field, new { versionguid = guid, oldId = open, newId = converted }, ok: false);

            Assert.Equal("Confirmed Stage Cannot Be Moved To Previous Stages", (string)back["Message"]);
            Assert.Equal("Success", (string)closed["Message"]);
            Assert.Equal("To Convert Lead : Please Click On Confirm Button", (string)skipped["Message"]);
        }
    
        [Fact]
        public async Task GetBranchByBranchIdGivesTheBranchWithCompanyAndPlace()
        {
            // The company id is not used in this test; only the branch id and the company name are
            // checked.
            var (branch, company, companyName) = await NewBranchAsync();

            var result = await _host.PostAsync($"/select/galmelio/crm/companies/getbranchbybranchid?branchid={branch}");

            // BranchName is expected to come from the address row's name 'Kochi Branch', and
            // ShortCode from the branches row.
            Assert.Equal("Kochi Branch", (string)result["Result"]["BranchName"]);
            Assert.Equal(companyName, (string)result["Result"]["CompanyName"]);
            Assert.Equal("Kochi", (string)result["Result"]["CityName"]);
            Assert.Equal("KB", (string)result["Result"]["ShortCode"]);
        }

        [Fact]
        public async Task VisitorAgreementMakesTheVisitorAContactInThePreInviteStageWithACheckOutRow()
        {
            var name = "Guest " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);
            // A fresh installed-app id scopes the stages below, so the action can only find the
            // stages seeded for this visitor.
            var app = NewId();
            // The update both tags the visitor with the app and returns its visitorid in a single
            // statement.
            var visitor = await IdAsync("update galmeliocrm_visitors set installedappid = @a where code = @c returning visitorid", ("a", app), ("c", code));
            // The CTE inserts a stage status 'Pre-Invite' with reference status 1 and an 'Invited'
            // stage under it for the app, and returns that stage's id.
            var preInvite = await IdAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (1, 'Pre-Invite') returning stagestatusid) " +
                "insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Invited', stagestatusid, 1 from ss returning stageid", ("a", app));

            // typeofvisitor 0 is sent in the document parameters with an empty requestObject; the
            // visitor's details come from its seeded rows.
            await _host.PostAsync("/form/" + Galmelio.CRM.Actions.VisitorStageChangeAndUpDateContacts, new
            {
                defaultPKValue = visitor,
                requestObject = new { },
                docParametersList = new[] { new { DocType = "galmeliocrm_visitors", Parameters = new { typeofvisitor = 0, code, visitorid = visitor, seriesid = 0, installedappid = app } } }
            }, user: NewId());

            // The visitor must now have agreement set and sit in the Pre-Invite stage, and its
            // contactid gives the contact that was created.
            var contact = await IdAsync("select contactid from galmeliocrm_visitors where visitorid = @v and agreement and stageid = @s", ("v", visitor), ("s", preInvite));
            Assert.Equal(name, await SqlAsync("select contactname from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            // The created user has the contact's id and carries the visitor's full name as its
            // username.
            Assert.Equal(name, await SqlAsync("select username from unibasecmn_users where userid = @c", ("c", contact)));
            // The checkout row is found by uniqueid, which is the visitor's code.
            Assert.Equal(visitor, await IdAsync("select visitorid from galmeliocrm_visitorcheckout where uniqueid = @c", ("c", code)));
        }
        [Fact]
        public async Task VisitorCheckInWithAPhotoEntryWithoutImageIsRefusedAndUndoesTheEntriesBefore()
        {
            var name = "Walk-in " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);
            var app = NewId();
            var visitor = await IdAsync("select visitorid from galmeliocrm_visitors where code = @c", ("c", code));
            // A 'CheckIn' stage status with reference status 1 is seeded for the app, as in the
            // agreement test but under a different name.
            await SqlAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (1, 'CheckIn') returning stagestatusid) " +
                "insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'In', stagestatusid, 1 from ss", ("a", app));

            // typeofvisitor 1 is sent with CapturePhoto1, whose second entry has a name but no
            // image key, which leads to the refusal.
            var result = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.VisitorStageChangeAndUpDateContacts, new
            {
                defaultPKValue = visitor,
                requestObject = new { CapturePhoto1 = "[{\"image\":\"photo-1\"},{\"name\":\"no image\"}]" },
                docParametersList = new[] { new { DocType = "galmeliocrm_visitors", Parameters = new { typeofvisitor = 1, code, visitorid = visitor, seriesid = 0, installedappid = app } } }
            }, user: NewId(), ok: false);

            // The reply must be "Take A Photo".
            Assert.Equal("Take A Photo", (string)result["Message"]);
            // No contact may exist with the visitor's name, and photourl must not hold the first
            // entry's image, so work done before the failing entry is undone.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocrm_contacts where contactname = @n", ("n", name)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocrm_visitors where visitorid = @v and photourl = 'photo-1'", ("v", visitor)));
        }

        [Fact]
        public async Task CheckMobileNumberRefusesAKnownNumberOrEmailOnly()
        {
            var code = await NewVisitorAsync(1, "Visitor " + Guid.NewGuid());
            var number = NewId().ToString();
            // The seeded number is replaced with a fresh NewId value, so only this visitor carries
            // it.
            await SqlAsync("update galmeliocrm_visitornumbers set mobilenumber = @m where visitorid = (select visitorid from galmeliocrm_visitors where code = @c)", ("m", number), ("c", code));

            // The known number is paired with an e-mail that no one has, and the call is still
            // refused.
            var known = await _host.PostAsync($"/action/galmelio/crm/visitors/checkmobilenumber?mobilenumber={number}&emailid=new-{code}@example.com", user: NewId(), ok: false);
            // Both a fresh number and a fresh e-mail give "success" in lowercase.
            var unknown = await _host.PostAsync($"/action/galmelio/crm/visitors/checkmobilenumber?mobilenumber={NewId()}&emailid=new-{code}@example.com", user: NewId());

            Assert.Equal("Mobile Number And Email Id Alredy Exit", (string)known["Message"]);
            Assert.Equal("success", (string)unknown["Message"]);
        }

        [Fact]
        public async Task VisitorsByMobileNumberGivesTheNumbersVisitor()
        {
            var name = "Visitor " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);
            var number = NewId().ToString();
            // lastupdateddate is stamped together with the new number.
            await SqlAsync("update galmeliocrm_visitornumbers set mobilenumber = @m, lastupdateddate = now() where visitorid = (select visitorid from galmeliocrm_visitors where code = @c)", ("m", number), ("c", code));

            var result = await _host.PostAsync($"/select/galmelio/crm/visitors/visitorsbymobilenumber?mobilenumber={number}", user: NewId());
            // An unknown number must fail with "Visitor Not Found".
            var unknown = await _host.PostAsync($"/select/galmelio/crm/visitors/visitorsbymobilenumber?mobilenumber={NewId()}", user: NewId(), ok: false);

            Assert.Equal(name, (string)result["Result"]["FullName"]);
            Assert.Equal("Visitor Not Found", (string)unknown["Message"]);
        }

        [Fact]
        public async Task CheckoutSavesTheFeedbackAndMovesTheVisitorToCheckOut()
        {
            var code = await NewVisitorAsync(1, "Guest " + Guid.NewGuid());
            var app = NewId();
            // The visitor gets typeofvisitor 1 and its own app id, so the CheckOut stage seeded
            // below is the one the action can find.
            var visitor = await IdAsync("update galmeliocrm_visitors set installedappid = @a, typeofvisitor = 1 where code = @c returning visitorid", ("a", app), ("c", code));
            // A checkout row must already exist, keyed by uniqueid = code; the action fills it in
            // rather than creating it.
            await SqlAsync("insert into galmeliocrm_visitorcheckout (visitorid, uniqueid, versionguid, tenantid) values (@v, @c, 'v-1', 1)", ("v", visitor), ("c", code));
            // The CheckOut stage status has reference status 2, the same value the refused
            // GetPreVisitorId test uses.
            var checkOut = await IdAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (2, 'CheckOut') returning stagestatusid) " +
                "insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Out', stagestatusid, 1 from ss returning stageid", ("a", app));

            // feedbackrating is a JSON string whose Rating is the string "4", and the test expects
            // it stored as the number 4 together with the comment.
            await _host.PostAsync("/form/CRM.Visitors.ActionProviders.UpdateCheckoutPreAction", new
            {
                requestObject = new { uniqueid = code, visitorid = visitor, feedbackrating = "{\"Comments\":\"Good\",\"Rating\":\"4\"}" }
            }, user: NewId());

            // Convert.ToInt32 reads the rating whatever numeric type the column returns; the query
            // also requires checkoutdate to be set and comments = 'Good'.
            Assert.Equal(4, Convert.ToInt32(await SqlAsync("select rating from galmeliocrm_visitorcheckout where visitorid = @v and checkoutdate is not null and comments = 'Good'", ("v", visitor))));
            // The visitor's stage must now be the CheckOut stage seeded for its app.
            Assert.Equal(checkOut, await IdAsync("select stageid from galmeliocrm_visitors where visitorid = @v", ("v", visitor)));
        }

        [Fact]
        public async Task CheckoutWithARatingAndNoCommentsSavesTheRating()
        {
            var code = await NewVisitorAsync(1, "Guest " + Guid.NewGuid());
            var app = NewId();
            var visitor = await IdAsync("update galmeliocrm_visitors set installedappid = @a, typeofvisitor = 1 where code = @c returning visitorid", ("a", app), ("c", code));
            await SqlAsync("insert into galmeliocrm_visitorcheckout (visitorid, uniqueid, versionguid, tenantid) values (@v, @c, 'v-1', 1)", ("v", visitor), ("c", code));
            await SqlAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (2, 'CheckOut') returning stagestatusid) " +
                "insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'Out', stagestatusid, 1 from ss", ("a", app));

            // This feedback has only a Rating key, so the row below must have comments null and
            // rating 5.
            await _host.PostAsync("/form/CRM.Visitors.ActionProviders.UpdateCheckoutPreAction", new
            {
                requestObject = new { uniqueid = code, visitorid = visitor, feedbackrating = "{\"Rating\":\"5\"}" }
            }, user: NewId());

            Assert.Equal(5, Convert.ToInt32(await SqlAsync("select rating from galmeliocrm_visitorcheckout where visitorid = @v and checkoutdate is not null and comments is null", ("v", visitor))));
        }

        [Fact]
        public async Task CheckInOfAnInvitedVisitorSavesTheItemAndMovesToCheckIn()
        {
            // The visitor starts in a stage with reference status 3, and the CheckIn stage seeded
            // below uses the same reference status.
            var code = await NewVisitorAsync(3, "Invitee " + Guid.NewGuid());
            var app = NewId();
            var number = NewId().ToString();
            var visitor = await IdAsync("update galmeliocrm_visitors set installedappid = @a where code = @c returning visitorid", ("a", app), ("c", code));
            // The unique number is the only value in the request below that points to this
            // visitor, since neither its code nor its visitorid is sent.
            await SqlAsync("update galmeliocrm_visitornumbers set mobilenumber = @m where visitorid = @v", ("m", number), ("v", visitor));
            var checkIn = await IdAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (3, 'CheckIn') returning stagestatusid) " +
                "insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select @a, 'In', stagestatusid, 1 from ss returning stageid", ("a", app));

            // Captureimage's first image becomes photourl, and each VisitorItems entry becomes an
            // item row; quantity is sent as a string.
            await _host.PostAsync("/form/Galmelio.CRM.Visitors.ActionProviders.UpdateVisitorPreInvitePreAction", new
            {
                requestObject = new
                {
                    Captureimage = "[{\"image\":\"/files/in.png\"}]", mobilenumber = number, employeeid = 7, cityid = 1, visitornumberid = 0, purposeofvisit = 2,
                    VisitorItems = "[{\"visitoritemname\":\"Laptop\",\"serialnumber\":\"SN1\",\"quantity\":\"1\",\"brand\":\"Acme\"}]"
                }
            }, user: NewId());

            Assert.Equal("Laptop", await SqlAsync("select visitoritemname from galmeliocrm_visitoritems where visitorid = @v", ("v", visitor)));
            // After check-in the visitor must be in the CheckIn stage, with typeofvisitor 1 and
            // the captured image's path.
            Assert.Equal(checkIn, await IdAsync("select stageid from galmeliocrm_visitors where visitorid = @v and typeofvisitor = 1 and photourl = '/files/in.png'", ("v", visitor)));
        }

        [Fact]
        public async Task FeedbackStampsTheVisitorsLastUpdate()
        {
            var code = await NewVisitorAsync(1, "Guest " + Guid.NewGuid());
            // lastupdateddate is cleared first, so a non-null value afterwards can only come from
            // the feedback action.
            var visitor = await IdAsync("update galmeliocrm_visitors set lastupdateddate = null where code = @c returning visitorid", ("c", code));

            await _host.PostAsync("/form/CRM.Visitors.ActionProviders.FeedBackPostActionProvider", new
            {
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliocrm_visitors", Parameters = new { visitorid = visitor } } } }
            }, user: NewId());

            // A DBNull reply cast with as DateTime? gives null, so NotNull passes only if a real
            // date was written.
            Assert.NotNull(await SqlAsync("select lastupdateddate from galmeliocrm_visitors where visitorid = @v", ("v", visitor)) as DateTime?);
        }

        [Fact]
        public async Task CompanyBranchEmailNumberAndCurrencyFormsSaveNewAndAgain_AndRunTheirActions()
        {
            // A form over each of these tables (032) with its action, saved new and then again through the form save.
            async Task<long> Save(string table, string pk, string provider, object body, long? user = null)
            {
                await AddFormAsync("Audit_" + table, table, pk);
                await AddFormActionAsync("Audit_" + table, provider, provider);
                var saved = await _host.PostAsync($"/forms/Audit_{table}/save", body, user);
                Assert.Equal("Saved", (string)saved["Message"]);
                return (long)saved["Result"];
            }
            // 010 company ledger: the new company's ledger under Sundry Creditors, renamed with the company.
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Liabilities', 1) returning ledgertypeid");
            // The 'Sundry Creditors' group is inserted only if no group of that name exists, so a
            // repeat run reuses the existing group.
            await SqlAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) select 'Sundry Creditors', @t, 0, 1 where not exists (select 1 from galmeliotransact_ledgergroups where groupname = 'Sundry Creditors')", ("t", type));
            const string CompanyLedger = "Galmelio.Transact.Ledgers.ActionProvider.CompanyLedgerActionProvider";
            var name = "Hampi Agro " + Guid.NewGuid();
            // companyid 0 saves a new company; the second save, with the returned id, renames it
            // by adding " Ltd".
            var company = await Save("galmeliocrm_companies", "companyid", CompanyLedger, new { companyid = 0, companyname = name, shortcode = "HA" });
            await Save("galmeliocrm_companies", "companyid", CompanyLedger, new { companyid = company, companyname = name + " Ltd", shortcode = "HA" });
            // 011 user branch: an admin gets the branch it saves.
            var admin = NewId();
            // The role has isadminrole true and is granted to the fresh admin id that then saves
            // the branch.
            var role = await IdAsync("insert into unibasepermissions_roles (rolename, isadminrole, tenantid) values ('Admin', true, 1) returning roleid");
            await SqlAsync("insert into unibasepermissions_userroles (userid, roleid, statusid, tenantid) values (@u, @r, 1, 1)", ("u", admin), ("r", role));
            const string UserBranch = "Unibase.CRM.Providers.ActionProviders.UserBranchActionProvider";
            var branch = await Save("galmeliocrm_branches", "branchid", UserBranch, new { branchid = 0, companyid = company, shortcode = "HB" }, admin);
            // The second save changes the short code to HB2, and the assertion expects exactly one
            // userbranches row for the admin with that code.
            await Save("galmeliocrm_branches", "branchid", UserBranch, new { branchid = branch, companyid = company, shortcode = "HB2" }, admin);
            // 017 contact defaults: a contact's first e-mail and number become its defaults and its user's, and follow the user when saved again.
            const string Defaults = "Galmelio.CRM.Contacts.ActionProviders.ContactValidateDefaultPostActionProvider";
            // The contact and its user share one id, which the default-number assertion joins on.
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Cee', 1) returning contactid");
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, tenantid) values (@c, 'Cee', @u, 1)", ("c", contact), ("u", "u-" + contact));
            // The first save of each e-mail or number becomes the default; the second save, with
            // the same id, changes the value the user must now carry.
            var email = await Save("galmeliocrm_contactemails", "contactemailid", Defaults, new { contactemailid = 0, contactid = contact, emailaddress = "c.new@x.in" });
            await Save("galmeliocrm_contactemails", "contactemailid", Defaults, new { contactemailid = email, contactid = contact, emailaddress = "c.login@x.in" });
            var number = await Save("galmeliocrm_contactnumbers", "contactnumberid", Defaults, new { contactnumberid = 0, contactid = contact, phonenumber = "9800000011", phonetype = 1 });
            await Save("galmeliocrm_contactnumbers", "contactnumberid", Defaults, new { contactnumberid = number, contactid = contact, phonenumber = "9800000022", phonetype = 1 });
            // 009 currency: the currency's tag, renamed with it.
            await Transact.OrderProvidersTests.CurrencyTagAsync();
            const string CurrencyPost = "Galmelio.Transact.Providers.Inventory.ActionProviders.CurrencyPostActionProvider";
            // Saved with currencyid 0, then renamed with " Dinar"; the tag is matched through
            // remoteid = versionguid.
            var currency = await Save("unibase_currency", "currencyid", CurrencyPost, new { currencyid = 0, currencyname = name, currencysymbol = "0" });
            await Save("unibase_currency", "currencyid", CurrencyPost, new { currencyid = currency, currencyname = name + " Dinar", currencysymbol = "0" });

            // string_agg over ledgers whose names start with the company name yields one entry, so
            // the ledger was renamed and not duplicated; portalgroupids holds the company id.
            Assert.Equal($"{name} Ltd:Sundry Creditors:{company}", (string)await SqlAsync("select string_agg(l.ledgername || ':' || g.groupname || ':' || l.portalgroupids, ',') from galmeliotransact_ledgers l " +
                "join galmeliotransact_ledgergroups g on g.ledgergroupid = l.ledgergroupid where l.ledgername like @n", ("n", name + "%")));
            Assert.Equal($"HB2:{admin}", (string)await SqlAsync("select string_agg(b.shortcode || ':' || u.userid, ',') from galmeliocrm_branches b join galmeliocrm_userbranches u on u.branchid = b.branchid where b.branchid = @b", ("b", branch)));
            Assert.Equal($"{email}:{number}:c.login@x.in:9800000022", (string)await SqlAsync("select c.defaultemailid || ':' || c.defaultnumberid || ':' || u.emailaddress || ':' || u.phonenumber from galmeliocrm_contacts c " +
                "join unibasecmn_users u on u.userid = c.contactid where c.contactid = @c", ("c", contact)));
            // A single tag named after the renamed currency must remain.
            Assert.Equal(name + " Dinar", (string)await SqlAsync("select string_agg(t.tagname, ',') from unibasecmn_tags t join unibase_currency c on t.remoteid = c.versionguid where c.currencyid = @c", ("c", currency)));
        }
    }
}
