/*
 * Drives the payroll tax selects under one Select prefix after seeding rows directly with SQL. The
 * first test builds an employee with a stage, a salary detail, an old-regime choice, a TDS
 * declaration and two investments. It reads the regime, the declarations and both regimes' tax,
 * then splits the salary into basic and HRA and checks exact totals. It ends by looking up the
 * investment head by name. The second test checks the EPF row of the tax details, and the third
 * checks that the pay-run ledger lookup creates a ledger once and finds it on the next call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020 income-tax jobs through the host: an employee's regime, TDS declarations and
    /// investments, the tax of the old and new regimes, the statutory tax details, the investment
    /// heads' limits; and the pay-run ledger.</summary>
    [Collection("host")]
    public class PayrollTaxTests
    {
        private const string Select = "/select/galmelio/hrms/payroll/";
        private readonly HostFixture _host;

        public PayrollTaxTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task AnEmployeesDeclarationsGiveTheRegimesTax()
        {
            // Deleting every salary component keeps the earnings seen by the tax selects to the
            // ones this test adds.
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            // The basic uses earning type 1; its salary row is 100,000 a month until the update
            // further down sets it to 30,000.
            var basic = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, calculationtypeid, isactive, statusid, tenantid) values (1, 1, 'Basic Salary', 2, true, 1, 1) returning salarycomponentid");
            var status = await StageStatusAsync(3, "Approved");
            // The employee's stage points at a status with refstatusid 3, named Approved.
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (0, 'Approved', @s, 1) returning stageid", ("s", status));
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Kiran Das', true, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, tenantid) values (@e, 'Kiran', @s, 1)", ("e", employee), ("s", stage));
            var template = await IdAsync("insert into galmeliopayroll_salarytemplate (templatename, annualctc, tenantid) values ('Standard', 1200000, 1) returning templateid");
            // The returned key ties the component rows to this salary detail, and the later update
            // filters on it.
            var detail = await IdAsync("insert into galmeliopayroll_employeesalarydetails (employeeid, salarytemplateid, annualctc, revisesalaryeffectivefrom, statusid, tenantid) values (@e, @t, 1200000, '2024-01-01', 1, 1) returning employeesalarydetailid", ("e", employee), ("t", template));
            await SqlAsync("insert into galmeliopayroll_employeesalarycomponents (employeesalaryid, salarycomponentid, amount, amountmonthly, amountannually, createddate) values (@d, @b, 50, 100000, 1200000, now())", ("d", detail), ("b", basic));
            await SqlAsync("insert into galmeliopayroll_regime (employeeid, isnewtaxregime, tenantid) values (@e, false, 1)", ("e", employee));
            var head = await IdAsync("insert into galmeliopayroll_tdssubinvestments (tdsinvestmentname, isparent, maxlimit, dinvestmentisparent, otherinvestmentisparent) values ('80C', true, 150000, false, false) returning tdssubinvestmentid");
            // A Guid suffix keeps the name unique across runs because the investment tables are
            // never cleared here, so the by-name lookups at the end match only this row.
            var name = "PPF " + Guid.NewGuid().ToString("N");
            var ppf = await IdAsync("insert into galmeliopayroll_tdssubinvestments (tdsinvestmentname, isparent, tdsinvestmentparent, maxlimit, dinvestmentisparent, otherinvestmentisparent) values (@n, false, @h, 150000, false, false) returning tdssubinvestmentid", ("n", name), ("h", head));
            // savingsdeposit 10,000, fixeddeposit 5,000 and othersources 20,000 make up the 35,000
            // of declared income in the worked figures below.
            var tds = await IdAsync("insert into galmeliopayroll_tds (tdsname, employeeid, savingsdeposit, fixeddeposit, othersources, nationalsavingscertificate, prinicipalpaid, interestpaid, tenantid) values ('FY25', @e, 10000, 5000, 20000, 0, 0, 0, 1) returning tdsid", ("e", employee));
            // House rent (type 1) and an 80C investment (type 3), over April to December.
            await SqlAsync("insert into galmeliopayroll_tdsinvestments (tdsid, employeeid, tdstypeid, amount, address, landlordname, urbanizationtype, totalrent, rentalperiodfromdate, rentalperiodlastdate) values (@t, @e, 1, 120000, 'MG Road', 'Lal', '1', 96000, '2025-04-01', '2025-12-01')", ("t", tds), ("e", employee));
            // investmentid is the 80C head and subinvestmentid the PPF child; the 50,000 is what
            // the old regime deducts as 80C.
            await SqlAsync("insert into galmeliopayroll_tdsinvestments (tdsid, employeeid, tdstypeid, investmentid, subinvestmentid, amount, rentalperiodfromdate, rentalperiodlastdate) values (@t, @e, 3, @h, @p, 50000, '2025-04-01', '2025-12-01')", ("t", tds), ("e", employee), ("h", head), ("p", ppf));

            // Result is a JSON string here, so it is parsed again before reading; it gives one row
            // whose flag is the false inserted above.
            var regime = JArray.Parse((string)(await _host.GetAsync(Select + "getregimedetailsbyemployeeid?employeeid=" + employee))["Result"]);
            Assert.False((bool)Assert.Single(regime)["isnewtaxregime"]);
            var declared = JArray.Parse((string)(await _host.GetAsync(Select + "gettdsdetailsbyemployeeid?employeeid=" + employee))["Result"]);
            Assert.Equal(20000m, (decimal)Assert.Single(declared)["othersources"]);

            var old = (await _host.GetAsync(Select + "employeeoldregimedetails?employeeid=" + employee))["Result"];
            // Urbanization type '1' comes back as Metro, and April to December counts as 8 months.
            Assert.Equal("MG Road:Metro:8", (string)old["AddressDtls"][0]["Address"] + ":" + (string)old["AddressDtls"][0]["UrbanizationType"] + ":" + (int)old["AddressDtls"][0]["Months"]);
            Assert.Equal(name + ":50000.00", (string)old["CInvesmentsDtls"][0]["SubInvestmentName"] + ":" + ((decimal)old["CInvesmentsDtls"][0]["Amount"]).ToString("0.00"));
            // Only a positive total is asserted at this point; exact figures come after the salary
            // is split into basic and HRA.
            Assert.True((decimal)old["TotalTax"][0]["totalTax"] > 0);
            var next = (await _host.GetAsync(Select + "employeenewregimedetails?employeeid=" + employee))["Result"];
            Assert.True((decimal)next["TotalTax"][0]["totalTax"] > 0);
            // The cess check means totalTax already includes 4% cess: cess is total × 4/104, e.g.
            // 13,780 × 4/104 = 530, compared to two decimal places.
            Assert.Equal((decimal)next["TotalTax"][0]["totalTax"] * 4 / 104, (decimal)next["TotalTax"][0]["cess"], 2);

            // A basic of 30,000 and an HRA of 20,000 a month. Old regime: 360,000 + 220,000 less the HRA exemption, the least of
            // 220,000, half the basic (180,000) and the rent less a tenth of the basic (60,000); less 50,000 standard deduction;
            // plus the declared savings, deposit and other sources (35,000); less the 50,000 of 80C: 455,000, taxed 5% over
            // 250,000 = 10,250, and 4% cess. New regime: 580,000 - 50,000 + 35,000 = 565,000, nil to 300,000 and 5% above = 13,250.
            var hra = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, calculationtypeid, isactive, statusid, tenantid) values (1, 2, 'HRA', 2, true, 1, 1) returning salarycomponentid");
            // Only amountmonthly changes and amountannually stays 1,200,000, yet the worked
            // figures take the basic as 30,000 × 12 = 360,000.
            await SqlAsync("update galmeliopayroll_employeesalarycomponents set amountmonthly = 30000 where employeesalaryid = @d", ("d", detail));
            await SqlAsync("insert into galmeliopayroll_employeesalarycomponents (employeesalaryid, salarycomponentid, amount, amountmonthly, amountannually, createddate) values (@d, @h, 40, 20000, 240000, now())", ("d", detail), ("h", hra));
            // 10,660 is the 10,250 tax plus 4% cess (410).
            Assert.Equal(10660m, (decimal)(await _host.GetAsync(Select + "employeeoldregimedetails?employeeid=" + employee))["Result"]["TotalTax"][0]["totalTax"]);
            // 13,780 is the 13,250 tax plus 4% cess (530).
            Assert.Equal(13780m, (decimal)(await _host.GetAsync(Select + "employeenewregimedetails?employeeid=" + employee))["Result"]["TotalTax"][0]["totalTax"]);

            // Looking up the head by the unique name returns the PPF child's key.
            var limit = (await _host.GetAsync(Select + "tdsinvestmentdetails?tdsinvestmentname=" + Uri.EscapeDataString(name)))["Result"];
            Assert.Equal(ppf, (long)limit["TdsSubInvestmentId"]);
            // The other-investment limit found by the same name is the 150,000 maxlimit stored on
            // the child row.
            Assert.Equal(150000m, (decimal)(await _host.GetAsync(Select + "getotherinvestmentmaxlimit?otherinvestmentname=" + Uri.EscapeDataString(name)))["Result"]["MaxLimit"]);
        }

        [Fact]
        public async Task TheTaxDetailsGiveTheEmployeesEpf()
        {
            // These deletes leave the EPF component seeded below as the only possible result row.
            await SqlAsync("delete from galmeliopayroll_statutorycomponents");
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, isemployee, tenantid) values ('Nila Sen', true, 1) returning contactid");
            // A random 12-digit UAN means repeated runs insert a different value each time.
            await SqlAsync("insert into galmeliohrms_statutorycomponents (employeeid, uannumber, pfenabled, tenantid) values (@e, @u, true, 1)", ("e", employee), ("u", Random.Shared.NextInt64(100_000_000_000, 999_999_999_999)));
            var type = await IdAsync("insert into galmeliopayroll_statutorytypes (statutorytype, statutorytypeid, statusid, tenantid) values ('EPF', 1, 1, 1) returning statutoryid");
            // Rate type 1, with 12% employee and 12% employer contributions.
            await SqlAsync("insert into galmeliopayroll_statutorycomponents (settingid, employeecontributionratetypeid, employeescontribution, employerscontribution, statusid, tenantid) values (@t, 1, 12, 12, 1, 1)", ("t", type));
            var epf = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, isactive, statusid, tenantid) values (2, 1, 'EPF', true, 1, 1) returning salarycomponentid");

            var rows = (JArray)(await _host.GetAsync(Select + "getemployeetaxdetailsbyemployeeid?employeeid=" + employee + "&annualctc=600000&Basic=300000"))["Result"];

            Assert.Equal(epf, (long)Assert.Single(rows)["SalaryComponentId"]);
            // 36,000 equals 12% of the 300,000 Basic passed in the query, taken in full.
            Assert.Equal(36000m, (decimal)rows[0]["Amount"]);
        }

        [Fact]
        public async Task ThePayRunLedgerIsCreatedOnceUnderSundryDebtors()
        {
            // Sets up an installed app for ledger groups with an LG number series, since the
            // lookup may create a ledger group.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tablename, tenantid) values ('Galmelio_Extension_Transact_LedgerGroups_App_LedgerGroups', 'Ledger Groups', 'galmeliotransact_ledgergroups', 1) returning installedappid");
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid) values ('LG', 'LG', 1, 3, 1, @a, 1)", ("a", app));
            // A ledger group the code creates is of ledger type 1; the type's key sequence stays past it.
            await SqlAsync("insert into galmeliotransact_ledgertypes (ledgertypeid, ledgertypename) values (1, 'Assets') on conflict do nothing");
            // setval moves the serial sequence to the largest key, so a later insert that takes
            // its key from the sequence does not reuse the explicit ledgertypeid 1.
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliotransact_ledgertypes', 'ledgertypeid'), (select max(ledgertypeid) from galmeliotransact_ledgertypes))");
            // The Guid suffix makes the ledger name new on each run, so the first call has to
            // create it.
            var name = "Salary Payable " + Guid.NewGuid().ToString("N");

            var created = (await _host.GetAsync(Select + "getorcreatepayrunledger?ledgername=" + Uri.EscapeDataString(name)))["Result"];
            // This second, identical call returns an equal LedgerId, which shows the lookup found
            // the ledger instead of creating another.
            var again = (await _host.GetAsync(Select + "getorcreatepayrunledger?ledgername=" + Uri.EscapeDataString(name)))["Result"];

            Assert.Equal((long)created["LedgerId"], (long)again["LedgerId"]);
            // The created ledger sits in the Sundry Debtors group with shortcode PayRun.
            Assert.Equal("Sundry Debtors:PayRun", (string)await SqlAsync("select g.groupname || ':' || l.shortcode from galmeliotransact_ledgers l join galmeliotransact_ledgergroups g on g.ledgergroupid = l.ledgergroupid where l.ledgername = @n", ("n", name)));
        }
    }
}
