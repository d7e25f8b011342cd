/*
 * Carries one purchase indent line as a data-contract request: the item by SKU, id and name, the
 * quantity Qty, a ContactId, and the ids of the indent and of its line. It holds no logic.
 */
using System.Runtime.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Requests
{
    [DataContract]
    public class PurchaseIndentRFQ : BaseRequest
    {
        [DataMember]
        public string SKU { get; set; }
        [DataMember]
        public long ItemId { get; set; }
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public decimal Qty { get; set; }
        [DataMember]
        public long ContactId { get; set; }
        [DataMember]
        public long PurchaseIndentItemId { get; set; }
        [DataMember]
        public long PurchaseIndentId { get; set; }
    }
}
