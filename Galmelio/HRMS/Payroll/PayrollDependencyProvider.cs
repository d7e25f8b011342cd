/*
 * Registers PayRollManager as the type resolved for IPayRollManager in the Unibase dependency
 * container.
 */
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Managers;
using Unibase.Dependency;

namespace Galmelio.HRMS.Payroll;

internal class PayrollDependencyProvider : IDependencyProvider
{
    public void BuildContainer(IUnibaseContainer container)
    {
        container.RegisterType<IPayRollManager, PayRollManager>();
    }
}
