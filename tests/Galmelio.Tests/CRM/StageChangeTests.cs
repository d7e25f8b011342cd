/*
 * Drives the host's field change actions for customer, employee and lead stages and checks the
 * Message each one answers with. The rows those actions read are seeded through direct SQL.
 * FieldAsync builds each call from an action key, the record's version guid and an old and a new
 * id. OrganizationAsync, EmployeeAsync and ManagedAddressAsync seed a customer, an employee with a
 * login user, and an address that links the two. Between calls a fact adds or alters one piece, so
 * the refused and the passing answers come from the same seeded rows.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 field change providers of customer, employee and lead stages through the host.</summary>
    [Collection("host")]
    public class StageChangeTests
    {
        /// <summary>
        /// The one fixture shared by the "host" collection, handed in by xUnit.
        /// </summary>
        private readonly HostFixture _host;

        public StageChangeTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The key is appended to a fixed action prefix. For example, "CustomerStagePre" with
        /// changed false posts to /field/Galmelio_ADMIN_CRM_CRM_ACTION_CustomerStagePre, and with
        /// changed true "?event=changed" is added. The body carries versionguid, oldId and newId.
        /// Every call passes ok: false, and the tests read Message from each answer.
        /// </summary>
        private Task<JToken> FieldAsync(string key, string guid, long oldId, long newId, bool changed = false) =>
            _host.PostAsync("/field/Galmelio_ADMIN_CRM_CRM_ACTION_" + key + (changed ? "?event=changed" : ""), new { versionguid = guid, oldId, newId }, ok: false);

        /// <summary>An organization at a customer stage, with the given version guid.</summary>
        private static async Task<long> OrganizationAsync(string guid)
        {
            var org = NewId();
            // Tenant 1 is inserted only when absent, so repeated calls across tests do not add a
            // second row.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, 'Customer', 1, 1)", ("o", org));
            // The organization shares its id with the contact above and sits at a stage of kind 2
            // named "Customer". The version guid is how FieldAsync calls find it.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, stageid, versionguid, statusid, tenantid) values (@o, 1, @s, @g, 1, 1)",
                ("o", org), ("s", await StageAsync(2, "Customer")), ("g", guid));
            return org;
        }

        /// <summary>An employee (a user with login) at a stage of the given kind, with the given version guid.</summary>
        private static async Task<long> EmployeeAsync(string guid, int refStatus)
        {
            var employee = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@e, 'Employee', 1, 1)", ("e", employee));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, versionguid, statusid, tenantid) values (@e, 'Ravi', @s, @g, 1, 1)",
                ("e", employee), ("s", await StageAsync(refStatus, refStatus == 5 ? "Resigned" : "Active")), ("g", guid));
            // The login user shares the employee's id and starts enabled, unlocked and at statusid
            // 1, which is the state the lock test compares against.
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, loginenabled, islocked, statusid, tenantid) values (@e, 'Ravi', @u, true, false, 1, 1)",
                ("e", employee), ("u", "U" + employee));
            return employee;
        }

        /// <summary>The organization's address (its default when asked), managed by the employee.</summary>
        private static async Task<long> ManagedAddressAsync(long org, long employee, bool isDefault)
        {
            // The city is created without a district, since only the address needs a cityid.
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Mysore', 1) returning cityid");
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, tenantid) values (@o, 'Head Office', @c, 1, 1) returning contactaddressid", ("o", org), ("c", city));
            // This manager row is what ties the employee to the organization, under lobid 1.
            await SqlAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (1, @a, @e, 1, 1)", ("a", address), ("e", employee));
            // Only with isDefault does the organization point at this address as its default,
            // which the address check looks for.
            if (isDefault) await SqlAsync("update galmeliocrm_contacts set defaultaddressid = @a where contactid = @o", ("a", address), ("o", org));
            return address;
        }

        [Fact]
        public async Task AnAccountAndALeadStageDoNotSwap()
        {
            // Account's stage has kind 2, while Prospect shares Lead's kind 1. The guid "any"
            // names no record, and the two calls differ only in the new stage.
            var (lead, account, prospect) = (await StageAsync(1, "Lead"), await StageAsync(2, "Account"), await StageAsync(1, "Prospect"));

            var refused = await FieldAsync("AccountStagetoLead", "any", lead, account);
            var passed = await FieldAsync("AccountStagetoLead", "any", lead, prospect);

            Assert.Equal("Lead Stage couldn't be moved to Account", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }

        [Fact]
        public async Task ACustomerIsConfirmedOnlyWhileItsSalesPersonWorks()
        {
            var (orgGuid, employeeGuid) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
            var org = await OrganizationAsync(orgGuid);
            // The salesperson starts at the "Resigned" stage, so the first confirm is refused with
            // that stage name in the message.
            var employee = await EmployeeAsync(employeeGuid, 5);
            await ManagedAddressAsync(org, employee, false);
            var confirm = await StageAsync(3, "Confirm");

            var refused = await FieldAsync("CustomerStagePre", orgGuid, 0, confirm);
            // Moving the same employee to an Active stage is the only change before the second
            // call, which then passes.
            await SqlAsync("update galmeliocrm_employees set stageid = @s where employeeid = @e", ("s", await StageAsync(1, "Active")), ("e", employee));
            var passed = await FieldAsync("CustomerStagePre", orgGuid, 0, confirm);
            // A guid that matches no organization gives "Organization not found" rather than a
            // stage check.
            var unknown = await FieldAsync("CustomerStagePre", Guid.NewGuid().ToString(), 0, confirm);

            Assert.Equal("Customer cannot be moved to Confirm stage because the salesperson stage :Resigned", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
            Assert.Equal("Organization not found", (string)unknown["Message"]);
        }

        [Fact]
        public async Task ACustomerMovesOnWithADefaultAddressAndALineOfBusiness()
        {
            var guid = Guid.NewGuid().ToString();
            var org = await OrganizationAsync(guid);

            // No address or LoB exists yet. Each step adds one piece: first a default managed
            // address, then a tag row for the organization.
            var neither = await FieldAsync("AddressAndLoBValidation", guid, 0, 0, changed: true);
            // The manager is an id with no employee row, since only the address and its default
            // flag matter here.
            await ManagedAddressAsync(org, NewId(), true);
            var noLob = await FieldAsync("AddressAndLoBValidation", guid, 0, 0, changed: true);
            // A groupwisetags row whose refid is the organization is what counts as its line of
            // business.
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, refid, statusid, tenantid) values (1, @o, 1, 1)", ("o", org));
            var passed = await FieldAsync("AddressAndLoBValidation", guid, 0, 0, changed: true);

            Assert.Equal("Address & LoB Not Found", (string)neither["Message"]);
            Assert.Equal("LoB Not Found", (string)noLob["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }

        [Fact]
        public async Task AResignedEmployeeLosesTheLoginAndALockStageLocksTheUser()
        {
            var guid = Guid.NewGuid().ToString();
            var employee = await EmployeeAsync(guid, 1);
            var resigned = await StageAsync(5, "Resigned");

            var disabled = await FieldAsync("DisableEmployeeLogin", guid, 0, resigned, changed: true);
            var locked = await FieldAsync("EnableStageUserLock", guid, 0, resigned);

            Assert.Equal("Success", (string)disabled["Message"]);
            Assert.Equal("Success", (string)locked["Message"]);
            // The three user fields are joined as loginenabled|statusid|islocked, with initcap
            // turning 'false' into 'False'. So "False|2|True" means the login was disabled,
            // statusid set to 2 and the user locked.
            Assert.Equal("False|2|True", await SqlAsync("select initcap(loginenabled::text) || '|' || statusid || '|' || initcap(islocked::text) from unibasecmn_users where userid = @e", ("e", employee)));

            // An employee whose user has no unibase id (none, or empty) names no other user: those without one, of any tenant, are left as they are.
            var bystanders = new (long User, string Id, int Tenant)[] { (NewId(), null, 1), (NewId(), "", 2) };
            // One bystander has a null unibaseid in tenant 1 and one has an empty one in tenant 2.
            // Both start as True|1|False.
            foreach (var (user, id, tenant) in bystanders)
                await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, loginenabled, islocked, statusid, tenantid) values (@u, 'Other', @i, true, false, 1, @t)", ("u", user), ("i", id), ("t", tenant));
            foreach (var none in new[] { null, "" })
            {
                var noIdGuid = Guid.NewGuid().ToString();
                // Each employee's own user has its unibaseid cleared to null or empty before the
                // two actions run. Only the disable answer is asserted.
                await SqlAsync("update unibasecmn_users set unibaseid = @i where userid = @e", ("i", none), ("e", await EmployeeAsync(noIdGuid, 1)));
                Assert.Equal("Success", (string)(await FieldAsync("DisableEmployeeLogin", noIdGuid, 0, resigned, changed: true))["Message"]);
                await FieldAsync("EnableStageUserLock", noIdGuid, 0, resigned);
            }
            // After both runs, each bystander must still read exactly as inserted.
            foreach (var bystander in bystanders)
                Assert.Equal("True|1|False", await SqlAsync("select initcap(loginenabled::text) || '|' || statusid || '|' || initcap(islocked::text) from unibasecmn_users where userid = @u", ("u", bystander.User)));
        }

        [Fact]
        public async Task AnEmployeeWithCustomersIsNotRelieved()
        {
            var guid = Guid.NewGuid().ToString();
            var employee = await EmployeeAsync(guid, 1);
            var relieved = await StageAsync(5, "Relieved");

            // With no managed address yet, moving to Relieved passes. Linking one organization's
            // address to the employee then makes the same move refused.
            var free = await FieldAsync("EmployeeStagePre", guid, 0, relieved);
            await ManagedAddressAsync(await OrganizationAsync(Guid.NewGuid().ToString()), employee, false);
            var refused = await FieldAsync("EmployeeStagePre", guid, 0, relieved);
            // "nope" matches no employee's version guid.
            var unknown = await FieldAsync("EmployeeStagePre", "nope", 0, relieved);

            Assert.Equal("Success", (string)free["Message"]);
            Assert.Equal("Cannot move employee to Relieved. Customers exist.", (string)refused["Message"]);
            Assert.Equal("Employee not found", (string)unknown["Message"]);
        }

        [Fact]
        public async Task ALeadMovesOnOnlyOnceAssigned()
        {
            var guid = Guid.NewGuid().ToString();
            // A managerid of 0 counts as unassigned, and the first call is refused.
            var lead = await IdAsync("insert into galmeliocrm_leads (organizationname, managerid, versionguid, statusid, tenantid) values ('Zen Foods', 0, @g, 1, 1) returning leadid", ("g", guid));

            var refused = await FieldAsync("LeadStageChange", guid, 1, 2);
            // Setting any manager, here 300, is the only change before the same call passes.
            await SqlAsync("update galmeliocrm_leads set managerid = 300 where leadid = @l", ("l", lead));
            var passed = await FieldAsync("LeadStageChange", guid, 1, 2);

            Assert.Equal("Lead not assigned to concern person", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }
    }
}
