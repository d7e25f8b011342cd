/*
 * Maps a product in galmeliotransact_products: its lob, item group, SNoSeriesId, HsnId,
 * unit-of-measure schema, inventory type and image, plus flags for serial numbers and multiple
 * units. The default order is ProductId descending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Inventory.Infos
{
    public class Product : BaseInfo, IInfo
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public long LobId { get; set; }
        public long ItemGroupId { get; set; }
        public long SNoSeriesId { get; set; }
        public long HsnId { get; set; }
        public int SeriesTypeId { get; set; }
        public bool EnableSerialNo { get; set; }
        public bool IsMultipleUOMs { get; set; }
        public long UOMSchemaId { get; set; }
        public int InventoryTypeId { get; set; }
        public string UploadImage { get; set; }

        public string __TableName
        {
            get { return "galmeliotransact_products"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // ToString gives "ProductId", and DESC puts the highest id first.
            sortList.Add(new Sort(Property.ProductId.ToString(), SortOrder.DESC));
            return sortList;
        }



        public enum Property
        {
            ProductId,
            LobId,
            ProductName,
            InventoryTypeId
        }
    }
}
