/*
 * Declares privilege-typed keys as shared static fields on a static class, one per named area.
 * Unlike the sample keys in the other classes, each key puts its own group string where
 * KeyParameters.App would go and uses UniqueType.Privilege, so a key is told apart by both that
 * group and its final name. In all fields except ViewFiscalYears and ViewBanks, the group is the
 * field name without "View" and the final string is the field name itself; for example,
 * ViewLedgers passes ("Ledgers", "ViewLedgers"). The 58 fields are initialized once, before the
 * class's fields are first used.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    /// <summary>
    /// Being static, the class cannot be instantiated, and its keys are read as
    /// RoleSettings.ViewUnits and the like. The fields use target-typed new, which takes UniqueKey
    /// from each field's declared type.
    /// </summary>
    public static class RoleSettings
    {
        /// <summary>
        /// Each line differs from the next only in its group string and its final string. Adding a
        /// privilege means copying a line and changing both, keeping the same Company, ModuleType
        /// and Module arguments and UniqueType.Privilege.
        /// </summary>
        public static UniqueKey ViewUnits = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Units", UniqueType.Privilege, "ViewUnits");
        public static UniqueKey ViewJournalTypes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "JournalTypes", UniqueType.Privilege, "ViewJournalTypes");
        public static UniqueKey ViewSchemeTypes = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SchemeTypes", UniqueType.Privilege, "ViewSchemeTypes");
        public static UniqueKey ViewOfferGroup = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferGroup", UniqueType.Privilege, "ViewOfferGroup");
        public static UniqueKey ViewPaymentMethods = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentMethods", UniqueType.Privilege, "ViewPaymentMethods");
        public static UniqueKey ViewTaxManager = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxManager", UniqueType.Privilege, "ViewTaxManager");
        public static UniqueKey ViewPurchaseClaim = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseClaim", UniqueType.Privilege, "ViewPurchaseClaim");
        public static UniqueKey ViewPurchaseInvoice = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseInvoice", UniqueType.Privilege, "ViewPurchaseInvoice");
        public static UniqueKey ViewPriceLists = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceLists", UniqueType.Privilege, "ViewPriceLists");
        public static UniqueKey ViewSalesClaim = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesClaim", UniqueType.Privilege, "ViewSalesClaim");
        public static UniqueKey ViewSeriesSettings = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SeriesSettings", UniqueType.Privilege, "ViewSeriesSettings");
        public static UniqueKey ViewPurchaseOrder = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseOrder", UniqueType.Privilege, "ViewPurchaseOrder");
        public static UniqueKey ViewVouchers = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vouchers", UniqueType.Privilege, "ViewVouchers");
        public static UniqueKey ViewLedgers = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Ledgers", UniqueType.Privilege, "ViewLedgers");
        /// <summary>
        /// The group is the abbreviation "DC" as it stands, giving the pair ("DC", "ViewDC").
        /// </summary>
        public static UniqueKey ViewDC = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DC", UniqueType.Privilege, "ViewDC");
        public static UniqueKey ViewSalesOrder = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesOrder", UniqueType.Privilege, "ViewSalesOrder");
        public static UniqueKey ViewSalesInvoice = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesInvoice", UniqueType.Privilege, "ViewSalesInvoice");
        /// <summary>
        /// The group here is " Fiscal Years", with a leading space and an inner space, so it does
        /// not follow the "FiscalYears" pattern of the other keys. Anything that matches this key
        /// by its group text needs that exact string.
        /// </summary>
        public static UniqueKey ViewFiscalYears = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, " Fiscal Years", UniqueType.Privilege, "ViewFiscalYears");
        public static UniqueKey ViewTaxClass = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxClass", UniqueType.Privilege, "ViewTaxClass");
        public static UniqueKey ViewTaxCode = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxCode", UniqueType.Privilege, "ViewTaxCode");
        public static UniqueKey ViewHSN = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "HSN", UniqueType.Privilege, "ViewHSN");
        public static UniqueKey ViewTaxSlab = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxSlab", UniqueType.Privilege, "ViewTaxSlab");
        public static UniqueKey ViewPaymentModes = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentModes", UniqueType.Privilege, "ViewPaymentModes");
        public static UniqueKey ViewCoupons = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Coupons", UniqueType.Privilege, "ViewCoupons");
        public static UniqueKey ViewBankBranches = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BankBranches", UniqueType.Privilege, "ViewBankBranches");
        public static UniqueKey ViewMeterGroups = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MeterGroups", UniqueType.Privilege, "ViewMeterGroups");
        public static UniqueKey ViewProducts = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Products", UniqueType.Privilege, "ViewProducts");
        public static UniqueKey ViewLedgerGroups = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerGroups", UniqueType.Privilege, "ViewLedgerGroups");
        public static UniqueKey ViewTaxAgency = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxAgency", UniqueType.Privilege, "ViewTaxAgency");
        /// <summary>
        /// The group keeps the lower-case start of the field name, "balanceSheetIndexing", and the
        /// final string is "ViewbalanceSheetIndexing". Case is carried exactly as written in both.
        /// </summary>
        public static UniqueKey ViewbalanceSheetIndexing = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "balanceSheetIndexing", UniqueType.Privilege, "ViewbalanceSheetIndexing");
        public static UniqueKey ViewItems = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Items", UniqueType.Privilege, "ViewItems");
        public static UniqueKey ViewGRN = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "GRN", UniqueType.Privilege, "ViewGRN");
        /// <summary>
        /// InternalTransfer through TCSContacts follow the usual pattern, each group being the
        /// field name without "View".
        /// </summary>
        public static UniqueKey ViewInternalTransfer= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "InternalTransfer", UniqueType.Privilege, "ViewInternalTransfer");
        public static UniqueKey ViewLedgerTypes= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerTypes", UniqueType.Privilege, "ViewLedgerTypes");
        public static UniqueKey ViewCouponItems= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponItems", UniqueType.Privilege, "ViewCouponItems");
        public static UniqueKey ViewIncentiveTypes= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "IncentiveTypes", UniqueType.Privilege, "ViewIncentiveTypes");
        public static UniqueKey ViewOfferProviders= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferProviders", UniqueType.Privilege, "ViewOfferProviders");
        public static UniqueKey ViewSalesEstimate= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesEstimate", UniqueType.Privilege, "ViewSalesEstimate");
        public static UniqueKey ViewTCSContacts= new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TCSContacts", UniqueType.Privilege, "ViewTCSContacts");
        public static UniqueKey ViewLedgerPostingRules =new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerPostingRules", UniqueType.Privilege, "ViewLedgerPostingRules");
        public static UniqueKey ViewPriceCodes = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodes", UniqueType.Privilege, "ViewPriceCodes");
        /// <summary>
        /// ViewReceipt uses the singular group "Receipt", while ViewPayments below uses the plural
        /// "Payments", so text lookups must use each spelling as written.
        /// </summary>
        public static UniqueKey ViewReceipt = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Receipt", UniqueType.Privilege, "ViewReceipt");
        public static UniqueKey ViewPayments = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Payments", UniqueType.Privilege, "ViewPayments");
        public static UniqueKey ViewPurchaseReturn = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseReturn", UniqueType.Privilege, "ViewPurchaseReturn");
        public static UniqueKey ViewPaymentTerms = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTerms", UniqueType.Privilege, "ViewPaymentTerms");
        /// <summary>
        /// "CreditNote" is singular but "DebitNotes" below is plural. These privilege groups are
        /// separate from the JournalTypes keys of similar text, which use KeyParameters.App and
        /// UniqueType.Sample instead.
        /// </summary>
        public static UniqueKey ViewCreditNote = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditNote", UniqueType.Privilege, "ViewCreditNote");
        public static UniqueKey ViewDebitNotes = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DebitNotes", UniqueType.Privilege, "ViewDebitNotes");
        public static UniqueKey ViewItemGroups = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemGroups", UniqueType.Privilege, "ViewItemGroups");
        /// <summary>
        /// TemplateRules, PaymentTermRules and OrderApprovalRules use plural groups, while
        /// PriceCodeRule and CreditLimitRule below are singular. Each string must be matched
        /// exactly as written.
        /// </summary>
        public static UniqueKey ViewTemplateRules = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateRules", UniqueType.Privilege, "ViewTemplateRules");
        public static UniqueKey ViewPaymentTermRules = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTermRules", UniqueType.Privilege, "ViewPaymentTermRules");
        public static UniqueKey ViewOrderApprovalRules = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OrderApprovalRules", UniqueType.Privilege, "ViewOrderApprovalRules");
        public static UniqueKey ViewPriceCodeRule = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodeRule", UniqueType.Privilege, "ViewPriceCodeRule");
        public static UniqueKey ViewOffers = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Offers", UniqueType.Privilege, "ViewOffers");
        public static UniqueKey ViewDiscountItems = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DiscountItems", UniqueType.Privilege, "ViewDiscountItems");
        public static UniqueKey ViewCreditLimitRule = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditLimitRule", UniqueType.Privilege, "ViewCreditLimitRule");
        public static UniqueKey ViewItemTaxRules = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemTaxRules", UniqueType.Privilege, "ViewItemTaxRules");
        /// <summary>
        /// Its final string is "Banks" rather than the field name "ViewBanks", so the pair is
        /// ("Banks", "Banks"). Code that looks up this privilege by its final string must use
        /// "Banks".
        /// </summary>
        public static UniqueKey ViewBanks = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Banks", UniqueType.Privilege, "Banks");
        /// <summary>
        /// This is the last key in the class. A new privilege added after it needs its own group
        /// and final strings, since a field with the same arguments as an existing one would be
        /// built from identical inputs.
        /// </summary>
        public static UniqueKey ViewExpenseItem = new (KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.Privilege, "ViewExpenseItem");
    }
}
