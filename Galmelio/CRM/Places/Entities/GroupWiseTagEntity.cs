namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a tag group given to a record: the table's name and the columns the address manager names.
    /// </summary>
    public static class GroupWiseTagEntity
    {
        public const string ObjectName = "unibasecmn_groupwisetags";

        public enum Property { GroupWiseTagId, RefId, TagGroupId, InstalledAppId, OwnerId, StatusId, TenantId }
    }
}
