namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a contact: the table's name and the columns the address manager names.
    /// </summary>
    public static class GalmelioCrmContactsEntity
    {
        public const string ObjectName = "galmeliocrm_contacts";

        public enum Property { ContactId, ContactName, CIN, DefaultAddressId, InstalledAppId, StageId, StatusId, UserId }
    }
}
