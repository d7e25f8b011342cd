/*
 * Exercises the HRMS employee and candidate features of the running host, partly through select
 * routes and partly by posting to action providers named by class under the Forms prefix. Each
 * test seeds rows with fresh ids, unique names or random numbers, so the row a route finds or
 * writes can be told apart from other tests' rows on the shared database. The tests then check the
 * route's answer, the rows it wrote, or both. Refused saves are posted with ok: false and checked
 * by code and message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS employees through the host.</summary>
    [Collection("host")]
    public class EmployeesTests
    {
        /// <summary>
        /// The one fixture instance shared by the host collection.
        /// </summary>
        private readonly HostFixture _host;

        public EmployeesTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task StatutoryComponentsAreTheEmployeesOwn()
        {
            var employee = NewId();
            // A second row for the next employee id must not come back for this employee.
            await SqlAsync("insert into galmeliohrms_statutorycomponents (employeeid, pfaccountnumber, uannumber, pfenabled, statusid, tenantid) values (@e, 'PF-1', 100200300, true, 1, 1), (@o, 'PF-2', 1, false, 1, 1)",
                ("e", employee), ("o", employee + 1));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/employees/getstatutorycomponentsbyemployeeid?employeeid={employee}"))["Result"];
            var row = Assert.Single(rows);
            Assert.Equal("PF-1", (string)row["PFAccountNumber"]);
            // UANNumber is read as a long.
            Assert.Equal(100200300, (long)row["UANNumber"]);
            Assert.True((bool)row["PFEnabled"]);
        }

        [Fact]
        public async Task CandidateByIdGivesTheOfferAndTheNextPhaseFollowsTheIndex()
        {
            var offer = await IdAsync("insert into galmeliohrms_joboffers (designationid, tenantid) values (null, 1) returning jobofferid");
            // The candidate starts at phase 11, and genderid 2 comes back below as Female.
            var candidate = await IdAsync("insert into galmeliohrms_candidateinformation (jobofferid, phaseid, genderid, firstname, tenantid) values (@o, 11, 2, 'Kiran', 1) returning candidateid", ("o", offer));
            // Phases 11 and 12 have indexes 1 and 2 on this offer. The third row belongs to the
            // next offer id and must not be chosen.
            await SqlAsync("insert into galmeliohrms_hiringphases (jobofferid, phaseid, indexno, tenantid) values (@o, 11, 1, 1), (@o, 12, 2, 1), (@o + 1, 13, 2, 1)", ("o", offer));
            // The route answers with an array that holds a single row for the candidate.
            var row = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/hrms/candidates/getcandidatebyid?candidateid={candidate}"))["Result"]);
            Assert.Equal("Kiran", (string)row["firstname"]);
            Assert.Equal("Female", (string)row["gender"]);
            var next = await _host.GetAsync($"/select/galmelio/hrms/candidates/getnextphasebyjobofferidandphaseid?jobofferid={offer}&phaseid=11");
            // This Result is a JSON string and is parsed before reading. Phase 11 has index 1, so
            // the next phase is 12 at index 2.
            Assert.Equal(12, (long)Assert.Single(JArray.Parse((string)next["Result"]))["phaseid"]);
            var none = await _host.GetAsync($"/select/galmelio/hrms/candidates/getnextphasebyjobofferidandphaseid?jobofferid={offer}&phaseid=99");
            // A phase that is not on the offer yields a null Result.
            Assert.Equal(JTokenType.Null, none["Result"].Type);
        }

        [Fact]
        public async Task SaveCandidateKeepsTheCandidateWithEducationAndExperience()
        {
            // Eight Guid characters keep the first name unique, so the saved candidate can be
            // found by name.
            var name = "C" + Guid.NewGuid().ToString("N")[..8];
            // The candidate, the education list and the work list are each sent as a JSON string
            // inside the posted object. Every candidate value is a string.
            var candidate = JsonConvert.SerializeObject(new { jobofferid = "1", workstatus = "1", relationtypeid = "1", firstname = name, lastname = "R", pincode = "500001", addressline1 = "MG Road", landmark = "", email = "k@x.in", contactnumber = "99", familymembername = "R" });
            var education = JsonConvert.SerializeObject(new[] { new { grade = "A", institute = "JNTU", qualification = "CS", degree = "BTech", year = "2020" } });
            var work = JsonConvert.SerializeObject(new[] { new { todate = "2024-01-01", fromdate = "2022-01-01", designation = "2", company = "Acme" } });
            var result = await _host.PostAsync("/action/galmelio/hrms/candidate/savecandidate", new { candidate, educationList = education, workExperienceList = work });
            Assert.Equal("Candidate Saved Sucessfully", (string)result["Message"]);
            // The saved candidate's id links the education and work rows checked next.
            var id = await IdAsync("select candidateid from galmeliohrms_candidateinformation where firstname = @n", ("n", name));
            Assert.Equal("BTech", (string)await SqlAsync("select degree from galmeliohrms_candidateeducationdetails where candidateid = @c", ("c", id)));
            Assert.Equal("Acme", (string)await SqlAsync("select companyname from galmeliohrms_candidateworkexperience where candidateid = @c", ("c", id)));
        }

        /// <summary>
        /// A prefix that, joined with a class name, forms the route of an action provider.
        /// </summary>
        private const string Forms = "/form/Galmelio.HRMS.Providers.ActionProviders.";

        [Fact]
        public async Task EpfAndEsiNumbersAreCheckedBeforeTheyAreKept()
        {
            var employee = NewId();
            // A random ten-digit UAN, so runs against the same database are unlikely to reuse one.
            var uan = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999);
            // The stored row has a UAN one less than the one posted later, so the later save
            // differs from what is stored.
            var existing = await IdAsync("insert into galmeliohrms_statutorycomponents (employeeid, pfaccountnumber, uannumber, pfenabled, statusid, tenantid) values (@e, 'PF-OLD', @u, true, 1, 1) returning statutorycomponentid", ("e", employee), ("u", uan - 1));
            // A PF number not in the accepted shape is refused with code 101.
            var wrong = await _host.PostAsync(Forms + "StatutoryComponentEPFActionProvider", new { requestObject = new { employeeid = employee, pfaccountnumber = "PF/8/002", uannumber = uan, pfenabled = true } }, ok: false);
            Assert.Equal("101", (string)wrong["Code"]);
            Assert.Equal("Please Enter Valid EPF Number", (string)wrong["Message"]);
            // A PF number built in the shape the provider accepts, with random parts.
            var number = "TN/MAS/" + Random.Shared.Next(1_000_000, 9_999_999) + "/000/" + Random.Shared.Next(10_000_000, 99_999_999);
            var kept = await _host.PostAsync(Forms + "StatutoryComponentEPFActionProvider", new { requestObject = new { employeeid = employee, pfaccountnumber = number, uannumber = uan, pfenabled = true } });
            // The save for the same employee answers with the id of the row already stored, not a
            // new one.
            Assert.Equal(existing, (long)kept["Result"]["Obj"]["statutorycomponentid"]);
            // This class name starts in lower case, yet the answer comes from the provider's own
            // check, so the name is matched without regard to case. The UAN here has 12 digits and
            // is refused.
            var longUan = await _host.PostAsync(Forms + "statutorycomponentEPFActionProvider", new { requestObject = new { pfaccountnumber = number, uannumber = 100200300402, pfenabled = true } }, ok: false);
            Assert.Equal("UAN Number should contain 10 digits", (string)longUan["Message"]);
            // With exactly 10 digits, the same call without an employee id succeeds.
            await _host.PostAsync(Forms + "statutorycomponentEPFActionProvider", new { requestObject = new { pfaccountnumber = number, uannumber = 1002003004, pfenabled = true } });
            // A short ESI number with letters is refused. The long all-digit number below is
            // accepted.
            var esi = await _host.PostAsync(Forms + "StatutoryComponentESIActionProvider", new { requestObject = new { esinumber = "ESI88", esienabled = true } }, ok: false);
            Assert.Equal("Please Enter Valid ESI Number", (string)esi["Message"]);
            await _host.PostAsync(Forms + "StatutoryComponentESIActionProvider", new { requestObject = new { esinumber = "310012345600010010001", esienabled = true } });
        }

        [Fact]
        public async Task EpfOfAnEmployeeSavedAgainWithItsOwnNumbersIsKept()
        {
            var (employee, uan) = (NewId(), Random.Shared.NextInt64(1_000_000_000, 9_999_999_999));
            var number = "TN/MAS/" + Random.Shared.Next(1_000_000, 9_999_999) + "/000/" + Random.Shared.Next(10_000_000, 99_999_999);
            // The stored row has the same employee, PF number and UAN as the save that follows.
            var existing = await IdAsync("insert into galmeliohrms_statutorycomponents (employeeid, pfaccountnumber, uannumber, pfenabled, statusid, tenantid) values (@e, @n, @u, true, 1, 1) returning statutorycomponentid", ("e", employee), ("n", number), ("u", uan));
            var again = await _host.PostAsync(Forms + "StatutoryComponentEPFActionProvider", new { requestObject = new { employeeid = employee, pfaccountnumber = number, uannumber = uan, pfenabled = true } });
            // Saving the same numbers again for the same employee is accepted and keeps the
            // existing row's id.
            Assert.Equal(existing, (long)again["Result"]["Obj"]["statutorycomponentid"]);
        }

        [Fact]
        public async Task CandidateMovesPhaseAndIsQualifiedOnlyAtTheLastPhase()
        {
            var offer = await IdAsync("insert into galmeliohrms_joboffers (tenantid) values (1) returning jobofferid");
            var candidate = await IdAsync("insert into galmeliohrms_candidateinformation (jobofferid, phaseid, firstname, tenantid) values (@o, 11, 'Kiran', 1) returning candidateid", ("o", offer));
            // Phase 12 has the highest index on the offer, so it is the last phase.
            await SqlAsync("insert into galmeliohrms_hiringphases (jobofferid, phaseid, indexno, tenantid) values (@o, 11, 1, 1), (@o, 12, 2, 1)", ("o", offer));
            // Action providers of this kind take DocParameters. DocType names the table and
            // Parameters holds the saved row's values, here the candidate moving to phase 12.
            await _host.PostAsync(Forms + "CandidatePostActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_candidateinformation", Parameters = new { candidateid = candidate, phaseid = 12 } } }, RequestObj = new { } } });
            // The move is logged with the new phase.
            Assert.Equal(12L, await IdAsync("select phaseid from galmeliohrms_candidatelogs where candidateid = @c", ("c", candidate)));
            // Qualifying while the candidate stands at phase 11, which is not the last, is refused
            // with code 404.
            var early = await _host.PostAsync(Forms + "CandidateQualifiedActionProvider", new { requestObject = new { jobofferid = offer, candidateid = candidate, phaseid = 11, isqualified = true } }, ok: false);
            Assert.Equal("404", (string)early["Code"]);
            // Moving the candidate to phase 12 in the database lets the next qualify call succeed.
            await SqlAsync("update galmeliohrms_candidateinformation set phaseid = 12 where candidateid = @c", ("c", candidate));
            await _host.PostAsync(Forms + "CandidateQualifiedActionProvider", new { requestObject = new { jobofferid = offer, candidateid = candidate, phaseid = 12, isqualified = true } });
            var interviewer = NewId();
            // The interviewer on a candidate log becomes a follower of the candidate.
            await _host.PostAsync(Forms + "CandidateFollowers", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_candidatelogs", Parameters = new { candidateid = candidate, interviewerid = interviewer } } }, RequestObj = new { } } });
            // The follower row's followid is the candidate id.
            Assert.Equal(candidate, await IdAsync("select followid from unibase_followers where contactid = @i", ("i", interviewer)));
        }

        [Fact]
        public async Task ShiftGoesToTheApprovedEmployeesOfItsBranch()
        {
            var branch = NewId();
            var employee = NewId();
            var stage = await StageAsync(3, "Approved");
            // The contact, employee and user-branch rows share one id and tie the employee to the
            // branch.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, tenantid) values (@e, 'Ravi', @b, 1)", ("e", employee), ("b", branch));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, tenantid) values (@e, 'Ravi', @s, 1)", ("e", employee), ("s", stage));
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@e, @b, 1)", ("e", employee), ("b", branch));
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, tenantid) values ('Night', 1) returning shiftid");
            // The shift is applied to the branch given in branches, with departments set to 0 and
            // applicablefor 2.
            await _host.PostAsync(Forms + "EmployeeShiftActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_shifts", Parameters = new { shiftid = shift, departments = "0", branches = branch.ToString(), applicablefor = 2 } } }, RequestObj = new { } } });
            // One employee-shift row links this employee to the shift.
            Assert.Equal(employee, await IdAsync("select employeeid from galmeliohrms_employeeshifts where shiftid = @s", ("s", shift)));
        }
    }
}
