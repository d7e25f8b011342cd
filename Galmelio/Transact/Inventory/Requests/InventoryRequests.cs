/*
 * Request and payload types for items: Item carries search input (ItemIds, term, authToken)
 * together with the item's own columns; ItemWarranty and Mileage hold per-item setting values
 * keyed by ItemSettingId; Warranty registers a serial number against a contact. Orders, Logistics
 * and ItemList form a snake_case shape whose property names a default JSON serializer writes
 * unchanged, and LogisticPicker pairs a courier id with a price. Only the first four derive from
 * BaseRequest.
 */
using Galmelio.Transact.Inventory.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Transact.Inventory.Requests
{
    public class Item : Unibase.Platform.Data.BaseRequest
    {

        /// <summary>
        /// Null until assigned; callers reading it must handle both null and an empty array.
        /// </summary>
        public long[] ItemIds { get; set; }
        public long LobId { get; set; }

        public string authToken { get; set; }

        public string term { get; set; }

        // The item's own columns, as ItemManager.SaveItemAsync writes them (0 __Id: a new item)
        public long __Id { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string EANx { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        /// <summary>
        /// ItemGroupId, Category and ServiceId are int while most other ids are long, so values
        /// copied from long ids need a narrowing cast.
        /// </summary>
        public int ItemGroupId { get; set; }
        public long UOMId { get; set; }
        public string UOMName { get; set; }
        public decimal PackSize { get; set; }
        public decimal PackCount { get; set; }
        public int Category { get; set; }
        public long ReferenceId { get; set; }
        public string Reference { get; set; }
        public bool IsActive { get; set; }
        public long WarehouseId { get; set; }
        public long StockId { get; set; }
        public long ProductId { get; set; }
        public long BrandId { get; set; }
        public bool HasSerial { get; set; }
        public bool ExpDateExists { get; set; }
        public string PartNumber { get; set; }
        public string Tags { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Non-nullable, so an item with no manufacture date carries DateTime.MinValue.
        /// </summary>
        public DateTime DateOfManufacture { get; set; }
        public string PurchasesUOM { get; set; }
        public string ExtraField1 { get; set; }
        public string ExtraField2 { get; set; }
        public string ExtraField3 { get; set; }
        public string ExtraField4 { get; set; }
        public string ExtraField5 { get; set; }
        public string ExtraField6 { get; set; }
        public long RoomTypeId { get; set; }
        public bool IsRoomType { get; set; }
        public int ServiceId { get; set; }
        public long ServiceModeId { get; set; }
        public string ServiceModeCode { get; set; }
        public string ServiceModeName { get; set; }
        /// <summary>
        /// ServiceId1 is a long kept apart from the int ServiceId above; the two are not linked
        /// here.
        /// </summary>
        public long ServiceId1 { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string RoomTypeCode { get; set; }
        public string RoomTypeName { get; set; }
        public long PricingTypeId { get; set; }
        public decimal PricePerUnit { get; set; }
        public string RefreshId { get; set; }
        public DateTime RefreshDate { get; set; }
        public string HSN { get; set; }
        public long HsnId { get; set; }
        public decimal GSTRate { get; set; }
    }

    public class ItemWarranty : Unibase.Platform.Data.BaseRequest
    {
        public long ItemId { get; set; }
        public long ItemSettingId { get; set; }
        public bool Warranty_HasWarranty { get; set; }
        /// <summary>
        /// Duration number and tenure are both strings, so any arithmetic on them needs parsing by
        /// the caller.
        /// </summary>
        public string Warranty_Duration_Number { get; set; }
        public string Warranty_Duration_Tenure { get; set; }
        public string Warranty_AppliedFrom { get; set; }
        public string WarrantyProvider { get; set; }
    }

    public class Mileage : Unibase.Platform.Data.BaseRequest
    {
        public long ItemId { get; set; }
        public long ItemSettingId { get; set; }
        public bool Milage_HasMilage { get; set; }

        /// <summary>
        /// Recommended and duration numbers are strings, like the warranty fields.
        /// </summary>
        public string Milage_Recommended_Number { get; set; }

        public string Milage_Duration_Number { get; set; }
        public string Milage_Duration_Tenure { get; set; }
    }

    public class Warranty : Unibase.Platform.Data.BaseRequest
    {
        public long ItemId { get; set; }
		public string SKU { get; set; }
		public string ItemName { get; set; }
		public string SerialNo { get; set; }
		public string AliasSerialNo { get; set; }
		public long PhoneNumber { get; set; }
        public DateTime WarrantyFromDate { get; set; }

        public string ContactName { get; set; }
	}

    public class Orders
    {
        /// <summary>
        /// Holds several shipments in one payload; null until assigned.
        /// </summary>
        public List<Logistics> orders { get; set; }
    }
	public class Logistics
	{
		public string item_name { get; set; }
		/// <summary>
		/// Same int type as LogisticPicker.CourierId, so a picked courier's id fits here without
		/// conversion.
		/// </summary>
		public int courier_id { get; set; }
		public List<ItemList> item_list { get; set; }
		public string from_name { get; set; }
		public string from_phone_number { get; set; }
		public string from_address { get; set; }
		public string from_pincode { get; set; }
		public string to_name { get; set; }
		public string to_phone_number { get; set; }
		public string to_pincode { get; set; }
		public string to_address { get; set; }
		public decimal quantity { get; set; }
		public decimal invoice_value { get; set; }
		public string client_order_id { get; set; }

		/// <summary>
		/// Dimensions and weight are plain decimals with no unit fixed by this class.
		/// </summary>
		public decimal item_breadth { get; set; }
		public decimal item_length { get; set; }
		public decimal item_height { get; set; }
		public decimal item_weight { get; set; }
		public bool is_reverse { get; set; }

	}

	public class ItemList
	{
		/// <summary>
		/// Price, quantity and tax percentage are per line, separate from the shipment-level
		/// quantity and invoice_value on Logistics; nothing here sums lines into those totals.
		/// </summary>
		public decimal price { get; set; }
		public string item_name { get; set; }
		public decimal quantity { get; set; }
		public string sku { get; set; }
		public decimal item_tax_percentage { get; set; }
	}
	public class LogisticPicker
	{
		public int CourierId { get; set; }
		public decimal Price { get; set; }
	}
}
