/*
 * CancelResultSet holds an untyped error and a response id. Result holds bill numbers, dates, a
 * cancel date, validity and an error, all as strings, so dates are stored exactly as received.
 */
namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    public partial class CancelResultSet
    {
        public object error { get; set; }
        public string responseId { get; set; }
    }

    public class Result
    {
        public string ewbNo { get; set; }
        public string ewbDate { get; set; }
        public string cancelDate { get; set; }
        public string error { get; set; }
        public string ewayBillNo { get; set; }
        public string ewayBillDate { get; set; }
        public string validUpto { get; set; }
    }


}
