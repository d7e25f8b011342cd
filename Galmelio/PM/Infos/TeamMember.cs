/*
 * Describes one member of a project team, with the member's contact name and designation. GetQuery
 * starts from galmeliopm_projectteams and inner-joins members, projects, contacts and employees,
 * so a member appears only if all of those rows exist. Only the designation is a left join,
 * leaving designationname NULL when it is absent. GetDefaultSort orders by the TeamMemberId enum
 * name, ascending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;

namespace Galmelio.PM.Infos
{
    /// <summary>
    /// Represents a TeamMembers
    /// </summary>
    public class TeamMember : BaseInfo, IInfo
    {
        /// <summary>
        /// Gets or sets TeamMemberId Property
        /// </summary>
        
        public long TeamMemberId { get; set; }
        
        public long ProjectTeamId { get; set; }
        
        /// <summary>
        /// A contact id: the query matches it to galmeliocrm_contacts.contactid, and that contact
        /// id to galmeliocrm_employees.employeeid.
        /// </summary>
        public long MemberId { get; set; }

        public string MemberName { get; set; }
        public string DesignationName { get; set; }
        #region IInfo Members

        /// <summary>
        /// DesignationName is a member but MemberId is not; GetDefaultSort uses only TeamMemberId's
        /// name.
        /// </summary>
        public enum Property
        {
            TeamMemberId = 0,
            ProjectTeamId = 1,            
            MemberName = 2,
            DesignationName = 3
        }

        public string __TableName
        {
            get
            {
                // Returns a view name that differs from galmeliopm_projectteams, the table
                // GetQuery starts from.
                return "vw_GalmelioPM_TeamMembersInfo";
            }
        }

        #endregion

        public SortList GetDefaultSort()
        {
            return new SortList{new Sort(Property.TeamMemberId.ToString(), Unibase.Data.Enums.SortOrder.Ascending)};        
        }

        public override Select GetQuery()
        {
            // Besides the properties here, the query returns teamname, projectid, projectname,
            // designationid, tenantid and the team's statusid.
            return new Select("galmeliopm_projectteams").
                   Columns("galmeliopm_teammembers.teammemberid", "galmeliopm_teammembers.projectteamid", "galmeliopm_projectteams.teamname", "galmeliopm_projects.projectid", "galmeliopm_projects.projectname", "galmeliopm_teammembers.memberid", "galmeliocrm_contacts.contactname AS membername", "galmeliocrm_employees.designationid", "galmeliocrm_designations.designationname", "galmeliopm_teammembers.tenantid", "galmeliopm_projectteams.statusid").
                   InnerJoin("galmeliopm_teammembers", Exp.EqColumns("galmeliopm_projectteams.projectteamid", "galmeliopm_teammembers.projectteamid")).
                   InnerJoin("galmeliopm_projects", Exp.EqColumns("galmeliopm_projects.projectid", "galmeliopm_projectteams.projectid")).
                   InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliopm_teammembers.memberid")).
                   InnerJoin("galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.employeeid", "galmeliocrm_contacts.contactid")).
                   LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_designations.designationid", "galmeliocrm_employees.designationid"));
        }
    }
}
