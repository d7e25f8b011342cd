/*
 * Reads employees as contact rows. GetQuery starts from contacts, requires a matching employee
 * row, and attaches the designation, stage, stage status, default phone, default email, the
 * manager's own employee row and the user account. The selected columns are then mapped onto the
 * properties below. GetDefaultSort adds ascending order on the computed full name, and Property is
 * a separate list of field names. The methods share no state, and each call builds a new Select or
 * SortList.
 */
using System;
using System.Linq;
using Unibase.Platform.Data;

namespace Galmelio.TM.Targets.Infos
{
   /// <summary>
   /// Employee row read through the GetQuery join with contacts as the base table. Many properties
   /// have no matching selected column and are left at their defaults.
   /// </summary>
   public  class EmployeeTarget : BaseInfo, IInfo
    {
        //------- table props ----------

        public long EmployeeId { get; set; }
        /// <summary>
        /// Filled from the employeename alias, which joins first and last name with a single space.
        /// GetDefaultSort orders on this value.
        /// </summary>
        public string EmployeeName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int TitleId { get; set; }
        public string TitleName { get; set; }
        /// <summary>
        /// This is the contact's default email only: the join matches defaultemailid to
        /// contactemailid, so other emails of the same contact never appear here. It is null when
        /// the contact has no default email.
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Filled from the managername alias, which concatenates the manager's first and last name
        /// with no separator, so first name A and last name B give AB. It is null when ManagerId
        /// points to no employee row.
        /// </summary>
        public string ManagerName { get; set; }
        public int PhoneType { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// Comes from a left join on designationid, so it is null when the employee has no
        /// designation or the id matches no designation row.
        /// </summary>
        public string DesignationName { get; set; }
        /// <summary>
        /// Like EmailAddress, this is the single number referenced by the contact's
        /// defaultnumberid, not a list of numbers.
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The same managerid value drives the self join to the employee table under alias m, which
        /// supplies ManagerName.
        /// </summary>
        public long ManagerId { get; set; }
        public long DesignationId { get; set; }
        public long DefaultRoleId { get; set; }
        public long DefaultBranchId { get; set; }
        public long DefaultEmailId { get; set; }
        public long DefaultNumberId { get; set; }
        public long DefaultUrlId { get; set; }
        public int LeadStatusId { get; set; }
        public int ContactTypeId { get; set; }
        public string PhotoUrl { get; set; }
        public string PanNo { get; set; }
        /// <summary>
        /// Read from unibase_stages through the employee's stageid, so it reflects the employee's
        /// current stage.
        /// </summary>
        public string ColorCode { get; set; }
        public DateTime JoinDate { get; set; }
        public DateTime DOB { get; set; }
        public string Code { get; set; }
        public string GalmelioId { get; set; }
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
        /// <summary>
        /// Reached through two joins, from employee stageid to unibase_stages and then from
        /// stagestatusid to unibase_stagestatus. A missing row at either step leaves it null.
        /// </summary>
        public string StageStatusName { get; set; }
        public string ManagerDesignation { get; set; }
        public DateTime? AppliedFrom { get; set; }
        public DateTime? AppliedTo { get; set; }
        public long LeavePolicyId { get; set; }
        public long ParentId { get; set; }
        public decimal TargetValue { get; set; }

        /// <summary>
        /// Named after a view, but GetQuery below builds its own joined select.
        /// </summary>
        public string __TableName { get { return "vw_galmeliocrm_employeeinfo"; } }

        /// <summary>
        /// Each employee must have a contact row with the same id, because the employee table is
        /// inner-joined on employeeid equal to contactid. Every other join is a left outer join, so
        /// missing designations, stages, numbers, emails, managers or users leave nulls rather than
        /// dropping the employee.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            // pk_id repeats employeeid, and contactid always equals employeeid because of the
            // inner join. The manager and designation text is built here in SQL, not in C#.
            string[] columns =
            {
                "unibase_stagestatus.refstatusid",
                "galmeliocrm_employees.employeeid",
                "galmeliocrm_contacts.contactid",
                "galmeliocrm_employees.createddate",
                "galmeliocrm_employees.code",
                "unibasecmn_users.userid",
                "galmeliocrm_contacts.dob",
                "galmeliocrm_contacts.joindate",
                "galmeliocrm_contactemails.emailaddress",
                "galmeliocrm_contactemails.contactemailid",
                "galmeliocrm_contactnumbers.phonenumber",
                "galmeliocrm_contactnumbers.contactnumberid",
                "concat(galmeliocrm_employees.firstname, ' ', galmeliocrm_employees.lastname) AS employeename",
                "galmeliocrm_employees.firstname",
                "galmeliocrm_employees.lastname",
                "galmeliocrm_employees.designationid",
                "unibase_stagestatus.StageStatusName",
                "galmeliocrm_designations.designationname",
                "galmeliocrm_employees.panno",
                "galmeliocrm_employees.managerid",
                "galmeliocrm_employees.tenantid",
                "galmeliocrm_employees.installedappid",
                "unibase_stages.colorcode",
                "unibase_stages.shortcode",
                "galmeliocrm_employees.stageid",
                "galmeliocrm_employees.versionguid",
                "galmeliocrm_employees.seriesid",
                "concat(m.firstname, m.lastname) AS managername",
                "unibasecmn_users.unibaseid",
                "galmeliocrm_employees.createdby",
                "galmeliocrm_employees.lastupdateddate",
                "galmeliocrm_employees.statusid",
                "galmeliocrm_employees.employeeid AS pk_id",
                "galmeliocrm_contacts.defaultemailid",
                "galmeliocrm_contacts.defaultnumberid",
                "galmeliocrm_contacts.defaultaddressid",
                "galmeliocrm_employees.profile",
                "unibasecmn_users.loginenabled",
                "galmeliocrm_employees.zoneids",
                "coalesce(galmeliocrm_employees.firstname, '') || ' ' || coalesce(galmeliocrm_employees.lastname, '')||'(' ||coalesce(galmeliocrm_designations.designationname)||')' AS managername_designation"
            };

            // The self join needs the alias m, because the employee table already appears once in
            // the inner join. The stage status join must stay after the stages join, since its
            // condition reads unibase_stages.stagestatusid. The users join matches userid to
            // employeeid, so an employee is linked to the user account that shares its id.
            Unibase.Data.Sql.Select query = new Unibase.Data.Sql.Select("galmeliocrm_contacts")
                .Columns(columns)
                .InnerJoin(
                    "galmeliocrm_employees",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "galmeliocrm_employees.employeeid",
                        "galmeliocrm_contacts.contactid")
                )
                .LeftOuterJoin(
                    "galmeliocrm_designations",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "galmeliocrm_employees.designationid",
                        "galmeliocrm_designations.designationid")
                )
                .LeftOuterJoin(
                    "unibase_stages",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "unibase_stages.stageid",
                        "galmeliocrm_employees.stageid")
                )
                .LeftOuterJoin(
                    "galmeliocrm_contactnumbers",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "galmeliocrm_contacts.defaultnumberid",
                        "galmeliocrm_contactnumbers.contactnumberid")
                )
                .LeftOuterJoin(
                    "galmeliocrm_contactemails",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "galmeliocrm_contacts.defaultemailid",
                        "galmeliocrm_contactemails.contactemailid")
                )
                .LeftOuterJoin(
                    "galmeliocrm_employees m",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "galmeliocrm_employees.managerid",
                        "m.employeeid")
                )
                .LeftOuterJoin(
                    "unibasecmn_users",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "unibasecmn_users.userid",
                        "galmeliocrm_employees.employeeid")
                )
                .LeftOuterJoin(
                    "unibase_stagestatus",
                    Unibase.Data.Expressions.Exp.EqColumns(
                        "unibase_stagestatus.stagestatusid",
                        "unibase_stages.stagestatusid")
                );


            // The Select is returned with no where clause. Unless conditions are added to it,
            // every contact that has an employee row is read.
            return query;
        }

        /// <summary>
        /// Sorts by the EmployeeName property, which matches the employeename alias in the query.
        /// </summary>
        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            // There is no second sort key. Employees with equal full names come back in whatever
            // order the database returns them.
            sorts.Add(new Unibase.Data.Sorting.Sort("EmployeeName", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }

        /// <summary>
        /// Only some of these names match a selected column alias, for example EmployeeId,
        /// EmailAddress, PanNo and StageStatusName.
        /// </summary>
        public enum Property
        {
            EmployeeId,
            EmployeeName,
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
            PanNo,
            StageStatusName
        }
    }
}
