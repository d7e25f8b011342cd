/*
 * Read model for level members, each tied to a level and a level group and carrying a user and
 * role. GetQuery is a plain select on galmeliosupport_levelmembers, and GetDefaultSort orders by
 * LevelMemberId ascending.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class LevelMember : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			LevelMemberId,
			LevelId,
			LevelGroupId,
			UserId,
			RoleId
		}
		#endregion

		#region Public Variables

		public long LevelMemberId { get; set; }
		public long RoleId { get; set; }
		public long UserId { get; set; }
		public long LevelGroupId { get; set; }
		public long LevelId { get; set; }
		public long Status { get; set; }
		public long DesignationId { get; set; }
		/// <summary>
		/// GetQuery reads only galmeliosupport_levelmembers and joins nothing, so DesignationName,
		/// UserName and similar descriptive fields come back only if that table has matching
		/// columns.
		/// </summary>
		public string DesignationName { get; set; }
		public string UserName { get; set; }
		public int LevelMemberTypeId { get; set; }
		public bool IsRole { get; set; }
		public long UserInstalledAppId { get; set; }
		public long InstalledAppId { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_levelmembers";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("LevelMemberId", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_levelmembers");
		}
	}
}
