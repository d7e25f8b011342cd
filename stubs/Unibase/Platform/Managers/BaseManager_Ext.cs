namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): the extended base of the Transact managers (orders,
    /// inventory, estimates); it reads and writes through the same repository and queries as BaseManager.</summary>
    public class BaseManager_Ext : BaseManager
    {
    }
}
