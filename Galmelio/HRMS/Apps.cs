/*
 * Declares the payslip app key, built with a literal "Receipts" app name and UniqueType.Invoices.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Hrms;
public static class Apps
{
    public static UniqueKey PaySlip = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Receipts", UniqueType.Invoices, nameof(PaySlip));
}
