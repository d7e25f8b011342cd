/*
 * Ties a contact to an offer, plan and plan volume, with an actual target and a display target.
 * GetQuery reads the tab-scheme contact-details table and adds the contact name, plan name and
 * incentive name. GetDefaultSort orders results by contact name.
 */
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;

using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Offers.Infos
{
    public class TabSchemeContact : BaseInfo, IInfo
    {
        public enum Property
        {
        TabSchemeContactId,
	    PlanVolumeId,
	    PlanId,
	    OfferId,
	    ContactId,
        PlanName,
        IncentiveName,
            ContactName,
            ActualTarget,
            DisplayTarget
        }

        public long PlanVolumeId
        {get;set;}
    
	    public long TabSchemeContactId
        {get;set;}
    
	    public long OfferId
        {get;set;}
    
	    public long PlanId
        {get;set;}

        public long ContactId
        {get;set;}

        public string PlanName
        {get;set;}

        public string IncentiveName
        { get; set; }

        public string ContactName
        {get;set;}

        /// <summary>
        /// ActualTarget and DisplayTarget are separate stored columns, so the display value need
        /// not equal the actual one.
        /// </summary>
        public decimal ActualTarget
        {get;set;}

        /// <summary>
        /// GetQuery selects no column for ShowActualTarget, so it keeps false unless a caller sets
        /// it.
        /// </summary>
        public bool ShowActualTarget
        { get; set; }

        public decimal DisplayTarget
        {get;set;}

        public string __TableName
        {
            get
            {
                return "vw_Galmeliotransact_TabSchemeContactDetailsInfo";
            }
        }

        /// <summary>
        /// The contact join is inner, so every row needs a matching contact. The plan and volume
        /// joins are left outer, so a row with no matching plan or volume is still returned, and
        /// its planname or incentivename column is null.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {

            string[] columns = {"galmeliotransact_tabschemecontactdetails.tabschemecontactid",
            "galmeliotransact_tabschemecontactdetails.contactid","galmeliotransact_tabschemecontactdetails.offerid",
            "galmeliotransact_tabschemecontactdetails.planid","galmeliotransact_tabschemecontactdetails.planvolumeid",
            "galmeliotransact_tabschemecontactdetails.actualtarget","galmeliotransact_tabschemecontactdetails.displaytarget",
                "galmeliotransact_tabschemecontactdetails.versionguid","galmeliotransact_tabschemecontactdetails.description",
              "galmeliotransact_tabschemecontactdetails.statusid","galmeliotransact_tabschemecontactdetails.createddate",
              "galmeliotransact_tabschemecontactdetails.createdby","galmeliotransact_tabschemecontactdetails.lastupdateddate",
              "galmeliotransact_tabschemecontactdetails.lastupdatedby","galmeliotransact_tabschemecontactdetails.latid","galmeliotransact_tabschemecontactdetails.lngid",
            "galmeliotransact_tabschemecontactdetails.sourceid","galmeliotransact_tabschemecontactdetails.ownerid","galmeliotransact_tabschemecontactdetails.remoteid",
            "galmeliotransact_tabschemecontactdetails.tenantid",
            "galmeliotransact_plans.planname",
            "galmeliotransact_planvolumes.incentivename",
            "galmeliocrm_contacts.contactname"

            };

            return new Select("galmeliotransact_tabschemecontactdetails")
            .Columns(columns)
            .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_tabschemecontactdetails.contactid","galmeliocrm_contacts.contactid"))
            .LeftOuterJoin("galmeliotransact_plans", Exp.EqColumns("galmeliotransact_tabschemecontactdetails.planid", "galmeliotransact_plans.planid"))
            .LeftOuterJoin("galmeliotransact_planvolumes", Exp.EqColumns("galmeliotransact_tabschemecontactdetails.planvolumeid", "galmeliotransact_planvolumes.planvolumeid"));
        }

        
        

        /// <summary>
        /// Sorts on ContactName, which comes from galmeliocrm_contacts.contactname through the
        /// inner join.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(Property.ContactName.ToString()));
            return sort;
        }
    }
}
