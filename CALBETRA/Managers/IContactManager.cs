using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace CALBETRA.Managers
{
    /// <summary>
    /// Contact lookups the CALBETRA providers need.
    /// </summary>
    public interface IContactManager : IManager
    {
        /// <summary>
        /// The SAP customer code (cin) of the user's contact, or null when it has none.
        /// </summary>
        string GetSapCin(SelectRequest request, long userId);
    }
}
