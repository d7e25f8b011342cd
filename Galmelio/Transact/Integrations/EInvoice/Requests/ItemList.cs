/*
 * Carries one invoice line as flat properties, with the nested BchDtls block and the AttribDtls
 * list beside them.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// One line of the e-invoice: amounts after discount, the tax split, batch and attributes.
    /// </summary>
    public class ItemList
    {
        /// <summary>
        /// The serial number is text, not a number, so it is sent exactly as assigned.
        /// </summary>
        public string SlNo { get; set; }
        public string PrdDesc { get; set; }
        /// <summary>
        /// A string rather than a bool, so the flag goes out as whatever text is set.
        /// </summary>
        public string IsServc { get; set; }
        public string HsnCd { get; set; }
        public string Barcde { get; set; }
        public decimal Qty { get; set; }
        public string Unit { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotAmt { get; set; }
        public decimal Discount { get; set; }
        public decimal AssAmt { get; set; }
        public decimal GstRt { get; set; }
        /// <summary>
        /// The IGST amount and the CGST/SGST pair are separate properties, and nothing here ties
        /// them to GstRt, so the filler sets the split.
        /// </summary>
        public decimal IgstAmt { get; set; }
        public decimal CgstAmt { get; set; }
        public decimal SgstAmt { get; set; }
        public decimal TotItemVal { get; set; }
        public string OrgCntry { get; set; }
        public BchDtls BchDtls { get; set; }
        public List<AttribDtls> AttribDtls { get; set; }
    }
}
