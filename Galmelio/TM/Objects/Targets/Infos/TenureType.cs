/*
 * Read model of a tenure type row, an id and a name sorted by id. TargetDefinition's query joins
 * this table twice, under the aliases tt and bt, to name both a definition's tenure type and its
 * breakup tenure.
 */
using Unibase.Platform.Data;

namespace Galmelio.TM.Objects.Targets.Infos
{
    /// <summary>
    /// A tenure type stored in galmeliotm_tenuretypes (ids 1 to 16, seeded by RefreshTenureTypesAsync).
    /// </summary>
    public class TenureType : BaseInfo, IInfo
    {
        //------- table props ----------
        public long TenureTypeId { get; set; }
        public string TenureTypeName { get; set; }

        public string __TableName { get { return "galmeliotm_tenuretypes"; } }

        public enum Property
        {
            TenureTypeId,
            TenureTypeName,
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("TenureTypeId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
