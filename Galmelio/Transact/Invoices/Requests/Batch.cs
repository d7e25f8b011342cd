/*
 * Carries a batch's identity, number, item, packing and expiry dates, vendor and MRP as a
 * serializable request.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    [Serializable]
    public class Batch : BaseRequest
    {
        public long BatchId { get; set; }
        public string BatchNo { get; set; }
        public long ItemId { get; set; }
        public DateTime PackedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public long VendorId { get; set; }
        public long MrpId { get; set; }
    }
}
