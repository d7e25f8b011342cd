/*
 * Terminates an employee from payroll. It reads contactid, finalsettlementdate and lastworkingdate
 * from the nested RequestObj dictionary, then finds the installed pay-run app, its "terminate"
 * stage and its active series, and generates a new pay-run code. It removes the employee from the
 * first pay run whose RefStatusId is 1, and returns error 417 if there is none. When the
 * employee's latest salary detail is found, it saves a new pay run for that employee. It then
 * fills in the pay-run employee's day counts from attendance, or zeroes their pay when attendance
 * has no rows. A failing step returns an error response; otherwise the whole request object is
 * returned as success.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Apps.Enums;
using System.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Galmelio.HRMS.Payroll.Entities;
using Galmelio.Hrms;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Platform.Series.Managers;
using Galmelio.HRMS.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.HRMS.Payroll.ActionProviders
{
    //Galmelio.Hrms.ActionProviders.PayrunTerminate
    public class PayrunEmployeeTerminatePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.PayrunTerminate";
        public string FormActionName => "PayrunTerminate";

        public string Description => "PayrunTerminate";

        public UniqueKey UniqueId => Actions.PayrunTerminate;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
         {
             Actions.PayrunTerminate
         };
        /// <summary>
        /// The synchronous entry point does no work and returns null; all of this provider's logic
        /// is in ExecuteAsync.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;

        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;
            // The cast uses "as", so if RequestObj is missing this throws KeyNotFoundException,
            // and if it is not a dictionary the reads of its keys below throw
            // NullReferenceException.
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;


            // This one SelectRequest is reused for every lookup below, and its filter is changed
            // along the way.
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            var appManager = DependencyConfig.Resolve<IAppManager>();
            var appuniqueid = "Galmelio_Extension_HRMs_PayRun_App_PayRun";
            var appinfo = await appManager.GetInstalledAppAsync(sRequest, appuniqueid);
            // If the pay-run app is not installed, installedAppId is 0 and the stage and series
            // lookups run with 0.
            long installedAppId = appinfo.Result == null ? 0 : appinfo.Result.InstalledAppId;

            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();

            var stageStatusName = "terminate";

            var stage = await stageManager.GetStageByStageStatusAsync(sRequest, installedAppId, stageStatusName);
            var StageId = stage.Result.StageId;

            // Each value is converted through ToString, so a missing key throws
            // KeyNotFoundException and text that cannot be parsed throws FormatException.
            var employeeid = Convert.ToInt64(requestObj["contactid"].ToString());
            DateTime paymentdate = Convert.ToDateTime(requestObj["finalsettlementdate"].ToString());
            DateTime lastworkingdate = Convert.ToDateTime(requestObj["lastworkingdate"].ToString());


            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();


            // This call is not awaited; reading seriesInfo.Result blocks until the task completes,
            // and the inner Result holds the active series.
            var seriesInfo = seriesManager.GetActiveSeriesAsync(sRequest, installedAppId);

            // The new code is generated for the code column of galmeliopayroll_payrun, dated by
            // the final settlement date.
            GenerateSeries generateSeries = new GenerateSeries
            {
                SeriesId = seriesInfo.Result.Result.SeriesId,
                SeriesColumnName = "code",
                TableName = "galmeliopayroll_payrun",
                TransactionDate = paymentdate
            };
            // The generated code is later stored on the new pay run; a Fail status stops the
            // action before anything is deleted or saved.
            var seriesInfo1 = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);

            if (seriesInfo1.Status == ResponseStatus.Fail)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo1.Message);
            }


            var payrunexp = sRequest.Filter();

            // The filter is narrowed to pay runs with RefStatusId 1, the only ones the error
            // message below allows for termination.
            payrunexp &= Exp.Eq(PayRun.Property.RefStatusId.ToString(), 1);

            sRequest.Filter(payrunexp);



            var payruninfo = await payrollManager.GetPayRunDetailsAsync(sRequest);


            if (payruninfo.Result != null && payruninfo.Result.Count > 0)
            {
                // Only the first matching pay run is used; the employee's row is removed from it
                // before a separate terminate pay run is built.
                long payrunid = payruninfo!.Result[0]!.PayRunId;
                var delresult = await payrollManager.DeletePayRunEmployeeByIDAsync(request, payrunid, employeeid);
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Cannot Terminate Employee,only At the Stage of Draft Can Terminate");
            }



            long employeeSalaryDetailId = 0;
            // Reads the newest salary detail row for the employee; employeeid is a parsed long, so
            // only digits are placed in the query text.
            string select = "select employeesalarydetailid from galmeliopayroll_employeesalarydetails where employeeid= " + employeeid.ToString() + "  order by createddate desc limit 1";
            Select selectSQL = new Select().FromQuery(select).AllColumns();
            DataTable dt = await GetDataTableAsync(sRequest, selectSQL);

            if (dt.Rows.Count > 0)
            {
                // With no row, employeeSalaryDetailId stays 0 and the filter below asks for detail
                // id 0.
                employeeSalaryDetailId = Convert.ToInt64(dt.Rows[0]["employeesalarydetailid"]);
            }
            // The filter is built from sRequest.Filter(), which returns the request that had its
            // filter set for the pay-run lookup above.
            var exp = sRequest.Filter();
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), employeeid);
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeSalaryDetailId.ToString(), employeeSalaryDetailId);
            sRequest.Filter(exp);


            var empInfo = await payrollManager.GetEmployeeSalaryListAsync(sRequest);

            // If no salary list is returned, no pay run is created and the action still falls
            // through to the success response.
            if (empInfo.Result != null && empInfo.Result.Count > 0)
            {
                var date = DateTime.Now;
                // The attendance window is the whole month of the last working day. For example, a
                // last working day on the 17th of a 30-day month gives the 1st as startDate and
                // the 30th as endDate, because AddMonths(1) lands on the next 1st and AddDays(-1)
                // steps back one day.
                DateTime startDate = new DateTime(lastworkingdate.Year, lastworkingdate.Month, 1);
                DateTime endDate = startDate.AddMonths(1).AddDays(-1);


                // The pay-run name uses the first name from the first salary record returned.
                var employeename = "Terminate For " + empInfo.Result[0].FirstName;

                PayrunEntity entity = new();

                entity.statusid = 1;
                entity.versionguid = Guid.NewGuid().ToString();
                entity.createddate = DateTime.UtcNow;
                entity.createdby = sRequest.Identity.UserId;
                entity.lastupdateddate = DateTime.UtcNow;
                entity.lastupdatedby = sRequest.Identity.UserId;
                entity.deviceid = sRequest.Identity.DeviceId;
                entity.tenantid = sRequest.Identity.TenantId;
                entity.FromDate = startDate;
                // The pay run ends on the last working date, while the attendance query below
                // covers the full month up to endDate.
                entity.ToDate = lastworkingdate;
                entity.PayRunTypeId = 2;
                entity.PayRunName = employeename;
                entity.PaymentDate = paymentdate;
                entity.InstalledAppId = installedAppId;
                entity.SeriesId = seriesInfo.Result.Result.SeriesId;
                entity.Code = seriesInfo1.Result.SeriesCode;
                entity.StageId = StageId;
                // Setting __IsNewEntity to true with __Id 0 makes SaveAsync insert a new row; the
                // generated id comes back in result.Result.__Id.
                entity.__IsNewEntity = true;
                entity.__Id = 0;

                long payrunid = 0;

                // If saving fails the action ends with an error before any employee lookup.
                var result = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, entity);

                if (result.Status == ResponseStatus.Success)
                {
                    // This new pay-run id drives the refresh for the employee and every lookup and
                    // update that follows.
                    payrunid = result.Result.__Id;
                    var data = await payrollManager.RefreshTerminatePayRunAsync(request, payrunid, employeeid);
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", result.Message);
                }

                long payrunEmployeeId = 0;
                // This call is not awaited; reading payrunemployeeinfo.Result blocks, and both
                // result levels are checked before use.
                var payrunemployeeinfo = payrollManager.GetPayrunEmployeeByPayrunIdAsync(sRequest, payrunid);

                // If no pay-run employee row exists for the new pay run, no updates are made and
                // success is still returned.
                if (payrunemployeeinfo.Result != null && payrunemployeeinfo.Result.Result != null)
                {
                    var payempresult = payrunemployeeinfo.Result;
                    payrunEmployeeId = Convert.ToInt64(payempresult.Result.PayRunEmployeeId);
                    // Attendance is read for the month window computed above, and only its first
                    // row is used.
                    var attendance = await attendanceManager.GetAttendanceForEmployeeAsync(sRequest, employeeid, startDate, endDate);
                    if (attendance.Result != null && attendance.Result.Rows.Count > 0)
                    {
                        var workingDays = Convert.ToInt32(attendance.Result.Rows[0]["totalworkingdays"]);
                        var annualCTC = empInfo.Result[0].AnnualCTC;
                        decimal Actualpaiddays = payempresult.Result.ActualPayabledays;
                        var grosspay = annualCTC / 12;
                        var netpay = Math.Round((grosspay / workingDays) * Actualpaiddays);

                        Dictionary<string, object> empdict = new Dictionary<string, object>();
                        // For example, 30 total working days and 26 actual payable days store
                        // actualpayable_days 30, payable_days 26 and lop_days 4.
                        empdict.Add("actualpayable_days", workingDays);
                        empdict.Add("payable_days", Actualpaiddays);
                        empdict.Add("lop_days", workingDays - Actualpaiddays);

                        // The update is limited to the single pay-run employee row and is
                        // schema-qualified with Unibase.Core.Common.Schema.
                        Unibase.Data.Sql.Update updatesql = new Unibase.Data.Sql.Update(Unibase.Core.Common.Schema + "." + "galmeliopayroll_payrunemployees").Values(empdict).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                        var res1 = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, updatesql);
                        if (res1.Status == ResponseStatus.Fail)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", res1.Message);
                        }
                        // The component update is awaited, and a failure ends the action with an
                        // error.
                        ActionResponse updatetersalarycomp = await payrollManager.UpdatePayrunEmployeeSalaryComponentsAsync(request, payrunEmployeeId);
                        if (updatetersalarycomp.Status == ResponseStatus.Fail)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", updatetersalarycomp.Message);
                        }

                    }
                    else
                    {
                        // With no attendance rows, the employee's net and gross pay are set to
                        // zero.
                        Dictionary<string, object> payemp = new Dictionary<string, object>();
                        payemp.Add("netpay", 0);
                        payemp.Add("grosspay", 0);
                        var updatesqlque = new Unibase.Data.Sql.Update(Unibase.Core.Common.Schema + "." + "galmeliopayroll_payrunemployees").Values(payemp).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                        var res1 = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, updatesqlque);
                        if (res1.Status == ResponseStatus.Fail)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", res1.Message);
                        }

                        Dictionary<string, object> payempsalcomp = new Dictionary<string, object>();
                        payempsalcomp.Add("amount", 0);
                        payempsalcomp.Add("baseamount", 0);
                        // This update zeroes amount and baseamount on every salary component row
                        // of that pay-run employee.
                        var salarycompupdate = new Unibase.Data.Sql.Update(Unibase.Core.Common.Schema + "." + "galmeliopayroll_payrunemployeesalarycomponents").Values(payempsalcomp).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                        var res = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, salarycompupdate);
                        if (res.Status == ResponseStatus.Fail)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", res.Message);
                        }
                    }


                }



            }

            FormActionResponse formAction_res = new FormActionResponse();
            // The response carries the full request object, not only RequestObj, and the incoming
            // DefaultPKValue rather than the new pay-run id.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);

        }

    }
}
