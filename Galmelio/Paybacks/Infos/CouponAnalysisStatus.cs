/*
 * Maps one row of galmeliopaybacks_couponanalysisstatus, carrying an id, an analysis name, a
 * message name and a status name, and lists rows with the highest id first by default.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    public class CouponAnalysisStatus : BaseInfo, IInfo
    {
        public long CouponAnalysisStatusId { get; set; }
        public string AnalysisStatusName { get; set; }
        public string MessageName { get; set; }
        public string StatusName { get; set; }
        public string __TableName => "galmeliopaybacks_couponanalysisstatus";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("couponanalysisstatusid", SortOrder.Descending));
            return sl;
        }

        public override List<UserColumn> GetUserColumns()
        {
            // Returns the base default user columns unchanged.
            List<UserColumn> userColumns = base.GetDefautUserColumns();
            return userColumns;
        }

        /// <summary>
        /// Names three of the four data properties; MessageName has no member here.
        /// </summary>
        public enum Property
        {
            CouponAnalysisStatusId,
            AnalysisStatusName,
            StatusName
        }
    }
}
