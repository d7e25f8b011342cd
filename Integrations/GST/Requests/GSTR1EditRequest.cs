/*
 * Defines two data shapes for GSTR-1 work. GSTR1EditRequest is a serializable BaseRequest that
 * carries the return period, portal and integrator IDs, an OTP, client credential strings, a GST
 * number, the selected tax classification data, and two separate date ranges. GSTR1InvoicesRequest
 * is a flat row for one invoice, holding party GST numbers, states, tax amounts and supply
 * details.
 */
using System;
using System.Collections.Generic;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Integrations.GST.Requests
{
    [Serializable]
    public class GSTR1EditRequest : BaseRequest
    {
        public List<TaxclassandInvoiceData> TaxClassificationData { get; set; }
        public long PortalId { get; set; }
        public string RtPeriod { get; set; }
        public string otp { get; set; }
        public long GSTIntegratorId { get; set; }
        /// <summary>
        /// The sales-return range is held apart from FromDate and ToDate, so the two ranges can
        /// differ within one request.
        /// </summary>
        public DateTime SalesReturnFromDate { get; set; }
        public DateTime SalesReturnToDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string GstNo { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// Unlike the edit request, this class does not derive from BaseRequest. It describes one
    /// invoice row and is used as plain data.
    /// </summary>
    [Serializable]
    public class GSTR1InvoicesRequest
    {
        public int TaxClassificationId { get; set; }
        /// <summary>
        /// InvoiceDate is held as a string, not a DateTime, so any date format is whatever the
        /// setter supplies.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string OrganizationName { get; set; }
        public string InvoiceTypeName { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// TaxableValue, the three tax components, TaxAmount and TotalAmount are independent
        /// fields. Nothing here computes one from the others.
        /// </summary>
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
        /// above.
        /// </summary>
        public string NilRatedAmount { get; set; }
        public string ExemptedAmount { get; set; }
        public string NonGstAmount { get; set; }
        public string GSTR1Type { get; set; }
    }
}
