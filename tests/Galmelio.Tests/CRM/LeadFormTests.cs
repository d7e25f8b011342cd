/*
 * Posts lead, call, phone and checklist forms to CRM action providers by class name and checks the
 * Message, Status or Result object each returns. For grouping and conversion the tests also query
 * the rows the provider changed. Each test seeds leads, users, apps, stages and workflows with
 * generated numbers, names or ids, so duplicate checks see only rows it controls. Form posts share
 * the same route prefix and ok: false handling, so validation failures come back as readable JSON.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 form actions of leads, calls, phones and checklists through the host (by provider class name).</summary>
    [Collection("host")]
    public class LeadFormTests
    {
        private readonly HostFixture _host;

        public LeadFormTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Makes a ten-digit number starting with 9: NextInt64 gives a value from 100000000 up to
        /// but not including 999999999, e.g. "9" + 123456789 = "9123456789".
        /// </summary>
        private static string NewNumber() => "9" + Random.Shared.NextInt64(100_000_000, 999_999_999);

        private Task<JToken> FormAsync(string provider, object body) =>
            _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders." + provider, body, ok: false);

        /// <summary>
        /// Builds a lead form. leadid 0 means a new lead and any other value edits that lead. The
        /// default address names differ so only the same-address case trips that rule, and cityid1
        /// is 0 with cityname "Salem" so the provider must resolve the id from the name.
        /// </summary>
        private static object Lead(long leadid, string email, string number, string address1 = "Office", string address2 = "Plant") =>
            new { requestObject = new { leadid, organizationemail = "", email, phonenumber = "", contactnumbers = number, addressname1 = address1, addressname2 = address2,
                organizationname = "Zen Foods", contactpersonname = "", cityname = "Salem", cityid1 = 0, cityid2 = 5 } };

        [Fact]
        public async Task ALeadKeepsItsOwnEmailAndNumberAndTwoDifferentAddresses()
        {
            var (email, number) = (Guid.NewGuid().ToString("N") + "@zen.in", NewNumber());
            var lead = await IdAsync("insert into galmeliocrm_leads (organizationname, email, contactnumbers, statusid, tenantid) values ('Zen Foods', @e, @n, 1, 1) returning leadid", ("e", email), ("n", number));
            // Other tests also insert Salem, so the expected cityid1 below is the lowest Salem id
            // rather than this row's.
            await SqlAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Salem', 1)");

            // "Office" and "office" differ only in case and are still rejected as the same
            // address.
            var sameAddress = await FormAsync("LeadPreActionProvider", Lead(0, "", "", "Office", "office"));
            // The number belongs to the seeded lead, so a new lead may not use it.
            var takenNumber = await FormAsync("LeadPreActionProvider", Lead(0, "", number));
            // A fresh number means only the email collides.
            var takenEmail = await FormAsync("LeadPreActionProvider", Lead(0, email, NewNumber()));
            // Posting the seeded lead's own id with its own email and number is not a duplicate.
            var itself = await FormAsync("LeadPreActionProvider", Lead(lead, email, number));

            Assert.Equal("Please Enter Different Address", (string)sameAddress["Message"]);
            Assert.Equal("Mobile Number Or Phone Number Already Exists", (string)takenNumber["Message"]);
            Assert.Equal("Email Already Exists", (string)takenEmail["Message"]);
            Assert.Equal("Ok", (string)itself["Status"]);
            // The provider sets leadtype on the returned object.
            Assert.Equal(1, (int)itself["Result"]["Obj"]["leadtype"]);
            Assert.Equal(await IdAsync("select min(cityid) from galmeliocrm_cities where cityname = 'Salem'"), (long)itself["Result"]["Obj"]["cityid1"]);
        }

        [Fact]
        public async Task LeadsAreGroupedUnderOneNameAndConvertedWithTheirManager()
        {
            var name = "Group " + Guid.NewGuid().ToString("N");
            // Two plain leads that the grouping form renames together.
            var (a, b) = (await IdAsync("insert into galmeliocrm_leads (organizationname, statusid, tenantid) values ('A', 1, 1) returning leadid"), await IdAsync("insert into galmeliocrm_leads (organizationname, statusid, tenantid) values ('B', 1, 1) returning leadid"));

            // leadids is pipe-delimited with leading and trailing pipes, e.g. "|12|13|", and
            // mergeid_organizationname is the new shared name.
            var grouped = await FormAsync("LeadGroupingPreActionProvider", new { requestObject = new { leadids = $"|{a}|{b}|", mergeid_organizationname = name, leadid = a } });

            Assert.Equal("Ok", (string)grouped["Status"]);
            // A count of 2 shows both leads took the group name.
            Assert.Equal(2, await IdAsync("select count(*) from galmeliocrm_leads where leadid in (@a, @b) and organizationname = @n", ("a", a), ("b", b), ("n", name)));

            // Inserts the Leads app by its unique name only if no such row exists, so reruns leave
            // exactly one.
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) select 'Galmelio_Platform_Crm_Leads_App_Leads', 'Leads', 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Platform_Crm_Leads_App_Leads')");
            // A second app with a random unique name holds this lead and its Converted stage.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Leads', 1, 1) returning installedappid", ("u", "Leads" + NewId()));
            var status = await StageStatusAsync(3, "Converted");
            // This Converted stage is the one the lead must land on.
            var converted = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Converted', @s, 1, 1) returning stageid", ("a", app), ("s", status));
            var (manager, org) = (NewId(), NewId());
            // The lead's manager is the employee every organization address must receive.
            var lead = await IdAsync("insert into galmeliocrm_leads (organizationname, managerid, installedappid, versionguid, statusid, tenantid) values ('Zen Foods', @m, @a, 'l-1', 1, 1) returning leadid", ("m", manager), ("a", app));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Salem', 1) returning cityid");
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, tenantid) values (@o, 'Head Office', @c, 1, 1) returning contactaddressid", ("o", org), ("c", city));
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, tenantid) values (@o, 'Branch', @c, 1, 1) returning contactaddressid", ("o", org), ("c", city));
            // Both addresses start with employee 7 as manager, so the check below shows both were
            // overwritten.
            await SqlAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (1, @a, 7, 1, 1), (1, @b, 7, 1, 1)", ("a", address), ("b", branch));

            // contacts_refid carries the lead id and organizationid the organization whose
            // addresses get the manager.
            var result = await FormAsync("LeadConversionActionProvider", new { requestObject = new { RequestObj = new { contacts_refid = lead, organizationid = org } } });

            Assert.Equal("Success", (string)result["Message"]);
            // PostgreSQL renders the boolean as 'true' when concatenated, so the expected text is
            // the stage id, a pipe and true.
            Assert.Equal($"{converted}|true", await SqlAsync("select stageid || '|' || isconvertedtocustomer from galmeliocrm_leads where leadid = @l", ("l", lead)));
            // Each of the organization's addresses gets the lead's manager.
            Assert.Equal($"{manager},{manager}", await SqlAsync("select string_agg(employeeid::text, ',') from galmeliocrm_managers where contactaddressid in (@a, @b)", ("a", address), ("b", branch)));
        }

        [Fact]
        public async Task ACallerIsFoundByTheirNumber()
        {
            // The lead and the user each get their own generated number, so each lookup can match
            // only its own row.
            var (leadNumber, userNumber, user) = (NewNumber(), NewNumber(), NewId());
            var lead = await IdAsync("insert into galmeliocrm_leads (organizationname, contactnumbers, statusid, tenantid) values ('Caller', @n, 1, 1) returning leadid", ("n", leadNumber));
            await SqlAsync("insert into unibasecmn_users (userid, username, phonenumber, statusid, tenantid) values (@u, 'Caller', @n, 1, 1)", ("u", user), ("n", userNumber));

            // userid is posted as 0, and the provider fills it with the id of the row that owns
            // the number; for a lead caller that is the leadid.
            var leadCall = await FormAsync("LeadCallsPreActionProvider", new { requestObject = new { userid = 0, phonenumber = leadNumber } });
            var userCall = await FormAsync("UserCallsPreActionProvider", new { requestObject = new { userid = 0, phonenumber = userNumber } });

            Assert.Equal(lead, (long)leadCall["Result"]["Obj"]["userid"]);
            Assert.Equal(user, (long)userCall["Result"]["Obj"]["userid"]);
        }

        [Fact]
        public async Task AMobileNumberIsVerifiedUnlessItIsACustomers()
        {
            // Only the customer id gets an organization row, and that row is what lets its
            // unverified number pass.
            var (customer, person) = (NewId(), NewId());
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, statusid, tenantid) values (@c, 1, 1, 1)", ("c", customer));
            // Each body has an OTP but isverified false, so the rule depends only on whose number
            // it is.
            object Phone(long contactid) => new { requestObject = new { contactid, phonetype = 2, otp = "1234", isverified = false } };

            var unverified = await FormAsync("PhonePreActionProvider", Phone(person));
            var ofCustomer = await FormAsync("PhonePreActionProvider", Phone(customer));
            // A class name with a lowercase "provider" is a separate provider that takes no
            // contactid; its message ends with a space.
            var olderForm = await FormAsync("PhonePreActionprovider", new { requestObject = new { otp = "1234", isverified = false } });
            var verified = await FormAsync("PhonePreActionprovider", new { requestObject = new { otp = "1234", isverified = true } });

            Assert.Equal("Please Verify Mobile Number.", (string)unverified["Message"]);
            Assert.Equal("Success", (string)ofCustomer["Message"]);
            Assert.Equal("Otp Not Verified ", (string)olderForm["Message"]);
            Assert.Equal("Ok", (string)verified["Status"]);
        }

        [Fact]
        public async Task AChecklistTakesItsAppsWorkflow()
        {
            // Two apps, of which only the first gets a workflow below.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'PhoneBook', 1, 1) returning installedappid", ("u", "PhoneBook" + NewId()));
            var bare = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Notes', 1, 1) returning installedappid", ("u", "Notes" + NewId()));
            var workflow = await IdAsync("insert into unibase_workflows (appinstalledappid, workflowname, statusid, tenantid) values (@a, 'Onboarding', 1, 1) returning workflowid", ("a", app));

            // The workflowid field carries the app id, and the provider replaces it with that
            // app's workflow id.
            var found = await FormAsync("ChecklistActionProvider", new { requestObject = new { workflowid = app } });
            var missing = await FormAsync("ChecklistActionProvider", new { requestObject = new { workflowid = bare } });

            Assert.Equal(workflow, (long)found["Result"]["Obj"]["workflowid"]);
            // With no workflow for the app, the message names the app by its title.
            Assert.Equal("Work Flow Is Not Available For Notes", (string)missing["Message"]);
        }
    }
}
