/*
 * Maps rows of the database view vw_galmeliotransact_gstcrdrnotedetails onto the invoice
 * properties below. GetQuery passes only the view name and adds no columns, joins, filter or
 * grouping, so the view defines which credit and debit note rows appear and what they hold.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class CrDrNotesRegisteredUnregistered : BaseInfo, IInfo
    {
        /// <summary>
        /// Lists twenty-five field names, and only nine of them have a property declared in this
        /// class.
        /// </summary>
        public enum Property
        {
            ReturnDate,
            ApplicableofTaxRate,
            ReceiverName,
            FromStateName,
            PlaceOfSupply,
            InvoiceTypeId,
            InvoiceNo,
            SalesReturnNumber,
            Type,
            InvoiceType,
            TaxableValue,
            TaxAmount,
            GSTIn,
            FromGSTNo,
            ReverseCharge,
            CessAmount,
            EcommerceGSTIn,
            InvoiceTypeName,
            InvoiceValue,
            InvoiceId,
            TaxClassificationId,
            InvoiceFromDate,
            InvoiceToDate,
            InvoiceDate,
            TotalAmount
        }

        public string FromGSTNo { get; set; }
        public int TaxClassificationId { get; set; }
        public string InvoiceNo { get; set; }
        public string PlaceOfSupply { get; set; }
        public long InvoiceId { get; set; }
        public int InvoiceTypeId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxableValue { get; set; }


        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Returns a Select over the view alone, built anew on each call.
        /// </summary>
        public override Select GetQuery()
        {
            return new Select("vw_galmeliotransact_gstcrdrnotedetails");
        }
    }
}
