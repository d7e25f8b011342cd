/*
 * Describes a loan row joined with its employee's name and code and with disbursal details, for
 * the data layer. The property enum names the fields, GetQuery builds the select that fills them
 * from three tables, and GetDefaultSort orders results by loan id from highest to lowest.
 * Disbursal figures are turned from null into zero inside the SQL, so callers read a zero id
 * rather than a missing value for a loan that has no disbursal yet.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;
using Unibase.Data.Expressions;
namespace Galmelio.HRMS.Infos
{
    /// <summary>
    /// Loan joined to its employee and to its disbursal if there is one.
    /// </summary>
    public class Loan : BaseInfo, IInfo
    {
        #region IInfo Members

        public enum property
        {
            LoanId,
            EmployeeId,
            LoanAmount,
            LoanTypeId,
            Perquisiterate,
            InstalledAppId,
            StageId,
            VersionGuid,
            Code,
            EmployeeName,
            EmpCode,
            Employee,
            LoanDisbursalId,
            InstallmentStartDate,
            TotalInstallments
        }

        #endregion

        public long LoanId { get; set; }
        public long EmployeeId { get; set; }
        public decimal LoanAmount { get; set; }
        public int LoanTypeId { get; set; }
        public decimal Perquisiterate { get; set; }
        public long InstalledAppId { get; set; }
        public long StageId { get; set; }
        /// <summary>
        /// Reason and DisbursementDate are not among the columns GetQuery selects.
        /// </summary>
        public string Reason { get; set; }
        public string Code { get; set; }
        public DateTime DisbursementDate { get; set; }
        public string EmployeeName { get; set; }
        public string EmpCode { get; set; }
        /// <summary>
        /// Holds 0 when the loan has no disbursal row, because the query's case expression replaces
        /// a null loandisbursalid with 0.
        /// </summary>
        public long LoanDisbursalId { get; set; }
        /// <summary>
        /// Kept as a string and not covered by a null-to-zero case expression, so it comes back
        /// empty for a loan with no disbursal.
        /// </summary>
        public string InstallmentStartDate { get; set; }
        public long TotalInstallments { get; set; }

        public string __TableName { get { return "galmeliohrms_loans"; } }

        /// <summary>
        /// The inner join drops loans whose employee row is missing; the left join keeps loans that
        /// have not been disbursed.
        /// </summary>
        public override Select GetQuery()
        {
            // Each disbursal row for a loan produces its own result row, so a loan with two
            // disbursals appears twice. When no disbursal matches, the two case expressions turn
            // the null loandisbursalid and totalinstallments into 0, which gives 0 and 0 for an
            // undisbursed loan.
            return new Select("galmeliohrms_loans").Columns(
            "galmeliohrms_loans.loanid",
            "galmeliohrms_loans.employeeid",
            "galmeliohrms_loans.loanamount",
            "galmeliohrms_loans.loantypeid",
            "galmeliohrms_loans.versionguid",
            "galmeliohrms_loans.perquisiterate",
            "galmeliohrms_loans.installedappid",
             "galmeliohrms_loans.stageid",
             "galmeliohrms_loans.code",
             "galmeliocrm_employees.employeeid as employee",
             "concat(galmeliocrm_employees.firstname, ' ', galmeliocrm_employees.lastname) as employeename",
             "galmeliocrm_employees.code as empcode",
             "case when galmeliohrms_loandisbursals.loandisbursalid is null then 0 when galmeliohrms_loandisbursals.loandisbursalid is not null then galmeliohrms_loandisbursals.loandisbursalid end as loandisbursalid",
             "galmeliohrms_loandisbursals.installmentstartdate",
            "case when galmeliohrms_loandisbursals.totalinstallments is null then 0 when galmeliohrms_loandisbursals.totalinstallments is not null then galmeliohrms_loandisbursals.totalinstallments end as totalinstallments")

             .InnerJoin("galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.employeeid", "galmeliohrms_loans.employeeid"))
             .LeftOuterJoin("galmeliohrms_loandisbursals", Exp.EqColumns("galmeliohrms_loandisbursals.loanid", "galmeliohrms_loans.loanid"));

        }

        /// <summary>
        /// The sort key must match the loanid column name selected in GetQuery; descending order
        /// puts the highest loan id first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("loanid", SortOrder.Descending));
            return sorts;
        }
    }
}
