/*
 * Holds one bill-of-materials line, which links a parent item to a child item with a quantity and
 * an optional definition id. GetQuery reads the line with the names and SKUs of both items, the
 * unit names and the parent's lobid. Stock, price and pack fields are also declared here, but
 * GetQuery selects only packsize and packcount among them.
 */
using Unibase.Platform.Data;
using System;
using System.Data;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.Infos
{
	/// <summary>
	/// Serializable lets instances pass through the standard .NET serialization. This needs every
	/// field type to be serializable as well.
	/// </summary>
	[Serializable]
	public class ItemBoM : BaseInfo, IInfo
	{
		public enum Property
		{
			ItemBoMId,
			ParentItemId,
			ParentItemName,
			ChildItemId,
			ChildItemName,
			Quantity,
			IsFlexibleQty,
			ChildSKU,
			ParentSKU,
            DefinitionId,
            IsDeleted // ItemManager leaves out deleted BoM rows
		}
		public  Int64 ItemBoMId { get ; set;}
		public  Int64 ParentItemId { get ; set;}
		public String ParentItemName { get; set; }
		public  Int64 ChildItemId { get ; set;}
		public  String ChildItemName { get ; set;}
		public  String ChildSKU { get ; set;}
		public  String ParentSKU { get ; set;}
		public  Decimal Quantity { get ; set;}
		public String ChildUnitName { get; set; }
		public String ParentUnitName { get; set; }
		public Boolean IsFlexibleQty { get; set; }
		public decimal AvailablePacks { get; set; }
		public decimal AvailablePieces { get; set; }
		public decimal TotalAvailablePieces { get; set; }
		public decimal AvailableQuantity { get; set; }
		public decimal PurchasePrice { get; set; }
		public Int64 PriceListId { get; set; }
		public Int64 ParentLobId { get; set; }
        public  Int64 DefinitionId { get ; set;}
        public  Int64 ItemType { get ; set;}
        public Decimal PackSize { get; set; }
        public Decimal PackCount { get; set; }
        public string __TableName {
			get { return "GalmelioTransact_ItemBoM";}
		}
		/// <summary>
		/// With ascending order on ItemBoMId, ids 12, 4 and 8 list as 4, 8, 12.
		/// </summary>
		public SortList GetDefaultSort() {
			SortList objSorts = new SortList();
			objSorts.Add(new Sort("ItemBoMId", SortOrder.Ascending));
			return objSorts;
		}
		public override Select GetQuery()
		{
            // Each alias names the property that the joined column fills, so ci.itemname feeds
            // ChildItemName and pi.sku feeds ParentSKU. ci is the child item and pi is the parent
            // item. coalesce turns a null definitionid into 0, so the Int64 DefinitionId reads 0
            // for a line with no definition instead of a null.
            string[] columns = new string[]{
                "ci.itemname as childitemname",
                "ci.sku as childsku",
                "pi.itemname as parentitemname",
                "cuom.unitname as childunitname",
                "puom.unitname as parentunitname",
                "ib.itembomid",
                "ib.parentitemid",
                "ib.childitemid",
                "ib.quantity",
                "ib.isflexibleqty",
                "ib.installedappid",
                "ib.createdby",
                "ib.lastupdatedby",
                "ib.itemtype",
                "pi.sku as parentsku",
                "pp.lobid as parentlobid",
                "coalesce(ib.definitionid, 0) as definitionid",
                "ci.packsize",
                "ci.packcount"
            };
            // Both item joins are inner joins, so a line appears only when its parent and child
            // items both exist. Products and units use left outer joins, so a missing product or
            // unit keeps the line and leaves its unit names and parentlobid null. The final filter
            // keeps only lines whose itemtype is 0.
            return new Select("galmeliotransact_itembom ib").Columns(columns)
                .InnerJoin("galmeliotransact_items ci",Exp.EqColumns("ib.childitemid", "ci.itemid"))
                .InnerJoin("galmeliotransact_items pi",Exp.EqColumns("ib.parentitemid", "pi.itemid"))
                .LeftOuterJoin("galmeliotransact_products pp",Exp.EqColumns("pp.productid", "pi.productid"))
                .LeftOuterJoin("galmeliotransact_products cp",Exp.EqColumns("cp.productid", "ci.productid"))
                .LeftOuterJoin("galmeliotransact_unitofmeasurement puom", Exp.EqColumns("puom.unitid", "pp.unitid"))
                .LeftOuterJoin("galmeliotransact_unitofmeasurement cuom",  Exp.EqColumns("cuom.unitid", "cp.unitid"))
                .Where("ib.itemtype", 0);
		}
	}
}
