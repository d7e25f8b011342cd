using Galmelio.TM.Targets.Managers;
using Unibase.Dependency;

namespace Galmelio.TM.Targets
{
    /// <summary>
    /// Module dependency registrations. Only the target manager is registered here.
    /// </summary>
    internal class TargetDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ITargetManager, TargetManager>();
        }
    }
}
