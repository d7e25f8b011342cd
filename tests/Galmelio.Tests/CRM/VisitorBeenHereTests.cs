/*
 * Runs the visitor "been here" pre-action through the host. Each test inserts a visitor row
 * directly and checks whether the action lets the save continue, or that it refuses a request with
 * no host.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>019 UpdateVisitorBeenHerePreAction through the host.</summary>
    [Collection("host")]
    public class VisitorBeenHereTests
    {
        private const string Path = "/form/Galmelio.CRM.Visitors.ActionProviders.UpdateVisitorBeenHerePreAction";
        private readonly HostFixture _host;

        public VisitorBeenHereTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task AReturnVisitInAnotherStageStopsTheVisit()
        {
            // visittype 1 marks a return visit. The stage is 5 and the visit template is posted as
            // 1, which makes this a return visit in another stage.
            var visitor = await HostFixture.IdAsync("insert into galmeliocrm_visitors (fullname, visittype, stageid, createddate, statusid, tenantid) values ('Guest', 1, 5, now(), 1, 1) returning visitorid");

            // Hostedby 7 and VisitTemplateId 1 are the values the action needs alongside the
            // visitor id.
            var result = await _host.PostAsync(Path, new { requestObject = new { VisitorId = visitor, Hostedby = 7, VisitTemplateId = 1 }, form = new { industry = "Visitors" } });

            // CanContinue false stops the form's save after the pre-action.
            Assert.False((bool)result["Result"]["CanContinue"]);
            // The "as DateTime?" turns a null or DBNull result into null, so this checks that no
            // check-in date was written.
            Assert.Null(await HostFixture.SqlAsync("select checkindate from galmeliocrm_visitors where visitorid = @v", ("v", visitor)) as DateTime?);
        }

        [Fact]
        public async Task AFirstVisitGoesOnToTheSave()
        {
            // visittype 0, a first visit, which the action lets through.
            var visitor = await HostFixture.IdAsync("insert into galmeliocrm_visitors (fullname, visittype, stageid, createddate, statusid, tenantid) values ('Guest', 0, 5, now(), 1, 1) returning visitorid");

            var result = await _host.PostAsync(Path, new { requestObject = new { VisitorId = visitor, Hostedby = 7, VisitTemplateId = 1 }, form = new { industry = "Visitors" } });

            Assert.True((bool)result["Result"]["CanContinue"]);
        }

        [Fact]
        public async Task MissingHostIsASetupError()
        {
            // ok: false expects an error response. Only VisitorId is posted, with no Hostedby.
            var result = await _host.PostAsync(Path, new { requestObject = new { VisitorId = 1 }, form = new { industry = "Visitors" } }, ok: false);

            Assert.Contains("Visitor and HostedBy information is missing", (string)result["Message"]);
        }
    }
}
