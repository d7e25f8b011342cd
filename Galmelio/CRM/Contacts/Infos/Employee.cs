/*
 * Maps one employee, built by GetQuery from the contact row and the employee row with the same id.
 * Joined data adds designation, stage and stage status, default number and e-mail, the manager's
 * employee row and the user row. Names shown to the user are computed in SQL: employeename and
 * managername concatenate first and last names, and managername_designation adds a designation in
 * parentheses. GetContactColumns extends the base class's default user columns with two
 * employee-specific entries. GetDefaultSort sorts by the computed employee name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform;

using Unibase.Data;
namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    ///   Represents a entity - Employee. It is a serializable object and schema. 
    /// </summary>
    [Serializable]
    public class Employee : BaseInfo, IInfo
    {
        public long EmployeeId { get; set; }
        /// <summary>
        /// Filled from the employeename alias, which concatenates first and last names with no
        /// separator. Example: "Ann" and "Lee" give "AnnLee".
        /// </summary>
        public string EmployeeName { get; set; }
        public long StageId { get; set; }
        public string StageName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string Code { get; set; }
        public int TitleId { get; set; }
        public int RefStatusId { get; set; }
        public string TitleName { get; set; }

        /// <summary>
        /// Filled by the managername_designation expression. Despite the name, that expression uses
        /// this employee's own first and last names and designation, not the manager join m.
        /// </summary>
        public string managername_designation { get; set; }

        public string EmailAddress { get; set; }
        /// <summary>
        /// Filled from managername, which concatenates the first and last names from the m join. It
        /// is empty text when there is no manager row, since PostgreSQL concat skips nulls.
        /// </summary>
        public string ManagerName { get; set; }
        public int PhoneType { get; set; }
        public string RoleName { get; set; }
        public string DesignationName { get; set; }
        public string PhoneNumber { get; set; }
        public long ManagerId { get; set; }
        public long DesignationId { get; set; }
        public long DefaultRoleId { get; set; }
        public long DefaultBranchId { get; set; }
        public long DefaultEmailId { get; set; }
        public long ContactEmailId { get; set; }
        public long DefaultNumberId { get; set; }
        public long DefaultUrlId { get; set; }
        public int LeadStatusId { get; set; }
        public int ContactTypeId { get; set; }
        public string PhotoUrl { get; set; }
        public string PanNo { get; set; }
        public string ColorCode { get; set; }
        public DateTime JoinDate { get; set; }
        public DateTime DOB { get; set; }
        public string CIN { get; set; }
        
        public string UnibaseId { get; set; }
        public long BizContactId { get; set; }
        public string ManagerPhotoUrl { get; set; }
        public long OwnerId { get; set; }
        public string LastLoginDate { get; set; }
        public string ContactName { get; set; }
        public int GpsStatusId { get; set; }
        public bool IsUser { get; set; }
        public bool IsVerified { get; set; }
        public long EmployeePayScaleId { get; set; }
        public decimal EmployeeSalary { get; set; }
        public string CtcEndDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public string ImageUrl { get; set; }

        public string ManagerDesignation { get; set; }
        public DateTime? AppliedFrom { get; set; }
        public DateTime? AppliedTo { get; set; }
        public long LeavePolicyId { get; set; }
        public long UserId { get; set; }

        public long InstalledAppId { get; set; }
        public int GenderId { get; set; }
        public int MaritalStatusId { get; set; }

       
        public long AttendanceDeviceId { get; set; }

        public string __TableName 
        {
            get
            {
                return "vw_GalmelioCrm_EmployeeInfo";
            }
        }

        

        /// <summary>
        /// Starts from galmeliocrm_contacts and inner-joins galmeliocrm_employees on employeeid =
        /// contactid, so only contacts with an employee row are returned. A new Select is built on
        /// each call.
        /// </summary>
        public override Select GetQuery()
        {
            // contactemailid is coalesced to 0 when there is no default e-mail row;
            // contactnumberid is not coalesced. employeeid is also exposed as pk_id.
            // managername_designation is built with || and the space and bracket literals.
            // Example: first name "Ann", last name "Lee" and designation "Manager" give "Ann
            // Lee(Manager)".
            string[] columns = {"unibase_stagestatus.refstatusid",
                 "galmeliocrm_employees.employeeid",
                 "galmeliocrm_employees.attendancedeviceid",
                 "galmeliocrm_contacts.contactid",
                 "galmeliocrm_contacts.contactname",
                 "galmeliocrm_employees.createddate",
                 "galmeliocrm_employees.code", 
                 "unibasecmn_users.userid",
                 "galmeliocrm_contacts.dob",
                 "galmeliocrm_contacts.joindate",
                 "galmeliocrm_contactemails.emailaddress", 
                 "coalesce(galmeliocrm_contactemails.contactemailid,0)as contactemailid", 
                 "galmeliocrm_contactnumbers.phonenumber",
                 "galmeliocrm_contactnumbers.contactnumberid", 
                 "concat(galmeliocrm_employees.firstname, galmeliocrm_employees.lastname) AS employeename", 
                 "galmeliocrm_employees.firstname", 
                 "galmeliocrm_employees.lastname", 
                 "galmeliocrm_employees.designationid",
                 "galmeliocrm_designations.designationname", "galmeliocrm_employees.panno","galmeliocrm_employees.managerid", "galmeliocrm_employees.tenantid", "galmeliocrm_employees.installedappid", "unibase_stages.colorcode", "unibase_stages.shortcode", "unibase_stages.stagename", "galmeliocrm_employees.stageid", "galmeliocrm_employees.versionguid", 
                 "galmeliocrm_employees.seriesid", "concat(m.firstname, m.lastname) AS managername", 
                 "unibasecmn_users.unibaseid", 
                 "galmeliocrm_employees.createdby", 
                 "galmeliocrm_employees.lastupdateddate", 
                 "galmeliocrm_employees.statusid", 
                 "galmeliocrm_employees.employeeid AS pk_id",
                 "galmeliocrm_contacts.defaultemailid", 
                 "galmeliocrm_contacts.defaultnumberid",
                 "galmeliocrm_contacts.defaultaddressid",
                 "coalesce(galmeliocrm_contacts.genderid, 0) as genderid",
                 "coalesce(galmeliocrm_contacts.maritalstatusid, 0) as maritalstatusid",
                 "galmeliocrm_employees.profile",
                 "unibasecmn_users.loginenabled","galmeliocrm_employees.zoneids","galmeliocrm_employees.photourl",
                 "coalesce(galmeliocrm_employees.firstname, '') || ' ' || coalesce(galmeliocrm_employees.lastname, '')||'(' ||coalesce(galmeliocrm_designations.designationname)||')' AS managername_designation"};
            
			// The final inner join on unibase_stagestatus follows unibase_stages.stagestatusid. An
			// employee whose stage row is missing, or whose stage has no matching status row, is
			// therefore not returned, even though the stage join itself is a left join. The m
			// alias joins the employees table to itself through managerid.
			Select query = new Select("galmeliocrm_contacts")
			.Columns(columns)
			.InnerJoin("galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.employeeid", "galmeliocrm_contacts.contactid"))
			.LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_employees.designationid", "galmeliocrm_designations.designationid"))
			.LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliocrm_employees.stageid"))
			.LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
			.LeftOuterJoin("galmeliocrm_contactemails", Exp.EqColumns("galmeliocrm_contacts.defaultemailid", "galmeliocrm_contactemails.contactemailid"))
			.LeftOuterJoin("galmeliocrm_employees m", Exp.EqColumns("galmeliocrm_employees.managerid", "m.employeeid"))
			.LeftOuterJoin("unibasecmn_users", Exp.EqColumns("unibasecmn_users.userid", "galmeliocrm_employees.employeeid"))
			.InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"));
			return query;
			
        }

        /// <summary>
        /// Takes the list from GetDefautUserColumns, appends EmployeeId and ManagerId entries with
        /// IsEmployee set, and returns that same list object.
        /// </summary>
        public List<UserColumn> GetContactColumns()
        {
            List<UserColumn> defaultColumns = base.GetDefautUserColumns();
            defaultColumns.Add(new UserColumn { ColumnName = "EmployeeId", IsEmployee = true });
            defaultColumns.Add(new UserColumn { ColumnName = "ManagerId", IsEmployee = true });
            return defaultColumns;

        }
        /// <summary>
        /// EmployeeName matches the employeename alias computed in GetQuery, not a stored column.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("EmployeeName"));
            return sorts;
        }
        
        /// <summary>
        ///   Represents the schema properties of the Employee entity.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// EmployeeStatusId and LeadStatusId are listed here, but neither is selected by
            /// GetQuery.
            /// </summary>
            EmployeeId,
            EmployeeName,
            RefStatusId,
            VersionGuid,
            EmailAddress,
            CIN,
            DesignationId,
            ManagerId,
            StageName,
            StageId,
            OwnerId,
            EmployeeStatusId,
            StatusId,
            LeadStatusId,
            IsVerified,
            ContactName,
            managername_designation,
            Code,
            AttendanceDeviceId
        }

    }
}
