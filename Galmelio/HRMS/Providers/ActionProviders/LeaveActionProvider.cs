/*
 * Recalculates an employee's yearly leave balance when a leave request form is saved, then writes
 * the derived counts and per-day leave rows. ExecuteAsync reads the leave request's document
 * parameters and the submitted form values. It loads the employee's balance row for the current
 * year, the policy's holiday and weekend flags and the employee's active shift, and from these
 * works out how many days the request consumes. It then saves the new balance through the leave
 * manager, updates the request's day count and locks the leave type in the policy. When the type
 * is compensatory off it marks log rows as utilized, and finally it syncs one leave row per
 * qualifying date.
 */
using System.Data;
using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Leaves.Requests;
using Galmelio.HRMS.Managers;
using System.Linq;
using static Galmelio.HRMS.Resources;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders;

/// <summary>
/// Form action reached through IFormActionProvider; the properties identify the action to the form
/// framework and ExecuteAsync does all of the work in one call.
/// </summary>
internal class LeaveActionProvider : BaseFormActionProvider, IFormActionProvider
{
    /// <summary>
    /// Uses the runtime type, so a subclass would report its own assembly-qualified name rather
    /// than this class's.
    /// </summary>
    public string ControllerClass => GetType().AssemblyQualifiedName;

    public string FormActionName => "Employee Leaves";

    public string Description => "Employee Leaves";
    public UniqueKey UniqueId => Actions.Leave;

    public int ActionType => 2;

    /// <summary>
    /// Expects providerObject.RequestObject to be a dictionary-backed dynamic holding a
    /// "RequestObj" dictionary of submitted form fields and a "DocParameters" list. Every step
    /// below awaits the previous one, so the balance is saved before the day rows are written.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        object IdValue = providerObject.IdValue;
        dynamic requestObj = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        long defaultPKValue = providerObject.DefaultPKValue;

        // Read-side request built from the action request; every lookup below passes this same
        // object.
        var srequest = SelectRequest.FromRequest(request);

        // The RequestObj entry holds the form's current field values, which drive the day count
        // and the edit checks.
        IDictionary<string, object> dictObj = requestObj;
        var requestObj1 = dictObj["RequestObj"] as IDictionary<string, object>;

        List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
        // The leave request's entry is matched by case-insensitive document type. Its fromdate and
        // todate drive the per-day rows at the end, while the day count below uses the form's own
        // fromdate and todate.
        var leaveInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_leaverequests");
        var Fromdate = Convert.ToDateTime(leaveInfo.Parameters["fromdate"].ToString());
        var Todate = Convert.ToDateTime(leaveInfo.Parameters["todate"].ToString());
        IDictionary<string, object> parameters = leaveInfo.Parameters;

        var employeeid = Convert.ToInt64(parameters["employeeid"].ToString());
        var leavetypeid = Convert.ToInt64(parameters["leavetypeid"].ToString());

        var Leavemanager = DependencyConfig.Resolve<ILeaveManager>();
        var holidaymanager = DependencyConfig.Resolve<IHolidayManager>();

        // These defaults survive when a lookup finds nothing. With no balance row every count and
        // userleaveid stay 0, and with no policy row the day count stays 0.
        long userleaveid = 0;
        decimal availableleaves = 0;
        decimal balanceleaves = 0;
        decimal currentlybookedleaves = 0;
        decimal usedleaves = 0;
        decimal bookedleaves = 0;
        long leavepolicyid = 0;
        long oldleavetypeid = 0;
        int isholidaycountasleave = 0;
        int isweekendcountasleave = 0;
        int durationtype = 0;
        long shiftid = 0;

        // Both values are converted to the CLR type named by Pk_DatatypeUniqueKey. A pkValue of 0
        // marks a new request; any other value marks an edit.
        object pkValue = Convert.ChangeType(parameters["__Id"], Type.GetType(leaveInfo.Pk_DatatypeUniqueKey));
        object leaverequestid = Convert.ChangeType(parameters["leaverequestid"],
            Type.GetType(leaveInfo.Pk_DatatypeUniqueKey));
        // Existing per-day rows for this request are loaded before anything is written; their
        // count later decides between reconciling rows and inserting them fresh.
        var Leavedata = await Leavemanager.GetLeavesAsync(srequest, Convert.ToInt64(leaverequestid));

