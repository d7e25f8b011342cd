/*
 * Describes a subscribing user with contact details, organization, plan, tenure, order data,
 * totals, user counts and a payment flag. GetQuery reads eighteen columns from a single table
 * aliased as sub, one for each property. The Property enum numbers those same eighteen fields from
 * 0 to 17. Results default to newest user id first.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscriptionsUser : BaseInfo, IInfo
    {
        #region Properties
        public long SubscriptionsUserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string ContactNumber { get; set; }
        /// <summary>
        /// The property name Organigationname matches the column sub.organigationname as spelled.
        /// Renaming one without the other breaks the mapping by name.
        /// </summary>
        public string Organigationname { get; set; }
        public long PlanId { get; set; }
        public int TenureId { get; set; }
        /// <summary>
        /// OrderObject is a plain string. Nothing in this class parses it.
        /// </summary>
        public string OrderObject { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public decimal TotalAmount { get; set; }

        public string AddressLine1 { get; set; }
        public string City { get; set; }

        /// <summary>
        /// GSTNO maps to the column sub.gstno.
        /// </summary>
        public string GSTNO { get; set; }

        public int TenurePeriod { get; set; }

        public int SubscriptionUserCount { get; set; }
        public int ActiveUsers { get; set; }
        /// <summary>
        /// PaymentStatus is a bool here, while the payment-details shape keeps paymentstatus as a
        /// string.
        /// </summary>
        public bool PaymentStatus { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptionsuser";
            }
        }

        /// <summary>
        /// Descending subscriptionsuserid puts the highest id first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("subscriptionsuserid", SortOrder.Descending));
            return sortList;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Runs a plain select with no joins, so each user row gives one result.
        /// </summary>
        public override Select GetQuery()
        {
            string[] arrColumns = new string[] { "sub.subscriptionsuserid", "sub.username", "sub.email", "sub.contactnumber", "sub.organigationname", "sub.planid", "sub.tenureid", "sub.orderobject", "sub.orderid", "sub.ordertoken", "sub.totalamount", "sub.addressline1", "sub.gstno", "sub.city", "sub.tenureperiod", "sub.subscriptionusercount", "sub.activeusers", "sub.paymentstatus" };

            return (new Select("galmeliotransact_subscriptionsuser sub").Columns(arrColumns));
            
        }

        /// <summary>
        /// The keys follow the property declaration order exactly, from SubscriptionsUserId = 0 to
        /// PaymentStatus = 17.
        /// </summary>
        public enum Property
        {
            SubscriptionsUserId = 0,
            UserName = 1,
            Email = 2,
            ContactNumber = 3,
            Organigationname = 4,
            PlanId = 5,
            TenureId = 6,
            OrderObject = 7,
            OrderId = 8,
            OrderToken = 9,
            TotalAmount = 10,
            AddressLine1 = 11,
            City = 12,
            GSTNO =13,
            TenurePeriod = 14,
            SubscriptionUserCount = 15,
            ActiveUsers = 16,
            PaymentStatus = 17
        }

        #endregion
    }
}
