/*
 * Holds a plan inside an offer: its name, priority, status, validity dates, tag filters and
 * opt-out settings, plus the offer, offer group and scheme names. GetQuery joins plans to their
 * offer, offer group, lobs row and scheme type. GetDefaultSort orders results by plan name.
 */
using System;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Offers.Infos
{
    [Serializable]
    public class Plan : BaseInfo, IInfo
    {
        /// <summary>
        /// Keys for filtering and sorting. GetDefaultSort uses PlanName.ToString() as its sort key.
        /// </summary>
        public enum Property
        {
         PlanId,
	    PlanName,
         PlanPriority,
	    OfferId,
         PlanStatusId,
         OfferStatusId,
         StatusId,
         IsDefault,
         OfferGroupId


        }

        /// <summary>
        /// GetQuery selects no column for ContactId, PrevPlanName, OfferProviderName,
        /// IsSystemGenerated or PrevPlanId. These carry values only when something sets them
        /// directly.
        /// </summary>
        public long ContactId
        {get;set;}

        public string PrevPlanName
        {get;set;}

        public string OfferProviderName
        { get; set; }

        public bool IsSystemGenerated
        {get;set;}

        public long PrevPlanId
        { get; set; }
        public decimal EligibleQuantity
        {get;set;}

        /// <summary>
        /// ValidFrom, ValidTo and IsPlanDates are read from the plan's own validfrom, validto and
        /// isplandates columns, not from the offer's fromdate and todate.
        /// </summary>
        public DateTime ValidFrom
        { get; set; }

        public DateTime ValidTo
        {
            get; set;
        }


public bool IsPlanDates 
        { get; set; }
	    public string PlanName
        {get;set;}
    
	    public long PlanId
        {get;set;}
    
	    public string Description
        {get;set;}
    
	    public long PlanStatusId
        {get;set;}
    
	    public decimal SalesGearNo
        {get;set;}
    
	    public bool AllowLinearity
        {get;set;}
    
	    public int PlanPriority
        {get;set;}
    
	    public long OfferId
        {get;set;}
    
	    public string OfferName
        {get;set;}
    
	    /// <summary>
	    /// Both tag fields are read as plain strings from the plan row. Their format is not parsed
	    /// here.
	    /// </summary>
	    public string ItemIncludedTags
        {get;set;}
    
	    public string ItemExcludedTags
        {get;set;}
    
	    /// <summary>
	    /// The three opt-out fields come from the joined offer row, so every plan under one offer
	    /// reads the same opt-out settings.
	    /// </summary>
	    public bool EnableOptOut
        {get;set;}
    
	    public decimal OptOutValue
        {get;set;}
    
	    public decimal OptOutPercent
        {get;set;}
    
	    public string RemoteId
        {get;set;}
    
	    /// <summary>
	    /// Taken from offers.offergroupid. SchemeTypeId is also reached through the offer group,
	    /// not the plan.
	    /// </summary>
	    public long OfferGroupId
        {get;set;}

        public decimal PointValue
        {get;set;}

        public long SchemeTypeId
        { get; set; }

        public string SchemeName
        { get; set; }
        public bool isprimary
        {get;set;}

        public bool IsRetantion { get; set; }

        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_planInfo";
            }
        }
        
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(Property.PlanName.ToString()));
            return sort;
        }
        /// <summary>
        /// The plan's tenantid is aliased to expr1, which leaves the unaliased tenantid column to
        /// come from galmeliocmn_lobs. With four inner joins, a plan is returned only when its
        /// offer, offer group, lobs row and scheme type all exist.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {

            string[] columns = {"galmeliotransact_plans.planid","galmeliotransact_plans.planname","galmeliotransact_plans.description","galmeliotransact_plans.planstatusid",
            "galmeliotransact_plans.salesgearno","galmeliotransact_plans.allowlinearity","galmeliotransact_plans.planpriority",
            "galmeliotransact_plans.offerid","galmeliotransact_plans.itemincludedtags","galmeliotransact_plans.itemexcludedtags",
            "galmeliotransact_plans.versionguid","galmeliotransact_plans.statusid","galmeliotransact_plans.createddate",
            "galmeliotransact_plans.createdby","galmeliotransact_plans.lastupdateddate","galmeliotransact_plans.lastupdatedby","galmeliotransact_plans.latid","galmeliotransact_plans.lngid",
            "galmeliotransact_plans.sourceid","galmeliotransact_plans.ownerid","galmeliotransact_plans.remoteid","galmeliotransact_plans.tenantid AS expr1",
            "galmeliotransact_plans.isdefault","galmeliotransact_plans.isprimary","galmeliotransact_plans.isplandates","galmeliotransact_plans.validto","galmeliotransact_plans.validfrom",
             "galmeliotransact_plans.eligiblequantity","galmeliotransact_offers.enableoptout","galmeliotransact_offers.optoutvalue","galmeliotransact_offers.optoutpercent",
             "galmeliotransact_offers.fromdate","galmeliotransact_offers.todate","galmeliotransact_offers.offergroupid",
             "galmeliotransact_offers.offername", "galmeliotransact_schemetype.schemename", "galmeliocmn_lobs.tenantid",
             "galmeliotransact_offergroups.schemetypeid","galmeliotransact_offergroups.lobid"               
             , "galmeliotransact_plans.isretantion"
            };

            return new Select("galmeliotransact_plans")
            .Columns(columns)
.InnerJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_plans.offerid","galmeliotransact_offers.offerid"))
            .InnerJoin("galmeliotransact_offergroups", Exp.EqColumns("galmeliotransact_offers.offergroupid","galmeliotransact_offergroups.offergroupid"))
            .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_offergroups.lobid","galmeliocmn_lobs.lobid"))
            .InnerJoin("galmeliotransact_schemetype", Exp.EqColumns("galmeliotransact_offergroups.schemetypeid","galmeliotransact_schemetype.schemetypeid"));
        }
    }
}
