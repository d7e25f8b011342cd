using Unibase.Platform.Data;

namespace Galmelio.TM.Targets.Infos
{
    /// <summary>
    /// A target provider stored in galmeliotm_targetproviders: the achievement query of a kind of
    /// target (with its {{...}} placeholders), the query that rebuilds galmeliotm_targetsvsachieve,
    /// and the tag category its targets are set on.
    /// </summary>
    public class TargetProvider : BaseInfo, IInfo
    {
        //------- table props ----------
        public long TargetProviderId { get; set; }
        public string ProviderName { get; set; }
        public string UniqueId { get; set; }
        public long TagCategoryId { get; set; }
        public string Query { get; set; }
        public string UpdateTargetQuery { get; set; }
        public int CalculatedType { get; set; }
        public string CalculatedColumn { get; set; }
        public string BreakupDateColumn { get; set; }

        public string __TableName { get { return "galmeliotm_targetproviders"; } }

        public enum Property
        {
            TargetProviderId,
            ProviderName,
            UniqueId,
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("TargetProviderId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
