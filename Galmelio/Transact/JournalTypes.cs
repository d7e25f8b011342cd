/*
 * Defines the journal-type keys as shared static fields, one per named journal kind, for the rest
 * of the program to read instead of building its own. Each of the 28 keys passes the same four
 * KeyParameters values and UniqueType.Sample to the UniqueKey constructor, so two keys differ only
 * in their final name string. The field initializers run once, before the class's fields are first
 * used. The KeyParameters arguments are evaluated at that point.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    /// <summary>
    /// Has only static members, so the keys are read as JournalTypes.Sales and so on without
    /// creating an instance. Each name string here matches its field name exactly; for example, the
    /// field Sales carries "Sales".
    /// </summary>
    public class JournalTypes
    {
        /// <summary>
        /// The final string is the only argument that changes from line to line. Adding a journal
        /// type means copying a line and giving it a new final string, because two fields with the
        /// same string would be built from identical inputs.
        /// </summary>
        public static UniqueKey CreditNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "CreditNote");
        public static UniqueKey DebitNote = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "DebitNote");
        public static UniqueKey Journals = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Journals");
        /// <summary>
        /// Receipt keys for cash, cheque, online, NEFT, RTGS, card and fund transfer are followed
        /// by adjustment and multiple receipts. The payment block below repeats the same
        /// instruments in the same order.
        /// </summary>
        public static UniqueKey CashReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "CashReceipt");
        public static UniqueKey ChequeReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "ChequeReceipt");
        public static UniqueKey OnlineReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "OnlineReceipt");
        public static UniqueKey NeftReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "NeftReceipt");
        public static UniqueKey RtgsReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "RtgsReceipt");
        public static UniqueKey CardReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "CardReceipt");
        public static UniqueKey FundTransferReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "FundTransferReceipt");
        public static UniqueKey ReceiptAdjustment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "ReceiptAdjustment");
        public static UniqueKey MultipleReceipts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "MultipleReceipts");
        public static UniqueKey CashPayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "CashPayment");
        public static UniqueKey ChequePayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "ChequePayment");
        public static UniqueKey OnlinePayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "OnlinePayment");
        public static UniqueKey NeftPayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "NeftPayment");
        public static UniqueKey RtgsPayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "RtgsPayment");
        public static UniqueKey CardPayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "CardPayment");
        public static UniqueKey FundTransferPayment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "FundTransferPayment");
        public static UniqueKey PaymentAdjustment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "PaymentAdjustment");
        /// <summary>
        /// The final string "MultiplePayments" and every other argument are identical to those of
        /// PaymentModes.MultiplePayments, so the two fields in different classes are built from the
        /// same inputs.
        /// </summary>
        public static UniqueKey MultiplePayments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "MultiplePayments");
        public static UniqueKey Purchases = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Purchases");
        public static UniqueKey SalesReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "SalesReturn");
        public static UniqueKey Sales = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Sales");
        public static UniqueKey PurchaseReturn = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "PurchaseReturn");
        /// <summary>
        /// The UPI keys sit apart from the other instruments. The payment one is plural,
        /// "UPIPayments", while CashPayment and the rest are singular, so lookups by text must use
        /// that spelling.
        /// </summary>
        public static UniqueKey UPIReceipt = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "UPIReceipt");
        public static UniqueKey UPIPayments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "UPIPayments");
        /// <summary>
        /// ExciseSales is a separate key from Sales. The two share every argument except the final
        /// string.
        /// </summary>
        public static UniqueKey ExciseSales = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "ExciseSales");
    }
}
