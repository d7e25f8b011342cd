/*
 * Read model for issue groups. GetQuery builds a plain select on galmeliosupport_issuegroups, and
 * GetDefaultSort orders by issuegroupid ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class IssueGroup : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			IssueGroupId,
			IssueGroupname
		}
		#endregion

		#region Public Variables

		public long IssueGroupId { get; set; }
		public string IssueGroupname { get; set; }
		/// <summary>
		/// GetQuery joins no other table, so the query itself never fills this list.
		/// </summary>
		public List<Issue> IssueList { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_issuegroups";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("issuegroupid", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_issuegroups");
		}
	}
}
