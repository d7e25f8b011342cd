/*
 * A plain data holder for one price-list row. It carries the item SKU and name, the list name and
 * date, and five price figures, with every price stored as a string rather than a number.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Providers
{
     public   class PriceListProvider
    {
         

        public string ItemSku { get; set; }
        public string PriceListName { get; set; }
        public string ItemName { get; set; }
        public string ListPrice { get; set; }
        public string PurchasePrice { get; set; }
        public string Mrp { get; set; }
        public DateTime PriceListDate { get; set; }
        public string PackPrice { get; set; }
        public string PiecePrice { get; set; }

    

        /// <summary>
        /// Lists the nine properties above one-for-one and in the same order, so renaming a
        /// property means renaming its member here too.
        /// </summary>
        public enum Property
        {
            ItemSku,
            PriceListName,
            ItemName,
            ListPrice,
            PurchasePrice,
            Mrp,
            PriceListDate,
            PackPrice,
            PiecePrice,
        }
    }
}
