using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a document type, the form over one table (table unibase_doctypes).</summary>
    public class DocType : BaseInfo, IInfo
    {
        public long DocTypeId { get; set; }
        /// <summary>The older name of the doc type's id.</summary>
        public long Id => DocTypeId;
        public string DocTypeName { get; set; }
        public string TableName { get; set; }
        /// <summary>The older form's name of the doc type's name.</summary>
        public string Title { get => DocTypeName; set => DocTypeName = value; }
        /// <summary>The class (kind) of record the doc type is of.</summary>
        public long ClassId { get; set; }
        public bool EnablePartition { get; set; }
        public string PrimaryKeyColumn { get; set; }

        public string __TableName => "unibase_doctypes";

        public SortList GetDefaultSort() => new SortList { new Sort("doctypeid") };
    }
}
