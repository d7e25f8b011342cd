/*
 * View linking each issue group to the users in its level groups. GetQuery chains two inner joins:
 * issue group to level group on issuegroupid, then level group to level member on levelgroupid. An
 * issue group with no level groups, or with groups that have no members, therefore yields no row.
 * __TableName is empty, so the rows come only from this joined query.
 */
using System;
using System.Linq.Expressions;
using Unibase.Core;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Support.Infos
{
	public class LevelMemberUsers : BaseInfo, IInfo
	{
		#region Property Enum

		public enum Property
		{
			IssueGroupId,
			LevelGroupId,
			UserId
		}
		#endregion

		#region Public Variables

		public long IssueGroupId { get; set; }
		public long LevelGroupId { get; set; }
		public long UserId { get; set; }
		public long LevelMemberId { get; set; }
		#endregion

		public string __TableName => "";

		public SortList GetDefaultSort()
		{
			var sort = new SortList();
			sort.Add(new Sort("levelmemberid", SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			// Each column is table-qualified because issuegroupid and levelgroupid each appear in
			// two of the joined tables. For example, one issue group with two level groups of
			// three members each gives six rows.
			string[] cols = { "galmeliosupport_issuegroups.issuegroupid", "galmeliosupport_levelgroups.levelgroupid", "galmeliosupport_levelmembers.userid", "galmeliosupport_levelmembers.levelmemberid" };
			var q = new Select("galmeliosupport_issuegroups")
				.Columns(cols).InnerJoin("galmeliosupport_levelgroups",
				Exp.EqColumns("galmeliosupport_issuegroups.issuegroupid", "galmeliosupport_levelgroups.issuegroupid"))
				.InnerJoin("galmeliosupport_levelmembers", Exp.EqColumns("galmeliosupport_levelgroups.levelgroupid", "galmeliosupport_levelmembers.levelgroupid"));
			return q;
		}
	}
}
