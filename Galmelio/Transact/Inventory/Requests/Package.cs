/*
 * Plain request data shapes: one holds a package's dimensions and weight, the other a single SKU
 * line with name, quantity, price and the same four measurements.
 */
using System.ComponentModel.DataAnnotations;
namespace Galmelio.Transact.Inventory.Requests
{
    public class Package
    {
        public string itemLength { get; set; }
        public string itemWidth { get; set; }
        public string itemHeight { get; set; }
        public string itemWeight { get; set; }
    }
    public class skuList
    {
        public string sku { get; set; }
        public string itemName { get; set; }
        /// <summary>
        /// Quantity and price are strings like every other field here, so any numeric parsing or
        /// range checking happens wherever these objects are consumed.
        /// </summary>
        public string quantity { get; set; }
        public string price { get; set; }
        public string itemLength { get; set; }
        public string itemWidth { get; set; }
        public string itemHeight { get; set; }
        public string itemWeight { get; set; }
    }
}
