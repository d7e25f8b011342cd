/*
 * Publishes an employee leverage lookup as a select method, described by its attribute, that takes
 * an employee id and a LOB id. The query itself runs in the contact detail manager, which is
 * resolved from the container on each call.
 */
using Galmelio.Transact.Automation.Infos;
using System;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    #region EmployeeLeverageManager

    internal partial class EmployeeLeverageManager : BaseManager, IEmployeeLeverageManager
    {

        [SelectMethod(AppName = "transact", ModuleName = "employeeleverages", MethodName = "getemployeeleverage", UniqueName = "galmelio_transact_employeeleverage_getemployeeleverage", PackageName = "galmelio", Description = "getemployeeleverage", ApiName = "getemployeeleverage", ParamName1 = "employeeid", ParamName2 = "lobid")]
        public async Task<SelectResponse<EmployeeLeverage>> GetEmployeeLeverageAsync(SelectRequest srequest, long EmployeeId, long LobId)
        {
            IContactDetailManager conDetailsManager = DependencyConfig.Resolve<IContactDetailManager>();
            var emplevInfo = await conDetailsManager.GetLeverageAsync(srequest, EmployeeId, LobId);
            SelectResponse<EmployeeLeverage> model = new SelectResponse<EmployeeLeverage>();
            // When no leverage row matches, a fresh empty response is returned in place of the
            // delegate's response, and nothing else that response carried is passed on.
            if (emplevInfo.Result == null)
                return model;
            return emplevInfo;
        }
    }
    #endregion
}
