/*
 * Narrows employee-related queries by one field each. Every method takes the caller's request
 * filter, ANDs in an equality on employee id, code or attendance device id, and hands the combined
 * filter back to the request. It then runs the base list or single-record fetch, so the request
 * object itself carries the added condition.
 */
#region SDK Namespaces

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Infos;
using Galmelio.Transact.Invoices.Infos;
using Newtonsoft.Json;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

#endregion SDK Namespaces

namespace Galmelio.HRMS.Managers
{
    internal class EmployeeManager : BaseManager, IEmployeeManager
    {
      

        /// <summary>
        /// Exposed through the listed API name, with the employee id bound from the parameter named
        /// employeeid.
        /// </summary>
        [SelectMethod(ApiName = "getstatutorycomponentsbyemployeeid", AppName = "hrms", Description = "get statutorycomponents by employeeid", UniqueName = "galmelio_hrms_getstatutorycomponentsbyemployeeid", MethodName = "getstatutorycomponentsbyemployeeid", ModuleName = "employees", PackageName = "galmelio", ParamName1 = "employeeid")]
        public async Task<SelectResponse<List<StatutoryComponent>>> GetStatutoryComponentsAsync(SelectRequest srequest, long EmployeeId)
        {
            var filter = srequest.Filter();
            // ANDing keeps any conditions the caller already set, so results must match both.
            filter &= Exp.Eq(StatutoryComponent.Property.EmployeeId.ToString(), EmployeeId);
            srequest.Filter(filter);
            return await GetListAsync<StatutoryComponent>(srequest);
        }

        /// <summary>
        /// Same filter pattern, but fetches one Employee whose code equals the given value.
        /// </summary>
        public async Task<SelectResponse<Employee>> GetEmployeeByCode(SelectRequest srequest, string Code)
        {
            var filter = srequest.Filter();
            filter &= Exp.Eq(Employee.Property.Code.ToString(), Code);
            srequest.Filter(filter);
            return await GetSingleAsync<Employee>(srequest);
        }
        public async Task<SelectResponse<Employee>> GetEmployeeByAttendanceDeviceId(SelectRequest srequest, long AttendanceDeviceId)
        {
            var filter = srequest.Filter();
            filter &= Exp.Eq(Employee.Property.AttendanceDeviceId.ToString(), AttendanceDeviceId);
            srequest.Filter(filter);
            return await GetSingleAsync<Employee>(srequest);
        }

    }
}
