/*
 * Posts salary template form rows to SalaryTemplateItemsActionProvider and reads
 * galmeliopayroll_salarytemplateitems back for the template. Form wraps the rows as the provider's
 * request, and Row builds one fixed-amount row. Each test takes a random template key from NewId,
 * so its items do not mix with other runs. The tests cover replacing existing items, an imported
 * row without Basic, and the error for a negative amount.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020 SalaryTemplateItemsActionProvider through the host: a salary template's items are
    /// written from the template form's rows.</summary>
    [Collection("host")]
    public class SalaryTemplateItemsTests
    {
        private const string Path = "/form/Galmelio.Hrms.Payroll.ActionProviders.SalaryTemplateItemsActionProvider";
        private readonly HostFixture _host;

        public SalaryTemplateItemsTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Rows go in as one JSON string under salarytemplate, and the template key goes through
        /// DocParameters for the salary template doctype. annualctc is always 600,000, which the
        /// imported-template test relies on.
        /// </summary>
        private static object Form(long template, params object[] rows) => new
        {
            requestObject = new
            {
                RequestObj = new { annualctc = 600000, salarytemplate = JsonConvert.SerializeObject(rows) },
                DocParameters = new[] { new { DocType = "galmeliopayroll_salarytemplate", Parameters = new { templateid = template } } }
            }
        };

        /// <summary>
        /// Annual is 12 × monthly, e.g. 25,000 gives 300,000, as asserted below.
        /// </summary>
        private static object Row(long component, decimal monthly, int row) => new
        {
            templateitemid = 0, salarycomponentid = component, calculationtypeid = 1, amount = monthly, monthlyamount = monthly, annualamount = monthly * 12, rowid = row
        };

        [Fact]
        public async Task TheTemplatesItemsAreReplacedByTheFormsRows()
        {
            var template = NewId();
            // A stale item for component 99 that the post must remove.
            await SqlAsync("insert into galmeliopayroll_salarytemplateitems (templateid, salarycomponentid, amount, statusid, tenantid) values (@t, 99, 1, 1, 1)", ("t", template));

            await _host.PostAsync(Path, Form(template, Row(11, 25000m, 1), Row(12, 5000m, 2)));

            // Ordering by rowid makes the string follow the form's row order.
            var items = (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amountmonthly || ':' || amountannually, ',' order by rowid) from galmeliopayroll_salarytemplateitems where templateid = @t", ("t", template));
            Assert.Equal("11:25000.00:300000.00,12:5000.00:60000.00", items);
        }

        [Fact]
        public async Task AnImportedTemplateWithoutBasicGetsItsFixedAllowance()
        {
            var template = NewId();
            await SqlAsync("delete from galmeliopayroll_salarycomponents");
            // This is the only salary component left after the delete, so the provider has no
            // other component to use.
            var fixedAllowance = await IdAsync("insert into galmeliopayroll_salarycomponents (componenttypeid, earningtypeid, payslipname, calculationtypeid, amount, isactive, statusid, tenantid) values (1, 2, 'Fixed Allowance', 1, 0, true, 1, 1) returning salarycomponentid");

            // An imported row (IsPortabilityProvider) with no Basic: the fixed allowance takes the whole CTC.
            await _host.PostAsync(Path, Form(template, new { IsPortabilityProvider = "1", FixedAllowance = "20000" }));

            var items = (string)await SqlAsync("select string_agg(salarycomponentid || ':' || amountmonthly || ':' || amountannually, ',') from galmeliopayroll_salarytemplateitems where templateid = @t", ("t", template));
            // The result is not the row's 20,000: the allowance is the whole 600,000 CTC from
            // Form, which is 50,000 a month.
            Assert.Equal(fixedAllowance + ":50000.00:600000.00", items);
        }

        [Fact]
        public async Task ANegativeFixedAllowanceIsRefused()
        {
            var template = NewId();

            // ok: false lets the error response through instead of failing the assertion in
            // SendAsync.
            var result = await _host.PostAsync(Path, Form(template, Row(11, -10m, 1)), ok: false);

            // The refusal is read from the body's Code and Message, and the message is compared
            // word for word.
            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal("Fixed Allowance amount should Not Be Negitive", (string)result["Message"]);
        }
    }
}
