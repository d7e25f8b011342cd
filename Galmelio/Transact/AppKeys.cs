/*
 * Holds a fixed set of UniqueKey values as public static fields, so callers reuse one field per
 * configuration area instead of building the key each time. Every key is built from the same three
 * KeyParameters members, a name literal, UniqueType.jsonConfig, and that same literal again, so
 * the keys differ only by name. The fields get their values from static initializers when the
 * class is initialized. The class has no methods and keeps no other state, so there is no call
 * order to follow.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    /// <summary>
    /// Static class containing static instances of <see cref="UniqueKey"/> type for reuse.
    /// </summary>
    public static class AppKeys
    {
        /// <summary>
        /// The two string arguments are the same literal in every field of this class. That
        /// literal, not the field name, is what reaches the constructor. Renaming a field leaves
        /// its key's arguments unchanged, while editing a literal changes what every user of that
        /// field receives. A new entry should copy this line's shape and change only the name, in
        /// both places.
        /// </summary>
        public static UniqueKey SeriesSettings = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SeriesSettings", UniqueType.jsonConfig, "SeriesSettings");

        /// <summary>
        /// No initializer reads another field of this class; each uses only KeyParameters members,
        /// literals and an enum value. Their textual order therefore has no effect on the result,
        /// and fields can be moved or grouped without changing any key.
        /// </summary>
        public static UniqueKey Units = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Units", UniqueType.jsonConfig, "Units");

        public static UniqueKey OfferGroup = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferGroup", UniqueType.jsonConfig, "OfferGroup");

        public static UniqueKey JournalTypes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "JournalTypes", UniqueType.jsonConfig, "JournalTypes");

        public static UniqueKey SchemeTypes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SchemeTypes", UniqueType.jsonConfig, "SchemeTypes");

        /// <summary>
        /// KeyParameters.Company, ModuleType and Module are read once, when this initializer runs
        /// during class initialization, not on each access to PaymentMethods. Whatever those
        /// members hold at that moment is what goes into the key.
        /// </summary>
        public static UniqueKey PaymentMethods = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentMethods", UniqueType.jsonConfig, "PaymentMethods");

        public static UniqueKey TaxManager = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxManager", UniqueType.jsonConfig, "TaxManager");

        public static UniqueKey PurchaseClaim = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseClaim", UniqueType.jsonConfig, "PurchaseClaim");

        /// <summary>
        /// Every key here, whatever its name, passes UniqueType.jsonConfig as its fifth argument. A
        /// key of any other UniqueType would need a different argument on its own line, because
        /// nothing in this class sets the type per entry.
        /// </summary>
        public static UniqueKey PurchaseInvoice = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseInvoice", UniqueType.jsonConfig, "PurchaseInvoice");

        public static UniqueKey PriceLists = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceLists", UniqueType.jsonConfig, "PriceLists");

        public static UniqueKey SalesClaim = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesClaim", UniqueType.jsonConfig, "SalesClaim");

        public static UniqueKey SalesEstimate = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesEstimate", UniqueType.jsonConfig, "SalesEstimate");

        public static UniqueKey PurchaseOrder = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseOrder", UniqueType.jsonConfig, "PurchaseOrder");

        public static UniqueKey Vouchers = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vouchers", UniqueType.jsonConfig, "Vouchers");

        public static UniqueKey Ledgers = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Ledgers", UniqueType.jsonConfig, "Ledgers");

        /// <summary>
        /// DC is kept exactly as the two-letter literal "DC" in both string arguments. Spelling it
        /// out in either place would pass different arguments to the constructor for every user of
        /// this field.
        /// </summary>
        public static UniqueKey DC = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DC", UniqueType.jsonConfig, "DC");

        public static UniqueKey SalesOrder = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesOrder", UniqueType.jsonConfig, "SalesOrder");

        public static UniqueKey SalesInvoice = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesInvoice", UniqueType.jsonConfig, "SalesInvoice");

        public static UniqueKey FiscalYears = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "FiscalYears", UniqueType.jsonConfig, "FiscalYears");

        public static UniqueKey TaxClass = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxClass", UniqueType.jsonConfig, "TaxClass");

        public static UniqueKey TaxCode = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxCode", UniqueType.jsonConfig, "TaxCode");

        /// <summary>
        /// HSN, like DC and GRN, is a short upper-case literal used as written. Code that needs
        /// this key should reference the field rather than retype the literal.
        /// </summary>
        public static UniqueKey HSN = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "HSN", UniqueType.jsonConfig, "HSN");

        public static UniqueKey Items = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Items", UniqueType.jsonConfig, "Items");

        public static UniqueKey TaxSlab = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxSlab", UniqueType.jsonConfig, "TaxSlab");

        public static UniqueKey PaymentModes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentModes", UniqueType.jsonConfig, "PaymentModes");

        public static UniqueKey BankBranches = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BankBranches", UniqueType.jsonConfig, "BankBranches");

        public static UniqueKey MeterGroups = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MeterGroups", UniqueType.jsonConfig, "MeterGroups");

        public static UniqueKey Products = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Products", UniqueType.jsonConfig, "Products");

        public static UniqueKey LedgerGroups = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerGroups", UniqueType.jsonConfig, "LedgerGroups");

        public static UniqueKey TaxAgency = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxAgency", UniqueType.jsonConfig, "TaxAgency");

        public static UniqueKey BalanceSheetIndexing = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BalanceSheetIndexing", UniqueType.jsonConfig, "BalanceSheetIndexing");

        /// <summary>
        /// GRN follows the same pattern as its neighbours. Only the literal distinguishes it, so
        /// two fields given the same literal would yield keys built from identical arguments.
        /// </summary>
        public static UniqueKey GRN = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "GRN", UniqueType.jsonConfig, "GRN");

        public static UniqueKey InternalTransfer = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "InternalTransfer", UniqueType.jsonConfig, "InternalTransfer");

        public static UniqueKey LedgerTypes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerTypes", UniqueType.jsonConfig, "LedgerTypes");

        public static UniqueKey CouponItems = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponItems", UniqueType.jsonConfig, "CouponItems");

        public static UniqueKey IncentiveTypes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "IncentiveTypes", UniqueType.jsonConfig, "IncentiveTypes");

        public static UniqueKey OfferProviders = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferProviders", UniqueType.jsonConfig, "OfferProviders");

        /// <summary>
        /// TCSContacts mixes an upper-case prefix with a plural word. The literal matches the field
        /// name character for character, as every entry in this class does, and any new entry
        /// should keep that match.
        /// </summary>
        public static UniqueKey TCSContacts = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TCSContacts", UniqueType.jsonConfig, "TCSContacts");

        public static UniqueKey LedgerPostingRules = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerPostingRules", UniqueType.jsonConfig, "LedgerPostingRules");

        /// <summary>
        /// PriceCodes here and PriceCodeRule further down are separate literals, and so separate
        /// keys. One is not derived from the other, so changing either literal leaves the other
        /// untouched.
        /// </summary>
        public static UniqueKey PriceCodes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodes", UniqueType.jsonConfig, "PriceCodes");

        public static UniqueKey Receipt = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Receipt", UniqueType.jsonConfig, "Receipt");

        /// <summary>
        /// The literals mix singular and plural forms, as Receipt just above Payments shows. Each
        /// is used as written, so callers must take the field rather than rebuild a name from a
        /// pattern.
        /// </summary>
        public static UniqueKey Payments = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Payments", UniqueType.jsonConfig, "Payments");

        public static UniqueKey SalesReturn = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesReturn", UniqueType.jsonConfig, "SalesReturn");

        public static UniqueKey PurchaseReturn = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseReturn", UniqueType.jsonConfig, "PurchaseReturn");

        public static UniqueKey PaymentTerms = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTerms", UniqueType.jsonConfig, "PaymentTerms");

        /// <summary>
        /// CreditNote is singular while DebitNotes below is plural. Making the two match would
        /// change one of the literals, and with it the arguments of that key.
        /// </summary>
        public static UniqueKey CreditNote = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditNote", UniqueType.jsonConfig, "CreditNote");

        public static UniqueKey DebitNotes = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DebitNotes", UniqueType.jsonConfig, "DebitNotes");

        public static UniqueKey ItemGroups = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemGroups", UniqueType.jsonConfig, "ItemGroups");

        public static UniqueKey TemplateRules = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateRules", UniqueType.jsonConfig, "TemplateRules");

        public static UniqueKey PaymentTermRules = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTermRules", UniqueType.jsonConfig, "PaymentTermRules");

        /// <summary>
        /// OrderApprovalRules, like the other rule keys around it, is built the same way as the
        /// data keys. The rule-like names get no different KeyParameters or UniqueType.
        /// </summary>
        public static UniqueKey OrderApprovalRules = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OrderApprovalRules", UniqueType.jsonConfig, "OrderApprovalRules");

        public static UniqueKey PriceCodeRule = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodeRule", UniqueType.jsonConfig, "PriceCodeRule");

        public static UniqueKey Offers = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Offers", UniqueType.jsonConfig, "Offers");

        public static UniqueKey DiscountItems = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DiscountItems", UniqueType.jsonConfig, "DiscountItems");

        /// <summary>
        /// CreditLimitRule is singular, unlike ItemTaxRules that follows. As elsewhere, each
        /// literal stands as written.
        /// </summary>
        public static UniqueKey CreditLimitRule = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditLimitRule", UniqueType.jsonConfig, "CreditLimitRule");

        public static UniqueKey ItemTaxRules = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemTaxRules", UniqueType.jsonConfig, "ItemTaxRules");

        public static UniqueKey Banks = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Banks", UniqueType.jsonConfig, "Banks");

        /// <summary>
        /// ExpenseItem is the last entry, but there is no ordering rule, so a new key can go
        /// anywhere in the class. Nothing here rejects a second field with a literal already in
        /// use, so checking for a duplicate name means reading the list.
        /// </summary>
        public static UniqueKey ExpenseItem = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.jsonConfig, "ExpenseItem");
    }
}
