/*
 * Holds one SKU recommendation rule, a collection id with included and excluded tag strings, read
 * from its lower-case table, with an ascending default sort on the rule id.
 */
using System;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Automation.Infos
{
    public class SkuRecommendation : BaseInfo, IInfo
    {
        #region Enums
        public enum Property
        {
            SkuRecommendationId,
            RuleName,
            CollectionId,
            IncludedTags,
            ExcludedTags
        }
        #endregion

        public long SkuRecommendationId { get; set; }

        public long CollectionId { get; set; }

        public string RuleName { get; set; }
        public string IncludedTags { get; set; }

        public string ExcludedTags { get; set; }

        public string __TableName => "galmeliotransact_skurecommendation";

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            var defaultSortOrder = new Unibase.Data.Sorting.SortList();
            // The column name is a literal here rather than
            // Property.SkuRecommendationId.ToString() as in the other infos, so it stays
            // lower-case and does not follow the enum.
            defaultSortOrder.Add(new Unibase.Data.Sorting.Sort("skurecommendationid", Unibase.Data.Enums.SortOrder.Asc));
            return defaultSortOrder;
        }
    }
}
