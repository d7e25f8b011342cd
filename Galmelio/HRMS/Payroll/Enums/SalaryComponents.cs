/*
 * Categorizes salary components with explicit values 1 through 6; zero, the enum default, names
 * none.
 */
namespace Galmelio.Hrms.Payroll.Enums
{
    public enum SalaryComponents
    {
        Earnings = 1,
        Reimbursements = 2,
        FBPComponents = 3,
        Deductions = 4,
        OneTimeEarnings = 5,
        Taxes = 6
    }
}
