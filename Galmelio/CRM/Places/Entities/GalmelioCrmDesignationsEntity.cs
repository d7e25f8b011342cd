namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a designation: the table's name and the columns the address manager names.
    /// </summary>
    public static class GalmelioCrmDesignationsEntity
    {
        public const string ObjectName = "galmeliocrm_designations";

        public enum Property { DesignationId, AppliedTypeId, StatusId }
    }
}
