/*
 * Maps one stored e-invoice line through the platform's IEntity contract. __TableName and
 * __PkColumn tell the data layer where the row lives, and EInvoiceItemId is an alias of __Id.
 */
using Unibase.Platform.Data;

namespace Galmelio.Transact.Integrations.EInvoice.Entities
{
    /// <summary>
    /// One stored e-invoice line: assessable amount, discount, cess and tax amounts.
    /// </summary>
    public class EInvoiceItemEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public string __TableName => "galmeliotransact_einvoiceitems";
        public string __PkColumn => "einvoiceitemid";

        /// <summary>
        /// Reads and writes __Id, so setting either property changes the one stored key.
        /// </summary>
        public long EInvoiceItemId { get => __Id; set => __Id = value; }
        public decimal AssAmt { get; set; }
        public string BarCode { get; set; }
        public decimal CesAmt { get; set; }
        public decimal CesnonAdvlAmt { get; set; }
        public int Cesrt { get; set; }
        public decimal CgstAmt { get; set; }
        public decimal Discount { get; set; }
        public int FreeQty { get; set; }
    }
}
