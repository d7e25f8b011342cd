/*
 * Describes one scheme group row and the query that loads it. GetQuery reads the base offer groups
 * table and adds the line of business, incentive type, scheme type, provider and series names
 * through joins. Some selected columns are renamed with an alias so their names line up with
 * properties here, such as provideruniqueid for ProviderUniqueId. GetDefaultSort orders the
 * results by group name. A few properties, such as OfferId, IsDefault, WalletTypeName and
 * TargetDefinitionName, have no selected column, so GetQuery never supplies them.
 */
using System;
using System.Collections.Generic;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;


namespace Galmelio.Transact.Offers.Infos
{
    /// <summary>
    /// Scheme group record that carries its scheme, line-of-business, incentive, wallet and
    /// provider settings.
    /// </summary>
    [Serializable]
    public class OfferGroup : BaseInfo, IInfo
    {
        /// <summary>
        /// Each member's ToString() value matches the name of a property declared below, so these
        /// members can stand in for property names as strings.
        /// </summary>
        public enum Property
        {
            OfferGroupId,
            OfferGroupName,
            StatusId,
            OwnerId,
            IsDefault,
            SchemeTypeId

        }


        /// <summary>
        /// This returns a view name, while GetQuery selects from the base table
        /// galmeliotransact_offergroups, so the two name different sources.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_OfferGroups";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            // Groups are listed by name, ascending.
            sort.Add(new Sort("OfferGroupName"));
            return sort;
        }

        /// <summary>
        /// No column in GetQuery supplies this value, so it has to be set separately from the
        /// query.
        /// </summary>
        public long OfferId
        {
            get;set;
        }

        public long OwnerId
        {
            get;set;
        }

        /// <summary>
        /// GetQuery selects no column for this flag.
        /// </summary>
        public bool IsDefault
        {
            get;set;
        }

        /// <summary>
        /// The spelling matches the selected column aplliedcontactgroupids, so the two must change
        /// together.
        /// </summary>
        public string AplliedContactGroupIds
        {
            get;set;
        }

	    public long OfferGroupId
        {get;set;}
    
	    public string OfferGroupName
        {get;set;}

        public long SchemeTypeId
        {get;set;}

        /// <summary>
        /// This is filled from the group's own invoiceapplytypeid column. No join adds a name for
        /// it.
        /// </summary>
        public long InvoiceApplyTypeId { get; set; }
	    /// <summary>
	    /// This name comes from galmeliotransact_schemetype. That join is inner, so every returned
	    /// group has a scheme type row.
	    /// </summary>
	    public string SchemeName
        {get;set;}
    
	    public long LobId
        {get;set;}
    
	    public string LobName
        {get;set;}
    
	    public string Description
        {get;set;}
    
	    public int Recurring
        {get;set;}
    
	    public long RecurringTenureId
        {get;set;}
    
	    public long IncentiveTypeId
        {get;set;}
    
