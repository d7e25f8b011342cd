namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a contact of an organization: the table's name and the columns the address manager names.
    /// </summary>
    public static class OrgContactsEntity
    {
        public const string ObjectName = "galmeliocrm_orgcontacts";

        public enum Property { OrgContactId, OrgId, DesignationId, InstalledAppId, TenantId }
    }
}
