/*
 * Holds the names the invoice methods are registered and called by, grouped as package, module,
 * method, unique and parameter names. Each is a const string, so it can appear in attributes and
 * switch labels, and every value is all lower case whatever the member's spelling.
 */
namespace Galmelio.Transact.Invoices.Constants
{
    /// <summary>Package of the invoice methods.</summary>
    public static class PackageConstants
    {
        public const string core = "galmelio";
    }

    /// <summary>Module names of the invoice methods.</summary>
    public static class ModuleConstants
    {
        /// <summary>
        /// The nested Misc classes group names under one heading, so callers write
        /// ModuleConstants.Misc.Invoices or InvoiceAction.Misc.getinvoicenextnumber.
        /// </summary>
        public static class Misc
        {
            public const string Invoices = "invoices";
        }
    }

    /// <summary>Method names of the invoice methods.</summary>
    public static class InvoiceAction
    {
        public static class Misc
        {
            public const string getinvoicenextnumber = "getinvoicenextnumber";
            public const string autopendingebitemsforinvoice = "autopendingebitemsforinvoice";
            /// <summary>
            /// Member names here mix cases while the values stay lower case, so nameof a member
            /// gives its mixed-case spelling, not the value.
            /// </summary>
            public const string AutoPendingEBItemsForInvoicebyInvoiceId = "autopendingebitemsforinvoicebyinvoiceid";
            public const string AutoPendingEBDcItemsForInvoice = "autopendingebdcitemsforinvoice";
        }
    }

    /// <summary>Unique names of the invoice methods.</summary>
    public static class UniqueNames
    {
        /// <summary>
        /// Each unique name is galmelio_transact_, a module word and a method word joined by
        /// underscores. For example, the next one is galmelio_transact_ + invoices + _ +
        /// autopendingebitemsforinvoice, the method name of InvoiceAction.Misc. The two orders
        /// names have no method name in InvoiceAction.
        /// </summary>
        public const string galmelio_transact_invoice_getinvoicenextnumber = "galmelio_transact_invoice_getinvoicenextnumber";
        public const string galmelio_transact_invoices_autopendingebitemsforinvoice = "galmelio_transact_invoices_autopendingebitemsforinvoice";
        public const string galmelio_transact_invoices_AutoPendingEBItemsForInvoicebyInvoiceId = "galmelio_transact_invoices_autopendingebitemsforinvoicebyinvoiceid";
        public const string galmelio_transact_invoices_AutoPendingEBDcItemsForInvoice = "galmelio_transact_invoices_autopendingebdcitemsforinvoice";
        public const string galmelio_transact_orders_GetOpportunityEBsByInvoiceId = "galmelio_transact_orders_getopportunityebsbyinvoiceid";
        public const string galmelio_transact_orders_GetEBsDetailsByOrderId = "galmelio_transact_orders_getebsdetailsbyorderid";
    }

    /// <summary>Parameter names of the invoice methods.</summary>
    public static class InvoiceConstants
    {
        public static class Property
        {
            public const string InvoiceDate = "invoicedate";
        }
    }

    /// <summary>Parameter names of the e-way bill item look-ups.</summary>
    public static class EBConstants
    {
        public static class Property
        {
            public const string Term = "term";
            public const string AuthToken = "authtoken";
        }
    }
}
