namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Result block of an IRN reply: the registration number, acknowledgement, signed documents
    /// and, when generated with the invoice, the e-way bill number and its dates.
    /// </summary>
    public class result
    {
        public string Irn { get; set; }
        public long AckNo { get; set; }
        public string AckDt { get; set; }
        public string SignedInvoice { get; set; }
        public string SignedQRCode { get; set; }
        public string Status { get; set; }
        public string CancelDate { get; set; }
        public long EwbNo { get; set; }
        public string EwbDt { get; set; }
        public string EwbValidTill { get; set; }
    }
}
