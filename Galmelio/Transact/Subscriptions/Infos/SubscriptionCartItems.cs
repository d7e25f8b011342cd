/*
 * Describes a subscription cart line that links an item to a registration mail and token, with an
 * IsMail flag. GetQuery reads all five columns from a single table aliased as cart. Results
 * default to ascending CartItemId.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscriptionCartItems: BaseInfo, IInfo
    {
        #region Properties
        

        public long  CartItemId { get; set; }
        public string  RegisterMail { get; set; }
        public string RegisterToken { get; set; }
        public long  ItemId { get; set; }
        public bool IsMail { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptioncartitems";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Ascending CartItemId puts the lowest id first.
            sortList.Add(new Sort("CartItemId", SortOrder.Ascending));
            return sortList;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Runs a plain single-table select with no joins or filters.
        /// </summary>
        public override Select GetQuery()
        {
            string[] arrColumns = new string[] { "cart.cartitemid", "cart.registermail", "cart.itemid", "cart.registertoken", "cart.ismail" };

            return (new Select("galmeliotransact_subscriptioncartitems cart").Columns(arrColumns));

        }

        /// <summary>
        /// The keys cover CartItemId, RegisterMail, ItemId and RegisterToken as 0 to 3. IsMail has
        /// no key.
        /// </summary>
        public enum Property
        {
            CartItemId = 0,
            RegisterMail = 1,
            ItemId = 2,
            RegisterToken= 3
        }

        #endregion
    }
}
