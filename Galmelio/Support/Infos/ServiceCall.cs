/*
 * Read model for service calls. GetQuery adds the parent ticket's number, creation date and
 * creator name, the stage's name, colour and short code, and the agent's contact name plus default
 * phone and email. It also adds the app keys of both the call's and the ticket's installed apps.
 * Every join is a left outer join, so a call whose ticket, stage, agent or app is missing still
 * comes back, with those joined columns null. GetDefaultSort orders by ServiceCallNo ascending.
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
	public class ServiceCall : BaseInfo, IInfo
	{
		#region Property Enum

		public enum Property
		{
			ServiceCallId,
			VersionGuid,
			TicketId,
			ServiceAgentId,
			CallDate,
			ClosedDate,
			ArrivedDate,
			StartDate,
			ServiceCallStatusId
		}
		#endregion

		#region Public Variables

		public long ServiceCallId { get; set; }
		public string ServiceCallNo { get; set; }
		public int Integerpart { get; set; }
		/// <summary>
		/// Joined to galmeliosupport_tickets.ticketid; the ticket number, the ticket creator and
		/// the ticket's installed app all come through this link.
		/// </summary>
		public long TicketId { get; set; }
		public string TicketNo { get; set; }
		public DateTime CallDate { get; set; }
		public DateTime ClosedDate { get; set; }
		public DateTime ArrivedDate { get; set; }
		public DateTime StartDate { get; set; }
		public int ServiceCallStatusId { get; set; }
		/// <summary>
		/// GetQuery matches this against galmeliocrm_contacts.contactid, so the agent is looked up
		/// as a CRM contact and not as a user.
		/// </summary>
		public long ServiceAgentId { get; set; }
		public long ReasonId { get; set; }
		/// <summary>
		/// Joined to unibase_stages, which supplies stagename, colorcode and shortcode; this class
		/// has no properties of those names.
		/// </summary>
		public long StageId { get; set; }
		/// <summary>
		/// This property is spelled SatgeUpdatedDate while the column is stageupdateddate. The
		/// query also selects that column aliased satgeupdateddate, so mapping by name fills it.
		/// </summary>
		public DateTime SatgeUpdatedDate { get; set; }
		public long DocumnetId { get; set; }
		public long Installedappid { get; set; }
		/// <summary>
		/// Comes from the joined ticket row under the alias ticketinstalledappid. Installedappid
		/// holds the call's own installedappid instead.
		/// </summary>
		public long TicketInstalledappid { get; set; }
		/// <summary>
		/// ServiceCallAppkeyId and TicketAppkeyId both come from unibase_installedapps. The second
		/// join gives that table the alias installedapp so the ticket's app is looked up apart from
		/// the call's.
		/// </summary>
		public long ServiceCallAppkeyId { get; set; }
		public long TicketAppkeyId { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_servicecalls";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("ServiceCallNo", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			var sql = new Select("galmeliosupport_servicecalls");
			// The key is read twice, once aliased pk_id and once as servicecallid. Joined columns
			// get aliases such as ticketdate, ticketcreatedname and servicecallagentname, which
			// keep them apart from the call's own createddate and other same-named columns.
			string[] Cols = { "galmeliosupport_servicecalls.servicecallid AS pk_id", "galmeliosupport_servicecalls.servicecallid", "galmeliosupport_servicecalls.servicecallno",
							"galmeliosupport_servicecalls.integerpart", "galmeliosupport_servicecalls.ticketid", "galmeliosupport_tickets.ticketno", "unibasecmn_users.username AS ticketcreatedname",
							"galmeliosupport_tickets.createddate AS ticketdate", "galmeliosupport_servicecalls.calldate", "galmeliosupport_servicecalls.closeddate", "galmeliosupport_servicecalls.servicecallstatusid",
							"galmeliosupport_servicecalls.serviceagentid", "galmeliocrm_contacts.contactname AS servicecallagentname", "galmeliocrm_contactnumbers.phonenumber AS servicecallagentphone",
							"galmeliocrm_contactemails.emailaddress AS servicecallagentemail","galmeliosupport_servicecalls.arriveddate", "galmeliosupport_servicecalls.startdate",
							"galmeliosupport_servicecalls.reasonid", "galmeliosupport_servicecalls.stageid", "unibase_stages.stagename", "unibase_stages.colorcode","unibase_stages.shortcode", "galmeliosupport_servicecalls.stageupdateddate",
							"galmeliosupport_servicecalls.stageupdateddate AS satgeupdateddate",
							"galmeliosupport_servicecalls.createddate","galmeliosupport_servicecalls.createdby", "galmeliosupport_servicecalls.tenantid", "galmeliosupport_servicecalls.versionguid", 
							"galmeliosupport_servicecalls.statusid", "galmeliosupport_servicecalls.lastupdateddate", "galmeliosupport_servicecalls.lastupdatedby",
							"galmeliosupport_servicecalls.latid", "galmeliosupport_servicecalls.lngid", "galmeliosupport_servicecalls.ownerid", "galmeliosupport_servicecalls.remoteid",
							"galmeliosupport_servicecalls.sourceid", "galmeliosupport_servicecalls.ipaddress", "galmeliosupport_servicecalls.deviceid",
							"galmeliosupport_servicecalls.installedappid","galmeliosupport_tickets.installedappid AS ticketinstalledappid",
							"unibase_installedapps.appkeyid AS servicecallappkeyid","installedapp.appkeyid AS ticketappkeyid"};

			// Join order matters. The users join and the aliased installedapp join read
			// galmeliosupport_tickets columns, and the email and number joins read
			// galmeliocrm_contacts columns, so each must follow the table it reads. Agent details
			// come only through the contact's defaultemailid and defaultnumberid.
			return sql.Columns(Cols)
				.LeftOuterJoin("galmeliosupport_tickets", Exp.EqColumns("galmeliosupport_servicecalls.ticketid", "galmeliosupport_tickets.ticketid"))
				.LeftOuterJoin("unibasecmn_users", Exp.EqColumns("galmeliosupport_tickets.createdby", "unibasecmn_users.userid"))
				.LeftOuterJoin("unibase_installedapps", Exp.EqColumns("galmeliosupport_servicecalls.installedappid", "unibase_installedapps.installedappid"))
				.LeftOuterJoin("unibase_installedapps installedapp", Exp.EqColumns("installedapp.installedappid", "galmeliosupport_tickets.installedappid"))
				.LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliosupport_servicecalls.stageid", "unibase_stages.stageid"))
				.LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliosupport_servicecalls.serviceagentid", "galmeliocrm_contacts.contactid"))
				.LeftOuterJoin("galmeliocrm_contactemails", Exp.EqColumns("galmeliocrm_contacts.defaultemailid", "galmeliocrm_contactemails.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"));

		}
	}
}
