namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a tag group: the table's name and the columns the address manager names.
    /// </summary>
    public static class TagGroupsEntity
    {
        public const string ObjectName = "unibasecmn_taggroups";

        public enum Property { TagGroupId, GroupName }
    }
}
