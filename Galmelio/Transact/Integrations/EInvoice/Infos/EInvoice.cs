/*
 * Describes one galmeliotransact_einvoice row: GetQuery selects its five table-qualified columns,
 * and GetDefaultSort orders results by EInvoiceId descending so the highest id comes first.
 */
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Sql = Unibase.Data.Sql;

namespace Galmelio.Transact.Integrations.EInvoice.Infos
{
    /// <summary>
    /// Row of galmeliotransact_einvoice linking an invoice (InvoiceId) to its registration number
    /// IRN and AckNo.
    /// </summary>
    public class EInvoice : BaseInfo, IInfo
    {
        public long EInvoiceId { get; set; }
        public long EInvoiceStatusId { get; set; }
        public string AckNo { get; set; }
        public string IRN { get; set; }
        public long InvoiceId { get; set; }

        /// <summary>
        /// A fixed table name, the same one that GetQuery selects from.
        /// </summary>
        public string __TableName 
        {
             get { return "galmeliotransact_einvoice"; }
        }

        public SortList GetDefaultSort()
        {
            SortList SortList = new();
            SortList.Add(new Sort("EInvoiceId", SortOrder.Desc));
            return SortList;
        }

        /// <summary>
        /// The column order differs from the property order: irn comes last, after invoiceid.
        /// </summary>
        public override Select GetQuery()
        {
            var Columns = new string[]
            {
                "galmeliotransact_einvoice.einvoiceid",
                "galmeliotransact_einvoice.einvoicestatusid",
                "galmeliotransact_einvoice.ackno",
                "galmeliotransact_einvoice.invoiceid",
                "galmeliotransact_einvoice.irn"
            };
            return new Select("galmeliotransact_einvoice").Columns(Columns);
        }

        /// <summary>
        /// Lists four of the five columns, with no member for AckNo, and each name keeps the casing
        /// it is written with.
        /// </summary>
        public enum Property
        {
            einvoiceid,
            invoiceid,
            EInvoiceStatusId,
            IRN
        }
    }
}
