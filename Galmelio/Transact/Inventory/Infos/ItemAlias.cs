/*
 * Holds an item alias, which links an inventory item to a contact and carries an alias SKU, an
 * alias name, a price, lead-time figures and a service level. __TableName names a view, while
 * GetQuery builds the rows from the alias table and joins the items and contacts tables. Those
 * joins add the item name and the contact name to the alias columns in one query.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.Infos
{
	public class ItemAlias : BaseInfo, IInfo
	{
		public enum Property
		{
			ItemAliasId,
			ItemId,
			ItemName,
			ContactId,
		    ContactName,
			AliasSku,
			AliasItemName,
			Price,
			LeadTime,
			SDLeadTime,
			ServiceLevel,
			OrgContactName
	   }
		public  Int64 ItemAliasId { get ; set;}
		public  Int64 ItemId { get ; set;}
		public  String ItemName { get ; set;}
		public  Int64 ContactId { get ; set;}
		public  String ContactName { get ; set;}
		public  String OrgContactName { get ; set;}
		public  String AliasSku { get ; set;}
		public  String AliasItemName { get ; set;}
		public  Decimal Price { get ; set;}
		public  Decimal LeadTime { get ; set;}
		public  Decimal SDLeadTime { get ; set;}
		public  Decimal ServiceLevel { get ; set;}
		public string __TableName {
			get { return "vw_GalmelioTransact_ItemAliasInfo";}
		}
		public SortList GetDefaultSort() {
			SortList objSorts = new SortList();
			// With ascending order on ItemAliasId, ids 9, 3 and 5 list as 3, 5, 9.
			objSorts.Add(new Sort("ItemAliasId", SortOrder.Ascending));
			return objSorts;
		}
		public override Select GetQuery(){
			// Both joins are inner joins. An alias whose itemid has no items row, or whose
			// contactid has no contacts row, is left out of the result. It is not returned with
			// empty names.
			return new Select("galmeliotransact_itemalias").
					  Columns(
						"galmeliotransact_itemalias.itemaliasid",
						"galmeliotransact_itemalias.itemid",
                        "galmeliotransact_items.sku",
						"galmeliotransact_items.itemname",
						"galmeliotransact_itemalias.aliassku",
						"galmeliotransact_itemalias.aliasitemname",
						"galmeliotransact_itemalias.price",
						"galmeliotransact_itemalias.leadtime",
						"galmeliotransact_itemalias.sdleadtime",
						"galmeliotransact_itemalias.servicelevel",
						"galmeliotransact_itemalias.contactid",
						"galmeliocrm_contacts.tenantid",
						"galmeliocrm_contacts.contactname"
					)
					.InnerJoin("galmeliotransact_items",
						Exp.EqColumns("galmeliotransact_itemalias.itemid", "galmeliotransact_items.itemid"))
					.InnerJoin("galmeliocrm_contacts",
						Exp.EqColumns("galmeliotransact_itemalias.contactid", "galmeliocrm_contacts.contactid"));
		}
	}
}
