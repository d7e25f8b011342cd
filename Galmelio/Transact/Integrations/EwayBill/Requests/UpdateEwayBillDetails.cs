namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    /// <summary>
    /// Request body for changing the vehicle of an e-way bill: the bill number, the new vehicle and
    /// transport document, the reason, and the place and state it starts from.
    /// </summary>
    public class UpdateEwayBillDetails
    {
        public string EwbNo { get; set; }
        public string VehicleNo { get; set; }
        public string FromPlace { get; set; }
        public int FromState { get; set; }
        public string ReasonCode { get; set; }
        public string ReasonRem { get; set; }
        public string TransDocNo { get; set; }
        public string TransDocDate { get; set; }
        public string TransMode { get; set; }
    }
}
