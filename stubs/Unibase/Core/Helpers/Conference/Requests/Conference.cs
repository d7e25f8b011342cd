using System;
using System.Collections.Generic;
using Unibase.Core.Helpers.Conference.Enums;

namespace Unibase.Core.Helpers.Conference.Requests
{
    /// <summary>Stand-in (Unibase platform): a conference (audio/video meeting) to book with the conference service.</summary>
    public class Conference
    {
        public long ConferenceId { get; set; }
        public string ConferenceName { get; set; }
        public string Description { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public DateTime Duration { get; set; }
        public ConferenceType ConferenceType { get; set; }
        public ChannelType ChannelType { get; set; }
        public string CallbackUrl { get; set; }
        public string RefGuid { get; set; }
        public List<Participant> Participants { get; set; }
        public bool IsControlAllowed { get; set; }
        public bool IsMultipleSharingAllowed { get; set; }
        public bool IsRecordingRequired { get; set; }
        public bool IsScreenShareRequired { get; set; }
        public bool IsOpened { get; set; }
    }
}
