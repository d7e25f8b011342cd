/*
 * Read model for the levels table; each level belongs to a level group through LevelGroupId.
 * GetQuery is a plain select with no joins, and GetDefaultSort orders by levelid ascending. The
 * Property enum names only four of the seven properties, leaving out LevelIndex, LevelMemberTypeId
 * and InstalledAppId.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class Level : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			LevelId,
			LevelName,
			LevelGroupId,
			RoleIds
		}
		#endregion

		#region Public Variables

		public long LevelId { get; set; }
		public string LevelName { get; set; }
		public long LevelGroupId { get; set; }
		public string RoleIds { get; set; }
		public int LevelIndex { get; set; }
		public int LevelMemberTypeId { get; set; }
		public long InstalledAppId { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_levels";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("levelid", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_levels");
		}
	}
}
