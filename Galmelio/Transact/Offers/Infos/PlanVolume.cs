/*
 * Holds one volume entry of a plan, with its payout percent and value, linearity values, minimum
 * and maximum payout, and incentive name. GetQuery joins the volume to its plan, the plan's offer,
 * that offer's group and the group's scheme type. GetDefaultSort lists the largest Volume first.
 */
using System;
using System.Collections.Generic;
using Unibase.Data;
using Unibase.Platform.Data;

using Unibase.Data;
using Unibase.Data.Sql;

using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Offers.Infos
{
    [Serializable]
    public class PlanVolume : BaseInfo, IInfo
    {
        /// <summary>
        /// iscalculate is lower-case to match both its property and the selected column name.
        /// </summary>
        public enum Property
        {
        PlanVolumeId,
	    PlanId,
	    OfferId,
	    Volume, StatusId,
        iscalculate
        }

        public long PlanVolumeId
        {get;set;}
    
	    public long PlanId
        {get;set;}
    
        public long OfferId
        { get; set; }
	    public decimal Volume
        {get;set;}
    
	    public long DiscountType
        {get;set;}
    
	    public decimal PayoutPercent
        {get;set;}
    
	    public decimal PayoutValue
        {get;set;}
    
	    public decimal IncludedQuantity
        {get;set;}
    
	    public string Description
        {get;set;}
    
	    /// <summary>
	    /// Read from the opayoutpercent and opayoutvalue columns, which sit beside payoutpercent
	    /// and payoutvalue on the same row.
	    /// </summary>
	    public decimal OPayoutPercent
        {get;set;}
    
	    public decimal OPayoutValue
        {get;set;}
    
	    public decimal LinearityPercent
        {get;set;}
    
	    public decimal LinearityValue
        {get;set;}
    
	    /// <summary>
	    /// MaxPayout and MinPayout are stored values on the row. Nothing in this class applies them
	    /// to PayoutValue.
	    /// </summary>
	    public decimal MaxPayout
        {get;set;}
    
	    public decimal MinPayout
        {get;set;}

        public string PlanName
        { get; set; }
        /// <summary>
        /// GetQuery selects no column for OfferProviderName, ItemVolumePayouts, applyIds or Slab.
        /// ItemVolumePayouts stays null until a caller assigns a list.
        /// </summary>
        public string OfferProviderName
        {
            get;
            set;
        }

        public string OfferName
        { get; set; }
        public List<ItemVolumePayout> ItemVolumePayouts
        {
            get; set;
        }

        public string applyIds
        { get; set; }
        public string Slab { get; set; }
        public string IncentiveName { get; set; }

        /// <summary>
        /// Filled from galmeliotransact_schemetype.schemetypeid, reached through the offer group
        /// rather than the plan.
        /// </summary>
        public int SchemeTypeId { get; set; }
        public string SchemeName { get; set; }

        public bool iscalculate { get; set; }

        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_PlanVolumesInfo";
            }
        }

        /// <summary>
        /// The plan's versionguid is aliased to planversionguid so the volume keeps its own
        /// versionguid column. Description is taken from galmeliotransact_plans, not from the
        /// volume row. With all joins inner, a volume appears only if its plan, offer, offer group
        /// and scheme type exist.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {

            string[] columns = {"galmeliotransact_planvolumes.planvolumeid","galmeliotransact_planvolumes.planid",
            "galmeliotransact_planvolumes.volume","galmeliotransact_planvolumes.discounttype","galmeliotransact_planvolumes.payoutpercent"
            ,"galmeliotransact_planvolumes.payoutvalue",	"galmeliotransact_planvolumes.includedquantity"
            ,"galmeliotransact_planvolumes.opayoutpercent","galmeliotransact_planvolumes.opayoutvalue"
            ,"galmeliotransact_planvolumes.linearitypercent","galmeliotransact_planvolumes.linearityvalue"  
            ,"galmeliotransact_planvolumes.maxpayout"			,"galmeliotransact_planvolumes.minpayout" 
            ,"galmeliotransact_planvolumes.incentivename"
            ,"galmeliotransact_planvolumes.statusid","galmeliotransact_planvolumes.versionguid",
            "galmeliotransact_planvolumes.createddate"
            ,"galmeliotransact_planvolumes.createdby","galmeliotransact_planvolumes.lastupdateddate"
            ,"galmeliotransact_planvolumes.lastupdatedby","galmeliotransact_planvolumes.latid",
            "galmeliotransact_planvolumes.lngid"
            ,"galmeliotransact_planvolumes.sourceid","galmeliotransact_planvolumes.ownerid","galmeliotransact_planvolumes.remoteid"
            ,"galmeliotransact_planvolumes.tenantid","galmeliotransact_plans.offerid","galmeliotransact_offers.offername"
            ,"galmeliotransact_plans.planname","galmeliotransact_plans.versionguid AS planversionguid" 
            ,"galmeliotransact_plans.description"
            ,"galmeliotransact_schemetype.schemename","galmeliotransact_schemetype.schemetypeid"
            ,"galmeliotransact_planvolumes.iscalculate"};

            return new Select("galmeliotransact_planvolumes")
            .Columns(columns)
            .InnerJoin("galmeliotransact_plans", Exp.EqColumns("galmeliotransact_planvolumes.planid", "galmeliotransact_plans.planid"))
            .InnerJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_offers.offerid", "galmeliotransact_plans.offerid"))
            .InnerJoin("galmeliotransact_offergroups", Exp.EqColumns("galmeliotransact_offers.offergroupid", "galmeliotransact_offergroups.offergroupid"))
            .InnerJoin("galmeliotransact_schemetype", Exp.EqColumns("galmeliotransact_offergroups.schemetypeid", "galmeliotransact_schemetype.schemetypeid"));
        }

        /// <summary>
        /// Desc lists larger volumes first, so a volume of 500 comes before one of 100.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(Property.Volume.ToString(), SortOrder.Desc));
            return sort;
        }
    }

}
