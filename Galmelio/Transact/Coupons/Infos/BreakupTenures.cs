/*
 * Describes a breakup tenure record with an int id and a name, read from the
 * GalmelioTm_BreakupTenures table named by __TableName, and sorted with the highest id first by
 * default.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Coupons.Infos
{
    /// <detail>
    /// <general name="Breakup Tenures" prefix="Breakup Tenures" icon="transact/breakuptenures.png" />
    /// <querycriterias>
    /// <querycriteria text="BreakupTenureName" caption="Breakup Tenure Name" description="Breakup Tenure Name"></querycriteria>
    /// </querycriterias>
    /// </detail>
    public class BreakupTenures : BaseInfo, IInfo
    {
        public enum Property
        {
            BreakupTenureId,
            BreakupTenureName
        }

        /// <summary>
        /// An int id, where the other infos in this namespace group use long ids.
        /// </summary>
        [IgnoreProperty]
        public int BreakupTenureId { get; set; }
        [IgnoreProperty]
        public string BreakupTenureName { get; set; }

        public string __TableName
        {
            get
            {
                return "GalmelioTm_BreakupTenures";
            }

        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            // Descending order returns ids 3, 2, 1 in that order, so the highest id comes first.
            sorts.Add(new Sort("BreakupTenureId", Unibase.Data.Enums.SortOrder.Desc));

            return sorts;
        }
    }
}
