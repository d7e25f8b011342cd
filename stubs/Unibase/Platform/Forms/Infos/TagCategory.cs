using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a category of tags by its unique id (table unibasecmn_tagcategories, column uniquekey as the program's SQL names it).</summary>
    public class TagCategory : BaseInfo, IInfo
    {
        public long TagCategoryId { get; set; }
        public string CategoryName { get; set; }
        public string UniqueId { get; set; }

        public string __TableName => "unibasecmn_tagcategories";

        public override Select GetQuery() => new Select("unibasecmn_tagcategories").Columns("unibasecmn_tagcategories.*", "uniquekey AS uniqueid");

        public SortList GetDefaultSort() => new SortList { new Sort("tagcategoryid") };
    }
}
