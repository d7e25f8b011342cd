/*
 * Applies attendance rules to recent attendance records. For each rule with statusid 1, it finds
 * employees whose late check-ins, early check-outs or short working minutes reach a deviation
 * count, then either deducts leave or sets islop on their latest check-in row, logging each
 * action. AttendancerulesAsync drives this flow: it calls getEmployeeShift to keep only employees
 * assigned to the shift being processed and SaveAttendanceRuleLogAsync to write one log row per
 * action. All of this work shares the request transaction, and only the call that opened that
 * transaction commits it. A separate method sends a photo value, named after the user's UnibaseId,
 * to an integration service and turns a service error into an error response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.GPS;
using Unibase.Data.Enums;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using File = Unibase.Core.Helpers.Files.Requests.File;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager { 

        [ActionMethod(ApiName = "attendance  rules",AppName = "hrms", Description = "attendance rules ", UniqueName = "galmelio_hrms_attendance_rules", MethodName = "attendancerules",
       ModuleName = "attendance", PackageName = "galmelio")]
        public async Task<ActionResponse> AttendancerulesAsync(ActionRequest request)
        {
            // Opening the transaction first puts leave deductions, attendance updates and log rows
            // in the request transaction. The commit at the end runs only if this call started it.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest ssequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                IDbContext dbcontext = DependencyConfig.Resolve<IDbContext>();
                // Only rule rows whose statusid is 1 are loaded. Each log row written later
                // carries the same statusid value.
                Exp exp1 = Exp.Eq("statusid", (short)1);

                Select dselect = new Select().AllColumns().From(
                    new string[]
                    {
                        "galmeliohrms_attendancerules"
                    }).Where(exp1);

                string dquery = dselect.ToString();
                // Returns one row per rule. With zero rows the loop body never runs, and the
                // method still reports success.
                var attendancerules = await dbcontext.GetTableAsync(GetConnection(request), dquery, InstructionType.SqlText, dselect.GetParameters());

                for (int i = 0; i < attendancerules.Rows.Count; i++)
                {


                    // Each column value is turned into a string and then converted. A NULL in any
                    // of these columns makes the conversion throw, which aborts the whole run
                    // before the commit.
                    long attendanceRuleId = Convert.ToInt64(attendancerules.Rows[i]["attendanceruleid"].ToString());
                    string shifts = attendancerules.Rows[i]["shifts"].ToString();
                    // A deviationtype of 1 selects a seven-day window further down. Any other
                    // value selects a 31-day window.
                    short deviationtype = Convert.ToInt16(attendancerules.Rows[i]["deviationtype"].ToString());
                    // Sets the minimum number of matching attendance rows an employee needs before
                    // the deviation query returns them.
                    short noofdeviation = Convert.ToInt16(attendancerules.Rows[i]["numberofdeviations"].ToString());
                    // When absent is true, leave types are not loaded, so every matched employee
                    // goes straight to the islop branch instead of having leave deducted.
                    bool absent = Convert.ToBoolean(attendancerules.Rows[i]["absent"].ToString());
                    // The three enable flags pick which deviation query runs. Each of the seven
                    // combinations with at least one flag set matches exactly one query block.
                    // With all three false, no query runs and the rule does nothing for that
                    // shift.
                    bool enablefcilateby = Convert.ToBoolean(attendancerules.Rows[i]["enablefcilateby"]);
                    bool enablelcoearlyby = Convert.ToBoolean(attendancerules.Rows[i]["enablelcoearlyby"]);
                    bool enablewhlessby = Convert.ToBoolean(attendancerules.Rows[i]["enablewhlessby"]);
                    // Thresholds start at midnight or zero. They are overwritten only when their
                    // flag is on, so a disabled check leaves its value at 00:00 or 0 minutes when
                    // it is concatenated into a query.
                    DateTime fcilatebyhours = DateTime.MinValue.Date;
                    DateTime lcoearlybyhours = DateTime.MinValue.Date;
                    TimeSpan whlessby = DateTime.MinValue.TimeOfDay;
                    TimeSpan fcilatebytimes = DateTime.MinValue.TimeOfDay;
                    TimeSpan lcoearlybytimes = DateTime.MinValue.TimeOfDay;
                    int TotalHours = 0; int TotalMinutes = 0;

                    TimeSpan shiftfromtime = DateTime.MinValue.TimeOfDay;
                    TimeSpan shifttoime = DateTime.MinValue.TimeOfDay;
                    DateTime Totime = DateTime.MinValue.Date;
                    DateTime fromtime = DateTime.MinValue.Date;
                    // Stays an empty table when absent is true. The check before the leave loop
                    // then sends matched employees to the islop branch.
                    DataTable leavetypes = new DataTable();

                    if (!absent)
                    {
                        // Leave types for the rule are read once per rule and reused for every
                        // shift and every employee under it.
                        Exp exp3 = Exp.Eq("attendanceruleid", attendanceRuleId);

                        Select selectleaves = new Select().AllColumns().From(
                            new string[]
                            {
                            "galmeliohrms_attendanceruletypes"
                            }).Where(exp3);

                        string selectqueryleaves = selectleaves.Where(exp3).ToString();
                        IDbContext dbcontext3 = DependencyConfig.Resolve<IDbContext>();
                        leavetypes = await dbcontext3.GetTableAsync(GetConnection(request), selectqueryleaves, InstructionType.SqlText, selectleaves.GetParameters());

                    }

                    // shifts holds shift ids separated by '|'. An empty value or "0" means no
                    // shift query, deviation query or update runs for this rule.
                    if (!string.IsNullOrEmpty(shifts))
                    {
                        if (shifts != "0")
                        {
                            string[] shiftsids = shifts.ToLower().Split('|');

                            if (shiftsids.Length > 0)
                            {


                                // Each shift is handled on its own. Thresholds, the date window
                                // and the deviation query are recomputed per shift, and only
                                // employees assigned to that shift are acted on.
                                foreach (string shiftsid in shiftsids)
                                {
                                    // Every piece between the '|' separators must parse as a long,
                                    // so a blank or non-numeric entry throws here.
                                    long shiftid = Convert.ToInt64(shiftsid);

                                    Exp exp1shift = Exp.Eq("shiftid", shiftid);

                                    Select select = new Select().AllColumns().From(
                                        new string[]
                                        {
                                        "Galmeliohrms_shifts"
                                        }).Where(exp1shift);

                                    string selectquery = select.Where(exp1shift).ToString();
                                    IDbContext dbcontext1 = DependencyConfig.Resolve<IDbContext>();
                                    // Looks up the shift's fromtime and totime, which anchor the
                                    // late and early thresholds computed below.
                                    DataTable dt = await dbcontext1.GetTableAsync(GetConnection(request), selectquery, InstructionType.SqlText, select.GetParameters());

                                    if (dt.Rows.Count > 0)
                                    {
                                         
                                        // fromtime and Totime keep the previous shift's values
                                        // when a shift row is missing. Shifts listed before the
                                        // first one found are skipped.
                                        fromtime = Convert.ToDateTime(dt.Rows[0]["fromtime"].ToString());
                                        Totime = Convert.ToDateTime(dt.Rows[0]["totime"].ToString());

                                    }
                                    else if (fromtime == DateTime.MinValue.Date)
                                        continue;

                                    if (enablefcilateby == true)
                                    {
                                        // fcilatebytime is a number of minutes added to the shift
                                        // start. For example, fromtime 09:00 plus 15 gives 09:15,
                                        // and present rows checked in after 09:15 count as
                                        // deviations. Only the time of day is kept, so 23:00 plus
                                        // 90 becomes 00:30.
                                        long fcilatebyminutes = Convert.ToInt64(attendancerules.Rows[i]["fcilatebytime"]);
                                        fcilatebyhours = fromtime.AddMinutes(fcilatebyminutes);
                                        fcilatebytimes = fcilatebyhours.TimeOfDay;
                                    }
                                    if (enablelcoearlyby == true)
                                    {
                                        // lcoearlybytime is a number of minutes subtracted from
                                        // the shift end. For example, totime 18:00 minus 10 gives
                                        // 17:50, and present rows checked out before 17:50 count.
                                        long fcilatebyminutes = Convert.ToInt64(attendancerules.Rows[i]["lcoearlybytime"]);
                                        lcoearlybyhours = Totime.AddMinutes(-fcilatebyminutes);
                                        lcoearlybytimes = lcoearlybyhours.TimeOfDay;

                                    }

                                    if (enablewhlessby == true)
                                    {
                                        // whlessby is read as a time of day and turned into
                                        // minutes. For example, 07:30 gives 7*60+30 = 450, and
                                        // rows whose totalminutes column is below 450 count.
                                        DateTime whlessbytime = Convert.ToDateTime(attendancerules.Rows[i]["whlessby"].ToString());
                                        whlessby = whlessbytime.TimeOfDay;
                                        TotalHours = whlessby.Hours;
                                        TotalMinutes = whlessby.Minutes;
                                        TotalMinutes = (TotalHours * 60) + TotalMinutes;
                                    }
                                    // The window uses the server's local date. A deviationtype of
                                    // 1 gives today minus 6 through today, which is seven days
                                    // inclusive because BETWEEN includes both ends. Any other
                                    // value gives today minus 30, which is 31 days.
                                    DateTime currentday = DateTime.Now.Date;
                                    DateTime firstday;

                                    if (deviationtype == 1)
                                    {
                                        firstday = currentday.AddDays(-6);
                                    }
                                    else
                                    {
                                        firstday = currentday.AddDays(-30);
                                    }

                                    // result and maxData are recreated for every shift, so an
                                    // employee list from one shift never carries into the next.
                                    // When no flag is enabled, result stays empty and the employee
                                    // loop does nothing.
                                    List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
                                    List<Dictionary<string, object>> maxData = new List<Dictionary<string, object>>();
                                    List<Unibase.Data.Parameter> Parameters = new List<Unibase.Data.Parameter>();


                                    // ssrequest supplies the connection for the deviation and
                                    // latest-check-in queries, and it is passed to
                                    // getEmployeeShift.
                                    SelectRequest ssrequest = SelectRequest.FromRequest(request);
                                    // Late check-in only. The query counts present rows in the
                                    // window whose check-in time is after fcilatebytimes, grouped
                                    // by employee, and keeps employees with at least noofdeviation
                                    // rows. None of these queries filter by shift, which is why
                                    // the shift assignment is checked per employee later.
                                    if (enablefcilateby==true && enablelcoearlyby != true && enablewhlessby != true)
                                    {

                                        string selecttable = " select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and   checkin ::time > ' " + fcilatebytimes.ToString() + "' group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                        // GetJsonAsync returns the rows as a JSON string. When
                                        // Data is empty, result keeps its empty list.
                                        Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(attendancedata.Data))
                                            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                    }


                                    if (enablefcilateby != true)
                                    {
                                        // Early check-out only. This is reached when fcilateby is
                                        // off, lcoearlyby is on and whlessby is off. Present rows
                                        // with a check-out time before lcoearlybytimes are
                                        // counted.
                                        if (enablelcoearlyby == true && enablewhlessby != true)
                                        {

                                            string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and checkout::time <'" + lcoearlybytimes.ToString() + "'  group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                            Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                            if (!string.IsNullOrEmpty(attendancedata.Data))
                                                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                        }
                                    }

                                    // Working minutes only. Present rows whose totalminutes is
                                    // below TotalMinutes are counted per employee.
                                    if (((enablefcilateby == false) && (enablelcoearlyby == false)) && enablewhlessby == true)
                                    {
                                        string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and   totalminutes< '" + TotalMinutes.ToString() + "' group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                        Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(attendancedata.Data))
                                            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);
                                    }

                                    if (enablefcilateby == true)
                                    {
                                        // Late and early are on and whlessby is off. The query
                                        // still includes the totalminutes condition in its OR,
                                        // with TotalMinutes left at 0 because the whlessby block
                                        // did not run.
                                        if ((enablelcoearlyby == true) && enablewhlessby != true)
                                        {
                                            string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and   (checkin ::time > ' " + fcilatebytimes.ToString() + "'  or checkout::time < '" + lcoearlybytimes.ToString() + "' or totalminutes< '" + TotalMinutes.ToString() + "') group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                            Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                            if (!string.IsNullOrEmpty(attendancedata.Data))
                                                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                        }
                                    }
                                    // Late check-in or short minutes. A row that matches either
                                    // condition counts once.
                                    if ((enablefcilateby == true && enablelcoearlyby != true) && enablewhlessby == true)
                                    {
                                        string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and  date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and   (checkin ::time > ' " + fcilatebytimes.ToString() + "'  or  totalminutes< '" + TotalMinutes.ToString() + "')  group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                        Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(attendancedata.Data))
                                            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                    }
                                    // Early check-out or short minutes. `enablelcoearlyby !=
                                    // false` here is equivalent to it being true.
                                    if (((enablefcilateby == false && enablelcoearlyby != false)) && enablewhlessby == true)
                                    {
                                        string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'    and (checkout::time < '" + lcoearlybytimes.ToString() + "' or totalminutes< '" + TotalMinutes.ToString() + "') group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                        Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(attendancedata.Data))
                                            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                    }
                                    // All three checks are on. A row counts when any condition
                                    // holds, and it counts once even if it matches several.
                                    if ((enablefcilateby == true && enablelcoearlyby != false) && enablewhlessby == true)
                                    {
                                        string selecttable = "select * from (select count(employeeid) as noofdeviations,employeeid from Galmeliohrms_attendance where ispresent =true and date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "'  and   (checkin ::time > ' " + fcilatebytimes.ToString() + "'  or checkout::time < '" + lcoearlybytimes.ToString() + "' or totalminutes< '" + TotalMinutes.ToString() + "') group by employeeid)q where noofdeviations >=" + noofdeviation.ToString();

                                        Json attendancedata = await _dbContext.GetJsonAsync(GetConnection(ssrequest), selecttable, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(attendancedata.Data))
                                            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(attendancedata.Data);

                                    }

                                    // Attendance Process

                                    long employeeId = 0;
                                    long noofdeviations = 0;
                                    // For each employee over the threshold, the code checks the
                                    // shift assignment and finds the latest present check-in in
                                    // the window. It then either deducts leave across the rule's
                                    // leave types or sets islop on that check-in row.
                                    foreach (Dictionary<string, object> employee in result)
                                    {
                                        // Deduct Leave
                                        decimal noofdeduct = Convert.ToDecimal(attendancerules.Rows[i]["deductleaves"]);
                                        employeeId = Convert.ToInt64(employee["employeeid"].ToString());
                                        noofdeviations= Convert.ToInt64(employee["noofdeviations"].ToString());

                                        // Employees returned by the deviation query who have no
                                        // galmeliohrms_employeeshifts row for this shift are
                                        // skipped. They get no deduction, update or log.
                                        var employeeShift = await getEmployeeShift(ssrequest, shiftid, employeeId);
                                        if (employeeShift.TotalRecords == 0)
                                            continue;


                                        // Find Last date of checkin of an given employeeid

                                        string sql = "select max(checkin) as date from Galmeliohrms_attendance   where ispresent =true and employeeid ='" + employeeId.ToString() + "' and  date(checkin) between '" + firstday.ToString() + "' and '" + currentday.ToString() + "' ";


                                        // max(checkin) returns the latest present check-in within
                                        // the window. That exact timestamp identifies the
                                        // attendance row the islop updates below change.
                                        Json data = await _dbContext.GetJsonAsync(GetConnection(ssrequest), sql, InstructionType.SqlText, Parameters);

                                        if (!string.IsNullOrEmpty(data.Data))
                                            maxData = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Data);


                                        // Get employee leaveinformation and update  LeaveApplications 
                                        // If available leaves is < deduct then leavededuct=noofdeduct-available
                                        SelectRequest srequest = SelectRequest.FromRequest(request);



                                        // Leave is deducted only when absent is false and the rule
                                        // lists leave types. Otherwise the else branch sets islop
                                        // directly.
                                        if ((!absent) && (leavetypes.Rows.Count > 0))
                                        {

                                            ILeaveManager _leaveManager = DependencyConfig.Resolve<ILeaveManager>();

                                            // The loop runs one step past the last row. Indexes 0
                                            // through Count-1 attempt deductions. Index Count is
                                            // reached only when no full deduction broke out of the
                                            // loop, and in that case the latest check-in row gets
                                            // islop set.
                                            for (int j = 0; !(j > leavetypes.Rows.Count); j++)
                                            {
                                                if (j < leavetypes.Rows.Count)
                                                {
                                                    long leaveTypeId = Convert.ToInt64(leavetypes.Rows[j]["leavetypeid"].ToString());

                                                    // Only the first returned row's availableleaves is
                                                    // used. Leave types with no row, or with zero or
                                                    // fewer available, are skipped and the loop moves
                                                    // on.
                                                    var userleaveinfo = await _leaveManager.GetEmployeeLeavesAsync(srequest, employeeId, leaveTypeId);


                                                    if (userleaveinfo.Result.Count > 0)
                                                    {

                                                        decimal availableLeaves = Convert.ToDecimal(userleaveinfo.Result[0]["availableleaves"].ToString());
                                                        if (availableLeaves > 0)
                                                        {
                                                            // When a leave type cannot cover the whole amount,
                                                            // all of its available leave is taken and the rest
                                                            // moves on to the next leave type in table order.
                                                            if (availableLeaves < noofdeduct)
                                                            {
                                                                // Example: with 2 leaves to deduct and 0.5
                                                                // available, 0.5 is passed to the deduction call.
                                                                decimal _noofdeductforleave = availableLeaves;

                                                                ActionResponse _deductLeave1 = await _leaveManager.LeaveDeductedFromAttendenceAsync(request, employeeId, leaveTypeId, _noofdeductforleave);

                                                                // The remainder is reduced whether or not the
                                                                // deduction call succeeded. With 2 to deduct and 0.5
                                                                // taken, 1.5 remains for the next type.
                                                                noofdeduct -= _noofdeductforleave;
                                                                // A log row records the partial amount only when the
                                                                // deduction reports no errors.
                                                                if (_deductLeave1.Errors == null)
                                                                {
                                                                    // SaveAttendanceRuleLog
                                                                    Dictionary<string, object> dict = new Dictionary<string, object>();
                                                                    dict.Add("employeeid", employeeId);
                                                                    dict.Add("leavetypeid", leaveTypeId);
                                                                    dict.Add("leavededuct", _noofdeductforleave);
                                                                    dict.Add("numberofdeviations", noofdeviations);
                                                                    ActionResponse log = await SaveAttendanceRuleLogAsync(request, dict);

                                                                }
                                                            }
                                                            else
                                                            {

                                                                // This leave type has enough to cover the remaining
                                                                // noofdeduct in full. On success, the loop breaks,
                                                                // so no further types are charged and the islop step
                                                                // at index Count is skipped. If the call returns
                                                                // errors, there is no break and the next type is
                                                                // tried.
                                                                ActionResponse _deductLeave = await _leaveManager.LeaveDeductedFromAttendenceAsync(request, employeeId, leaveTypeId, noofdeduct);
                                                                if (_deductLeave.Errors == null)
                                                                {
                                                                    // SaveAttendanceRuleLog
                                                                    Dictionary<string, object> dict = new Dictionary<string, object>();
                                                                    dict.Add("employeeid", employeeId);
                                                                    dict.Add("leavetypeid", leaveTypeId);
                                                                    dict.Add("leavededuct", noofdeduct);
                                                                    dict.Add("numberofdeviations", noofdeviations);
                                                                    ActionResponse aatlog = await SaveAttendanceRuleLogAsync(request, dict);
                                                                    break;

                                                                }
                                                            }

                                                        }


                                                    }



                                                }
                                                else
                                                {
                                                    if (leavetypes.Rows.Count == j)
                                                    {
                                                        // Make as False Days,IsLop,IsPresent
                                                        DateTime checkInDate = Convert.ToDateTime(maxData[0]["date"].ToString());
                                                        // Presence and every check-in and check-out flag are
                                                        // cleared and islop is set. The update targets the
                                                        // row matching employeeId and the exact latest
                                                        // check-in timestamp taken from maxData[0].
                                                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                                                        parameters.Add("ispresent", false);
                                                        parameters.Add("isearlycheckin", false);
                                                        parameters.Add("isearlycheckout", false);
                                                        parameters.Add("islatecheckout", false);
                                                        parameters.Add("islatecheckin", false);
                                                        parameters.Add("isontimecheckin", false);
                                                        parameters.Add("isontimecheckout", false);
                                                        parameters.Add("islop", true);

                                                        Update update = new Update("Galmeliohrms_Attendance")
                                                                 .Values(parameters)
                                                                 .Where(Exp.Eq("employeeId", employeeId) & Exp.Eq("checkIn", checkInDate));
                                                        var updateAttendance = await _repository.ExecuteAsync(request, update);
                                                        // The log for this path records the attendance date
                                                        // and isabsent true. leavetypeid and leavededuct
                                                        // fall back to 0 in SaveAttendanceRuleLogAsync.
                                                        Dictionary<string, object> dict = new Dictionary<string, object>();
                                                        dict.Add("employeeid", employeeId);
                                                        dict.Add("attendancedate", checkInDate.Date);
                                                        dict.Add("isabsent", true);
                                                        dict.Add("numberofdeviations", noofdeviations);
                                                        ActionResponse attlog = await SaveAttendanceRuleLogAsync(request, dict);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //If no leaves in work rules then
                                            if (maxData.Count > 0)
                                            {
                                                // max() yields a single row, so this loop normally
                                                // updates one attendance row. Unlike the leave path,
                                                // this log omits isabsent, so it is stored as false.
                                                foreach (Dictionary<string, object> date in maxData)
                                                {
                                                    // Make as False Days,IsLop,IsPresent
                                                    DateTime checkInDate = Convert.ToDateTime(date["date"].ToString());
                                                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                                                    parameters.Add("ispresent", false);
                                                    parameters.Add("isearlycheckin", false);
                                                    parameters.Add("isearlycheckout", false);
                                                    parameters.Add("islatecheckout", false);
                                                    parameters.Add("islatecheckin", false);
                                                    parameters.Add("isontimecheckin", false);
                                                    parameters.Add("isontimecheckout", false);
                                                    parameters.Add("islop", true);

                                                    Update update = new Update("Galmeliohrms_Attendance")
                                                          .Values(parameters)
                                                          .Where(Exp.Eq("employeeId", employeeId) & Exp.Eq("checkIn", checkInDate));
                                                    var updateAttendance = await _repository.ExecuteAsync(request, update);
                                                    // SaveAttendanceRuleLog
                                                    Dictionary<string, object> dict = new Dictionary<string, object>();
                                                    dict.Add("employeeid", employeeId);
                                                    dict.Add("attendancedate", checkInDate.Date);
                                                    dict.Add("numberofdeviations", noofdeviations);
                                                    ActionResponse attelog = await SaveAttendanceRuleLogAsync(request, dict);
                                                    EntityOptions options = new EntityOptions();


                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }





                }

                // Commits only when this call began the transaction. Otherwise the caller that
                // opened it owns the commit.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync("AttendancerulesAsync");
                // Success is returned whatever number of employees, deductions or updates were
                // affected.
                return ActionResponse.CreateSuccessResponse("Successfully", null);
            }
        }




        /// <summary>
        /// Writes one row to galmeliohrms_attendancerulelogs. Any key missing from dictobj is
        /// stored as its default: 0, false, or DateTime.MinValue for the date.
        /// </summary>
        public async Task<ActionResponse> SaveAttendanceRuleLogAsync(ActionRequest request, Dictionary<string, object> dictobj)
        {
            // When called from AttendancerulesAsync, this runs inside that method's transaction,
            // so StartedLocal decides whether this method commits.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                long _employeeId = 0;
                long _leaveTypeId = 0;
                decimal _leavededuct = 0;
                long _numberOfDeviations = 0;
                DateTime _date = DateTime.MinValue;
                bool _isAbsent = false;

                // Present keys go through Convert. A key whose value cannot be converted throws
                // instead of falling back to the default.
                if (dictobj.ContainsKey("employeeid"))
                {
                    _employeeId = Convert.ToInt64(dictobj["employeeid"]);
                }
                if (dictobj.ContainsKey("attendancedate"))
                {
                    _date = Convert.ToDateTime(dictobj["attendancedate"]);
                }
                if (dictobj.ContainsKey("leavetypeid"))
                {
                    _leaveTypeId = Convert.ToInt64(dictobj["leavetypeid"]);
                }

                if (dictobj.ContainsKey("leavededuct"))
                {
                    _leavededuct = Convert.ToDecimal(dictobj["leavededuct"]);
                }
                if (dictobj.ContainsKey("isabsent"))
                {
                    _isAbsent = Convert.ToBoolean(dictobj["isabsent"]);
                }
                if (dictobj.ContainsKey("numberofdeviations"))
                {
                    _numberOfDeviations = Convert.ToInt64(dictobj["numberofdeviations"]);
                }

                EntityOptions options = new EntityOptions();
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // Id 0, IsNewEntity and IsIdentity set up a new row keyed by attendancerulelogid.
                // The __IsNewEntity and __Id entries repeat this inside the value dictionary
                // handed to SaveAsync.
                options.Id = 0;
                options.IsNewEntity = true;
                dict.Add("__IsNewEntity", true);
                dict.Add("__Id", 0);
                options.IsIdentity = true;
                options.PkColumn = "attendancerulelogid";
                options.TableName = "galmeliohrms_attendancerulelogs";

                // Every log row is saved with statusid 1.
                dict.Add("statusid", (short)1);
                dict.Add("employeeid", _employeeId);
                dict.Add("attendancedate", _date);
                dict.Add("isabsent", _isAbsent);
                dict.Add("leavetypeid", _leaveTypeId);
                dict.Add("leavededuct", _leavededuct);
                dict.Add("numberofdeviations", _numberOfDeviations);
                ActionResponse Result = await _repository.SaveAsync(request, options, dict);
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync("SaveAttendanceRuleLogAsync");
                // Returns success carrying SaveAsync's Result payload, without looking at the
                // status SaveAsync returned.
                return ActionResponse.CreateSuccessResponse(" Updated successfully", Result.Result);
            }
        }
        /// <summary>
        /// Sends the given photo value to the "facerecognization_detect" integration service, with
        /// the user's UnibaseId as the file name. It returns an error response only when that
        /// service reports an error.
        /// </summary>
        public async Task<ActionResponse> AttendanceFaceRecognizationAsync(ActionRequest request, long userid, string Photourl)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            Unibase.Platform.Membership.Managers.IIdentityManager _usermanager = DependencyConfig.Resolve<Unibase.Platform.Membership.Managers.IIdentityManager>();
            IFileHelper _fileHelper = DependencyConfig.Resolve<IFileHelper>();

            string unibaseid = "";
            // A userid of 0, or a user lookup with no result, leaves the file name as an empty
            // string.
            if (userid != 0)
            {
                var userdata = await _usermanager.GetUserAsync(srequest, userid);
                if (userdata.Result != null)
                    unibaseid = userdata.Result.UnibaseId;
            }
            File imageFileObj = new File();
            // With no photo value, no service call is made and success is returned.
            if (!string.IsNullOrEmpty(Photourl))
            {
                imageFileObj.FileData = Photourl;
                imageFileObj.FileName = unibaseid;
                // FileType is always "jpg", whatever the photo value holds.
                imageFileObj.FileType = "jpg";

                ExecuteService executeService = new Unibase.Platform.Integrations.Requests.ExecuteService();
                // The File object is serialized to JSON and read back as an ExpandoObject, so the
                // payload is a dynamic object carrying the File's properties.
                string imageObj = JsonSerializer.Serialize(imageFileObj);
                ExpandoObject expObj = JsonHelper.DeserializeJson(imageObj, typeof(ExpandoObject)) as ExpandoObject;
                executeService.PayLoad = expObj;
                string finalJson = JsonSerializer.Serialize(executeService.PayLoad);


                IIntegratorManager _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
                ActionResponse result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "facerecognization_detect", executeService);

                // A service error becomes an error response with code "500" and the service's own
                // errors. Any other status falls through to the success response.
                if (result.Status == ResponseStatus.Error)
                {

                    return ActionResponse.CreateErrorResponse("500", result.Errors);
                }
            }

            return ActionResponse.CreateSuccessResponse("Face Recognization", null);
        }
        /// <summary>
        /// Returns the galmeliohrms_employeeshifts rows that match both the shift and the employee,
        /// with TotalRecords set to the row count. AttendancerulesAsync treats a count of 0 as the
        /// employee not being on that shift.
        /// </summary>
        public async Task<SelectResponse<DataTable>> getEmployeeShift(SelectRequest sRequest, long Shiftid, long Employeeid)
        {
            IDbContext dbcontext = DependencyConfig.Resolve<IDbContext>();
            Exp exp1 = Exp.Eq("shiftid", (long)Shiftid);
            exp1 = exp1 & Exp.Eq("employeeid", (long)Employeeid);
            Select dselect = new Select().AllColumns().From(
                new string[]
                {
                    "galmeliohrms_employeeshifts"
                }).Where(exp1);

            string dquery = dselect.ToString();

            // Runs on the connection taken from sRequest, which AttendancerulesAsync builds from
            // the original action request.
            var dt = await dbcontext.GetTableAsync(GetConnection(sRequest), dquery, InstructionType.SqlText, dselect.GetParameters());
            SelectResponse<DataTable> response = new SelectResponse<DataTable>() { Result = dt, TotalRecords = dt.Rows.Count };

            return response;
        }

    }
}
