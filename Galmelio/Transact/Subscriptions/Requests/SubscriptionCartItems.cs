/*
 * Request carrying one subscription cart line: the cart item and item ids, a registration mail and
 * token, and the IsMail flag.
 */
using Unibase.Data.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Requests
{
    public class SubscriptionCartItems : BaseRequest
    {
        public long CartItemId { get; set; }
        public string RegisterMail { get; set; }
        public string RegisterToken { get; set; }
        public long ItemId { get; set; }
        public bool IsMail { get; set; }
    }
}
