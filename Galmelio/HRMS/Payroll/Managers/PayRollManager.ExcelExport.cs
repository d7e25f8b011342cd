/*
 * Builds a payroll statement for one pay run as a CSV file and tells the requesting user by
 * reminder when it is ready, and also serves pay-run ledger lookups. The exposed export method
 * starts the worker method without awaiting it and answers at once with a "notification" message.
 * The worker runs one SQL query that turns each employee's salary component rows into columns and
 * joins them to attendance and pay totals. It then writes the table to a temp file and sends a
 * reminder carrying the file path. The other two methods filter ledger settings for a pay run and
 * get or create a ledger through the ledger manager.
 */
using Unibase.Core.Helpers;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Unibase.Dependency;
using System;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Enums;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Reminders.Requests;
using Unibase.Platform.Automation.Enums;

using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Infos;

namespace Galmelio.Hrms.Payroll.Managers
{
    partial class PayRollManager : BaseManager, IPayRollManager
    {
        #region ExportEmployeePayrunExcel

        /// <summary>
        /// The SelectMethod attribute publishes this method under the names given, with payrunid
        /// and payrunname as its two parameters.
        /// </summary>
        [SelectMethod(ApiName = "ExportEmployeePayrun", AppName = "hrms", Description = "ExportEmployeePayrunExcel", UniqueName = "galmelio_hrm_payroll_ExportEmployeePayrunExce", MethodName = "ExportEmployeePayrunExcel", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunid", ParamName2 = "payrunname")]
        public async Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> ExportEmployeePayrunExcelAsync(SelectRequest srequest, long payrunId, string payrunName)
        {
            await base.DoNothingAsync();
            // The returned task is not awaited, so the caller gets the message below while the
            // export runs on; the file reaches the user only through the reminder.
            this._ExportEmployeePayrunExcelAsync(srequest, payrunId, payrunName);
            return SelectResponse<Unibase.Core.Helpers.Files.Infos.File>.CreateSuccessResponse("You will receive a notification once your report is ready to download!", null);
        }
        public async Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> _ExportEmployeePayrunExcelAsync(SelectRequest srequest, long payrunId, string payrunName)
        {
            // The reminder call takes an ActionRequest, so this one carries only the caller's
            // identity, whose UserId becomes both sender and receiver.
            var arequest = new ActionRequest
            {
                Identity = srequest.Identity
            };
            var reminderyManager = DependencyConfig.Resolve<IReminderManager>();

            var errorMessages = new List<string>();

            // Starts as an empty reminder; it is replaced only if the export file exists, yet it
            // is sent either way.
            var remobj = new Unibase.Platform.Reminders.Requests.Reminder();

            // Stays empty: the pay run id is written straight into the SQL text.
            var parameters = new List<Parameter>();
            // The innermost query maps each (componenttypeid, earningtypeid) pair to one column,
            // or 0 otherwise. The middle query sums those columns per employee and joins pay-run
            // figures, both sides skipping rows whose payrunstatusid is 2 or 3. Per-day pay is
            // (basic+hra+travelling+uniform+fixed)/actualpayabledays, with 0 days read as 1 and a
            // null sum as 1. For example, 30000 over 30 days is 1000, so 2 LOP days give a Net Lop
            // of 2000. Total Leaves is actual days minus payable and LOP days, floored at 0.
            // Incometax is taxes minus PT, and Total Deductions adds taxes, benefits, deductions
            // and reimbursements.
            string sql = @"select designationname as  ""Desingnation Name"" ,panno as ""PAN No"",employeename as "" Employee Name""
,totalworkingdays as "" Total WorkingDays""
, Noofpresentdays as "" No of PresentDays"", case when ToatalLeaves < 0 then  0  else ToatalLeaves end as ""Total Leaves"",lopdays as ""Lop Days"",round(netpayablesalaryperday * lopdays,2) as ""Net Lop""
 , grosssalary as ""Gross Salary"",basicamount as ""Basic Salary"", hra as ""HRA"",   travellingallowence as ""Travelling Allowance"",
 uniformallowence as ""Uniform Allowance"",fixedallowence as ""Fixed Allowance"",advancesalary as ""Salary In Advance"",benefits as ""EPF"",esi as ""ESI"",
 pt as ""PT"", tds as ""TDS"" 
,travelexpanses as ""Travel Expanses"",incometax-pt as ""Incometax"",totaldeduction as ""Total Deductions"",
 netpayablesalary as ""Net Payable Salary""

from
(
 select components.*,empdetails.*,
 
 coalesce(((components.basicamount)
	+ (hra)
	+ (travellingallowence)
	+ (uniformallowence)
	+ (fixedallowence)),
 
 1) / case when(empdetails.actualpayabledays) = 0 then 1 else (empdetails.actualpayabledays)end as netpayablesalaryperday
 
 from
(
	select employeeid, sum(basicamount) basicamount,
	sum(pt) pt,
	sum(tds) tds, sum(epf) epf,
	sum(travellingallowence) travellingallowence,
	sum(fixedallowence) fixedallowence, sum(uniformallowence) uniformallowence, sum(hra) hra, sum(esi) esi,
	sum(advancesalary) advancesalary, sum(travelexpanses) travelexpanses
from
(select galmeliopayroll_payrunemployees.employeeid,
 
 case when componenttypeid = 1
 and galmeliopayroll_salarycomponents.earningtypeid = 1 
 then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
 else 0 
 end as basicamount,
case when componenttypeid = 2
and galmeliopayroll_salarycomponents.earningtypeid = 3 
then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
else 0
end as pt,
 
 case when componenttypeid = 7
 and galmeliopayroll_salarycomponents.earningtypeid = 1 
 then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
 else 0 
 end as tds,
case when componenttypeid = 2
and galmeliopayroll_salarycomponents.earningtypeid = 1 
then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
else 0
end as epf,
	case when componenttypeid = 1
	and galmeliopayroll_salarycomponents.earningtypeid = 11 
	then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
	else 0
	end as travellingallowence,
	case when componenttypeid = 1
	and galmeliopayroll_salarycomponents.earningtypeid = 32 
	then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
	else 0
	end as fixedallowence,
case when componenttypeid = 1
and galmeliopayroll_salarycomponents.earningtypeid = 12 
then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
else 0
end as uniformallowence,
	case when componenttypeid = 1
	and galmeliopayroll_salarycomponents.earningtypeid = 2 
	then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
	else 0
	end as HRA,
case when componenttypeid = 2
and galmeliopayroll_salarycomponents.earningtypeid = 2 
then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
else 0
end as esi,
	case when componenttypeid = 3
	and galmeliopayroll_salarycomponents.earningtypeid = 0 
	then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
	else 0 
	end as advancesalary,
case when componenttypeid = 4
and galmeliopayroll_salarycomponents.earningtypeid = 0 
then(galmeliopayroll_payrunemployeesalarycomponents.amount) 
else 0 
end as travelexpanses

 from galmeliopayroll_payrunemployeesalarycomponents

  Inner Join galmeliopayroll_salarycomponents on galmeliopayroll_salarycomponents.salarycomponentid = galmeliopayroll_payrunemployeesalarycomponents.salarycomponentid
 inner join galmeliopayroll_payrunemployees on 

 galmeliopayroll_payrunemployees.payrunemployeeid = galmeliopayroll_payrunemployeesalarycomponents.payrunemployeeid

 where galmeliopayroll_payrunemployees.payrunid =" + payrunId.ToString() + @"
 and payrunstatusid not in (3, 2)
	) as g
	group by 
	employeeid
) as components

 inner join
 
 (select galmeliocrm_designations.designationname, galmeliocrm_employees.panno, concat(galmeliocrm_employees.firstname, ' ', galmeliocrm_employees.lastname) as employeename, (actualpayable_days) as totalworkingdays, galmeliocrm_employees.employeeid,(galmeliopayroll_payrunemployees.payable_days) as Noofpresentdays,  (benefits)benefits,
((galmeliopayroll_payrunemployees.actualpayable_days) - ((galmeliopayroll_payrunemployees.payable_days) + (galmeliopayroll_payrunemployees.lop_days))) as ToatalLeaves,
 (galmeliopayroll_payrunemployees.lop_days) as lopdays,(galmeliopayroll_payrunemployees.grosspay) as grosssalary,(taxes) as incometax,(deductions)deductions,
 (reimbursements)reimbursements, ((taxes) + (benefits) + (deductions) + (reimbursements)) as totaldeduction ,(galmeliopayroll_payrunemployees.netpay) as netpayablesalary,(galmeliopayroll_payrunemployees.actualpayable_days) as actualpayabledays
 from galmeliopayroll_payrunemployees
	inner join galmeliocrm_employees 
  on galmeliopayroll_payrunemployees.employeeid = galmeliocrm_employees.employeeid 
  left outer join galmeliocrm_designations on galmeliocrm_employees.designationid = galmeliocrm_designations.designationid
		where galmeliopayroll_payrunemployees.payrunid =" + payrunId.ToString() + @"
		and payrunstatusid not in (3, 2)) as empdetails
 
 on components.employeeid = empdetails.employeeid
 ) as d";

            // Returns one row per employee; the quoted aliases become the CSV column headers.
            DataTable tdsDataTable = await base.GetDataTableAsync(srequest, sql, parameters);

            var _fileHelper = DependencyConfig.Resolve<IFileHelper>();
            // The temp folder is chosen per tenant, from the caller's TenantId.
            string filepath = _fileHelper.CreateTempPath(srequest.Identity.TenantId);
            var invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            // A null name becomes empty, each character not allowed in a file name becomes '_',
            // and a fixed suffix is added, so "Run A/B" becomes "Run A_BPayrunstatemnt".
            string filename = string.Concat((payrunName ?? string.Empty).Select(c => Array.IndexOf(invalidFileNameChars, c) >= 0 ? '_' : c)) + "Payrunstatemnt";

            // Despite the Excel naming, the table is written as CSV; Result holds the full path of
            // the written file.
            ActionResponse<string> exportFileRes = await ExcelHelper.ConvertDataTableToCsvAsync(filepath, tdsDataTable, filename);
            string exportFile = exportFileRes.Result;

            Unibase.Core.Helpers.Files.Infos.File fileInfo = _fileHelper.GetFileInfo(exportFile);
            // Overrides the display name, so every export is shown to the user as PayrollStatement
            // whatever the pay run name was.
            fileInfo.FileName = "PayrollStatement";

            // Only a file that exists on disk gets a real reminder; otherwise remobj keeps its
            // empty default from above.
            if (await _fileHelper.IsFileExistsAsync(exportFile))

                remobj = new Unibase.Platform.Reminders.Requests.Reminder
                {
                    Subject = fileInfo.FileName,
                    Message = "Click here to download report",
                    ReminderUrl = exportFile,
                    ToUserId = arequest.Identity.UserId,
                    FromUserId = arequest.Identity.UserId,
                    ReminderTypeId = 6,
                    ReminderDate = DateTime.UtcNow,
                    UrlType = NotificationType.Blob.ToString()
                };

            // Sent in both cases, so a failed export still sends the empty reminder.
            await reminderyManager.SendReminderAsync(arequest, remobj);

            // Unlike the public method, this response is not built with CreateSuccessResponse and
            // carries no message.
            return new SelectResponse<Unibase.Core.Helpers.Files.Infos.File> { Result = fileInfo };
        }

        /// <summary>
        /// Combines the caller's filter with three more conditions: the given pay run,
        /// PayRunStatusId equal to 1, and ispayment false. Only ledger settings matching all four
        /// are listed.
        /// </summary>
        public async Task<SelectResponse<List<LedgerAccoutSetting>>> GetPayRunEmployeeComponentsForLedgerAsync(SelectRequest srequest, long PayRunId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(LedgerAccoutSetting.Property.PayRunId.ToString(), PayRunId);
            exp &= Exp.Eq(LedgerAccoutSetting.Property.PayRunStatusId.ToString(), 1);
            exp &= Exp.Eq(LedgerAccoutSetting.Property.ispayment.ToString(), false);

            // Writes the combined expression back into the request, because GetListAsync reads its
            // filter from srequest.
            srequest.Filter(exp);
            return await base.GetListAsync<LedgerAccoutSetting>(srequest);

        }


        #endregion

        #region GetorCreatePayrunLedger

        /// <summary>
        /// Exposed under the getorcreatepayrunledger API name with ledgername as its only
        /// parameter.
        /// </summary>
        [SelectMethod(ApiName = "getorcreatepayrunledger", AppName = "hrms", Description = "getorcreatepayrunledger", UniqueName = "galmelio_hrm_payroll_getorcreatepayrunledger", MethodName = "getorcreatepayrunledger", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "ledgername")]
        public async Task<SelectResponse<Ledger>> GetorCreatePayrunLedger(SelectRequest srequest, string Ledgername)
        {
            var LedgerManager = DependencyConfig.Resolve<ILedgerManager>();

            // Asks for the ledger under the "Sundry Debtors" group with "PayRun" and 0 as further
            // arguments; the task is held, not awaited yet.
            var earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(srequest, Ledgername, "Sundry Debtors", "PayRun", 0);

            // Reading Result blocks the thread until the ledger call finishes and exposes its
            // response object.
            if (earningledgerInfo.Result != null)
            {
                // The task has already finished here, so awaiting it just hands back the same
                // response.
                return await earningledgerInfo;
            }
            else
            {
                // A null response from the ledger manager becomes a null return, not an error
                // response.
                return null;
            }

        }
        #endregion


    }
}
