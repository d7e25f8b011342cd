namespace Galmelio.Hrms.Payroll.Infos
{
    /// <summary>
    /// The componenttypeid of a pay-run salary component, as the pay-run sums read them
    /// (PayRollManager.RefreshPayRun): 1 earnings, 2 statutory (pre-tax) deductions, 3 deductions,
    /// 4 reimbursements, 7 taxes (TDS). Declared beside the Infos the managers use, as the enum
    /// SalaryComponents of Payroll.Enums would clash with the Info of that name.
    /// </summary>
    public enum ComponentType
    {
        Earnings = 1,
        Deduction = 2,
        // The same type under the plural name the templates use.
        Deductions = 2,
        Reimbursement = 4,
        TAX = 7,
        // The same type under the name the templates use.
        Tax = 7
    }

    /// <summary>
    /// The settingtypeid of an earnings component: 1 Basic (as PayRollManager.RefreshPayRun reads it), 2 the
    /// fixed allowance that takes the rest of the CTC.
    /// </summary>
    public enum EarningComponents
    {
        Basic = 1,
        Allowence = 2
    }

    /// <summary>
    /// The settingtypeid of a statutory deduction, as StatutoryType numbers them (PayRollManager.RefreshPayRun):
    /// 1 provident fund, 2 ESI, 3 professional tax.
    /// </summary>
    public enum DeductionComponents
    {
        PF = 1,
        ESI = 2,
        PT = 3
    }

    /// <summary>
    /// How a template component's amount is worked out (calculationtypeid, as the SalaryComponents
    /// query names them): 1 a fixed amount, 2 a percentage of Basic, 3 a percentage of the CTC.
    /// </summary>
    public enum SalaryComponentCalcType
    {
        Flat = 1,
        OfBasic = 2,
        Percentage = 3
    }

    /// <summary>
    /// The component type of a salary template line (componenttypeid); Earning is 1, as ComponentType.Earnings.
    /// </summary>
    public enum SalaryComponentType
    {
        Earning = 1
    }
}
