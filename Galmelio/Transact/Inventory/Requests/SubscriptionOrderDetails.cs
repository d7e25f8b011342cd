/*
 * Carries a subscription order's values as a request, matching field for field the info and entity
 * classes of the same name. SubscriptionOrderId is the key that the entity names __Id.
 */
using Unibase.Data;
using Unibase.Platform;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Transact.Inventory.Requests
{
    public class SubscriptionOrderDetails : BaseRequest
    {
        public long SubscriptionOrderId { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public long BizOrderId { get; set; }
    }
}
