using System;
using System.Threading.Tasks;
using Xunit;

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
            var task = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibasecommunications_tasks (subject, statusid, tenantid) values ('Call back', 1, 1) returning taskid"));
            var ticket = Random.Shared.NextInt64(1_000_000, 1_000_000_000);

            var result = await _host.PostAsync("/form/" + Galmelio.Support.Actions.AssignTaskPreActionProvider, new { defaultPKValue = 5, requestObject = new { taskid = task, ticketid = ticket } });

            Assert.Equal(ticket, Convert.ToInt64(await HostFixture.SqlAsync("select ticketid from unibasecommunications_tasks where taskid = @t", ("t", task))));
            Assert.Equal(5L, (long)result["Result"]["PkValue"]);
        }
    }
}
