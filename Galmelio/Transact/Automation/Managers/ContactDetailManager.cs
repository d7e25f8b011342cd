using Galmelio.Transact.Automation.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    #region ContactDetailManager

    internal partial class ContactDetailManager
    {
    }
    #endregion
}
