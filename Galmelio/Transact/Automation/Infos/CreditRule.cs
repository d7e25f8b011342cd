/*
 * Describes a credit rule record. GetQuery selects a fixed list of columns straight from
 * galmeliotransact_creditrules with no joins, __TableName names a separate view, and
 * GetDefaultSort orders by CreditRuleId. Tags, branches and lob ids are held as plain strings,
 * with parallel underscore-prefixed strings and Tag collections alongside them.
 */
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Forms.Infos;

namespace Galmelio.Transact.Automation.Infos
{  /// <detail>
   /// <general name="Credit Rule" prefix="Credit Rule" icon="transact/creditrules.png" />
   /// <querycriterias>
   /// <querycriteria text="rulename" caption="Rule Name" description="Rule Name"></querycriteria>
   /// </querycriterias>
   /// </detail>
    public class CreditRule : BaseInfo, IInfo
    {
        /// <summary>
        /// Unlike the other infos here, this enum is named properties and lists only eight members,
        /// so it does not cover every property below, such as ExcludedTags or Branches.
        /// </summary>
        public enum properties
        {
            CreditRuleId,
            RuleName,
            AvgDuration,
            Multiple,
            IncludedTags,
            TenantId,
            StatusId,
            ErrorMessage

        }

        [IgnoreProperty]
        public long CreditRuleId { get; set; }

        [IgnoreProperty]
        public string RuleName { get; set; }

        [IgnoreProperty]
        public int AvgDuration { get; set; }

        [IgnoreProperty]
        public long RuleProviderId { get; set; }
        [IgnoreProperty]
        public decimal Multiple { get; set; }

        [IgnoreProperty]
        public string IncludedTags { get; set; }

        [IgnoreProperty]
        public string ExcludedTags { get; set; }

        [IgnoreProperty]
        public string ProviderName { get; set; }

        [IgnoreProperty]
        public string Description { get; set; }

        [IgnoreProperty]
        public string Branches { get; set; }
        [IgnoreProperty]
        public string UpdatedName { get; set; }

        [IgnoreProperty]
        public string UpDatedAliasName { get; set; }

        /// <summary>
        /// Nullable, so a rule with no riskamount in the row can be told apart from one whose
        /// amount is 0; the query applies no COALESCE to this column.
        /// </summary>
        [IgnoreProperty]
        public decimal? RiskAmount { get; set; }
        [IgnoreProperty]
        public string ErrorMessage { get; set; }
        
        [IgnoreProperty]
        public string _IncludedTagsString { get; set; }

        [IgnoreProperty]
        public string _ExcludedTagsString { get; set; }

        [IgnoreProperty]
        public long SeriesId { get; set; }
        [IgnoreProperty]
        public string SeriesName { get; set; }

        [IgnoreProperty]
        public string TagLobIds { get; set; }
        /// <summary>
        /// These two Tag collections carry no IgnoreProperty attribute, unlike the other properties
        /// of this class, and no column in GetQuery feeds them.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tag> IncludedTagsString { get; set; }
        public System.Collections.Generic.IEnumerable<Tag> ExcludedTagsString { get; set; }


        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("CreditRuleId"));

            return sorts;
        }

        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_CreditRuleInfo";
            }

        }
        /// <summary>
        /// Reads only the rule table itself, so RuleProviderId, ProviderName, UpdatedName,
        /// UpDatedAliasName and SeriesName have no column in this select; seriesid and taglobids
        /// do, under the same names as SeriesId and TagLobIds.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            // Besides the rule fields, the list takes the row's audit and origin columns, from
            // versionguid and statusid through installedappid, and none of these has a property
            // declared on this class.
            string[] columns = new[]{
                "galmeliotransact_creditrules.creditruleid",
                "galmeliotransact_creditrules.rulename",
                "galmeliotransact_creditrules.avgduration",               
                "galmeliotransact_creditrules.multiple",
                "galmeliotransact_creditrules.includedtags",
                "galmeliotransact_creditrules.excludedtags",                
                "galmeliotransact_creditrules.branches",
                "galmeliotransact_creditrules.riskamount",
                "galmeliotransact_creditrules.errormessage",
                "galmeliotransact_creditrules.description",
                "galmeliotransact_creditrules.code",
                "galmeliotransact_creditrules.seriesid",
                "galmeliotransact_creditrules.taglobids",
                "galmeliotransact_creditrules.tenantid",
                "galmeliotransact_creditrules.versionguid",
                "galmeliotransact_creditrules.statusid",
                "galmeliotransact_creditrules.createddate",
                "galmeliotransact_creditrules.createdby",
                "galmeliotransact_creditrules.lastupdateddate",
                "galmeliotransact_creditrules.lastupdatedby",
                "galmeliotransact_creditrules.latid",
                "galmeliotransact_creditrules.lngid",
                "galmeliotransact_creditrules.ownerid",
                "galmeliotransact_creditrules.remoteid",
                "galmeliotransact_creditrules.sourceid",
                "galmeliotransact_creditrules.ipaddress",
                "galmeliotransact_creditrules.deviceid",
                "galmeliotransact_creditrules.installedappid"
                  
            };
            var query = new Select(@"galmeliotransact_creditrules").Columns(columns);
            return query;
        }
    }
}
