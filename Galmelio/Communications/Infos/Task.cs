/*
 * Describes one task record and how it is read. The properties hold a row's fields. GetQuery
 * builds a select on unibasecommunications_tasks, joined to users, priorities, series, contacts,
 * the parent task, stages and stage status. GetDefaultSort orders results by TaskId. The class
 * derives from BaseInfo, implements IInfo and overrides GetQuery, so the platform can ask it for
 * its query, table name and default sort without knowing the columns. Several columns are renamed
 * in the select, such as assignto, pk_id, parenttaskname and fromusername.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

namespace Galmelio.Communications.Infos
{
    
    /// <summary>
    /// Holds one task row; the only constructor takes no arguments, so an instance starts empty and
    /// is filled through the property setters.
    /// </summary>
    public class Task: Unibase.Platform.Data.BaseInfo, Unibase.Platform.Data.IInfo
    { 
		/// <summary>
		/// Member names follow column names, but the set is not the same as the properties below:
		/// StageId, RefStatusId and VersionGuid are listed without a property of that name, and
		/// properties such as DueDate, Duration and IsReopened have no member here.
		/// </summary>
		public enum Property
		{
			TaskId,
			SeriesId,
			Subject,
			Body,
			Code,
			InstalledAppId,
			FromUserId,
			AcceptedBy,
			AcceptedDate,
			ClosedDate,
			TaskUrl,
			WorkflowId,
			TaskStatusId,
			RuleId,
			ParentTaskId,
			MaxResTime,
			AssignedRoles,
			AssignedUsers,
			RejectStageId,
			ApproveStageId,
			DelayTime,
			RuleActionId,
			RefId,
			RefGuid,
			AccessTypeId,
			StageId,
			StageUpdatedDate,
			ReasonId,
			Remarks,
			AssignedTo,
			ExecutedActionId,
			StartDate,
			Points,
			Followers,
			AlertTime,
			PriorityId,
			AssignedUser,
			SeriesName,
			AssignTo,
			ImageUrl,
			RefStatusId,
			VersionGuid,
			ParentRefGuid,
		}
		
		public long TaskId{ get; set;}		
		public long SeriesId{ get; set;}		
		public string Subject{ get; set;}		
		public string Body{ get; set;}		
		public string Code{ get; set;}		
		public long InstalledAppId{ get; set;}		
		public long FromUserId{ get; set;}		
		public long AcceptedBy{ get; set;}		
		/// <summary>
		/// Dates that may be absent are Nullable&lt;DateTime&gt;, so null means no date;
		/// StageUpdatedDate is a plain DateTime and has no null state of its own.
		/// </summary>
		public Nullable<DateTime> AcceptedDate{ get; set;}		
		public Nullable<DateTime> ClosedDate{ get; set;}		
		public string TaskUrl{ get; set;}		
		public int WorkflowId{ get; set;}		
		public int TaskStatusId{ get; set;}		
		public long RuleId{ get; set;}		
		public long ParentTaskId{ get; set;}		
		public Nullable<DateTime> MaxResTime{ get; set;}		
		public string AssignedRoles{ get; set;}		
		public string AssignedUsers{ get; set;}		
		public long RejectStageId{ get; set;}		
		public long ApproveStageId{ get; set;}		
		public int DelayTime{ get; set;}		
		public long RuleActionId{ get; set;}		
		public string RefId{ get; set;}		
		public string RefGuid{ get; set;}		
		public int AccessTypeId{ get; set;}		
		public DateTime StageUpdatedDate{ get; set;}		
		public long ReasonId{ get; set;}		
		public string Remarks{ get; set;}		
		public long AssignedTo{ get; set;}		
		public string ExecutedActionId{ get; set;}		
		public Nullable<DateTime> StartDate{ get; set;}		
		public decimal Points{ get; set;}		
		public string Followers{ get; set;}		
		public string AlertTime{ get; set;}		
		public int PriorityId{ get; set;}		
		public decimal Duration{ get; set;}	
		public decimal ActualDuration{ get; set;}		
		public string AssignedUser{ get; set;}		
		public string SeriesName{ get; set;}		
		public long AssignTo{ get; set;}		
		public string ImageUrl{ get; set;}		
		public int TaskTypeId{ get; set;}		
		public string TaskType{ get; set;}		
		public Nullable<DateTime> DueDate{ get; set;}		
		public bool IsReopened{ get; set;}		
		public long ApprovalFormId{ get; set;}		
		public long ApprovalFormPkId{ get; set;}		
		public long RejectFormId{ get; set;}		
		public long RejectFormPkId{ get; set;}		
		public string ConfirmKeyText{ get; set;}		
		public string RejectKeyText{ get; set;}		
		public string ParentRefGuid{ get; set;}		
		public Nullable<DateTime> ActualStartDate{ get; set;}		
		public Nullable<DateTime> ActualEndDate{ get; set;}
		
	
		/// <summary>
		/// Names a view, while GetQuery reads from the base table unibasecommunications_tasks with
		/// its own joins, so the two are separate sources of task data.
		/// </summary>
		public string __TableName { get { return "vw_galmeliocommunications_taskinfo";}}		
           
        /// <summary>
        /// Builds a new SortList on every call holding a single Sort on TaskId; no direction is
        /// passed, so the order is whatever Sort uses by default.
        /// </summary>
        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            var sortlist=new SortList();
            sortlist.Add(new Sort("TaskId"));
            return sortlist;	
        }
        
		
		/// <summary>
		/// A fresh Select is built on each call, so conditions one caller adds to the returned
		/// query do not carry over to the next call.
		/// </summary>
		public override Unibase.Data.Sql.Select GetQuery()
		{			
			// assignedto is read both as itself and as assignto, matching the AssignedTo and AssignTo
			// properties, while AssignedUser comes from the assignee contact's contactname.
			var columns = new string[] { "unibasecommunications_tasks.duedate", "unibasecommunications_tasks.fromuserid", "unibasecommunications_tasks.tasktypeid", "unibasecommunications_tasks.subject", "unibasecommunications_tasks.body", "unibasecommunications_tasks.acceptedby", "unibasecommunications_tasks.accepteddate", "unibasecommunications_tasks.closeddate", "unibasecommunications_tasks.taskurl", "unibasecommunications_tasks.workflowid", "unibasecommunications_tasks.taskstatusid", "unibasecommunications_tasks.ruleid", "unibasecommunications_tasks.parenttaskid", "unibasecommunications_tasks.rejectformid", "unibasecommunications_tasks.rejectformpkid", "unibasecommunications_tasks.parentrefguid", "unibasecommunications_tasks.actualstartdate", "unibasecommunications_tasks.actualenddate", "unibasecommunications_tasks.confirmkeytext", "unibasecommunications_tasks.rejectkeytext", "unibasecommunications_tasks.maxrestime", "unibasecommunications_tasks.assignedroles", "unibasecommunications_tasks.assignedusers", "unibasecommunications_tasks.rejectstageid", "unibasecommunications_tasks.approvalformid", "unibasecommunications_tasks.approvalformpkid", "unibasecommunications_tasks.approvestageid", "unibasecommunications_tasks.tasktype", "unibasecommunications_tasks.installedappid", "unibasecommunications_tasks.delaytime", "unibasecommunications_tasks.ruleactionid", "unibasecommunications_tasks.refid", "unibasecommunications_tasks.refguid", "unibasecommunications_tasks.startdate", "unibasecommunications_tasks.accesstypeid", "unibasecommunications_tasks.versionguid", "unibasecommunications_tasks.createddate", "unibasecommunications_tasks.createdby", "unibasecommunications_tasks.lastupdateddate", "unibasecommunications_tasks.lastupdatedby", "unibasecommunications_tasks.latid", "unibasecommunications_tasks.lngid", "unibasecommunications_tasks.sourceid", "unibasecommunications_tasks.ownerid", "unibasecommunications_tasks.remoteid", "unibasecommunications_tasks.tenantid", "unibasecommunications_tasks.statusid", "unibasecommunications_tasks.stageupdateddate", "unibasecommunications_tasks.reasonid", "unibasecommunications_tasks.stageid", "unibasecommunications_tasks.isreopened", "unibasecommunications_tasks.duration", "unibasecommunications_tasks.executedactionid", "unibasecommunications_tasks.assignedto", "unibasecommunications_tasks.assignedto AS assignto", "unibasecommunications_tasks.remarks", "unibasecommunications_tasks.points", "unibasecommunications_tasks.followers", "unibasecommunications_tasks.actualduration", "unibasecommunications_tasks.code", "unibasecommunications_tasks.alerttime", "unibasecommunications_tasks.seriesid", "unibasecommunications_tasks.priorityid", "galmeliocrm_taskpriorities.priorityname", "unibasecommunications_tasks.taskid", "unibasecommunications_tasks.taskid AS pk_id", "unibasecommunications_tasks_1.subject AS parenttaskname", "galmeliocrm_contacts_1.username AS fromusername", "galmeliocrm_contacts_2.contactname AS assigneduser", "unibase_stages.shortcode", "unibase_stages.colorcode", "unibase_stages.stagename", "unibase_stages.stagestatusid", "unibase_stagestatus.refstatusid", "unibase_series.seriesname", "createdby.username AS createdbyname"};	
			// Every column is qualified with its table or alias because joined tables share names,
			// such as subject in both task aliases; taskid is also returned a second time as
			// pk_id.
			var qry = new Select("unibasecommunications_tasks").Columns(columns);			
			// The only inner join: a task whose createdby matches no userid in unibasecmn_users is
			// dropped from the result, while every other join keeps the row and fills nulls.
			qry.InnerJoin("unibasecmn_users createdby", Exp.EqColumns("unibasecommunications_tasks.createdby", "createdby.userid")); 			
			// A priorityid with no matching taskpriorityid keeps the task but leaves priorityname
			// null.
			qry.LeftOuterJoin("galmeliocrm_taskpriorities", Exp.EqColumns("unibasecommunications_tasks.priorityid", "galmeliocrm_taskpriorities.taskpriorityid")); 
			// Same rule for series: an unmatched seriesid gives a null seriesname.
			qry.LeftOuterJoin("unibase_series", Exp.EqColumns("unibasecommunications_tasks.seriesid", "unibase_series.seriesid")); 
			// The alias galmeliocrm_contacts_2 joins contacts on assignedto; a task with no
			// matching contact keeps its row with a null assigneduser.
			qry.LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_2", Exp.EqColumns("unibasecommunications_tasks.assignedto", "galmeliocrm_contacts_2.contactid")); 
			// Self join on the task table under the alias unibasecommunications_tasks_1 to fetch
			// the parent's subject as parenttaskname; for example, a task with parenttaskid 12
			// shows the subject of task 12, and if no task has id 12 the name is null.
			qry.LeftOuterJoin("unibasecommunications_tasks unibasecommunications_tasks_1", Exp.EqColumns("unibasecommunications_tasks.parenttaskid", "unibasecommunications_tasks_1.taskid")); 
			qry.LeftOuterJoin("unibase_stages", Exp.EqColumns("unibasecommunications_tasks.stageid", "unibase_stages.stageid")); 
			// Stage status is reached through unibase_stages.stagestatusid rather than from the
			// task, so this join must follow the stages join; a task with no matching stage gets
			// nulls for the stage columns and for refstatusid.
			qry.LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid")); 
			// Despite its alias, galmeliocrm_contacts_1 is the users table unibasecmn_users,
			// matched on fromuserid to userid, and it supplies fromusername from username.
			qry.LeftOuterJoin("unibasecmn_users galmeliocrm_contacts_1", Exp.EqColumns("unibasecommunications_tasks.fromuserid", "galmeliocrm_contacts_1.userid")); 
			
			return qry;
		}
		
		
		/// <summary>
		/// Leaves every property at its default: null strings and dates, zero numbers and false for
		/// IsReopened.
		/// </summary>
		public Task()
		{
		}
		
		
		/* Table Schema
		
		taskid	bigint
		seriesid	bigint
		subject	varchar
		body	varchar
		code	varchar
		installedappid	bigint
		fromuserid	bigint
		acceptedby	bigint
		accepteddate	datetime
		closeddate	datetime
		taskurl	varchar
		workflowid	int
		taskstatusid	int
		ruleid	bigint
		parenttaskid	bigint
		maxrestime	datetime
		assignedroles	varchar
		assignedusers	varchar
		rejectstageid	bigint
		approvestageid	bigint
		delaytime	int
		ruleactionid	bigint
		refid	varchar
		refguid	varchar
		accesstypeid	int
		versionguid	varchar
		createddate	datetime
		createdby	bigint
		lastupdateddate	datetime
		lastupdatedby	bigint
		latid	decimal
		lngid	decimal
		sourceid	bigint
		ownerid	bigint
		remoteid	bigint
		tenantid	bigint
		statusid	numeric
		stageupdateddate	datetime
		reasonid	bigint
		stageid	bigint
		remarks	varchar
		assignedto	bigint
		executedactionid	varchar
		startdate	datetime
		points	decimal
		followers	varchar
		alerttime	varchar
		priorityid	int
		duration	decimal
		actualduration	decimal
		tasktypeid	int
		tasktype	varchar
		duedate	datetime
		isreopened	bool
		approvalformid	bigint
		approvalformpkid	bigint
		rejectformid	bigint
		rejectformpkid	bigint
		confirmkeytext	varchar
		rejectkeytext	varchar
		parentrefguid	varchar
		actualstartdate	datetime
		actualenddate	datetime

		*/
	}
}
