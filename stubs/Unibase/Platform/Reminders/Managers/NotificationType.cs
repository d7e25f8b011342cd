namespace Unibase.Platform.Reminders.Managers
{
    /// <summary>Stand-in (Unibase platform): what a reminder's link opens (Reminder.UrlType); Blob: a stored file.</summary>
    public enum NotificationType
    {
        Url = 1,
        Blob = 2
    }
}
