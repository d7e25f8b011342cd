/*
 * Maps a tax class, with its notes and series, to the name vw_GalmelioTransact_TaxClassesInfo for
 * the data layer. TaxClassId is the default sort key, and the class declares no GetQuery of its
 * own.
 */
using Unibase.Data.Sql;
using Unibase.Data.Schema;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Infos
{
    public class TaxClass : BaseInfo, IInfo
    {
        #region Properties

        public long TaxClassId { get; set; }
        public string TaxClassName { get; set; }
        public string Notes { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        #endregion

        #region IInfo Members

        public enum Property
        {
            TaxClassId,
            TaxClassName,
            CreatedDate,
            TenantId,
            StatusId
        }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_TaxClassesInfo"; }
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the class id alone.
            list.Add(new Sort("TaxClassId"));
            return list;
        }
        #endregion
    }
}
