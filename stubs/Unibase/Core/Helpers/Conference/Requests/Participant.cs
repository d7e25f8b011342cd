using Unibase.Core.Helpers.Conference.Enums;

namespace Unibase.Core.Helpers.Conference.Requests
{
    /// <summary>Stand-in (Unibase platform): a participant of a conference.</summary>
    public class Participant
    {
        public long ParticipantId { get; set; }
        public string ParticipantName { get; set; }
        public string Code { get; set; }
        public ParticipantType ParticipantType { get; set; }
    }
}
