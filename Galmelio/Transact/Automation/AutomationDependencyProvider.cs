/*
 * Maps the three automation manager interfaces to their concrete classes in the Unibase container,
 * so that DependencyConfig.Resolve calls for these interfaces return these implementations.
 */
using Galmelio.Transact.Automation.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Automation
{
    class AutomationDependencyProvider : IDependencyProvider
    {
        #region IDependencyProvider
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IContactDetailManager, ContactDetailManager>();
            container.RegisterType<IEmployeeLeverageManager, EmployeeLeverageManager>();
            container.RegisterType<IRuleManager, RuleManager>();
        }
        #endregion
    }
}
