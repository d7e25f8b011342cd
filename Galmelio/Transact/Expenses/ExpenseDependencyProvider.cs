/*
 * Maps IExpenseManager to ExpenseManager in the container passed to BuildContainer.
 */
using Galmelio.Transact.Expenses.Managers;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using Unibase.Dependency;

namespace Galmelio.Transact.Expenses
{
    internal class ExpenseDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            // No lifetime argument is passed, so RegisterType's default lifetime applies.
            container.RegisterType<IExpenseManager, ExpenseManager>();
        }
    }
}
