/*
 * Describes one payment against a subscription order, with amount, due date and a set of
 * payment-result fields. GetQuery reads payment rows joined to their order to get the order's
 * organization and branch. The default sort is newest payment id first.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscriptionPaymentDetails : BaseInfo, IInfo
    {
        #region Properties
        public long SubscriptionPaymentId { get; set; }
        public long SubscriptionOrderId { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BizOrderId { get; set; }
        public int TenureId { get; set; }
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// The lowercase fields here, such as bankreference, channel, the card fields,
        /// paymentstatus and iscaptured, are not in GetQuery's column list. The query therefore
        /// leaves them at their defaults.
        /// </summary>
        public string bankreference { get; set; }
        public string cfpaymentid { get; set; }

        public string entity { get; set; }

        public string iscap { get; set; }
        public DateTime paymentcompletiontime { get; set; }
        public string paymentcurrency { get; set; }
        public string paymentgroup { get; set; }
        public string paymentmessage { get; set; }
        public string paymentmethod { get; set; }
        public string channel { get; set; }
        public string cardnumber { get; set; }
        public string cardnetwork { get; set; }
        public string cardtype { get; set; }
        public string cardcountry { get; set; }
        public string cardbankname { get; set; }
        public string paymentstatus { get; set; }
        public string paymenttime { get; set; }

        public bool iscaptured { get; set; }
        public string UpiId { get; set; }

        /// <summary>
        /// DueDate is a non-nullable DateTime, so a row without one cannot be held as null here.
        /// </summary>
        public DateTime  DueDate { get; set; }


        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptionpaymentdetails";
            }
        }

        /// <summary>
        /// Descending subscriptionpaymentid puts the highest id first. For ids 2, 9 and 4, the
        /// order is 9, 4, 2.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("subscriptionpaymentid", SortOrder.Descending));
            return sortList;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// An inner join drops any payment whose subscriptionorderid matches no order row.
        /// OrganizationId and BranchId come from the order, not the payment table.
        /// </summary>
        public override Select GetQuery()
        {
            // The list has thirteen columns: eleven from the payment row (p) and two from the
            // order (o).
            string[] arrColumns = new string[] { "p.subscriptionpaymentid", "p.subscriptionorderid", "p.orderid", "p.ordertoken", "p.TotalAmount", "p.invoiceid", "p.refdate", "p.cfpaymentid", "p.duedate", "p.bizorderid", "p.tenureid",  "o.organizationid", "o.branchid" };

            return (new Select("galmeliotransact_subscriptionpaymentdetails p").Columns(arrColumns).InnerJoin("galmeliotransact_subscriptionorders o", Exp.EqColumns("p.subscriptionorderid", "o.subscriptionorderid")));
           
        }

        /// <summary>
        /// The keys run from 0 to 11, with TotalAmount and SubscriptionsUserId declared on the same
        /// line.
        /// </summary>
        public enum Property
        {
            SubscriptionOrderId = 0,
            OrderId = 1,
            OrderToken = 2,
            InvoiceId = 3,
            RefDate = 4,
            BizOrderId = 5,
            TenureId = 6,
            cfpaymentid = 7,
            SubscriptionPaymentId = 8,
            DueDate = 9,
            TotalAmount = 10, SubscriptionsUserId = 11 // the subscribed user (the subscription files)
        }

        #endregion

    }
}
