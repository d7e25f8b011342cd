using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public partial class OrderItemsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
    }
}
