using System.Collections.Generic;
using Unibase.Platform.Automation.Infos;

namespace Unibase.Platform.Reminders.Infos
{
    /// <summary>Stand-in (Unibase platform): a reminder sent at once: subject, body, mail account
    /// (String2), uploaded files (String3) and its listeners.</summary>
    public class InstantReminder
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string String2 { get; set; }
        public string String3 { get; set; }
        public long ExternalReportId { get; set; }
        public List<Listener> Users { get; set; }
    }
}
