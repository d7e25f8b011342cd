/*
 * Holds one price code rule as read from its table, with a Property enum of field names and a
 * default sort on the rule id. The tag filters are plain strings, each with an underscore-prefixed
 * string beside it. PriorityId is nullable, so a rule can carry no priority.
 */
using System;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Automation.Infos
{
    /// <summary>
    /// Rule that picks a price code for items matching tag filters, a line of business and
    /// branches. It is read from GalmelioTransact_PriceCodeRules.
    /// </summary>
    public class PriceCodeRule : BaseInfo, IInfo
    {
        #region Enums
        /// <summary>
        /// The enum names do not match the properties one to one: it includes names such as
        /// ExcisePriceCodeId and RuleProviderId that have no property here, and it omits properties
        /// such as AdvancePriceCodeId and CurrencyId.
        /// </summary>
        public enum Property
        {
            PriceCodeRuleId,
            PriceCodeRuleName,
            PriceCodeId,
            ExcisePriceCodeId,
            IsSeperateExciseDefault,
            PriceCodeName,
            IncludedTags,
            ExcludedTags,
            LobId,
            LobName,
            Branches,
            PriorityId,
            TenantId,
            Description,
            RuleProviderId,
            StatusId
        }
        #endregion
        public long PriceCodeRuleId { get; set; }

        public string PriceCodeRuleName { get; set; }

        public long PriceCodeId { get; set; }

        public string PriceCodeName { get; set; }

        public string IncludedTags { get; set; }

        public string ExcludedTags { get; set; }

        public long LobId { get; set; }

        public string LobName { get; set; }


        public string Branches { get; set; }

        public long? PriorityId { get; set; }

        public long AdvancePriceCodeId { get; set; }

        public string _IncludedTagsString { get; set; }

        public string _ExcludedTagsString { get; set; }
        public string Code { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }

        public string Companies { get; set; }
        public string Description { get; set; }

        public long CurrencyId { get; set; }

        public string __TableName => "GalmelioTransact_PriceCodeRules";

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            var defaultSortOrder = new Unibase.Data.Sorting.SortList();
            // Property.PriceCodeRuleId.ToString() yields the text PriceCodeRuleId, so renaming the
            // enum member changes the column name the sort uses; a new list is built on each call.
            defaultSortOrder.Add(new Unibase.Data.Sorting.Sort(Property.PriceCodeRuleId.ToString(), Unibase.Data.Enums.SortOrder.Asc));
            return defaultSortOrder;
        }
    }
}
