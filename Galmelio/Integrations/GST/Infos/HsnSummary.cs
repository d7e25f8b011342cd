/*
 * Maps rows of the vw_galmeliotransact_hsn view onto typed properties, and a Property enum tags
 * each entry with that view as its Source. GetQuery and GetDefaultSort add nothing to the request,
 * so any date, GSTIN, invoice-type or tenant limits and any ordering must come from filters and
 * sorts the caller puts on its request.
 */
using System;
using Unibase.Data.Attributes;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;


namespace Galmelio.Integrations.GST.Infos
{
    /// <summary>
    /// One row of the vw_galmeliotransact_hsn view; the query adds no filter, grouping or sort of
    /// its own.
    /// </summary>
    public class HsnSummary : BaseInfo, IInfo
    {
        /// <summary>
        /// The enum lists both FromGSTNo and FromGstNo, and both InvoicetypeId and InvoiceTypeId,
        /// each bound to the same view.
        /// </summary>
        public enum Property
        { 
            /// <summary>
            /// Every entry names the same view as its Source; no entry points at another table or
            /// view.
            /// </summary>
            [Source("vw_galmeliotransact_hsn")]
            TaxClassificationId,
            [Source("vw_galmeliotransact_hsn")]
            GSTR1Type,
            [Source("vw_galmeliotransact_hsn")]
            InvoiceId,
            [Source("vw_galmeliotransact_hsn")]
            FromGSTNo,
            [Source("vw_galmeliotransact_hsn")]
            ToGSTNo,
            [Source("vw_galmeliotransact_hsn")]
            UOM,
            [Source("vw_galmeliotransact_hsn")]
            HSN,
            [Source("vw_galmeliotransact_hsn")]
            InvoicetypeId,
            [Source("vw_galmeliotransact_hsn")]
            InvoiceDate,
            [Source("vw_galmeliotransact_hsn")]
            TaxAmount,
            [Source("vw_galmeliotransact_hsn")]
            TenantId,
            [Source("vw_galmeliotransact_hsn")]
            InventoryTypeId,
            [Source("vw_galmeliotransact_hsn")]
            InvoiceTypeId,
            /// <summary>
            /// FromGstNo differs from the FromGSTNo property only in letter case, and the class has
            /// a property only for the FromGSTNo spelling.
            /// </summary>
            [Source("vw_galmeliotransact_hsn")]
            FromGstNo,
            [Source("vw_galmeliotransact_hsn")]
            InvoiceNo,
            [Source("vw_galmeliotransact_hsn")]
            IsObInvoice,
            [Source("vw_galmeliotransact_hsn")]
            RowTotal,
            [Source("vw_galmeliotransact_hsn")]
            RefStatusId,
            [Source("vw_galmeliotransact_hsn")]
            Rate


        }
        public int TaxClassificationId { get; set; }
        public string GSTR1Type { get; set; }
        public long InvoiceId { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        /// <summary>
        /// InvoiceDate is a non-nullable DateTime, so a row without a date cannot be held as an
        /// empty value here.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public string UOM { get; set; }
        public string HSN { get; set; }
        /// <summary>
        /// SupplyType, DisplayText, Quantity, TotalAmount, AssessableAmt and the split tax amounts
        /// have no enum entry; the enum entries TaxAmount and TaxAmt also differ in name.
        /// </summary>
        public string SupplyType { get; set; }
        public string DisplayText { get; set; }
        public decimal Quantity { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal AssessableAmt { get; set; }
        public int RefStatusId { get; set; }

        public int InventoryTypeId { get; set; }
        public string InvoiceNo { get; set; }
        public bool IsObInvoice { get; set; }
        public decimal TaxAmt { get; set; }
        public decimal RowTotal { get; set; }
        public decimal RowDiscount { get; set; }
        public decimal Rate { get; set; }
        public decimal CentralTaxAmount { get; set; }
        public decimal stateTaxAmount { get; set; }
        public decimal IntegratedTaxAmount { get; set; }
        /// <summary>
        /// Only this spelling has a property; the lowercase-t enum entry InvoicetypeId matches no
        /// property name, since C# names are case-sensitive.
        /// </summary>
        public int InvoiceTypeId { get; set; }

        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() 
        { 
            return new SortList();
        }
        public override Select GetQuery()
        {
            // No Columns call is made here, unlike GetIntegrators.GetQuery, which lists its four
            // columns explicitly.
            return new Select("vw_galmeliotransact_hsn");
        }
    }
}
