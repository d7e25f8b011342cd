/*
 * Maps one stored payment record for a subscription order. __TableName names the payment-details
 * table, GetQuery selects twelve of its columns under the alias sub, and GetDefaultSort puts the
 * highest SubscriptionPaymentId first. Among the lower-case payment and card properties, only
 * paymentcurrency, paymentstatus, paymentmethod, paymentmessage and cfpaymentid have a column in
 * that select.
 */
using System;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubcriptionsPaymentData : BaseInfo, IInfo
    {
        #region Property
        public long SubscriptionPaymentId { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BizOrderId { get; set; }
        public int TenureId { get; set; }
        public long SubscriptionOrderId { get; set; }
        public decimal TotalAmount { get; set; }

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
        public Boolean iscaptured { get; set; }
        /// <summary>
        /// Reads only from the payment-details table, with no join and no filter, so each result
        /// row is one stored payment.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] columns = new string[]
            {
                "sub.SubscriptionPaymentId",
                "sub.OrderId",
                "sub.OrderToken",
                "sub.InvoiceId",
                "sub.SubscriptionOrderId",
                "sub.TotalAmount",
                "sub.paymentcurrency",
                "sub.BizOrderId",
                "sub.paymentstatus",
                "sub.paymentmethod",
        "sub.paymentmessage",
        "sub.cfpaymentid"
            };
            return new Select("galmeliotransact_subscriptionpaymentdetails sub")
                .Columns(columns);
        }
        /// <summary>
        /// The empty constructor sets nothing, so every property starts at its type default:
        /// strings are null, TotalAmount is zero and iscaptured is false.
        /// </summary>
        public SubcriptionsPaymentData()
        {
        }
        public enum Property
        {
            SubscriptionsUserId,
            OrderId,
            OrderToken,
            TotalAmount,
            SubscriptionOrderId,
            BizOrderId,
            SubscriptionPaymentId,
            cfpaymentid,
            paymentstatus
        }
        public string __TableName
        {
            get { return "galmeliotransact_subscriptionpaymentdetails"; }
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts descending by id, so given ids 7, 8 and 9 the payment with id 9 comes first.
            list.Add(new Sort("subscriptionpaymentid", SortOrder.Descending));
            return list;
        }
        #endregion

    }
}
