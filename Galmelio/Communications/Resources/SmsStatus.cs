/*
 * Defines the Pending and Sent status strings for SMS records.
 */
namespace Galmelio.Communications.Resources
{
    public static class SmsStatus
    {
        public static string Pending = "Pending";
        public static string Sent = "Sent";
    }
}
