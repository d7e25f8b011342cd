/*
 * Item carries one product item row plus a wide set of stock, tax, pricing, plan and UOM fields
 * for callers to fill. GetQuery reads the base items table and joins the item's product, that
 * product's unit and line of business, seven ledger name lookups and one charge row. Its aliases,
 * such as searchterm, itemdivision and accountid, match property names apart from case. PrintQuery
 * repeats that select and adds the template id, lob name and HSN code through one extra left join.
 * GetDefaultSort orders by ItemId ascending, and __TableName names a view rather than the table
 * the two queries read.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Galmelio.Transact.Taxes.Infos;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.Infos
{
	/// <summary>
	/// Product item record. It holds the stored item columns plus many display and calculation
	/// fields (stock, tax, pricing, plan) that the queries below do not select. Those fields keep
	/// their defaults unless other code fills them.
	/// </summary>
	public class Item : BaseInfo, IInfo
	{
		/// <summary>
		/// Members are names, not a mirror of the properties. ItemTypeId, CanSellable, OriginId and
		/// several others have no property on this class, and many properties have no member. So
		/// nameof on a member only supplies a string and does not show that the column is loaded by
		/// the queries here.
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
			Purchasable,
			TenantId,
			RemoteId,
			SearchTerm,
			ManufacturerItemCode,			
			EnableBatchNo,
			CreatedDate,
			LastUpdatedBy,
			LastUpdatedDate,
			StatusId,
			ProductStatusId,
			LobId,
			UnitId,
			UnitName,
			ItemGroupId,
			VersionGuid,
			Sellable,
			Expendable,
			Discountable,
			InventoryTypeId,
			InternalName,
			PurChaseDiscountName,
			SalesDisCountName,
			TaxGroupId,
			PurchaseDiscountItemName,
			SalesDiscountItemName,
			HSNId,
			HSN,
			PartNo,
            SellableCountries,
            PurchasableCountries,
			AppliedOn,
            SetupFee,
            Tenure,
            TenurePeriod,
            Price,
            OneTime,
            Recurring,
            TagGroupId,
            SubscriptionItemType,
            Template,
            AddonImage,
            TemplateId,
            IsOffer, // an item given as an offer (DcManager filters by it)
            IsActive, KEY50, KEY20, // the subscription files filter items on these
            ItemTypeId, CanSellable, CanBuyable, OriginId, IsSellItem, IsDigitalShelf, ITEMID, ITEMGROUPID, SkuTypeId, Gstrate, HsnId, VersionGUID, // columns ItemManager filters items by
            IsIFB // OrderManager
		}
		/// <summary>
		/// Primary key, selected as item.itemid by both queries. __Id returns it, and the default
		/// sort orders on it.
		/// </summary>
		public  Int64 ItemId { get ; set;}
		public Int64 __Id => ItemId; // ItemManager reads the key so
		[System.Text.Json.Serialization.JsonIgnore] public String Hsn => HSN; // ItemManager reads the HSN code so (not a second JSON name of HSN)
		public String UOMName { get; set; } // the unit's name (ItemManager)
		public Boolean IsRoomType { get; set; } // a room-type service item (ItemManager)
		public Int64 RoomTypeId { get; set; }
		/// <summary>
		/// No isoffer column is selected by either query, so a loaded item reports false until
		/// other code sets it.
		/// </summary>
		public Boolean IsOffer { get; set; }
        public  Int64 TemplateId { get; set; }
		/// <summary>
		/// The three installed app ids are not selected by either query and stay 0 after a load.
		/// </summary>
		public  Int64 InstalledAppId { get ; set;}
		public  Int64 InstalledAppIdItem { get ; set;}
		public Int64 AppliedOn { get; set; }
		public  Int64 InstalledAppIdProduct { get ; set;}
		/// <summary>
		/// Filled from products.hsnid, so the HSN belongs to the product and every item of one
		/// product carries the same value.
		/// </summary>
		public Int64 HSNId { get; set; }
		/// <summary>
		/// Neither query selects a column named hsn. PrintQuery returns the code under the alias
		/// hsncode instead.
		/// </summary>
		public String HSN { get; set; }
		public String TaxGroupName { get; set; }
		public Decimal TaxAmount { get; set; }
		public String strTaxPercents { get; set; }
		
		/// <summary>
		/// GetQuery coalesces item.accountid to 0, so an item with no account loads 0 here.
		/// AccountName stays null in that case because the ledger join compares the raw,
		/// uncoalesced column.
		/// </summary>
		public Int64 AccountId { get ; set;}
		public  String AccountName { get ; set;}
		public  String SKU { get ; set;}
        public String ShortCode { get; set; }
		public String InvoiceNo { get; set;}
		public  String ItemName { get ; set;}
		public  String RefNo { get ; set;}
		public  Decimal DiscountPercent { get ; set;}
        public  Decimal DiscountAmount { get ; set;}
		public  String LobName { get ; set;}
		public  String PurchaseDiscountItemName { get ; set;}
		public  String SalesDiscountItemName { get ; set;}
		public  Int64 Manufacturer { get ; set;}
		public  String InvoiceDate { get ; set;}
		public  String OrganizationName { get ; set;}
		public  String RemoteId { get ; set;}
        public Int64 ProductId { get; set; }
		/// <summary>
		/// The four dimensions come straight from the item row. Their unit ids and unit names below
		/// are not selected and keep their defaults.
		/// </summary>
		public Decimal ItemWidth { get; set; }
		public Decimal ItemHeight { get; set; }
		public Decimal ItemLength { get; set; }
		public Decimal ItemWeight { get; set; }
        public Int64 WeightUnitId { get; set; }
        public Int64 HeightUnitId { get; set; }
        public Int64 LengthUnitId { get; set; }
        public Int64 WidthUnitId { get; set; }
        public  Int64 ItemSettingId { get ; set;}
        /// <summary>
        /// None of the warranty fields are selected by these queries, so they keep their defaults
        /// after a load.
        /// </summary>
        public  Boolean Warranty_HasWarranty { get ; set;}
        public  int Warranty_Duration_Number { get ; set;}
        public  String Warranty_Duration_Tenure { get ; set;}
        public  String Warranty_AppliedFrom { get ; set;}
        public  String WarrantyProvider { get; set; }
        public  String WeightUnitName { get; set; }
        public  String WidthUnitName { get; set; }
        public  String HeightUnitName { get; set; }
        public  String LengthUnitName { get; set; }
        public String Notes { get; set; }
		public String PurchaseDescription { get; set; }
		public String SalesDescription { get; set; }
		public String ManufacturerItemCode { get; set; }
        /// <summary>
        /// PackSize and PackCount load from item.packsize and item.packcount with no coalesce, so a
        /// null column reaches the mapper as null.
        /// </summary>
        public Decimal PackSize { get; set; }
        public Decimal PackCount { get; set; }
        public String PackingTypeName { get; set; }
        public String TariffNo { get; set; }
        public Int64 TariffGroupId { get; set; }
        public  Int64 SNoSeriesId { get ; set;}
        public String SeriesName { get; set; }
        public Boolean Sellable { get; set; }
        public Boolean Expendable { get; set; }
        public Boolean Discountable { get; set; }
        public String ManufacturerName { get; set; }
        public int ExpiryTenure { get; set; }
        public int ExpiryTypeId { get; set; }
        public int ExpiryTenureTypeId { get; set; }
        public Boolean Purchasable { get; set; }
        public String ProductName { get; set; }
        public  Int64 ItemGroupId { get ; set;}
        public  Int64 ItemLabelTypeId { get ; set;}
        public  String ItemGroupName { get ; set;}
        /// <summary>
        /// Taken from the lob row reached through products.lobid, so it always equals the product's
        /// lob. Items whose lob row is missing are not returned at all, because that join is an
        /// inner join.
        /// </summary>
        public Int64 LobId { get; set; }
        public Decimal Packs { get; set; }
        /// <summary>
        /// Read from products.unitid, the same key the unit join uses, so UnitId and UnitName both
        /// describe the product's unit rather than an item-level unit.
        /// </summary>
        public  Int64 UnitId { get ; set;}
        public  String UnitName { get ; set;}
        public  Int64 InventoryTypeId { get ; set;}
        public String PhotoUrl { get; set; }
        public String ImageUrl { get; set; }
        /// <summary>
        /// Comes from products.enablebatchno, so batch tracking is set per product and shared by
        /// all of its items.
        /// </summary>
        public Boolean EnableBatchNo { get; set; }
        public Decimal Quantity { get; set; }
        public String SalesPersonName { get; set; }
        public Int64 SeriesTypeId { get; set; }
        public Int64 SeriesId { get; set; }
        public Decimal PacksAndPieces { get; set; }
        public Decimal Pieces { get; set; }
        public Int64 PurchaseDiscountId { get; set; }
        public Int64 SalesDiscountId { get; set; }
        public Boolean EnableMRP { get; set; }
		// BoM
		public Boolean IsBoMAvailable { get; set; }
		public Boolean IsDefBoMAvailable { get; set; }
		/// <summary>
		/// Each of these six account ids pairs with the name field below it. A name comes from its
		/// own aliased ledger join and is null when the id matches no ledger.
		/// </summary>
		public Int64 SalesAccountId { get; set; }
		public Int64 SalesReturnAccountId { get; set;}
		public Int64 CreditNoteId { get; set;}
		public Int64 MeterGroupId { get; set; }
		public Int64 DebitNoteId { get; set; }
		public Int64 PurchaseAccountId { get; set; }
		public Int64 PurchaseReturnAccountId { get; set; }
		public String SalesAccountName { get; set; }
		public String SalesReturnAccountName { get; set; }
		public String CreditNoteName { get; set; }
		public String DebitNoteName { get; set; }
		public String PurchaseAccountName { get; set; }
		public String PurchaseReturnAccountName { get; set; }
        public String PurChaseDiscountName { get; set; }
        public String SalesDisCountName { get; set; }
        /// <summary>
        /// Both prices are coalesced to 0 in SQL, so an unpriced item loads 0 rather than null.
        /// </summary>
        public Decimal PurchasePrice { get; set; }
        public Decimal SalesPrice { get; set; }
        public Int64 PlanItemId { get; set; }
        public Decimal Points { get; set; }
        public Int64 PlanId { get; set; }
        public String PlanName { get; set; }
        public String OfferName { get; set; }
        public Int64 OfferId { get; set; }
        /// <summary>
        /// TaxPercentList, MultipleUOMs and UOMs are never created here. They stay null after a
        /// load until assigned, so code that enumerates them must handle null.
        /// </summary>
        public List<TaxGroupPercent> TaxPercentList { get; set; }
        public Boolean IsSpecialPrice { get; set; }
        public Decimal TaxRateAmount { get; set; }
        public Decimal TaxRate { get; set; }
        public Decimal TaxPercentage { get; set; }
        public Boolean IsFocAvailable { get; set; }

        // Promotional Offers
        public Boolean IsOfferAvailable { get; set; }
        public Int32 OffersCount { get; set; }

        /// <summary>
        /// InternalName is also one of the four parts joined into SearchTerm.
        /// </summary>
        public String InternalName { get; set; }
        public Decimal ObQty { get; set; }
        /// <summary>
        /// A null obdate is replaced by current_date in SQL. A loaded item therefore carries the
        /// database's date at read time, never DateTime's default.
        /// </summary>
        public DateTime ObDate { get; set; }
        public Decimal UnitPrice { get; set; }
        public Int64 ManufacturerId { get; set; }
        public Decimal Mrp { get; set; }
         
        public Int64 PriceListId { get ; set;}
        public string PriceListName { get ; set;}
        /// <summary>
        /// The availability figures are not selected by either query and stay 0 until other code
        /// fills them.
        /// </summary>
        public Decimal AvailablePacks { get; set; }
        public Decimal AvailablePieces { get; set; }
        public Decimal TotalAvailablePieces { get; set; }
        public Decimal AvailableQuantity { get; set; }
        public string DisCountinuePortalIds { get; set; }
        public string MarkasDPortalIds { get; set; }
        public Int64 TaxGroupId { get; set; }
        /// <summary>
        /// Not selected by these queries, so it stays 0 after a plain load.
        /// </summary>
        public Int64 TotalRecords { get; set; }
        public string PartNo { get; set; }
        /// <summary>
        /// Built in SQL by concatenating itemname, sku, internalname and partno with no separator,
        /// and nulls become empty strings. For example 'Pen', 'P1', null and 'X9' give 'PenP1X9'.
        /// </summary>
        public string SearchTerm { get; set; }
        public String CountryCode { get; set; }
        /// <summary>
        /// Loaded as 0 when item.division is null, otherwise as the stored division.
        /// </summary>
        public Int32 ItemDivision { get; set; }
        public Int32 PriceControl { get; set; }
        
        /// <summary>
        /// Both country fields are loaded as the raw stored strings; nothing here splits or checks
        /// them.
        /// </summary>
        public String SellableCountries { get; set; }
        public String PurchasableCountries { get; set; }
        public Boolean IsMultipleUOMs { get; set; }
        public Boolean IsManualUOM { get; set; }

        public Int64 UOMSchemaId { get; set; }
        public Boolean SalesSetting { get; set; }
        public Boolean PurchaseSetting { get; set; }
        public List<UOMSchemaDetails> MultipleUOMs { get; set; }
        public Decimal SetupFee { get; set; }
        public int Tenure { get; set; }
        public int TenurePeriod { get; set; }
        public Decimal Price { get; set; }
        public int OneTime { get; set; }
        public int Recurring { get; set; }
        public Int64 TagGroupId { get; set; }
        public int SubscriptionItemType { get; set; }
        public String Description { get; set; }

        /// <summary>
        /// Both are 0 when no charge row matches, because the charge values are coalesced.
        /// </summary>
        public Decimal DefaultPercent { get; set; }
        public Decimal DefaultValue { get; set; }
        public String Template { get; set; }
        public String AddonImage { get; set; }
        public List<Uom> UOMs { get; set; }
        public string ItemIds { get; set; }
        // Min and Max Orderable quantity
        public decimal ARMinQty { get; set; }
        public decimal ARMaxQty { get; set; }
        public Boolean EnableMaxQty { get; set; }
        public Boolean EnableMinQty { get; set; }
        /// <summary>
        /// MinQty and MaxQty load as 0 when the columns are null. EnableMinQty and EnableMaxQty are
        /// not selected and stay false.
        /// </summary>
        public decimal MinQty { get; set; }
        public decimal MaxQty { get; set; }
        /// <summary>
        /// Filled from products.statusid by GetQuery only. PrintQuery does not select it, so on
        /// print loads this stays 0.
        /// </summary>
        public int ProductStatusId { get; set; }
        /// <summary>
        /// Names a view, while GetQuery and PrintQuery build their own select over the base items
        /// table. The two sources must stay in step on column names.
        /// </summary>
        public string __TableName {
			// Reads that go by __TableName see the view's columns. Adding a column to the queries
			// below does not add it to the view.
			get { return "vw_GalmelioTransact_Iteminfo";}
		}
		/// <summary>
		/// The sort key is a literal string rather than nameof(Property.ItemId), so renaming ItemId
		/// would not update it.
		/// </summary>
		public SortList GetDefaultSort() {
			SortList objSorts = new SortList();
			objSorts.Add(new Sort("ItemId", SortOrder.Ascending));
			return objSorts;
		}
		/// <summary>
		/// Builds the standard item load. The inner joins to products, units and business lines
		/// (lobs) drop any item whose product, unit or lob row is missing. Every ledger and charge
		/// join is a left join, so a missing account only leaves its name null.
		/// </summary>
		public override Select GetQuery(){
            // Each entry is one select expression, except the searchterm entry, which packs three
            // comma-separated expressions (searchterm, itemdivision, accountid) into one string.
            // Splitting or editing it must keep those commas. The C# " " pieces only add spaces to
            // the SQL text, not to the concatenated value.
            string[] Columns = new string[]{
            "item.itemid",
            "item.sku",
            "item.itemname",
            "item.productid",
            "item.enablemrp",
            "item.purchasedescription",
            "item.salesdescription",
            "item.packsize",
            "item.packcount",
            "item.packingtypeid",
            "item.tariffno",
            "COALESCE(item.obqty,0) as obqty",
            "item.appliedon",
            "COALESCE(item.obdate,current_date) as obdate",
            "COALESCE(item.purchaseprice,0) as purchaseprice",
            "COALESCE(item.salesprice,0) as salesprice",
            "item.photourl",
            "item.tenantid",
            "item.versionguid",
            "item.statusid",
            "item.createddate",
            "item.createdby",
            "item.lastupdateddate",
            "item.lastupdatedby",
            "item.latid",
            "item.lngid",
            "item.ownerid",
            "item.remoteid",
            "item.sourceid",            
            "item.ipaddress",
            "item.deviceid",
            "item.sellable",
            "item.purchasable",
            "item.internalname",
            "lob.lobid",
            "lob.taggroupid",
            "item.sellablecountries",
            "item.purchasablecountries",
            "item.subscriptionitemtype",
                        "products.statusid as productstatusid",
            "products.inventorytypeid",
            "products.productname",
            "unit.unitname",
            "products.enablebatchno",
            "products.itemgroupid",
            "item.partno",
            "COALESCE(item.itemname, ''::character varying)::text " + " " +
                    "|| COALESCE(item.sku, ''::character varying)::text" + " " +
                    "|| COALESCE(item.internalname, ''::character varying)::text" + " " +
                    "|| COALESCE(item.partno, ''::character varying)::text AS searchterm" + ", " +
                    "CASE WHEN item.division IS NULL THEN 0 ELSE item.division END AS itemdivision" + ", " +
                    "COALESCE(item.accountid, 0::bigint) AS accountid",
            "galmeliotransact_ledgers.ledgername AS accountname",
            "item.discountable",
            "products.ismultipleuoms",
            "products.ismanualuom",
            "products.uomschemaid",
            "products.unitid",
            "item.imageurl",
            "item.addonimage",
            "item.template",
            "item.pricecontrol",
            "item.salesaccountid",
            "item.salesreturnaccountid",
            "item.purchaseaccountid",
            "item.purchasereturnaccountid",
            "item.creditnoteid",
            "item.debitnoteid",
            "sa.ledgername AS salesaccountname",
            "sra.ledgername AS salesreturnaccountname",
            "pa.ledgername AS purchaseaccountname",
            "pra.ledgername AS purchasereturnaccountname",
            "ca.ledgername AS creditnotename",
            "da.ledgername AS debitnotename",
            "item.salessetting",
            "item.purchasesetting",
            "item.itemweight",
            "item.itemheight",
            "item.itemwidth",
            "item.itemlength",
            "item.description",
            "item.setupfee",
             "coalesce(item.minqty, 0) as minqty",
                "coalesce(item.maxqty, 0) as maxqty",
            "products.hsnid",           
            "COALESCE(galmeliotransact_charges.defaultpercent,0) as defaultpercent",
            "COALESCE(galmeliotransact_charges.defaultvalue,0) as defaultvalue"
            };
			// The three inner joins filter rows, and the left joins only add names. The account
			// ledger join has no alias, so its ledgername and the charge join's condition both
			// refer to the bare table name, and aliasing it would mean changing both. The charge
			// row is matched to the ledger reached through item.accountid. An item with no account
			// therefore gets defaultpercent and defaultvalue of 0.
			return new Select("galmeliotransact_items item").Columns(Columns)
				.InnerJoin("galmeliotransact_products products", 
                           Exp.EqColumns("item.productid", "products.productid"))
                .InnerJoin("galmeliotransact_unitofmeasurement unit",
                           Exp.EqColumns("products.unitid", "unit.unitid"))
                .InnerJoin("galmeliocmn_lobs lob",
                           Exp.EqColumns("lob.lobid", "products.lobid"))
                .LeftOuterJoin("galmeliotransact_ledgers",
                               Exp.EqColumns("item.accountid", "galmeliotransact_ledgers.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers sa",
                               Exp.EqColumns("item.salesaccountid", "sa.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers sra",
                               Exp.EqColumns("item.salesreturnaccountid", "sra.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers pa",
                               Exp.EqColumns("item.purchaseaccountid", "pa.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers pra",
                               Exp.EqColumns("item.purchasereturnaccountid", "pra.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers ca",
                               Exp.EqColumns("item.creditnoteid", "ca.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers da",
                               Exp.EqColumns("item.debitnoteid", "da.ledgerid"))
                .LeftOuterJoin("galmeliotransact_charges",
                               Exp.EqColumns("galmeliotransact_charges.chargeid","galmeliotransact_ledgers.ledgerid"));
        }
        
        /// <summary>
        /// Print variant of GetQuery. It adds the template id, lob name and classification code.
        /// Apart from those columns and the extra join below, the column list and joins must mirror
        /// GetQuery.
        /// </summary>
        public Select PrintQuery(SelectRequest srequest)
        {
            // Same list as GetQuery without products.statusid, with templateid, lobname and
            // hsncode added at the end. Edits to one list need the same edit in the other.
            string[] Columns = new string[]{
            "item.itemid",
            "item.sku",
            "item.itemname",
            "item.productid",
            "item.enablemrp",
            "item.purchasedescription",
            "item.salesdescription",
            "item.packsize",
            "item.packcount",
            "item.packingtypeid",
            "item.tariffno",
            "COALESCE(item.obqty,0) as obqty",
            "item.appliedon",
            "COALESCE(item.obdate,current_date) as obdate",
            "COALESCE(item.purchaseprice,0) as purchaseprice",
            "COALESCE(item.salesprice,0) as salesprice",
            "item.photourl",
            "item.tenantid",
            "item.versionguid",
            "item.statusid",
            "item.createddate",
            "item.createdby",
            "item.lastupdateddate",
            "item.lastupdatedby",
            "item.latid",
            "item.lngid",
            "item.ownerid",
            "item.remoteid",
            "item.sourceid",            
            "item.ipaddress",
            "item.deviceid",
            "item.sellable",
            "item.purchasable",
            "item.internalname",
            "lob.lobid",
            "lob.taggroupid",
            "item.sellablecountries",
            "item.purchasablecountries",
            "item.subscriptionitemtype",
            "products.inventorytypeid",
            "products.productname",
            "unit.unitname",
            "products.enablebatchno",
            "products.itemgroupid",
            "item.partno",
            "COALESCE(item.itemname, ''::character varying)::text " + " " +
                    "|| COALESCE(item.sku, ''::character varying)::text" + " " +
                    "|| COALESCE(item.internalname, ''::character varying)::text" + " " +
                    "|| COALESCE(item.partno, ''::character varying)::text AS searchterm" + ", " +
                    "CASE WHEN item.division IS NULL THEN 0 ELSE item.division END AS itemdivision" + ", " +
                    "COALESCE(item.accountid, 0::bigint) AS accountid",
            "galmeliotransact_ledgers.ledgername AS accountname",
            "item.discountable",
            "products.ismultipleuoms",
            "products.ismanualuom",
            "products.uomschemaid",
            "products.unitid",
            "item.imageurl",
            "item.addonimage",
            "item.template",
            "item.pricecontrol",
            "item.salesaccountid",
            "item.salesreturnaccountid",
            "item.purchaseaccountid",
            "item.purchasereturnaccountid",
            "item.creditnoteid",
            "item.debitnoteid",
            "sa.ledgername AS salesaccountname",
            "sra.ledgername AS salesreturnaccountname",
            "pa.ledgername AS purchaseaccountname",
            "pra.ledgername AS purchasereturnaccountname",
            "ca.ledgername AS creditnotename",
            "da.ledgername AS debitnotename",
            "item.salessetting",
            "item.purchasesetting",
            "item.itemweight",
            "item.itemheight",
            "item.itemwidth",
            "item.itemlength",
            "item.description",
            "item.setupfee",
             "coalesce(item.minqty, 0) as minqty",
                "coalesce(item.maxqty, 0) as maxqty",
            "products.hsnid",           
            "COALESCE(galmeliotransact_charges.defaultpercent,0) as defaultpercent",
            "COALESCE(galmeliotransact_charges.defaultvalue,0) as defaultvalue",
            "item.templateid",
            "lob.lobname",
            "hsn.hsncode",
            "item.imageurl"
            };
            // The hsn left join sits between the unit and lob inner joins. Because it is a left
            // join, items whose product has no HSN row still appear, with hsncode null.
            return new Select("galmeliotransact_items item").Columns(Columns)
                .InnerJoin("galmeliotransact_products products",
                           Exp.EqColumns("item.productid", "products.productid"))
                .InnerJoin("galmeliotransact_unitofmeasurement unit",
                           Exp.EqColumns("products.unitid", "unit.unitid"))
                           .LeftOuterJoin("galmeliotransact_hsns hsn",
                           Exp.EqColumns("products.hsnid","hsn.hsnid"))
                .InnerJoin("galmeliocmn_lobs lob",
                           Exp.EqColumns("lob.lobid", "products.lobid"))
                .LeftOuterJoin("galmeliotransact_ledgers",
                               Exp.EqColumns("item.accountid", "galmeliotransact_ledgers.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers sa",
                               Exp.EqColumns("item.salesaccountid", "sa.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers sra",
                               Exp.EqColumns("item.salesreturnaccountid", "sra.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers pa",
                               Exp.EqColumns("item.purchaseaccountid", "pa.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers pra",
                               Exp.EqColumns("item.purchasereturnaccountid", "pra.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers ca",
                               Exp.EqColumns("item.creditnoteid", "ca.ledgerid"))
                .LeftOuterJoin("galmeliotransact_ledgers da",
                               Exp.EqColumns("item.debitnoteid", "da.ledgerid"))
                .LeftOuterJoin("galmeliotransact_charges",
                               Exp.EqColumns("galmeliotransact_charges.chargeid", "galmeliotransact_ledgers.ledgerid"));
        }
	}
}
