/*
 * Posts the assign-task pre-action for a new task and a fresh ticket id. It checks that the task
 * row now holds that ticket and that the reply hands back the posted key.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>004 AssignTaskPreActionProvider through the host: the task is assigned to the ticket.</summary>
    [Collection("host")]
    public class AssignTaskTests
    {
        private readonly HostFixture _host;

        public AssignTaskTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task TheTaskGetsTheTicket()
        {
            var task = await IdAsync("insert into unibasecommunications_tasks (subject, statusid, tenantid) values ('Call back', 1, 1) returning taskid");
            // The ticket is only an id from NewId and no row is seeded for it, so the update is
            // checked by value alone.
            var ticket = NewId();

            var result = await _host.PostAsync("/form/" + Galmelio.Support.Actions.AssignTaskPreActionProvider, new { defaultPKValue = 5, requestObject = new { taskid = task, ticketid = ticket } });

            Assert.Equal(ticket, await IdAsync("select ticketid from unibasecommunications_tasks where taskid = @t", ("t", task)));
            // The reply must carry the posted defaultPKValue of 5 back as PkValue.
            Assert.Equal(5L, (long)result["Result"]["PkValue"]);
        }
    }
}
