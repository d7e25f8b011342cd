/*
 * Describes a subscription order with order id and token, invoice, branch, organization, tenure,
 * plan item and the subscribing user. GetQuery reads twelve columns from the order table aliased
 * as suborder, one for each property. Results default to ascending SubscriptionOrderId.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscriptionOrderDetails : BaseInfo, IInfo
    {
        #region Properties


        public long SubscriptionOrderId { get; set; }
        /// <summary>
        /// OrderId and OrderToken are strings, unlike the numeric BizOrderId and InvoiceId.
        /// </summary>
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        /// <summary>
        /// RefDate is held as a string, so no date parsing happens when it is read.
        /// </summary>
        public string RefDate { get; set; }
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public long BizOrderId { get; set; }
        public int TenureId { get; set; }
        public int TenurePeriod { get; set; }
        public long PlanItemId { get; set; }
        public long SubscriptionsUserId { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptionorders";
            }
        }

        /// <summary>
        /// Ascending SubscriptionOrderId puts the lowest id first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("SubscriptionOrderId", SortOrder.Ascending));
            return sortList;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Runs a plain single-table select. The column order here does not have to match the
        /// property order.
        /// </summary>
        public override Select GetQuery()
        {
            string[] arrColumns = new string[] { "suborder.subscriptionorderid", "suborder.orderid", "suborder.ordertoken", "suborder.invoiceid", "suborder.refdate", "suborder.branchid", "suborder.organizationid", "suborder.bizorderid", "suborder.tenureid", "suborder.tenureperiod", "suborder.planitemid", "suborder.subscriptionsuserid" };

            return (new Select("galmeliotransact_subscriptionorders suborder").Columns(arrColumns));

        }

        /// <summary>
        /// The keys run from 0 to 11. Their order differs from the property order. For example,
        /// OrganizationId is 1 but BranchId is 6.
        /// </summary>
        public enum Property
        {
            SubscriptionOrderId = 0,
            OrganizationId = 1,
            OrderId=2,
            OrderToken = 3,
            InvoiceId = 4,
            RefDate = 5,
            BranchId = 6,
            BizOrderId=7,
            TenureId=8,
            TenurePeriod = 9,
            PlanItemId = 10,
            SubscriptionsUserId = 11
        }

        #endregion
    }
}
