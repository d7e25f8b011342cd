using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Portability.Infos
{
    /// <summary>Stand-in (Unibase platform): a column of an import (portability) layout, naming the file's
    /// column and the document property it fills (table unibase_importcolumns).</summary>
    public class ImportColumn : BaseInfo, IInfo
    {
        public long ImportColumnId { get; set; }
        public long PortabilityId { get; set; }
        public string ColumnName { get; set; }
        public string DocPropertyName { get; set; }

        public string __TableName => "unibase_importcolumns";

        public SortList GetDefaultSort() => new SortList { new Sort("importcolumnid") };
    }
}
