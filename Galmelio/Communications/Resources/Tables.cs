/*
 * Names the storage tables for SMS senders and for mail accounts.
 */
namespace Galmelio.Communications.Resources
{
    public static class Tables
    {
        public static string SmsSender = "galmeliocommunications_smssenders";
        public static string MailAccounts = "galmeliocommunications_mailaccounts";
    }

}
