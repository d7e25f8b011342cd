/*
 * Describes a pricing tier for a subscribed item: tenure, tenure period, price and a user range
 * from Minimumuser to Maximumuser. GetQuery reads these from a single table aliased as tenure.
 * Results are ordered by tenure period ascending.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscriptionTenures: BaseInfo, IInfo
    {
        #region Properties
        
        public long SubscriptionTenureId { get; set; }
        public long ItemId { get; set; }
        public int Tenure { get; set; }
        public decimal Price { get; set; }
        public int TenurePeriod { get; set; }
        /// <summary>
        /// SalesPrice, ActiveUserCount and OneTime have no columns in GetQuery, so the query leaves
        /// them at their defaults.
        /// </summary>
        public decimal SalesPrice { get; set; }
        public int Minimumuser { get; set; }
        public int Maximumuser { get; set; }
        public int ActiveUserCount { get; set; }
        public int OneTime { get; set; }


        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptiontenure";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Ascending tenureperiod lists the shortest period first. For periods 12, 1 and 6, the
            // order is 1, 6, 12.
            sortList.Add(new Sort("tenureperiod", SortOrder.Ascending));
            return sortList;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The select includes tenure.tenantid, which has no matching property here.
        /// </summary>
        public override Select GetQuery()
        {
            string[] arrColumns = new string[] { "tenure.itemid", "tenure.price", "tenure.tenure", "tenure.subscriptiontenureid", "tenure.tenureperiod", "tenure.tenantid", "tenure.minimumuser", "tenure.maximumuser"};

            return (new Select("galmeliotransact_subscriptiontenure tenure").Columns(arrColumns));
        }

        /// <summary>
        /// The keys run from 0 to 9. The trailing comma after ActiveUserCount is legal in C#.
        /// </summary>
        public enum Property
        {
            SubscriptionTenureId = 0,
            Tenure = 1,
            TenurePeriod = 2,
            Price = 3,
            ItemId=4,
            SalesPrice=5,
            TenantId=6,
            Minimumuser = 7,
            Maximumuser=8,
            ActiveUserCount =9,
            
            
        }
        #endregion
    }
}
