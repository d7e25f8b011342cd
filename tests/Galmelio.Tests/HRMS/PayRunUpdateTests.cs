using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>020 UpdatePayRunPostActionProvider through the host: the pay run employee's salary
    /// components are replaced by the edited earnings.</summary>
    [Collection("host")]
    public class PayRunUpdateTests
    {
        private readonly HostFixture _host;

        public PayRunUpdateTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task UpdatePayRun_ReplacesTheEmployeesComponents()
        {
            var payRunEmployee = NewId();
            await SqlAsync("insert into galmeliopayroll_payrunemployeesalarycomponents (payrunemployeeid, salarycomponentid, earningtypeid, earningamount, statusid, tenantid) values (@p, 9, 1, 100, 1, 1)", ("p", payRunEmployee));
            var earnings = JsonConvert.SerializeObject(new[]
            {
                new { EarningType = 1, Amount = 25000m, PayRunId = 3, PayRunEmployeeId = payRunEmployee, SalaryComponentId = 11 },
                new { EarningType = 2, Amount = 4000.5m, PayRunId = 3, PayRunEmployeeId = payRunEmployee, SalaryComponentId = 12 }
            });

            // The pre-action provider shares the key; the post-action one is reached by its class name.
            await _host.PostAsync("/form/Galmelio.Hrms.Payroll.ActionProviders.UpdatePayRunPostActionProvider", new
            {
                requestObject = new
                {
                    RequestObj = new { employeeid = 5, payrunemployeeid = payRunEmployee, payabledays = 30, lopdays = 0, actualpayabledays = 30, netpay = 29000, updatepayrunearnings = earnings }
                }
            });

            var rows = (string)await SqlAsync("select string_agg(salarycomponentid || ':' || earningtypeid || ':' || earningamount, ',' order by salarycomponentid) from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid = @p", ("p", payRunEmployee));
            Assert.Equal("11:1:25000.00,12:2:4000.50", rows);

            // A net pay in paise, as a pay run employee's net pay can be.
            await _host.PostAsync("/form/Galmelio.Hrms.Payroll.ActionProviders.UpdatePayRunPostActionProvider", new
            {
                requestObject = new { RequestObj = new { employeeid = 5, payrunemployeeid = payRunEmployee, payabledays = 30, lopdays = 0, actualpayabledays = 30, netpay = 29000.5m, updatepayrunearnings = earnings } }
            });
        }
    }
}
