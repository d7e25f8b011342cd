/*
 * States a mail item can take, numbered 1 through 6.
 */
namespace Galmelio.Communication.Enums
{
    public enum MailStatus
    {
        Draft = 1,
        Sent = 2,
        Inbox = 3,
        Scheduled = 4,
        Trash = 5,
        Failed = 6
    }
}
