/*
 * Defines the catalogue of payroll and HR action keys as public static UniqueKey fields. Each key
 * is built once by a static initializer from the shared KeyParameters company, module type, module
 * and app values, plus a UniqueType and a name string. Callers refer to these fields rather than
 * building keys themselves, so every use of an action goes through the same field. Most names come
 * from nameof, which ties the key's name to the field name. A few fields pass literal strings
 * instead, and one uses UniqueType.Print rather than UniqueType.Action.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Hrms
{
    /// <summary>
    /// The class holds only static fields, so their initializers run before any of its fields is
    /// first read.
    /// </summary>
    public static class Actions
    {

        /// <summary>
        /// The name comes from nameof, so renaming this field also changes the name string inside
        /// the key it builds.
        /// </summary>
        public static UniqueKey EmployeeSalaryDetails = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(EmployeeSalaryDetails));
        /// <summary>
        /// This uses a literal, module-qualified name rather than nameof, so the key's name differs
        /// from the field name and stays fixed if the field is renamed. PayrunEmployeePostAction
        /// below follows the same pattern.
        /// </summary>
        public static UniqueKey EmployeeTDSPostAction = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Galmelio_Hrms_Payroll_EmployeeTDSPostAction");
        public static UniqueKey SalaryEarnings = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(SalaryEarnings));
        public static UniqueKey PayrunSalary = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunSalary));
        public static UniqueKey PayrunEmployeePostAction = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Galmelio_Hrms_Payroll_PayrunEmployeePostAction");
        public static UniqueKey ReviseSalary = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(ReviseSalary));
        public static UniqueKey EmployeeRevise = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(EmployeeRevise));
        public static UniqueKey UpdatePayRun = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(UpdatePayRun));
        public static UniqueKey LopDetails = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(LopDetails));

        public static UniqueKey OneTimeEarningsAndDeductions = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(OneTimeEarningsAndDeductions));
        /// <summary>
        /// This is a separate key from PayrunStageChange further down, because the two names differ
        /// and so the keys they build differ.
        /// </summary>
        public static UniqueKey UpdatePayrunStageChange = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(UpdatePayrunStageChange));
        public static UniqueKey PayrunTerminate = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunTerminate));
        public static UniqueKey TerminateEmployee = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(TerminateEmployee));
        public static UniqueKey PayRunValidation = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayRunValidation));
        public static UniqueKey StatutoryComponents=new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(StatutoryComponents));


        public static UniqueKey EmployeePortability = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(EmployeePortability));
        public static UniqueKey PayrunEmployeeStatus = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunEmployeeStatus));
        public static UniqueKey PayrunComponents = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunComponents));
        /// <summary>
        /// Unlike EmployeeTDSPostAction and PayrunEmployeePostAction, this post-action key takes
        /// its name from nameof, so its name string is the bare field name with no module prefix.
        /// </summary>
        public static UniqueKey EmployeeLopPostAction = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(EmployeeLopPostAction));
        /// <summary>
        /// This is the only key here built with UniqueType.Print. Its literal name "PayslipPrint"
        /// differs in letter case from the field name, so the key's name is not the field name.
        /// </summary>
        public static UniqueKey PaySlipPrint = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Print, "PayslipPrint");
        public static UniqueKey InComeTaxPortability = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(InComeTaxPortability));
        public static UniqueKey ProofofInvestments = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(ProofofInvestments));
        public static UniqueKey LedgerSetting = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(LedgerSetting));
        /// <summary>
        /// Like EmployeeLopPostAction, this uses nameof, so its name has no module prefix.
        /// </summary>
        public static UniqueKey PayrunPostAction = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunPostAction));
        public static UniqueKey PayrunStageChange = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayrunStageChange));
        public static UniqueKey PayGroupValidation = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(PayGroupValidation));
        /// <summary>
        /// SkipPayRunEmployee and SkipPayRunEmployeePost are two distinct keys whose names differ
        /// only by the trailing "Post".
        /// </summary>
        public static UniqueKey SkipPayRunEmployee = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(SkipPayRunEmployee));
        public static UniqueKey SkipPayRunEmployeePost = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, nameof(SkipPayRunEmployeePost));
    }
}
