/*
 * Registers TaxManager with the dependency container as the implementation returned for
 * ITaxManager.
 */
namespace Galmelio.Transact.Taxes;

using Unibase.Dependency;

using Managers;    

internal class TaxesDependencyProvider : IDependencyProvider
{

    public void BuildContainer(IUnibaseContainer container)
    {
        container.RegisterType<ITaxManager, TaxManager>();
    }
}
