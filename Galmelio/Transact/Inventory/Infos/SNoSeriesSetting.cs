/*
 * Holds the serial number settings for a product within a lob, stored in
 * galmeliotransact_serialnumbersettings. These are its series id and type, whether serial numbers
 * are on, whether master codes are generated, and a stage.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class SNoSeriesSetting : BaseInfo, IInfo
    {
        public long ProductId { get; set; }
        public long snoseriessettingid { get; set; }
        public long LobId { get; set; }
        public long SNoSeriesId { get; set; }
        public bool AutoGenerateMasterCode { get; set; }
        public int SeriesTypeId { get; set; }
        public bool EnableSerialNo { get; set; }
        public long StageId { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_serialnumbersettings"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // The key is named by a literal because Property has no member for it, and DESC puts
            // the highest id first.
            sortList.Add(new Sort("SnoSeriessettingid", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public enum Property
        {
            ProductId,
            LobId,
            ItemId
        }
    }
}
