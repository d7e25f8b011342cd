/*
 * Declares the payslip template key, built from the shared KeyParameters with UniqueType.Template.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Hrms;
public static class TemplateProviders
{
    public static UniqueKey PaySlip = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, nameof(PaySlip));
}
