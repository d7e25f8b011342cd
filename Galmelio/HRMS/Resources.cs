/*
 * Declares the HRMS module's action keys as static UniqueKey fields on the nested Actions class.
 * Each key is built from the same company, module type, module and app values held in the private
 * KeyParameters class, plus UniqueType.Action and a per-action name string. Two keys therefore
 * differ only in that last name argument. Callers read fields such as Resources.Actions.Leave
 * instead of building keys themselves, so the shared scope is defined in one place. Each key is
 * created once, when Actions' static fields are initialized, and it takes the KeyParameters values
 * as they stand at that moment. The file holds no methods and needs no particular order of calls.
 */
using Unibase.Platform.Keys;

namespace Galmelio.HRMS
{
	/// <summary>
	/// Defines <see cref="Resources"/>.
	/// </summary>
	public class Resources
    {
        /// <summary>
        /// Defines <see cref="Actions"/>.
        /// </summary>
        public static class Actions
        {
            /// <summary>
            /// Defines LeaveType.
            /// </summary>
            public static UniqueKey LeaveType = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeaveType");

            /// <summary>
            /// Defines CandidateActionProvider.
            /// </summary>
            public static UniqueKey CandidateActionProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CandidateActionProvider");

            /// <summary>
            /// Defines GeoFencingUserPreActionProvider.
            /// </summary>
            public static UniqueKey GeoFencingUserPreActionProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "GeoFencingUserPreActionProvider");

            /// <summary>
            /// Defines Leave.
            /// </summary>
            public static UniqueKey Leave = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Leave");

			/// <summary>
			/// Defines ManualBalance.
			/// </summary>
			public static UniqueKey ManualBalance = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ManualBalance");

			/// <summary>
			/// Defines HolidayCalendar.
			/// </summary>
			public static UniqueKey HolidayCalendar = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "HolidayCalendar");

