/*
 * Describes one project with its manager, series, group and stage details, as read through a
 * joined query. GetQuery starts from galmeliopm_projects and adds group, status, manager contact,
 * employee, designation, series and stage rows. __TableName names a separate view, and
 * GetDefaultSort orders by the ProjectId enum name. The four task counts and Notes have no
 * same-named column in the query, which selects description instead.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;

namespace Galmelio.PM.Infos
{
    /// <summary>
    /// Represents a Project
    /// </summary>
    public class Project : BaseInfo, IInfo
    {
        /// <summary>
        /// Gets or sets ProjectId Property
        /// </summary>
        
        public long ProjectId { get; set; }
        
        /// <summary>
        /// Holds a contact id, not a user id: the query matches it to
        /// galmeliocrm_contacts.contactid and then to galmeliocrm_employees.employeeid, and the
        /// contact name comes back under the alias projectmanager rather than managername.
        /// </summary>
        public long ManagerId { get; set; }
        
        public System.DateTime StartDate { get; set; }
        
        public System.DateTime EndDate { get; set; }
        
        public string ProjectName { get; set; }
        
        public string Notes { get; set; }
        
        public long SeriesId { get; set; }
        
        public string SeriesName { get; set; }
        
        public long ProjectGroupId { get; set; }
        
        public string ProjectGroupName { get; set; }
        
        public string ManagerName { get; set; }
        
        /// <summary>
        /// This count and the other three task counts are not among the columns GetQuery selects.
        /// </summary>
        public int OverDueTasks { get; set; }
        
        public int InProgressTasks { get; set; }
        
        public int OtherTasks { get; set; }
        
        public int CompletedTasks { get; set; }
        
        public string Code { get; set; }

        /// <summary>
        /// The query returns this flag twice, as the boolean column and as enddateundefined text.
        /// That text is 'Yes' only when the flag is true, and 'No' when it is false or NULL,
        /// because NULL = true is not true in SQL.
        /// </summary>
        public bool IsEndDateUndefined { get; set; }

        #region IInfo Members

        /// <summary>
        /// Member names serve as sort keys through ToString, as GetDefaultSort shows; ProjectCode
        /// does not match the Code property's name.
        /// </summary>
        public enum Property
        {
            ProjectId = 0,
            ManagerId = 1,            
            ProjectName = 2,
            VersionGuid = 3,
            TenantId = 4,
            StatusId = 5,
            ProjectCode = 6
        }

        /// <summary>
        /// Returns a fixed view name, distinct from galmeliopm_projects, the table GetQuery selects
        /// from.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioPm_ProjectInfo";
            }
        }

        #endregion

        /// <summary>
        /// Builds the query behind the project view. Inner joins drop a project unless its group,
        /// status and manager contact rows exist. The manager's employee row and its designation
        /// are left-joined, so a manager with no employee row or no designation keeps the project.
        /// </summary>
        public override Select GetQuery()
        {
            // No column is selected from galmeliocrm_employees or galmeliocrm_designations.
            // projectid is returned twice, the second time as pk_id. stagename, colorcode and
            // shortcode are NULL when stageid matches no stage row.
            return new Select("galmeliopm_projects").            
            Columns("galmeliopm_projects.projectname", "galmeliopm_projects.managerid", "galmeliopm_projects.description", "galmeliopm_projects.tenantid", "galmeliopm_projects.startdate", "galmeliopm_projects.enddate", "galmeliopm_projects.projectgroupid", "galmeliopm_projectgroups.projectgroupname", "galmeliopm_projects.versionguid", "galmeliopm_projects.createddate", "galmeliopm_projects.createdby", "galmeliopm_projects.statusid", "galmeliopm_projects.stageid", "unibase_status.statusname", "unibase_stages.stagename", "galmeliopm_projects.seriesid", "unibase_series.seriesname", "unibase_stages.colorcode", "unibase_stages.shortcode", "galmeliopm_projects.code", "galmeliopm_projects.projectid", "galmeliopm_projects.installedappid", "galmeliopm_projects.projectid AS pk_id", "galmeliocrm_contacts.contactname AS projectmanager", "galmeliopm_projects.isenddateundefined", "CASE WHEN galmeliopm_projects.isenddateundefined = true THEN 'Yes'::text ELSE 'No'::text END AS enddateundefined").            
            InnerJoin("galmeliopm_projectgroups", Exp.EqColumns("galmeliopm_projectgroups.projectgroupid", "galmeliopm_projects.projectgroupid")).            
            InnerJoin("unibase_status", Exp.EqColumns("unibase_status.statusid", "galmeliopm_projects.statusid")).            
            LeftOuterJoin("unibase_series", Exp.EqColumns("galmeliopm_projects.seriesid", "unibase_series.seriesid")).            
            InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliopm_projects.managerid")).            
            LeftOuterJoin("galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.employeeid", "galmeliocrm_contacts.contactid")).            
            LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_designations.designationid", "galmeliocrm_employees.designationid")).
            LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliopm_projects.stageid"));            
        }

        public SortList GetDefaultSort()
        {
            // Sorts ascending by the string "ProjectId", the enum member's name, as the only key.
            return new SortList{new Sort(Property.ProjectId.ToString(), Unibase.Data.Enums.SortOrder.Ascending)};        
        }
    }
}
