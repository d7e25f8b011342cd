/*
 * Holds the data list keys for SMS and MailServer. MailServer is the list that the mail server
 * report reads its rows from.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    public class DataLists
    {
        public DataLists()
        {
        }
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.DataList, "SMS");
        public static UniqueKey MailServer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.DataList, "MailServer");
    }
}
