/*
 * Maps one row of galmeliotransact_hsns to typed properties, where __Id gives HsnId as the record
 * key and GetDefaultSort sets the default list order.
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
	public class Hsn : BaseInfo, IInfo
	{
		public enum Property
		{
			HsnId,
			HsnCode,
			Description,
		}
		public  Int64 HsnId { get ; set;}
		public Int64 __Id => HsnId; // ItemManager reads the key so
		public Galmelio.Transact.Taxes.Infos.TaxGroup GSTCategory { get; set; } // the GST category (its rate) of the code
		public  String HSNCode { get ; set;}
		public  String TaxSlabName { get ; set;}
		public  String Description { get ; set;}
		public  Int64 TaxSlabId { get ; set;}
		public  DateTime EffectiveDate { get ; set;}
		public string __TableName {
			get { return "galmeliotransact_hsns";}
		}
		public SortList GetDefaultSort() {
			SortList objSorts = new SortList();
			// With descending order on hsnid, rows with ids 5, 9 and 7 come back as 9, 7, 5.
			objSorts.Add(new Sort("hsnid", SortOrder.Descending));
			return objSorts;
		}
	}
}
