namespace Payroll.Enums
{
    /// <summary>
    /// Explicit values start at 1, so default(StatutoryType) is no named member.
    /// </summary>
    public enum StatutoryType
    {
        EPF = 1,
        ESI = 2,
        ProfessionalTax = 3,
        LabourWelfareFund = 4
    }
}
