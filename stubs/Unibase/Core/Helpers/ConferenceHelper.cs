using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): books conferences with the platform's outside conference service.
    /// No such service is reachable here and none is called: CreateAsync answers with an error response
    /// (the booking failed), which its caller (MeetingPostActionProvider) does not read, so the meeting is
    /// saved without a conference.</summary>
    public static class ConferenceHelper
    {
        public static Task<ActionResponse> CreateAsync(Conference.Requests.Conference conference) =>
            Task.FromResult(ActionResponse.CreateErrorResponse("1", "No conference service is configured; conference " + conference.ConferenceId + " was not booked."));
    }
}
