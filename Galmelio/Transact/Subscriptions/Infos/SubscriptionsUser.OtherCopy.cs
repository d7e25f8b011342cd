/*
 * Describes one subscriber sign-up with contact, organisation, address, plan, tenure, order and
 * tax details, and supplies its table name, default ordering and base select query. Each of the
 * fifteen properties has a matching Property enum member and a lowercase column in GetQuery, so
 * adding a field means changing all three places. GetQuery overrides the base class and reads from
 * the table under the alias sub.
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
    /// One subscriber sign-up with contact, organisation, plan, tenure, order and tax number,
    /// stored in galmeliotransact_subscriptionsuser.
    /// </summary>
    public class SubscriptionsUser : BaseInfo, IInfo
    {
        /// <summary>
        /// Member names match the property names exactly, including the Organigationname spelling.
        /// </summary>
        public enum Property
        {
            SubscriptionsUserId,
            UserName,
            Email,
            ContactNumber,
            Organigationname,
            PlanId,
            TenureId,
            OrderObject,
            OrderId,
            OrderToken,
            TotalAmount,
            AddressLine1,
            City,
            GSTNO,
            TenurePeriod
        }


        public long SubscriptionsUserId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public string ContactNumber { get; set; }

        public string Organigationname { get; set; }

        public long PlanId { get; set; }

        public int TenureId { get; set; }

        public string OrderObject { get; set; }

        public string OrderId { get; set; }

        public string OrderToken { get; set; }

        public decimal TotalAmount { get; set; }

        public string AddressLine1 { get; set; }

        public string City { get; set; }

        public string GSTNO { get; set; }
        public int TenurePeriod { get; set; }


        public string __TableName
        {
            get { return "galmeliotransact_subscriptionsuser"; }
        }

        public SortList GetDefaultSort()
        {
            var sorts = new SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("subscriptionsuserid", SortOrder.Ascending));
            return sorts;
        }

        public override Select GetQuery()
        {
            // Columns follow the property order except that gstno comes before city, and each name
            // is the lowercase form of its property.
            string[] columns = new string[] 
            { "sub.subscriptionsuserid", "sub.username", "sub.email", "sub.contactnumber", "sub.organigationname", "sub.planid", "sub.tenureid", "sub.orderobject", "sub.orderid", "sub.ordertoken", "sub.totalamount", "sub.addressline1", "sub.gstno", "sub.city", "sub.tenureperiod",
            };

            // The table literal repeats the value of __TableName and must change with it.
            Select query = new Select("galmeliotransact_subscriptionsuser sub")
              .Columns(columns);

            return query;
        }
    }
}
