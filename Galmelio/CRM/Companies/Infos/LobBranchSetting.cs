/*
 * Reads the per-branch settings of a Lob, each paired with the name of the ledger that its first
 * setting value points to. __TableName names a view, but GetQuery builds the rows itself by
 * joining the ledgers table to the setting rows. The default sort is by LobBranchSettingId
 * ascending.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM;
using Unibase.Data.Sorting;

namespace Galmelio.CRM.Companies.Infos 
{
	public class LobBranchSetting: BaseInfo, IInfo
	{
		public enum Property
		{
			LobBranchSettingId,
			SettingName,
			SettingsName1,
			BranchId,
			LobId,
			SettingValue1,
			SettingValue2,
			BranchName,
			UpdateGuid,
			
		}

		#region Members
		public long LobBranchSettingId {get; set;}
		
		public string SettingName {get; set;}
		
		public long BranchId {get; set;}
		public long LobId {get; set;}
		public string SettingValue1 {get; set;}
		public string SettingValue2 {get; set;}
		public string SettingsText { get; set; }
		public string LedgerName { get; set; }
		public string SettingsName1 { get; set; }

		public string BranchName { get; set; }
		public string UpdateGuid { get; set; }
        #endregion

		#region IInfo Members
		public string __TableName {
			get {
				return "vw_GalmelioCrm_LobBranchSettingsInfo";
			}
		}
		
		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort(LobBranchSetting.Property.LobBranchSettingId.ToString(), SortOrder.Ascending));
			return sort;
		}
		
		public override Select GetQuery()
		{
			// The underscored columns are aliased to settingvalue1 and settingvalue2 so that they
			// line up with the SettingValue1 and SettingValue2 properties. SettingsText,
			// SettingsName1 and BranchName have no column in this list.
			string[] columns =
			{
				"galmeliotransact_ledgers.ledgername",
				 "galmeliotransact_lobledgersettings.lobbranchsettingid",
				  "galmeliotransact_lobledgersettings.settingname",
				  "galmeliotransact_lobledgersettings.branchid",
				   "galmeliotransact_lobledgersettings.lobid",
				    "galmeliotransact_lobledgersettings.settingvalue_2 AS settingvalue2",
				   "galmeliotransact_lobledgersettings.settingvalue_1 AS settingvalue1",
				    "galmeliotransact_lobledgersettings.updateguid"
			};
			 // The right outer join keeps every setting row, even when its settingvalue_1 matches
			 // no ledger; in that case ledgername is null. The ledger id is cast to varchar
			 // because settingvalue_1 holds text, so ledger 42 matches the string "42".
			 Select query = new Select("galmeliotransact_ledgers").Columns(columns).RightOuterJoin("galmeliotransact_lobledgersettings", Exp.EqColumns("cast(galmeliotransact_ledgers.ledgerid as varchar)","galmeliotransact_lobledgersettings.settingvalue_1"));
			
			return query;
			
		}
		#endregion
		
	}
}