        // Balance row for this leave type and employee, matched on the server clock's current year
        // rather than the year of the leave dates; only the first matching row is read.
        var exp = Exp.Eq("leavetypeid", leavetypeid);
        exp &= Exp.Eq("userid", employeeid);
        exp &= Exp.Eq("applicableyear", DateTime.Now.Year);
        var Select_sql = new Select().AllColumns().From("galmeliohrms_userleaves").Where(exp);
        var Sql = Select_sql.ToString();
        var param = Select_sql.GetParameters(SqlDialect.Default());
        var dt = await GetDataTableAsync(srequest, Sql, param);
        if (dt.Rows.Count > 0)
        {
            userleaveid = Convert.ToInt64(dt.Rows[0]["userleaveid"].ToString());
            availableleaves = Convert.ToDecimal(dt.Rows[0]["availableleaves"].ToString());
            usedleaves = Convert.ToDecimal(dt.Rows[0]["usedleaves"].ToString());
            leavepolicyid = Convert.ToInt64(dt.Rows[0]["leavepolicyid"].ToString());
            // currentlybooked is the count stored by the previous save of this request; the edit
            // branch gives it back before charging the new count.
            bookedleaves = Convert.ToDecimal(dt.Rows[0]["currentlybooked"].ToString());
        }

        // On edits the form carries the request's earlier leave type, which decides whether the
        // old booking is refunded to this balance.
        if (Convert.ToInt64(pkValue) != 0)
        {
            oldleavetypeid = Convert.ToInt64(requestObj1["oldleavetypeid"].ToString());
        }

