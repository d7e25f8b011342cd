/*
 * Declares a single asynchronous lookup that takes an EmployeeId and LobId and returns a
 * SelectResponse wrapping one EmployeeLeverage.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    public interface IEmployeeLeverageManager : IManager
    {
        Task<SelectResponse<EmployeeLeverage>> GetEmployeeLeverageAsync(SelectRequest srequest, long EmployeeId, long LobId);
    }
}
