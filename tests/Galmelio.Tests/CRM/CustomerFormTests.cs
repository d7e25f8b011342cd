/*
 * Drives the CRM contact form action providers through the test host and checks both the message
 * each one returns and the database rows it leaves behind. Each test seeds rows with the
 * statically imported HostFixture helpers, then does one of two things: it posts a request body to
 * a provider by class name through FormAsync, or it saves through a form it registers. Names carry
 * Guid or NewId suffixes because the duplicate checks look across whole tables that other tests
 * also fill. OrganizationAsync builds on StageAsync, and it makes sure tenant 1 exists before
 * writing rows that point at it.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 form actions of customers and organizations through the host (by provider class name).</summary>
    [Collection("host")]
    public class CustomerFormTests
    {
        /// <summary>
        /// The fixture xUnit hands to the constructor for the "host" collection, used here only for
        /// its PostAsync calls.
        /// </summary>
        private readonly HostFixture _host;

        public CustomerFormTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The route is the fixed provider namespace plus the class name, so a provider is picked
        /// by name alone. The tests read refusals such as "Already Exists" from the same JToken as
        /// successes, and ok: false is passed to PostAsync.
        /// </summary>
        private Task<JToken> FormAsync(string provider, object body) =>
            _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders." + provider, body, ok: false);

        /// <summary>A stage of the name and kind in the app (its own stage status).</summary>
        private static async Task<long> StageAsync(long app, string name, int refStatus, string statusName = null)
        {
            // The stage status name defaults to the stage name. For example, StageAsync(app,
            // "Qualified", 2, "Qualify") gives a stage named Qualified whose status is named
            // Qualify.
            var status = await StageStatusAsync(refStatus, statusName ?? name);
            // The stage row always gets statusid 1 and tenant 1, and the new stageid comes back
            // from the returning clause.
            return await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, @n, @s, 1, 1) returning stageid",
                ("a", app), ("n", name), ("s", status));
        }

        /// <summary>An organization (its contact row too) of the name and type at a new stage; gives its id.</summary>
        private static async Task<long> OrganizationAsync(string name, int type = 1, string cin = null)
        {
            // One id serves as both the contact key and the organization key, so an organization's
            // contact row is found with contactid = organizationid.
            var org = NewId();
            // The not-exists guard lets every call run this insert without a key clash once tenant
            // 1 is there.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, cin, statusid, tenantid) values (@o, @n, @c, 1, 1)", ("o", org), ("n", name), ("c", cin));
            // Each call makes a fresh "Customer" stage under installed app 0. An organization
            // therefore never shares a stage row with another one.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, cin, stageid, statusid, tenantid) values (@o, @t, @c, @s, 1, 1)",
                ("o", org), ("t", type), ("c", cin), ("s", await StageAsync(0, "Customer", 2)));
            return org;
        }

        /// <summary>
        /// Each address gets a new city row of its own, and the call returns the new
        /// contactaddressid. The contact id is only stored, so callers may pass a NewId that has no
        /// contact row.
        /// </summary>
        private static async Task<long> AddressAsync(long contact, string name)
        {
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Mysore', 1) returning cityid");
            return await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, tenantid) values (@c, @n, @city, 1, 1) returning contactaddressid", ("c", contact), ("n", name), ("city", city));
        }

        [Fact]
        public async Task AnAddressNameIsTakenOncePerContact()
        {
            // This contact exists only in the address table; no contact row is made for it.
            var contact = NewId();
            await AddressAsync(contact, "Head Office");

            // A contactaddressid of 0 marks the request as a new address, so the name is checked
            // against every address of the contact.
            var taken = await FormAsync("ContactDuplicateAddressActionProvider", new { requestObject = new { addressname = "Head Office", contactaddressid = 0, contactid = contact } });
            var free = await FormAsync("ContactDuplicateAddressActionProvider", new { requestObject = new { addressname = "Branch 2", contactaddressid = 0, contactid = contact } });

            Assert.Equal("AddressName Already Exists", (string)taken["Message"]);
            Assert.Equal("Success", (string)free["Message"]);
        }

        [Fact]
        public async Task AnOrganizationNameIsTakenOnce()
        {
            // The "N" format gives 32 hex digits with no dashes, so the name is unique among all
            // organizations ever seeded.
            var name = "Acme " + Guid.NewGuid().ToString("N");
            var acme = await OrganizationAsync(name);
            var other = await OrganizationAsync("Bravo " + Guid.NewGuid().ToString("N"));
            // Type 2 is stored as this organization's organizationtypeid. It is checked below with
            // organizationtypeid 2 in the request.
            var person = await OrganizationAsync("Person " + Guid.NewGuid().ToString("N"), 2);

            // The request renames the other organization to acme's name in upper case. Because it
            // is refused, case does not stop the match in this check.
            var renamed = await FormAsync("ContactEditDuplicateContactPreAction", new { requestObject = new { contactid = other, contactname = name.ToUpperInvariant() } });
            // Acme posting its own name passes, since the check leaves out the contact being
            // edited.
            var kept = await FormAsync("ContactEditDuplicateContactPreAction", new { requestObject = new { contactid = acme, contactname = name } });
            var organization = await FormAsync("OrganizationDuplicateActionProvider", new { requestObject = new { organizationid = acme, organizationtypeid = 1 } });
            var individual = await FormAsync("OrganizationDuplicateActionProvider", new { requestObject = new { organizationid = person, organizationtypeid = 2 } });
            // An organizationid of 0 has no saved row to compare, and the provider answers
            // Success.
            var unsaved = await FormAsync("OrganizationDuplicateActionProvider", new { requestObject = new { organizationid = 0, organizationtypeid = 1 } });
            // This adds a third organization whose name is the same as acme's without spaces and
            // in upper case. For example, "Acme 1a2b" becomes "ACME1A2B". The request at 74
            // repeats the one at 70, so the two results differ only because of this row, and the
            // order of these steps matters.
            await OrganizationAsync(name.Replace(" ", "").ToUpperInvariant());
            var taken = await FormAsync("OrganizationDuplicateActionProvider", new { requestObject = new { organizationid = acme, organizationtypeid = 1 } });

            Assert.Equal("Organization Name Already Exists", (string)renamed["Message"]);
            Assert.Equal("Success", (string)kept["Message"]);
            // an organization saved again is not its own duplicate; another of its name is
            Assert.Equal("Success", (string)organization["Message"]);
            Assert.Equal("Success", (string)individual["Message"]);
            Assert.Equal("Success", (string)unsaved["Message"]);
            // This message differs in wording from the contact edit check at 76, so each is
            // asserted exactly.
            Assert.Equal("Organization Name Exists", (string)taken["Message"]);
        }

        [Fact]
        public async Task ACompanyIsLinkedToAContactOnce()
        {
            var contact = NewId();
            var name = "Company " + Guid.NewGuid();
            // The linked company has a unique name so that the refusal message can be matched in
            // full.
            var linked = await IdAsync("insert into galmeliocrm_companies (companyname) values (@n) returning companyid", ("n", name));
            var other = await IdAsync("insert into galmeliocrm_companies (companyname) values ('Other') returning companyid");
            // A tcscontacts row already ties the contact to the linked company.
            await SqlAsync("insert into galmeliocrm_tcscontacts (contactid, companyid, statusid, tenantid) values (@c, @co, 1, 1)", ("c", contact), ("co", linked));

            // The already linked company is the second line and the free one is the first. The
            // refusal therefore shows that lines after the first are checked too.
            var refused = await FormAsync("CompanyValidationPreActionProvider", new { requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = other }, new { companyid = linked } } } });
            var passed = await FormAsync("CompanyValidationPreActionProvider", new { requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = other } } } });

            // The message is the company's name followed by " Already Exists".
            Assert.Equal(name + " Already Exists", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }

        [Fact]
        public async Task AGstinBelongsToOneContactAndEkycNeedsOneNumber()
        {
            var name = "Acme " + Guid.NewGuid().ToString("N");
            var owner = await OrganizationAsync(name);
            // This is two fixed characters plus 13 upper-cased hex digits, 15 characters in all,
            // and random on each run.
            var gstin = "29" + Guid.NewGuid().ToString("N").Substring(0, 13).ToUpperInvariant();
            await SqlAsync("insert into galmeliocrm_gstindetails (gstinno, contactid, statusid, tenantid) values (@g, @c, 1, 1)", ("g", gstin), ("c", owner));
            // The uniquename carries the owner id to keep it unique. The app title "Customers"
            // appears at the end of the refusal message at 116.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Customers', 1, 1) returning installedappid", ("u", "Customers" + owner));
            // The owner organization is tied to that app, which is how the message can name it.
            await SqlAsync("update galmeliocrm_organizations set installedappid = @a where organizationid = @o", ("a", app), ("o", owner));

            // Each request uses a new contact id, so the GSTIN always belongs to a contact other
            // than the one posting. The free case appends "X", which makes a number nobody holds.
            var taken = await FormAsync("GstinValidationActionProvider", new { requestObject = new { contactid = NewId(), gstindetailid = 0, gstinno = gstin } });
            var free = await FormAsync("GstinValidationActionProvider", new { requestObject = new { contactid = NewId(), gstindetailid = 0, gstinno = gstin + "X" } });
            // All three numbers are empty strings, and the eKYC check refuses that. Any one of
            // them filled is enough, as the PAN-only request at 114 shows.
            var none = await FormAsync("EKYCValidationActionProvider", new { requestObject = new { gstinno = "", panno = "", aadhaarno = "" } });
            var pan = await FormAsync("EKYCValidationActionProvider", new { requestObject = new { gstinno = "", panno = "ABCDE1234F", aadhaarno = "" } });

            // The expected text has two spaces on each side of the organization name.
            Assert.Equal("GSTIN No Already Exists For  " + name + "  (Customers)", (string)taken["Message"]);
            Assert.Equal("Success", (string)free["Message"]);
            Assert.Equal("At least one of GST No, PAN No, or Aadhar No is required", (string)none["Message"]);
            Assert.Equal("Success", (string)pan["Message"]);
        }

        [Fact]
        public async Task AnOrganizationsCurrencyIsSetOnItAndNotOnItsContact()
        {
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"));
            var contact = NewId();
            // A separate contact starts with currencyid 0. It is the contact posted as contactid,
            // and it must keep that 0.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, currencyid, statusid, tenantid) values (@c, 'Owner', 0, 1, 1)", ("c", contact));
            var currency = await IdAsync("insert into unibase_currency (currencyname, statusid, tenantid) values ('INR', 1, 1) returning currencyid");

            // The provider reads its values from RequestObj nested inside requestObject, not from
            // requestObject itself.
            var result = await FormAsync("CustomerCurrencyTagPostActionProvider", new { requestObject = new { RequestObj = new { contactid = contact, currencyid = currency, organizationid = org, organizationtypeid = 1 } } });

            Assert.Equal("Success", (string)result["Message"]);
            // The organization's own contact row, whose contactid equals the organizationid, is
            // the one that takes the currency.
            Assert.Equal(currency, await IdAsync("select currencyid from galmeliocrm_contacts where contactid = @o", ("o", org)));
            Assert.Equal(0, await IdAsync("select currencyid from galmeliocrm_contacts where contactid = @c", ("c", contact)));
        }

        [Fact]
        public async Task ChangeSalesPersonMovesTheAddressLineToTheEmployeeAndLogsIt()
        {
            // The cin is made unique with NewId, and the same value is sent in the request, which
            // names the organization by cin.
            var cin = "C" + NewId();
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"), cin: cin);
            var address = await AddressAsync(org, "Head Office");
            var (lob, oldEmployee, newEmployee) = (NewId(), NewId(), NewId());
            // One manager row ties the line of business and address to the old employee. The
            // provider is expected to change this row in place.
            var manager = await IdAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (@l, @a, @e, 1, 1) returning managerid", ("l", lob), ("a", address), ("e", oldEmployee));

            // defaultPKValue carries the organization's key, and the line is named by lobid,
            // contactaddressid and the address name together.
            var result = await FormAsync("ChangeSalesPersonActionProvider", new { defaultPKValue = org, requestObject = new { cin, employeeid = newEmployee, lobid = lob, contactaddressid_addressname = "Head Office", contactaddressid = address } });

            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(newEmployee, await IdAsync("select employeeid from galmeliocrm_managers where managerid = @m", ("m", manager)));
            // Exactly one log row must record the move from the old employee to the new one.
            Assert.Equal(1, await IdAsync("select count(*) from galmeliocrm_salespersonlogdetails where oldemployeeid = @o and newemployeeid = @n", ("o", oldEmployee), ("n", newEmployee)));
        }

        [Fact]
        public async Task CreditLimitAndGstFormsReadAndCloseTheContactsDetails()
        {
            var contact = NewId();
            // The contact already has a details row with a credit limit, so the form has a row to
            // edit.
            var detail = await IdAsync("insert into galmeliotransact_contactdetails (contactid, creditlimit, statusid, tenantid) values (@c, 5000, 1, 1) returning contactdetailid", ("c", contact));
            var gstin = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, contactid, gstvalidfromdate, gstvalidtodate, statusid, tenantid) values ('29ABCDE1234F1Z5', @c, '2026-01-01', '2026-12-31', 1, 1) returning gstindetailid", ("c", contact));

            // The request posts contactdetailid 0. The returned Obj carries the existing key at
            // 164, so the form updates that row instead of adding a second one.
            var credit = await FormAsync("CreditLimitPreActionProvider", new { requestObject = new { contactid = contact, contactdetailid = 0, creditlimit = 9000 } });
            // DocParameters for the GSTIN table post istodateundefined as true along with both
            // validity dates.
            var gst = await FormAsync("GstUpdateActioProvider", new { requestObject = new { RequestObj = new { gstindetailid = gstin },
                DocParameters = new[] { new { DocType = "galmeliocrm_gstindetails", Parameters = new { gstvalidfromdate = "2026-01-01", gstvalidtodate = "2026-12-31", istodateundefined = true } } } } });

            Assert.Equal(detail, (long)credit["Result"]["Obj"]["contactdetailid"]);
            Assert.Equal("Success", (string)gst["Message"]);
            // With the to-date marked undefined, the stored to-date becomes the date part of
            // DateTime.MinValue, not the date that was posted.
            Assert.Equal("0001-01-01", await SqlAsync("select to_char(gstvalidtodate, 'YYYY-MM-DD') from galmeliocrm_gstindetails where gstindetailid = @g", ("g", gstin)));
        }

        [Fact]
        public async Task ARetailerMovesToTheQualifyStageOfTheContactsApp()
        {
            // The uniquename is suffixed with NewId so that each run adds its own Contacts app.
            var contactsApp = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Contacts', 1, 1) returning installedappid", ("u", "Contacts" + NewId()));
            // The stage is named Qualified and its status Qualify, with reference status 2.
            var qualify = await StageAsync(contactsApp, "Qualified", 2, "Qualify");
            var retailer = await OrganizationAsync("Retailer");

            // Only defaultPKValue is sent, as an empty requestObject. The provider finds the
            // target stage itself.
            var qualified = await FormAsync("UpdateRetailerActionProvider", new { defaultPKValue = retailer, requestObject = new { } });

            Assert.Equal("Success", (string)qualified["Message"]);
            Assert.Equal(qualify, await IdAsync("select stageid from galmeliocrm_organizations where organizationid = @o", ("o", retailer)));
        }

        [Fact]
        public async Task ASubscriptionConfirmsThePartnerSavedThroughItsFormAndTagsItUnderItsOwnKey()
        {
            // The Partners app points at the organizations table, and its Applied and Confirmed
            // stages are made with reference statuses 1 and 3.
            var partners = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, statusid, tenantid) values (@u, 'Partners', 'galmeliocrm_organizations', 1, 1) returning installedappid", ("u", "Partners" + NewId()));
            var (applied, confirmed) = (await StageAsync(partners, "Applied", 1), await StageAsync(partners, "Confirmed", 3));
            var (form, group) = ("Partners" + NewId(), NewId());
            // The form saves organizations and is given the contacts table as its parent. The
            // subscription provider is then registered as one of its actions.
            await AddFormAsync(form, "galmeliocrm_organizations", "organizationid");
            await SqlAsync("update unibase_forms set parenttablename = 'galmeliocrm_contacts', parentpkcolumn = 'contactid' where uniquename = @f", ("f", form));
            await AddFormActionAsync(form, "SubscriptionUser", "Galmelio.CRM.Contacts.ActionProviders.SubScriptionUserActionProvider");
            // The body always posts the Applied stage, orgcontactid 0 and the test's own tag
            // group. Only organizationid changes between the first save and the second.
            object Partner(long id) => new { organizationid = id, contactname = "Partner", installedappid = partners, stageid = applied, orgcontactid = 0, taggroupid = group };

            // A new partner: confirmed and tagged under the key the save gives it, none under 0.
            var partner = (long)(await _host.PostAsync($"/forms/{form}/save", Partner(0)))["Result"];
            // The save's Result is the new key, and the stored stage is Confirmed even though
            // Applied was posted.
            Assert.Equal(confirmed, await IdAsync("select stageid from galmeliocrm_organizations where organizationid = @o", ("o", partner)));
            // The aggregate over the group equals the key alone, which means exactly one tag row
            // exists in the group.
            Assert.Equal($"{partner}", await SqlAsync("select string_agg(refid::text, ',') from unibasecmn_groupwisetags where taggroupid = @g", ("g", group)));

            // Saved again with the stage the form posts: the save does not write it back over Confirmed.
            await _host.PostAsync($"/forms/{form}/save", Partner(partner));
            Assert.Equal(confirmed, await IdAsync("select stageid from galmeliocrm_organizations where organizationid = @o", ("o", partner)));
        }

        [Fact]
        public async Task SalesManagerKeepsTheCustomersLinesOfBusinessManagedByTheUser()
        {
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"));
            var (first, second) = (await AddressAsync(org, "Head Office"), await AddressAsync(org, "Warehouse"));
            var (keptGroup, droppedGroup, user) = (NewId(), NewId(), NewId());
            // Both lines of business are active, and each has its own tag group.
            var kept = await IdAsync("insert into galmeliocmn_lobs (lobname, taggroupid, isactive, statusid, tenantid) values ('Retail', @g, 1, 1, 1) returning lobid", ("g", keptGroup));
            var dropped = await IdAsync("insert into galmeliocmn_lobs (lobname, taggroupid, isactive, statusid, tenantid) values ('Export', @g, 1, 1, 1) returning lobid", ("g", droppedGroup));
            // The organization is tagged only in the kept group.
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, refid, statusid, tenantid) values (@g, @o, 1, 1)", ("g", keptGroup), ("o", org));
            // Before the call, the first address is managed under the dropped line of business by
            // employee 1.
            await SqlAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (@l, @a, 1, 1, 1)", ("l", dropped), ("a", first));
            // The user's contact row uses the same id as its userid, and that id is what should
            // end up as employeeid.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, userid, statusid, tenantid) values (@u, 'Sales', @u, 1, 1)", ("u", user));
            // A form row for the organizations table is needed, because its formid is sent as
            // idValue.
            var form = await IdAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, statusid, tenantid) values (@u, 'galmeliocrm_organizations', 'organizationid', 10, 1, 1) returning formid", ("u", "Customers" + NewId()));

            // The third argument posts the request as that user.
            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.SalesManagerActionProvider",
                new { idValue = form, defaultPKValue = org, requestObject = new { RequestObj = new { contactid = org }, DocParameters = new object[0] } }, user);

            Assert.Equal("Success", (string)result["Message"]);
            // Each address ends with one row: the kept line of business, managed by the user. The
            // dropped row is gone. For example, kept 5, addresses 11 and 12 and user 99 give
            // "5:11:99,5:12:99", ordered by address.
            Assert.Equal($"{kept}:{first}:{user},{kept}:{second}:{user}", await SqlAsync(
                "select string_agg(lobid || ':' || contactaddressid || ':' || employeeid, ',' order by contactaddressid) from galmeliocrm_managers where contactaddressid in (@a, @b)", ("a", first), ("b", second)));
        }

        [Fact]
        public async Task ACustomersLedgerIsMadeInTheChosenGroup()
        {
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"));
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, statusid, tenantid) values (@n, 1, 1) returning ledgergroupid", ("n", "Debtors " + NewId()));
            var name = "Ledger " + Guid.NewGuid().ToString("N");

            // The ledger's group, name and contact all come from RequestObj, with the organization
            // as the contact.
            var result = await FormAsync("CreateLedgersfromCustomersActionProvider", new { defaultPKValue = org, requestObject = new { RequestObj = new { ledgergroupid = group, ledgername = name, contactid = org }, DocParameters = new object[0] } });

            Assert.Equal("Sucess", (string)result["Message"]);
            // The ledger is tied to the organization's contact id and gets the short code CUS.
            Assert.Equal(org + "|CUS", await SqlAsync("select contactid || '|' || shortcode from galmeliotransact_ledgers where ledgername = @n", ("n", name)));
        }

        [Fact]
        public async Task ASubTypeMatrixIsReplacedByTheFormsLines()
        {
            // The Leads app row is added only when no row with that uniquename exists, so the
            // insert can run on every test run.
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) select 'Galmelio_Platform_Crm_Leads_App_Leads', 'Leads', 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Platform_Crm_Leads_App_Leads')");
            var (matrix, lead, other) = (NewId(), NewId(), NewId());
            // The first row belongs to the lead under sub type 1. The second, with a fresh key,
            // belongs to another lead under sub type 7 and must be left alone.
            await SqlAsync("insert into galmeliocrm_customerqualificationmatrix (customerqualificationmatrixid, customersubtypeid, leadid, statusid, tenantid) values (@m, 1, @l, 1, 1), (@o, 7, @ol, 1, 1)",
                ("m", matrix), ("l", lead), ("o", NewId()), ("ol", other));
            // The lines are sent as one JSON string in CustomerSubType, not as an array.
            var lines = JsonConvert.SerializeObject(new[] { new { CustomerSubTypeId = 2, CustomerTypeId = 1, LeadId = lead, Description = "Retail" }, new { CustomerSubTypeId = 3, CustomerTypeId = 1, LeadId = lead, Description = "Bulk" } });

            // With __Id 0 the lead's rows are replaced: sub type 1 is gone and only the two posted
            // lines remain.
            var result = await FormAsync("CustomerSubTypeActionProvider", new { requestObject = new { RequestObj = new { CustomerSubType = lines },
                DocParameters = new[] { new { DocType = "galmeliocrm_customerqualificationmatrix", Parameters = new { customerqualificationmatrixid = matrix, __Id = 0 } } } } });

            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal("2:Retail,3:Bulk", await SqlAsync("select string_agg(customersubtypeid || ':' || description, ',' order by customersubtypeid) from galmeliocrm_customerqualificationmatrix where leadid = @l", ("l", lead)));
            // each line a new row with a fresh key of its own, read by that key alone
            var ids = ((string)await SqlAsync("select string_agg(customerqualificationmatrixid::text, ',' order by customersubtypeid) from galmeliocrm_customerqualificationmatrix where leadid = @l", ("l", lead))).Split(',');
            // Both keys must be positive and different. The ids are joined into the failure text
            // so a bad pair shows up in the output.
            Assert.True(long.Parse(ids[0]) > 0 && long.Parse(ids[1]) > 0 && ids[0] != ids[1], string.Join(",", ids));
            // The contact manager is taken from the dependency container, and the read is made as
            // user 7 of tenant 1.
            var manager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
            var first = await manager.GetCustomerQualificationMatrixAsync(new Unibase.Platform.Data.SelectRequest { Identity = new Unibase.Platform.Data.AppIdentity { UserId = 7, TenantId = 1 } }, long.Parse(ids[0]));
            // A read by the first line's key gives that line's sub type, 2, and nothing else.
            Assert.Equal("2", string.Join(",", first.Result.ConvertAll(row => row["customersubtypeid"].ToString())));

            // posted for a saved row (its __Id), the line replaces that row alone; the other lead's row stays
            var export = JsonConvert.SerializeObject(new[] { new { CustomerSubTypeId = 4, CustomerTypeId = 1, LeadId = lead, Description = "Export" } });
            await FormAsync("CustomerSubTypeActionProvider", new { requestObject = new { RequestObj = new { CustomerSubType = export },
                DocParameters = new[] { new { DocType = "galmeliocrm_customerqualificationmatrix", Parameters = new { customerqualificationmatrixid = long.Parse(ids[0]), __Id = long.Parse(ids[0]) } } } } });
            // The Bulk row keeps its key. The first key now holds sub type 4, Export, and it sorts
            // after Bulk because the order is by sub type.
            Assert.Equal($"{ids[1]}:3:Bulk,{ids[0]}:4:Export", await SqlAsync("select string_agg(customerqualificationmatrixid || ':' || customersubtypeid || ':' || description, ',' order by customersubtypeid) from galmeliocrm_customerqualificationmatrix where leadid = @l", ("l", lead)));
            // The other lead still has only its sub type 7 row.
            Assert.Equal("7", await SqlAsync("select string_agg(customersubtypeid::text, ',') from galmeliocrm_customerqualificationmatrix where leadid = @l", ("l", other)));
        }

        [Fact]
        public async Task MappingPrimaryContactsFindsEachLinesOrganization()
        {
            var name = "Acme " + Guid.NewGuid().ToString("N");
            var org = await OrganizationAsync(name);
            // Each line names its organization by name, and its primaryorgid is empty.
            var lines = JsonConvert.SerializeObject(new[] { new { subcontactid_organizationname = name, primaryorgid = "" } });

            // The lines go in subcontacts as a JSON string, beside the organization's key.
            var result = await FormAsync("MappingPrimaryContactPreActionProvider", new { defaultPKValue = org, requestObject = new { subcontacts = lines, organizationid = org } });

            Assert.Equal("Success", (string)result["Message"]);
            // PkValue is the organization's key, the same value as defaultPKValue.
            Assert.Equal(org, (long)result["Result"]["PkValue"]);
            // the form goes on with its lines mapped (an empty primary the line's own organization), its other values as posted
            Assert.Equal(org, (long)result["Result"]["Obj"]["subcontacts"][0]["primaryorgid"]);
            Assert.Equal(org, (long)result["Result"]["Obj"]["organizationid"]);
        }

        [Fact]
        public async Task CustomerTagsAreCopiedToTheTenantOfTheGlobalCustomer()
        {
            // The global cin, the tenant id and the target contact are all fresh, so no earlier
            // row can match them.
            var (globalCin, tenant, contact) = ("G" + NewId(), NewId(), NewId());
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"));
            await SqlAsync("update galmeliocrm_contacts set globalcin = @g where contactid = @o", ("g", globalCin), ("o", org));
            await SqlAsync("update galmeliocrm_organizations set assaignedtenantid = @t where organizationid = @o", ("t", tenant), ("o", org));
            // The provider needs a form with this uniquename on the contacts table, so the test
            // registers one.
            await AddFormAsync("Galmelio_Platform_Crm_Customer Tags_portability", "galmeliocrm_contacts", "contactid");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, 'Customer', 1, 1)", ("c", contact));
            // Only the global cin used for the lookup changes between the two calls. The contact,
            // the posted cin and the empty tag list stay the same.
            object Form(string cin) => new { requestObject = new { assaignedtenantid_globalcin = cin, globalcin = globalCin, cin = "C7", contactid = contact, TagControl = "[]" } };

            var copied = await FormAsync("CustomerTags_PrimaryPreAction", Form(globalCin));
            var unknown = await FormAsync("CustomerTags_PrimaryPreAction", Form("G" + NewId()));

            Assert.Equal("Success", (string)copied["Message"]);
            // The global cin and the posted cin "C7" are written onto the target contact row.
            Assert.Equal(globalCin + "|C7", await SqlAsync("select globalcin || '|' || cin from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            // A global cin that no organization holds is refused with this message.
            Assert.Equal("DIN Not Found", (string)unknown["Message"]);
        }

        [Fact]
        public async Task CustomerTagsOfAKnownCinGatherTheOrganizationsTagNames()
        {
            var cin = "C" + NewId();
            var org = await OrganizationAsync("Acme " + Guid.NewGuid().ToString("N"), cin: cin);
            var tag = await IdAsync("insert into unibasecmn_tags (tagname, shortcode, statusid, tenantid) values ('Gold', 'G', 1, 1) returning tagid");
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, statusid, tenantid) values (@t, @o, 1, 1)", ("t", tag), ("o", org));

            // contactid is 0 and the global cin is empty, so the organization is found only by its
            // cin.
            var result = await FormAsync("CustomerTagsPreActionProvider", new { requestObject = new { globalcin = "", cin, contactid = 0, TagControl = "[{\"TagGroupId\":1,\"TagNames\":\"Retail|\"}]" } });

            Assert.Equal(org, (long)result["Result"]["Obj"]["contactid"]);
            // The organization's tag enters as its name and short code joined by a dash, and it is
            // placed before the posted "Retail|" names.
            Assert.Equal("Gold-G|Retail|", (string)JArray.Parse((string)result["Result"]["Obj"]["TagControl"])[0]["TagNames"]);
        }

        /// <summary>The customer form's save (AlremexSystemsCustomerPost after it): the new customer follows itself, once however often it is saved.</summary>
        [Fact]
        public async Task ANewCustomerFollowsItselfOnceAndGetsTheFirstBranch()
        {
            var form = "Galmelio_CRM_Customers_AlremexPost";
            await AddFormAsync(form, "galmeliocrm_contacts", "contactid");
            await AddFormActionAsync(form, "AlremexSystemsCustomerPostAction", "Galmelio.CRM.Contacts.ActionProviders.AlremexSystemsCustomerPostActionProvider");
            // This picks the lowest address id that is also a branch, and coalesce gives 0 when
            // there is none.
            var branch = await IdAsync("select coalesce(min(contactaddressid), 0) from galmeliocrm_contactaddress ca join galmeliocrm_branches b on b.branchid = ca.contactaddressid");
            if (branch == 0)
            {
                // A branch is made only when none exists, as a new address whose id becomes the
                // branch id.
                branch = await AddressAsync(NewId(), "Head Office");
                await SqlAsync("insert into galmeliocrm_branches (branchid, statusid, tenantid) values (@b, 1, 1)", ("b", branch));
            }

            // contactid 0 makes a new customer, and its key comes back as Result.
            var customer = (long)(await _host.PostAsync($"/forms/{form}/save", new { contactid = 0, contactname = "Customer" }))["Result"];
            // The second save of the same customer must not add a second follower row.
            await _host.PostAsync($"/forms/{form}/save", new { contactid = customer, contactname = "Customer" });

            // The customer follows itself: its follower row has both followid and contactid set to
            // the customer's key.
            Assert.Equal(1, await IdAsync("select count(*) from unibase_followers where followid = @c and contactid = @c", ("c", customer)));
            // The customer's key is used as the userid in the user-branch table, and its branch is
            // the one picked above.
            Assert.Equal(branch, await IdAsync("select branchid from galmeliocrm_userbranches where userid = @c", ("c", customer)));
            Assert.Equal(branch, await IdAsync("select defaultbranchid from galmeliocrm_contacts where contactid = @c", ("c", customer)));
        }
    }
}
