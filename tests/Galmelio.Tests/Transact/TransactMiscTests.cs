using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>Coupons (015), Automation (028) and Wallets (003) through the host.</summary>
    [Collection("host")]
    public class TransactMiscTests
    {
        private readonly HostFixture _host;

        public TransactMiscTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await Sql(sql, p));

        private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        [Fact]
        public async Task CouponAutocompleteOffersEveryCouponByName()
        {
            var name = "Coupon " + Guid.NewGuid();
            var id = await Id("insert into galmeliotransact_coupons (couponname, statusid, tenantid) values (@n, 1, 1) returning couponid", ("n", name));
            var result = await _host.PostAsync("/select/galmelio/transact/coupons/getcouponsautcomplete?term=x&authtoken=t");
            var option = result["Result"].Single(o => (string)o["Label"] == name);
            Assert.Equal(id.ToString(), (string)option["Id"]);
        }

        [Fact]
        public async Task EmployeeLeverageIsTheEmployeesRowForTheLineOfBusiness()
        {
            var employee = NewId();
            await Sql("insert into galmeliotransact_employeeleverages (employeeid, lineofbusinessid, lobid, leveragepercent, tenantid) values (@e, 1, 1, 10, 1), (@e, 2, 2, 25, 1)", ("e", employee));
            var result = await _host.PostAsync($"/select/galmelio/transact/employeeleverages/getemployeeleverage?employeeid={employee}&lobid=2");
            Assert.Equal(25m, (decimal)result["Result"]["LeveragePercent"]);
        }

        [Fact]
        public async Task EmployeeLeverageOfAnotherLineOfBusinessIsNone()
        {
            var employee = NewId();
            await Sql("insert into galmeliotransact_employeeleverages (employeeid, lineofbusinessid, lobid, leveragepercent, tenantid) values (@e, 1, 1, 10, 1)", ("e", employee));
            var result = await _host.PostAsync($"/select/galmelio/transact/employeeleverages/getemployeeleverage?employeeid={employee}&lobid=3");
            Assert.Equal(JTokenType.Null, result["Result"].Type);
        }

        [Fact]
        public async Task PayoutRequestStagesAreTheStagesOfThePayoutRequestApp()
        {
            var app = await Id("insert into unibase_installedapps (uniquename, apptitle, tenantid) values ('Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest', 'Payout requests', 1) returning installedappid");
            await Sql("insert into unibase_stages (installedappid, stagename, refstatusid, stageindex, tenantid) values (@a, 'Submitted', 1, 1, 1), (@a, 'Paid', 2, 2, 1)", ("a", app));
            var result = await _host.PostAsync("/select/galmelio/transact/wallets/getpayoutrequestsubmissionstages?stagename=x");
            Assert.Equal(new[] { "Submitted", "Paid" }, result["Result"].Select(s => (string)s["StageName"]).ToArray());
        }
    }
}
