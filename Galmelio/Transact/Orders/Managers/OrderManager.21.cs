using Unibase.Platform.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
    }

}
