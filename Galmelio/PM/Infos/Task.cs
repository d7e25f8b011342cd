/*
 * Describes a task that exists both as a communication task and as a project-management task, with
 * its stage, project, milestone, group, series and people fields. GetQuery starts from
 * unibasecommunications_tasks and joins the project-management row, users, contacts, stages and
 * related tables. __TableName names a view, and GetDefaultSort orders by the TaskId enum name,
 * ascending. Several properties have no same-named column in that query, among them AcceptedDate,
 * AcceptedBy, RuleId, ParentTaskId, ClosedDate, Followers, Remarks and DocumentFiles.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;

namespace Galmelio.PM.Infos
{
    /// <summary>
    /// Represents a Task
    /// </summary>
    public class Task : BaseInfo, IInfo
    {
        /// <summary>
        /// Gets or sets TaskId Property
        /// </summary>
        
        public long TaskId { get; set; }

        /// <summary>
        /// Joined to unibase_stages, whose stagestatusid in turn links to unibase_stagestatus; the
        /// query also returns refstatusid from that row.
        /// </summary>
        public long StageId { get; set; }

        /// <summary>
        /// Nullable, like StartDate, ClosedDate and the actual dates, while AcceptedDate is not.
        /// </summary>
        public DateTime? DueDate { get; set; }
        
        /// <summary>
        /// A numeric id, while TaskType holds the tasktype column from the same task row.
        /// </summary>
        public int TaskTypeId { get; set; }

        public string TaskType { get; set; }
        
        public string Subject { get; set; }

        /// <summary>
        /// A contact name for the id in AssignedTo, and NULL when no contact matches, because that
        /// join is a left join.
        /// </summary>
        public string AssignedUser { get; set; }
        
        /// <summary>
        /// Non-nullable, unlike the other dates here, and the query selects no accepteddate column.
        /// </summary>
        public DateTime AcceptedDate { get; set; }

        public long AcceptedBy { get; set; }

        public long RuleId { get; set; }

        /// <summary>
        /// A column on the task row itself; the stage's separate status chain yields stagestatusid
        /// and refstatusid, which have no property here.
        /// </summary>
        public int TaskStatusId { get; set; }

        public long ParentTaskId { get; set; }

        public string SeriesName { get; set; }

        public DateTime? ClosedDate { get; set; }

        public DateTime? StartDate { get; set; }

        public string Body { get; set; }

        public long FromUserId { get; set; }

        public string Followers { get; set; }

        public string RefGuid { get; set; }

        public int ResultActionId { get; set; }           

        public long RuleActionId { get; set; }
        
        public string RefId { get; set; }

        public string Remarks { get; set; }

        public int PriorityId { get; set; }

        public string ParentTaskName { get; set; }

        /// <summary>
        /// Decimal, so fractional points pass through; Duration is decimal too, while TotalDuration
        /// is text.
        /// </summary>
        public decimal Points { get; set; }

        /// <summary>
        /// A non-nullable long, though the query reads installedappid from the left-joined project
        /// row.
        /// </summary>
        public long InstalledAppId { get; set; }

        /// <summary>
        /// Compared with galmeliocrm_contacts.contactid, while FromUserId is compared with
        /// unibasecmn_users.userid, so the two ids refer to different tables.
        /// </summary>
        public long AssignedTo { get; set; }

        public string Code { get; set; }

        public long SeriesId { get; set; }

        public string AlertTime { get; set; }

        public bool IsReopened { get; set; }

        /// <summary>
        /// No query column fills this list; as an auto-property with no initializer it is null
        /// until set.
        /// </summary>
        public List<Unibase.Platform.Files.Infos.DocumentFile> DocumentFiles { get; set; }

        public DateTime? ActualStartDate { get; set; }

        public DateTime? ActualEndDate { get; set; }

        /// <summary>
        /// Read from galmeliopm_tasks, so it keeps its value even when no galmeliopm_projects row
        /// matches, while projectname and installedappid come back NULL.
        /// </summary>
        public long ProjectId { get; set; }

        /// <summary>
        /// Also read from galmeliopm_tasks; taskgroupname and milestonename come from left joins
        /// and are NULL when the group or milestone row is missing.
        /// </summary>
        public long TaskGroupId { get; set; }

        public long MileStoneId { get; set; }

        /// <summary>
        /// Read straight from unibasecommunications_tasks.duration, unlike TotalDuration and
        /// Actual_Duration, which the query derives from date pairs.
        /// </summary>
        public decimal Duration { get; set; }

        /// <summary>
        /// Holds text from the query's CASE; the alerttime fallback is cast to character varying,
        /// so this is a string rather than a time span.
        /// </summary>
        public string TotalDuration { get; set; }

        /// <summary>
        /// The underscore matches the query alias actual_duration.
        /// </summary>
        public string Actual_Duration { get; set; }

        public DateTime? OnHoldDate { get; set; }

        /// <summary>
        /// A string, while RuleActionId and ResultActionId are numbers; the query selects no
        /// executedactionid column.
        /// </summary>
        public string ExecutedActionId { get; set; }

        public string Reason { get; set; }

        #region IInfo Members

        /// <summary>
        /// Has 32 members numbered 0 to 31. LinkedTo, Notes, CommentId, CommentTypeId and ToUserId
        /// have no property declared in this class, and both TaskSubject and Subject are present.
        /// Members become names through ToString, as GetDefaultSort does.
        /// </summary>
        public enum Property
        {
            TaskId = 0,
            TaskSubject = 1,
            LinkedTo = 2,
            DueDate = 3,
            StartDate = 4,
            RefGuid = 5,
            AssignedUser = 6,
            InstalledAppId = 7,
            Body = 8,
            AcceptedBy = 9,
            AcceptedDate = 10,
            ClosedDate = 11,
            Notes = 12,
            Points = 13,
            StatusId = 14,
            CommentId = 15,
            CommentTypeId = 16,
            ToUserId = 17,
            FromUserId = 18,
            TaskStatusId = 19,
            VersionGuid = 20,
            RefId = 21,
            TenantId = 22,
            StageId = 23,
            /// <summary>
            /// Separate from TaskSubject (1); the class declares a Subject property but no
            /// TaskSubject.
            /// </summary>
            Subject = 24,
            CreatedDate = 25,
            Code = 26,
            ParentTaskName = 27,
            SeriesId = 28,
            SeriesName = 29,
            RefStatusId = 30,
            ExecutedActionId = 31
        }

        /// <summary>
        /// Returns a fixed view name; GetQuery itself starts from the base table
        /// unibasecommunications_tasks.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_galmeliocommunications_taskinfo";
            }
        }

        #endregion

        /// <summary>
        /// The inner join on galmeliopm_tasks (pmtaskid) limits results to communication tasks that
        /// have a project-management row. The created-by user must also exist, or the task is
        /// dropped. The stages join is a left join, but the stagestatus inner join hangs off it, so
        /// a task with no stage, or with a stage that has no status row, is dropped as well. The
        /// milestone, task group, project, series, assignee and from-user joins are left joins, so
        /// their columns are NULL when the link is missing.
        /// </summary>
        public override Select GetQuery()
        {
            // The alias galmeliocrm_contacts_1 points at unibasecmn_users, so fromusername comes
            // from the users table, not from contacts. The alias galmeliocrm_contacts_2 is the
            // contacts table and supplies assigneduser. totalduration uses getdatediff(startdate,
            // duedate) only when both dates are set; otherwise it is alerttime cast to text.
            // actual_duration needs both actual dates, and otherwise is the literal '00:00:00'.
            // installedappid is read from the joined project, so it is NULL when the task has no
            // project.
            return new Select("unibasecommunications_tasks").            
            Columns("unibase_stages.stagename", "unibase_stages.stageid", "unibase_stages.stagestatusid", "unibase_stagestatus.refstatusid", "unibasecommunications_tasks.duedate", "unibasecommunications_tasks.fromuserid", "unibasecommunications_tasks.tasktypeid", "unibasecommunications_tasks.subject", "unibasecommunications_tasks.assignedto", "unibasecommunications_tasks.body", "unibasecommunications_tasks.taskstatusid", "unibasecommunications_tasks.tasktype", "unibasecommunications_tasks.ruleactionid", "unibasecommunications_tasks.refid", "unibasecommunications_tasks.refguid", "unibasecommunications_tasks.startdate", "unibasecommunications_tasks.accesstypeid", "unibasecommunications_tasks.versionguid", "unibasecommunications_tasks.createddate", "unibasecommunications_tasks.createdby", "unibasecommunications_tasks.lastupdateddate", "unibasecommunications_tasks.lastupdatedby", "unibasecommunications_tasks.latid", "unibasecommunications_tasks.lngid", "unibasecommunications_tasks.sourceid", "unibasecommunications_tasks.ownerid", "unibasecommunications_tasks.remoteid", "unibasecommunications_tasks.tenantid", "unibasecommunications_tasks.statusid", "unibasecommunications_tasks.stageupdateddate", "galmeliocrm_contacts_1.username AS fromusername", "galmeliocrm_contacts_2.contactname AS assigneduser", "unibasecommunications_tasks.points", "unibasecommunications_tasks.code", "unibasecommunications_tasks.alerttime", "unibase_stages.shortcode", "unibase_stages.colorcode", "unibasecommunications_tasks.seriesid", "unibase_series.seriesname", "unibasecommunications_tasks.priorityid", "unibasecommunications_tasks.taskid", "galmeliopm_tasks.taskgroupid", "galmeliopm_taskgroup.taskgroupname", "unibasecommunications_tasks.stricttask", "unibasecommunications_tasks.dependencytype", "galmeliopm_tasks.projectid", "galmeliopm_projects.projectname", "galmeliopm_tasks.milestoneid", "galmeliopm_milestones.milestonename", "galmeliopm_projects.installedappid", "unibasecommunications_tasks.taskid AS pk_id", "unibasecommunications_tasks.actualstartdate", "CASE WHEN unibasecommunications_tasks.startdate IS NOT NULL AND unibasecommunications_tasks.duedate IS NOT NULL THEN getdatediff(unibasecommunications_tasks.startdate, unibasecommunications_tasks.duedate) ELSE unibasecommunications_tasks.alerttime::character varying END AS totalduration", "CASE WHEN unibasecommunications_tasks.actualstartdate IS NOT NULL AND unibasecommunications_tasks.actualenddate IS NOT NULL THEN getdatediff(unibasecommunications_tasks.actualstartdate, unibasecommunications_tasks.actualenddate) ELSE '00:00:00'::character varying END AS actual_duration", "unibasecommunications_tasks.isreopened", "unibasecommunications_tasks.duration", "createdby.username AS createdbyname", "unibasecommunications_tasks.reason", "unibasecommunications_tasks.istaskpause", "unibasecommunications_tasks.timerstoppeddate", "unibasecommunications_tasks.actualenddate").            
            InnerJoin("galmeliopm_tasks", Exp.EqColumns("unibasecommunications_tasks.taskid", "galmeliopm_tasks.pmtaskid")).            
            InnerJoin("unibasecmn_users createdby", Exp.EqColumns("unibasecommunications_tasks.createdby", "createdby.userid")).
            LeftOuterJoin("galmeliopm_milestones", Exp.EqColumns("galmeliopm_milestones.milestoneid", "galmeliopm_tasks.milestoneid")).
            LeftOuterJoin("galmeliopm_taskgroup", Exp.EqColumns("galmeliopm_taskgroup.taskgroupid", "galmeliopm_tasks.taskgroupid")).
            LeftOuterJoin("galmeliopm_projects", Exp.EqColumns("galmeliopm_projects.projectid", "galmeliopm_tasks.projectid")).                    
            LeftOuterJoin("unibase_series", Exp.EqColumns("unibasecommunications_tasks.seriesid", "unibase_series.seriesid")).            
            LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_2", Exp.EqColumns("unibasecommunications_tasks.assignedto", "galmeliocrm_contacts_2.contactid")).            
            LeftOuterJoin("unibase_stages", Exp.EqColumns("unibasecommunications_tasks.stageid", "unibase_stages.stageid")).            
            InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid")).            
            LeftOuterJoin("unibasecmn_users galmeliocrm_contacts_1", Exp.EqColumns("unibasecommunications_tasks.fromuserid", "galmeliocrm_contacts_1.userid"));            
        }

        public SortList GetDefaultSort()
        {
            // Sorts ascending by the string "TaskId", the enum member's name, as the only key.
            return new SortList{new Sort(Property.TaskId.ToString(), Unibase.Data.Enums.SortOrder.Ascending)};        
        }
    }
}
