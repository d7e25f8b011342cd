/*
 * Maps a tax slab, with its id, name and status, to the galmeliotransact_taxslabs name for the
 * data layer. Rows are ordered by TaxSlabsId, and no GetQuery is declared here.
 */
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Taxes.Infos
{
    public class TaxSlab : BaseInfo, IInfo
    {
        #region Properties

        public long TaxSlabsId { get; set; }
        public string TaxSlabName { get; set; }
        public int StatusId { get; set; }
        #endregion

        #region IInfo Members

        public enum Property
        {
            TaxSlabsId,
            TaxSlabsName,
            
            StatusId
        }

        public string __TableName
        {
            get { return "galmeliotransact_taxslabs"; }
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            list.Add(new Sort("TaxSlabsId"));
            return list;
        }
        #endregion
    }
}
