/*
 * Integration tests drive the payroll pay-run queries, actions, form providers, field events and
 * print providers through the shared host, then check their effects by querying the database
 * directly. Each test builds its own pay run with SetUpAsync, which writes an app with stages, a
 * salary template, a shift with working days, two employees with salary and attendance, and,
 * unless told otherwise, the run's employee rows and components. The returned Run carries every id
 * the requests and assertions need. All tests in the collection share one database, so setup moves
 * older salary details to status 2 and deletes all salary components, and some tests rename other
 * installed pay-run apps so that lookups by unique name land on this test's app.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020 pay-run jobs through the host, over a pay run of two employees the test sets up
    /// (its app and stages, the employees' salary, attendance and the run's rows).</summary>
    [Collection("host")]
    public class PayRunTests
    {
        /// <summary>
        /// Route prefix of the payroll select queries; each call appends the query name and its
        /// query-string parameters.
        /// </summary>
        private const string Select = "/select/galmelio/hrms/payroll/";
        /// <summary>
        /// Route prefix of the payroll actions, posted with parameters either in the query string
        /// or in a JSON body.
        /// </summary>
        private const string Action = "/action/galmelio/hrms/payroll/";
        /// <summary>
        /// Host shared through the "host" collection fixture; every request of every test here goes
        /// through this one instance.
        /// </summary>
        private readonly HostFixture _host;

        public PayRunTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Ids of everything SetUpAsync writes: the app and its three stages, the pay run, its two
        /// employee rows, the two employees' contact ids, and the Basic and HRA components. First
        /// and Second stay zero when setup runs without rows.
        /// </summary>
        private class Run
        {
            public long App, Draft, Approval, Rejected, PayRun, First, Second, FirstEmployee, SecondEmployee, Basic, Hra;
            /// <summary>
            /// Version guid stored on the pay run; the stage-change routes and the stage field
            /// event are sent it together with the app id or stage ids.
            /// </summary>
            public string Guid;
        }

        /// <summary>A pay run for January 2025 (app, stages, two approved employees with salary, shift,
        /// working days and attendance); with rows: each employee's pay-run row and components.</summary>
        private static async Task<Run> SetUpAsync(bool rows = true)
        {
            // A fresh guid per call keeps this run's version guid apart from the runs other tests
            // have left in the shared database.
            var r = new Run { Guid = System.Guid.NewGuid().ToString() };
            // A refresh takes every approved employee's current salary, and one Basic component.
            await SqlAsync("update galmeliopayroll_employeesalarydetails set statusid = 2");
            // Deleting every component leaves only the two inserted next, so anything that lists
            // components sees Basic and HRA alone; tests that need more add them after setup.
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            // Basic and HRA share component type 1 and differ in earning type; their ids feed the
            // template items, the employee component and the run components below.
            r.Basic = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, earningname, calculationtypeid, amount, isactive, statusid, tenantid) values (1, 1, 'Basic Salary', 'Basic', 2, 50, true, 1, 1) returning salarycomponentid");
            r.Hra = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, earningname, calculationtypeid, amount, isactive, statusid, tenantid) values (1, 2, 'HRA', 'HRA', 2, 40, true, 1, 1) returning salarycomponentid");
            // The unique name inserted here is the one the termination and completion tests rename
            // on every other app, so that a lookup by it finds this app.
            r.App = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, tenantid) values ('Galmelio_Extension_HRMs_PayRun_App_PayRun', 'Pay Run', 'galmeliopayroll_payrun', 1) returning installedappid");
            // Local helper: it asks StageStatusAsync for the status id of a reference status and
            // name, then inserts a stage named 'S' at the given index of the given app and returns
            // its id.
            async Task<long> Stage(long app, int refStatus, string name, int index) => await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'S', @s, @i, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(refStatus, name)), ("i", index));
            // Draft, Approval and Rejected take indexes 1 to 3 of the pay-run app; the stage test
            // moves the run along this order.
            r.Draft = await Stage(r.App, 1, "Draft", 1);
            r.Approval = await Stage(r.App, 3, "Approval", 2);
            r.Rejected = await Stage(r.App, 4, "Rejected", 3);
            // The Approved stage is written for app id 0, not the pay-run app; the employees and
            // the shift below point at it.
            var approved = await Stage(0, 3, "Approved", 1);
            // Template with an annual CTC of 600,000; its two items give 25,000 Basic and 10,000
            // HRA a month, twelve times that a year.
            var template = await IdAsync("insert into galmeliopayroll_salarytemplate (templatename, annualctc, tenantid) values ('Standard', 600000, 1) returning templateid");
            await SqlAsync("insert into galmeliopayroll_salarytemplateitems (templateid, salarycomponentid, calculationtypeid, amount, amountmonthly, amountannually, rowid) values (@t, @b, 2, 50, 25000, 300000, 1), (@t, @h, 2, 40, 10000, 120000, 2)", ("t", template), ("b", r.Basic), ("h", r.Hra));
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, stageid, tenantid) values ('General', @s, 1) returning shiftid", ("s", approved));
            // One working-day row per weekday of the run's month for this shift, 23 in all; in
            // PostgreSQL day of week 1 to 5 is Monday to Friday. These 23 days are the denominator
            // of every proration the tests expect.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, tenantid) select d, @s, true, 1 from generate_series('2025-01-01'::date, '2025-01-31', '1 day') d where extract(dow from d) between 1 and 5", ("s", shift));
            // Local helper writing one employee: a contact whose id is reused as the employee id,
            // the employee row in the Approved stage, a salary detail, one Basic employee
            // component, the shift link and attendance. It returns the contact id.
            async Task<long> Employee(string first, decimal ctc, decimal basic)
            {
                var id = await IdAsync("insert into galmeliocrm_contacts (contactname, joindate, isemployee, tenantid) values (@n, '2024-01-01', true, 1) returning contactid", ("n", first + " Rao"));
                await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, stageid, tenantid) values (@e, @n, 'Rao', @s, 1)", ("e", id), ("n", first), ("s", approved));
                // Status 1 with an effective date before the run makes this the current detail;
                // the update at the top of setup moved every older detail to status 2.
                var detail = await IdAsync("insert into galmeliopayroll_employeesalarydetails (employeeid, salarytemplateid, annualctc, revisesalaryeffectivefrom, statusid, tenantid) values (@e, @t, @c, '2024-01-01', 1, 1) returning employeesalarydetailid", ("e", id), ("t", template), ("c", ctc));
                // Only Basic is stored per employee; the annual amount is the monthly one times
                // twelve, so 25,000 gives 300,000.
                await SqlAsync("insert into galmeliopayroll_employeesalarycomponents (employeesalaryid, salarycomponentid, amount, amountmonthly, amountannually) values (@d, @b, 50, @m, @m * 12)", ("d", detail), ("b", r.Basic), ("m", basic));
                await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", id), ("s", shift));
                // Present, full-day, non-LOP check-ins on weekdays of the month's first twenty
                // days only: 14 of the 23 working days, the 14/23 ratio the refresh, attendance
                // and payslip tests expect.
                await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, ispresent, ishalfday, islop, tenantid) select @e, d + time '09:00', true, false, false, 1 from generate_series('2025-01-01'::date, '2025-01-20', '1 day') d where extract(dow from d) between 1 and 5", ("e", id));
                return id;
            }
            // First employee: CTC 600,000 with 25,000 Basic; second: CTC 480,000 with 20,000
            // Basic.
            r.FirstEmployee = await Employee("Asha", 600000, 25000);
            r.SecondEmployee = await Employee("Ravi", 480000, 20000);
            // A journal's refid names the pay run: an id of its own, apart from the small ids other documents' journals name.
            r.PayRun = await IdAsync("insert into galmeliopayroll_payrun (payrunid, payrunname, payruntypeid, fromdate, todate, paymentdate, installedappid, stageid, versionguid, tenantid, createddate) values (@id, 'Jan', 1, '2025-01-01', '2025-01-31', '2025-02-01', @a, @s, @g, 1, now()) returning payrunid",
                ("id", NewId()), ("a", r.App), ("s", r.Draft), ("g", r.Guid));
            // Without rows the run has no employees, which the refresh, form and termination tests
            // need so that the code under test adds them itself; First and Second then stay zero.
            if (!rows) return r;
            // Local helper inserting an employee row in status 1 with net and gross both set to
            // the given amount, 14 payable of 23 working days and no LOP. It waits on the insert
            // through Result rather than await.
            long PayRunEmployee(long employee, decimal net) => IdAsync("insert into galmeliopayroll_payrunemployees (payrunid, employeeid, payrunstatusid, fromdate, todate, netpay, grosspay, payable_days, actualpayable_days, lop_days, tenantid) values (@p, @e, 1, '2025-01-01', '2025-01-31', @n, @n, 14, 23, 0, 1) returning payrunemployeeid", ("p", r.PayRun), ("e", employee), ("n", net)).Result;
            // Net pays 35,000 (25,000 Basic plus 10,000 HRA) and 20,000 (Basic alone), matching
            // the components written next.
            r.First = PayRunEmployee(r.FirstEmployee, 35000);
            r.Second = PayRunEmployee(r.SecondEmployee, 20000);
            // Three run components: the first row gets Basic and HRA, the second only Basic, so
            // reads per row can tell them apart by count and amount.
            await SqlAsync("insert into galmeliopayroll_payrunemployeesalarycomponents (payrunemployeeid, salarycomponentid, amount, baseamount, installedappid) values (@f, @b, 25000, 25000, @a), (@f, @h, 10000, 10000, @a), (@s, @b, 20000, 20000, @a)", ("f", r.First), ("s", r.Second), ("b", r.Basic), ("h", r.Hra), ("a", r.App));
            return r;
        }

        [Fact]
        public async Task APayRunsEmployeesAndTheirComponentsAreRead()
        {
            var r = await SetUpAsync();

            // The all-employee count comes back as two values, the count and the run's version
            // guid, both read as strings.
            Assert.Equal(new[] { "2", r.Guid }, (await _host.GetAsync(Select + "getallemployeecount?payrunid=" + r.PayRun))["Result"].Select(x => (string)x));
            Assert.Equal("2", (string)(await _host.GetAsync(Select + "getemployeecount?payrunid=" + r.PayRun))["Result"][0]);
            // Components of the first row only: 25,000 Basic and 10,000 HRA, sorted here because
            // the route's order is not part of the check.
            var components = (JArray)(await _host.GetAsync(Select + "getpayrunemployeesalarycomponentsbypayrunemployeeid?payrunemployeeid=" + r.First))["Result"];
            Assert.Equal(new[] { 25000m, 10000m }, components.Select(c => (decimal)c["Amount"]).OrderByDescending(a => a));
            // With isactive=true both of the first row's components are returned.
            var update = (JArray)(await _host.GetAsync(Select + "getpayrunupdateemployeedetails?payrunemployeeid=" + r.First + "&isactive=true"))["Result"];
            Assert.Equal(2, update.Count);
            // Flagging HRA as terminated makes it the single row the terminate-components route
            // returns; Basic stays unflagged and is left out.
            await SqlAsync("update galmeliopayroll_payrunemployeesalarycomponents set isterminate = true where payrunemployeeid = @p and salarycomponentid = @h", ("p", r.First), ("h", r.Hra));
            var terminate = (JArray)(await _host.GetAsync(Select + "getemployeeterminatesalarycomponents?payrunemployeeid=" + r.First))["Result"];
            Assert.Equal("HRA", (string)Assert.Single(terminate)["PaySlipName"]);
            // The single-row route reads the second row together with the employee's first name
            // and the 480,000 CTC of the salary detail.
            var employee = (await _host.GetAsync(Select + "getpayrunemployee?payrunemployeeid=" + r.Second))["Result"];
            Assert.Equal("Ravi", (string)employee["FirstName"]);
            Assert.Equal(480000m, (decimal)employee["AnnualCTC"]);
        }

        [Fact]
        public async Task WithheldEmployeesAreReleasedByTheSalaryCalculationAndTheStatusUpdate()
        {
            var r = await SetUpAsync();
            // Every row of the run is put in status 2 before the calculation.
            await SqlAsync("update galmeliopayroll_payrunemployees set payrunstatusid = 2 where payrunid = @p", ("p", r.PayRun));

            // The calculation is called without a pay-run id; the assertion shows it moved the
            // first row from status 2 back to 1.
            await _host.GetAsync(Select + "calculateempsal");
            Assert.Equal(1, Convert.ToInt32(await SqlAsync("select payrunstatusid from galmeliopayroll_payrunemployees where payrunemployeeid = @p", ("p", r.First))));

            // Only the second row goes back to status 2, now with a reason, so the status route
            // has something to revert.
            await SqlAsync("update galmeliopayroll_payrunemployees set payrunstatusid = 2, reason = 'held' where payrunemployeeid = @p", ("p", r.Second));
            // Status 2 is posted for a row already in status 2 and reverts it; the reply message
            // is compared exactly as the route spells it.
            var answer = await _host.PostAsync(Action + "updatepayrunstatus?payrunemployeeid=" + r.Second + "&payrunstatusid=2&payrunid=" + r.PayRun);
            Assert.Equal("Salary Hold Revert Sucessfully", (string)answer["Message"]);
            // In PostgreSQL a null reason would make the whole concatenation null, so the result
            // '1:' shows the status back at 1 and the reason set to a zero-length string.
            Assert.Equal("1:", (string)await SqlAsync("select payrunstatusid || ':' || reason from galmeliopayroll_payrunemployees where payrunemployeeid = @p", ("p", r.Second)));
        }

        [Fact]
        public async Task ThePayRunStatementIsExportedAndItsReminderSent()
        {
            var r = await SetUpAsync();
            // Highest reminder id before the export, or 0 on an empty table; the poll only accepts
            // reminders written after it, not ones earlier tests left.
            var before = await IdAsync("select coalesce(max(reminderid), 0) from unibase_reminders");

            // The export answers at once with a message, and the file is reported later through a
            // reminder.
            var answer = await _host.GetAsync(Select + "ExportEmployeePayrunExcel?payrunid=" + r.PayRun + "&payrunname=Jan");
            Assert.Equal("You will receive a notification once your report is ready to download!", (string)answer["Message"]);

            string file = null;
            // Poll up to 50 times at 100 ms, about five seconds, for a PayrollStatement reminder
            // newer than the mark; the loop ends as soon as one is found.
            for (var i = 0; i < 50 && file == null; i++)
            {
                await Task.Delay(100);
                file = (string)await SqlAsync("select reminderurl from unibase_reminders where reminderid > @b and subject = 'PayrollStatement'", ("b", before));
            }
            Assert.NotNull(file);
            // The reminder url is read as a local file path, so the host and the test have to
            // share a file system.
            var lines = File.ReadAllLines(file);
            // Three lines for the two-employee run; the first employee's line carries the
            // contact's full name and ends in the net pay with two decimals.
            Assert.Equal(3, lines.Length);
            Assert.Contains(lines, l => l.Contains("Asha Rao") && l.EndsWith(",35000.00"));
        }

        [Fact]
        public async Task APayRunMovesToTheApprovalStageAndBackToTheRejectedOne()
        {
            // No rows: the stage routes act on the pay run itself, found by app id and version
            // guid.
            var r = await SetUpAsync(rows: false);

            // The stage id sent is the run's current stage; the route moves the run from Draft at
            // index 1 to Approval at index 2.
            await _host.PostAsync(Action + "stagechange?installedappid=" + r.App + "&versionguid=" + r.Guid + "&stageid=" + r.Draft);
            Assert.Equal(r.Approval, await IdAsync("select stageid from galmeliopayroll_payrun where payrunid = @p", ("p", r.PayRun)));

            // Rejecting from Approval puts the run on the Rejected stage at index 3.
            await _host.PostAsync(Action + "rejectedstagechange?installedappid=" + r.App + "&versionguid=" + r.Guid + "&stageid=" + r.Approval);
            Assert.Equal(r.Rejected, await IdAsync("select stageid from galmeliopayroll_payrun where payrunid = @p", ("p", r.PayRun)));
        }

        [Fact]
        public async Task ARefreshAddsTheEmployeesWithTheirProratedPayAndAResetRebuildsThem()
        {
            // No rows, so the refresh has to add both employees itself.
            var r = await SetUpAsync(rows: false);

            // The refresh reads the current salary details, working days and attendance written by
            // setup and answers "success".
            Assert.Equal("success", (string)(await _host.PostAsync(Action + "refreshpayrunbyid?payrunid=" + r.PayRun))["Message"]);
            // 14 days present of 23 working days: 25,000 of basic gives 15,217.39.
            var rows = (string)await SqlAsync("select string_agg(pe.employeeid || ':' || pe.payable_days || '/' || pe.actualpayable_days || ':' || c.amount, ',' order by pe.employeeid) from galmeliopayroll_payrunemployees pe join galmeliopayroll_payrunemployeesalarycomponents c on c.payrunemployeeid = pe.payrunemployeeid and c.salarycomponentid = @b where pe.payrunid = @p", ("p", r.PayRun), ("b", r.Basic));
            // Second employee: 20,000 x 14 / 23 = 12,173.91. Both employees get 14 of 23 days
            // because setup gave them the same attendance.
            Assert.Equal(r.FirstEmployee + ":14.00/23.00:15217.39," + r.SecondEmployee + ":14.00/23.00:12173.91", rows);

            // Every component of the run set to 1, so the reset has to rebuild the amounts from
            // the salary data rather than keep them.
            await SqlAsync("update galmeliopayroll_payrunemployeesalarycomponents set amount = 1 where payrunemployeeid in (select payrunemployeeid from galmeliopayroll_payrunemployees where payrunid = @p)", ("p", r.PayRun));
            Assert.Equal("success", (string)(await _host.PostAsync(Action + "resetpayrunbyid?payrunid=" + r.PayRun))["Message"]);
            // The first employee's Basic is rebuilt to the prorated 15,217.39.
            Assert.Equal(15217.39m, Convert.ToDecimal(await SqlAsync("select c.amount from galmeliopayroll_payrunemployees pe join galmeliopayroll_payrunemployeesalarycomponents c on c.payrunemployeeid = pe.payrunemployeeid and c.salarycomponentid = @b where pe.payrunid = @p and pe.employeeid = @e", ("p", r.PayRun), ("b", r.Basic), ("e", r.FirstEmployee))));

            // The pay run's form (post-action) resets it the same way.
            await SqlAsync("update galmeliopayroll_payrunemployeesalarycomponents set amount = 1 where payrunemployeeid in (select payrunemployeeid from galmeliopayroll_payrunemployees where payrunid = @p)", ("p", r.PayRun));
            // The form route names the provider by its full type name; the run id goes in both as
            // the primary key and as the request object's payrunid.
            await _host.PostAsync("/form/Galmelio.HRMS.Payroll.ActionProviders.PayrunPostActionProvider", new { defaultPKValue = r.PayRun, requestObject = new { RequestObj = new { payrunid = r.PayRun } } });
            Assert.Equal(15217.39m, Convert.ToDecimal(await SqlAsync("select c.amount from galmeliopayroll_payrunemployees pe join galmeliopayroll_payrunemployeesalarycomponents c on c.payrunemployeeid = pe.payrunemployeeid and c.salarycomponentid = @b where pe.payrunid = @p and pe.employeeid = @e", ("p", r.PayRun), ("b", r.Basic), ("e", r.FirstEmployee))));
        }

        [Fact]
        public async Task AnEmployeesAttendanceIsReadForThePeriod()
        {
            // No rows: the route reads attendance and working days, not pay-run rows.
            var r = await SetUpAsync(rows: false);

            // The id given is read as the employee's (the attendance manager's EmployeeId).
            var rows = JArray.Parse((string)(await _host.GetAsync(Select + "getpayrundetails?payrunemployeeid=" + r.FirstEmployee + "&fromdate=2025-01-01&todate=2025-01-31"))["Result"]);
            var row = Assert.Single(rows);
            // 14 present days, no LOP and 23 working days, joined into one string so a single
            // assert checks all three.
            Assert.Equal("14:0:23", (decimal)row["presentdays"] + ":" + (decimal)row["lopdays"] + ":" + (decimal)row["totalworkingdays"]);
        }

        [Fact]
        public async Task ThePayslipListsTheEmployeesEarnings()
        {
            var r = await SetUpAsync();
            // Company, branch, designation and user-branch link give the first employee's payslip
            // its header data.
            var company = await IdAsync("insert into galmeliocrm_companies (companyname, imageurl, tenantid) values ('Acme', '~/logo.png', 1) returning companyid");
            // The branch id comes from NewId and is given explicitly.
            var branch = await IdAsync("insert into galmeliocrm_branches (branchid, companyid, email, phone, tenantid) values (@b, @c, 'hr@acme.test', '0401234567', 1) returning branchid", ("b", NewId()), ("c", company));
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, tenantid) values ('Engineer', 1) returning designationid");
            await SqlAsync("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", r.FirstEmployee));
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@e, @b, 1)", ("e", r.FirstEmployee), ("b", branch));
            // Placeholders are in double braces; the rows with ids item-row, earning-grandtotal,
            // deduction-item-row and deduction-grandtotal are the ones repeated or filled for
            // earnings, their total, deductions and their total.
            var template = await IdAsync("insert into unibase_templates (templatename, templatetext, tenantid) values ('Payslip', @t, 1) returning templateid",
                ("t", "<p>{{netpay}} {{paiddays}}/{{workingdays}}</p><table><tr id=\"item-row\"><td>{{componentname}}</td><td>{{earningamount}}</td></tr><tr id=\"earning-grandtotal\"><td>{{earninggrandtotal}}</td></tr><tr id=\"deduction-item-row\"><td>{{deductionname}}</td></tr><tr id=\"deduction-grandtotal\"><td>{{deductiongrandtotal}}</td></tr></table>"));
            // The payslip route finds its template through the pay-run row.
            await SqlAsync("update galmeliopayroll_payrunemployees set templateid = @t where payrunemployeeid = @p", ("t", template), ("p", r.First));

            var html = (string)(await _host.GetAsync(Select + "getpaysliphtml?payrunemployeeid=" + r.First))["Result"]["PrintHTML"];

            // Net pay, then paid and working days, each with two decimals: 35000.00 and
            // 14.00/23.00.
            Assert.StartsWith("<p>35000.00 14.00/23.00</p>", html);
            // The item row appears once per earning component of the row, with its payslip name
            // and amount.
            Assert.Contains("<td>Basic Salary</td><td>25000.00</td>", html);
            Assert.Contains("<td>HRA</td><td>10000.00</td>", html);
            // Earning total: 25,000 + 10,000 = 35,000.
            Assert.Contains("<tr id=\"earning-grandtotal\"><td>35000.00</td></tr>", html);

            // A template of earning rows alone, without grand-total or deduction rows.
            await SqlAsync("update unibase_templates set templatetext = @x where templateid = @t", ("x", "<table><tr id=\"item-row\"><td>{{componentname}}</td></tr></table>"), ("t", template));
            // A template without total or deduction rows still repeats the item row for each
            // earning.
            html = (string)(await _host.GetAsync(Select + "getpaysliphtml?payrunemployeeid=" + r.First))["Result"]["PrintHTML"];
            Assert.Contains("<tr id=\"item-row\"><td>HRA</td></tr>", html);
        }

        /// <summary>
        /// Serializes the given rows as one JSON array string, the form in which the
        /// update-earnings field is sent.
        /// </summary>
        private static string Json(params object[] rows) => Newtonsoft.Json.JsonConvert.SerializeObject(rows);
        /// <summary>
        /// Three form prefixes that differ in namespace and case; each provider is posted to under
        /// the prefix its test uses.
        /// </summary>
        private const string Forms = "/form/Galmelio.Hrms.Payroll.ActionProviders.";
        private const string HrmsForms = "/form/Galmelio.HRMS.Payroll.ActionProviders.";
        private const string OtherForms = "/form/Payroll.ActionProviders.";

        [Fact]
        public async Task ThePayRunFormAddsTheApprovedEmployees()
        {
            // No rows, so the provider itself has to add the employees.
            var r = await SetUpAsync(rows: false);

            // The run's id and period travel in the doc parameters; RequestObj is empty.
            await _host.PostAsync(Forms + "PayRunEmployeeActionProvider", new
            {
                defaultPKValue = r.PayRun,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliopayroll_payrun", Parameters = new { payrunid = r.PayRun, fromdate = "2025-01-01", todate = "2025-01-31" } } } }
            });

            // Every approved employee with a salary set up is added, in the pay run's period.
            Assert.Equal(r.FirstEmployee + ":1:2025-01-31," + r.SecondEmployee + ":1:2025-01-31", (string)await SqlAsync("select string_agg(employeeid || ':' || payrunstatusid || ':' || todate::date, ',' order by employeeid) from galmeliopayroll_payrunemployees where payrunid = @p and employeeid in (@f, @s)", ("p", r.PayRun), ("f", r.FirstEmployee), ("s", r.SecondEmployee)));
        }

        [Fact]
        public async Task APayRunEmployeesDaysEarningsAndStatusAreEditedThroughTheirForms()
        {
            var r = await SetUpAsync();
            // Three components added after setup: EPF and PT of component type 2 and a gratuity of
            // type 1, none with an amount or calculation type.
            var pf = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 1, 'EPF', true, 1, 1) returning salarycomponentid");
            var pt = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 3, 'PT', true, 1, 1) returning salarycomponentid");
            var gratuity = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (1, 5, 'Gratuity', true, 1, 1) returning salarycomponentid");
            // EPF and PT rows at zero on the first pay-run row, so type-2 rows are present when
            // the row is recalculated.
            await SqlAsync("insert into galmeliopayroll_payrunemployeesalarycomponents (payrunemployeeid, salarycomponentid, amount, baseamount) values (@f, @pf, 0, 0), (@f, @pt, 0, 0)", ("f", r.First), ("pf", pf), ("pt", pt));
            // Local reader for one component amount of the first pay-run row.
            Task<object> Amount(long component) => SqlAsync("select amount from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @f and salarycomponentid = @c", ("f", r.First), ("c", component));

            // 2 LOP days of 23: 25,000 of basic less 2 x 1,086.96.
            await SqlAsync("update galmeliopayroll_payrunemployees set lop_days = 2 where payrunemployeeid = @f", ("f", r.First));
            // The post action is sent LOP 2, working 23 and payable 21, after the row's LOP was
            // also set to 2 in the table.
            await _host.PostAsync(Forms + "PayRunEmployeePostActionProvider", new { defaultPKValue = r.First, requestObject = new { RequestObj = new { payrunemployeeid = r.First, lop_days = 2, actualpayable_days = 23, payable_days = 21 } } });
            // 25,000 / 23 = 1,086.96 a day; 25,000 - 2 x 1,086.96 = 22,826.08, stored as 22,826.
            Assert.Equal(22826m, Convert.ToDecimal(await Amount(r.Basic)));
            // The net pay is the sum of the components as stored, each rounded: 22,826 + 9,130.
            Assert.Equal(9130m, Convert.ToDecimal(await Amount(r.Hra)));
            // 21 payable days, 2 LOP days and the net pay of 31,956, with their stored scales.
            Assert.Equal("21.00:2.00:31956.00", (string)await SqlAsync("select payable_days || ':' || lop_days || ':' || netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First)));

            // 1 LOP day of 23, saved twice: 22 payable days, not 1 day taken off again on the second save.
            for (var i = 0; i < 2; i++)
                await _host.PostAsync(HrmsForms + "PayrunEmployeeLopdaysPostActionProvider", new { defaultPKValue = r.First, requestObject = new { RequestObj = new { payrunemployeeid = r.First, lop_days = 1 } } });
            // 23 working days less 1 LOP day is 22; the second save with the same LOP has to
            // compute again from 23 rather than subtract from 22.
            Assert.Equal(22m, Convert.ToDecimal(await SqlAsync("select payable_days from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First))));

            // An income-tax amount of 2,000 in place of the HRA's 9,130.44 (after the LOP days) on the pay run.
            await SqlAsync("update galmeliopayroll_payrunemployees set netpay = 35000 where payrunemployeeid = @f", ("f", r.First));
            // With the net pay first set to 35,000, the result depends only on this call: 35,000 +
            // 9,130.44 - 2,000 = 42,130.44.
            var answer = await _host.PostAsync(HrmsForms + "InComeTaxPortabilityActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, salarycomponentid = r.Hra, payrunid = r.PayRun, amount = 2000 } });
            // The reply carries the object the form saves, naming the first pay-run row.
            Assert.Equal(r.First, (long)answer["Result"]["Obj"]["payrunemployeeid"]);
            Assert.Equal(42130.44m, Convert.ToDecimal(await SqlAsync("select netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First))));
            // A component of 2,000 in place of the HRA's 9,130.44 again: the net pay moves by the difference, the HRA row named for the form's save.
            answer = await _host.PostAsync(HrmsForms + "PayRunComponentPortabilityActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, salarycomponentid = r.Hra, payrunid = r.PayRun, amount = 2000 } });
            // Here the reply names the HRA component row itself, found by employee, run and
            // component.
            Assert.Equal(await IdAsync("select payrunempsalarycomponentid from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @f and salarycomponentid = @h", ("f", r.First), ("h", r.Hra)), (long)answer["Result"]["Obj"]["payrunempsalarycomponentid"]);
            // 42,130.44 + 9,130.44 - 2,000 = 49,260.88.
            Assert.Equal(49260.88m, Convert.ToDecimal(await SqlAsync("select netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First))));

            // The one-time earning's reply names the first row's Basic component row.
            answer = await _host.PostAsync(OtherForms + "OneTimeEarningsAndDeductionsActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, salarycomponentid = r.Basic, earningamount = 500, payrunid = r.PayRun } });
            Assert.Equal(await IdAsync("select payrunempsalarycomponentid from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @f and salarycomponentid = @b", ("f", r.First), ("b", r.Basic)), (long)answer["Result"]["Obj"]["payrunempsalarycomponentid"]);
            // The LOP and status providers resolve employee and run to the first pay-run row's id.
            answer = await _host.PostAsync(OtherForms + "EmployeeLopDetailsActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, lop_days = 2, payrunid = r.PayRun } });
            Assert.Equal(r.First, (long)answer["Result"]["Obj"]["payrunemployeeid"]);
            answer = await _host.PostAsync(OtherForms + "PayRunEmployeeStatusActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, payrunstatusid = 2, payrunid = r.PayRun } });
            Assert.Equal(r.First, (long)answer["Result"]["Obj"]["payrunemployeeid"]);
            // A form without its pay run finds no row of the employee: the values pass on unchanged.
            answer = await _host.PostAsync(OtherForms + "EmployeeLopDetailsActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, lop_days = 2 } });
            Assert.Null(answer["Result"]["Obj"]["payrunemployeeid"]);
            answer = await _host.PostAsync(OtherForms + "PayRunEmployeeStatusActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, payrunstatusid = 2 } });
            Assert.Null(answer["Result"]["Obj"]["payrunemployeeid"]);

            // The pay run's earnings replaced by the edited ones.
            await _host.PostAsync(Forms + "UpdatePayRunPreActionProvider", new { requestObject = new { employeeid = r.FirstEmployee, payrunemployeeid = r.First, updatepayrunearnings = Json(new { Amount = 24000, PayRunId = r.PayRun, SalaryComponentId = r.Basic, IsAdded = false }, new { Amount = 3000, PayRunId = r.PayRun, SalaryComponentId = gratuity, IsAdded = true }) } });
            // Basic keeps its base of 25,000 while its amount becomes 24,000, and the gratuity row
            // has amount and base 3,000. In PostgreSQL string_agg skips rows whose concatenation
            // is null, such as one with a null isadded, so only rows with every field set appear.
            Assert.Equal(r.Basic + ":24000.00:25000.00:false," + gratuity + ":3000.00:3000.00:true", (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amount || ':' || baseamount || ':' || isadded, ',' order by amount desc) from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @f", ("f", r.First)));

            // A termination earning of 5,000 in place of the 3,000 gratuity, and the notice pay received, added to the net pay.
            await _host.PostAsync(Forms + "TerminateEmployeeActionProvider", new
            {
                requestObject = new { RequestObj = new { payrunid = r.PayRun, payrunemployeeid = r.First, netpay = 30000, receivableamount = 1000, noticepaytypeid = 1, isholdnoticepay = true,
                    terminateemployee = Newtonsoft.Json.JsonConvert.SerializeObject(new { EarningComponents = new[] { new { PayRunId = r.PayRun, PayRunEmployeeId = r.First, ComponentTypeId = 1, EarningName = "Gratuity", SalaryComponentId = gratuity, Amount = 5000, IsActive = true } }, DeleteComponents = new object[0] }) } }
            });
            // 30,000 sent as net pay, the gratuity of 5,000 replacing 3,000 adds 2,000, and the
            // held notice pay of 1,000 is added: 33,000.
            Assert.Equal(33000m, Convert.ToDecimal(await SqlAsync("select netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First))));
            // The gratuity row now carries the termination amount.
            Assert.Equal(5000m, Convert.ToDecimal(await Amount(gratuity)));
        }

        [Fact]
        public async Task ATerminationWithoutEarningsStoresTheHeldNoticePayInTheNetPay()
        {
            var r = await SetUpAsync();
            // Empty earning and delete lists leave only the held notice pay to apply.
            await _host.PostAsync(Forms + "TerminateEmployeeActionProvider", new
            {
                requestObject = new { RequestObj = new { payrunid = r.PayRun, payrunemployeeid = r.First, netpay = 30000, receivableamount = 1000, noticepaytypeid = 1, isholdnoticepay = true,
                    terminateemployee = Newtonsoft.Json.JsonConvert.SerializeObject(new { EarningComponents = new object[0], DeleteComponents = new object[0] }) } }
            });
            // 30,000 + 1,000 receivable = 31,000.
            Assert.Equal(31000m, Convert.ToDecimal(await SqlAsync("select netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First))));
        }

        [Fact]
        public async Task TerminationComponentsAddedAndThenDeletedLeaveTheNetPayWhereItWas()
        {
            var r = await SetUpAsync();
            // Two components for the termination: an earning of type 1 and a type-2 one that the
            // net-pay arithmetic below subtracts.
            var bonus = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (1, 6, 'Leave Encashment', true, 1, 1) returning salarycomponentid");
            var recovery = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 7, 'Asset Recovery', true, 1, 1) returning salarycomponentid");
            // Local helper posting the termination form with a given net pay, earnings and
            // deletions; receivable is 0 and notice pay is not held, so only the components move
            // the net pay.
            Task Terminate(decimal netpay, object[] earnings, object[] deletes) => _host.PostAsync(Forms + "TerminateEmployeeActionProvider", new
            {
                requestObject = new { RequestObj = new { payrunid = r.PayRun, payrunemployeeid = r.First, netpay, receivableamount = 0, noticepaytypeid = 1, isholdnoticepay = false,
                    terminateemployee = Newtonsoft.Json.JsonConvert.SerializeObject(new { EarningComponents = earnings, DeleteComponents = deletes }) } }
            });
            // Reads the first pay-run row's net pay.
            Task<object> NetPay() => SqlAsync("select netpay from galmeliopayroll_payrunemployees where payrunemployeeid = @f", ("f", r.First));

            // An earning of 1,000 and a deduction of 500 added: 30,000 + 1,000 - 500.
            await Terminate(30000, new object[] { new { PayRunId = r.PayRun, PayRunEmployeeId = r.First, ComponentTypeId = 1, EarningName = "Leave Encashment", SalaryComponentId = bonus, Amount = 1000, IsActive = true },
                new { PayRunId = r.PayRun, PayRunEmployeeId = r.First, ComponentTypeId = 2, EarningName = "Asset Recovery", SalaryComponentId = recovery, Amount = 500, IsActive = true } }, new object[0]);
            Assert.Equal(30500m, Convert.ToDecimal(await NetPay()));
            // Both deleted again: the net pay goes back to 30,000 and the rows are gone.
            await Terminate(30500, new object[0], new object[] { new { SalaryComponentId = bonus, ComponentTypeId = 1, Amount = 1000 }, new { SalaryComponentId = recovery, ComponentTypeId = 2, Amount = 500 } });
            // 30,500 - 1,000 + 500 = 30,000: deleting reverses the sign each component was added
            // with.
            Assert.Equal(30000m, Convert.ToDecimal(await NetPay()));
            // No rows flagged isterminate remain for the first pay-run row.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @f and isterminate", ("f", r.First)));
        }

        [Fact]
        public async Task PayGroupsStatutoryNumbersSkippedRunsAndTdsAreChecked()
        {
            var r = await SetUpAsync(rows: false);
            // The designation name carries the guid, so the refusal message names this test's
            // designation.
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, tenantid) values (@n, 1) returning designationid", ("n", "Designer " + r.Guid));
            // The pay group stores its designations as a pipe-delimited string; the same string is
            // sent for a new group with paygroupid 0.
            await SqlAsync("insert into galmeliopayroll_paygroup (paygroupname, designations, tenantid) values ('Design', @d, 1)", ("d", "|" + designation + "|"));
            // ok: false is passed, as on every refused call in these tests, and the refusal's
            // message is read.
            var refused = await _host.PostAsync(HrmsForms + "PayGroupValidationPreActionProvider", new { requestObject = new { designations = "|" + designation + "|", paygroupid = 0 } }, ok: false);
            Assert.Equal("Designer " + r.Guid + " already exists in Design", (string)refused["Message"]);

            // Deleting every statutory component leaves only the setting inserted next.
            await SqlAsync("delete from galmeliopayroll_statutorycomponents");
            // The statutory type row returns its statutoryid, which both the component and the
            // request use as settingid.
            var type = await IdAsync("insert into galmeliopayroll_statutorytypes (statutorytype, statutorytypeid, statusid, tenantid) values ('EPF', 1, 1, 1) returning statutoryid");
            await SqlAsync("insert into galmeliopayroll_statutorycomponents (settingid, statusid, tenantid) values (@t, 1, 1)", ("t", type));
            // A short number fails the EPF number check.
            var number = await _host.PostAsync(OtherForms + "StatutoryComponentsPreActionProvider", new { requestObject = new { settingid = type, componentno = "TNMAS1234" } }, ok: false);
            Assert.Equal("Please Enter Valid EPF Number", (string)number["Message"]);
            // A pay run in a draft stage blocks the EPF settings.
            var draft = await _host.PostAsync(OtherForms + "StatutoryComponentsPreActionProvider", new { requestObject = new { settingid = type, componentno = "TNMAS123456789012A" } }, ok: false);
            Assert.Equal("You cannot update the details while payrun is in draft status", (string)draft["Message"]);

            // Pay group 0 on the run matches the group sent to the skip provider.
            await SqlAsync("update galmeliopayroll_payrun set paygroupid = 0 where payrunid = @p", ("p", r.PayRun));
            // A period after the run's for the same group and type: the reply names this run as
            // the old one and carries its Draft stage.
            var skip = await _host.PostAsync(OtherForms + "SkipPayRunEmployeePreActionProvider", new { requestObject = new { payrunid = r.PayRun, paygroupid = 0, payruntypeid = 1, stageid = 0, fromdate = "2025-03-01", todate = "2025-03-31" } });
            Assert.Equal(r.PayRun, (long)skip["Result"]["Obj"]["oldpayrunid"]);
            Assert.Equal(r.Draft, (long)skip["Result"]["Obj"]["stageid"]);

            // TDS for a CTC of 1,200,000 succeeds, and for 600,000 fails; both messages are
            // compared as the provider spells them.
            var tds = await _host.PostAsync(Forms + "EmployeeTDSPostActionProvider", new { requestObject = new { RequestObj = new { employeeid = r.FirstEmployee, annualctc = 1200000 } } });
            Assert.Equal("Sucess", (string)tds["Message"]);
            var below = await _host.PostAsync(Forms + "EmployeeTDSPostActionProvider", new { requestObject = new { RequestObj = new { employeeid = r.FirstEmployee, annualctc = 600000 } } }, ok: false);
            Assert.Equal("Failed to caluclate TDS", (string)below["Message"]);
        }

        [Fact]
        public async Task APayRunsLedgerEntriesArePostedAndVoidedWithItsStage()
        {
            var r = await SetUpAsync();
            // A ledger group the code creates is of ledger type 1; the type's key sequence stays past it.
            await SqlAsync("insert into galmeliotransact_ledgertypes (ledgertypeid, ledgertypename) values (1, 'Assets') on conflict do nothing");
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliotransact_ledgertypes', 'ledgertypeid'), (select max(ledgertypeid) from galmeliotransact_ledgertypes))");
            // Inserted only when missing, then the lowest id of that name is taken, since earlier
            // tests may have left such a group.
            await SqlAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) select 'Sundry Debtors', 1, 1 where not exists (select 1 from galmeliotransact_ledgergroups where groupname = 'Sundry Debtors')");
            var group = await IdAsync("select min(ledgergroupid) from galmeliotransact_ledgergroups where groupname = 'Sundry Debtors'");
            var salaries = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values ('Salaries', @g, 1) returning ledgerid", ("g", group));
            // Every component posts to the Salaries ledger.
            await SqlAsync("update galmeliopayroll_salarycomponents set ledgerid = @l", ("l", salaries));
            // Inserted only when absent, so repeated runs share one journal type row.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname) select 'Journal', 'Galmelio_Sales_Transact_Transact_Sample_Journals' where not exists (select 1 from galmeliotransact_journaltypes where systemname = 'Galmelio_Sales_Transact_Transact_Sample_Journals')");

            // The ledger setting provider posts the run's components to a journal.
            await _host.PostAsync(HrmsForms + "PayrunLedgerSettingActionProvider", new { defaultPKValue = r.PayRun, requestObject = new { payrunid = r.PayRun } });

            // The journal is found by its refid, the run id as text.
            var journal = await IdAsync("select journalid from galmeliotransact_journals where refid = @p", ("p", r.PayRun.ToString()));
            // Balanced and not empty: total debit equals total credit and is above zero.
            Assert.Equal("true", (string)await SqlAsync("select (sum(debit) = sum(credit) and sum(debit) > 0)::text from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
            // The journal's total is the amount of one side, its debits.
            Assert.Equal("true", (string)await SqlAsync("select (totalamount = (select sum(debit) from galmeliotransact_journalentries where journalid = @j))::text from galmeliotransact_journals where journalid = @j", ("j", journal)));

            // The journal's voucher is voided through its app's one void stage (ref status 3).
            var vouchers = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values (@n, 'Vouchers', 1) returning installedappid", ("n", "Vouchers " + r.Guid));
            var voided = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Void', @s, 1, 1) returning stageid", ("a", vouchers), ("s", await StageStatusAsync(3, "Void")));
            // The voucher shares its id with the journal, so the voucher row is moved to the
            // vouchers app with its Void stage.
            await SqlAsync("update galmeliotransact_vouchers set installedappid = @a where voucherid = @j", ("a", vouchers), ("j", journal));
            // The run's stage moving to a cancelled one voids its journal.
            await _host.PostAsync("/field/Galmelio.Hrms.Payroll.ActionProviders.PayrunStageChangeActionProvider?event=changed", new { versionguid = r.Guid, oldId = r.Approval, newId = r.Rejected });
            // Journal status 3 and the voucher on the Void stage.
            Assert.Equal(3, Convert.ToInt32(await SqlAsync("select journalstatusid from galmeliotransact_journals where journalid = @j", ("j", journal))));
            Assert.Equal(voided, await IdAsync("select stageid from galmeliotransact_vouchers where voucherid = @j", ("j", journal)));

            // A run whose employees are all paid has no components left to post: its setting still saves.
            await SqlAsync("update galmeliopayroll_payrunemployees set ispayment = true where payrunid = @p", ("p", r.PayRun));
            // No assertion follows; the call itself is what this step checks.
            await _host.PostAsync(HrmsForms + "PayrunLedgerSettingActionProvider", new { defaultPKValue = r.PayRun, requestObject = new { payrunid = r.PayRun } });
        }

        [Fact]
        public async Task ThePayslipIsPrintedThroughItsProviders()
        {
            var r = await SetUpAsync();
            // The deduction-total cell is left empty; only net pay and component names are
            // placeholders here.
            var template = await IdAsync("insert into unibase_templates (templatename, templatetext, tenantid) values ('Payslip', '<p>{{netpay}}</p><table><tr id=\"item-row\"><td>{{componentname}}</td></tr><tr id=\"earning-grandtotal\"><td>{{earninggrandtotal}}</td></tr><tr id=\"deduction-item-row\"><td>{{deductionname}}</td></tr><tr id=\"deduction-grandtotal\"><td></td></tr></table>', 1) returning templateid");
            var company = await IdAsync("insert into galmeliocrm_companies (companyname, tenantid) values ('Acme', 1) returning companyid");
            var branch = await IdAsync("insert into galmeliocrm_branches (branchid, companyid, tenantid) values (@b, @c, 1) returning branchid", ("b", NewId()), ("c", company));
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, tenantid) values ('Engineer', 1) returning designationid");
            await SqlAsync("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", r.SecondEmployee));
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@e, @b, 1)", ("e", r.SecondEmployee), ("b", branch));
            await SqlAsync("update galmeliopayroll_payrunemployees set templateid = @t where payrunemployeeid = @p", ("t", template), ("p", r.Second));

            // The print provider takes the template id and the second row's id as PkId; the HTML
            // starts with its net pay of 20,000.
            var print = await _host.PostAsync("/provider/PaySlipPrintProvider/GetHtmlAsync", new { obj = new { TemplateId = template, PkId = r.Second } });
            Assert.StartsWith("<p>20000.00</p>", (string)print["Result"]["PrintHTML"]);
            // The template provider takes the row id as Id and answers with the HTML as the whole
            // result.
            var html = await _host.PostAsync("/provider/PaySlipTemplateProvider/GetHtmlAsync", new { TemplateId = template, IsExcise = false, Id = r.Second });
            Assert.Contains("<td>Basic Salary</td>", (string)html);
        }

        [Fact]
        public async Task ATerminatedEmployeeGetsAPayRunOfTheirOwn()
        {
            var r = await SetUpAsync(rows: false);
            // A Terminate stage on the test's app at index 4; the new run is expected on it.
            var terminate = await StageStatusAsync(2, "Terminate");
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Terminate', @s, 4, 1) returning stageid", ("a", r.App), ("s", terminate));
            // A series with prefix TR, next number 1 and padding 3, from which the code TR001 is
            // expected.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('PR', 'TR', 1, 3, 1, @a, 1, 1)", ("a", r.App));
            // Only the first installed pay-run app is looked up: this test's.
            await SqlAsync("update unibase_installedapps set uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun_Old' where uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun' and installedappid <> @a", ("a", r.App));

            // Termination for the first employee by contact id, with a last working date in the
            // middle of the month.
            await _host.PostAsync(HrmsForms + "PayrunEmployeeTerminatePostActionProvider", new { requestObject = new { RequestObj = new { contactid = r.FirstEmployee, finalsettlementdate = "2025-02-05", lastworkingdate = "2025-01-15" } } });

            // The new run is named after the employee's first name.
            var run = await IdAsync("select payrunid from galmeliopayroll_payrun where payrunname = 'Terminate For Asha' and installedappid = @a", ("a", r.App));
            // Type 2, code TR001, the Terminate stage, and a period from the month's first day to
            // the last working date.
            Assert.Equal("2:TR001:" + stage + ":2025-01-01:2025-01-15", (string)await SqlAsync("select payruntypeid || ':' || code || ':' || stageid || ':' || fromdate::date || ':' || todate::date from galmeliopayroll_payrun where payrunid = @p", ("p", run)));
            // Payable days are the 11 weekdays up to the last working date, all attended in setup;
            // working days stay the month's 23.
            Assert.Equal(r.FirstEmployee + ":11.00:23.00", (string)await SqlAsync("select employeeid || ':' || payable_days || ':' || actualpayable_days from galmeliopayroll_payrunemployees where payrunid = @p", ("p", run)));
        }

        [Fact]
        public async Task TerminatingAnEmployeeTakesOnlyTheirRowsOutOfTheDraftRun()
        {
            var r = await SetUpAsync();
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Terminate', @s, 4, 1)", ("a", r.App), ("s", await StageStatusAsync(2, "Terminate")));
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('PR', 'TR', 1, 3, 1, @a, 1, 1)", ("a", r.App));
            await SqlAsync("update unibase_installedapps set uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun_Old' where uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun' and installedappid <> @a", ("a", r.App));

            // The same termination as above, now with rows in the draft run.
            await _host.PostAsync(HrmsForms + "PayrunEmployeeTerminatePostActionProvider", new { requestObject = new { RequestObj = new { contactid = r.FirstEmployee, finalsettlementdate = "2025-02-05", lastworkingdate = "2025-01-15" } } });

            // Asha's row and components leave the draft run; Ravi's stay.
            Assert.Equal(r.Second + ":20000.00", (string)await SqlAsync("select string_agg(payrunemployeeid || ':' || amount, ',') from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid in (@f, @s)", ("f", r.First), ("s", r.Second)));
        }
        [Fact]
        public async Task AFinishedPayRunIsCompletedWithItsSalaryJournalAndItsEmployeesMarkedPaid()
        {
            var r = await SetUpAsync();
            // A Completed stage at index 4 of the test's app; the stage-change provider is
            // expected to move the run there.
            var completed = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Completed', @s, 4, 1) returning stageid",
                ("a", r.App), ("s", await StageStatusAsync(3, "completed")));
            // Only the first installed pay-run app is looked up: this test's.
            await SqlAsync("update unibase_installedapps set uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun_Old' where uniquename = 'Galmelio_Extension_HRMs_PayRun_App_PayRun' and installedappid <> @a", ("a", r.App));
            // Two ledgers: the components point at Salary Payable and the run at Salaries.
            var salaries = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Salaries', 1) returning ledgerid");
            var payable = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Salary Payable', 1) returning ledgerid");
            await SqlAsync("update galmeliopayroll_salarycomponents set ledgerid = @l", ("l", payable));
            await SqlAsync("update galmeliopayroll_payrun set ledgerid = @l where payrunid = @p", ("l", salaries), ("p", r.PayRun));
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname) select 'Journal', 'Galmelio_Sales_Transact_Transact_Sample_Journals' where not exists (select 1 from galmeliotransact_journaltypes where systemname = 'Galmelio_Sales_Transact_Transact_Sample_Journals')");
            // Voucher template for the vouchers provider name, inserted only when absent for
            // tenant 1.
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));

            // The stage id sent is Draft, and the run still ends on Completed.
            await _host.PostAsync(Forms + "UpdatePayrunStageChangeActionProvider", new { defaultPKValue = r.PayRun, requestObject = new { RequestObj = new { payrunid = r.PayRun, stageid = r.Draft } } });

            Assert.Equal(completed, await IdAsync("select stageid from galmeliopayroll_payrun where payrunid = @p", ("p", r.PayRun)));
            var journal = await IdAsync("select journalid from galmeliotransact_journals where refid = @p", ("p", r.PayRun.ToString()));
            // The net pay of both employees (35,000 and 20,000): owed on the components' ledger, spent on the run's.
            Assert.Equal(payable + ":0:55000," + salaries + ":55000:0", (string)await SqlAsync("select string_agg(ledgerid || ':' || debit::int || ':' || credit::int, ',' order by credit desc) from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
            // Both rows are flagged as paid.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select count(*) from galmeliopayroll_payrunemployees where payrunid = @p and ispayment", ("p", r.PayRun))));

            // Completed again with a net pay in paise: the journal keeps them.
            await SqlAsync("update galmeliopayroll_payrunemployees set netpay = 35000.50 where payrunemployeeid = @f", ("f", r.First));
            // The second pass sends Completed as the stage; entries are read under the journal id
            // found after the first pass, now 35,000.50 + 20,000 = 55,000.50.
            await _host.PostAsync(Forms + "UpdatePayrunStageChangeActionProvider", new { defaultPKValue = r.PayRun, requestObject = new { RequestObj = new { payrunid = r.PayRun, stageid = completed } } });
            Assert.Equal(payable + ":0.00:55000.50," + salaries + ":55000.50:0.00", (string)await SqlAsync("select string_agg(ledgerid || ':' || debit::numeric(18, 2) || ':' || credit::numeric(18, 2), ',' order by credit desc) from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
        }

        [Fact]
        public async Task PayrunPayable_SavesTheVoucherOfThePayment_LocksItAndRecordsEachEmployeesPayment()
        {
            // Only a run id: no pay run or employee rows are written for this route.
            var payRun = NewId();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journals', 'Journals', 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = 'Journals')");
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            // Bank is the first ledger of the payment and Salary Payable the second.
            var bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Bank', 1) returning ledgerid");
            var payable = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Salary Payable', 1) returning ledgerid");

            // The body is an array of payments; here 1,200 is paid of 1,500 owed to employee 7.
            var result = await _host.PostAsync(Action + "payrunpayable", new[]
            {
                new { FirstLedgerId = bank, SecondLedgerId = payable, PayrunId = payRun, EmployeeId = 7, EmployeeName = "Asha", PayingAmount = 1200m, ActualAmount = 1500m, paymentdate = "2025-02-01", installedappid = 0 }
            });

            Assert.Equal("Employee payment successfully", (string)result["Message"]);
            // The payment row's refid is the journal id.
            var journal = await IdAsync("select refid from galmeliopayroll_payrunpayments where payrunid = @p and payingamount = 1200", ("p", payRun));
            // The voucher sharing that id is system-locked, has a template, and its journal total
            // is 1,200 at four decimals.
            Assert.Equal("true:1200.0000", (string)await SqlAsync("select v.issystemlock || ':' || j.totalamount from galmeliotransact_vouchers v join galmeliotransact_journals j on j.journalid = v.voucherid where v.voucherid = @j and v.templateid is not null", ("j", journal)));
            // Bank is credited with the amount paid, not the amount owed.
            Assert.Equal(1200m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", bank))));
        }
    }
}
