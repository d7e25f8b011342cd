/*
 * Reads nil-rated, exempt and non-GST supply rows from the vw_galmeliotransact_nil view, one
 * object per row. The Property enum ties thirteen fields to that view. GetQuery selects from the
 * view with no joins, filters or grouping, so any narrowing by invoice, date or GST number is not
 * added here. NillInvoices is a separate holder for per-supply amounts that can be attached
 * through NilInvoices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Unibase.Data.Attributes;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Integrations.GST.Infos
{
    /// <summary>
    /// Reads vw_galmeliotransact_nil. NonGstSuppies and ExemptedAmount are int here, while the
    /// matching NillInvoices fields are decimal.
    /// </summary>
    public class NilRatedInvoices : BaseInfo, IInfo
    {
        /// <summary>
        /// Only the properties listed here are bound to view columns. The four INTRA and INTR
        /// amounts and NilInvoices have no entry.
        /// </summary>
        public enum Property
        {
            [Source("vw_galmeliotransact_nil")]
            ToGSTNo,
            [Source("vw_galmeliotransact_nil")]
            InvoiceId,
            [Source("vw_galmeliotransact_nil")]
            InvoiceTypeId,
            [Source("vw_galmeliotransact_nil")]
            FromGSTNo,
            [Source("vw_galmeliotransact_nil")]
            SupplyType,
            [Source("vw_galmeliotransact_nil")]
            NilRatedSupplies,
            [Source("vw_galmeliotransact_nil")]
            NonGstSuppies,
            [Source("vw_galmeliotransact_nil")]
            ExemptedAmount,
            [Source("vw_galmeliotransact_nil")]
            InvoiceDate,
            [Source("vw_galmeliotransact_nil")]
            InvoiceNo,
            [Source("vw_galmeliotransact_nil")]
            TaxClassificationId,
            [Source("vw_galmeliotransact_nil")]
            Rate,
            [Source("vw_galmeliotransact_nil")]
            GSTR1Type
        }
        public string GSTR1Type { get; set; }
        public int TaxClassificationId { get; set; }
        public string InvoiceNo { get; set; }
        public long InvoiceId { get; set; }
        public int InvoiceTypeId { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        public decimal NilRatedSupplies { get; set; }
        public int NonGstSuppies { get; set; }
        public string SupplyType { get; set; }
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// These four amounts have no Property entry, so they stay at decimal's default of 0 unless
        /// they are set after the read.
        /// </summary>
        public decimal INTRAB2B { get; set; }
        public decimal INTRAB2C { get; set; }
        public decimal INTRB2B { get; set; }
        public decimal INTRB2C { get; set; }
        public int ExemptedAmount { get; set; }
        /// <summary>
        /// Not bound to any view column; filled by the caller.
        /// </summary>
        public List<NillInvoices> NilInvoices { get; set; }
        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort()
        {
            return new SortList(); ;
        }

        /// <summary>
        /// Returns the bare view as the whole query.
        /// </summary>
        public override Select GetQuery() { return new Select("vw_galmeliotransact_nil"); }
    }
    /// <summary>
    /// The DefaultValue attributes only describe the property; the 0 comes from decimal's own
    /// default.
    /// </summary>
    public class NillInvoices
    {
        public string SupplyType { get; set; }
        /// <summary>
        /// This field has no DefaultValue attribute but still starts at 0, like the two fields
        /// below.
        /// </summary>
        public decimal NilRatedAmount { get; set; }
        [DefaultValue(0)]
        public decimal ExemptedAmount { get; set; }
        [DefaultValue(0)]
        public decimal NonGstAmount { get; set; }
        public string GSTR1Type { get; set; }
        /// <summary>
        /// This value is long here, while NilRatedInvoices holds it as int, so copying it across
        /// widens it implicitly without a cast.
        /// </summary>
        public long TaxClassificationId { get; set; }
    }
}
