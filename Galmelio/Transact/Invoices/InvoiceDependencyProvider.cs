/*
 * Registers InvoiceManager as the implementation returned whenever IInvoiceManager is resolved
 * from the dependency container.
 */
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Invoices
{
    internal class InvoiceDependencyProvider : IDependencyProvider
	{
        public void BuildContainer(IUnibaseContainer container)
		{
	        container.RegisterType<IInvoiceManager, InvoiceManager>();
		}
	}
}
