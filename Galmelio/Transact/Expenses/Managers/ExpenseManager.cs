/*
 * Gives the expense manager a synchronous employee lookup by resolving the contact manager from
 * the dependency container and passing the request and employee id on to it.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Expenses.Managers
{
    partial class ExpenseManager:BaseManager, IExpenseManager
    {
        public SelectResponse<Employee> GetEmployee(SelectRequest request, long employeeid)
        {
            var response = new Employee();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            // Blocks the calling thread until the asynchronous lookup finishes; GetResult rethrows
            // any failure directly rather than wrapped in an AggregateException.
            var result = contactManager.GetEmployeeAsync(request, employeeid).GetAwaiter().GetResult();

            return result;
        }
    }
}
