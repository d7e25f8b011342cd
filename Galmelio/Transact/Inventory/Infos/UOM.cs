/*
 * Maps a unit of measure in galmeliotransact_unitofmeasurement by id and name, with UOMName
 * reading back UnitName. Units sort by Unitid, highest first.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class Uom : BaseInfo, IInfo
    {
        public long UnitId { get; set; }
        public long __Id => UnitId; // ItemManager reads the key so
        /// <summary>
        /// UOMName has no setter, so changing the name means setting UnitName.
        /// </summary>
        public string UOMName => UnitName; // and the name so
        public string UnitName { get; set; }

        public string __TableName
        {
            get { return "galmeliotransact_unitofmeasurement"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("Unitid", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public enum Property
        {
            UnitId,
            UnitName

        }
    }
}