        // Policy settings for the policy named on the balance row. All balance arithmetic below
        // runs only when such a row exists.
        var exp_p = Exp.Eq("leavepolicyid", leavepolicyid);
        var Select_p = new Select().AllColumns().From("galmeliohrms_policysettings").Where(exp_p);
        var Sql_p = Select_p.ToString();
        var param_p = Select_p.GetParameters(SqlDialect.Default());
        var dt_p = await GetDataTableAsync(srequest, Sql_p, param_p);
        if (dt_p.Rows.Count > 0)
        {
            // The shift comes from the employee's assignment joined to a shift with statusid 1.
            // Only the first row is used, and with none shiftid stays 0 and is still used to
            // filter holidays.
            var shiftselect = new Select("galmeliohrms_employeeshifts es").InnerJoin("galmeliohrms_shifts s",
                    Exp.EqColumns("es.shiftid", "s.shiftid"))
                .Columns("es.shiftid", "es.employeeid")
                .Where("employeeid", employeeid)
                .Where("s.statusid",1);
            var shiftres = await GetDataTableAsync(srequest, shiftselect, shiftselect.GetParameters(SqlDialect.Default()));
            if (shiftres.Rows.Count > 0)
            {
                shiftid = Convert.ToInt64(shiftres.Rows[0]["shiftid"].ToString());
            }
            // A flag value of 2 removes that kind of day from the count, while 1 and 0 keep it.
            // Only the five pairs tested below change the figures; any other pair leaves the read
            // counts in place with balance 0.
            isholidaycountasleave = Convert.ToInt32(dt_p.Rows[0]["isholidaycountasleave"].ToString());
            isweekendcountasleave = Convert.ToInt32(dt_p.Rows[0]["isweekendcountasleave"].ToString());
            // Duration type 1 counts calendar days inclusively: five consecutive dates give a
            // TotalDays of 4, plus 1 makes 5. Any other duration type books half a day whatever
            // the dates.
            var fromDate = Convert.ToDateTime(requestObj1["fromdate"].ToString());
            var toDate = Convert.ToDateTime(requestObj1["todate"].ToString());
            durationtype = Convert.ToInt32(requestObj1["durationtype"].ToString());
            if (durationtype == 1)
                currentlybookedleaves = Convert.ToDecimal((toDate - fromDate).TotalDays) + 1;
            else
            {
                currentlybookedleaves = Convert.ToDecimal(0.5);
            }
            // Holiday records between the form dates for the employee's shift. The filter is
            // attached to srequest, the same object passed to later lookups.
            var exp_h = Exp.Between(Holiday.property.HolidayDate.ToString(),fromDate,toDate);
            exp_h &= Exp.Eq(Holiday.property.ShiftId.ToString(),shiftid);
            srequest.Filter(exp_h);

            var info = await GetListAsync<Holiday>(srequest);
            // New requests with a holiday list charge the count straight to the balance; edits,
            // and a null list, take the else branch.
            if (info.Result != null && Convert.ToInt64(pkValue) == 0)
            {
                // Removes both weekend rows and rows with a non-empty holiday name. A row that is
                // both counts once, since && binds tighter than ||. Example: 5 days with one
                // weekend and one named holiday leaves 3, so available 10 becomes 7 and used 2
                // becomes 5.
                if (isholidaycountasleave == 2 && isweekendcountasleave == 2)
                {
                    var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend || x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                    decimal holidayweekendleaves = holidaysandweekends.Count();
                    var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                    balanceleaves = availableleaves - remaingleaves;
                    availableleaves -= remaingleaves;
                    currentlybookedleaves = remaingleaves;
                    usedleaves += remaingleaves;
                }
                else if (isholidaycountasleave == 1 && isweekendcountasleave == 2)
                {
                    var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend).Select(x => x);
                    decimal holidayweekendleaves = holidaysandweekends.Count();
                    var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                    balanceleaves = availableleaves - remaingleaves;
                    availableleaves -= remaingleaves;
                    currentlybookedleaves = remaingleaves;
                    usedleaves += remaingleaves;
                }
                else if (isholidaycountasleave == 2 && isweekendcountasleave == 1)
                {
                    var holidaysandweekends = info.Result.FindAll(x => x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                    decimal holidayweekendleaves = holidaysandweekends.Count();
                    var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                    balanceleaves = availableleaves - remaingleaves;
                    availableleaves -= remaingleaves;
                    currentlybookedleaves = remaingleaves;
                    usedleaves += remaingleaves;
                }
                else if (isholidaycountasleave == 0 && isweekendcountasleave == 0)
                {
                    balanceleaves = Convert.ToDecimal(availableleaves - currentlybookedleaves);
                    availableleaves = balanceleaves;
                    currentlybookedleaves = Convert.ToDecimal(currentlybookedleaves);
                    usedleaves = Convert.ToDecimal(usedleaves + currentlybookedleaves);
                }
                else if (isholidaycountasleave == 1 && isweekendcountasleave == 1)
                {
                    balanceleaves = Convert.ToDecimal(availableleaves - currentlybookedleaves);
                    availableleaves = balanceleaves;
                    currentlybookedleaves = Convert.ToDecimal(currentlybookedleaves);
                    usedleaves = Convert.ToDecimal(usedleaves + currentlybookedleaves);
                }
            }
            else
            {
                // With the leave type unchanged, the stored booking is first given back, so only
                // the difference moves the balance. Example with no exclusions: available 7,
                // stored booking 3 and new count 4 give balance 7 + 3 - 4 = 6, and used 5 becomes
                // 5 - 3 + 4 = 6.
                if (leavetypeid == oldleavetypeid)
                {
                    // Exclusion rules match the new-request branch; only the refund of
                    // bookedleaves differs.
                    if (isholidaycountasleave == 2 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend || x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves + bookedleaves - remaingleaves;
                        availableleaves = balanceleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves = usedleaves - bookedleaves + remaingleaves;
                    }
                    else if (isholidaycountasleave == 1 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend).Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves + bookedleaves - remaingleaves;
                        availableleaves = balanceleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves = usedleaves - bookedleaves + remaingleaves;
                    }
                    else if (isholidaycountasleave == 2 && isweekendcountasleave == 1)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves + bookedleaves - remaingleaves;
                        availableleaves = balanceleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves = usedleaves - bookedleaves + remaingleaves;
                    }
                    else if (isholidaycountasleave == 0 && isweekendcountasleave == 0)
                    {
                        balanceleaves = availableleaves + bookedleaves - currentlybookedleaves;
                        availableleaves = balanceleaves;
                        usedleaves = usedleaves - bookedleaves + currentlybookedleaves;
                    }
                    else if (isholidaycountasleave == 1 && isweekendcountasleave == 1)
                    {
                        balanceleaves = availableleaves + bookedleaves - currentlybookedleaves;
                        availableleaves = balanceleaves;
                        usedleaves = usedleaves - bookedleaves + currentlybookedleaves;
                    }
                }
                else
                {
                    if (isholidaycountasleave == 2 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend || x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves - remaingleaves;
                        availableleaves -= remaingleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves += remaingleaves;
                    }
                    else if (isholidaycountasleave == 1 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.IsWeekend).Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves - remaingleaves;
                        availableleaves -= remaingleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves += remaingleaves;
                    }
                    else if (isholidaycountasleave == 2 && isweekendcountasleave == 1)
                    {
                        var holidaysandweekends = info.Result.FindAll(x => x.HoliDayName != null && x.HoliDayName != "").Select(x => x);
                        decimal holidayweekendleaves = holidaysandweekends.Count();
                        var remaingleaves = currentlybookedleaves - holidayweekendleaves;
                        balanceleaves = availableleaves - remaingleaves;
                        availableleaves -= remaingleaves;
                        currentlybookedleaves = remaingleaves;
                        usedleaves += remaingleaves;
                    }
                    else if (isholidaycountasleave == 0 && isweekendcountasleave == 0)
                    {
                        balanceleaves = Convert.ToDecimal(availableleaves - currentlybookedleaves);
                        availableleaves = balanceleaves;
                        currentlybookedleaves = Convert.ToDecimal(currentlybookedleaves);
                        usedleaves = Convert.ToDecimal(usedleaves + currentlybookedleaves);
                    }
                    else if (isholidaycountasleave == 1 && isweekendcountasleave == 1)
                    {
                        balanceleaves = Convert.ToDecimal(availableleaves - currentlybookedleaves);
                        availableleaves = balanceleaves;
                        currentlybookedleaves = Convert.ToDecimal(currentlybookedleaves);
                        usedleaves = Convert.ToDecimal(usedleaves + currentlybookedleaves);
                    }
                }

            }
        }

        // The recalculated figures are saved keyed by userleaveid, which is 0 when no balance row
        // was found.
        var requestEmployeeLeaves = new EmployeeLeaves();
        requestEmployeeLeaves.UserLeaveId = userleaveid;
        requestEmployeeLeaves.AvailableLeaves = availableleaves;
        requestEmployeeLeaves.BalanceLeaves = balanceleaves;
        requestEmployeeLeaves.CurrentlyBooked = currentlybookedleaves;
        requestEmployeeLeaves.UsedLeaves = usedleaves;
        await Leavemanager.SaveEmployeeLeavesAsync(request, requestEmployeeLeaves);

        // The stored day count of the request is overwritten with the count after exclusions, only
        // when the form carries a noofdays field.
        if (requestObj1.ContainsKey("noofdays"))
        {
            var leavere = new Dictionary<string, object>();
            leavere.Add("noofdays", currentlybookedleaves);
            var update = new Update("galmeliohrms_leaverequests").Values(leavere).Where(Exp.Eq("leaverequestid", leaverequestid));
            await _repository.ExecuteAsync(request, update);
        }
        // A leave type used under a policy is flagged as locked in that policy's leave type list.
        // This is skipped when no balance row supplied a policy.
        if (leavepolicyid != 0)
        {
            var leavepolicyre = new Dictionary<string, object>();
            leavepolicyre.Add("isleavetypelocked", true);
            var e = Exp.Eq("leavepolicyid", leavepolicyid);
            e &= Exp.Eq("leavetypeid", leavetypeid);
            var update = new Update("galmeliohrms_policyleavetypes").Values(leavepolicyre).Where(e);
            await _repository.ExecuteAsync(request, update);
        }

        // The leave type name is fetched to detect compensatory off by exact, case-sensitive text.
        string leavetypename = "";
        var exp_type = Exp.Eq("leavetypeid", Convert.ToInt64(leavetypeid));
        var Select_type = new Select().AllColumns().From("galmeliohrms_leavetypes").Where(exp_type);
        var Sql_type = Select_type.ToString();
        var param_type = Select_type.GetParameters(SqlDialect.Default());
        var dt_type = await GetDataTableAsync(srequest, Sql_type, param_type);
        if (dt_type.Rows.Count > 0)
        {
            leavetypename = dt_type.Rows[0]["leavetypename"].ToString();
            if (leavetypename == "Compensatory Off")
            {
                var exp_1 = Exp.Eq("leavetypeid", Convert.ToInt64(leavetypeid));
                exp_1 &= Exp.Eq("userid", Convert.ToInt64(employeeid));
                exp_1 &= Exp.Eq("isexpired", false);
                exp_1 &= Exp.Eq("isutilized", false);
                // One unused, unexpired log row is consumed per booked day. Convert.ToInt32 rounds
                // a decimal to nearest with ties to even, so 3 gives 3, 2.5 gives 2 and a half day
                // of 0.5 gives 0.
                var top = Convert.ToInt32(currentlybookedleaves);
                List<long> compensatoryofflogid = new List<long>();
                string[] Cols1 = { "compensatoryofflogid" };
                // Grouping by the id lets the order clause use the aggregate
                // Min(compensatoryofflogid); with one id per group this orders by the id itself,
                // and Top caps the rows at the booked count.
                var select1 = new Select().From("galmeliohrms_compensatoryofflogs").Where(exp_1).Columns(Cols1).Top(top)
                    .GroupBy("compensatoryofflogid").OrderBy("Min(compensatoryofflogid)", true);
                var sql_1 = select1.ToString();
                var param_1 = select1.GetParameters(SqlDialect.Default());
                var dt_1 = await GetDataTableAsync(srequest, sql_1, param_1);
                if (dt_1.Rows.Count > 0)
                {
                    // All selected ids are marked utilized in one update with an IN filter.
                    compensatoryofflogid = compensatoryofflogid.Concat(dt_1.AsEnumerable().Select(row => Convert.ToInt64(row["compensatoryofflogid"]))).ToList();
                    var compensatoryofflogsre = new Dictionary<string, object>();
                    compensatoryofflogsre.Add("isutilized", true);
                    var update = new Update("galmeliohrms_compensatoryofflogs").Values(compensatoryofflogsre).Where(Exp.In("compensatoryofflogid",compensatoryofflogid));
                    await _repository.ExecuteAsync(request, update);
                }
            }
        }

        // Per-day rows use the document parameter dates. When rows already exist, those outside
        // the new range are deleted and missing dates are added; otherwise every date in the range
        // is inserted.
        if (Leavedata.Result.Count > 0)
        {
            List<DateTime> selectedDates = new List<DateTime>();
            // Dates step one day at a time from Fromdate and keep its time of day. The Contains
            // test below therefore matches a stored LeaveDate only when date and time are both
            // equal.
            for (DateTime date = Fromdate; date <= Todate; date = date.AddDays(1))
            {
                selectedDates.Add(date);
            }

            var delLeaveDates = Leavedata.Result.Where(x => !(selectedDates.Contains(x.LeaveDate))).ToList();

            if (delLeaveDates.Count > 0)
            {
                foreach (var delleave in delLeaveDates)
                {
                    await Leavemanager.DeleteLeaveAsync(request, delleave.LeaveId);
                }
            }

            // A date gets a new row only when none exists for this request and date, and the
            // shift's holiday lookup returns a record that is neither a weekend nor named. A date
            // with no record gets no row.
            for (int i = 0; i < selectedDates.Count; i++)
            {
                var LeaveInfo = await Leavemanager.GetLeaveAsync(srequest, Convert.ToInt64(leaverequestid), selectedDates[i]);
                var holidayifo=await holidaymanager.GetHolidayIdByDateAsync(srequest,selectedDates[i],shiftid);
                if (LeaveInfo.Result == null && holidayifo.Result != null)
                {
                    if (!holidayifo.Result.IsWeekend && (holidayifo.Result.HoliDayName == null || holidayifo.Result.HoliDayName == ""))
                    {
                        // New identity row in galmeliohrms_leaves keyed by leaveid; the dictionary
                        // carries __IsNewEntity and __Id alongside the matching EntityOptions
                        // values.
                        var options = new EntityOptions();
                        var dict = new Dictionary<string, object>();

                        options.Id = 0;
                        options.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                        options.IsIdentity = true;
                        options.PkColumn = "leaveid";
                        options.TableName = "galmeliohrms_leaves";
                        dict.Add("statusid", 1);
                        dict.Add("employeeid", employeeid);
                        dict.Add("leavedate", selectedDates[i]);
                        dict.Add("leaverequestid", leaverequestid);
                        var Result = await _repository.SaveAsync(request, options, dict);
                    }
                }
            }
        }
        else
        {
            // With no existing rows, each date in the range is inserted under the same working-day
            // test without an existence check; a reversed range inserts nothing.
            if(Fromdate <= Todate)
            {
                for (DateTime date = Fromdate; date <= Todate; date = date.AddDays(1))
                {
                    var holidayifo=await holidaymanager.GetHolidayIdByDateAsync(srequest,date,shiftid);
                    if (holidayifo.Result != null)
                    {
                        if (!holidayifo.Result.IsWeekend && (holidayifo.Result.HoliDayName == null || holidayifo.Result.HoliDayName == ""))
                        {
                            var options = new EntityOptions();
                            var dict = new Dictionary<string, object>();

                            options.Id = 0;
                            options.IsNewEntity = true;
                            dict.Add("__IsNewEntity", true);
                            dict.Add("__Id", 0);
                            options.IsIdentity = true;
                            options.PkColumn = "leaveid";
                            options.TableName = "galmeliohrms_leaves";
                            dict.Add("statusid", 1);
                            dict.Add("employeeid", employeeid);
                            dict.Add("leavedate", date);
                            dict.Add("leaverequestid", leaverequestid);
                            var Result = await _repository.SaveAsync(request, options, dict);
                        }
                    }
                }
            }
        }

        // The incoming request object is returned as the payload via an as cast, so it is null if
        // that object is not an ExpandoObject; PkValue is the provider's default key.
        FormActionResponse formAction_res = new FormActionResponse();
        formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
        formAction_res.PkValue = defaultPKValue;
        return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
    }

    /// <summary>
    /// A new empty list is built on every read, so no apps are listed.
    /// </summary>
    public List<UniqueKey> AppliedApps => new List<UniqueKey>();

}
