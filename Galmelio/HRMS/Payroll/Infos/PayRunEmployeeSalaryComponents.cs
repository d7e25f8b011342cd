/*
 * Describes the amount of one salary component within one pay run entry and reads it with the
 * component's payslip name, type and earning settings from galmeliopayroll_salarycomponents.
 * GetQuery takes the request so it can read the roundoff setting and cast both amounts to that
 * many decimal places. GetDefaultSort lists components in the order they were created.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class PayRunEmployeeSalaryComponents : BaseInfo, IInfo
    {  
        public long InstalledAppId { get; set; }
        public decimal Amount { get; set; }
        public decimal BaseAmount { get; set; }
        public long PayRunEmployeeId { get; set; }
        public long SalaryComponentId { get; set; }
        public long PayRunEmpSalaryComponentId { get; set; }
        public string PaySlipName { get; set; }
        public int ComponentTypeId { get; set; }
        public int StatutoryTypeId { get; set; }
        public string StatutoryType { get; set; }
        public string EarningName { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdded { get; set; }
        public int EarningTypeId { get; set; }
        /// <summary>
        /// Carries the component's earningtypeid again under a second alias, so for rows from this
        /// query it always equals EarningTypeId.
        /// </summary>
        public int SettingTypeId { get; set; }
        public bool IsTerminate { get; set; }
        public string __TableName
        {
            get
            {
                return "public.galmeliopayroll_payrunemployeesalarycomponents";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("createddate", SortOrder.Ascending));
            return sortlist;
        }

        public override Select GetQuery(SelectRequest srequest)
        {
            // A roundoff of 0 becomes 2. With a setting of 3, amount is cast to numeric(18,3), so
            // 10.12345 reads as 10.123. With 0 it is cast to numeric(18,2) and reads as 10.12. The
            // same precision applies to baseamount.
            var roundOff = srequest.Identity.GetSetting<int>("roundoff");
            roundOff = roundOff == 0 ? 2 : roundOff;
            // The join to the component is inner, so a row whose salarycomponentid has no
            // component record is left out.
            return new Select("public.galmeliopayroll_payrunemployeesalarycomponents precmp")
                .Columns(new string[]
                {
                    "precmp.installedappid",
                    "precmp.amount::numeric(18," + roundOff + ") as amount",
                    "precmp.baseamount::numeric(18," + roundOff + ") as baseamount",
                    "precmp.payrunempsalarycomponentid",
                    "precmp.payrunemployeeid",
                    "precmp.createddate",
                    "precmp.salarycomponentid",
                    "scmp.payslipname",
                    "scmp.componenttypeid",
                    "scmp.earningname",
                    "scmp.earningtypeid",
                    "scmp.earningtypeid as settingtypeid",
                    "scmp.isactive",
                    "precmp.isadded",
                    "precmp.isterminate"
                })
                .InnerJoin("galmeliopayroll_salarycomponents scmp", Exp.EqColumns("precmp.salarycomponentid", "scmp.salarycomponentid"));
        }
        public enum Property
        {
            PayRunEmpSalaryComponentId,
            PayRunEmployeeId,
            SalaryComponentId,
            ComponentTypeId,
            Amount,
            IsAdded,
            IsTerminate

        }
    }
}
