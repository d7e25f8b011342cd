using System;

namespace Unibase.Platform.Reminders.Requests
{
    /// <summary>Stand-in (Unibase platform): a reminder to a user (table unibase_reminders), with a link to open.</summary>
    public class Reminder
    {
        public string Subject { get; set; }
        public string Message { get; set; }
        public string ReminderUrl { get; set; }
        public string UrlType { get; set; }
        public long ToUserId { get; set; }
        public long FromUserId { get; set; }
        public int ReminderTypeId { get; set; }
        public DateTime ReminderDate { get; set; }
    }
}
