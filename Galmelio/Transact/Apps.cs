/*
 * Builds one UniqueKey per module name and exposes each as a public static field, so other code
 * can use Apps.SalesInvoice, Apps.Ledgers and the rest instead of building the key itself. Every
 * entry passes the same three KeyParameters members and UniqueType.Module, and entries differ only
 * in the string literal, which each one passes twice. The static initializer sets the fields once,
 * in the order they are declared, before any of them is first read. The class has no methods and
 * no other state, so every caller that names a field shares the one key object stored there.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    /// <summary>
    /// Being static, the class can't be instantiated or inherited, so the keys are reached only
    /// through the type name. There is no explicit static constructor, so the runtime may run these
    /// field initializers at any point before the first field is read, not necessarily at the
    /// moment of first access.
    /// </summary>
    public static class Apps
    {
        /// <summary>
        /// Argument pattern used by every line below: Company, ModuleType and Module from
        /// KeyParameters, then the literal, then UniqueType.Module, then the same literal again.
        /// Only the literal goes into the key, not the field name. Renaming the field leaves the
        /// key unchanged, while editing the literal changes the key for every caller of that field.
        /// </summary>
        public static UniqueKey EWayBill = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "EWayBill", UniqueType.Module, "EWayBill");
        /// <summary>
        /// The initializer builds the keys in this declaration order. No entry reads another field
        /// of Apps, only KeyParameters and UniqueType, so moving a line up or down changes when its
        /// key is built but not what it contains.
        /// </summary>
        public static UniqueKey SeriesSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SeriesSettings", UniqueType.Module, "SeriesSettings");
        public static UniqueKey SalesContract = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesContract", UniqueType.Module, "SalesContract");
        public static UniqueKey Items = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Items", UniqueType.Module, "Items");
        public static UniqueKey Units = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Units", UniqueType.Module, "Units");
        public static UniqueKey PriceLists = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceLists", UniqueType.Module, "PriceLists");
        public static UniqueKey OfferGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferGroup", UniqueType.Module, "OfferGroup");
        /// <summary>
        /// If the UniqueKey constructor throws for any one entry, the whole type initializer fails.
        /// From then on, every access to any field of Apps throws TypeInitializationException for
        /// the rest of the application domain, including entries declared above the failing one.
        /// </summary>
        public static UniqueKey JournalTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "JournalTypes", UniqueType.Module, "JournalTypes");
        public static UniqueKey Vouchers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vouchers", UniqueType.Module, "Vouchers");
        public static UniqueKey Offers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Offers", UniqueType.Module, "Offers");
        public static UniqueKey SchemeTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SchemeTypes", UniqueType.Module, "SchemeTypes");
        public static UniqueKey PaymentMethods = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentMethods", UniqueType.Module, "PaymentMethods");
        public static UniqueKey Banks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Banks", UniqueType.Module, "Banks");
        /// <summary>
        /// The KeyParameters members are read while the initializer runs, once per entry. Reading
        /// Apps.TaxManager again later returns the same stored key and does not call the UniqueKey
        /// constructor again.
        /// </summary>
        public static UniqueKey TaxManager = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxManager", UniqueType.Module, "TaxManager");
        public static UniqueKey PurchaseClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseClaim", UniqueType.Module, "PurchaseClaim");
        public static UniqueKey PurchaseInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseInvoice", UniqueType.Module, "PurchaseInvoice");
        public static UniqueKey SalesClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesClaim", UniqueType.Module, "SalesClaim");
        public static UniqueKey SalesEstimate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesEstimate", UniqueType.Module, "SalesEstimate");
        public static UniqueKey PurchaseEstimate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseEstimate", UniqueType.Module, "PurchaseEstimate");
        public static UniqueKey PurchaseContract = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseContract", UniqueType.Module, "PurchaseContract");
        public static UniqueKey PurchaseOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseOrder", UniqueType.Module, "PurchaseOrder");
        public static UniqueKey Ledgers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Ledgers", UniqueType.Module, "Ledgers");
        /// <summary>
        /// The literal stays exactly "DC", as written. Spelling it out more fully here would hand
        /// the constructor different text and so build a different key for every user of Apps.DC.
        /// </summary>
        public static UniqueKey DC = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DC", UniqueType.Module, "DC");
        public static UniqueKey SalesOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesOrder", UniqueType.Module, "SalesOrder");
        public static UniqueKey PurchaseIndent = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseIndent", UniqueType.Module, "PurchaseIndent");
        public static UniqueKey SalesInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesInvoice", UniqueType.Module, "SalesInvoice");
        public static UniqueKey FiscalYears = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "FiscalYears", UniqueType.Module, "FiscalYears");
        public static UniqueKey TaxClass = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxClass", UniqueType.Module, "TaxClass");
        public static UniqueKey TaxCode = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxCode", UniqueType.Module, "TaxCode");
        /// <summary>
        /// HSN, like GRN and TCSContacts further down, passes an upper-case literal as written. A
        /// new entry that differs only in letter case still passes a different string to the
        /// constructor.
        /// </summary>
        public static UniqueKey HSN = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "HSN", UniqueType.Module, "HSN");
        public static UniqueKey TaxSlab = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxSlab", UniqueType.Module, "TaxSlab");
        public static UniqueKey PaymentModes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentModes", UniqueType.Module, "PaymentModes");
        public static UniqueKey Receipts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Receipts", UniqueType.Module, "Receipts");
        public static UniqueKey BankBranches = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BankBranches", UniqueType.Module, "BankBranches");
        public static UniqueKey MeterGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MeterGroups", UniqueType.Module, "MeterGroups");
        public static UniqueKey Products = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Products", UniqueType.Module, "Products");
        public static UniqueKey LedgerGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerGroups", UniqueType.Module, "LedgerGroups");
        public static UniqueKey TaxAgency = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxAgency", UniqueType.Module, "TaxAgency");
        public static UniqueKey BalanceSheetIndexing = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BalanceSheetIndexing", UniqueType.Module, "BalanceSheetIndexing");
        public static UniqueKey GRN = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "GRN", UniqueType.Module, "GRN");
        /// <summary>
        /// Two-word names such as InternalTransfer keep their words joined with no separator. Both
        /// literals in an entry must match each other character for character to keep the pattern
        /// every other line follows.
        /// </summary>
        public static UniqueKey InternalTransfer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "InternalTransfer", UniqueType.Module, "InternalTransfer");
        public static UniqueKey LedgerTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerTypes", UniqueType.Module, "LedgerTypes");
        public static UniqueKey CouponItems = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponItems", UniqueType.Module, "CouponItems");
        public static UniqueKey IncentiveTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "IncentiveTypes", UniqueType.Module, "IncentiveTypes");
        public static UniqueKey OfferProviders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferProviders", UniqueType.Module, "OfferProviders");
        public static UniqueKey TCSContacts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TCSContacts", UniqueType.Module, "TCSContacts");
        /// <summary>
        /// LedgerPostingRules, CreditLimitRule and the rule entries below are plain keys like the
        /// rest. Nothing in this class links a rule key to any other key; each field stands alone.
        /// </summary>
        public static UniqueKey LedgerPostingRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerPostingRules", UniqueType.Module, "LedgerPostingRules");
        public static UniqueKey CreditLimitRule = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditLimitRule", UniqueType.Module, "CreditLimitRule");
        public static UniqueKey PriceCodes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodes", UniqueType.Module, "PriceCodes");
        public static UniqueKey Payments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Payments", UniqueType.Module, "Payments");
        public static UniqueKey SalesReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesReturn", UniqueType.Module, "SalesReturn");
        public static UniqueKey PurchaseReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseReturn", UniqueType.Module, "PurchaseReturn");
        public static UniqueKey PaymentTerms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTerms", UniqueType.Module, "PaymentTerms");
        public static UniqueKey CreditNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditNote", UniqueType.Module, "CreditNote");
        /// <summary>
        /// Names mix plural and singular, as DebitNotes beside CreditNote and ExpenseItem beside
        /// Items. Each literal is used exactly as written, so making the forms consistent would
        /// change the text of those keys.
        /// </summary>
        public static UniqueKey DebitNotes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DebitNotes", UniqueType.Module, "DebitNotes");
        public static UniqueKey ItemGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemGroups", UniqueType.Module, "ItemGroups");
        /// <summary>
        /// TemplateRules, PaymentTermRules, OrderApprovalRules and PriceCodeRules are declared
        /// together here, but grouping has no effect on the keys. Only the literal and the shared
        /// arguments decide what each one holds.
        /// </summary>
        public static UniqueKey TemplateRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateRules", UniqueType.Module, "TemplateRules");
        public static UniqueKey PaymentTermRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTermRules", UniqueType.Module, "PaymentTermRules");
        public static UniqueKey OrderApprovalRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OrderApprovalRules", UniqueType.Module, "OrderApprovalRules");
        public static UniqueKey PriceCodeRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodeRules", UniqueType.Module, "PriceCodeRules");
        public static UniqueKey DiscountItems = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DiscountItems", UniqueType.Module, "DiscountItems");
        public static UniqueKey ItemTaxRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemTaxRules", UniqueType.Module, "ItemTaxRules");
        public static UniqueKey ExpenseItem = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.Module, "ExpenseItem");
        /// <summary>
        /// Entries ending in Provider, such as CampaignRulePostProvider here and OfferProviders
        /// above, are also built with UniqueType.Module. This class draws no distinction between
        /// them and the other entries.
        /// </summary>
        public static UniqueKey CampaignRulePostProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CampaignRulePostProvider", UniqueType.Module, "CampaignRulePostProvider");
        public static UniqueKey PurchaseOpportunity = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseOpportunity", UniqueType.Module, "PurchaseOpportunity");
        /// <summary>
        /// To add a module, copy one of these lines and give the field and both literals the same
        /// new name. Keep the three KeyParameters arguments and UniqueType.Module so the new key is
        /// built the same way as every other entry.
        /// </summary>
        public static UniqueKey SalesOpportunity = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesOpportunity", UniqueType.Module, "SalesOpportunity");
    
        /// <summary>
        /// LActionProvider follows a blank line but is built like the entries above. It is declared
        /// last, so the initializer builds it after SalesOpportunity and it is the final field set
        /// before the class is ready.
        /// </summary>
        public static UniqueKey LActionProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LActionProvider", UniqueType.Module, "LActionProvider");
    }
    
}
