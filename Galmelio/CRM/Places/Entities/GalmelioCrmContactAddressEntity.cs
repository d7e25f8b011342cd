namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of an address of a contact: the table's name and the columns the address manager names.
    /// </summary>
    public static class GalmelioCrmContactAddressEntity
    {
        public const string ObjectName = "galmeliocrm_contactaddress";

        public enum Property { ContactAddressId, ActiveStatus, StatusId }
    }
}
