using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a form by its unique name, over one table (table unibase_forms).</summary>
    public class Form : BaseInfo, IInfo
    {
        public long FormId { get; set; }
        public string UniqueName { get; set; }
        public string TableName { get; set; }
        public string PkColumn { get; set; }
        public string UniqueId { get => UniqueName; set => UniqueName = value; }
        public string PkColumnName { get => PkColumn; set => PkColumn = value; }
        public long FormInstalledAppId { get; set; }
        /// <summary>The industry (the entity) the form's records are kept under, as its actions read it.</summary>
        public string Industry { get; set; }
        /// <summary>A document kept in two tables that share its key (an invoice is a journal: the Invoice Info joins
        /// galmeliotransact_invoices.invoiceid to galmeliotransact_journals.journalid): the parent table, saved first.</summary>
        public string ParentTableName { get; set; }
        public string ParentPkColumn { get; set; }

        public string __TableName => "unibase_forms";

        public SortList GetDefaultSort() => new SortList { new Sort("formid") };
    }
}
