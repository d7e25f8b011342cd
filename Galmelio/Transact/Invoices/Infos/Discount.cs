/*
 * Describes a discount row read from a discounts view, with its group, ledger, percent and how it
 * applies, and GetDefaultSort orders lists by display position.
 */
using Galmelio.Transact.Invoices.Enums;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    public class Discount : BaseInfo, IInfo
    {
        /// <summary>
        /// Values 0 to 11 are fixed explicitly and OrderId gets 12 implicitly, so a member inserted
        /// before it would shift that number.
        /// </summary>
        public enum Property
        {
            DiscountId = 0,
            DiscountName = 1,
            DiscountGroupId = 2,
            DiscountGroupName = 3,
            LedgerId = 4,
            LedgerName = 5,
            DiscountPercent = 6,
            DisplayIndex = 7,
            DiscountApplyTypeId=8,
            VersionGuid = 9,
            StatusId = 10,
            CreatedDate = 11,
            OrderId // OrderManager
        }

        public long DiscountId { get; set; }
        public string DiscountName { get; set; }
        public long DiscountGroupId { get; set; }
        public string DiscountGroupName { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DisplayPercent { get; set; }
        public int DisplayIndex { get; set; }
        public int DiscountApplyTypeId { get; set; }
        public string DisplayText { get; set; }
        public DiscountApplyType DiscountApplyType { get; set; }
        public string __TableName
        {
            get { return @"vw_GalmelioTransact_DiscountsInfo"; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Ascending order puts DisplayIndex 0 before 1; only one sort key is added, so rows
            // with equal DisplayIndex are not ordered further by this list.
            sortList.Add(new Sort(Property.DisplayIndex.ToString(), SortOrder.Ascending));
            return sortList;
        }
    }
}
