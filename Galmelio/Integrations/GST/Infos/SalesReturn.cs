/*
 * Reads sales-return rows from the vw_galmeliotransact_salesreturn view, one object per row.
 * GetQuery selects the view without joins, filters or grouping. Eleven view fields are listed in
 * Property. The other properties, such as credit note, state, organization name and value fields,
 * have no entry and stay at their defaults until they are assigned.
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
    /// Reads vw_galmeliotransact_salesreturn. "new" on Property hides any Property enum inherited
    /// from BaseInfo.
    /// </summary>
    public class SalesReturn : BaseInfo, IInfo
    {
        /// <summary>
        /// The eleven entries here are the only view-bound fields. TaxableValue, TotalAmount and
        /// the state ids are not among them.
        /// </summary>
        public new enum Property
        {

            [Source("vw_galmeliotransact_salesreturn")]
            InvoiceId,
            [Source("vw_galmeliotransact_salesreturn")]
            InvoiceTypeId,
            [Source("vw_galmeliotransact_salesreturn")]
            FromGSTNo,
            [Source("vw_galmeliotransact_salesreturn")]
            InvoiceDate,
            [Source("vw_galmeliotransact_salesreturn")]
            InvoiceNo,
            [Source("vw_galmeliotransact_salesreturn")]
            TaxClassificationId,
            [Source("vw_galmeliotransact_salesreturn")]
            Rate,
            [Source("vw_galmeliotransact_salesreturn")]
            POS,
            [Source("vw_galmeliotransact_salesreturn")]
            ReverseCharge,
            [Source("vw_galmeliotransact_salesreturn")]
            TaxAmount,
            [Source("vw_galmeliotransact_salesreturn")]
            ReturnDate
        }


        /// <summary>
        /// Only the properties listed in Property carry a view source; credit note, state and name
        /// fields are filled elsewhere.
        /// </summary>
        public int TaxClassificationId { get; set; }
        public string GSTR1Type { get; set; }
        public DateTime CreditNoteDate { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime ReturnDate { get; set; }
        public string OrganizationName { get; set; }
        public string ToStateName { get; set; }
        public string FromStateName { get; set; }
        public decimal Rate { get; set; }
        public string InvoiceTypeName { get; set; }
        public string InvoiceNo { get; set; }
        public string CreditNoteNo { get; set; }
        public long InvoiceId { get; set; }
        public decimal TaxableValue { get; set; }
        /// <summary>
        /// Newtonsoft writes TotalAmount under the JSON key "invoicevalue" and reads that key back
        /// into it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("invoicevalue")]
        public decimal TotalAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public string ToGSTNo { get; set; }
        public string FromGSTNo { get; set; }
        public string POS { get; set; }
        /// <summary>
        /// The state ids have no Property entry, so they are 0 unless set after the read.
        /// </summary>
        public long FromStateId { get; set; }
        public long ToStateId { get; set; }
        public string ReverseCharge { get; set; }
        /// <summary>
        /// Lower-case invoicetypeid has no enum entry of its own.
        /// </summary>
        public int invoicetypeid { get; set; }

        public string __TableName { get { return ""; } }

        /// <summary>
        /// Returns an empty list, so no default ordering is added.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList();
        }
        public override Select GetQuery()
        {
            // Returns the view itself as the whole query, with no conditions.
            return new Select("vw_galmeliotransact_salesreturn");
        }
    }
}
