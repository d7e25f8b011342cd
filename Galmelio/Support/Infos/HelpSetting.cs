using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	/// <summary>
	/// Info for one row of galmeliohelp_helpsettings, which sits under a different table prefix
	/// from the other support infos.
	/// </summary>
	public class HelpSetting : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			HelpSettingId,
		}
		#endregion

		#region Public Variables

		public long HelpSettingId { get; set; }
		public long RoleId { get; set; }
		public long BranchId { get; set; }
		#endregion

		public string __TableName => "galmeliohelp_helpsettings";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			// Newest settings come first, because a higher helpsettingid sorts earlier.
			sort.Add(new Sort("helpsettingid", Unibase.Data.Enums.SortOrder.Descending));
			return sort;
		}

		public override Select GetQuery()
		{
			// Plain select with no joins, so only this table's own columns come back.
			return new Select("galmeliohelp_helpsettings");
		}
	}
}
