/*
 * Payload for cancelling an e-way bill: reason code, remark and bill number.
 */
namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    public class CancelEwayBill
    {
        public int cancelRsnCode { get; set; }
        public string cancelRmrk { get; set; }
        public long ewbNo { get; set; }
    }
}
