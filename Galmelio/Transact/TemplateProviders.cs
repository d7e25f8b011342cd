/*
 * Holds the template keys that template providers return from SystemName. Every key is built the
 * same way, from KeyParameters.Company, ModuleType, Module and App together with
 * UniqueType.Template. The entries differ only in the final name string, which equals the field
 * name in each case. Because these are static field initializers, all keys are created together
 * the first time any member of the class is touched. After that, every read hands out that same
 * instance rather than a new key.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    /// <summary>
    /// Being a static class, it cannot be instantiated, so the keys are reached as
    /// TemplateProviders.FieldName.
    /// </summary>
    public static class TemplateProviders
    {
        /// <summary>
        /// Returned by SalesInvoiceTemplateProvider.SystemName. Its name string is the only part
        /// that sets it apart from PurchaseInvoice on the next line.
        /// </summary>
        public static UniqueKey SalesInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesInvoice");
        public static UniqueKey PurchaseInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseInvoice");
        public static UniqueKey SalesReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesReturn");
        public static UniqueKey PurchaseReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseReturn");
        /// <summary>
        /// Returned by CreditNotesTemplateProvider.SystemName.
        /// </summary>
        public static UniqueKey CreditNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "CreditNote");
        public static UniqueKey DebitNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "DebitNote");
        public static UniqueKey SalesOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesOrder");
        public static UniqueKey PurchaseIndent = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseIndent");
        public static UniqueKey PurchaseOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseOrder");
        public static UniqueKey Grn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Grn");
        public static UniqueKey Dc = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Dc");
        public static UniqueKey Payments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Payments");
        public static UniqueKey Receipts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Receipts");
        public static UniqueKey SalesClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesClaim");
        public static UniqueKey PurchaseClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseClaim");
        public static UniqueKey PurchaseEstimate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseEstimate");
        /// <summary>
        /// Returned by PurchaseContractTemplateProvider.SystemName. SalesContract, two lines down,
        /// is built in the same way.
        /// </summary>
        public static UniqueKey PurchaseContract = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseContract");
        public static UniqueKey SalesEstimate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesEstimate");
        /// <summary>
        /// Returned by SalesContractTemplateProvider.SystemName.
        /// </summary>
        public static UniqueKey SalesContract = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesContract");
        public static UniqueKey SalesOpportunity = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "SalesOpportunity");
        public static UniqueKey PurchaseOpportunity = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "PurchaseOpportunity");
        /// <summary>
        /// Returned by VouchersTemplateProvider.SystemName.
        /// </summary>
        public static UniqueKey Vouchers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Vouchers");
        public static UniqueKey EWayBill = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "EWayBill");
        /// <summary>
        /// A new template type needs a field here in this same form, with its name string equal to
        /// the field name as in every existing entry, and a provider whose SystemName returns it.
        /// </summary>
        public static UniqueKey Items = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Template, "Items");
    }
}
