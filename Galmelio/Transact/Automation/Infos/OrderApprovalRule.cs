/*
 * Describes an order approval rule keyed by OrderApprovalRuleId, with integer OutStand, OverDue
 * and Bounce settings, each paired with an error message string, plus tag and series settings. It
 * supplies __TableName and GetDefaultSort but no GetQuery override, so the select used comes from
 * BaseInfo.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Forms.Infos;

namespace Galmelio.Transact.Automation.Infos
{
    /// <detail>
    /// <general name="Order Approval Rule" prefix="Order Approval Rule" icon="transact/contactdetail.png" />
    /// <querycriterias>
    /// <querycriteria text="rulename" caption="Rule Name" description="Rule Name"></querycriteria>
    /// </querycriterias>
    /// </detail>
    public class OrderApprovalRule: BaseInfo, IInfo
    {
        public enum Property
        {
            OrderApprovalRuleId,
            RuleName,
            PriceCodeId,           
            IncludedTags, 
            ExcludedTags,
        }

        /// <summary>
        /// Unlike the other infos in this namespace, these properties carry no IgnoreProperty
        /// attribute.
        /// </summary>
        public long OrderApprovalRuleId { get; set; }
        public string RuleName { get; set; }
        public int OutStandBills { get; set; }
        public int OverDueBills { get; set; }
        public int BounceCheques { get; set; }
        public int BounceTenure { get; set; }
        public string OutStandErrorMessage { get; set; }
        public string OverDueErrorMessage { get; set; }
        public string BounceErrorMessage { get; set; }
        public string IncludedTags { get; set; }
        public string ExcludedTags { get; set; }
        public string TagLobIds { get; set; }
        public string _IncludedTagsString { get; set; }
        public string _ExcludedTagsString { get; set; }
        public string Code { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }

        public string __TableName
        {
            get
            {
                // The table name is given in mixed case, as in PaymentTermRule, while the other
                // infos here use lower-case names.
                return "GalmelioTransact_OrderApprovalRules";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            // Orders by OrderApprovalRuleId alone, with no order argument.
            sorts.Add(new Sort("OrderApprovalRuleId"));
            return sorts;
        }
    }
}
