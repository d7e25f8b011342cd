namespace Galmelio.Transact.Automation.Managers
{
    #region EmployeeLeverageManager

    internal partial class EmployeeLeverageManager
    {

    }
    #endregion
}
