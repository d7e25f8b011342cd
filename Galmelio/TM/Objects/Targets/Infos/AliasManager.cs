using Unibase.Platform.Data;

namespace Galmelio.TM.Objects.Targets.Infos
{
    /// <summary>
    /// A manager standing in for a contact when targets are set (galmeliotm_aliasmanagers): the
    /// contacts under ManagerId are listed for ContactId.
    /// </summary>
    public class AliasManager : BaseInfo, IInfo
    {
        //------- table props ----------
        public long AliasManagerId { get; set; }
        public long ContactId { get; set; }
        public long ManagerId { get; set; }

        public string __TableName { get { return "galmeliotm_aliasmanagers"; } }

        public enum Property
        {
            AliasManagerId,
            ContactId,
            ManagerId,
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("AliasManagerId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
