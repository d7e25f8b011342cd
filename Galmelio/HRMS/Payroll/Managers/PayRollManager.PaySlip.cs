/*
 * Builds an employee's payslip as HTML for one payrun entry, and also serves attendance data as
 * JSON and a filtered salary-component autocomplete. The payslip path loads a single
 * payrun-employee row, decodes that row's print template, and lets the template helper fill tokens
 * from the row. It then cuts marked table-row patterns out of the text, replaces the fixed
 * placeholders with employee, company and branch values, and expands the salary components into
 * earning, deduction and reimbursement rows with their totals. Each row pattern is captured before
 * the placeholders are replaced and is later found again by exact text match, so the order of
 * these steps matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Helpers.NumberHelper;

namespace Galmelio.Hrms.Payroll.Managers
{
    using global::Unibase.Core.Helpers.AutoComplete;
    using global::Unibase.Data.Sql;
    using global::Unibase.Dependency;
    using global::Unibase.Platform.Data;
    using global::Unibase.Platform.DataSources.Attributes;
    using global::Unibase.Platform.Templates.Helpers;
    using global::Unibase.Platform.Templates.Managers;
    using Galmelio.CRM.Companies.Managers;
    using Galmelio.CRM.Places.Managers;
    using Galmelio.HRMS.Infos;
    using Galmelio.HRMS.Managers;
    using Galmelio.Hrms.Payroll.Infos;
    using Galmelio.Hrms.Payroll.Managers.Interfaces;
    using Unibase.Configurations;
    using Unibase.Core.Helpers;
    using Unibase.Data;
    using Unibase.Platform.Templates.Infos;
    using System.Text.Json;
    using System.Threading.Tasks;
    using global::Unibase.Platform.Managers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    #region RunPayroll
    partial class PayRollManager : BaseManager, IPayRollManager
    {
        #region GetPaySlip

        /// <summary>
        /// Exposed as the "getpaysliphtml" select API with a single payrunemployeeid parameter.
        /// Every failure path returns an error response with code "1" and the message "Template Not
        /// Found". Success returns a PrintTemplate holding the finished HTML.
        /// </summary>
        [SelectMethod(ApiName = "getpaysliphtml", AppName = "hrms",
            ModuleName = "payroll",
            PackageName = "galmelio",
            Description = "getpaysliphtml",
            UniqueName = "galmelio_hrm_payroll_getpaysliphtml",
            MethodName = "getpaysliphtml",
            ParamName1 = "payrunemployeeid")]
        public async Task<SelectResponse<PrintTemplate>> GetPaySlipHtmlAsync(SelectRequest srequest, long payrunEmployeeId)
        {

            SelectResponse<PrintTemplate> result = new SelectResponse<PrintTemplate>();
            PrintTemplate printTemplate = new PrintTemplate();

            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            TemplateHelper helper = new TemplateHelper(_dbContext);

            PayslipPrint payrunEmployeeInfo = new PayslipPrint();

            // The print query is limited to the one payrun employee. Every later read uses only
            // the first row of the result, dt.Rows[0].
            Select payrunEmployeeSelect = payrunEmployeeInfo.GetQuery(srequest).Where("premp.payrunemployeeid", payrunEmployeeId);
            var param = payrunEmployeeSelect.GetParameters(SqlDialect.Default());
            var dt = await GetDataTableAsync(srequest, payrunEmployeeSelect, param);

            // No matching row means there is no template id to look up, so the method stops here.
            if (dt.Rows.Count == 0)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found"); ;
            }

            // A template id of 0 on the row is treated the same as a missing template.
            long templateId = Convert.ToInt64(dt.Rows[0]["templateid"]);

            if (templateId == 0)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
            }

            SelectResponse<Template> tInfo = await templateManager.GetTemplateAsync(srequest, templateId);

            Template templateInfo = tInfo.Result;

            if (templateInfo == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
            }

            DateTime fromDate = Convert.ToDateTime(dt.Rows[0]["fromdate"]);
            DateTime toDate = Convert.ToDateTime(dt.Rows[0]["todate"]);
            var DefaultTokens = new Dictionary<string, string>();
            // The stored template text is URL-decoded before use, so any '+' in the stored text
            // becomes a space.
            string templateText = HttpUtility.UrlDecode(templateInfo.TemplateText);

            // The first row goes to the template helper together with an empty default-token
            // dictionary. Everything below works on the text the helper returns.
            string template = helper.GetTemplatedText(srequest, templateText, DefaultTokens, dt.Rows[0]);

            IAttendenceManager attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();
            long employeeId = Convert.ToInt64(dt.Rows[0]["employeeid"]);

            SelectResponse<DataTable> attendance = await attendanceManager.GetAttendanceForEmployeeAsync(srequest, employeeId, fromDate, toDate);
            decimal annualCTC = 0;
            if (attendance.Result.Rows.Count != 0)
            {
                decimal actualPayableDays = Convert.ToDecimal(attendance.Result.Rows[0]["presentdays"]);
                decimal lopDays = Convert.ToDecimal(attendance.Result.Rows[0]["lopdays"]);

                decimal payableDays = actualPayableDays;
            }

            // annualCTC stays 0 when the employee has no salary record.
            SelectResponse<EmployeeSalaryDetails> empsalaryinfo = await GetEmployeeSalaryByEmployeeIdAsync(srequest, employeeId);

            if (empsalaryinfo.Result != null)
            {
                annualCTC = empsalaryinfo.Result.AnnualCTC;
            }

            IEmployeeManager employeeManager = DependencyConfig.Resolve<IEmployeeManager>();

            // The PF, UAN and ESI numbers below come only from the first statutory entry. They
            // stay empty strings when the list is empty.
            SelectResponse<List<StatutoryComponent>> employeeResult = await employeeManager.GetStatutoryComponentsAsync(srequest, employeeId);

            string employeeName = Convert.ToString(dt.Rows[0]["employeename"]);
            string designation = Convert.ToString(dt.Rows[0]["designationname"]);
            string employeecode = Convert.ToString(dt.Rows[0]["employeecode"]);
            DateTime dateOfjoin_ = Convert.ToDateTime(dt.Rows[0]["joindate"]);
            // Both dates are formatted as dd/MM/yyyy. DateTime.MinValue formats as 01/01/0001, and
            // that value and 01/01/1901 are both shown as "NA" instead of a real joining date.
            string dateOfjoin = dateOfjoin_.ToString("dd/MM/yyyy");
            if ((dateOfjoin == "01/01/0001") || (dateOfjoin == "01/01/1901"))
                dateOfjoin = "NA";
            DateTime payDate_ = Convert.ToDateTime(dt.Rows[0]["paymentdate"]);
            string payDate = payDate_.ToString("dd/MM/yyyy");
            // An unset payment date, DateTime.MinValue, is shown as "NA".
            if (payDate == "01/01/0001")
                payDate = "NA";
            // Gives the pay period as two dd/MM/yyyy dates joined by " - ".
            string payPeriod = fromDate.ToString("dd/MM/yyyy") + " - " + toDate.ToString("dd/MM/yyyy");
            string pfAccountNumber = string.Empty;
            string ESINumber = string.Empty;
            string UAN = string.Empty;

            if (employeeResult.Result.Count > 0)
            {
                pfAccountNumber = Convert.ToString(employeeResult.Result[0].PFAccountNumber);
                UAN = Convert.ToString(employeeResult.Result[0].UANNumber);
                ESINumber = Convert.ToString(employeeResult.Result[0].ESINumber);
            }

            string bankAccountNumber = "";
            string IFSCCode = "";

            // A blank account number stays blank, but a blank IFSC code below is shown as "NA". A
            // DBNull column also converts to an empty string here.
            if (dt.Rows[0]["accountno"].ToString() != "")
            {
                bankAccountNumber = dt.Rows[0]["accountno"].ToString();
            }
            else
            {
                bankAccountNumber = "";
            }

            if (dt.Rows[0]["ifsccode"].ToString() != "")
            {
                IFSCCode = dt.Rows[0]["ifsccode"].ToString();
            }
            else
            {
                IFSCCode = "NA";
            }
            string countryname = dt.Rows[0]["countryname"].ToString();
            string companyemail = dt.Rows[0]["companyemail"].ToString();
            string companyphoneno = dt.Rows[0]["companyphoneno"].ToString();
            // These values are kept as raw column objects and turned into text only when they are
            // substituted.
            var payabledays = dt.Rows[0]["payabledays"];
            var actualpayabledays = dt.Rows[0]["actualpayabledays"];
            var companyimageurl = dt.Rows[0]["companyimageurl"];
            var lopdays = dt.Rows[0]["lopdays"];
            decimal grossPay = Math.Round(annualCTC / 12, 2);

            // Net pay is read from the row as stored. It feeds both {{netpay}} and the
            // amount-in-words token.
            decimal netPay = Convert.ToDecimal(dt.Rows[0]["netpay"]);
            string itemRowTemplateText = "";
            string deductionitemRowTemplateText = "";
            string reimbursementitemRowTemplateText = "";
            string earningGrandStartIndex = "";
            string deductionGrandStartIndex = "";
            string reimbursementGrandStartIndex = "";

            // Only the first row tagged with this id serves as the pattern. The text from that
            // row's opening tag up to the first "</tr>" after it is cut out, and the +5 keeps the
            // five-character closing tag. For example, a template holding <tr
            // id="item-row"><td>{{componentname}}</td></tr><tr>… yields exactly the first
            // <tr>…</tr>.
            if (template.Contains("<tr id=\"item-row\""))
            {
                itemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"item-row\""));
            }

            if (!string.IsNullOrEmpty(itemRowTemplateText))
            {
                var trEndIndex = itemRowTemplateText.IndexOf("</tr>");
                itemRowTemplateText = itemRowTemplateText.Substring(0, trEndIndex + 5);
            }

            // Deduction rows use the same first-match cut as earning rows.
            if (template.Contains("<tr id=\"deduction-item-row\""))
            {
                deductionitemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"deduction-item-row\""));
            }

            if (!string.IsNullOrEmpty(deductionitemRowTemplateText))
            {
                var deductiontrEndIndex = deductionitemRowTemplateText.IndexOf("</tr>");
                deductionitemRowTemplateText = deductionitemRowTemplateText.Substring(0, deductiontrEndIndex + 5);
            }

            // Reimbursement rows use the same first-match cut as earning rows.
            if (template.Contains("<tr id=\"reimbursement-item-row\""))
            {
                reimbursementitemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"reimbursement-item-row\""));
            }
            if (!string.IsNullOrEmpty(reimbursementitemRowTemplateText))
            {
                var reimbursementtrEndIndex = reimbursementitemRowTemplateText.IndexOf("</tr>");
                reimbursementitemRowTemplateText = reimbursementitemRowTemplateText.Substring(0, reimbursementtrEndIndex + 5);
            }

            // Grand-total rows are captured the same way. Their placeholders are filled once,
            // after all components have been summed.
            if (template.Contains("<tr id=\"earning-grandtotal\""))
            {
                earningGrandStartIndex = template.Substring(template.IndexOf("<tr id=\"earning-grandtotal\""));
            }

            if (!string.IsNullOrEmpty(earningGrandStartIndex))
            {
                var earningGrandTotaltrEndIndex = earningGrandStartIndex.IndexOf("</tr>");
                earningGrandStartIndex = earningGrandStartIndex.Substring(0, earningGrandTotaltrEndIndex + 5);
            }

            if (template.Contains("<tr id=\"earning-grandtotal\""))
            {
                earningGrandStartIndex = template.Substring(template.IndexOf("<tr id=\"earning-grandtotal\""));
            }

            if (!string.IsNullOrEmpty(earningGrandStartIndex))
            {
                var earningGrandTotaltrEndIndex = earningGrandStartIndex.IndexOf("</tr>");
                earningGrandStartIndex = earningGrandStartIndex.Substring(0, earningGrandTotaltrEndIndex + 5);
            }

            // Deduction grand-total row pattern.
            if (template.Contains("<tr id=\"deduction-grandtotal\""))
            {
                deductionGrandStartIndex = template.Substring(template.IndexOf("<tr id=\"deduction-grandtotal\""));
            }

            if (!string.IsNullOrEmpty(deductionGrandStartIndex))
            {
                var deductionGrandTotaltrEndIndex = deductionGrandStartIndex.IndexOf("</tr>");
                deductionGrandStartIndex = deductionGrandStartIndex.Substring(0, deductionGrandTotaltrEndIndex + 5);
            }

            // Reimbursement grand-total row pattern. It stays empty when the template has no such
            // row, and that empty value decides whether a reimbursement total is built later.
            if (template.Contains("<tr id=\"reimbursement-grandtotal\""))
            {
                reimbursementGrandStartIndex = template.Substring(template.IndexOf("<tr id=\"reimbursement-grandtotal\""));
            }

            if (!string.IsNullOrEmpty(reimbursementGrandStartIndex))
            {
                var reimbursementGrandTotaltrEndIndex = reimbursementGrandStartIndex.IndexOf("</tr>");
                reimbursementGrandStartIndex = reimbursementGrandStartIndex.Substring(0, reimbursementGrandTotaltrEndIndex + 5);
            }

            // Placeholder matching is exact and case-sensitive: some tokens are PascalCase like
            // {{EmployeeName}} and others lowercase like {{paiddays}}. The row patterns captured
            // above must not contain any of these header tokens. Otherwise the template text would
            // change here and the later exact match against the pattern would find nothing.
            if (template.Contains("{{EmployeeName}}"))
            {
                template = template.Replace("{{EmployeeName}}", employeeName);
            }

            if (template.Contains("{{EmployeeCode}}"))
            {
                template = template.Replace("{{EmployeeCode}}", employeecode);
            }

            if (template.Contains("{{Designation}}"))
            {
                template = template.Replace("{{Designation}}", designation);
            }

            if (template.Contains("{{DateofJoining}}"))
            {
                template = template.Replace("{{DateofJoining}}", dateOfjoin);
            }

            if (template.Contains("{{PayPeriod}}"))
            {
                template = template.Replace("{{PayPeriod}}", payPeriod);
            }
            if (template.Contains("{{PayDate}}"))
            {
                template = template.Replace("{{PayDate}}", payDate);
            }
            if (template.Contains("{{PFNumber}}"))
            {
                template = template.Replace("{{PFNumber}}", pfAccountNumber);
            }
            if (template.Contains("{{UAN}}"))
            {
                template = template.Replace("{{UAN}}", UAN);
            }
            if (template.Contains("{{ESINumber}}"))
            {
                template = template.Replace("{{ESINumber}}", ESINumber);
            }
            if (template.Contains("{{BankAcNo}}"))
            {
                template = template.Replace("{{BankAcNo}}", bankAccountNumber);
            }
            if (template.Contains("{{IFSCCode}}"))
            {
                template = template.Replace("{{IFSCCode}}", IFSCCode);
            }
            // {{paiddays}} takes the row's payabledays column, and {{workingdays}} takes
            // actualpayabledays.
            if (template.Contains("{{paiddays}}"))
            {
                template = template.Replace("{{paiddays}}", payabledays.ToString());
            }
            if (template.Contains("{{workingdays}}"))
            {
                template = template.Replace("{{workingdays}}", actualpayabledays.ToString());
            }
            if (template.Contains("{{lopdays}}"))
            {
                template = template.Replace("{{lopdays}}", lopdays.ToString());
            }
            if (template.Contains("{{netpay}}"))
            {
                template = template.Replace("{{netpay}}", netPay.ToString());
            }

            //Organisation Details
            if (template.Contains("{{countryname}}"))
            {
                template = template.Replace("{{countryname}}", countryname);
            }

            if (template.Contains("{{companyphone}}"))
            {
                template = template.Replace("{{companyphone}}", companyphoneno);
            }

            if (template.Contains("{{companymail}}"))
            {
                template = template.Replace("{{companymail}}", companyemail);
            }

            // The tenant's asset URL is preferred. When it is empty, the "currenturl"
            // configuration value is used instead.
            if (template.Contains("{{tenant-asseturl}}"))
            {
                if (!string.IsNullOrEmpty(srequest.Identity.Tenant.AssetUrl))
                {
                    template = template.Replace("{{tenant-asseturl}}", srequest.Identity.Tenant.AssetUrl);
                }
                else
                {
                    string currenturl = ConfigurationRegistry.Configuration["currenturl"];
                    template = template.Replace("{{tenant-asseturl}}", currenturl);
                }
            }

            if (template.Contains("{{companyimageurl}}"))
            {
                template = template.Replace("{{companyimageurl}}", companyimageurl.ToString());
            }

            // The branch id comes from the caller's identity settings and drives the branch
            // address tokens below.
            long branchid = srequest.Identity.GetSetting<long>("branchid");
            // Gives the month name and year of the period start. For example, a fromDate in March
            // of year Y gives "March Y".
            string monthandyr = fromDate.ToString("MMMM") + " " + DateTime.Parse(fromDate.ToString()).Year.ToString();
            if (template.Contains("{{payslipdate}}"))
            {
                template = template.Replace("{{payslipdate}}", monthandyr);
            }

            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();

            // With no branch id, the branch placeholders are left in the output unreplaced.
            if (branchid == 0)
            {
                // not need to process further
            }
            else
            {
                // The branch placeholders are filled only when the branch lookup returns a record.
                // Otherwise they also stay unreplaced.
                SelectResponse<Galmelio.CRM.Companies.Infos.Branch> branchinfo = await _companyManager.GetBranchAsync(srequest, branchid);

                if (branchinfo.Result != null)
                {
                    string CompanyName = branchinfo.Result.CompanyName;
                    //Organisation Details
                    if (template.Contains("{{companyname}}"))
                    {
                        template = template.Replace("{{companyname}}", CompanyName);
                    }
                    if (template.Contains("{{addressname}}"))
                    {
                        template = template.Replace("{{addressname}}", branchinfo.Result.AddressName);
                    }
                    if (template.Contains("{{addressline}}"))
                    {
                        template = template.Replace("{{addressline}}", branchinfo.Result.AddressLine1 + " , " + branchinfo.Result.AddressLine2);
                    }
                    if (template.Contains("{{cityname}}"))
                    {
                        template = template.Replace("{{cityname}}", branchinfo.Result.CityName);
                    }
                    if (template.Contains("{{zipcode}}"))
                    {
                        template = template.Replace("{{zipcode}}", branchinfo.Result.ZipCode);
                    }
                }
            }

            if (template.Contains("{{itemamountinwords}}"))
            {
                // The word form of net pay comes from the number helper and is computed only when
                // the template asks for it.
                string amountInWords = NumberHelper.ConvertToWords(netPay);
                template = template.Replace("{{itemamountinwords}}", amountInWords);
            }

            // An empty template skips all row expansion and falls through to the error response at
            // the end.
            if (!string.IsNullOrEmpty(template))
            {

                var trStartIndex = template.IndexOf("<tr id=\"item-row\"");
                var deductiontrStartIndex = template.IndexOf("<tr id=\"deduction-item-row\"");
                var reimbursementStartIndex = template.IndexOf("<tr id=\"reimbursement-item-row\"");

                // Salary components for this payrun employee supply the earning, deduction and
                // reimbursement rows.
                SelectResponse<List<PayRunEmployeeSalaryComponents>> payrunEmployeeData = await GetPayRunEmployeeSalaryComponentsAsync(srequest, payrunEmployeeId);

                List<PayRunEmployeeSalaryComponents> payrunEmployeeList = payrunEmployeeData.Result;
                string multiTemplateText = "";
                string earningTemplateText_ = "";
                string deductionTemplateText_ = "";
                string reimbursementTemplateText_ = "";
                string earninggtotal = "";
                string deductiongtotal = "";
                string reimbursementgtotal = "";
                // The monthly and yearly totals accumulate across all components and fill the
                // grand-total rows after the loop.
                decimal totalEarningAmount = 0;
                decimal totalDeductionAmount = 0;
                decimal totalReimbursementAmount = 0;

                decimal earninggrandtotalyearlyAmount = 0;
                decimal deductiongrandtotalyearlyAmount = 0;
                decimal reimbursementgrandtotalyearlyAmount = 0;
                string rempaySlipName = "";

                // When the component lookup returns no list, no grand-total text is built. The row
                // and grand-total patterns are then replaced with empty strings below, removing
                // them from the output.
                if (payrunEmployeeData.Result != null)
                {
                    if (payrunEmployeeList.Count > 0)
                    {
                        foreach (PayRunEmployeeSalaryComponents item in payrunEmployeeList)
                        {
                            // The component type decides the section: 1 goes to earnings, 2, 3 and
                            // 7 go to deductions, and 4 goes to reimbursements. Any other type id
                            // is skipped and adds nothing to the totals.
                            switch (item.ComponentTypeId)
                            {
                                case 1:
                                    // Each earning starts from a fresh copy of the pattern, is
                                    // filled, and is appended to the accumulated rows. The yearly
                                    // figure is the monthly amount times 12, so an Amount of
                                    // 1500.00 shows as 1500.00 and 18000.00 and adds those values
                                    // to the two totals.
                                    string earningTemplateText = itemRowTemplateText;
                                    string paySlipName = item.PaySlipName;
                                    decimal earningAmount = item.Amount;
                                    decimal eaningYearlyAmount = earningAmount * 12;
                                    earningTemplateText = earningTemplateText.Replace("{{componentname}}", paySlipName);
                                    earningTemplateText = earningTemplateText.Replace("{{earningamount}}", earningAmount.ToString());
                                    earningTemplateText = earningTemplateText.Replace("{{earningyearamount}}", eaningYearlyAmount.ToString());
                                    earningTemplateText_ = earningTemplateText_ + earningTemplateText;
                                    earningTemplateText = itemRowTemplateText;
                                    totalEarningAmount += Convert.ToDecimal(earningAmount);
                                    earninggrandtotalyearlyAmount += Convert.ToDecimal(eaningYearlyAmount);
                                    break;
                                case 2:
                                case 7:
                                case 3:
                                    // Each deduction is handled like an earning: the pattern is
                                    // filled with the name, the amount and the amount times 12,
                                    // then appended. Both values are added to the deduction
                                    // totals.
                                    string deductionTemplateText = deductionitemRowTemplateText;
                                    paySlipName = item.PaySlipName;
                                    decimal deductionAmount = item.Amount;
                                    decimal deductionYearlyAmount = deductionAmount * 12;
                                    deductionTemplateText = deductionTemplateText.Replace("{{deductionname}}", paySlipName);
                                    deductionTemplateText = deductionTemplateText.Replace("{{deductionamount}}", deductionAmount.ToString());
                                    deductionTemplateText = deductionTemplateText.Replace("{{deductionyearamount}}", deductionYearlyAmount.ToString());
                                    deductionTemplateText_ = deductionTemplateText_ + deductionTemplateText;
                                    deductionTemplateText = deductionitemRowTemplateText;
                                    totalDeductionAmount += Convert.ToDecimal(deductionAmount);
                                    deductiongrandtotalyearlyAmount += Convert.ToDecimal(deductionYearlyAmount);
                                    break;
                                case 4:
                                    // Each reimbursement is filled and appended the same way.
                                    // rempaySlipName is declared outside the loop, so it keeps the
                                    // last reimbursement's name after the loop ends.
                                    string reimbursementTemplateText = reimbursementitemRowTemplateText;
                                    rempaySlipName = item.PaySlipName;
                                    decimal reimbursementAmount = item.Amount;
                                    decimal reimbursementYearlyAmount = reimbursementAmount * 12;
                                    reimbursementTemplateText = reimbursementTemplateText.Replace("{{reimbursementname}}", rempaySlipName);
                                    reimbursementTemplateText = reimbursementTemplateText.Replace("{{reimbursementamount}}", reimbursementAmount.ToString());
                                    reimbursementTemplateText = reimbursementTemplateText.Replace("{{reimbursementyearamount}}", reimbursementYearlyAmount.ToString());
                                    reimbursementTemplateText_ = reimbursementTemplateText_ + reimbursementTemplateText;
                                    reimbursementTemplateText = reimbursementitemRowTemplateText;
                                    totalReimbursementAmount += Convert.ToDecimal(reimbursementAmount);
                                    reimbursementgrandtotalyearlyAmount += Convert.ToDecimal(reimbursementYearlyAmount);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        multiTemplateText = template;
                    }

                    // The earning grand-total row is filled once with the summed values. With an
                    // empty component list both totals are 0, so the row shows zeros.
                    string earninggrandtotalhtml = earningGrandStartIndex;
                    earninggrandtotalhtml = earninggrandtotalhtml.Replace("{{earninggrandtotal}}", totalEarningAmount.ToString());
                    earninggrandtotalhtml = earninggrandtotalhtml.Replace("{{earninggrandtotalyearamount}}", earninggrandtotalyearlyAmount.ToString());

                    earninggtotal = earninggtotal + earninggrandtotalhtml;

                    earninggrandtotalhtml = earningGrandStartIndex;

                    // The deduction grand total is built the same way as the earning one.
                    string deductiongrandtotalhtml = deductionGrandStartIndex;
                    deductiongrandtotalhtml = deductiongrandtotalhtml.Replace("{{deductiongrandtotal}}", totalDeductionAmount.ToString());
                    deductiongrandtotalhtml = deductiongrandtotalhtml.Replace("{{deductiongrandtotalyearamount}}", deductiongrandtotalyearlyAmount.ToString());
                    deductiongtotal = deductiongtotal + deductiongrandtotalhtml;
                    deductiongrandtotalhtml = deductionGrandStartIndex;

                    string reimbursementgrandtotalhtml = "";
                    // A reimbursement total is built only when the template has a reimbursement
                    // grand-total row.
                    if (reimbursementGrandStartIndex != "")
                    {
                        reimbursementgrandtotalhtml = reimbursementGrandStartIndex;
                        reimbursementgrandtotalhtml = reimbursementgrandtotalhtml.Replace("{{reimbursementgrandtotal}}", totalReimbursementAmount.ToString());
                        reimbursementgrandtotalhtml = reimbursementgrandtotalhtml.Replace("{{reimbursementgrandtotalyearamount}}", reimbursementgrandtotalyearlyAmount.ToString());
                        reimbursementgtotal = reimbursementgtotal + reimbursementgrandtotalhtml;
                        reimbursementgrandtotalhtml = reimbursementGrandStartIndex;
                    }

                }

                // Each cut-out pattern is swapped for its expanded rows by exact text match.
                // string.Replace rejects an empty search string, so a pattern that was not found
                // in the template is skipped.
                if (itemRowTemplateText != "")
                    template = template.Replace(itemRowTemplateText, earningTemplateText_);
                // The grand-total pattern is replaced with the built total row. When no total was
                // built, that row is removed.
                if (earningGrandStartIndex != "")
                    template = template.Replace(earningGrandStartIndex, earninggtotal);
                if (deductionGrandStartIndex != "")
                    template = template.Replace(deductionGrandStartIndex, deductiongtotal);
                // The reimbursement grand-total pattern is replaced only when a total row was
                // built. Otherwise the pattern stays in the output as it was.
                if (reimbursementgtotal != "")
                {
                    template = template.Replace(reimbursementGrandStartIndex, reimbursementgtotal);
                }
                // The deduction pattern row is swapped for all built deduction rows, or removed
                // when none were built.
                if (deductionitemRowTemplateText != "")
                    template = template.Replace(deductionitemRowTemplateText, deductionTemplateText_);

                // Built reimbursement rows replace the pattern. With none built, the pattern row
                // is removed only while its {{reimbursementname}} token is still present in the
                // template.
                if (reimbursementTemplateText_ != "")

                {
                    template = template.Replace(reimbursementitemRowTemplateText, reimbursementTemplateText_);
                }
                else
                {
                    if (template.Contains("{{reimbursementname}}"))
                    {
                        template = template.Replace(reimbursementitemRowTemplateText, "");
                    }
                }

                // The file name is the employee's name and the key is the payrun employee id.
                printTemplate.PrintHTML = template;
                printTemplate.FileName = employeeName;
                printTemplate.PkId = payrunEmployeeId;
                result.Result = printTemplate;
                return result;
            }

            return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
        }
        #endregion

        #region DisplayPayrunDetails

        /// <summary>
        /// Reads the request's current filter and sets it back unchanged before the generic list
        /// query for PayRun.
        /// </summary>
        public async Task<SelectResponse<List<PayRun>>> GetPayRunDetailsAsync(SelectRequest srequest)
        {
            Exp exp = srequest.Filter();

            srequest.Filter(exp);

            return await GetListAsync<PayRun>(srequest);
        }
        #endregion

        #region Payrun Details
        /// <summary>
        /// Exposed as the "bindpayrundetails" API. It returns attendance for the given id over
        /// fromDate to toDate as a JSON string in Result.
        /// </summary>
        [SelectMethod(ApiName = "bindpayrundetails", AppName = "hrms",
            ModuleName = "payroll",
            PackageName = "galmelio",
            Description = "bindpayrundetails",
            UniqueName = "galmelio_hrm_payroll_bindpayrundetails",
            MethodName = "getpayrundetails",
            ParamName1 = "payrunemployeeid",ParamName2 = "fromdate",ParamName3="todate")]

        public async Task<SelectResponse> GetPayRunDetailsByPayrunEmployeeIdAsync(SelectRequest srequest, long payrunEmployeeId,DateTime fromDate, DateTime toDate)
        {
            IAttendenceManager attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();
            SelectResponse<DataTable> attendanceEmployeeData = await attendanceManager.GetAttendanceForEmployeeAsync(srequest, payrunEmployeeId,fromDate,toDate);

            if (attendanceEmployeeData.Result != null)
            {


                // The attendance table is turned into a list of column-name/value dictionaries and
                // then serialized, so Result holds one JSON string.
                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(attendanceEmployeeData.Result);
                var json = JsonSerializer.Serialize(tabledata);
                SelectResponse selectResponse = new SelectResponse();
                selectResponse.Result = json;
                return selectResponse;
            }

            // Returns null, not an error response, when the attendance lookup has no result.
            return null;
        }
        #endregion

        #region GetEarningForTerminationAutoComplete

        /// <summary>
        /// Exposed as the "getearningforterminationautocomplete" API. The search term, component
        /// ids and auth token are passed straight through to the shared salary-component
        /// autocomplete.
        /// </summary>
        [SelectMethod(ApiName = "getearningforterminationautocomplete", AppName = "hrms",
            ModuleName = "payroll",
            PackageName = "galmelio",
            Description = "getearningforterminationautocomplete",
            UniqueName = "galmelio_hrm_payroll_getearningforterminationautocomplete",
            MethodName = "getearningforterminationautocomplete",
            ParamName1 = "componenttypeid",
            ParamName2 = "salarycomponentids",
            ParamName3 = "earningtypeid",
            ParamName4 = "term",
            ParamName5 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetEarningForTerminationAutoCompeleteAsync(
        SelectRequest srequest,
        int componenttypeid,
        string salarycomponentids,
        int earningtypeid,
        string Term, string AuthToken)
        {
            // Only component type 1 adds a filter, restricting earning types to the fixed id set.
            // That condition is ANDed onto any filter already on the request, so existing criteria
            // still apply. Other type ids use the request's filter as it is.
            if (componenttypeid == 1)
            {
                Exp exp = srequest.Filter();
                int[] earningTypeids = new int[] { 5, 6, 29, 35 };
                exp &= Exp.In(EarningType.Property.EarningTypeId.ToString(), earningTypeids);
                srequest.Filter(exp);
            }

            SelectResponse<List<Option>> data = await GetSalaryComponentsAutoCompleteAsync(srequest, componenttypeid, salarycomponentids, earningtypeid, Term, AuthToken);

            if (data != null)
            {
                return data;
            }

            return null;
        }
        #endregion
    }
    #endregion
}
