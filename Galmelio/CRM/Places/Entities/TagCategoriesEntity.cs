namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a tag category: the table's name and the columns the address manager names.
    /// </summary>
    public static class TagCategoriesEntity
    {
        public const string ObjectName = "unibasecmn_tagcategories";

        public enum Property { TagCategoryId, CategoryName }
    }
}
