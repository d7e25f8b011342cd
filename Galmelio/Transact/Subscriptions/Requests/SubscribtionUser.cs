using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Requests
{
    /// <summary>
    /// A subscriber's sign-up as the subscription pages post it: contact, organisation, plan, tenure,
    /// order and tax number, the request side of the SubscriptionsUser info.
    /// </summary>
    public class SubscribtionUser : BaseRequest
    {
        public long SubscriptionsUserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string ContactNumber { get; set; }
        public string Organigationname { get; set; }
        public long PlanId { get; set; }
        public int TenureId { get; set; }
        public string OrderObject { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public decimal TotalAmount { get; set; }
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string GSTNO { get; set; }
        public int TenurePeriod { get; set; }
        public int SubscriptionUserCount { get; set; }
        public long TenantId { get; set; }
    }
}
