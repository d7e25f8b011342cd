/*
 * Describes one subscription add-on row together with the catalogue item it points at. __TableName
 * names the add-on table, GetDefaultSort orders rows by SubscriptionAddonItem, and GetQuery builds
 * the select that returns the add-on's quantity and pricing alongside the item's name, SKU,
 * description, image and template. Several properties, such as Tenure, TenurePeriod, SalesPrice,
 * IsFocAvailable and IsOfferAvailable, get no column from that select.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class AddonsItems : BaseInfo, IInfo
    {
        #region Properties
        public long SubscriptionAddonsItemId { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Holds the item id that the add-on row points at. GetQuery joins items on this value, so
        /// within one result row it equals ItemId.
        /// </summary>
        public long SubscriptionAddonItem { get; set; }
        public string SubscriptionAddonsItemName { get; set; }
        public long SubscriptionAddonsQuantity { get; set; }
        public decimal SetupFee { get; set; }
        public int Tenure { get; set; }
        public decimal Price { get; set; }
        public int OneTime { get; set; }
        public int Recurring { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// Filled from the add-on row's own itemid. GetQuery aliases that column addonitemid so it
        /// does not clash with item.itemid, which feeds ItemId.
        /// </summary>
        public long AddonItemId { get; set; }
        public string Sku { get; set; }
        public bool IsFocAvailable { get; set; }
        public bool IsOfferAvailable { get; set; }
        public int TenurePeriod { get; set; }
        public decimal SalesPrice { get; set; }
        public string Description { get; set; }
        public string Template { get; set; }
        public string AddonImage { get; set; }
        #endregion

        #region IInfo Members
        public enum Property
        {
            SubscriptionAddonsItemId,
            ItemId,
            SubscriptionAddonsItemName,
            SubscriptionAddonsQuantity,
            SetupFee,
            Price,
            OneTime,
            Recurring,
            ItemName,
            SubscriptionAddonItem,
            AddonItemId,
            Sku,
            AddonImage,
            Template, ParentItemId // the item an add-on belongs to (the subscription files)
        }
        public string __TableName
        {
            get { return "galmeliotransact_subscriptionaddonsitems"; }
        }
        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the referenced item id with no explicit order, so add-ons of the same item
            // end up next to each other.
            list.Add(new Sort("SubscriptionAddonItem"));
            return list;
        }

        /// <summary>
        /// Reads the add-on table under the alias addonitem and inner-joins items on item.itemid =
        /// addonitem.subscriptionaddonitem. An add-on whose subscriptionaddonitem matches no item
        /// is left out of the result, and no filter is added here.
        /// </summary>
        public override Select GetQuery()
        {
            string[] columns = new string[]
            {
                "item.itemid",
                "item.itemname",
                "addonitem.subscriptionaddonsitemname",
                "addonitem.subscriptionaddonsquantity",
                "addonitem.setupfee",
                "addonitem.price",
                "addonitem.onetime",
                "addonitem.recurring",
                "addonitem.subscriptionaddonitem",
                "addonitem.itemid as addonitemid",
                "item.sku",
                "item.description",
                "item.addonimage",
                "item.template",

            };
            return new Select("galmeliotransact_subscriptionaddonsitems addonitem")
                .Columns(columns)
                .InnerJoin("galmeliotransact_items item",
                   Exp.EqColumns("item.itemid", "addonitem.subscriptionaddonitem"));
        }
        #endregion

    }
}
