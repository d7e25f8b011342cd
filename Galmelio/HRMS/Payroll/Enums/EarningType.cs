namespace Galmelio.Hrms.Payroll.Enums
{
    /// <summary>
    /// The settingtypeid of an earnings component, by the name a salary import's column gives it
    /// (SalaryTemplateItemsActionProvider parses the EarningTypes column names against it): 1 Basic
    /// and 2 the fixed allowance that takes the rest of the CTC, as EarningComponents numbers them. A
    /// column named by no member is matched to no component.
    /// </summary>
    public enum EarningType
    {
        Basic = 1,
        FixedAllowance = 2
    }

    /// <summary>
    /// The settingtypeid of a tax component (componenttypeid Tax), by the name a salary import's
    /// column gives it: the income tax (TDS) line.
    /// </summary>
    public enum Taxes
    {
        IncomeTax = 1
    }
}
