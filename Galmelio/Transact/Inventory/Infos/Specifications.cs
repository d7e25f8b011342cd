/*
 * Pairs a specification with its specification items. GetQuery returns one row per specification
 * item, taking the group, item and description from the item row and only the name from the
 * specification. SpecificationId descending is the default order.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class Specifications : BaseInfo, IInfo
    {
        public long ItemId { get; set; }
        public long ProductGroupId { get; set; }
        public long SpecificationId { get; set; }
        public long __Id => SpecificationId; // ItemManager reads the key so
        public long SpecificationItemId { get; set; }
        public string Description { get; set; }
        public string SpecificationName { get; set; }
        public string Name { get; set; } // the name and place ItemManager shows a specification by (POS)
        public int SequenceNo { get; set; }

        public string __TableName
        {
            get { return "galmeliotransact_specifications"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.SpecificationId.ToString(), Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public override Select GetQuery()
        {

            // Name and SequenceNo get no column from this query.
            string[] columns = { "si.ProductGroupId", "si.SpecificationId", "si.ItemId", "si.SpecificationItemId", "si.Description", "sp.specificationname" };
            // The inner join on specificationid means a specification with three items yields
            // three rows sharing one specificationname, and a specification with no items yields
            // none.
            Select sql = new Select("galmeliotransact_specifications sp")
                           .Columns(columns)
            .InnerJoin("galmeliotransact_specificationitems si", Exp.EqColumns("sp.specificationid", "si.specificationid"));
            return sql;
        }

        public enum Property
        {
            ProductGroupId,
            SpecificationId,
            SpecificationItemId,
            Description,
            SpecificationName,
            ItemId,
            Criteria, Name // ItemManager filters and orders specifications by these
        }
    }
}
