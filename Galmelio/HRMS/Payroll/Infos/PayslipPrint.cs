/*
 * Gathers what a payslip prints for each employee entry in a pay run. That covers the employee's
 * name, code and designation, joining date, address and country, bank account, branch contact
 * details, pay figures and the image shown at the top. GetQuery starts from the pay run and walks
 * from the run's entries to the contact, employee, designation, branch and company records, using
 * outer joins for data that may be absent. Net pay is cast to the roundoff precision, and
 * GetDefaultSort orders by PayRunEmployeeId, highest first.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class PayslipPrint : BaseInfo, IInfo
    {
        public long PayRunEmployeeId { get; set; }
        public long EmployeeId { get; set; }
        public long PayRunId { get; set; }
        public string Reason { get; set; }
        public string PaySlipName { get; set; }
        public int PayRunStatusId { get; set; }
        public string DateOfJoin { get; set; }
        public string PayDate { get; set; }
        public string PayPeriod { get; set; }
        public decimal LOPDays { get; set; }
        public decimal NetPay { get; set; }
        public decimal GrossPay { get; set; }
        public decimal Deductions { get; set; }
        public decimal Taxes { get; set; }
        public decimal Benefits { get; set; }
        public decimal Reimbursements { get; set; }
        public decimal AnnualCTC { get; set; }
        public decimal PayableDays { get; set; }
        public decimal ActualPayabledays { get; set; }
        public long TemplateId { get; set; }

        public decimal Amount { get; set; }
        public string Designation { get; set; }
        public string EmployeeName { get; set; }
        public int ComponentTypeId { get; set; }
        public string PFAccountNumber { get; set; }
        public string FromDate { get; set; }
        public string TODate { get; set; }
        /// <summary>
        /// Filled from the computed companyimageurl column. The value is the template's image when
        /// the entry's template has a non-null, non-empty image url, and otherwise the company's
        /// image url. regexp_replace without the g flag removes only the first '~', so
        /// '~/img/logo.png' becomes '/img/logo.png'.
        /// </summary>
        public string CompanyImageUrl { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_payrunemployees";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("PayRunEmployeeId", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery(SelectRequest srequest)
        {
            // A roundoff of 0 becomes 2, so a net pay of 1234.567 reads as 1234.57. A setting of 1
            // would give 1234.6.
            var roundOff = srequest.Identity.GetSetting<int>("roundoff");
            roundOff = roundOff == 0 ? 2 : roundOff;
            // Every inner join must match for an entry to appear. An entry is dropped when the
            // contact has no employee row, the employee has no designation, there is no
            // user-branch row, or the branch has no company. An employee linked to several
            // branches through galmeliocrm_userbranches gets one row per branch. Address, city,
            // district, state, country, bank details and template use outer joins, so their
            // columns are empty when missing. The country is reached only through the address's
            // city, district and state chain.
            return new Select("galmeliopayroll_payrun pr")
                .Columns(new string[]
                {
                    "d.designationname",
                    "pr.paymentdate",
                    "c.contactname as employeename",
                    "c.contactid",
                    "c.joindate",
                    "premp.templateid",
                    "pr.fromdate",
                    "pr.todate",
                    "emp.employeeid",
                    "premp.netpay::numeric(18," + roundOff + ") as netpay",
                    "ca.addressname as addresscity",
                    "ca.addressline1",
                    "ca.addressline2",
                    "ca.zipcode",
                    "ub.branchid",
                    "premp.payable_days as payabledays",
                    "premp.lop_days as lopdays",
                    "premp.actualpayable_days as actualpayabledays",
                    "empbank.accountno",
                    "empbank.ifsccode",
                    "emp.code as employeecode",
                    "coun.countryname",
                    "b.email as companyemail",
                    "b.phone as companyphoneno",
                    "case when tmpl.templateimageurl is null or tmpl.templateimageurl ='' then regexp_replace(galmeliocrm_companies.imageurl, '~', '')  else regexp_replace(tmpl.templateimageurl, '~', '') end as companyimageurl"
                })
                .InnerJoin(" galmeliopayroll_payrunemployees premp", Exp.EqColumns("pr.payrunid", "premp.payrunid"))
                .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "premp.employeeid"))
                .InnerJoin("galmeliocrm_employees emp", Exp.EqColumns("emp.employeeid", "c.contactid"))
                .InnerJoin("galmeliocrm_designations d", Exp.EqColumns("d.designationid", "emp.designationid"))
                .InnerJoin("galmeliocrm_userbranches ub", Exp.EqColumns("ub.userid", "c.contactid"))
                .InnerJoin("galmeliocrm_branches b", Exp.EqColumns("b.branchid", "ub.branchid"))
                .LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("c.defaultaddressid", "ca.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_cities city", Exp.EqColumns("city.cityid", "ca.cityid"))
                .LeftOuterJoin("galmeliocrm_districts dis", Exp.EqColumns("dis.districtid", "city.districtid"))
                .LeftOuterJoin("galmeliocrm_states st", Exp.EqColumns("dis.stateid","st.stateid"))
                .LeftOuterJoin("galmeliocrm_countries coun", Exp.EqColumns("coun.countryid", "st.countryid"))
                .LeftOuterJoin("galmeliocrm_employeebankdetails empbank", Exp.EqColumns("emp.employeeid", "empbank.employeeid"))
                .InnerJoin("galmeliocrm_companies", Exp.EqColumns("b.companyid", "galmeliocrm_companies.companyid"))
                .LeftOuterJoin("galmeliocommunications_templates tmpl", Exp.EqColumns("premp.templateid", "tmpl.templateid"));
        }
        public enum Property
        {
            PayRunEmployeeId,
            EmployeeId,
            PayRunId,
            Reason,
            PayRunStatusId,
            FromDate,
            ToDate,
            FirstName,
            TemplateId,
            ComponentTypeId
        }
    }
}
