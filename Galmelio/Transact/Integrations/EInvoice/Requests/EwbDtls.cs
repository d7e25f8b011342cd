namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// E-way bill block sent with the IRN: transporter, distance, pins, vehicle and transport document.
    /// </summary>
    public class EwbDtls
    {
        public string Transname { get; set; }
        public long Distance { get; set; }
        public long ApproxDistance { get; set; }
        public long FromPinCode { get; set; }
        public long ToPinCode { get; set; }
        public string Vehtype { get; set; }
        public string Vehno { get; set; }
        public string TransdocDt { get; set; }
        public string Transdocno { get; set; }
        public string TransporterGstIn { get; set; }
        public string TransMode { get; set; }
    }
}
