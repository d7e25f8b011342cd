/*
 * Carries a request to build or send GSTR1 data. It holds the return period, OTP, integrator id,
 * GST number and a date range. It also holds one TaxclassandInvoiceData per tax classification,
 * naming the invoices, rates, HSN codes, supply types and places of supply chosen. Each selection
 * can carry a DeleteRecords that lists what to remove.
 */
using System;
using Unibase.Platform.Data;
using System.Collections.Generic;

namespace Galmelio.Integrations.GST.Requests
{
    public class GSTR1Data : BaseRequest
    {
        public List<TaxclassandInvoiceData> TaxClassificationData { get; set; }
        public string RtPeriod { get; set; }
        public string Otp { get; set; }
        public long GSTIntegratorId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string GstNo { get; set; }

    }
    public class TaxclassandInvoiceData
    {
        public int TaxclassificationId { get; set; }
        public List<long> InvoiceId { get; set; }
        public DeleteRecords DeleteInvoices { get; set; }
        /// <summary>
        /// Rates are held as strings here. The Integrations.GST.Requests type of the same name
        /// holds decimals.
        /// </summary>
        public List<string> Rates { get; set; }
        public List<string> HSNCodes { get; set; }
        public int InvoiceTypeId { get; set; }
        public long InventoryType { get; set; }
        public bool isSelectedInvoicesChecked { get; set; }
        public List<string> SupplyType { get; set; }
        public List<string> Pos { get; set; }
    }
    public class DeleteRecords
    {
        /// <summary>
        /// Starts as an empty list, so ids can be added without a null check. DeletedRates has no
        /// initializer and stays null until it is set.
        /// </summary>
        public List<long> DeletedInvoiceIds { get; set; } = new List<long>();
        public bool DeletedNilRate { get; set; }
        public List<decimal> DeletedRates { get; set; }
        public bool DeletedHSNSummary { get; set; }
        public bool IsDeleteAll { get; set; }
    }
}
