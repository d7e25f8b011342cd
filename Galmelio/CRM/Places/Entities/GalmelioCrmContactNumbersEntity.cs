namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a contact number: the table's name and the columns the address manager names.
    /// </summary>
    public static class GalmelioCrmContactNumbersEntity
    {
        public const string ObjectName = "galmeliocrm_contactnumbers";

        public enum Property { ContactId, PhoneNumber }
    }
}
