/*
 * Maps a row of galmeliopaybacks_loyaltyaudits, pairing a contact and its tag with an item, a
 * stock id and a serial number, plus name, place and code text. GetQuery selects every column of
 * that one table with no joins, so each name field is filled only from a column of that table.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Sql;

namespace Galmelio.Paybacks.Infos
{
    public class LoyaltyAudits : BaseInfo, IInfo
    {
        public long LoyaltyAuditId { get; set; }
        public long ContactId { get; set; }
        public long StockId { get; set; }
        public long ContactTagId { get; set; }
        public long ItemId { get; set; }
        public string SerialNo { get; set; }
        public string ItemName { get; set; }
        public string ContactName { get; set; }
        public string ContactTag { get; set; }
        public string CityName { get; set; }
        public string StateName { get; set; }
        public string SKU { get; set; }
        public string SAPCIN { get; set; }
        public string __TableName => "galmeliopaybacks_loyaltyaudits";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // CreatedDate is not declared in this class, so sorting on it relies on that column
            // existing in the table.
            sl.Add(new Sort("CreatedDate", SortOrder.Descending));
            return sl;
        }

        public override Select GetQuery()
        {
            return new Select(__TableName)
                  .AllColumns();
        }
        /// <summary>
        /// Only four properties have members here.
        /// </summary>
        public enum Property
        {
            ContactId,
            StockId,
            ContactTagId,
            Serialno,
        }
    }
}
