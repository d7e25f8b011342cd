/*
 * Holds one item's entry in a plan, with its points and the plan, offer and item names that joins
 * pull in. GetQuery starts from the plan-items table and joins items, plans and offers.
 * GetDefaultSort orders results by plan name. toConvertItemInfo copies the entry into an inventory
 * Item that carries plan fields.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;

using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Offers.Infos
{
    [Serializable]
    public class PlanItem : BaseInfo, IInfo
    {
        public enum Property
        {
             PlanItemId,
	    PlanId,
	    ItemId,
            ItemName,
            OfferId,
            StatusId,
            SKU,
            PlanName,
        EligibleQuantity
        }

        public long ItemId {get;set;}
    
	    public string ItemName
        {get;set;}

        public string SKU
        {get;set;}
    
	    public long PlanItemId
        {get;set;}
    
	    /// <summary>
	    /// Points for this item within this plan, read from the plan-items row.
	    /// </summary>
	    public decimal Points
        {get;set;}
    
	    public long PlanId
        {get;set;}

        public string PlanName
        { get; set; }

        public string OfferName
        { get; set; }

        /// <summary>
        /// Filled from galmeliotransact_plans.offerid, so it always matches the offer of the plan
        /// the item belongs to.
        /// </summary>
        public long OfferId
        { get; set; }

        /// <summary>
        /// Selected from galmeliotransact_offers.eligiblequantity, so every item of the same offer
        /// reads the same value.
        /// </summary>
        public decimal EligibleQuantity
        { get; set; }

        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_PlanItemsInfo";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(Property.PlanName.ToString()));
            return sort;
        }

        /// <summary>
        /// Copies ids, names, points, status and tenant from info into a new inventory Item.
        /// EligibleQuantity is not copied. A null info throws NullReferenceException.
        /// </summary>
        public Galmelio.Transact.Inventory.Infos.Item toConvertItemInfo(PlanItem info)
        {
            Galmelio.Transact.Inventory.Infos.Item itm = new Galmelio.Transact.Inventory.Infos.Item()
            {
                ItemId = info.ItemId,
                ItemName=info.ItemName,
                SKU = info.SKU,
                StatusId = info.StatusId,
                TenantId = info.TenantId,
                PlanItemId = info.PlanItemId,
                PlanId = info.PlanId,
                Points = info.Points,
                PlanName = info.PlanName,
                OfferName = info.OfferName,
                OfferId = info.OfferId
            };
            return itm;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
           

            // Uses inner joins only, so a plan item appears only when its item, plan and offer all
            // exist.
            string[] columns = { "galmeliotransact_planitems.planitemid","galmeliotransact_planitems.planid",
                                 "galmeliotransact_planitems.itemid","galmeliotransact_planitems.points",
                                    "galmeliotransact_planitems.statusid"
                                ,"galmeliotransact_plans.planname","galmeliotransact_items.itemname"
                                ,"galmeliotransact_offers.itemwisepoints"
            ,"galmeliotransact_plans.offerid"
            ,"galmeliotransact_plans.versionguid"
            ,"galmeliotransact_items.sku","galmeliotransact_offers.offername","galmeliotransact_offers.eligiblequantity"

            };

            return new Select("galmeliotransact_planitems")
            .Columns(columns)
            .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_planitems.itemid", "galmeliotransact_items.itemid"))
            .InnerJoin("galmeliotransact_plans", Exp.EqColumns("galmeliotransact_planitems.planid", "galmeliotransact_plans.planid"))
            .InnerJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_plans.offerid", "galmeliotransact_offers.offerid"));
        }
    }

}