			/// <summary>
			/// Defines LoanRepayment.
			/// </summary>
			public static UniqueKey LoanRepayment = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LoanRepayment");
			/// <summary>
			/// Defines Regularization.
			/// </summary>
			public static UniqueKey Regularization = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Regularization");
			/// <summary>
			/// Defines HolidayDates.
			/// </summary>
			public static UniqueKey HolidayDates = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "HolidayDates");
			/// <summary>
			/// Defines IncludedEmployees.
			/// </summary>
			public static UniqueKey IncludedEmployees = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "IncludedEmployees");
			/// <summary>
			/// Defines AttendanceRequest.
			/// </summary>
			public static UniqueKey AttendanceRequest = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "AttendanceRequest");
			/// <summary>
			/// Defines AttendanceApproval.
			/// </summary>
			public static UniqueKey AttendanceApproval = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "AttendanceApproval");
			/// <summary>
			/// Defines EmployeeShift.
			/// </summary>
			public static UniqueKey EmployeeShift = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EmployeeShift");

			/// <summary>
			/// Defines LeaveApplicableUsers.
			/// </summary>
			public static UniqueKey LeaveApplicableUsers = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeaveApplicableUsers");

			/// <summary>
			/// Defines LeaveRequestPreActionProvider.
			/// </summary>
			public static UniqueKey LeaveRequestPreActionProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeaveRequest");

			/// <summary>
			/// Defines Attendance.
			/// </summary>
			public static UniqueKey Attendance = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Attendance");
			/// <summary>
			/// Defines LeavePolicy.
			/// </summary>
			public static UniqueKey LeavePolicy = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeavePolicy");
			/// <summary>
			/// Defines EmployeeWeekends.
			/// </summary>
			public static UniqueKey EmployeeWeekends = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "  EmployeeWeekends");

            /// <summary>
            /// Defines UpdateManualLeaveBalance.
            /// </summary>
            public static UniqueKey UpdateManualLeaveBalance = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "UpdateManualLeaveBalance");


            /// <summary>
            /// Defines ShiftTimings.
            /// </summary>
            public static UniqueKey ShiftTimings = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ShiftTimings");

			/// <summary>
			/// Defines AttendancePostActionProvide.
			/// </summary>
			public static UniqueKey AttendancePostActionProvide = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "AttendancePostActionProvide");
			
			/// <summary>
			/// Defines LeaveRequsetStageChange.
			/// </summary>
			public static UniqueKey LeaveRequsetStageChange = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeaveRequsetStageChange");
			/// <summary>
			/// Defines StatutoryComponentESI.
			/// </summary>
			public static UniqueKey StatutoryComponentESI = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "statutorycomponentESI");
			/// <summary>
			/// Defines StatutoryComponent.
			/// </summary>
			public static UniqueKey StatutoryComponent = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "statutorycomponent");
			/// <summary>
			/// Defines StatutoryPFActionProvider.
			/// </summary>
			public static UniqueKey StatutoryPFActionProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "statutoryPFActionProvider");

            /// <summary>
            /// Defines EmployeeShiftAssign.
            /// </summary>
            public static UniqueKey EmployeeShiftAssign = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EmployeeShiftAssign");

			/// <summary>
			/// Defines LoansRepayment.
			/// </summary>
			public static UniqueKey LoansRepayment = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LoansRepayment");
			/// <summary>
			/// Defines EmployeeShiftRegeneration.
			/// </summary>
			public static UniqueKey EmployeeShiftRegeneration = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EmployeeShiftRegeneration");

			/// <summary>
			/// Defines EmployeeShiftandLeavePolicyAssign.
			/// </summary>
			public static UniqueKey EmployeeShiftandLeavePolicyAssign= new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EmployeeShiftandLeavePolicyAssign");


			
			/// <summary>
			/// Defines EmployeeVisaPassport.
			/// </summary>
			public static UniqueKey EmployeeVisaPassport = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EmployeeVisaPassport");
			/// <summary>
			/// Defines AttendanceRule.
			/// </summary>
			public static UniqueKey AttendanceRule = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "AttendanceRule");
			
			/// <summary>
			/// Defines LeavePolicyPre.
			/// </summary>
			public static UniqueKey LeavePolicyPre = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LeavePolicyPre");

            /// <summary>
            /// Defines PolicyLeaveTypesPre.
            /// </summary>
            public static UniqueKey PolicyLeaveTypesPre = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "PolicyLeaveTypesPre");

            /// <summary>
            /// Defines ExceptionalWorking.
            /// </summary>
            public static UniqueKey ExceptionalWorking = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ExceptionalWorking");
			/// <summary>
			/// Defines ExceptionalWorkingDayStageChange.
			/// </summary>
			public static UniqueKey ExceptionalWorkingDayStageChange = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ExceptionalWorkingDayStageChange");

            /// <summary>
            /// Defines AttendanceAbsentees.
            /// </summary>
            public static UniqueKey AttendanceAbsentees = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "AttendanceAbsentees");
			
			/// <summary>
			/// Defines CandidateQualified.
			/// </summary>
			public static UniqueKey CandidateQualified = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CandidateQualified");
			/// <summary>
			/// Defines CandidatePostActionProvider.
			/// </summary>
			public static UniqueKey CandidatePostActionProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CandidatePostActionProvider");

			/// <summary>
			/// Defines CandidateFollowers.
			/// </summary>
			public static UniqueKey CandidateFollowers = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CandidateFollowers");

			/// <summary>
			/// Defines LopPreAction.
			/// </summary>
			public static UniqueKey LopPreAction = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LopPreAction");
		}


		/// <summary>
		/// Holds the four scope values that every Actions key passes as its first four constructor
		/// arguments. Keeping them in a separate nested class, rather than as fields of Actions,
		/// means the C# runtime initializes them when first read. So the values are set before any
		/// Actions initializer reads them, whatever order the fields appear in. If they were fields
		/// of Actions itself, textual order would matter: any key declared above them would be
		/// built while they were still null or default. Being private, the class is visible only
		/// inside Resources, which includes the nested Actions class.
		/// </summary>
		private static class KeyParameters
        {
            /// <summary>
            /// Passed as the first argument of every key, so all actions here are scoped to this
            /// one company value. Each key receives the value when it is constructed. Reassigning
            /// this field after Actions has been initialized leaves existing keys unchanged and
            /// affects only keys built afterwards.
            /// </summary>
            public static string Company = "Galmelio";
            /// <summary>
            /// The same ModuleType.Objects value is passed as the second argument of every Actions
            /// key. Changing it moves the whole set of keys at once rather than any single action,
            /// because no key in the class supplies its own module type.
            /// </summary>
            public static ModuleType ModuleType = ModuleType.Objects;
            /// <summary>
            /// Third constructor argument for every key. For example, Actions.Leave is built as
            /// new("Galmelio", ModuleType.Objects, "HRMS", "HRMS", UniqueType.Action, "Leave").
            /// Here the first "HRMS" comes from this field, and only the final "Leave"
            /// distinguishes it from the other actions.
            /// </summary>
            public static string Module = "HRMS";
            /// <summary>
            /// Fourth constructor argument. It holds the same text as Module, but the two fields
            /// are passed in separate positions, so changing one does not change the other. Keeping
            /// them equal keeps every key in this class in the same module and app scope.
            /// </summary>
            public static string App = "HRMS";
        }
    }
}
