/*
 * Checks what the calculatesalarytemplatepretaxdeductions select returns for a template CTC and
 * basic passed in the query string. Each test first deletes every row of the statutory and salary
 * component tables. It then seeds one statutory setting and one matching salary component, so the
 * single result row can only come from its own seed. One test covers a capped EPF rate; the other
 * covers a professional-tax slab table read against the monthly gross.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020_Galmelio payroll statutory deductions of a salary template through the host.</summary>
    [Collection("host")]
    public class PayrollStatutoryTests
    {
        private readonly HostFixture _host;

        public PayrollStatutoryTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task TemplatePreTaxDeductionsGivePfOnTheRestrictedWage()
        {
            // The later Assert.Single depends on these deletes, since rows left by other tests
            // would add more deduction rows.
            await SqlAsync("delete from galmeliopayroll_statutorycomponents");
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            // statutoryid is the generated key that the component's settingid points at;
            // statutorytypeid 1 is the kind given to EPF here.
            var type = await IdAsync("insert into galmeliopayroll_statutorytypes (statutorytype, statutorytypeid, statusid, tenantid) values ('EPF', 1, 1, 1) returning statutoryid");
            // Rate type 2: PF on at most 15,000 a month, 12% each side.
            await SqlAsync("insert into galmeliopayroll_statutorycomponents (settingid, employeecontributionratetypeid, employeescontribution, employerscontribution, statusid, tenantid) values (@t, 2, 12, 12, 1, 1)", ("t", type));
            // Component type 2 with earning type 1 is the deduction the EPF row is expected to
            // carry, as the SalaryComponentId check shows.
            var pf = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 1, 'Provident Fund', true, 1, 1) returning salarycomponentid");
            var rows = (JArray)(await _host.GetAsync("/select/galmelio/hrms/payroll/calculatesalarytemplatepretaxdeductions?ctc=1200000&basic=40000"))["Result"];
            Assert.Single(rows);
            // The name comes from the statutory type, 'EPF', not from the component's 'Provident
            // Fund' payslip name.
            Assert.Equal("EPF", (string)rows[0]["PaySlipName"]);
            Assert.Equal(pf, (long)rows[0]["SalaryComponentId"]);
            // 3,600 matches 12% of the 15,000 cap (1,800), taken once for each of the two sides.
            Assert.Equal(3600m, (decimal)rows[0]["Amount"]);
        }

        [Fact]
        public async Task TemplatePreTaxDeductionsGiveTheProfessionalTaxOfTheSlabOfTheMonthlyGross()
        {
            await SqlAsync("delete from galmeliopayroll_statutorycomponents");
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            var type = await IdAsync("insert into galmeliopayroll_statutorytypes (statutorytype, statutorytypeid, statusid, tenantid) values ('PT', 3, 1, 1) returning statutoryid");
            // This setting carries no contribution rates; the amounts come from the
            // professional-tax slabs below.
            var setting = await IdAsync("insert into galmeliopayroll_statutorycomponents (settingid, statusid, tenantid) values (@t, 1, 1) returning statutorycomponentid", ("t", type));
            var pt = await IdAsync("insert into galmeliopayroll_professionaltax (statutorycomponentid, statusid, tenantid) values (@s, 1, 1) returning ptid", ("s", setting));
            // An endrange of 0 on the second slab leaves it without an upper bound, as the 200 for
            // a 100,000 monthly gross shows.
            await SqlAsync("insert into galmeliopayroll_professionaltaxitems (ptid, startrange, endrange, monthlyrange, statusid, tenantid) values (@p, 0, 14999, 0, 1, 1), (@p, 15000, 0, 200, 1, 1)", ("p", pt));
            await SqlAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 3, 'Professional Tax', true, 1, 1)");
            // 1,200,000 a year is 100,000 a month: the open-ended slab from 15,000.
            var rows = (JArray)(await _host.GetAsync("/select/galmelio/hrms/payroll/calculatesalarytemplatepretaxdeductions?ctc=1200000&basic=40000"))["Result"];
            Assert.Single(rows);
            Assert.Equal(200m, (decimal)rows[0]["Amount"]);
            // 120,000 a year is 10,000 a month: the first slab, no tax.
            rows = (JArray)(await _host.GetAsync("/select/galmelio/hrms/payroll/calculatesalarytemplatepretaxdeductions?ctc=120000&basic=4000"))["Result"];
            // There is no Assert.Single here, so only the first row's amount is checked.
            Assert.Equal(0m, (decimal)rows[0]["Amount"]);
        }
    }
}
