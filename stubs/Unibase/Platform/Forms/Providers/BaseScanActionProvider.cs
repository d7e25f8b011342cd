using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the scan providers, with a manager's data access.</summary>
    public class BaseScanActionProvider : BaseManager
    {
    }
}
