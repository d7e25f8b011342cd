/*
 * Maps a row of galmeliopaybacks_loyaltypoints: a contact's points with a billing date, year and
 * name. GetQuery reads all columns of that single table, and the default order is CreatedDate
 * descending, a column this class does not declare.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Sql;

namespace Galmelio.Paybacks.Infos
{
    public class LoyaltyPoints : BaseInfo, IInfo
    {
        public long LoyaltyPointId { get; set; }
        public long ContactId { get; set; }
        public decimal Points { get; set; }
        public DateTime BillingDate { get; set; }
        public long Year { get; set; }
        public string Name { get; set; }
        public string __TableName => "galmeliopaybacks_loyaltypoints";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CreatedDate", SortOrder.Descending));
            return sl;
        }

        public override Select GetQuery()
        {
            return new Select(__TableName)
                  .AllColumns();
        }

        /// <summary>
        /// Only ContactId and Year have Property members.
        /// </summary>
        public enum Property
        {
            ContactId,
            Year
        }
    }
}
