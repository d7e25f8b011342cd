/*
 * States for an SMS message, numbered 1 through 4.
 */
namespace Galmelio.Communication.Enums
{
    public enum SmsStatus
    {
        Sent = 1,
        Scheduled = 2,
        Draft = 3,
        Trash = 4
    }
}
