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
        LabourWelfareFund = 4,
        // ESIC and PT: the names the payroll managers give ESI and ProfessionalTax (same settingtypeid).
        ESIC = ESI,
        PT = ProfessionalTax
    }
}
