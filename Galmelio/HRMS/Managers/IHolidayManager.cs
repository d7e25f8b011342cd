/*
 * Declares holiday calendar operations for an IManager. They save and read holiday calendars and
 * the holidays in them, calendar week items per shift, employee weekends and working days, and
 * exceptional working days. Reads take a SelectRequest and return a SelectResponse, and writes
 * take an ActionRequest and return an ActionResponse. Most reads are keyed by shift id, holiday
 * request id or date.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using Galmelio.HRMS.Leaves.Requests;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Manager for Holiday.
    /// </summary>
    public interface IHolidayManager : IManager
    {
        Task<ActionResponse> SaveHolidayCalendarAsync(ActionRequest request, HolidayCalendar obj);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetHolidayCalendarAsync(SelectRequest request, long ShiftId);
        Task<SelectResponse<List<Holiday>>> GetHolidaysAsync(SelectRequest request, long HolidayRequestId);
        /// <summary>
        /// Unlike the other deletes, this returns the Holiday inside the ActionResponse.
        /// </summary>
        Task<ActionResponse<Holiday>> DeleteHolidayAsync(ActionRequest request, long HolidayId);
        Task<SelectResponse<Holiday>> GetHolidayAsync(SelectRequest request, long holidayRequestId, DateTime HolidayDate);
        Task<ActionResponse> SaveCalendarweekItemsAsync(ActionRequest request, CalendarWeekItems obj);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetCalendarWeekItemsAsync(SelectRequest request, long ShiftId);
        /// <summary>
        /// Narrows the week items of a shift to one week, given by an int WeekId.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> GetCalendarWeekItemAsync(SelectRequest request, long ShiftId, int WeekId);
        Task<ActionResponse> DeleteWeekItemAsync(ActionRequest request, long WeekItemId);
        /// <summary>
        /// The save and update weekend calls take the same seven parameters in the same order.
        /// Three bools sit together before and after shiftid, so arguments passed by position can
        /// be swapped without a compile error.
        /// </summary>
        Task<ActionResponse> saveemployeeweekendsAsync(ActionRequest request, DateTime date, bool isweekend, bool issytemgenerated, long shiftid, bool IsUpdate, bool isworkingday);
        Task<ActionResponse> updateemployeeweekendsAsync(ActionRequest request, DateTime date, bool isweekend, bool issytemgenerated, long shiftid, bool IsUpdate, bool isworkingday);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetWorkingDayAsync(SelectRequest request, DateTime Date);
        Task<SelectResponse<Holiday>> GetHolidayIdByDateAsync(SelectRequest request, DateTime HolidayDate, long ShiftId);
        /// <summary>
        /// Looks up an exceptional working day by a version guid passed as a string, not as a Guid.
        /// </summary>
        Task<SelectResponse<ExceptionalWorkingDay>> GetExceptionalWorkingDayByVersionguidAsync(SelectRequest request, string Versionguid);
        /// <summary>
        /// Sets the working-day flag for one shift on one date.
        /// </summary>
        Task<ActionResponse> UpdateWorkingDayAsync(ActionRequest request, long ShiftId, DateTime Date, bool WorkingDay);
        Task<SelectResponse<ExceptionalWorkingDay>> GetExceptionalWorkingDayByDateAsync(SelectRequest request, DateTime Date);
    }
}
