namespace Galmelio.Hrms.Payroll.Infos
{
    /// <summary>
    /// The stage kind (refstatusid) an app's salary setup starts at: PayrollSetup is 2, the kind
    /// EmployeeSalaryPortabilityPostActionProvider asks GetFirstStageAsync for the same setup.
    /// </summary>
    public enum StageApps
    {
        PayrollSetup = 2
    }
}
