/*
 * Describes one invoice row as listed for a GSTR1 section. It gives the invoice number and date,
 * the parties' GST numbers, states and state ids, the rate, and the taxable, IGST, CGST, SGST, tax
 * and total amounts. It does not derive from BaseRequest, unlike the request types around it.
 */
using System;
using Unibase.Platform.Data;

namespace Integrations.GST.Requests
{
    [Serializable]
    public class GSTR1Invoices 
    {
        public int TaxClassificationId { get; set; }
        /// <summary>
        /// InvoiceDate is a string, so it sorts and compares as text unless parsed first.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string OrganizationName { get; set; }
        public string InvoiceTypeName { get; set; }
        public string InvoiceNo { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal IGST { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        public string FromStateName { get; set; }
        public string ToStateName { get; set; }
        public decimal Rate { get; set; }
        public long InvoiceId { get; set; }
        public int FromStateId { get; set; }
        public string POS { get; set; }
        public int ToStateId { get; set; }
        public string InvoiceType { get; set; }
        public string ReverseCharge { get; set; }
        public string SupplyType { get; set; }
        public string ModeOfSupply { get; set; }
        /// <summary>
        /// The nil-rated, exempted and non-GST amounts are strings, unlike the decimal amounts
        /// above, and must be parsed before any arithmetic.
        /// </summary>
        public string NilRatedAmount { get; set; }
        public string ExemptedAmount { get; set; }
        public string NonGstAmount { get; set; }
        public string GSTR1Type { get; set; }
}
}
