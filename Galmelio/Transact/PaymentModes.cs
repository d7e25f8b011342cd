/*
 * Defines ten payment-mode keys as shared static fields, built like the journal-type keys from the
 * same four KeyParameters values and UniqueType.Sample with a distinct final name each. The modes
 * match the receipt and payment instruments in JournalTypes, but the strings differ: "Cash" here,
 * against "CashReceipt" and "CashPayment" there.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    public class PaymentModes
    {
        public static UniqueKey Cash = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Cash");
        public static UniqueKey Cheque = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Cheque");
        public static UniqueKey Online = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Online");
        public static UniqueKey Neft = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Neft");
        public static UniqueKey Rtgs = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Rtgs");
        public static UniqueKey FundTransfer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "FundTransfer");
        public static UniqueKey Adjustment = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Adjustment");
        public static UniqueKey Upi = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Upi");
        /// <summary>
        /// Spelled in the plural as "Cards", unlike "CardReceipt" and "CardPayment" among the
        /// journal types.
        /// </summary>
        public static UniqueKey Cards = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "Cards");
        /// <summary>
        /// Takes the same arguments as JournalTypes.MultiplePayments, including the final string.
        /// </summary>
        public static UniqueKey MultiplePayments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "MultiplePayments");
    }
}
