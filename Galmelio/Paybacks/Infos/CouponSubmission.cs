/*
 * Carries one coupon submission as read from vw_galmeliopaybacks_couponsubmissioninfo. It combines
 * customer, coupon, stage, wallet and transaction log fields in one flat record, listed with the
 * highest CouponSubmissionId first. Two nested types shape paged output: PagedRow pairs a row id
 * with its cell strings, and PagedList gathers such rows with a total record count.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
namespace Galmelio.Paybacks.Infos
{
    public class CouponSubmission : BaseInfo, IInfo
    {
        public string Cin { get; set; }
        public long CouponValue { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public decimal TotalCouponValue { get; set; }
        public string CountryCode { get; set; }
        public string CustomerName { get; set; }
        public string CustomerTagName { get; set; }
        public string SubmissionNo { get; set; }
        public string StageName { get; set; }
        /// <summary>
        /// A DateTime cannot be null, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime SubmissionDate { get; set; }
        public long CouponId { get; set; }
        public long StageId { get; set; }
        public long CouponSubmissionId { get; set; }
        public long WalletId { get; set; }
        public long CouponTransactionLogId { get; set; }
        public int TransactionType { get; set; }
        public string Notes { get; set; }
        public string WalletNo { get; set; }
        public long ContactId { get; set; }
        public decimal WalletValue { get; set; }
        public decimal SubmissionValue { get; set; }
        public string __TableName => "vw_galmeliopaybacks_couponsubmissioninfo";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponSubmissionId", SortOrder.Descending));
            return sl;
        }
        /// <summary>
        /// A row is just an id plus an array of cell strings.
        /// </summary>
        public class PagedRow
        {
            /// <summary>
            /// Leaves Id at 0 and Cells null, for object initializers or serializers that need a
            /// parameterless constructor.
            /// </summary>
            public PagedRow() { }
            /// <summary>
            /// Keeps the caller's array reference rather than a copy, so later changes to that
            /// array show in the row.
            /// </summary>
            public PagedRow(long id, string[] _cells)
            {
                this.Id = id;
                this.Cells = _cells;
            }

            public long Id { get; set; }
            public string[] Cells { get; set; }
        }

        [Serializable]
        public class PagedList
        {
            private int _pageIndex;
            private int _pageSize;

            /// <summary>
            /// The constructor sets nothing, so _rows starts null and _totalRecords starts at 0
            /// until the caller assigns them.
            /// </summary>
            public List<CouponSubmission.PagedRow> _rows { get; set; }
            public int _totalRecords { get; set; }

            public PagedList()
            {

            }
        }

        /// <summary>
        /// Lists fifteen of the properties; the wallet, transaction log, transaction type, notes
        /// and submission value fields have no member.
        /// </summary>
        public enum Property
        {
            Cin,
            CouponValue,
            CouponName,
            CouponNo,
            CouponSubmissionId,
            CouponId,
            CountryCode,
            TotalCouponValue,
            CustomerName,
            CustomerTagName,
            SubmissionDate,
            SubmissionNo,
            StageId,
            StageName,
            ContactId
        }
    }
}
