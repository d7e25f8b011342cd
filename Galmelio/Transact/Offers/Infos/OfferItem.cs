/*
 * Holds an item as offered, with its catalogue data (size, weight, packing, expiry, lead times)
 * and offer-side fields: ContactId, InvoiceApplyTypeId, FromDate, ToDate and PlanStatusId.
 * __TableName names the offer-items table directly, and GetDefaultSort lists the highest ItemId
 * first. toConvertItemInfo copies part of these fields into an inventory Item.
 */
using System;

using Unibase.Data;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Transact.Offers.Infos
{
    public class OfferItem : BaseInfo, IInfo
    {
        /// <summary>
        /// CreatedDate, LastUpdatedBy, LastUpdatedDate, StatusId, TenantId and VersionGuid are not
        /// declared in this class. toConvertItemInfo reads them from info, so they come from
        /// BaseInfo.
        /// </summary>
        public enum Property
        {
            ItemId,
            SKU,
            ItemName,
            ProductId,
            ItemWidth,
            ItemHeight,
            ItemLength,
            ItemWeight,
            Notes,
            PurchaseDescription,
            SalesDescription,
            ManufacturerItemCode,
            CreatedDate,
            LastUpdatedBy,
            LastUpdatedDate,
            StatusId,
            TenantId,

            LobId,
            UnitId,
            UnitName,
            ItemGroupId,
            VersionGuid,
            ContactId,
            InvoiceApplyTypeId,
            FromDate,
            ToDate,
            PlanStatusId

           };

        /// <summary>
        /// Returns the base table name, while the other infos in this folder return view names.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "GalmelioTransact_OfferItems";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            // Property.ItemId.ToString() yields "ItemId", so the sort key follows the enum
            // member's name. Desc puts larger ids first, for example 42 before 17.
            sort.Add(new Sort(Property.ItemId.ToString(), SortOrder.Desc));
            return sort;

        }

        public long ItemId { get; set; }
        public string SKU { get; set; }
        public string ItemName { get; set; }
        public long ProductId { get; set; }
        public decimal ItemWidth { get; set; }
        public decimal ItemHeight { get; set; }
        public decimal ItemLength { get; set; }
        public decimal ItemWeight { get; set; }
        public string Notes { get; set; }
        public string PurchaseDescription { get; set; }
        public string SalesDescription { get; set; }
        public string ManufacturerItemCode { get; set; }
        /// <summary>
        /// PackSize and PackCount are the only packing fields that toConvertItemInfo carries over.
        /// PackingTypeId and PackingTypeName stay behind.
        /// </summary>
        public decimal PackSize { get; set; }
        public decimal PackCount { get; set; }
        public long PackingTypeId { get; set; }
        public string PackingTypeName { get; set; }
        public string TariffNo { get; set; }
        public long SNoSeriesId { get; set; }
        public string SeriesName
        {
            get;set;
        }
        public bool Sellable { get; set; }
        public bool Expendable { get; set; }
        public int ExpiryTenure { get; set; }
        public int ExpiryTypeId { get; set; }
       public int ExpiryTenureTypeId { get; set; }
       public bool Purchasable { get; set; }
       public decimal LeadTime { get; set; }
       public decimal SDLeadTime { get; set; }
       public decimal ServiceLevel { get; set; }

        public string ProductName { get; set; }      
        public long ItemGroupId { get; set; }
        public string ItemGroupName { get; set; }
    
        public long LobId { get; set; }
        public long UnitId { get; set; }
        public string UnitName { get; set; }

        public long InventoryTypeId
        {
            get;set;
        }

        public string PhotoUrl
        {
            get;
            set;
        }

        public bool EnableBactchNo { get; set; }

        public long SeriesTypeId
        {
            get; set;
        }

        public long ContactId
        {
            get; set;
        }

        public int InvoiceApplyTypeId { get; set; }
        /// <summary>
        /// Unlike OfferContact.ToDate, both dates here are non-nullable, so an unset date reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int PlanStatusId { get; set; }

        /// <summary>
        /// Builds a new Item from the info argument rather than from this instance, so any
        /// OfferItem can convert another one. The copy covers identity, product, group, dimensions,
        /// descriptions, audit fields, unit, version and pack size and count. Packing type, series,
        /// expiry, lead-time, photo, contact and offer date fields are not copied and keep their
        /// defaults on the Item. A null info throws NullReferenceException when the first field is
        /// read.
        /// </summary>
        public Item toConvertItemInfo(OfferItem info)
        {
              Item itm = new Item()
              {
                  ItemId = info.ItemId,
                  ItemName = info.ItemName,
                  SKU = info.SKU,
                  ProductId = info.ProductId,
                  ProductName = info.ProductName,
                  ItemGroupId = info.ItemGroupId,
                  ItemWidth = info.ItemWidth,
                  ItemHeight = info.ItemHeight,
                  ItemLength = info.ItemLength,
                  ItemWeight = info.ItemWeight,
                  Notes = info.Notes,
                  PurchaseDescription = info.PurchaseDescription,
                  SalesDescription = info.SalesDescription,
                  ManufacturerItemCode = info.ManufacturerItemCode,
                  CreatedDate = info.CreatedDate,
                  LastUpdatedBy = info.LastUpdatedBy,
                  LastUpdatedDate =  info.LastUpdatedDate,
                  StatusId = info.StatusId,
                  TenantId = info.TenantId,
                  LobId = info.LobId,
                  UnitId = info.UnitId,
                  UnitName = info.UnitName,
                  VersionGuid = info.VersionGuid,
                  PackCount=info.PackCount,
                  PackSize= info.PackSize,
                 
              };
              return itm;
        }

    }
}
