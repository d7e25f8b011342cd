/*
 * Runs the payroll salary endpoints of the live host against the shared database and checks the
 * JSON they return or the rows they write. Each test seeds its rows directly with SQL through the
 * HostFixture helpers, then calls the select, action or form routes and compares the results as
 * strings. The database is shared by the whole "host" collection, so several tests first delete
 * every salary component; that way an autocomplete or earning-type lookup sees only that test's
 * own seeds. Keys come from the database, so assertions build their expected text from the
 * returned ids and never from fixed numbers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020 salary jobs through the host: salary components and their autocompletes, an
    /// employee's salary details, salary templates and their duplicate.</summary>
    [Collection("host")]
    public class PayrollSalaryTests
    {
        /// <summary>
        /// Prefix of the read routes. The route name and query string are appended to it, for
        /// example Select + "getsalarycomponentbyid?salarycomponentid=12".
        /// </summary>
        private const string Select = "/select/galmelio/hrms/payroll/";
        private readonly HostFixture _host;

        public PayrollSalaryTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Inserts an active salary component of the given component and earning type, with
        /// calculation type 2 and amount 50, and returns its generated key. The salary-details read
        /// later reports calculation type 2 as "% of Basic".
        /// </summary>
        private static Task<long> Component(int componentType, int earningType, string payslipName, string earningName) =>
            IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, earningname, calculationtypeid, amount, isactive, statusid, tenantid) values (@c, @e, @p, @n, 2, 50, true, 1, 1) returning salarycomponentid",
                ("c", componentType), ("e", earningType), ("p", payslipName), ("n", earningName));

        [Fact]
        public async Task SalaryComponentsAreFoundByIdEarningTypeAndTerm()
        {
            // Without this reset, components left by other tests could also match "ba" or earning
            // type 5, and the exact-match and Assert.Single checks below would fail.
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            var basic = await Component(1, 1, "Basic Salary", "Basic");
            var bank = await Component(1, 1, "Bank Allw", "Bank Allowance");
            var gratuity = await Component(1, 5, "Gratuity", "Gratuity");

            // The term "ba" matches the earning names "Basic" and "Bank Allowance" but not
            // "Gratuity". The labels are sorted because the endpoint's order is not part of the
            // check.
            var byTerm = (JArray)(await _host.GetAsync(Select + "getsalarycomponentautocomplete?componenttypeid=1&salarycomponentids=0&earningtypeid=1&term=ba"))["Result"];
            Assert.Equal(new[] { "Bank Allowance", "Basic" }, byTerm.Select(o => (string)o["Label"]).OrderBy(l => l));
            // This autocomplete returns the component keys as string values. It is filtered by
            // earning type 1, which excludes the gratuity component.
            var byType = (JArray)(await _host.GetAsync(Select + "salarycomponentsbyearningtypeidautocomplete?earningtypeid=1&term=ba"))["Result"];
            Assert.Equal(new[] { basic.ToString(), bank.ToString() }, byType.Select(o => (string)o["Value"]).OrderBy(v => v));
            // The by-id read returns a single object, not an array. Its Amount is the 50 that
            // Component always stores.
            var component = (await _host.GetAsync(Select + "getsalarycomponentbyid?salarycomponentid=" + basic))["Result"];
            Assert.Equal("Basic Salary", (string)component["PaySlipName"]);
            Assert.Equal(50m, (decimal)component["Amount"]);
            // Only the gratuity seed has earning type 5, so the single object returned carries its
            // key.
            Assert.Equal(gratuity, (long)(await _host.GetAsync(Select + "getsalarycomponentsbyearningtypeid?earningtypeid=5"))["Result"]["SalaryComponentId"]);

            // Termination earnings are the earning types 5, 6, 29 and 35 only.
            var termination = (JArray)(await _host.GetAsync(Select + "getterminationearnings"))["Result"];
            // Assert.Single fails unless exactly one element is present and then returns it. Basic
            // and bank are earning type 1, so they must not appear.
            Assert.Equal(gratuity, (long)Assert.Single(termination)["SalaryComponentId"]);
            // The termination autocomplete names its key "Id", where the earning-type autocomplete
            // uses "Value".
            var terminationTerm = (JArray)(await _host.GetAsync(Select + "getearningforterminationautocomplete?componenttypeid=1&salarycomponentids=0&earningtypeid=5&term=gr"))["Result"];
            Assert.Equal(gratuity.ToString(), (string)Assert.Single(terminationTerm)["Id"]);
            // No component of earning type 3 exists, so the endpoint returns one placeholder entry
            // instead of an empty array.
            var none = (JArray)(await _host.GetAsync(Select + "getearningforterminationautocomplete?componenttypeid=1&salarycomponentids=0&earningtypeid=3&term=g"))["Result"];
            Assert.Equal("No item found", (string)Assert.Single(none)["Label"]);
        }

        [Fact]
        public async Task AnEmployeesSalaryDetailsAndTemplateAreReadAndTheTemplateDuplicated()
        {
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            var basic = await Component(1, 1, "Basic Salary", "Basic");
            var hra = await Component(1, 2, "HRA", "HRA");
            var status = await StageStatusAsync(3, "Approved");
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (0, 'Approved', @s, 1) returning stageid", ("s", status));
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Meera Iyer', true, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, code, stageid, tenantid) values (@e, 'Meera', 'E-M', @s, 1)", ("e", employee), ("s", stage));
            var name = "Standard " + Guid.NewGuid().ToString("N");
            var template = await IdAsync("insert into galmeliopayroll_salarytemplate (templatename, annualctc, installedappid, tenantid, createddate) values (@n, 600000, 81, 1, now()) returning templateid", ("n", name));
            // Monthly times twelve gives the annual amounts: 25000 × 12 = 300000 and 10000 × 12 =
            // 120000.
            await SqlAsync("insert into galmeliopayroll_salarytemplateitems (templateid, salarycomponentid, calculationtypeid, amount, amountmonthly, amountannually, rowid) values (@t, @b, 2, 50, 25000, 300000, 1), (@t, @h, 2, 40, 10000, 120000, 2)", ("t", template), ("b", basic), ("h", hra));
            var detail = await IdAsync("insert into galmeliopayroll_employeesalarydetails (employeeid, salarytemplateid, annualctc, netpay, revisesalaryeffectivefrom, statusid, tenantid) values (@e, @t, 600000, 50000, '2024-01-01', 1, 1) returning employeesalarydetailid", ("e", employee), ("t", template));
            // Each employee component row points at the salary detail through employeesalaryid,
            // not at the employee.
            await SqlAsync("insert into galmeliopayroll_employeesalarycomponents (employeesalaryid, salarycomponentid, amount, amountmonthly, amountannually, createddate) values (@d, @b, 50, 25000, 300000, now()), (@d, @h, 40, 10000, 120000, now())", ("d", detail), ("b", basic), ("h", hra));

            var components = (JArray)(await _host.GetAsync(Select + "getsalarydetailsbyemployeeid?employeeid=" + employee))["Result"];
            // Every row is reduced to calculation type name, payslip name and monthly amount
            // formatted to two places. The rows are then sorted, so the endpoint's row order does
            // not matter.
            Assert.Equal(new[] { "% of Basic:Basic Salary:25000.00", "% of Basic:HRA:10000.00" },
                components.Select(c => (string)c["CalculationTypeName"] + ":" + (string)c["PaySlipName"] + ":" + ((decimal)c["AmountMonthly"]).ToString("0.00")).OrderBy(x => x));
            // Each component row also carries the template's name, reached through the detail's
            // salarytemplateid.
            Assert.All(components, c => Assert.Equal(name, (string)c["TemplateName"]));
            // The pay-run employee details are read by the employee's id.
            var details = (await _host.GetAsync(Select + "getpayrunemployeedetails?payrunemployeeid=" + employee))["Result"];
            Assert.Equal(detail, (long)details["EmployeeSalaryDetailId"]);
            Assert.Equal("E-M", (string)details["Code"]);

            // The items are compared in the order returned, without sorting, so Basic must come
            // before HRA.
            var items = (JArray)(await _host.GetAsync(Select + "getsalarytemplatebyid?templateid=" + template))["Result"];
            Assert.Equal(new[] { "Basic Salary:300000.00", "HRA:120000.00" }, items.Select(i => (string)i["PaySlipName"] + ":" + ((decimal)i["AmountAnnually"]).ToString("0.00")));

            // AddFormAsync inserts the form row only when none of that name exists, so repeated
            // runs keep a single row.
            await AddFormAsync("Galmelio_Extension_HRMs_SalaryTemplate_App_SalaryTemplate_DuplicateSalaryTemplate", "galmeliopayroll_salarytemplate", "templateid");
            // With no body, PostAsync sends empty JSON content. Its default ok: true asserts a
            // success status.
            var answer = await _host.PostAsync("/action/galmelio/hrms/payroll/duplicatesalarytemplate?templateid=" + template);
            Assert.Equal("Duplicate Salary Template Created Successfully", (string)answer["Message"]);
            // The duplicate keeps the template name. The newest other key with that name is
            // therefore the copy.
            var copy = await IdAsync("select max(templateid) from galmeliopayroll_salarytemplate where templatename = @n and templateid <> @t", ("n", name), ("t", template));
            // The copy keeps the CTC and the installed app. annualctc concatenates as text with
            // two decimals, "600000.00".
            Assert.Equal("600000.00:81", (string)await SqlAsync("select annualctc || ':' || installedappid from galmeliopayroll_salarytemplate where templateid = @c", ("c", copy)));
            // Ordering by monthly amount descending lists basic (25000) before HRA (10000). This
            // shows the copy's items keep both component keys and amounts.
            Assert.Equal(basic + ":25000.00," + hra + ":10000.00", (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amountmonthly, ',' order by amountmonthly desc) from galmeliopayroll_salarytemplateitems where templateid = @c", ("c", copy)));
        }

        [Fact]
        public async Task AnEmployeesSalaryDetailsKeepAFractionalRevisePercentage()
        {
            // No reset is needed here, because the read below is filtered by this test's employee.
            var basic = await Component(1, 1, "Basic Salary", "Basic");
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (0, 'Approved', @s, 1) returning stageid", ("s", await StageStatusAsync(3, "Approved")));
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Kiran Das', true, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, tenantid) values (@e, 'Kiran', @s, 1)", ("e", employee), ("s", stage));
            var template = await IdAsync("insert into galmeliopayroll_salarytemplate (templatename, annualctc, tenantid) values ('Standard', 600000, 1) returning templateid");
            // The figures agree with each other: 600000 × 1.075 = 645000, half of that is 322500 a
            // year, and 322500 / 12 = 26875 a month.
            var detail = await IdAsync("insert into galmeliopayroll_employeesalarydetails (employeeid, salarytemplateid, annualctc, revisecalculationtype, revisepercentage, statusid, tenantid) values (@e, @t, 645000, 1, 7.5, 1, 1) returning employeesalarydetailid", ("e", employee), ("t", template));
            await SqlAsync("insert into galmeliopayroll_employeesalarycomponents (employeesalaryid, salarycomponentid, amount, amountmonthly, amountannually, createddate) values (@d, @b, 50, 26875, 322500, now())", ("d", detail), ("b", basic));

            var components = (JArray)(await _host.GetAsync(Select + "getsalarydetailsbyemployeeid?employeeid=" + employee))["Result"];
            // The single row must return the percentage as 7.5, keeping its fraction.
            Assert.Equal(7.5m, (decimal)Assert.Single(components)["RevisePercentage"]);
        }

        [Fact]
        public async Task AnEmployeesSalaryIsSetUpRevisedAndItsTemplateEarningsSaved()
        {
            // Action providers are posted to by full class name under the /form/ route.
            const string Forms = "/form/Galmelio.Hrms.Payroll.ActionProviders.";
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            var basic = await Component(1, 1, "Basic Salary", "Basic");
            var hra = await Component(1, 2, "HRA", "HRA");
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Tara Nair', true, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, tenantid) values (@e, 'Tara', 1)", ("e", employee));
            var template = await IdAsync("insert into galmeliopayroll_salarytemplate (templatename, annualctc, tenantid) values ('Standard', 600000, 1) returning templateid");
            await SqlAsync("insert into galmeliopayroll_salarytemplateitems (templateid, salarycomponentid, calculationtypeid, amount, amountmonthly, amountannually, rowid) values (@t, @b, 2, 50, 25000, 300000, 1), (@t, @h, 2, 40, 10000, 120000, 2)", ("t", template), ("b", basic), ("h", hra));
            var detail = await IdAsync("insert into galmeliopayroll_employeesalarydetails (employeeid, salarytemplateid, tenantid) values (@e, @t, 1) returning employeesalarydetailid", ("e", employee), ("t", template));
            // Wraps parameters as a one-element DocParameters array for the employee salary
            // details document type.
            object Doc(object parameters) => new[] { new { DocType = "galmeliopayroll_employeesalarydetails", Parameters = parameters } };

            // The template's components and CTC become the employee's.
            await _host.PostAsync(Forms + "EmployeeSalaryPortabilityPostActionProvider", new { defaultPKValue = detail, requestObject = new { RequestObj = new { salarytemplateid = template, employeeid = employee }, DocParameters = Doc(new { installedappid = 0 }) } });
            Assert.Equal("600000.00", (string)await SqlAsync("select annualctc::text from galmeliopayroll_employeesalarydetails where employeesalarydetailid = @d", ("d", detail)));
            Assert.Equal(basic + ":25000.00," + hra + ":10000.00", (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amountmonthly, ',' order by amountmonthly desc) from galmeliopayroll_employeesalarycomponents where employeesalaryid = @d", ("d", detail)));

            // A revision rewrites the components in place and makes this detail the current one.
            var rows = Newtonsoft.Json.JsonConvert.SerializeObject(new[]
            {
                new { earningtypeid = 1, calculationtypeid = 2, amount = 50, monthlyamount = 27500, annualamount = 330000, salarycomponentid = basic, salarycomponenttypeid = 1 },
                new { earningtypeid = 2, calculationtypeid = 2, amount = 40, monthlyamount = 11000, annualamount = 132000, salarycomponentid = hra, salarycomponenttypeid = 1 }
            });
            // The revision raises the CTC to 660000. The rows go as one JSON string, with 27500 ×
            // 12 = 330000 and 11000 × 12 = 132000.
            await _host.PostAsync(Forms + "EmployeeSalaryDetailsActionProvider", new { defaultPKValue = detail, requestObject = new { RequestObj = new { employeesalarydetailid = detail, annualctc = 660000, employeeid = employee, isrevision = true, reviseemployeesalarydetails = rows }, DocParameters = Doc(new { stageid = 0, installedappid = 0, employeesalarydetailid = detail }) } });
            Assert.Equal(basic + ":27500.00," + hra + ":11000.00", (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amountmonthly, ',' order by amountmonthly desc) from galmeliopayroll_employeesalarycomponents where employeesalaryid = @d", ("d", detail)));
            // statusid is read back as 1 after the revision.
            Assert.Equal(1, Convert.ToInt32(await SqlAsync("select statusid from galmeliopayroll_employeesalarydetails where employeesalarydetailid = @d", ("d", detail))));

            var revised = await _host.PostAsync(Forms + "ReviseEmployeeSalaryActionProvider", new { defaultPKValue = detail, requestObject = new { employeesalarydetailid = detail } });
            // The returned form object carries employeesalarydetailid "0", not the key of the
            // detail that was posted.
            Assert.Equal("0", (string)revised["Result"]["Obj"]["employeesalarydetailid"]);
            // A single sub-component row whose annual amount is 30000 × 12 = 360000.
            var sub = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { EarningTypeId = 1, CalculationType = 2, CalculationAmount = 50, AmountMonthly = 30000, AmountAnnually = 360000, ReimbursementTypeId = 0, SalaryComponentId = basic } });
            await _host.PostAsync(Forms + "EmployeeSalaryRevisePostActionProvider", new { defaultPKValue = detail, requestObject = new { RequestObj = new { EmployeeSalarySubComponents = sub }, DocParameters = Doc(new { employeesalarydetailid = detail }) } });
            // The net pay equals the single sub-component's monthly amount, 30000.
            Assert.Equal("30000.00", (string)await SqlAsync("select netpay::text from galmeliopayroll_employeesalarydetails where employeesalarydetailid = @d", ("d", detail)));
            Assert.Equal(basic + ":30000.00:360000.00", (string)await SqlAsync("select salarycomponentid || ':' || employeeamountmonthly || ':' || employeeamountannually from galmeliopayroll_employeesalarydetailsubcomponents where employeesalarydetailid = @d", ("d", detail)));

            // The template form's earnings grid.
            var earnings = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { TemplateItemId = 0, EarningTypeId = 1, SalaryComponentid = basic, CalculationType = 2, CalculationAmount = 50, AmountMonthly = 26000, AmountAnnually = 312000 } });
            // A TemplateItemId of 0 stands for a new grid row. Its annual amount is 26000 × 12 =
            // 312000.
            await _host.PostAsync(Forms + "SalaryEarningsActionProvider", new { defaultPKValue = template, requestObject = new { RequestObj = new { Earnings = earnings }, DocParameters = new[] { new { DocType = "galmeliopayroll_salarytemplate", Parameters = new { templateid = template } } } } });
            // The new item is found by its unique monthly amount, 26000. The check shows its
            // calculation type, calculation amount and annual amount were stored.
            Assert.Equal("2:50.00:312000.00", (string)await SqlAsync("select calculationtype || ':' || calculationamount || ':' || amountannually from galmeliopayroll_salarytemplateitems where templateid = @t and amountmonthly = 26000", ("t", template)));
        }
    }
}
