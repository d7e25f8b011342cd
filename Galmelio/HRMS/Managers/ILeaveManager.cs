/*
 * Declares leave operations for an IManager. They read and save employee leaves, leave types and
 * leave requests, deduct leave from attendance, and handle compensatory off, expiry and carry
 * forward. They also delete policy leave types and refresh policy settings. Reads take a
 * SelectRequest and return a SelectResponse, mostly as lists of column-name dictionaries. Writes
 * take an ActionRequest and return an ActionResponse.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using Galmelio.HRMS.Leaves.Requests;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Manager for Leave.
    /// </summary>
    public interface ILeaveManager : IManager
    {
        Task<SelectResponse<List<Dictionary<string, object>>>> GetEmployeeLeavesAsync(SelectRequest request, long EmployeeId, long LeaveTypeId);
        Task<ActionResponse> SaveEmployeeLeavesAsync(ActionRequest request, EmployeeLeaves obj);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveTypesAsync(SelectRequest request);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestAsync(SelectRequest request, long LeaveRequestId);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestByEmployeeidAndDateAsync(SelectRequest request, long Employeeid, DateTime Date);
        /// <summary>
        /// Finds a leave request by a version guid passed as a string.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestByGuidAsync(SelectRequest request, string Versionguid);
        /// <summary>
        /// NoofDays is a decimal, so a fractional number of days such as 0.5 can be deducted.
        /// </summary>
        Task<ActionResponse> LeaveDeductedFromAttendenceAsync(ActionRequest request, long EmployeeId, long LeaveTypeId, decimal NoofDays);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetApprovedLeaveByEmployeeidAndDateAsync(SelectRequest request, long Employeeid, DateTime Date);
        Task<SelectResponse<List<Dictionary<string, object>>>> getUserApplicableLeavePolicyAsync(SelectRequest request, long EmployeeId);
        /// <summary>
        /// The compensatory off, expiry and carry-forward calls take no arguments besides the
        /// ActionRequest.
        /// </summary>
        Task<ActionResponse> SaveCompensatoryOffLeavesAsync(ActionRequest request);
        Task<ActionResponse> UpdateExpiryDateLeavesAsync(ActionRequest request);
        Task<SelectResponse<List<Leave>>> GetLeavesAsync(SelectRequest request, long LeaveRequestId);
        /// <summary>
        /// Unlike the other writes, this returns the deleted Leave inside the ActionResponse.
        /// </summary>
        Task<ActionResponse<Leave>> DeleteLeaveAsync(ActionRequest request, long LeaveId);
        Task<SelectResponse<Leave>> GetLeaveAsync(SelectRequest request, long leaveRequestId, DateTime LeaveDate);
        Task<ActionResponse> CarryForwardLeavesAsync(ActionRequest request);
        /// <summary>
        /// A policy leave type is named by three ids together: the policy type, the leave policy
        /// and the leave type.
        /// </summary>
        Task<ActionResponse> DeletePolicyLeaveTypeAsync(ActionRequest request, long PolicyTypeId, long LeavePolicyId, long LeaveTypeId);
        Task<ActionResponse> RefreshPolicySettingsAsync(ActionRequest request, long leavepolicyid);

    }
}
