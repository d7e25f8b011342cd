/*
 * Read model for galmeliosupport_ticketissues, whose rows pair a TicketId with an IssueId.
 * GetQuery is a plain select, and GetDefaultSort orders by TicketIssueId ascending. The Property
 * enum names only TicketId and IssueId, not the TicketIssueId key or Installedappid.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class TicketIssue : BaseInfo, IInfo
	{
		#region Property Enum

		public enum Property
		{
			TicketId,
			IssueId
		}
		#endregion

		#region Public Variables

		public long TicketIssueId { get; set; }
		public long TicketId { get; set; }
		public long IssueId { get; set; }
		public long Installedappid { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_ticketissues";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("TicketIssueId", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_ticketissues");
		}
	}
}
