/*
 * Holds one coupon offer row as plain settable properties: the offer, plan and item it belongs to,
 * its expiry, base value, incentive and discount, and the contact tags it targets. It defines no
 * table or query of its own, so whatever fills it decides which properties are set. Randomvalues
 * carries a list of Randomvalue entries, each pairing a PlanVolumeId with a value and a
 * percentage.
 */
using System;
using System.Collections.Generic;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Infos
{
    public class CouponOffer : BaseInfo
    {
        public long OfferId { get; set; }
        public string OfferName { get; set; }
        public long PlanId { get; set; }
        public string PlanName { get; set; }
        public string tenuretypename { get; set; }
        public long ItemId { get; set; }
        public int ExpireDays { get; set; }
        public DateTime ExpireDate { get; set; }
        public decimal Basevalue { get; set; }
        public decimal SpecialIncentive { get; set; }
        public decimal Discount { get; set; }
        public long OfferContactId { get; set; }
        public long PlanVolumeId { get; set; }

        public string ContactGroup { get; set; }
        public string DiscountContactTags { get; set; }
        public string SPDiscountContactTags { get; set; }

        public long IncludedTags { get; set; }
        /// <summary>
        /// There is no initializer, so this stays null until a caller assigns a list.
        /// </summary>
        public List<Randomvalue> Randomvalues { get; set; }
        public decimal Points { get; set; }

        /// <summary>
        /// Members count up from 0 in declaration order, so inserting one in the middle shifts the
        /// numbers of every member after it.
        /// </summary>
        public enum Property
        {
            OfferId = 0,
            OfferName,
            PlanName,
            ItemId,
            Basevalue,
            Discount,
            OfferContactid,
            SpecialIncentive,
            PlanVolumeId,
            ExpireDays,
            tenuretypename,
            DiscountContactTags,
            SPDiscountContactTags


        }
    }
    public class Randomvalue
    {
        public long PlanVolumeId { get; set; }
        public decimal Value { get; set; }
        public decimal Percentage { get; set; }
    }
}
