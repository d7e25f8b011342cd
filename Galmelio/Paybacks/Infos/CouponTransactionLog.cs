/*
 * Describes one wallet log row with no query override, so reading relies on the base query. Only
 * CouponTransactionLogId and ContactId are exposed as query-column names.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Wallet payout log entry read from a view.
    /// </summary>
    public class CouponTransactionLog : BaseInfo, IInfo
    {
        public long CouponTransactionLogId { get; set; }
        /// <summary>
        /// A plain int; nothing in this class gives its values names.
        /// </summary>
        public int TransactionType { get; set; }
        public long WalletId { get; set; }
        public string Notes { get; set; }
        public string WalletNo { get; set; }
        public long ContactId { get; set; }
        public decimal WalletValue { get; set; }
        public string __TableName => "vw_GalmelioPaybacks_CouponTransactionLoginfo";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // Highest log id first.
            sl.Add(new Sort("CouponTransactionLogId", SortOrder.Descending));
            return sl;
        }

        public enum Property
        {
            CouponTransactionLogId,
            ContactId
        }
    }
}
