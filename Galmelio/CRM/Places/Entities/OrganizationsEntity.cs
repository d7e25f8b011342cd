namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of an organization: the table's name and the columns the address manager names.
    /// </summary>
    public static class OrganizationsEntity
    {
        public const string ObjectName = "galmeliocrm_organizations";

        public enum Property { OrganizationId, DefaultOrgContactId, InstalledAppId, OrganizationTypeId, StageId }
    }
}
