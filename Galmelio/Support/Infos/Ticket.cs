/*
 * Read model for support tickets. GetQuery adds the contact's user name, the tag name, the stage
 * name, the stage status's refstatusid, name and appkeyid, and the priority name. All are left
 * outer joins, so a ticket with no match in one of those tables still appears. GetDefaultSort
 * orders by TicketNo ascending.
 */
using System;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class Ticket : BaseInfo, IInfo
	{
		#region Property Enum

		public enum Property
		{
			TicketId,
			UserId,
			Versionguid,
			TicketGroupId,
			CreatedBy,
			AcceptedBy,
			RefStatusId,
			AcceptedDate,
			ClosedBy,
			ClosedDate,
			StageId,
		}
		#endregion

		#region Public Variables

		public long TicketId { get; set; }
		public string TicketNo { get; set; }
		public long SeriesId { get; set; }
		public string Description { get; set; }
		public long TicketGroupId { get; set; }
		public string photourl { get; set; }
		/// <summary>
		/// Joined to unibasecmn_users.userid, so the contact is looked up as a platform user; its
		/// username comes back aliased contactname.
		/// </summary>
		public long ContactId { get; set; }
		public long PriorityId { get; set; }
		public long Installedappid { get; set; }
		public long LevelId { get; set; }
		public long AllocatedTo { get; set; }
		public long AcceptedBy { get; set; }
		public DateTime AcceptedDate { get; set; }
		public long ClosedBy { get; set; }
		public DateTime ClosedDate { get; set; }
		public string ResolutionText { get; set; }
		public DateTime SatgeUpdateDate { get; set; }
		public long DocumnetId { get; set; }
		/// <summary>
		/// Read from unibase_stagestatus, reached through the ticket's stage, not from the ticket
		/// row. The value is null in the result when StageId finds no stage or the stage finds no
		/// status.
		/// </summary>
		public long RefStatusId { get; set; }
		public long StageId { get; set; }
		/// <summary>
		/// StageStatusName and AppKeyId also come from unibase_stagestatus, so AppKeyId here is the
		/// stage status's app key, not the installed app's.
		/// </summary>
		public string StageStatusName { get; set; }
		public long AppKeyId { get; set; }
		public string Latitude { get; set; }
		public string Longitude { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_tickets";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("TicketNo", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			// ticketid is read twice, aliased pk_id and under its own name. Columns are
			// table-qualified because joined tables share names such as stageid and tagid, and the
			// user's username is renamed contactname.
			string[] Cols = { "galmeliosupport_tickets.ticketid AS pk_id", "galmeliosupport_tickets.ticketid", "galmeliosupport_tickets.ticketno", "galmeliosupport_tickets.seriesid",
							"galmeliosupport_tickets.documentid", "galmeliosupport_tickets.resolutiontext", "galmeliosupport_tickets.closeddate", "galmeliosupport_tickets.closedby",
							"galmeliosupport_tickets.accepteddate","galmeliosupport_tickets.acceptedby", "galmeliosupport_tickets.allocatedto","galmeliosupport_tickets.priorityid",
							"galmeliosupport_tickets.allocatedto", "galmeliosupport_priorities.priorityname","galmeliosupport_tickets.tenantid", "galmeliosupport_tickets.versionguid",
							"galmeliosupport_tickets.statusid ", "galmeliosupport_tickets.createdby", "galmeliosupport_tickets.contactid", "galmeliosupport_tickets.tagid" ,"galmeliosupport_tickets.ticketgroupid",
							"galmeliosupport_tickets.photourl", "galmeliosupport_tickets.createddate", "galmeliosupport_tickets.lastupdateddate", "galmeliosupport_tickets.lastupdatedby",
							"galmeliosupport_tickets.latid", "galmeliosupport_tickets.lngid", "galmeliosupport_tickets.ownerid", "galmeliosupport_tickets.remoteid",
							"galmeliosupport_tickets.sourceid", "galmeliosupport_tickets.ipaddress", "galmeliosupport_tickets.deviceid", "galmeliosupport_tickets.installedappid",
							"galmeliosupport_tickets.code","galmeliosupport_tickets.description","galmeliosupport_tickets.stageid",
							"galmeliosupport_tickets.latitude","galmeliosupport_tickets.longitude",
							"unibasecmn_users.username AS contactname","unibasecmn_tags.tagname",
							"unibase_stages.stagename","unibase_stagestatus.refstatusid","unibase_stagestatus.stagestatusname","unibase_stagestatus.appkeyid"};

			// The stagestatus join must follow the stages join, since its condition reads
			// unibase_stages.stagestatusid. If a ticket's stageid matches no stage row, the ticket
			// still returns, with stagename, refstatusid, stagestatusname and appkeyid all null.
			return new Select("galmeliosupport_tickets")
                .Columns(Cols)
                .LeftOuterJoin("unibasecmn_users", Exp.EqColumns("galmeliosupport_tickets.contactid", "unibasecmn_users.userid"))
                .LeftOuterJoin("unibasecmn_tags", Exp.EqColumns("galmeliosupport_tickets.tagid", "unibasecmn_tags.tagid"))
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliosupport_tickets.stageid", "unibase_stages.stageid"))
                .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
                .LeftOuterJoin("galmeliosupport_priorities", Exp.EqColumns("galmeliosupport_tickets.priorityid", "galmeliosupport_priorities.priorityid"));
        }
	}
}
