/*
 * Declares the Transact module's report keys as static fields of one class, each a UniqueKey built
 * from the shared company, module type and module parameters plus a name. Every key passes its
 * name string twice, once as the name and again as the final text argument, and uses
 * UniqueType.COG, so within this class the keys differ only by that string. Callers read the
 * fields directly. There are no methods, and each key is created once when the type is initialized
 * rather than on each read.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

using Unibase.Platform;

using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
	/// <summary>
	/// Holds only static fields, so it is never instantiated. The runtime runs the field
	/// initializers below once, in textual order, before the first static field is read. With no
	/// static constructor, that may happen earlier than first use, so every key is built from
	/// whatever KeyParameters yields at that moment, not at the time of each later read.
	/// </summary>
	public static class Reports
	{

		/// <summary>
		/// Every field follows this pattern. The three KeyParameters arguments are the same in all
		/// of them, the first string is the name, UniqueType.COG is the kind, and the last string
		/// repeats the name. To add a key, copy a line and change both strings together. In each
		/// existing line the field name matches the string exactly; for example,
		/// Sales_Estimate_Report passes "Sales_Estimate_Report" twice.
		/// </summary>
		public static UniqueKey Sales_Estimate_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Sales_Estimate_Report", UniqueType.COG, "Sales_Estimate_Report");
		public static UniqueKey Units = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Units", UniqueType.COG, "Units");
		public static UniqueKey JournalTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "JournalTypes", UniqueType.COG, "JournalTypes");
		public static UniqueKey SchemeTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SchemeTypes", UniqueType.COG, "SchemeTypes");
		public static UniqueKey OfferGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferGroup", UniqueType.COG, "OfferGroup");
		public static UniqueKey PaymentMethod = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentMethod", UniqueType.COG, "PaymentMethod");
		public static UniqueKey TaxManager = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxManager", UniqueType.COG, "TaxManager");
		public static UniqueKey PurchaseClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseClaim", UniqueType.COG, "PurchaseClaim");
		public static UniqueKey PurchaseInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseInvoice", UniqueType.COG, "PurchaseInvoice");
		public static UniqueKey PriceLists = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceLists", UniqueType.COG, "PriceLists");
		public static UniqueKey SalesClaim = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesClaim", UniqueType.COG, "SalesClaim");
		/// <summary>
		/// The string is passed verbatim, so suffixes like _Report here are part of the key text.
		/// Renaming only the field leaves the key unchanged, while editing the string changes the
		/// key that callers of this field receive.
		/// </summary>
		public static UniqueKey Series_Settings_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Series_Settings_Report", UniqueType.COG, "Series_Settings_Report");
		public static UniqueKey PurchaseOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseOrder", UniqueType.COG, "PurchaseOrder");
		public static UniqueKey Vouchers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vouchers", UniqueType.COG, "Vouchers");
		public static UniqueKey Ledgers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Ledgers", UniqueType.COG, "Ledgers");
		public static UniqueKey DC = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DC", UniqueType.COG, "DC");
		public static UniqueKey SalesOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesOrder", UniqueType.COG, "SalesOrder");
		public static UniqueKey SalesInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesInvoice", UniqueType.COG, "SalesInvoice");
		public static UniqueKey FiscalYears = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "FiscalYears", UniqueType.COG, "FiscalYears");
		/// <summary>
		/// TaxClass, TaxCode, HSN and TaxSlab sit together but are independent keys. No initializer
		/// reads another field, so their order only decides the sequence in which they are created.
		/// </summary>
		public static UniqueKey TaxClass = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxClass", UniqueType.COG, "TaxClass");
		public static UniqueKey TaxCode = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxCode", UniqueType.COG, "TaxCode");
		public static UniqueKey HSN = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "HSN", UniqueType.COG, "HSN");
		public static UniqueKey TaxSlab = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxSlab", UniqueType.COG, "TaxSlab");
		public static UniqueKey LedgerTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerTypes", UniqueType.COG, "LedgerTypes");
		public static UniqueKey CouponRequests = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponRequests", UniqueType.COG, "CouponRequests");
		public static UniqueKey BankBranch = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BankBranch", UniqueType.COG, "BankBranch");
		public static UniqueKey MeterGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MeterGroups", UniqueType.COG, "MeterGroups");
		public static UniqueKey Products = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Products", UniqueType.COG, "Products");
		public static UniqueKey LedgerGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerGroups", UniqueType.COG, "LedgerGroups");
		public static UniqueKey TaxAgency = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaxAgency", UniqueType.COG, "TaxAgency");
		/// <summary>
		/// This key uses a lower-case _rpt suffix, unlike the _Report suffix on other fields. The
		/// string must stay exactly as written for the key to keep its current text.
		/// </summary>
		public static UniqueKey BalanceSheetIndex_rpt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "BalanceSheetIndex_rpt", UniqueType.COG, "BalanceSheetIndex_rpt");
		public static UniqueKey Items = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Items", UniqueType.COG, "Items");
		public static UniqueKey GRN = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "GRN", UniqueType.COG, "GRN");
		public static UniqueKey StockTransfer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "StockTransfer", UniqueType.COG, "StockTransfer");
		public static UniqueKey CouponItems = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponItems", UniqueType.COG, "CouponItems");
		public static UniqueKey IncentiveTypes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "IncentiveTypes", UniqueType.COG, "IncentiveTypes");
		public static UniqueKey OfferProviders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OfferProviders", UniqueType.COG, "OfferProviders");
		public static UniqueKey TCSContactsReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TCSContactsReport", UniqueType.COG, "TCSContactsReport");
		public static UniqueKey LedgerPostingRule = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LedgerPostingRule", UniqueType.COG, "LedgerPostingRule");
		public static UniqueKey PriceCodes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodes", UniqueType.COG, "PriceCodes");
		public static UniqueKey Receipts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Receipts", UniqueType.COG, "Receipts");
		/// <summary>
		/// The _Transact suffix is inside the string as well, so this key's text is
		/// Payments_Transact and not Payments.
		/// </summary>
		public static UniqueKey Payments_Transact = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Payments_Transact", UniqueType.COG, "Payments_Transact");
		public static UniqueKey SalesReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SalesReturn", UniqueType.COG, "SalesReturn");
		public static UniqueKey PurchaseReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PurchaseReturn", UniqueType.COG, "PurchaseReturn");
		public static UniqueKey PaymentTerms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTerms", UniqueType.COG, "PaymentTerms");
		/// <summary>
		/// CreditNote is singular while DebitNotes below is plural, in both field name and string.
		/// Any code that builds the same text elsewhere must match each spelling exactly.
		/// </summary>
		public static UniqueKey CreditNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditNote", UniqueType.COG, "CreditNote");
		public static UniqueKey DebitNotes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DebitNotes", UniqueType.COG, "DebitNotes");
		public static UniqueKey ItemGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemGroups", UniqueType.COG, "ItemGroups");
		/// <summary>
		/// The rule keys from here down mix singular and plural forms: TemplateRules,
		/// PaymentTermRule, OrderApprovalRules, PriceCodeRule_Report, CreditLimitRule and
		/// ItemTaxRules. Each string matches its field name, so copy the exact form when referring
		/// to one.
		/// </summary>
		public static UniqueKey TemplateRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateRules", UniqueType.COG, "TemplateRules");
		public static UniqueKey PaymentTermRule = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PaymentTermRule", UniqueType.COG, "PaymentTermRule");
		public static UniqueKey OrderApprovalRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "OrderApprovalRules", UniqueType.COG, "OrderApprovalRules");
		public static UniqueKey PriceCodeRule_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PriceCodeRule_Report", UniqueType.COG, "PriceCodeRule_Report");
		public static UniqueKey Offers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Offers", UniqueType.COG, "Offers");
		public static UniqueKey DiscountItems = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "DiscountItems", UniqueType.COG, "DiscountItems");
		public static UniqueKey CreditLimitRule = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CreditLimitRule", UniqueType.COG, "CreditLimitRule");
		public static UniqueKey ItemTaxRules = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ItemTaxRules", UniqueType.COG, "ItemTaxRules");
		public static UniqueKey Bank = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Bank", UniqueType.COG, "Bank");
		/// <summary>
		/// This is the last key. New keys can be added anywhere in the list, because each
		/// initializer uses only KeyParameters and literals, so position affects nothing but
		/// creation order.
		/// </summary>
		public static UniqueKey ExpenseItem_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem_Report", UniqueType.COG, "ExpenseItem_Report");

	}

}
