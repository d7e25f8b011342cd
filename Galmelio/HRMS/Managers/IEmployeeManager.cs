/*
 * Declares employee lookups for payroll and attendance: statutory components for an employee, and
 * a single employee found by code or by attendance device id.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using System.Threading.Tasks;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Manager for Payroll Employee Settings.
    /// </summary>
    public interface IEmployeeManager : IManager
    {
        /// <summary>
        /// GetStatutoryComponentsAsync
        /// </summary>
        /// <param name="request"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        Task<SelectResponse<System.Collections.Generic.List<StatutoryComponent>>> GetStatutoryComponentsAsync(SelectRequest request, long EmployeeId);
        /// <summary>
        /// The result type comes from Galmelio.CRM.Contacts.Infos, not the HRMS infos. The lookup
        /// key here is a string code.
        /// </summary>
        Task<SelectResponse<Galmelio.CRM.Contacts.Infos.Employee>> GetEmployeeByCode(SelectRequest srequest, string Code);
        /// <summary>
        /// The same result type as the lookup by code, but keyed by a numeric attendance device id.
        /// </summary>
        Task<SelectResponse<Galmelio.CRM.Contacts.Infos.Employee>> GetEmployeeByAttendanceDeviceId(SelectRequest srequest, long AttendanceDeviceId);
    }
}
