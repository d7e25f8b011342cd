/*
 * Reads add-on rows from galmeliotransact_subscriptionaddonsitems joined to
 * galmeliotransact_items. Each result gives an add-on's name, quantity, setup fee, price and
 * one-time or recurring flags, along with the joined item's name and SKU. GetQuery builds the
 * select, and GetDefaultSort orders results by SubscriptionAddonItem ascending.
 */
using System;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Requests;

namespace Galmelio.Transact.Inventory.Infos
{
    public class AddonsItems : BaseInfo, IInfo
    {
        public long SubscriptionAddonsItemId { get; set; }
        public long ItemId { get; set; }
        public long SubscriptionAddonItem { get; set; }
        public string SubscriptionAddonsItemName { get; set; }
        public long SubscriptionAddonsQuantity { get; set; }
        public decimal SetupFee { get; set; }
        public int Tenure { get; set; }
        public decimal Price { get; set; }
        public int OneTime { get; set; }
        public int Recurring { get; set; }
        public string ItemName { get; set; }
        public long AddonItemId { get; set; }
        public string Sku { get; set; }
        public bool IsFocAvailable { get; set; }
        public bool IsOfferAvailable { get; set; }
        public int TenurePeriod { get; set; }
        public decimal SalesPrice { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_subscriptionaddonsitems"; }
        }

        public SortList GetDefaultSort()
        {
            var list = new SortList();
            // Sorts by the property name SubscriptionAddonItem, which holds the id of the item the
            // add-on points to.
            list.Add(new Sort("SubscriptionAddonItem", SortOrder.Ascending));
            return list;
        }

        public override Select GetQuery()
        {
            // addonitem.itemid is aliased to addonitemid because item.itemid is also selected;
            // without the alias both columns would be named itemid.
            var columns = new[]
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
                "item.sku"
            };

            // The inner join matches item.itemid to addonitem.subscriptionaddonitem. As a result,
            // ItemId, ItemName and Sku describe the item an add-on points to, and add-on rows with
            // no matching item are left out.
            var query = new Select("galmeliotransact_subscriptionaddonsitems addonitem")
                        .Columns(columns)
                        .InnerJoin("galmeliotransact_items item", Exp.EqColumns("item.itemid", "addonitem.subscriptionaddonitem"));
            return query;
        }

        #region Property Enum



        /// <summary>
        /// SubscriptionAddonItem and AddonItemId are separate members because one holds the joined
        /// item's id and the other holds the add-on row's own itemid column.
        /// </summary>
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
            Sku
        }
        #endregion
    }
}
