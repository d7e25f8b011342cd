/*
 * Describes a read-only payroll view with one row for each salary component amount of each
 * employee in each pay run. Each row carries the component's ledger, payslip name and type ids,
 * plus the employee's payment flag, pay run status and net pay. GetQuery starts from the salary
 * component definitions and reaches employees and pay runs through the per-employee component
 * amounts. GetDefaultSort puts the most recently created pay runs first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Hrms.Payroll.Infos
{
	public class LedgerAccoutSetting : BaseInfo, IInfo
	{
        public long LedgerId { get; set; }

        public string PaySlipName{ get; set; }

        public long SalarycomponentId { get; set; }

        /// <summary>
        /// Read from the per-employee component row (precmp), so it is the amount paid in that pay
        /// run, not a value from the component definition.
        /// </summary>
        public decimal Amount { get; set; }

        public int CalculationTypeId { get; set; }
        
        public int ComponentTypeId { get; set; }
        
        public int EarningTypeId { get; set; }

        public long PayRunId { get; set; }

        public long EmployeeId { get; set; }

        /// <summary>
        /// Filled from the employee's first name only, through the employeename alias in GetQuery.
        /// </summary>
        public string EmployeeName { get; set; }
        
        public string LedgerName { get; set; }

        public long InstalledappId { get; set; }

        public int PayRunTypeId { get; set; }

        public bool ispayment { get; set; }

        public int PayRunStatusId { get; set; }

        public decimal NetPay { get; set; }
        public  enum Property
        {
            LedgerId,
            PaySlipName,
            SalarycomponentId,
            Amount,
            CalculationTypeId,
            EarningTypeId,
            PayRunId,
            EmployeeId,
            LedgerName,
            ComponentTypeId,
            InstalledappId,
            EmployeeName,
            PayRunStatusId,
            ispayment,
            NetPay
        }





        /// <summary>
        /// Names only the base table of the query; most columns come from the joined tables.
        /// </summary>
        public string __TableName => "galmeliopayroll_salarycomponents";

        /// <summary>
        /// Sorts on Createddate, which the query takes from the pay run (p.createddate), so the
        /// newest pay runs come first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList
            {
                new Sort("Createddate", SortOrder.Descending)
            };
        }

        public override Select GetQuery()
        {
            string[] columns = new string[]
            {
                "scmp.ledgerid",
                "scmp.payslipname",
                "scmp.salarycomponentid",
                "precmp.amount",
                "scmp.calculationtypeid",
                "scmp.earningtypeid",
                "scmp.componenttypeid",
                "pemp.payrunemployeeid",
                "p.payrunid",
                "pemp.employeeid",
                "galmeliotransact_ledgers.ledgername",
                "galmeliocrm_employees.firstname as employeename",
                "p.createddate",
                "p.installedappid",
                "pemp.ispayment",
                "pemp.payrunstatusid",
                "p.payruntypeid",
                "pemp.netpay"
            };

            // The inner joins keep a component only where some pay run employee has an amount row
            // for it, with a matching employee and pay run. The result is one row per employee,
            // component and pay run. The left join to ledgers keeps components with no matching
            // ledger, and those rows have no ledger name.
            var m = new Select("galmeliopayroll_salarycomponents scmp")
                .LeftOuterJoin(
                    "galmeliopayroll_earningtypes", Exp.EqColumns("galmeliopayroll_earningtypes.earningtypeid", "scmp.earningtypeid")
                )
                .InnerJoin(
                    "galmeliopayroll_payrunemployeesalarycomponents precmp", Exp.EqColumns("precmp.salarycomponentid", "scmp.salarycomponentid")
                )
                .LeftOuterJoin(
                    "galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_ledgers.ledgerid", "scmp.ledgerid")
                )
                .InnerJoin(
                    "galmeliopayroll_payrunemployees pemp", Exp.EqColumns("pemp.payrunemployeeid", "precmp.payrunemployeeid")
                )
                .InnerJoin(
                    "galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.employeeid", "pemp.employeeid")
                )
                .InnerJoin(
                    "galmeliopayroll_payrun p", Exp.EqColumns("pemp.payrunid", "p.payrunid")
                )
                .Columns(columns);

            return m;
        }
    }
}
