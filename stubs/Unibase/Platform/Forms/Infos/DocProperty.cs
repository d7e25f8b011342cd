using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a property (column) of a doc type, and whether it holds a
    /// contact's id (table unibase_docproperties).</summary>
    public class DocProperty : BaseInfo, IInfo
    {
        public long DocPropertyId { get; set; }
        public long DocTypeId { get; set; }
        public string DocPropertyName { get; set; }
        /// <summary>The key the property's value has in the form object.</summary>
        public string Alias { get; set; }
        public bool IsContact { get; set; }

        public string __TableName => "unibase_docproperties";

        public SortList GetDefaultSort() => new SortList { new Sort("docpropertyid") };
    }
}
