/*
 * Carries one contact's standing in one offer as plain properties: the offer, plan, contact and
 * user ids, earned points, current volume, and the names of the current and next slab. It has no
 * table or query of its own.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Offers.Infos
{
    public class CustomerOfferSummary : BaseInfo
    {
        public long OfferId { get; set; }
        public long PlanId { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public long UserId { get; set; }
        public string OfferName { get; set; }
        public decimal EarnPoints { get; set; }
        public decimal CurrentVolume { get; set; }
        public string NextSlab { get; set; }
        public string SlabName { get; set; }
        public string OfferGroupName { get; set; }
        public string ShortFall { get; set; }
       
    }
}