        /// <summary>
        /// Incentive types are left outer joined, so this can be null when the group's incentive
        /// type has no matching row.
        /// </summary>
        public string IncentiveTypeName
        { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
	    public int WalletTypeId
        {get;set;}
    
        /// <summary>
        /// Only wallettypeid is selected, so GetQuery gives no value for this name.
        /// </summary>
        public string WalletTypeName
        { get; set; }
        public bool InternalScheme
        {get;set;}
    
        public long ProviderId
        {get;set;}
    
	    /// <summary>
	    /// Providers are left outer joined, so this name is null when providerid matches no
	    /// provider row.
	    /// </summary>
	    public string OfferProviderName
          {get;set;}

        /// <summary>
        /// This is filled from the provider's uniqueid column, which the query aliases as
        /// provideruniqueid.
        /// </summary>
        public string ProviderUniqueId
        {get;set;}

        public bool HasTargets 
        {get;set;}
    
        public long AccountId
        {get;set;}

        public long TargetDefinitionId
        { get; set; }

        /// <summary>
        /// Only targetdefinitionid is selected. No join supplies this name.
        /// </summary>
        public string TargetDefinitionName
        { get; set; }

        /// <summary>
        /// This list is not filled by GetQuery; whoever loads the group has to supply its offers.
        /// </summary>
        public List<Offer> offers
        { get; set; }
        /// <summary>
        /// This is read from the group's own remoteid column.
        /// </summary>
        public string RemoteId { get; set; }

        /// <summary>
        /// The column order does not matter to the result. Each entry names a table column or an
        /// alias, and the join clauses below must include every table that these entries mention.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {

            // The group id is selected a second time as pk_id, so it also appears under that name.
            string[] columns = {"galmeliotransact_offergroups.offergroupid","galmeliotransact_offergroups.offergroupname","galmeliotransact_offergroups.schemetypeid",
            "galmeliotransact_offergroups.lobid","galmeliotransact_offergroups.description","galmeliotransact_offergroups.recurring",
             "galmeliotransact_offergroups.recurringtenureid","galmeliotransact_offergroups.invoiceapplytypeid",
            "galmeliotransact_offergroups.incentivetypeid","galmeliocmn_lobs.lobname",
            "galmeliocmn_lobs.shortcode",
            "galmeliotransact_incentivetypes.incentivetypename",
            "galmeliotransact_offergroups.wallettypeid","galmeliotransact_offergroups.seriesid","unibase_series.seriesname",
            "galmeliotransact_offergroups.internalscheme",
            "galmeliotransact_offergroups.providerid",
            "galmeliotransact_offergroups.hastargets","galmeliotransact_offergroups.accountid","galmeliotransact_offergroups.versionguid",
            "galmeliotransact_offergroups.aplliedcontactgroupids","galmeliotransact_offergroups.statusid",
            "galmeliotransact_offergroups.createddate","galmeliotransact_offergroups.createdby",
            "galmeliotransact_offergroups.lastupdateddate","galmeliotransact_offergroups.lastupdatedby",
            "galmeliotransact_offergroups.latid","galmeliotransact_offergroups.lobid",
            "galmeliotransact_offergroups.lngid","galmeliotransact_offergroups.sourceid",
            "galmeliotransact_offergroups.ownerid","galmeliotransact_offergroups.remoteid",
            "galmeliotransact_offergroups.tenantid","galmeliotransact_offergroups.targetdefinitionid"
            , "galmeliotransact_offergroups.code"
            , "galmeliotransact_offergroups.offerinstalledappid"
             ,"galmeliotransact_offergroups.offergroupid AS pk_id"
            ,"galmeliotransact_schemetype.schemename"
            ,"galmeliotransact_offerproviders.offerprovidername"
            , "galmeliotransact_offerproviders.uniqueid AS provideruniqueid"
            };

            // The lob, scheme type and status joins are inner, so a group missing any of these
            // rows is never returned. Incentive type, provider and series are outer joins, so
            // their names may come back null.
            return new Select("galmeliotransact_offergroups")
            .Columns(columns)
            .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_offergroups.lobid", "galmeliocmn_lobs.lobid"))
            .LeftOuterJoin("galmeliotransact_incentivetypes", Exp.EqColumns("galmeliotransact_offergroups.incentivetypeid", "galmeliotransact_incentivetypes.incentivetypeid"))
            .InnerJoin("galmeliotransact_schemetype", Exp.EqColumns("galmeliotransact_offergroups.schemetypeid", "galmeliotransact_schemetype.schemetypeid"))
            .InnerJoin("unibase_status", Exp.EqColumns("galmeliotransact_offergroups.statusid", "unibase_status.statusid"))
            .LeftOuterJoin("galmeliotransact_offerproviders", Exp.EqColumns("galmeliotransact_offerproviders.offerproviderid", "galmeliotransact_offergroups.providerid")).LeftOuterJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_offergroups.seriesid"));
        }
    }
}
