/*
 * Request model for one stock unit: its item, serial and barcode, status and stage, the warehouse,
 * parent and incharge that currently hold it, prices, and the inward and outward Dc item ids it
 * moved through. FromInfo builds one from an Infos.Stock read model.
 */
using Galmelio.Transact.Inventory.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;
namespace Galmelio.Transact.Inventory.Requests
{
    public class Stock : BaseRequest
    {
        public long StockId { get; set; }
        public int StockTypeId { get; set; }

        public int PackingTypeId { get; set; }

        public string PackageName { get; set; }

        public string Barcode { get; set; }

        public string CurrentParentName { get; set; }

        public string SerialNo { get; set; }
        public long ItemId { get; set; }
        public long InwardDCItemId { get; set; }
        public long DcItemId { get; set; }
        public long OutwardDCItemId { get; set; }

        public int StockStatusId { get; set; }

        public decimal Packs { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal SalesPrice { get; set; }
        public decimal Quantity { get; set; }

        public long CurrentWarehouseId { get; set; }
        public long CurrentParentId { get; set; }
        public long StageId { get; set; }
        public long CurrentInchargeId { get; set; }
        public string ParentSerialNo { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public int DcTypeId { get; set; }
        public bool IsTransfer { get; set; }
        public long DcId { get; set; }

        public long RefId { get; set; }
        
        public long OtherPackCount { get; set; }

        public long PartitionId { get; set; }

        public DateTime PlantRegisterDate { get; set; }

        /// <summary>
        /// Copies nineteen fields one to one, mapping the info's InwardDcItemId and OutwardDcItemId
        /// onto the DC-cased names; PackingTypeId, PackageName, Barcode, both prices,
        /// ParentSerialNo, DcTypeId, IsTransfer, OtherPackCount, PartitionId and PlantRegisterDate
        /// stay at their defaults. A null stock throws NullReferenceException on the first member
        /// read.
        /// </summary>
        public static Stock FromInfo(Infos.Stock stock)
        {
            // The explicit cast converts the info's Packs to this class's decimal Packs.
            return new Stock
            {
            CurrentParentId = stock.CurrentParentId,
            CurrentInchargeId = stock.CurrentInchargeId,
            CurrentParentName = stock.CurrentParentName,
            CurrentWarehouseId = stock.CurrentWarehouseId,
            DcId = stock.DcId,
            InwardDCItemId = stock.InwardDcItemId,
            ItemId = stock.ItemId,
            OutwardDCItemId = stock.OutwardDcItemId,
            StockStatusId = stock.StockStatusId,
            ItemName = stock.ItemName,
            Packs = (decimal)stock.Packs,
            Quantity = stock.Quantity,
            RefId = stock.RefId,
            SerialNo = stock.SerialNo,
            SKU = stock.SKU,
            StageId = stock.StageId,
            StockId = stock.StockId,
            StockTypeId = stock.StockTypeId,
            DcItemId = stock.DcItemId
            };
        }
    }
}
