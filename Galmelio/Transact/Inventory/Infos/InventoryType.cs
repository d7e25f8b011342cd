/*
 * Maps an inventory type id and name to the GalmelioTransact_InventoryTypes table; unlike the
 * other classes here it builds no select of its own, and its default sort is by InventoryTypeId
 * descending.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Platform = Unibase.Platform.Data;
using System.Dynamic;

namespace Galmelio.Transact.Inventory.Infos
{
	public class InventoryType :BaseInfo , IInfo
	{
		public enum Property
		{
			InventoryTypeId,
			InventoryTypName
		}
		public long InventoryTypeId { get; set; }
		public string InventoryTypName { get; set; }
        public string __TableName
		{
			get
			{
				return "GalmelioTransact_InventoryTypes";
			}
		}
		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			sort.Add(new Sort(nameof(Property.InventoryTypeId), SortOrder.DESC));
			return sort;
		}
	}
}
