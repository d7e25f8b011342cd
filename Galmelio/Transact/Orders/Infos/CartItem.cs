using System.Runtime.Serialization;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// Shopping-cart or wish-list entry per contact, stored in GalmelioTransact_CartItems.
    /// </summary>
    [DataContract]
    public class CartItem : Unibase.Platform.Data.BaseInfo, IInfo
    {
        public enum Property
        {
            CartItemId,
            ContactId,
            ItemId,
            LobId,
            CONTACTID, // OrderManager
            LOBID, // OrderManager
            ITEMID // OrderManager
        }

        [DataMember]
        public long CartItemId { get; set; }

        [DataMember]
        public long ItemId { get; set; }

        [DataMember]
        public long ContactId { get; set; }

        [DataMember]
        public decimal Quantity { get; set; }

        [DataMember]
        public decimal UnitPrice { get; set; }

        [DataMember]
        public long LobId { get; set; }

        [DataMember]
        public long ProductId { get; set; }

        [DataMember]
        public decimal Packs { get; set; }

        [DataMember]
        public decimal Pieces { get; set; }

        /// <summary>
        /// The same record serves both cart and wish list, so queries for one must filter on
        /// IsWishList.
        /// </summary>
        [DataMember]
        public bool IsWishList { get; set; }

        [DataMember]
        public decimal DiscountValue { get; set; }

        [DataMember]
        public decimal DiscountPercent { get; set; }

        public string __TableName => "GalmelioTransact_CartItems";

        /// <summary>
        /// Gets the default sort order, which is by CartItemId ascending.
        /// </summary>
        /// <returns>
        /// SortList Instance
        /// </returns>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();

            sortList.Add(new Sort("CartItemId", SortOrder.Ascending));

            return sortList;
        }

        /// <summary>
        /// Gets a new SqlBuilder Select instance for this type of info, with the columns populated, and the table.
        /// </summary>
        /// <returns>
        /// SqlBuilder Select Instance
        /// </returns>
        public override Select GetQuery()
        {
            // Table name is written in lower case here instead of using __TableName, so renaming
            // the table means editing both places.
            return new Select("galmeliotransact_cartitems")
                .AllColumns();            
        }
    }
}
