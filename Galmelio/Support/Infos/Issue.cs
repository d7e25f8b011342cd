/*
 * Read model for the issues table. GetQuery builds a plain select on galmeliosupport_issues with
 * no joins, and GetDefaultSort orders by issueid ascending. IssueGroupId ties each issue to an
 * IssueGroup, whose IssueList is typed to hold Issue objects.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class Issue : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			IssueId,
			Issuename,
			IssueGroupId
		}
		#endregion

		#region Public Variables

		public long IssueId { get; set; }
		public string Issuename { get; set; }
		public long IssueGroupId { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_issues";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("issueid", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_issues");
		}
	}
}
