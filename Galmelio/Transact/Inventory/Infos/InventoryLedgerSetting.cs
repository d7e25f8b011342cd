/*
 * Holds a credit and a debit account for each LobId, BranchId and setting type, read straight from
 * the inventory ledger settings table with no joins; the default sort is ascending by setting id.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.Dynamic;

namespace Galmelio.Transact.Inventory.Infos
{
	public class InventoryLedgerSetting :BaseInfo , IInfo
	{
		public enum Property
		{
			InventoryLedgerSettingId,
			LobId,
			BranchId,
			InventoryLedgerSettingTypeId
		}
		public long InventoryLedgerSettingId { get; set; }
		public long CreditAccount { get; set; }
		public long DebitAccount { get; set; }
		public long LobId { get; set; }
		public long BranchId { get; set; }
		public int InventoryLedgerSettingTypeId { get; set; }
        public string __TableName
		{
			get
			{
				return "galmeliotransact_inventoryledgersettings";
			}
		}
		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			// The sort key is the lower-case column name written out, not a nameof of the Property
			// member.
			sort.Add(new Sort("inventoryledgersettingid", SortOrder.ASC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery()
		{
			// All seven columns go in as one comma-separated string; lastupdateddate is selected
			// although the class has no property for it.
			Select select = new Select("galmeliotransact_inventoryledgersettings")
				.Columns(
					"inventoryledgersettingid,inventoryledgersettingtypeid,creditaccount,debitaccount,lobid,branchid,lastupdateddate"
				);
	
			return select;
		}
	}
}
