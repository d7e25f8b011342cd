/*
 * Maps rows of the database view vw_galmeliotransact_b2cl onto the properties below. GetQuery
 * gives only the view name and adds no columns, joins, filter or grouping, so the shape and
 * contents of each row come from the view's own definition.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class B2CLInvoices : BaseInfo, IInfo
    {
        public enum Property
        {
            ModeOfSupply,
            POS,
            InvoiceId,
            InvoiceTypeId,
            FromGSTNo,
            InvoiceDate,
            InvoiceNo,
            TaxClassificationId,
            Rate,
            GSTR1Type,
            ToGSTNo,
            TaxableValue,
            SupplyType,
        }

        public string FromGSTNo { get; set; }
        public string SupplyType { get; set; }
        public string ModeOfSupply { get; set; }
        public int TaxClassificationId { get; set; }
        public string InvoiceNo { get; set; }
        public string POS { get; set; }
        public long InvoiceId { get; set; }
        public int InvoiceTypeId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public decimal TotalAmount { get; set; }
        public string GSTR1Type { get; set; }
        public string ToGSTNo { get; set; }
        public decimal Rate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal IGST { get; set; }

        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Returns a new Select built from the view name alone. Any condition or ordering has to be
        /// added to the returned builder.
        /// </summary>
        public override Select GetQuery()
        {
            return new Select("vw_galmeliotransact_b2cl");
        }
    }
}
