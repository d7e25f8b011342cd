using Galmelio.Transact.Opportunities.Managers;
using Galmelio.Transact.Orders.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Orders;
/// <summary>
/// Makes IOrderManager resolvable, which PurchaseIndentPrintProvider.GetHtmlAsync relies on, and
/// IOpportunityManager (an order's opportunity: the invoices' EB query, the opportunity template providers).
/// </summary>
internal class OrdersDependencyProvider : IDependencyProvider
{
    public void BuildContainer(IUnibaseContainer container)
    {
        container.RegisterType<IOrderManager, OrderManager>();
        container.RegisterType<IOpportunityManager, OpportunityManager>();
    }
}
