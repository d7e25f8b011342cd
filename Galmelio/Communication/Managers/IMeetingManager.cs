/*
 * Declares meeting and event-guest operations, resolved through the dependency container. It loads
 * a meeting by id or by version GUID and removes an invited contact. It saves, reads and deletes
 * event guests, and reads an event and its guests.
 */
using Unibase.Dependency;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Galmelio.Communication.Requests;
using Galmelio.Communication.Infos;

namespace Galmelio.Communication.Managers
{
    public interface IMeetingManager : IManager, IResolvable
    {

        Task<SelectResponse<Infos.Meeting>> GetMeetingAsync(SelectRequest request, long MeetingId);
        /// <summary>
        /// Both the contact id and the contact name are passed to identify the invitee being
        /// removed from the meeting.
        /// </summary>
        Task<ActionResponse<Infos.Meeting>> DeleteInvitedPeopleAsync(ActionRequest request, long meetingId, long ContactId, string ContactName);
        Task<SelectResponse<Infos.Meeting>> GetMeetingByGuidAsync(SelectRequest request, string VersionGuid);
        Task<ActionResponse> SaveGuestAsync(ActionRequest request, Requests.EventGuest obj);
        Task<ActionResponse> DeleteEventGuestAsync(ActionRequest request, long EventId);
        Task<SelectResponse> GetGuestAsync(SelectRequest request, long GuestId);
        Task<SelectResponse> GetEventAsync(SelectRequest request, long EventId);
        Task<SelectResponse> GetGuestsByEventAsync(SelectRequest request, long EventId);
        /// <summary>
        /// Takes a single event guest id together with its event id.
        /// </summary>
        Task<ActionResponse> DeleteEventguestIdsAsync(ActionRequest request, long Eventguestid, long EventId);

        
    } 
}
