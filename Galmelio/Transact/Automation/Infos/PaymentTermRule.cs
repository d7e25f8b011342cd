/*
 * Describes a payment term rule read from GalmelioTransact_PaymentTermRules. GetQuery selects a
 * column list from that one table, aliasing and defaulting some columns so they line up with the
 * properties, and GetDefaultSort orders by PaymentTermRuleId. __TableName names the same table
 * that GetQuery reads.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Automation.Infos
{
    /// <detail>
    /// <general name="payment Term Rule" prefix="payment Term Rule" icon="transact/payment.png" />
    /// <querycriterias>
    /// <querycriteria text="PaymentTermRulename" caption="Payment Term Rule Name" description="Payment Term Rule Name"></querycriteria>
    /// </querycriterias>
    /// </detail>
    public class PaymentTermRule : BaseInfo, IInfo
    {
        /// <summary>
        /// Besides names matching the properties, the enum lists LobName, TenantId and StatusId,
        /// which have no property on this class.
        /// </summary>
        public enum Property
        {
            PaymentTermRuleId,
            PaymentTermRuleName,
            PaymentTermId,
            PaymentTermName,
            IncludedTags,
            ExcludedTags,
            LobId,
            LobName,
            Branches,
            PriorityId,
            TenantId,
            Description,
            StatusId
        }

        public long PaymentTermRuleId { get; set; }
        public string PaymentTermRuleName { get; set; }
        public long PaymentTermId { get; set; }
        public string PaymentTermName { get; set; }
        public string IncludedTags { get; set; }
        public string ExcludedTags { get; set; }
        public string TagLobIds { get; set; }
        /// <summary>
        /// LobId is a string here, matching the COALESCE to '' in GetQuery, while the other ids are
        /// long.
        /// </summary>
        public string LobId { get; set; }
        public long PriorityId { get; set; }
        public long SeriesId { get; set; }
        public string Description { get; set; }
        public string Branches { get; set; }


        public string __TableName
        {
            get
            {
                return "GalmelioTransact_PaymentTermRules";
            }

        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("PaymentTermRuleId"));

            return sorts;
        }

        public override Select GetQuery()
        {
            // The stored column paymentrulename is aliased to paymenttermrulename to match
            // PaymentTermRuleName. lobid, Branches and taglobids fall back to '' and PriorityId to
            // 0 when null, so a rule saved without them reads as an empty string or zero.
            // includedtags, excludedtags, seriesid and description are passed through unchanged
            // and may still be null.
            string[] columns = new[]
            {
                "GalmelioTransact_PaymentTermRules.paymenttermruleid",
                "GalmelioTransact_PaymentTermRules.paymentrulename as paymenttermrulename",
                "COALESCE(GalmelioTransact_PaymentTermRules.lobid, '') AS lobid",
                "COALESCE(GalmelioTransact_PaymentTermRules.PriorityId, 0) AS PriorityId",
                "COALESCE(GalmelioTransact_PaymentTermRules.Branches, '') AS Branches",
                "COALESCE(GalmelioTransact_PaymentTermRules.taglobids, '') AS taglobids",
                "GalmelioTransact_PaymentTermRules.paymenttermid",
                "GalmelioTransact_PaymentTermRules.includedtags",
                "GalmelioTransact_PaymentTermRules.excludedtags",
                "GalmelioTransact_PaymentTermRules.seriesid",
                "GalmelioTransact_PaymentTermRules.description",
                "GalmelioTransact_PaymentTermRules.statusid",
                "GalmelioTransact_PaymentTermRules.createddate",
                "GalmelioTransact_PaymentTermRules.lastupdateddate",
                "GalmelioTransact_PaymentTermRules.createdby",
                "GalmelioTransact_PaymentTermRules.lastupdatedby",
                "GalmelioTransact_PaymentTermRules.versionguid"
            };
            // With no joins, this select does not fill PaymentTermName from any payment terms
            // table.
            var query = new Select(@"GalmelioTransact_PaymentTermRules").Columns(columns);

            return query;
        }

    }
}
