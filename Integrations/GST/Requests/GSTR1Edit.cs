/*
 * Carries a request to edit GSTR1 data. It has the portal id, client id and secret, OTP, return
 * period and integrator id. It holds two separate date ranges, one for sales returns and one for
 * invoices. Per-classification selections use this namespace's TaxclassandInvoiceData, which lacks
 * the selected-invoices flag, supply types and places of supply found in the Galmelio type of the
 * same name.
 */
using System;
using Unibase.Platform.Data;
using System.Collections.Generic;

namespace Integrations.GST.Requests
{
    [Serializable]
    public class GSTR1Edit : BaseRequest
    {
        public List<TaxclassandInvoiceData> TaxClassificationData { get; set; }
        public long PortalId { get; set; }
        public string RtPeriod { get; set; }
        public string otp { get; set; }
        public long GSTIntegratorId { get; set; }

        /// <summary>
        /// The sales-return range is kept apart from FromDate and ToDate, so returns can be
        /// selected over different dates than invoices.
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
    /// Rates here are decimals, while the type of the same name in the Galmelio namespace holds
    /// them as strings. The two are separate types and cannot be swapped.
    /// </summary>
    public class TaxclassandInvoiceData
    {
        public int TaxclassificationId { get; set; }
        public List<long> InvoiceId { get; set; }
        public DeleteRecords DeleteInvoices { get; set; }
        public List<decimal> Rates { get; set; }
        public List<string> HSNCodes { get; set; }
        public int InvoiceTypeId { get; set; }
        public long InventoryType { get; set; }
    }
    public class DeleteRecords
    {
        /// <summary>
        /// There is no initializer here, so DeletedInvoiceIds is null until set. The Galmelio
        /// DeleteRecords starts it as an empty list.
        /// </summary>
        public List<long> DeletedInvoiceIds { get; set; }
        public bool DeletedNilRate { get; set; }
        public List<decimal> DeletedRates { get; set; }
        public bool DeletedHSNSummary { get; set; }
        /// <summary>
        /// This class has the same members as the Galmelio DeleteRecords but is a distinct type, so
        /// the two cannot be assigned to each other.
        /// </summary>
        public bool IsDeleteAll { get; set; }
    }
}
