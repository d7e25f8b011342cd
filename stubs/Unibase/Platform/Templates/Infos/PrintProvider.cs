using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a print of one doc type (table unibase_printproviders):
    /// its template text, the table and key column of the printed record; type 2 prints CSV, the
    /// others PDF.</summary>
    public class PrintProvider : BaseInfo, IInfo
    {
        public long PrintProviderId { get; set; }
        public string PrintProviderName { get; set; }
        public int PrintProviderTypeId { get; set; }
        public string TemplateText { get; set; }
        public string TableName { get; set; }
        public string PkColumn { get; set; }

        public string __TableName => "unibase_printproviders";

        public SortList GetDefaultSort() => new SortList { new Sort("printproviderid") };
    }
}
