/*
 * Maps rows of the database view vw_bizgzetransact_b2cs onto the properties below. GetQuery names
 * the view and adds no columns, joins, filter or grouping of its own, so what each row contains is
 * decided by the view definition.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;


namespace Galmelio.Integrations.GST.Infos
{
    public class B2CSInvoices : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceId,
            InvoiceTypeId,
            FromGSTNo,
            InvoiceDate,
            InvoiceNo,
            TaxClassificationId,
            Rate,
            POS,
            GSTR1Type,
            ToGSTNo,
            SupplyType,
        }

        public string GSTR1Type { get; set; }
        public string Flag { get; set; }
        public int TaxClassificationId { get; set; }
        public string POS { get; set; }
        public string SupplyType { get; set; }
        public string ModeOfSupply { get; set; }
        public decimal Rate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal TaxAmount { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        public string Type { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal IGST { get; set; }
        public string CessAmount { get; set; }
        public string ApplicableofTaxRate { get; set; }
        public DateTime InvoiceDate { get; set; }
        public long InvoiceId { get; set; }
        public string InvoiceNo { get; set; }

        public string __TableName { get { return "";  } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Builds a fresh Select over that single view on each call. The view name uses a different
        /// prefix from the galmeliotransact_ names elsewhere, so it must be kept exactly as
        /// written.
        /// </summary>
        public override Select GetQuery()
        {
            return new Select("vw_bizgzetransact_b2cs");
        }
    }
}
