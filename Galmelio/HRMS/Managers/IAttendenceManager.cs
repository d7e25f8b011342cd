/*
 * Declares the asynchronous attendance operations an IManager must offer. These cover saving
 * check-ins, check-outs, default attendance, absentees and regularization approvals, and reading
 * attendance, shifts, logs and settings by employee, date or id. Reads take a SelectRequest and
 * return a SelectResponse. That response wraps a typed info, a DataTable or a list of dictionaries
 * keyed by column name. Writes take an ActionRequest and return an ActionResponse.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using Galmelio.HRMS.Leaves.Requests;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Manager for Attendence.
    /// </summary>
    public interface IAttendenceManager : IManager
    {
        /// <summary>
        /// The payload is an ExpandoObject, so its fields are not checked at compile time. The
        /// check-out call takes the same untyped shape.
        /// </summary>
        Task<ActionResponse> SaveCheckInDetailsAsync(ActionRequest request, ExpandoObject obj);
        Task<ActionResponse> SaveCheckOutDetailsAsync(ActionRequest request, ExpandoObject obj);
        Task<ActionResponse> DeleteIncludedEmployeesAsync(ActionRequest arequest, long Id);
        /// <summary>
        /// Rows come back as dictionaries keyed by column name, not typed infos, so callers read
        /// the values by string key.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> getUserApplicableShiftsAsync(SelectRequest request, long EmployeeId);
        Task<ActionResponse> SavePresentbyDefaultAttendenceAsync(ActionRequest request, AttendanceRequest obj);
        Task<SelectResponse<List<Attendance>>> GetAttendanceByEmployeeIdAsync(SelectRequest request, long EmployeeId);
        Task<SelectResponse<Attendance>> GetAttendanceAsync(SelectRequest request, long EmployeeId, DateTime date);
        Task<SelectResponse<Attendance>> GetAttendanceByAttendanceIdAsync(SelectRequest request, long AttendanceId);
        /// <summary>
        /// Takes only a date and no employee id, unlike most calls here. saveAbsenteesAsync has the
        /// same shape.
        /// </summary>
        Task<ActionResponse> SaveDefaultAttendanceAsync(ActionRequest srequest, DateTime AttendanceDate);
        Task<ActionResponse> saveAbsenteesAsync(ActionRequest request, DateTime Date);
        /// <summary>
        /// This is the only write here that returns a FormActionResponse inside the ActionResponse.
        /// </summary>
        Task<ActionResponse<FormActionResponse>> AddGeofencingUserAsync(ActionRequest request, ExpandoObject obj);
        Task<SelectResponse<List<AttendanceCheckinDetails>>> getLoginDetailsAsync(SelectRequest request, long EmployeeId, DateTime Date);
        Task<ActionResponse> AttendanceApprovalUpdateAsync(ActionRequest request, AttendanceRequest obj);
        Task<SelectResponse<List<Attendance>>> GetEmployeeCheckinCheckoutDetailsAsync(SelectRequest request, long EmployeeId, DateTime checkin, DateTime checkout);
        Task<SelectResponse<List<Dictionary<string, object>>>> getAttendanceByUserAsync(SelectRequest request, long Employeeid);
        Task<ActionResponse> SaveRegularizationApprovalAsync(ActionRequest request, AttendanceRequest obj);
        Task<ActionResponse> SaveRegularizationApprovalAttendanceAsync(ActionRequest request, AttendanceRequest obj);
        Task<SelectResponse<DataTable>> GetRegularizationByIdAsync(SelectRequest sRequest, long RegularizationId);
        Task<ActionResponse> AttendancerulesAsync(ActionRequest request);
        /// <summary>
        /// Gives attendance for one employee over the span from FromDate to ToDate as a DataTable.
        /// </summary>
        Task<SelectResponse<DataTable>> GetAttendanceForEmployeeAsync(SelectRequest sRequest, long EmployeeId, DateTime FromDate, DateTime ToDate);
        Task<SelectResponse<DataTable>> getEmployeeShift(SelectRequest sRequest, long Shiftid, long Employeeid);
        Task<ActionResponse> updateLop(ActionRequest request, long EmployeeId, DateTime Date, bool Islop);
        /// <summary>
        /// Branches is passed as a single string rather than a collection.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> getShiftsByBranchesAsync(SelectRequest request, string Branches);
        Task<SelectResponse<AttendanceCheckinDetails>> GetAttendanceLogByTypeAsync(SelectRequest request, long AttendanceId, long AttendanceTypeId, DateTime CheckIn, DateTime CheckOut);
        /// <summary>
        /// Unlike the other reads, this returns a bare short with no SelectResponse wrapper around
        /// it.
        /// </summary>
        Task<short> getRegularizationCutoffDate(SelectRequest request, long EmployeeId);
        Task<SelectResponse<AttendanceSettings>> GetAttendanceSettingsAsync(SelectRequest request, long ShiftId);
        /// <summary>
        /// Takes a CandidateId rather than an employee id and returns rows as column-name
        /// dictionaries.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> GetCandidateById(SelectRequest srequest, long CandidateId);
    }
}
