/*
 * Stores and reads shift holiday calendars, weekly calendar items and per-date holiday rows, and
 * works out how many days a leave request uses. Save methods open a request transaction, build a
 * column-to-value dictionary and pass it with EntityOptions to _repository.SaveAsync, committing
 * only when the transaction was started locally. Delete methods do the same with DeleteAsync and
 * roll back when an exception is caught. Read methods change the caller's SelectRequest filter in
 * place, then query a typed entity through GetSingleAsync or GetListAsync, or run built SQL text
 * through GetJsonAsync and turn the returned JSON into dictionaries. saveemployeeweekendsAsync
 * chains the date lookups to choose between inserting and updating a holiday row, and
 * GetHolidayDatesAsync combines policy settings, the employee's shift and holiday rows into a day
 * count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using BaseClasses = Galmelio.HRMS.Leaves.Requests;
using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Leaves.Requests;
namespace Galmelio.HRMS.Managers
{
    /// <summary>
    /// Implements IHolidayManager on top of BaseManager, relying on the inherited _repository and
    /// the GetJsonAsync, GetDataTableAsync, GetListAsync and GetSingleAsync helpers.
    /// </summary>
    internal class HolidayManger : BaseManager, IHolidayManager
    {
        /// <summary>
        /// Inserts or updates one holiday calendar row. A HolidayCalendarId of 0 means insert, with
        /// statusid 1, empty-string audit columns and the installedappid. Any other id, for example
        /// 7, first selects the stored row with holidaycalendarid 7 and, if found, marks the entity
        /// as existing.
        /// </summary>
        public async Task<ActionResponse> SaveHolidayCalendarAsync(ActionRequest request, BaseClasses.HolidayCalendar obj) {
            // The commit below runs only when StartedLocal is true, so a transaction opened by an
            // outer caller is left for that caller to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // A SelectRequest built from the action request is needed because the lookup
                // helper takes a select request, not an action request.
                SelectRequest selrequest = SelectRequest.FromRequest(request);
                var dict = new Dictionary<string, object>();
                var options = new EntityOptions();
                options.PkColumn = "holidaycalendarid";
                // IsIdentity tells the repository that the database generates the key, so a new
                // row gets its id from the table rather than from the value 0.
                options.Id = obj.HolidayCalendarId;
                options.IsIdentity = true;
                options.TableName = "galmeliohrms_holidayscalendar";
                if (obj.HolidayCalendarId== 0) {
                    options.IsNewEntity = true;
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", obj.HolidayCalendarId);
                    int status = 1;
                    dict.Add("statusid", status);
                    dict.Add("createdby",  "");
                    dict.Add("createddate",  "");
                    dict.Add("latid",  "");
                    dict.Add("lngid",  "");                    
                    dict.Add("sourceid",  "");
                    dict.Add("versionguid",  "");
                    dict.Add("lastupdatedby",  "");
                    dict.Add("lastupdateddate",  "");                    
                    dict.Add("deviceid",  "");
                    dict.Add("installedappid", obj.InstalledappId);
                } else {
                    // The existing row is read back by primary key and is used only to confirm
                    // that it exists and to take its stored key value.
                    var sql = new Select().Top(1).AllColumns().From("galmeliohrms_holidayscalendar").Where("holidaycalendarid", obj.HolidayCalendarId).OrderBy("holidaycalendarid", false);
                    var parameters = new List<Parameter>();
                    parameters.Add(new Parameter("holidaycalendarid", obj.HolidayCalendarId));
                    var dbdt = await GetDataTableAsync(selrequest, sql, parameters);
                    if (dbdt.Rows.Count > 0) {
                          var holidaycalendarid = dbdt.Rows[0]["holidaycalendarid"];
                          options.IsNewEntity = false;
                          // Id is replaced with the key object read from the DataTable, so the
                          // repository receives the value in the form the database returned.
                          options.Id = holidaycalendarid;
                          dict.Remove("__IsNewEntity");
                          dict.Remove("__Id");
                          dict.Remove("statusid");
                          dict.Remove("createdby");
                          dict.Remove("createddate");
                          dict.Remove("latid");
                          dict.Remove("lngid");                          
                          dict.Remove("sourceid");
                          dict.Remove("versionguid");
                          dict.Remove("lastupdatedby");
                          dict.Remove("lastupdateddate");                          
                          dict.Remove("deviceid");
                          dict.Remove("installedappid");
                    }
                }
                // These columns are written on both insert and update; on insert the
                // holidaycalendarid key carries 0 and the identity setting decides the real key.
                dict.Add("holidaycalendarid",obj.HolidayCalendarId);
                dict.Add("shiftid", obj.ShiftId);
                dict.Add("everysunday", obj.AllSundays);
                dict.Add("everymonday", obj.AllMondays);
                dict.Add("everytuesday", obj.AllTuesdays);
                dict.Add("everywednesday", obj.AllWednesdays);
                dict.Add("everythursday", obj.AllThursdays);
                dict.Add("everyfriday", obj.AllFridays);
                dict.Add("everysaturday", obj.AllSaturdays);
                // The save result is not inspected; success is reported as soon as SaveAsync
                // returns.
                var result = (await _repository.SaveAsync(request, options, dict));
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Holidays saved successfully");                
            }
        }

        /// <summary>
        /// Exposes the query as the "getholidaycalendar" API, with shiftid as its single parameter.
        /// </summary>
        [SelectMethod(ApiName = "getholidaycalendar", ParamName1 = "shiftid", AppName = "hrms", Description = "getholidaycalendar", UniqueName = "galmelio_hrms_hilodays_getholidaycalendar", MethodName = "getholidaycalendar", PackageName = "galmelio", ModuleName = "holidays")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetHolidayCalendarAsync(SelectRequest request,long ShiftId) {
             // The shiftid condition is ANDed onto any filter the caller already set. For example,
             // a caller filter statusid = 1 with ShiftId 5 becomes statusid = 1 AND shiftid = 5,
             // and that combined filter is written back onto the request.
             var exp = Exp.Eq("shiftid", ShiftId);
             exp = request.Filter() == null ? exp : request.Filter() & exp;
             request.Filter(exp);
             // The same expression is baked into the SQL text handed to GetJsonAsync as Query.
             var select = new Select().AllColumns().From("galmeliohrms_holidayscalendar").Where(exp);             
             var options = new SelectOptions { DefaultSort = "holidaycalendarid", Parameters = null, Query = select.ToString(), __TableName = "" };
             // Rows come back ordered by holidaycalendarid, matching DefaultSort.
             request.SortBy(new SortList { new Sort("holidaycalendarid") });
             // GetJsonAsync returns the rows as JSON text in data.Result.Data. A null or empty
             // string leaves the result as an empty list instead of being deserialized.
             var data =await base.GetJsonAsync(request, "", options);
             List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(data.Result.Data))
            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
            var reponse = new SelectResponse<List<Dictionary<string, object>>>();
            reponse.Result = result;
            // TotalRecords is copied from the JSON query, so it reflects the database count rather
            // than the size of the deserialized list.
            reponse.TotalRecords = data.TotalRecords;
                return reponse;
        }
                
        /// <summary>
        /// Lists holiday rows linked to one holiday request. The HolidayRequestId condition is
        /// ANDed onto the caller's filter, and the column name comes from the Holiday.property
        /// member's name.
        /// </summary>
        public async Task<SelectResponse<List<Holiday>>> GetHolidaysAsync(SelectRequest request, long HolidayRequestId) {                          
                     var exp = request.Filter();                     
                    exp &= Exp.Eq(Holiday.property.HolidayRequestId.ToString(), HolidayRequestId);                     
                    request.Filter(exp);             
                    var info = await base.GetListAsync<Holiday>(request);
                return info;
        }
        
        /// <summary>
        /// Deletes one holiday row by holidayid. A failure is caught, the local transaction is
        /// rolled back, and an error response with code "1" and the exception message is returned
        /// instead of throwing.
        /// </summary>
        public async Task<ActionResponse<Holiday>> DeleteHolidayAsync(ActionRequest request, long HolidayId) {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try {
                    string __TableName = "galmeliohrms_holidays";
                    string __PkColumn = "holidayid";
                    var entityoptions = new EntityOptions { TableName = __TableName, PkColumn = __PkColumn, Id = HolidayId };
                    await _repository.DeleteAsync(request, entityoptions);
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<Holiday>.CreateSuccessResponse("Holiday Deleted Successfully");
                }
                catch(Exception ex) {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Holiday>.CreateErrorResponse("1", "Error : " + ex.Message);
                }
            }                       
        }

        /// <summary>
        /// Returns one holiday for a request id and date. HolidayDate is compared as passed, time
        /// part included, unlike GetHolidayIdByDateAsync, which reduces the date to a DateOnly
        /// first.
        /// </summary>
        public async Task<SelectResponse<Holiday>> GetHolidayAsync(SelectRequest request, long holidayRequestId, DateTime HolidayDate) {                          
            var exp = request.Filter();
            exp &= Exp.Eq(Holiday.property.HolidayRequestId.ToString(), holidayRequestId);
            exp &= Exp.Eq(Holiday.property.HolidayDate.ToString(), HolidayDate);
            request.Filter(exp);            
            var info = await base.GetSingleAsync<Holiday>(request);
            return info;
        }

        /// <summary>
        /// Inserts or updates one weekly calendar item keyed by weekitemid, following the same
        /// steps as SaveHolidayCalendarAsync. A WeekItemId of 0 inserts with statusid 1 and
        /// empty-string audit columns; any other id is looked up first and marked as existing when
        /// found.
        /// </summary>
        public async Task<ActionResponse> SaveCalendarweekItemsAsync(ActionRequest request, CalendarWeekItems obj) {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selrequest = SelectRequest.FromRequest(request);
                var dict = new Dictionary<string, object>();
                var options = new EntityOptions();
                options.PkColumn = "weekitemid";
                options.Id = obj.WeekItemId;
                options.IsIdentity = true;
                options.TableName = "galmeliohrms_calendarweekitems";
                if (obj.WeekItemId == 0) {
                    options.IsNewEntity = true;
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", obj.WeekItemId);
                    int status = 1;
                    dict.Add("statusid", status);
                    dict.Add("createdby", "");
                    dict.Add("createddate", "");
                    dict.Add("latid", "");
                    dict.Add("lngid", "");
                    dict.Add("sourceid", "");
                    dict.Add("versionguid", "");
                    dict.Add("lastupdatedby", "");
                    dict.Add("lastupdateddate", "");
                    dict.Add("deviceid", "");
                    dict.Add("installedappid", obj.InstalledappId);
                } else {
                    // Reads the stored row by weekitemid only to confirm it exists and to take its
                    // stored key.
                    var sql = new Select().Top(1).AllColumns().From("galmeliohrms_calendarweekitems").Where("weekitemid", obj.WeekItemId).OrderBy("weekitemid", false);
                    var parameters = new List<Parameter>();
                    parameters.Add(new Parameter("weekitemid", obj.WeekItemId));
                    var dbdt = await GetDataTableAsync(selrequest, sql, parameters);
                    if (dbdt.Rows.Count > 0) {
                        // The variable holds the weekitemid read back from the row, and that value
                        // becomes the entity key.
                        var holidaycalendarid = dbdt.Rows[0]["weekitemid"];
                        options.IsNewEntity = false;
                        options.Id = holidaycalendarid;
                        dict.Remove("__IsNewEntity");
                        dict.Remove("__Id");
                        dict.Remove("statusid");
                        dict.Remove("createdby");
                        dict.Remove("createddate");
                        dict.Remove("latid");
                        dict.Remove("lngid");
                        dict.Remove("sourceid");
                        dict.Remove("versionguid");
                        dict.Remove("lastupdatedby");
                        dict.Remove("lastupdateddate");
                        dict.Remove("deviceid");
                        dict.Remove("installedappid");
                    }
                }
                // These columns are written on both insert and update: the shift, the week number
                // and one value per weekday.
                dict.Add("weekitemid", obj.WeekItemId);
                dict.Add("shiftid", obj.ShiftId);
                dict.Add("weekid", obj.WeekId);
                dict.Add("sunday", obj.Sunday);
                dict.Add("monday", obj.Monday);
                dict.Add("tuesday", obj.Tuesday);
                dict.Add("wednesday", obj.Wednesday);
                dict.Add("thursday", obj.Thursday);
                dict.Add("friday", obj.Friday);
                dict.Add("saturday", obj.Saturday);
                // As with the holiday calendar, success is reported once SaveAsync returns,
                // without inspecting its result.
                var result = (await _repository.SaveAsync(request, options, dict));
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Calender Week Items saved successfully");
            }
        }

        /// <summary>
        /// Exposes all week items of a shift as the "getcalendarweekitems" API, ANDing shiftid onto
        /// the caller's filter.
        /// </summary>
        [SelectMethod(ApiName = "getcalendarweekitems", ParamName1 = "shiftid", AppName = "hrms", Description = "getcalendarweekitems", UniqueName = "galmelio_hrms_hilodays_getcalendarweekitems", MethodName = "getcalendarweekitems", PackageName = "galmelio", ModuleName = "holidays")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetCalendarWeekItemsAsync(SelectRequest request,long ShiftId) {
             var exp = Exp.Eq("shiftid", ShiftId);
             exp = request.Filter() == null ? exp : request.Filter() & exp;
             request.Filter(exp);
             var select = new Select().AllColumns().From("galmeliohrms_calendarweekitems").Where(exp);
             var options = new SelectOptions { DefaultSort = "weekitemid", Parameters = null, Query = select.ToString(), __TableName = "" };
             request.SortBy(new SortList { new Sort("weekitemid") });
             var data =await base.GetJsonAsync(request, "", options);
             List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(data.Result.Data))
            result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
            var reponse = new SelectResponse<List<Dictionary<string, object>>>();
            reponse.Result = result;
            reponse.TotalRecords = data.TotalRecords;
                return reponse;
        }

        /// <summary>
        /// Narrows to one shift and one WeekId, then also ANDs on any caller filter. It still
        /// returns a list, holding every row that matches both values.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetCalendarWeekItemAsync(SelectRequest request, long ShiftId, int WeekId) {
            var exp = Exp.Eq("shiftid", ShiftId);
            exp &= Exp.Eq("weekid", WeekId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);
            var select = new Select().AllColumns().From("galmeliohrms_calendarweekitems").Where(exp);
            var options = new SelectOptions { DefaultSort = "weekitemid", Parameters = null, Query = select.ToString(), __TableName = "" };
            request.SortBy(new SortList { new Sort("weekitemid") });
            var data = await base.GetJsonAsync(request, "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
            var reponse = new SelectResponse<List<Dictionary<string, object>>>();
            reponse.Result = result;
            reponse.TotalRecords = data.TotalRecords;
            return reponse;
        }

        /// <summary>
        /// Deletes one week item by weekitemid. On an exception it rolls back a locally started
        /// transaction and returns error code "1" with the message.
        /// </summary>
        public async Task<ActionResponse> DeleteWeekItemAsync(ActionRequest request, long WeekItemId) {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try {
                    string __TableName = "galmeliohrms_calendarweekitems";
                    string __PkColumn = "weekitemid";
                    var entityoptions = new EntityOptions { TableName = __TableName, PkColumn = __PkColumn, Id = WeekItemId };
                    await _repository.DeleteAsync(request, entityoptions);
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse.CreateSuccessResponse("WeekItem Deleted Successfully");
                }
                catch (Exception ex) {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("1", "Error : " + ex.Message);
                }
            }
        }
                
        /// <summary>
        /// Ensures a holiday row exists for a shift on one date. If none exists, it inserts one
        /// with the given flags, linked to the holiday request whose range covers the date, or to 0
        /// when there is none. If a row exists and IsUpdate is true, it rewrites the flags only on
        /// rows not linked to a request. If a row exists and IsUpdate is false, nothing changes.
        /// Every path returns success.
        /// </summary>
        public async Task<ActionResponse> saveemployeeweekendsAsync(ActionRequest request,DateTime Date,bool isweekend,bool issytemgenerated,long shiftid,bool IsUpdate, bool isworkingday) {             
            SelectRequest Srequest = SelectRequest.FromRequest(request);                  
            // .Date drops the time of day, so a timestamp taken at any hour matches the same
            // holiday date.
            DateTime date = Date.Date;
            var holidayifo = await GetHolidayIdByDateAsync(Srequest, date, shiftid);
            long _holidayRequestId = 0;
            if (holidayifo.Result == null)
            {
                // Both lookups share Srequest, and GetHolidayRequestByDateAsync ANDs its range
                // conditions onto the filter left on Srequest by the holiday lookup above.
                var _holidayRequest = await GetHolidayRequestByDateAsync(Srequest, date);
                if (_holidayRequest.Result != null)
                {
                    _holidayRequestId = _holidayRequest.Result.HolidayRequestId;
                }
                var options = new EntityOptions();
                var dict = new Dictionary<string, object>();
                options.Id = 0;
                options.IsNewEntity = true;
                dict.Add("__IsNewEntity", true);
                dict.Add("__Id", 0);
                options.IsIdentity = true;
                options.PkColumn = "holidayid";
                options.TableName = "galmeliohrms_holidays";
                dict.Add("statusid", 1);
                dict.Add("holidaydate", date);
                dict.Add("isweekend", isweekend);
                dict.Add("shiftid", shiftid);
                dict.Add("isworkingday", isworkingday);
                dict.Add("issytemgenerated", issytemgenerated);
                // 0 is stored when no covering holiday request was found, and the update branch
                // below checks that same 0.
                dict.Add("HolidayRequestId", _holidayRequestId);
                var Result = (await _repository.SaveAsync(request, options, dict));
            }
            else if (IsUpdate)
            {
                 // Rows tied to a holiday request (non-zero HolidayRequestId) keep their flags, so
                 // request-driven holidays are not overwritten by weekend generation.
                 if(holidayifo.Result !=null && holidayifo.Result.HolidayRequestId==0)
                {
                    var holidayid = holidayifo.Result.HolidayId;
                    var holidayparameter = new Dictionary<string, object>();
                    holidayparameter.Add("isweekend", isweekend);
                    holidayparameter.Add("issytemgenerated", issytemgenerated);
                    holidayparameter.Add("isworkingday", isworkingday);
                    // A direct UPDATE touches only the three flag columns, leaving the date, shift
                    // and request link as stored.
                    var updateholiday = new Update("galmeliohrms_holidays")
                                   .Values(holidayparameter)
                                   .Where(Exp.Eq("holidayid", holidayid));
                    await _repository.ExecuteAsync(request, updateholiday);
                }
                
            }            
            return ActionResponse.CreateSuccessResponse("saved successfully");
        }


        /// <summary>
        /// Rewrites the weekend, system-generated and working-day flags of the holiday row for a
        /// shift and date when IsUpdate is true. Unlike saveemployeeweekendsAsync, it never inserts
        /// and does not check the row's HolidayRequestId.
        /// </summary>
        public async Task<ActionResponse> updateemployeeweekendsAsync(ActionRequest request, DateTime Date, bool isweekend, bool issytemgenerated, long shiftid, bool IsUpdate, bool isworkingday)
        {
            SelectRequest Srequest = SelectRequest.FromRequest(request);
            DateTime date = Date.Date;
            var holidayifo = await GetHolidayIdByDateAsync(Srequest, date, shiftid);
            if (IsUpdate)
            {
                // Result is read directly, so with IsUpdate true a holiday row must already exist
                // for this date and shift.
                var holidayid = holidayifo.Result.HolidayId;
                var holidayparameter = new Dictionary<string, object>();
                holidayparameter.Add("isweekend", isweekend);
                holidayparameter.Add("issytemgenerated", issytemgenerated);
                holidayparameter.Add("isworkingday", isworkingday);
                var updateholiday = new Update("galmeliohrms_holidays")
                               .Values(holidayparameter)
                               .Where(Exp.Eq("holidayid", holidayid));
                await _repository.ExecuteAsync(request, updateholiday);
            }
            return ActionResponse.CreateSuccessResponse("saved successfully");
        }

        /// <summary>
        /// Returns the single holiday row for a date and shift, exposed as the
        /// "getholidaysbydateandShiftid" API. The conditions are ANDed onto the caller's filter.
        /// </summary>
        [SelectMethod(ApiName = "getholidaysbydateandShiftid", ParamName1 = "holidaydate", ParamName2 = "shiftid", AppName = "hrms", Description = "getholidaysbydateandShiftid", UniqueName = "galmelio_hrms_hilodays_getholidaysbydateandShiftid", MethodName = "getholidaysbydateandShiftid", PackageName = "galmelio", ModuleName = "holidays")]
        public async Task<SelectResponse<Holiday>> GetHolidayIdByDateAsync(SelectRequest request, DateTime HolidayDate, long ShiftId) {                          
            var exp = request.Filter();            
            // Converting to DateOnly keeps only year, month and day, so the time part of
            // HolidayDate never affects the match.
            exp &= Exp.Eq(Holiday.property.HolidayDate.ToString(), new DateOnly(HolidayDate.Year, HolidayDate.Month, HolidayDate.Day));
            exp &= Exp.Eq(Holiday.property.ShiftId.ToString(), ShiftId);
            request.Filter(exp);            
            var info = await base.GetSingleAsync<Holiday>(request);
            return info;
        }

        /// <summary>
        /// Returns system-generated holiday rows for one date, with shift data joined in. It keeps
        /// only shifts whose stage status has refstatusid 3, and drops dates that equal the
        /// from-date of a holiday request whose stage status has refstatusid 1.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetWorkingDayAsync(SelectRequest request, DateTime Date) {
            // The query and its sort run on a separate request created from the caller's, and only
            // that separate request receives the sort.
            var srequest = SelectRequest.FromRequest(request);
            // Rebuilding the DateTime from year, month and day sets the time to midnight before it
            // is put into the query text.
            Date = new DateTime(Date.Year, Date.Month, Date.Day);

            // The date is inserted as text using DateTime.ToString(), so its format follows the
            // current culture settings.
            string select = @"select * from galmeliohrms_holidays inner join galmeliohrms_shifts on galmeliohrms_shifts.shiftid = galmeliohrms_holidays.shiftid inner join unibase_stages on galmeliohrms_shifts.stageid = unibase_stages.stageid inner join unibase_stagestatus on unibase_stagestatus.stagestatusid = unibase_stages.stagestatusid where unibase_stagestatus.refstatusid in(3) and galmeliohrms_holidays.issytemgenerated = true and date(holidaydate) not in (select date(Galmeliohrms_holidayrequests.fromdate) as date from Galmeliohrms_holidayrequests inner join unibase_stages on Galmeliohrms_holidayrequests.stageid = unibase_stages.stageid inner join unibase_stagestatus on unibase_stagestatus.stagestatusid = unibase_stages.stagestatusid where unibase_stagestatus.refstatusid in(1)) and holidaydate ='" + Date.ToString() + "'";

            var options = new SelectOptions { DefaultSort = "holidaydate", Parameters = null, Query = select.ToString(), __TableName = "" };
            srequest.SortBy(new SortList { new Sort("holidaydate") });
            var data = await base.GetJsonAsync(srequest, "", options);            
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
            var reponse = new SelectResponse<List<Dictionary<string, object>>>();
            reponse.Result = result;
            reponse.TotalRecords = data.TotalRecords;
            return reponse;            
        }
        /// <summary>
        /// Counts the days a leave from FromDate to ToDate uses under a leave policy. The count
        /// starts at the inclusive day span; for example, a five-day range gives 5. Weekends and
        /// named holidays on the employee's shift are then subtracted according to the policy
        /// flags. The number is returned as a string, and 0 is returned when the policy has no
        /// settings row.
        /// </summary>
        [SelectMethod(ApiName = "getholidaydates", ParamName1 = "fromdate", ParamName2 = "todate", ParamName3 = "leavepolicyid", ParamName4 = "employeeid", AppName = "hrms", Description = "getholidaydates", UniqueName = "galmelio_hrms_hilodays_getholidaydates", MethodName = "getholidaydates", PackageName = "galmelio", ModuleName = "holidays")]
        public async Task<SelectResponse> GetHolidayDatesAsync(SelectRequest request, DateTime FromDate, DateTime ToDate ,long LeavePolicyId,long EmployeeId) {
            double currentlybookedleaves=0;
            long shiftid = 0;
            // Reads the policy's settings rows, ANDing leavepolicyid onto the caller's filter.
            // Only the first row is used below.
            var exp = Exp.Eq("leavepolicyid", LeavePolicyId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);
            var select = new Select().AllColumns().From("galmeliohrms_policysettings").Where(exp);
            var options = new SelectOptions { DefaultSort = "policysettingid", Parameters = null, Query = select.ToString(), __TableName = "" };
            request.SortBy(new SortList { new Sort("policysettingid") });
            var data = await base.GetJsonAsync(request, "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);

            // Finds the employee's shift among shifts with statusid 1. No order is given, so if
            // several match, the first row returned is used; with no match, shiftid stays 0.
            var shiftselect = new Select("galmeliohrms_employeeshifts es")
                                .InnerJoin("galmeliohrms_shifts s", Exp.EqColumns("es.shiftid", "s.shiftid"))
                                 .Columns("es.shiftid", "es.employeeid")
                                .Where("employeeid", EmployeeId).Where("s.statusid",1);
            var shiftres = await base.GetDataTableAsync(request, shiftselect,shiftselect.GetParameters(SqlDialect.Default()));
            if (shiftres.Rows.Count > 0)
            {
                shiftid = Convert.ToInt64(shiftres.Rows[0]["shiftid"].ToString());
            }
            var info = new SelectResponse<List<Holiday>>();
            if(result.Count > 0)
            {
                int remaingleaves = 0;
                // Both flags are read from the first settings row. The branches below act only on
                // the values 1 and 2 in the three combinations shown, and any other combination
                // leaves the full day span.
                int isholidaycountasleave = Convert.ToInt32(result[0]["isholidaycountasleave"].ToString());
                int isweekendcountasleave = Convert.ToInt32(result[0]["isweekendcountasleave"].ToString());
                // The span includes both end dates. For example, FromDate D and ToDate D+4 at the
                // same time of day give 4 + 1 = 5.
                currentlybookedleaves = (ToDate - FromDate).TotalDays+1;
                // The policy filter and sort that were set on the request earlier are cleared, so
                // the holiday query below is not also restricted by leavepolicyid nor sorted by
                // policysettingid, a column the holidays table lacks.
                request.Filter(null);
                request.SortBy(null);
                DateOnly fromdate = DateTimeHelper.ToDate(FromDate);
                // The holiday range ends at the day after ToDate, and both ends are reduced to
                // DateOnly through DateTimeHelper.ToDate.
                DateOnly todate = DateTimeHelper.ToDate(ToDate.AddDays(1));
                var exp1 = Exp.Between(Holiday.property.HolidayDate.ToString(), fromdate, todate);
                // Holidays are filtered by the employee's shift found above, which is 0 when no
                // active shift matched.
                exp1 &= Exp.Eq(Holiday.property.ShiftId.ToString(), shiftid);
                request.Filter(exp1);
                info = await base.GetListAsync<Holiday>(request);
                // When the holiday query returns no list, the count keeps the full span.
                if (info.Result != null)
                {
                    // When both flags are 2, every row that is a weekend or has a non-empty name
                    // is subtracted once. In the five-day example, with two weekend rows and one
                    // named holiday, the result is 5 - 3 = 2.
                    if (isholidaycountasleave == 2 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(delegate (Holiday x) { return x.IsWeekend || x.HoliDayName != null && x.HoliDayName != ""; }).Select(x => x);
                        double holidayweekendleaves = holidaysandweekends.Count();
                        // Convert.ToInt32 rounds the double to the nearest integer, so a
                        // fractional span from differing times of day is rounded here.
                        remaingleaves = Convert.ToInt32(currentlybookedleaves - holidayweekendleaves);
                        currentlybookedleaves = remaingleaves;
                    }
                    else if(isholidaycountasleave==1 && isweekendcountasleave == 2)
                    {
                        var holidaysandweekends = info.Result.FindAll(delegate (Holiday x) { return x.IsWeekend; }).Select(x =>x);
                        double holidayweekendleaves = holidaysandweekends.Count();
                        remaingleaves = Convert.ToInt32(currentlybookedleaves - holidayweekendleaves);
                        currentlybookedleaves = remaingleaves;
                    }
                    else if(isholidaycountasleave == 2 && isweekendcountasleave == 1)
                    {
                        var holidaysandweekends = info.Result.FindAll(delegate (Holiday x) { return x.HoliDayName !=null && x.HoliDayName!=""; }).Select(x => x);
                        double holidayweekendleaves = holidaysandweekends.Count();
                        remaingleaves = Convert.ToInt32(currentlybookedleaves - holidayweekendleaves);
                        currentlybookedleaves = remaingleaves;
                    }
                }
            }
            var reponse = new SelectResponse();
            reponse.Result = currentlybookedleaves.ToString();
            // TotalRecords comes from the holiday list query, not from the day count placed in
            // Result.
            reponse.TotalRecords = info.TotalRecords;
            return reponse;
        }

        /// <summary>
        /// Returns one exceptional working day matched by its version guid, ANDed onto the caller's
        /// filter.
        /// </summary>
        public async Task<SelectResponse<ExceptionalWorkingDay>> GetExceptionalWorkingDayByVersionguidAsync(SelectRequest request, string Versionguid) {
            var exp = request.Filter();
            exp &= Exp.Eq(ExceptionalWorkingDay.property.VersionguId.ToString(), Versionguid);
            request.Filter(exp);
            var info = await base.GetSingleAsync<ExceptionalWorkingDay>(request);
            return info;
        }

        /// <summary>
        /// Sets the flags of every holiday row matching the shift and exact Date. WorkingDay true
        /// writes isweekend false, isworkingday true and issytemgenerated true; WorkingDay false
        /// writes true, false and false.
        /// </summary>
        public async Task<ActionResponse> UpdateWorkingDayAsync(ActionRequest request,long ShiftId,DateTime Date, bool WorkingDay)
        {

            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                var IsWorkingDay = WorkingDay;
                // isweekend is always the opposite of WorkingDay.
                var IsWeekend = true;
                if (IsWorkingDay == true)
                {
                    IsWeekend = false;
                }
                var dict = new Dictionary<string, object>();
                dict.Add("isweekend", IsWeekend);
                dict.Add("isworkingday", IsWorkingDay);
                // issytemgenerated is set to the same value as WorkingDay, not left as stored.
                dict.Add("issytemgenerated", IsWorkingDay);

                var updateholiday = new Update("galmeliohrms_holidays")
                        .Values(dict)
                        .Where(Exp.Eq("shiftid", ShiftId) & Exp.Eq("holidaydate", Date));
                // The value returned by ExecuteAsync is passed back as the response data.
                var Updated = await _repository.ExecuteAsync(request, updateholiday);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Successfully", Updated);
            }            
        }

        /// <summary>
        /// Returns one exceptional working day whose Date equals the given value exactly, ANDed
        /// onto the caller's filter.
        /// </summary>
        public async Task<SelectResponse<ExceptionalWorkingDay>> GetExceptionalWorkingDayByDateAsync(SelectRequest request,DateTime Date)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(ExceptionalWorkingDay.property.Date.ToString(), Date);
            request.Filter(exp);
            var _record = await base.GetSingleAsync<ExceptionalWorkingDay>(request);
            return _record;
        }

        /// <summary>
        /// Returns the holiday request whose range contains Date, meaning FromDate &lt;= Date &lt;=
        /// ToDate, with both ends inclusive. GetSingleAsync yields one record even if several
        /// ranges overlap the date.
        /// </summary>
        public async Task<SelectResponse<HolidayRequest>> GetHolidayRequestByDateAsync(SelectRequest srequest, DateTime Date)
        {
            var exp = srequest.Filter();
            exp &= Exp.Le(HolidayRequest.property.FromDate.ToString(), Date);
            exp &= Exp.Ge(HolidayRequest.property.ToDate.ToString(), Date);
            srequest.Filter(exp);
            var info = await base.GetSingleAsync<HolidayRequest>(srequest);
            return info;
        }
    }
}
