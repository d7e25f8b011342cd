namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a tag given to a record: the table's name and the columns the address manager names.
    /// </summary>
    public static class TagsItemEntity
    {
        public const string ObjectName = "unibasecmn_tagitems";

        public enum Property { TagItemId, TagId, RefId, OwnerId, StatusId, TenantId }
    }
}
