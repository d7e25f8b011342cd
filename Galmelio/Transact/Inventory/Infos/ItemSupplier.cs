/*
 * Links an item to a supplier contact. GetQuery joins item suppliers to items for the sku and
 * name, and to contacts for the contact name. It returns organizationid under the alias contactid
 * so that it lines up with ContactId. ItemSupplierId gives the default order.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemSupplier : BaseInfo, IInfo
    {
        public long ItemSupplierId { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }

        public string __TableName
        {
            get { return "galmeliotransact_itemsuppliers"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.ItemSupplierId.ToString()));
            return sortList;
        }
        public override Select GetQuery()
        {

            // Columns use full table names because no aliases are given, so renaming a table means
            // changing it here and in both join conditions.
            string[] columns = { "galmeliotransact_itemsuppliers.itemsupplierid", "galmeliotransact_itemsuppliers.itemid", "galmeliotransact_items.sku", "galmeliotransact_items.itemname", "galmeliotransact_itemsuppliers.organizationid as contactid", "galmeliocrm_contacts.contactname" };
            // Both joins are inner, so a supplier row whose item or contact is missing is left
            // out.
            Select sql = new Select("galmeliotransact_itemsuppliers")
                           .Columns(columns)
                           .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_itemsuppliers.itemid", "galmeliotransact_items.itemid"))
                           .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_itemsuppliers.organizationid", "galmeliocrm_contacts.contactid"));

            return sql;
        }

        public enum Property
        {
            ItemSupplierId,
            ItemId,
            ItemName,
            ContactId,
            ContactName
        }
    }
}
