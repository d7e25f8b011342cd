/*
 * Maps the production template table: a BomTemplateId, the BomItemId it belongs to, and the
 * template itself as text. GetQuery reads all columns without joins, and lists default to the
 * highest BomTemplateId first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Operations.Infos
{
    public class ProductionTemplate : BaseInfo, IInfo
    {
        #region Members

        public enum Property
        {
            BomTemplateId = 0,
            BomItemId,
            Template,
            ParentBomItemId // OrderManager

        }

        public long BomTemplateId { get; set; }
        public long BomItemId { get; set; }
        /// <summary>
        /// Held as one string; this class does not parse it.
        /// </summary>
        public string Template { get; set; }

        #endregion

        #region __Info Implementation

        public string __TableName => "galmeliotransact_productiontemplate";

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.BomTemplateId.ToString(), SortOrder.Desc));
            return sortList;
        }
        public override Select GetQuery()
        {
            return new Select("galmeliotransact_productiontemplate")
               .AllColumns();
        }
        #endregion
    }
}
