namespace Galmelio.Transact.Taxes;

using Ellano.Dependency;

using Managers;    

internal class TaxesDependencyProvider : IDependencyProvider
{

    public void BuildContainer(IEllanoContainer container)
    {
        // Lets callers resolve ITaxManager and get a TaxManager instance.
        container.RegisterType<ITaxManager, TaxManager>();
    }
}
