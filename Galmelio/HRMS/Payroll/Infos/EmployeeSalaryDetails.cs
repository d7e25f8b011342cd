/*
 * Reads salary details records together with the people they belong to. Each row joins the details
 * record to its employee, to that employee's stage and to that stage's status. The employee's
 * first name, code and designation, and the status's refstatusid, come from the joined tables and
 * not from the details row. GetDefaultSort puts the latest revision effective date first, so the
 * most recently effective record leads the list.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Hrms.Payroll.Infos
{
	public class EmployeeSalaryDetails : BaseInfo, IInfo
	{
        /// <summary>
        /// Gives explicit numbers to the properties that callers can name; RefStatusId and
        /// DesignationId refer to values taken from joined tables.
        /// </summary>
        public enum Property
        {
            EmployeeSalaryDetailId = 0,
            EmployeeId = 1,
            SalarytemplateId = 2,
            StatusId = 3,
            RefStatusId = 4,
            ReviseSalaryEffectiveFrom = 5,
            DesignationId = 6
        }

        public long EmployeeSalaryDetailId { get; set; }
        public long EmployeeId { get; set; }
        public long SalarytemplateId { get; set; }
        public long InstalledappId { get; set; }
        public int ReviseCalculationType { get; set; }
        public decimal AnnualCTC { get; set; }
        /// <summary>
        /// COALESCE in GetQuery turns a null revisepercentage into 0.
        /// </summary>
        public decimal RevisePercentage { get; set; }
        public decimal NetPay { get; set; }
        public long SalaryComponentId { get; set; }
        public string FirstName { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Comes from ellano_stagestatus, which is reached through the employee's stageid and then
        /// the stage's stagestatusid.
        /// </summary>
        public int RefStatusId { get; set; }
        public DateTime ReviseSalaryEffectiveFrom { get; set; }
        /// <summary>
        /// Read from the employee row, so it follows the designation stored on the employee and not
        /// anything kept on the details record.
        /// </summary>
        public long DesignationId{ get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_employeesalarydetails";
            }
        }
        public SortList GetDefaultSort()
        {
            var sortList = new SortList();
            sortList.Add(new Sort("revisesalaryeffectivefrom", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }

        public override Select GetQuery()
        {
            // All three joins are inner, so a details record whose employee, stage or stage status
            // row is missing is left out of the result.
            return new Select("public.galmeliopayroll_employeesalarydetails")
                  .Columns(new[] { "public.galmeliopayroll_employeesalarydetails.employeeid",
                        "public.galmeliopayroll_employeesalarydetails.employeesalarydetailid",
                        "public.galmeliopayroll_employeesalarydetails.salarytemplateid",
                        "public.galmeliopayroll_employeesalarydetails.revisecalculationtype",
                        "public.galmeliopayroll_employeesalarydetails.isrevision",
                        "public.galmeliopayroll_employeesalarydetails.statusid",
                        "public.galmeliopayroll_employeesalarydetails.revisesalaryeffectivefrom",
                        "public.galmeliopayroll_employeesalarydetails.payoutmonth",
                        "public.galmeliopayroll_employeesalarydetails.netpay",
                        "public.galmeliopayroll_employeesalarydetails.annualctc",
                        "COALESCE(public.galmeliopayroll_employeesalarydetails.revisepercentage,0) as revisepercentage",
                        "public.galmeliopayroll_employeesalarydetails.createddate",
                        "public.galmeliocrm_employees.firstname",
                        "public.galmeliocrm_employees.code",
                        "public.ellano_stagestatus.refstatusid",
                        "public.galmeliocrm_employees.designationid" })
                   .InnerJoin("public.galmeliocrm_employees", Unibase.Data.Expressions.Exp.EqColumns("public.galmeliocrm_employees.employeeid", "public.galmeliopayroll_employeesalarydetails.employeeid"))
                    .InnerJoin("public.ellano_stages", Unibase.Data.Expressions.Exp.EqColumns("public.ellano_stages.stageid", "public.galmeliocrm_employees.stageid"))
                    .InnerJoin("public.ellano_stagestatus", Unibase.Data.Expressions.Exp.EqColumns("public.ellano_stagestatus.stagestatusid", "public.ellano_stages.stagestatusid"))
                   ;
        }
    }
}
