/*
 * Carries search, paging and pricing parameters for items in an order context as a data-contract
 * request: the contact, address, branch, warehouse and LobId, the item filters by text, ids, group
 * and tags, and switches for offer, composite, piece and points pricing. It holds no logic, and
 * each field keeps the value the sender set.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Runtime.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Requests
{
    [DataContract]
    public class OrderVariants : BaseRequest
    {
        [DataMember]
        public long PriceCodeId { get; set; }
        [DataMember]
        public long ContactId { get; set; }
        [DataMember]
        public long ShippingAddressId { get; set; }
        [DataMember]
        public long BranchId { get; set; }
        [DataMember]
        public long WareHouseId { get; set; }
        [DataMember]
        public long LobId { get; set; }
        [DataMember]
        public OrderType OrderType { get; set; }
        [DataMember]
        public bool OfferOnly { get; set; }
        [DataMember]
        public bool IsExcise { get; set; }

        [DataMember]
        public string SearchTerm { get; set; }

        /// <summary>
        /// Page and Rows are ints with no range check and default to 0.
        /// </summary>
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public int Rows { get; set; }

        /// <summary>
        /// ItemId is a string here, unlike the long ItemId on OrderItem, and ItemIds below is a
        /// long array; both can be sent together.
        /// </summary>
        [DataMember]
        public string ItemId { get; set; }

        [DataMember]
        public bool IsCompositePrice { get; set; }

        [DataMember]
        public bool IsCompositePiecePrice { get; set; }
        [DataMember]
        public bool IsPiecePrice { get; set; }
        [DataMember]
        public long CountryId { get; set; }
        [DataMember]
        public long ItemGroupId { get; set; }
        [DataMember]
        public string Tags { get; set; }
        /// <summary>
        /// authToken and term keep their lowercase names in serialized form, and term sits beside
        /// SearchTerm with no link between them.
        /// </summary>
        [DataMember]
        public string authToken { get; set; }
        [DataMember]
        public string term { get; set; }

        [DataMember]
        public bool IsPoints { get; set; }

        [DataMember]
        public bool IsEligibleItemsOnly { get; set; }

        [DataMember]
        public decimal Points { get; set; }

        [DataMember]
        public long ProductId { get; set; }

        [DataMember]
        public string AddedCartItemIds { get; set; }
        [DataMember]
        public bool IsFocItem { get; set; }
        [DataMember]
        public long[] ItemIds { get; set; }

        /// <summary>
        /// ApplyDate reads as DateTime.MinValue and ConversionRate as 0 when unset.
        /// </summary>
        [DataMember]
        public DateTime ApplyDate { get; set; }
        [DataMember]
        public decimal ConversionRate { get; set; }

        [DataMember]
        public long OrderId { get; set; }
    }
}
