/*
 * Describes a subscription payment record from a payment gateway as a flat set of properties, and
 * supplies the table name, default ordering and base select query used to read it. GetQuery
 * overrides the base class to select twelve columns under the alias sub, so the card, bank and
 * timing fields are declared but not filled by that query. The table name appears both in
 * __TableName and as a literal in GetQuery, so the two must be changed together.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.ComponentModel.DataAnnotations;
namespace Galmelio.Transact.Subscriptions.Infos
{
    /// <summary>
    /// One row of payment details returned by the payment gateway for a subscription order, stored
    /// in galmeliotransact_subscriptionpaymentdetails.
    /// </summary>
    public class SubcriptionsPaymentData : BaseInfo, IInfo
    {

        /// <summary>
        /// Names a subset of the record's fields; cfpaymentid and paymentstatus keep the lowercase
        /// spelling of their matching properties.
        /// </summary>
        public enum Property
        {
            SubscriptionsUserId,
            OrderId,
            OrderToken,
            TotalAmount,
            SubscriptionOrderId,
            BizOrderId,
            SubscriptionPaymentId,
            cfpaymentid, paymentstatus,
        }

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
        public bool iscaptured { get; set; }


        public string __TableName
        {
            get { return "galmeliotransact_subscriptionpaymentdetails"; }
        }

        public SortList GetDefaultSort()
        {
            var sorts = new SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("subscriptionpaymentid", SortOrder.Ascending));
            return sorts;
        }

        public override Select GetQuery()
        {
            // Columns keep the mixed case of the property names, while the default sort refers to
            // the same id column in lowercase.
            string[] columns = new string[] 
               {"sub.SubscriptionPaymentId","sub.OrderId",
                "sub.OrderToken","sub.InvoiceId","sub.SubscriptionOrderId","sub.TotalAmount",
                "sub.paymentcurrency","sub.BizOrderId","sub.paymentstatus","sub.paymentmethod","sub.paymentmessage",
                "sub.cfpaymentid"};

            // The alias sub prefixes every entry in the column list, so it must stay the same if
            // the table reference changes.
            Select query = new Select("galmeliotransact_subscriptionpaymentdetails sub")
              .Columns(columns);

            return query;
        }
    }
}
