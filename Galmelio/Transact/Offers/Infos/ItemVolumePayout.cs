/*
 * Describes an item handed out at one plan volume of an offer, together with that item's catalogue
 * details. GetQuery starts from the payout table and inner-joins items, plan volumes and plans, so
 * each row also carries the item's name, SKU, pack size, pack count, image and sales price, the
 * plan of the volume and the offer of that plan. __TableName names a view instead, and
 * GetDefaultSort orders rows by payout id ascending.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Infos
{
    [Serializable]
    public class ItemVolumePayout : BaseInfo, IInfo
    {
        #region members

        #region property enumeration

        /// <summary>
        /// Holds a subset of the properties; ItemName, IsFoC, PackSize, PackCount and the Ref
        /// fields have no member here, so they cannot be referred to through this enum.
        /// </summary>
        public enum Property
        {
            ItemVolumePayoutId = 0,
            PlanId,
            ItemId,
            PlanVolumeId,
            OfferId,
            SKU,
            Discount,
            Recur,
            Description,
            InclusiveQuantity,
            Quantity,
            SalesPrice,
            ImageUrl
        }
        #endregion

        public long ItemVolumePayoutId { get; set; }
        public long PlanVolumeId { get; set; }
        /// <summary>
        /// Not stored on the payout row: GetQuery reads it from the plan that owns the plan volume.
        /// </summary>
        public long OfferId { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public decimal Quantity { get; set; }
        public decimal Discount { get; set; }
        public decimal InclusiveQuantity { get; set; }
        public string Description { get; set; }
        public decimal Recur { get; set; }
        public bool IsFoC { get; set; }
        public string RefItemIds { get; set; }
        public string RefOrderItemIds { get; set; }
        public string RefItemSKUs { get; set; }
        /// <summary>
        /// Filled from galmeliotransact_items.salesprice, the item's own price, not from a price on
        /// the payout row.
        /// </summary>
        public long SalesPrice { get; set; }
        public string ImageUrl { get; set; }
        public decimal PackSize { get; set; }
        public decimal PackCount { get; set; }

        #endregion

        #region __Info Implementation

        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_ItemVolumePayoutInfo";

            }
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sortList = new Unibase.Data.Sorting.SortList();
            sortList.Add(new Unibase.Data.Sorting.Sort(Property.ItemVolumePayoutId.ToString(), SortOrder.Asc));
            return sortList;
        }
        #endregion

        #region implementation methods and properties
        public override Select GetQuery()
        {
            string[] selCols = new string[] {
                "galmeliotransact_itemvolumepayouts.itemvolumepayoutid",
                "galmeliotransact_itemvolumepayouts.planvolumeid",
                "galmeliotransact_itemvolumepayouts.itemid",
                 "galmeliotransact_items.itemname",
                   "galmeliotransact_items.sku",
                   "galmeliotransact_items.packsize",
                   "galmeliotransact_items.packcount",
                   "galmeliotransact_items.imageurl",
                   "galmeliotransact_items.salesprice",
                "galmeliotransact_itemvolumepayouts.quantity",
                    "galmeliotransact_itemvolumepayouts.discount",
                    "galmeliotransact_itemvolumepayouts.inclusivequantity",
                    "galmeliotransact_itemvolumepayouts.description",
                    "galmeliotransact_itemvolumepayouts.recur",
                    "galmeliotransact_plans.offerid",
                    "galmeliotransact_planvolumes.planid",
                    "galmeliotransact_itemvolumepayouts.isfoc"
            };
            // All three joins are inner, so a payout whose item, plan volume or plan row is
            // missing drops out of the result instead of coming back with empty item or plan
            // fields. The chain payout to plan volume to plan is what supplies planid and offerid.
            Select select = new Select("galmeliotransact_itemvolumepayouts")
                .Columns(selCols)
                .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_itemvolumepayouts.itemid", "galmeliotransact_items.itemid"))
                .InnerJoin("galmeliotransact_planvolumes", Exp.EqColumns("galmeliotransact_itemvolumepayouts.planvolumeid", "galmeliotransact_planvolumes.planvolumeid"))
                .InnerJoin("galmeliotransact_plans", Exp.EqColumns("galmeliotransact_planvolumes.planid", "galmeliotransact_plans.planid"));


            return select;
        }
        #endregion
    }
}
