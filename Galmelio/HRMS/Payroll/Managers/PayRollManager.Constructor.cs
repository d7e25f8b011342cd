/*
 * Supplies the parameterless constructor of PayRollManager, which does nothing beyond the implicit
 * call to the BaseManager constructor.
 */
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Platform.Managers;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        #region Public Accessor Methods

        public PayRollManager()
        {
        }

        #endregion Public Accessor Methods
    }
}
