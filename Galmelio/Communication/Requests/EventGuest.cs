/*
 * Pairs a guest with an event by numeric ids, together with the installed app id. Unset ids stay
 * 0.
 */
using Unibase.Platform.Communications.Enums;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Communication.Requests
{
    public class EventGuest : BaseRequest
    {
        public long EventGuestId { get; set; }
        public long EventId { get; set; }
        public long GuestId { get; set; }
        public long InstalledappId { get; set; }
    }
}
