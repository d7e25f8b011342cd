/*
 * Read model for ticket groups, read by a plain select on galmeliosupport_ticketgroups with no
 * joins and ordered by ticketgroupid ascending. Ticket rows carry a ticketgroupid column of the
 * same long type as TicketGroupId here.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class TicketGroup : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			TicketGroupId,
			TicketGroupname,
			AppId,
			ParentGroupId,
			StatusId,
		}
		#endregion

		#region Public Variables

		public long TicketGroupId { get; set; }
		public string TicketGroupname { get; set; }
		public long AppId { get; set; }
		public long ParentGroupId { get; set; }
		public long TicketTagId { get; set; }
		public long TagId { get; set; }
		public long TagCategoryId { get; set; }
		public long LoBId { get; set; }

		public long SeriesId { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Typed as string here, unlike the long IssueGroupId in IssueGroup and IssueGroupEntity.
		/// </summary>
		public string IssueGroupId { get; set; }
		public long SupportSettingId { get; set; }
		public bool EnableMap { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_ticketgroups";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("ticketgroupid", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_ticketgroups");
		}
	}
}
