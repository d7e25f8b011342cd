namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a tag: the table's name and the columns the address manager names.
    /// </summary>
    public static class TagsEntity
    {
        public const string ObjectName = "unibasecmn_tags";

        public enum Property { TagId, ParentId, ParentRootId, StatusId, TagCategoryId, TagGroupId }
    }
}
