/*
 * Drives the company, branch and line-of-business routes and form providers through the host,
 * seeding rows with SQL and checking both replies and rows. NewCompanyBranchAsync builds the
 * common fixture: a company whose contact row shares its id, a country, state, district and city
 * chain, and one company address that doubles as the branch. The branch row reuses the address id,
 * has short code HO and the alias Bangalore HO. Tests use fresh ids and unique names so that
 * Single holds despite other tests' rows; where a shared list is read unscoped, they use Contains
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>011 Companies through the host: companies, user branches, branch details, lines of business and the form providers.</summary>
    [Collection("host")]
    public class CompaniesTests
    {
        private readonly HostFixture _host;

        public CompaniesTests(HostFixture host) { _host = host; }

        /// <summary>A company with its contact row and one branch (an address of the company, aliased), for a user with a contact; gives (company, branch).</summary>
        private static async Task<(long Company, long Branch, string Name)> NewCompanyBranchAsync(long user)
        {
            // The company id is reused as its contact id, so the company is also a contact.
            var company = NewId();
            // A GUID in the name keeps name lookups and Single results unique across runs.
            var name = "Company " + Guid.NewGuid();
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, shortcode, tenantid) values (@c, @n, 'CO', 1)", ("c", company), ("n", name));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, @n, 1, 1)", ("c", company), ("n", name));
            // Each call makes its own geography chain, so several branches never share a city row.
            var country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid) values ('India', 1) returning countryid");
            var state = await IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid) values ('Karnataka', @c, 1) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values ('Bangalore Urban', @s, 1) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid) values ('Bangalore', @d, 1) returning cityid", ("d", district));
            // The branch is an address of the company's contact; its returned id becomes the
            // branch id below.
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, aliasname, addressname, addressline1, cityid, statusid, tenantid) values (@c, 'Bangalore HO', 'Head Office', '12 MG Road', @city, 1, 1) returning contactaddressid",
                ("c", company), ("city", city));
            // branchtypeid 2 and short code HO; some autocompletes below return this short code as
            // their Id.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, shortcode, branchtypeid, statusid, tenantid) values (@b, @c, 'HO', 2, 1, 1)", ("b", branch), ("c", company));
            // on conflict do nothing lets several calls for the same user share one contact row.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, userid, statusid, tenantid) values (@u, 'User', @u, 1, 1) on conflict do nothing", ("u", user));
            return (company, branch, name);
        }

        [Fact]
        public async Task UserBranchesGiveTheAssignedBranchAndItsCompany()
        {
            var user = NewId();
            var (company, branch, name) = await NewCompanyBranchAsync(user);
            // The assignment that the user-scoped lookups below read.
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, statusid, tenantid) values (@u, @b, 1, 1)", ("u", user), ("b", branch));

            // user: makes each request come from that user; the results depend on that user's
            // branch assignment.
            var userBranches = await _host.PostAsync($"/select/galmelio/crm/companies/getuserbranches?contactid={user}", user: user);
            var companies = await _host.PostAsync("/select/galmelio/crm/companies/getcompanies", user: user);
            var byIds = await _host.PostAsync($"/select/galmelio/crm/companies/getbranchesbyids?selectedbranchids={branch}&userid={user}", user: user);
            var auto = await _host.PostAsync("/select/galmelio/crm/companies/getbranchesAutoComplete?term=Bangalore", user: user);
            var userAuto = await _host.PostAsync($"/select/galmelio/crm/companies/getuserbranchesautoComplete?userid={user}&term=Bangalore", user: user);

            Assert.Equal(branch, (long)userBranches["Result"].Single()["BranchId"]);
            // Only the company of the assigned branch comes back, so Single holds even though
            // other tests leave companies behind.
            Assert.Equal(name, (string)companies["Result"].Single()["CompanyName"]);
            Assert.Equal(branch, (long)byIds["Result"].Single()["BranchId"]);
            // The general autocomplete returns the branch id as text, while the user autocomplete
            // returns the short code HO as its Id.
            Assert.Equal(branch.ToString(), (string)auto["Result"].Single()["Id"]);
            Assert.Equal("HO", (string)userAuto["Result"].Single()["Id"]);
        }

        [Fact]
        public async Task UpdateBranchDetailsSavesTheShortCode()
        {
            var user = NewId();
            var (company, branch, _) = await NewCompanyBranchAsync(user);
            // A GUID makes the place names unique, since the update refers to them by name rather
            // than id.
            var place = Guid.NewGuid().ToString("N");
            // The cities create form is registered before the update, whose posted city name is
            // not yet in the database.
            await AddFormAsync("Galmelio_Platform_Crm_Cities_App_Cities_CreateForm", "galmeliocrm_cities", "cityid");
            var country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid) values (@n, 1) returning countryid", ("n", "Country " + place));
            var state = await IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid) values (@n, @c, 1) returning stateid", ("n", "State " + place), ("c", country));
            await SqlAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values (@n, @s, 1)", ("n", "District " + place), ("s", state));

            // The post names city, district, state and country by text and sends a new short code
            // and address line.
            await _host.PostAsync("/action/galmelio/crm/Branches/updateBranchdetails",
                new { BranchId = branch, ShortCode = "HOB", CompanyId = company, CityName = "City " + place, CityCode = "BLR", DistrictName = "District " + place, StateName = "State " + place, CountryName = "Country " + place,
                    AliasName = "Bangalore HO", Addressline1 = "1 MG Road", PinCode = "560001" });

            // The short code lands on the branch row, and the address line on the contact address
            // with the same id.
            Assert.Equal("HOB", (string)await SqlAsync("select shortcode from galmeliocrm_branches where branchid = @b", ("b", branch)));
            Assert.Equal("1 MG Road", (string)await SqlAsync("select addressline1 from galmeliocrm_contactaddress where contactaddressid = @b", ("b", branch)));
        }

        [Fact]
        public async Task GetAssignedCompaniesTakesBarSeparatedIds()
        {
            var user = NewId();
            var (first, _, _) = await NewCompanyBranchAsync(user);
            var (second, _, _) = await NewCompanyBranchAsync(user);

            // Ids joined by | are accepted, and this route replies with the list itself rather
            // than wrapping it in Result.
            var both = await _host.PostAsync($"/select/galmelio/crm/companies/GetAssignedCompanies?CompanyIds={first}|{second}");
            // ok: false lets a failing reply come back; with commas the whole text is parsed as
            // one number and fails.
            var comma = await _host.PostAsync($"/select/galmelio/crm/companies/GetAssignedCompanies?CompanyIds={first},{second}", ok: false);
            var selected = await _host.PostAsync($"/select/galmelio/crm/companies/assignedcompanies?selectedcompanyids={second}");
            // The literal text null as the selection gives an empty list.
            var none = await _host.PostAsync("/select/galmelio/crm/companies/assignedcompanies?selectedcompanyids=null");

            Assert.Equal(new[] { first, second }.OrderBy(i => i), both.Select(c => (long)c["CompanyId"]).OrderBy(i => i));
            Assert.Equal($"The input string '{first},{second}' was not in a correct format.", (string)comma["Message"]);
            Assert.Equal(second, (long)selected["Result"].Single()["CompanyId"]);
            Assert.Empty(none["Result"]);
        }

        [Fact]
        public async Task GetBankBranchGivesTheBranchWithBankAndCity()
        {
            var bank = await IdAsync("insert into galmeliotransact_banks (bankname, tenantid) values ('State Bank', 1) returning bankid");
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Mysore', 1) returning cityid");
            var bankBranch = await IdAsync("insert into galmeliotransact_bankbranches (bankid, branchaddress, ifsccode, cityid, statusid, tenantid) values (@b, 'Main Road', 'SBIN0001', @c, 1, 1) returning bankbranchid",
                ("b", bank), ("c", city));

            // The lookup by bank branch id returns one object carrying the IFSC code together with
            // the names of its bank and its city.
            var result = await _host.PostAsync($"/select/galmelio/crm/companies/getbankbranches?bankbranchid={bankBranch}");

            Assert.Equal("SBIN0001", (string)result["Result"]["IFSCCode"]);
            Assert.Equal("State Bank", (string)result["Result"]["BankName"]);
            Assert.Equal("Mysore", (string)result["Result"]["CityName"]);
        }

        [Fact]
        public async Task LobsByAddressAndTagLobsGiveTheUsersLines()
        {
            var user = NewId();
            var (company, address, _) = await NewCompanyBranchAsync(user);
            // A fresh tag group id keeps the group, and the tags made under it, to this test.
            var group = await IdAsync("insert into unibasecmn_taggroups (taggroupid, groupname, tenantid) values (@g, 'Retail', 1) returning taggroupid", ("g", NewId()));
            var name = "Retail " + Guid.NewGuid();
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode, isactive, taggroupid, statusid, tenantid) values (@n, 'R', 1, @g, 1, 1) returning lobid", ("n", name), ("g", group));
            // The manager row links the LOB to the branch address for this user; the lookup by
            // address reads it.
            await SqlAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (@l, @a, @u, 1, 1)", ("l", lob), ("a", address), ("u", user));
            // The tag group is given to both the user and the company.
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, refid, tenantid) values (@g, @u, 1), (@g, @c, 1)", ("g", group), ("u", user), ("c", company));

            // The lookup by address finds the LOB through the manager row, and the tag lookup
            // finds it through the user's tag group.
            var byAddress = await _host.PostAsync($"/select/galmelio/crm/lobs/getlobsbyaddressid?addressid={address}", user: user);
            var tagged = await _host.PostAsync("/select/galmelio/crm/lobs/gettaglobs", user: user);

            Assert.Equal(name, (string)byAddress["Result"].Single()["LobName"]);
            Assert.Equal(lob, (long)tagged["Result"].Single()["LobId"]);
        }
            [Fact]
        public async Task BranchSettingsReplaceTheUsersBranchesAndSetTheDefault()
        {
            var user = NewId();
            var (_, first, _) = await NewCompanyBranchAsync(user);
            var (_, second, _) = await NewCompanyBranchAsync(user);
            var (_, dropped, _) = await NewCompanyBranchAsync(user);
            // A default branch of 0 means none is set, so the save has to choose one.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = 0 where contactid = @u", ("u", user));
            // The user starts with first and dropped; after the save they should have first and
            // second.
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, statusid, tenantid) values (@u, @b, 1, 1), (@u, @d, 1, 1)", ("u", user), ("b", first), ("d", dropped));

            // branchid is a |-wrapped id list; the save replaces the user's branches with it and,
            // with no default set, makes the first listed the default.
            var result = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.BranchSettings, new { requestObject = new { branchid = $"|{first}|{second}|", userid = user } });

            Assert.Equal("Success", (string)result["Message"]);
            var branches = ((string)await SqlAsync("select string_agg(branchid::text, ',' order by branchid) from galmeliocrm_userbranches where userid = @u", ("u", user)));
            Assert.Equal(string.Join(",", new[] { first, second }.OrderBy(b => b)), branches);
            // first is the first branch in the list, so it becomes the default.
            Assert.Equal(first, await IdAsync("select defaultbranchid from galmeliocrm_contacts where contactid = @u", ("u", user)));

            // The default branch dropped from the chosen ones gives way to the first chosen.
            await _host.PostAsync("/form/" + Galmelio.CRM.Actions.BranchSettings, new { requestObject = new { branchid = $"|{second}|{dropped}|", userid = user } });
            Assert.Equal(second, await IdAsync("select defaultbranchid from galmeliocrm_contacts where contactid = @u", ("u", user)));
        }

        /// <summary>
        /// A plain user's new-branch save through the user-branch provider reports Success yet adds
        /// no access row; the admin test below makes the same post and gets one.
        /// </summary>
        [Fact]
        public async Task UserBranchSaveOfAnotherBranchByAUserGivesNoAccessRow()
        {
            var user = NewId();
            var (_, branch, _) = await NewCompanyBranchAsync(user);

            var result = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.UserBranch, new
            {
                defaultPKValue = branch,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliocrm_branches", PrimaryKeyColumn = "branchid", Parameters = new Dictionary<string, object> { ["branchid"] = branch, ["__IsNewEntity"] = true } } } }
            }, user: user);

            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocrm_userbranches where branchid = @b", ("b", branch)));
        }
            [Fact]
        public async Task AnAdminSeesEveryCompanyBranchAndLineAndGetsAccessToTheBranchesItSaves()
        {
            var admin = NewId();
            // A role with isadminrole true makes the user an admin.
            var role = await IdAsync("insert into unibasepermissions_roles (rolename, isadminrole, tenantid) values ('Admin', true, 1) returning roleid");
            await SqlAsync("insert into unibasepermissions_userroles (userid, roleid, statusid, tenantid) values (@u, @r, 1, 1)", ("u", admin), ("r", role));
            var (company, branch, _) = await NewCompanyBranchAsync(admin);
            var alias = "Branch " + Guid.NewGuid().ToString("N");
            // A unique alias lets the autocomplete by term match only this branch.
            await SqlAsync("update galmeliocrm_contactaddress set aliasname = @n where contactaddressid = @b", ("n", alias), ("b", branch));
            // This LOB has no tag group, yet the admin still sees it.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode, isactive, statusid, tenantid) values ('Projects', 'P', 1, 1, 1) returning lobid");

            var companies = await _host.PostAsync("/select/galmelio/crm/companies/getcompanies", user: admin);
            var byIds = await _host.PostAsync($"/select/galmelio/crm/companies/getbranchesbyids?selectedbranchids={branch}&userid={admin}", user: admin);
            var auto = await _host.PostAsync($"/select/galmelio/crm/companies/getbranchesAutoComplete?term={alias}", user: admin);
            var all = await _host.PostAsync($"/select/galmelio/crm/companies/getallbranchesautoComplete?term={alias}", user: admin);
            var lobs = await _host.PostAsync("/select/galmelio/crm/lobs/gettaglobs", user: admin);
            var saved = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.UserBranch, new
            {
                defaultPKValue = branch,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliocrm_branches", PrimaryKeyColumn = "branchid", Parameters = new Dictionary<string, object> { ["branchid"] = branch, ["__IsNewEntity"] = true } } } }
            }, user: admin);

            // Contains rather than Single, because an admin sees other tests' companies too.
            Assert.Contains(company, companies["Result"].Select(c => (long)c["CompanyId"]));
            Assert.Equal(branch, (long)byIds["Result"].Single()["BranchId"]);
            Assert.Equal(branch.ToString(), (string)auto["Result"].Single()["Id"]);
            // For an admin the all-branches autocomplete starts with an isadmin entry, then the
            // matching branch's short code HO.
            Assert.Equal(new[] { "isadmin", "HO" }, all["Result"].Select(o => (string)o["Id"]));
            Assert.Contains(lob, lobs["Result"].Select(l => (long)l["LobId"]));
            Assert.Equal("Success", (string)saved["Message"]);
            // The same save that gave a plain user nothing gives the admin an access row to the
            // branch.
            Assert.Equal(admin, await IdAsync("select userid from galmeliocrm_userbranches where branchid = @b", ("b", branch)));
        }

        [Fact]
        public async Task RefreshBranchTypesKeepsOneRowOfEachType()
        {
            // The refresh is run twice, through the action route and the apis route; after both,
            // one row per type name remains.
            var action = await _host.PostAsync("/action/galmelio/crm/companies/refreshbranchtypes");
            await _host.PostAsync("/apis/galmelio/crm/companies/refreshbranchtypes");

            Assert.Equal("Branch Types Refreshed Successfully", (string)action["Message"]);
            // The three names are compared sorted; a duplicate row would show up as a repeated
            // name.
            Assert.Equal("Branch,Warehouse,Warehouse/Branch", (string)await SqlAsync("select string_agg(branchtypename, ',' order by branchtypename) from galmeliocrm_branchtypes"));
        }

        [Fact]
        public async Task UpdateCompanyDetailsSavesNameAndCodeAndTheAutoCompleteFindsIt()
        {
            var (company, _, _) = await NewCompanyBranchAsync(NewId());
            var name = "Renamed " + Guid.NewGuid();

            // Both the name and the short code are saved, and the autocomplete finds the company
            // by its new name with the id as text.
            var result = await _host.PostAsync("/action/galmelio/crm/Companies/updatecompanydetails", new { CompanyId = company, CompanyName = name, ShortCode = "GIP" });
            var auto = await _host.PostAsync($"/select/galmelio/crm/companies/getcompaniesAutoComplete?term={name}");

            Assert.Equal("Company Updated Successfully", (string)result["Message"]);
            Assert.Equal("GIP", (string)await SqlAsync("select shortcode from galmeliocrm_companies where companyid = @c and companyname = @n", ("c", company), ("n", name)));
            Assert.Equal(company.ToString(), (string)auto["Result"].Single()["Id"]);
        }

        [Fact]
        public async Task CompanyBranchesAndTheirAutoCompletesGiveTheBranch()
        {
            var (company, branch, _) = await NewCompanyBranchAsync(NewId());

            // By company the branch is the only result; the unscoped list and the all-branches
            // autocomplete may hold other tests' branches, hence Contains.
            var byCompany = await _host.PostAsync($"/select/galmelio/crm/companies/getallbranchesbycompanyid?companyid={company}");
            var all = await _host.PostAsync("/select/galmelio/crm/companies/getbranches");
            var auto = await _host.PostAsync("/select/galmelio/crm/companies/getallbranchesautoComplete?term=Bangalore HO");
            // The companies autocomplete matches on the partial term Bang and returns the branch
            // id as text.
            var byCompanies = await _host.PostAsync($"/select/galmelio/crm/companies/getbranchesbycompaniesAutoComplete?companyids={company}&term=Bang");

            Assert.Equal(branch, (long)byCompany["Result"].Single()["BranchId"]);
            Assert.Contains(branch, all["Result"].Select(b => (long)b["BranchId"]));
            Assert.Contains("HO", auto["Result"].Select(o => (string)o["Id"]));
            Assert.Equal(branch.ToString(), (string)byCompanies["Result"].Single()["Id"]);
        }

        [Fact]
        public async Task LobTagGroupAndAutoAssignTagTheUserToTheLine()
        {
            var user = NewId();
            var group = await IdAsync("insert into unibasecmn_taggroups (taggroupid, groupname, tenantid) values (@g, 'Wholesale', 1) returning taggroupid", ("g", NewId()));
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, shortcode, isactive, taggroupid, statusid, tenantid) values ('Wholesale', 'W', 1, @g, 1, 1) returning lobid", ("g", group));

            var lobs = await _host.PostAsync("/select/galmelio/crm/lobs/getlobs");
            var byGroup = await _host.PostAsync($"/select/galmelio/crm/lobs/getlobtaggroups?taggroupid={group}");
            // Assigning twice still leaves one tag row for the user and group, as the count below
            // checks.
            var assigned = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.AutoAssignLobTag, new { defaultPKValue = lob, requestObject = new { lobid = lob } }, user: user);
            var again = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.AutoAssignLobTag, new { defaultPKValue = lob, requestObject = new { lobid = lob } }, user: user);
            // A LOB id no row has fails with the message shown.
            var missing = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.AutoAssignLobTag, new { defaultPKValue = -1, requestObject = new { lobid = -1 } }, user: user, ok: false);

            Assert.Contains(lob, lobs["Result"].Select(l => (long)l["LobId"]));
            // By tag group the route returns a single object, not a list.
            Assert.Equal(lob, (long)byGroup["Result"]["LobId"]);
            Assert.Equal("success", (string)assigned["Message"]);
            Assert.Equal("success", (string)again["Message"]);
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_groupwisetags where taggroupid = @g and refid = @u", ("g", group), ("u", user)));
            Assert.Equal("Lob Not fount", (string)missing["Message"]);
        }

        [Fact]
        public async Task ANewLobAndANewLobLedgerSavedThroughTheirFormsGetTheirSettingsOnce()
        {
            // The actions tell a new record by its key in RequestObj, 0 as posted. A new LOB: the user's branch gets its sales and purchase order settings, once.
            var user = NewId();
            var (_, first, _) = await NewCompanyBranchAsync(user);
            // The second company's branch belongs to another user and must get no LOB settings.
            var (_, second, _) = await NewCompanyBranchAsync(NewId());
            // The new LOB's settings go to the saving user's default branch, first.
            await SqlAsync("update galmeliocrm_contacts set defaultbranchid = @b where contactid = @u", ("b", first), ("u", user));
            // The branch settings forms are registered over the table the LOB provider writes to.
            foreach (var form in new[] { "Galmelio_Transact_Lob_BranchSettings_Form_SalesOrder_CreateForm", "Galmelio_Transact_Lob_BranchSettings_Form_PurchaseOrder_CreateForm" })
                await AddFormAsync(form, "galmeliotransact_branchsettings", "branchsettingid");
            await AddFormAsync("I71_Lobs", "galmeliocmn_lobs", "lobid");
            // Hooks the LOB action provider into the I71_Lobs form.
            await AddFormActionAsync("I71_Lobs", "Lob", "Galmelio.CRM.Companies.ActionProviders.LobActionProvider");
            // lobid 0 marks a new record; the save returns the new id in Result.
            var lob = (long)(await _host.PostAsync("/forms/I71_Lobs/save", new { lobid = 0, lobname = "Services", shortcode = "SV", isactive = 1 }, user: user))["Result"];
            // A save with the real id is an update and must not add the settings a second time.
            await _host.PostAsync("/forms/I71_Lobs/save", new { lobid = lob, lobname = "Services 2", shortcode = "SV", isactive = 1 }, user: user);
            // Exactly two settings, DC First and GRN First, both on branch first.
            Assert.Equal($"{first}:DC First,{first}:GRN First", await SqlAsync("select string_agg(branchids || ':' || settingvalue, ',' order by settingvalue) from galmeliotransact_branchsettings where lobid = @l", ("l", lob)));

            // A new lob ledger gets its own update guid with the seven ledger settings of each branch; another new ledger of the LOB leaves them.
            await AddFormAsync("I71_LobLedgers", "galmeliotransact_lobledgers", "lobledgerid");
            await AddFormActionAsync("I71_LobLedgers", "LobBranchSettings", "Galmelio.CRM.Companies.ActionProviders.LobBranchSettingsActionProvider");
            // Seven ledger settings per branch: discount sales and purchase, expense sales and
            // purchase, adjustment, and the two reconcile accounts.
            object Ledger(string branches) => new { lobledgerid = 0, lobid = lob, updateguid = "", branchids = branches, discountsales_setting = true, discountpurchase_setting = false, discountsales_id = 11,
                discountpurchase_id = 12, expensesales_id = 13, expensepurchase_id = 14, adjustment_id = 15, itemreconcilcreditaccountid = 16, itemreconcildebitaccountid = 17 };
            // The first new ledger spans branches first and second, so its guid should get 7 × 2 =
            // 14 settings.
            var ledger = (long)(await _host.PostAsync("/forms/I71_LobLedgers/save", Ledger($"|{first}|{second}|")))["Result"];
            // A second new ledger of the same LOB must leave the first ledger's settings as they
            // were.
            await _host.PostAsync("/forms/I71_LobLedgers/save", Ledger($"|{second}|"));
            var guid = (string)await SqlAsync("select updateguid from galmeliotransact_lobledgers where lobledgerid = @l", ("l", ledger));
            Assert.NotEqual("", guid);
            Assert.Equal(14L, await IdAsync("select count(*) from galmeliotransact_lobledgersettings where lobid = @l and updateguid = @g", ("l", lob), ("g", guid)));
            // For discount sales, id 11, on branch first, settingvalue2 holds its posted flag
            // true.
            Assert.Equal("true", (string)await SqlAsync("select settingvalue2 from galmeliotransact_lobledgersettings where updateguid = @g and branchid = @b and settingvalue1 = '11'", ("g", guid), ("b", first)));
        }

        [Fact]
        public async Task BranchPreActionTakesTheCompanyAsTheContactByIdOrName()
        {
            var (company, _, name) = await NewCompanyBranchAsync(NewId());

            // With a company id, contactid is that id; with id 0 the company is found by its name,
            // and the id comes back as text.
            var byId = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.Branch, new { requestObject = new { companyid = company } });
            var byName = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.Branch, new { requestObject = new { companyid = 0, companyid_companyname = name } });

            Assert.Equal(company.ToString(), (string)byId["Result"]["Obj"]["contactid"]);
            Assert.Equal(company.ToString(), (string)byName["Result"]["Obj"]["contactid"]);
            // A name no company has leaves the company unpicked.
            var byNewName = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.Branch, new { requestObject = new { companyid = 0, companyid_companyname = "Company " + Guid.NewGuid() } });
            // An unknown name gives contactid "0".
            Assert.Equal("0", (string)byNewName["Result"]["Obj"]["contactid"]);
        }

        [Fact]
        public async Task RoleSettingLinksTheRoleAndMakesTheOrganizationTheContactWithItsCode()
        {
            // A fresh tenant keeps this test's tenant-scoped rows apart from the shared tenant 1.
            var tenant = NewId();
            var user = NewId();
            var contact = NewId();
            var organization = NewId();
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Customers', 1, @t) returning installedappid", ("u", "Customers" + tenant), ("t", tenant));
            // Prefix CU-, next number 7, padding 3: the expected code is CU-007.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Customers', 'CU-', 7, 3, @t) returning seriesid", ("t", tenant));
            await SqlAsync("insert into galmeliocrm_contactseriessettings (contactseriesid, organizationseriesid, appinstalledappid, createddate, tenantid) values (0, @s, @a, now(), @t)", ("s", series), ("a", app), ("t", tenant));
            // The job reads the first settings row of the whole table (no filter): every row names this series.
            await SqlAsync("update galmeliocrm_contactseriessettings set organizationseriesid = @s", ("s", series));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, userid, statusid, tenantid) values (@c, 'Delta Traders', @u, 1, @t)", ("c", contact), ("u", user), ("t", tenant));
            var role = await IdAsync("insert into unibasepermissions_roles (rolename, tenantid) values ('Customer', @t) returning roleid", ("t", tenant));
            var userRole = await IdAsync("insert into unibasepermissions_userroles (userid, roleid, tenantid) values (@u, @r, @t) returning userroleid", ("u", user), ("r", role), ("t", tenant));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, @t)", ("o", organization), ("t", tenant));
            // The tag item starts on the organization and should end on the contact.
            var tag = await IdAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (1, @o, @t) returning tagitemid", ("o", organization), ("t", tenant));
            // stageid carries the stage name Won, and the three doc parameters name the user role,
            // the contact with its user and the organization.
            var body = new
            {
                requestObject = new
                {
                    stageid = "Won",
                    DocParameters = new object[]
                    {
                        new { DocType = "unibasepermissions_userroles", PrimaryKeyColumn = "userroleid", Parameters = new { userroleid = userRole } },
                        new { DocType = "galmeliocrm_contacts", PrimaryKeyColumn = "contactid", Parameters = new { contactid = contact, userid = user } },
                        new { DocType = "galmeliocrm_organizations", PrimaryKeyColumn = "organizationid", Parameters = new { organizationid = organization } }
                    }
                }
            };

            // While the Customers app has no stages the setting is refused before anything is written.
            var refused = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.RoleSetting, body, user, ok: false, tenant: tenant);
            Assert.Equal("The installed app has no stages.", (string)refused["Message"]);
            // Refusal leaves the user role's contactid null, read here as 0.
            Assert.Equal(0L, await IdAsync("select coalesce(contactid, 0) from unibasepermissions_userroles where userroleid = @r", ("r", userRole)));

            await SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, statusid, tenantid) values (@a, 'Lead', 0, 1, @t)", ("a", app), ("t", tenant));
            // Won is the second stage, with index 1, and the name the post asks for.
            var won = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, statusid, tenantid) values (@a, 'Won', 1, 1, @t) returning stageid", ("a", app), ("t", tenant));
            var result = await _host.PostAsync("/form/" + Galmelio.CRM.Actions.RoleSetting, body, user, tenant: tenant);

            Assert.Equal("Success", (string)result["Message"]);
            // The user role's contactid is set to the user id.
            Assert.Equal(user, await IdAsync("select contactid from unibasepermissions_userroles where userroleid = @r", ("r", userRole)));
            // The organization row is read by the contact's id and now sits in the Won stage.
            Assert.Equal(won, await IdAsync("select stageid from galmeliocrm_organizations where organizationid = @c", ("c", contact)));
            // The contact's code comes from the organization series: CU- and 7 padded to three
            // digits.
            Assert.Equal("CU-007", (string)await SqlAsync("select cin from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            // The tag item now points at the contact.
            Assert.Equal(contact, await IdAsync("select refid from unibasecmn_tagitems where tagitemid = @i", ("i", tag)));
        }

        [Fact]
        public async Task RoleSettingsReplaceTheUsersRoles()
        {
            var user = NewId();
            var kept = await IdAsync("insert into unibasepermissions_roles (rolename, tenantid) values ('Kept', 1) returning roleid");
            var added = await IdAsync("insert into unibasepermissions_roles (rolename, tenantid) values ('Added', 1) returning roleid");
            var dropped = await IdAsync("insert into unibasepermissions_roles (rolename, tenantid) values ('Dropped', 1) returning roleid");
            // The user starts with kept and dropped.
            await SqlAsync("insert into unibasepermissions_userroles (userid, roleid, tenantid) values (@u, @k, 1), (@u, @d, 1)", ("u", user), ("k", kept), ("d", dropped));

            // roleid is a |-wrapped list; the save replaces the user's roles with exactly those
            // listed.
            await _host.PostAsync("/form/" + Galmelio.CRM.Actions.RoleSettings, new { requestObject = new { roleid = $"|{kept}|{added}|", userid = user } });

            var roles = (string)await SqlAsync("select string_agg(roleid::text, ',' order by roleid) from unibasepermissions_userroles where userid = @u", ("u", user));
            // kept was inserted before added, so its id sorts first, and dropped is gone.
            Assert.Equal($"{kept},{added}", roles);
        }
    }
}
