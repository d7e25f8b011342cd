/*
 * Builds two read views for the platform's select API around a Dc. GetDcItemDetailsAsync loads a
 * Dc's stored item rows and turns each into a DcItem, adding pending order quantity, branch
 * availability, item settings, the linked invoice id and unit-of-measure details, and converting
 * quantities into alternate units where one is set. GetInvoiceDetailsAsync fills a Dc header,
 * without items, from an existing invoice, choosing address direction and order type from the type
 * id. Both methods resolve other managers from DependencyConfig on each call and pass the same
 * SelectRequest to every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Places.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
	internal partial class DcManager : BaseManager_Ext, IDcManager
	{ 
		[SelectMethod(ApiName = "getdcitemdetails", ParamName1 = "dcid", ParamName2 = "branchid", ParamName3 = "dctypeid", AppName = "transact", Description = "get dcitem details", UniqueName = "galmelio_transact_dc_getdcitemdetails", MethodName = "getdcitemdetails", ModuleName = "dc", PackageName = "galmelio")]
		public async Task<SelectResponse<List<DcItem>>> GetDcItemDetailsAsync(SelectRequest srequest, Int64 DcId, Int64 BranchId, int DcTypeId)
		{
			var Dreq = new List<DcItem>();
			IOrderManager _ordermanager = DependencyConfig.Resolve<IOrderManager>();
			IItemManager _itemmanager = DependencyConfig.Resolve<IItemManager>();
			IInvoiceManager _invoicemanager = DependencyConfig.Resolve<IInvoiceManager>();
			IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
			var sort = new Unibase.Data.Sorting.SortList();
			sort.Add(new Unibase.Data.Sorting.Sort("dcitemid", Unibase.Data.Enums.SortOrder.Ascending));
			// The sort is set on the shared request before the item load, and the same request
			// object is then passed to every later lookup.
			srequest.SortBy(sort);
			// Stays 0 when no invoice is linked to the Dc, and every returned row then carries 0.
			Int64 InvoiceId = 0;
			var DcItemInfo = await GetDcItembydcIdAsync(srequest, DcId);
			var InvoiceInfo = await _invoicemanager.GetInvoiceByDcAsync(srequest, DcId);
			if (InvoiceInfo.Result != null)
			{
				InvoiceId = InvoiceInfo.Result.InvoiceId;
			}
			// The Dc header supplies the Lob and organization for the setting and address lookups,
			// and the OrderId stamped on every row.
			var DcInfo = await GetDcAsync(srequest, DcId);
			bool IsClaim = false;
			// Together with the setting choice below: type 1 reads the purchase setting, type 2
			// the sales setting, type 3 the purchase setting as a claim, and type 4 the sales
			// setting as a claim.
			if (DcTypeId == 3 || DcTypeId == 4) IsClaim = true;
			string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
			if (DcTypeId == 1 || DcTypeId == 3) SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
			var settinginfo = await _ordermanager.GetSettingByLobIdAsync(srequest, SettingName, DcInfo.Result.LobId, BranchId);
			bool MultipleAddress = false;
			var addressInfo = await _addressManager.GetAddressesByContactIdAsync(srequest,DcInfo.Result.OrganizationId);
			// True only when the organization has two or more addresses; the one flag is copied
			// onto every row.
			if (addressInfo.Result.Count > 1)
			{
               MultipleAddress= true;
			}
			if (DcItemInfo.Result != null)
			{
				foreach (var item in DcItemInfo.Result)
				{
					// Each row waits on three lookups in turn here, plus the order line and UOM
					// schema lookups further down when they apply.
					var PendingQtyInfo = await _ordermanager.GetItemPendingQtyAsync(srequest, item.OrderId, item.ItemId, DcTypeId, item.OrderItemId);
					var ItemAvailQty = await _itemmanager.GetItemAvailabilityAsync(srequest, item.ItemId, BranchId, IsClaim);
					var iteminfo = await _itemmanager.GetGeneralSettingAsync(srequest, item.ItemId);
					// Start from the stored values; they are replaced only by the unit conversion
					// below.
					decimal inQty = item.In_Quantity;
					decimal i_DelQty = item.In_DeliveredQty;
					decimal outQty = item.Out_Quantity;
					decimal o_DelQty = item.Out_DeliveredQty;
					bool IsFoc = false;
					// Both a nonzero default size and an alternate unit are required, so a zero
					// DefaultSize never reaches the division.
					if(item.DefaultSize != Decimal.Zero && item.AlternateUnitId != 0)
					{
						 // For types 1 and 3 the stored in-quantities are divided back into
						 // alternate units, e.g. 24 stored with a default size of 12 shows as 2.
						 // For other types the out-quantity is divided the same way; the
						 // delivered quantity, which the save keeps as posted, is left as stored.
						 if(DcTypeId==1 || DcTypeId == 3)
						{
							inQty = item.In_Quantity/ item.DefaultSize;
							i_DelQty = item.In_DeliveredQty / item.DefaultSize;
						}
						else
						{
							outQty = item.Out_Quantity / item.DefaultSize;
							o_DelQty =item.Out_DeliveredQty;
						}					
					}
					decimal OrderItemQty = 0;
					// A row with no order line, or whose line is not found, keeps an OrderQty of 0
					// and IsFoc false.
					if (item.OrderItemId != 0)
					{
						var OrderItemInfo = await _ordermanager.GetOrderItemAsync(srequest, item.OrderItemId);
						if (OrderItemInfo.Result != null)
						{
							OrderItemQty = OrderItemInfo.Result.Quantity;
							IsFoc = OrderItemInfo.Result.IsFoc;
						}
					}
					var req = new DcItem() { ItemId = item.ItemId, ItemName = item.ItemName, DcItemId = item.DcItemId, Packs = item.Packs, Pieces = item.Pieces, In_DeliveredQty = i_DelQty, In_DamagedQty = item.In_DamagedQty, In_Quantity = inQty, Out_DamagedQty = item.Out_DamagedQty, Out_DeliveredQty = o_DelQty, Out_Quantity = outQty,MrpId = item.MrpId,Mrp = item.Mrp,BatchId = item.BatchId,BatchNo = item.BatchNo,Sku=item.Sku,OrderItemId = item.OrderItemId, PackCount = item.PackCount,PackSize=item.PackSize };
					// Each pending and availability field falls back to zero when its lookup
					// returns no result.
					req.PendingPacks = PendingQtyInfo.Result != null ? PendingQtyInfo.Result.PendingPacks : Decimal.Zero;
					req.PendingPieces = PendingQtyInfo.Result != null ? PendingQtyInfo.Result.PendingPieces : 0;
					req.PendingQty = PendingQtyInfo.Result != null ? PendingQtyInfo.Result.PendingQty : Decimal.Zero;
					req.AvailableQty = ItemAvailQty.Result != null ? ItemAvailQty.Result.Quantity : Decimal.Zero;
					req.AvailablePacks = ItemAvailQty.Result != null ? ItemAvailQty.Result.Packs : 0;
					req.AvailablePieces = ItemAvailQty.Result != null ? ItemAvailQty.Result.Pieces : Decimal.Zero;
					req.TotalPieces = ItemAvailQty.Result != null ? ItemAvailQty.Result.TotalPieces : 0;
					// Taken from the Dc header, not from the row's own OrderId, which is the one
					// used for the pending lookup.
					req.OrderId = DcInfo.Result.OrderId;
					req.InventoryTypeId = iteminfo.Result.InventoryTypeId;
					req.AlternateUnitId = item.AlternateUnitId;
					req.DefaultSize = item.DefaultSize;
					req.IsMultipleUOMs = iteminfo.Result.IsMultipleUOMs;
					req.ParentId = item.ParentId;
				    // Any nonzero ParentId marks the row as a BoM child.
				    req.IsBoMChildItem =item.ParentId== 0 ? false:true;
					req.InvoiceId = InvoiceId;
					req.OrderQty = OrderItemQty;
					req.Weight = item.Weight;
					req.IsFoc = IsFoc;
					req.MultipleAddress = MultipleAddress;
					req.IsItemLock = item.IsItemLock;
					if (settinginfo.Result != null)
					{
						// ItemType is set only when the setting and the item flag agree; e.g. a
						// setting of "Batch/MRP" on an item with EnableBatchNo false and EnableMRP
						// true leaves it unset, because the MRP branch needs the setting to be
						// exactly "MRP".
						if (settinginfo.Result.SettingValue == "Batch/MRP" && iteminfo.Result.EnableBatchNo)
						{
							req.ItemType = "Batch";
						}
						else if (settinginfo.Result.SettingValue == "MRP" && iteminfo.Result.EnableMRP)
						{
							req.ItemType = "MRP";
						}
					}
					// A row counts as a BoM parent when any row in the same result names its
					// DcItemId as ParentId; the whole list is scanned once for each row.
					var BomList = DcItemInfo.Result.Where(x => x.ParentId == item.DcItemId).ToList();
					if (BomList.Count > 0)
					{
						req.IsBoMItem = true;
					}
					if (iteminfo.Result.IsMultipleUOMs)
					{
						var MultipleUOMsInfo = await _itemmanager.GetUOMSchemaDetailsByDefaultUnitIdAsync(srequest, iteminfo.Result.UnitId);
						// Alternate unit ids 0 and 1 skip the unit name lookup, so those rows
						// carry no alternate or default unit names.
						if(item.AlternateUnitId !=0 && item.AlternateUnitId != 1)
						{
							// SingleOrDefault throws if more than one schema detail has the same
							// id.
							var SchemaDetailInfo = MultipleUOMsInfo.Result.Cast<UOMSchemaDetails>().Where(u => u.SchemaDetailId == item.AlternateUnitId).SingleOrDefault();
							if (SchemaDetailInfo != null)
							{
								req.AlternateUnitName = SchemaDetailInfo.AlternateUnitName;
								req.AlternateSize = SchemaDetailInfo.AlternateSize;
								req.DefaultUnitName = SchemaDetailInfo.DefaultUnitName;
							}
						}
						// MultipleUOMs is left unset when the schema has no entries.
						if (MultipleUOMsInfo.Result.Count > 0)
						{
							req.MultipleUOMs = MultipleUOMsInfo.Result;
						}
					}
					Dreq.Add(req);
				}
			}
			return SelectResponse<List<DcItem>>.CreateSuccessResponse("", Dreq);
		}

		[SelectMethod(ApiName = "getinvoicedetails", ParamName1 = "invoiceid", ParamName2 = "dctypeid", AppName = "transact", Description = "get Invoice details", UniqueName = "galmelio_transact_dc_getinvoicedetails", MethodName = "getinvoicedetails", ModuleName = "dc", PackageName = "galmelio")]
		public async Task<SelectResponse<Dc>> GetInvoiceDetailsAsync(SelectRequest srequest, Int64 InvoiceId,int DctypeId)
		{
			var Dreq = new Dc();
			IOrderManager _ordermanager = DependencyConfig.Resolve<IOrderManager>();
			IInvoiceManager _invoicemanager = DependencyConfig.Resolve<IInvoiceManager>();
			ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
			// Stays Sales for types 2 and 4 and is switched to Purchase for every other type.
			OrderType OrderTypeId = OrderType.Sales;
			var InvoiceInfo = await _invoicemanager.GetInvoiceAsync(srequest, InvoiceId);
			if (InvoiceInfo.Result != null)
			{
				var BranchInfo = await _companyManager.GetBranchAsync(srequest, InvoiceInfo.Result.BranchId);
				if(BranchInfo.Result == null)
				{
					return SelectResponse<Dc>.CreateErrorResponse("417", "Branch not found");
				}
				Dreq.CompanyId = BranchInfo.Result.CompanyId;
				Dreq.CompanyName = BranchInfo.Result.CompanyName;
				// Types 2 and 4 copy the invoice addresses as they are; any other type swaps from
				// and to, e.g. an invoice shipping from address 20 to address 10 gives a type 1 Dc
				// shipping from 10 to 20.
				if (DctypeId == 2 || DctypeId == 4)
				{
					Dreq.ShipFromAddressId = InvoiceInfo.Result.ShipFromAddressId;
					Dreq.ShipFromAddressName = InvoiceInfo.Result.ShipFromAddressName;
					Dreq.BillFromAddressId = InvoiceInfo.Result.BillFromAddressId;
					Dreq.BillFromAddressName = InvoiceInfo.Result.BillFromAddressName;
					Dreq.ShipToAddressId = InvoiceInfo.Result.ShipToAddressId;
					Dreq.ShipToAddressName = InvoiceInfo.Result.ShipToAddressName;
					Dreq.BillToAddressId = InvoiceInfo.Result.BillToAddressId;
					Dreq.BillToAddressName = InvoiceInfo.Result.BillToAddressName;
				}
				else
				{
					Dreq.ShipFromAddressId = InvoiceInfo.Result.ShipToAddressId;
					Dreq.ShipFromAddressName = InvoiceInfo.Result.ShipToAddressName;
					Dreq.BillFromAddressId = InvoiceInfo.Result.BillToAddressId;
					Dreq.BillFromAddressName = InvoiceInfo.Result.BillToAddressName;
					Dreq.ShipToAddressId = InvoiceInfo.Result.ShipFromAddressId;
					Dreq.ShipToAddressName = InvoiceInfo.Result.ShipFromAddressName;
					Dreq.BillToAddressId = InvoiceInfo.Result.BillFromAddressId;
					Dreq.BillToAddressName = InvoiceInfo.Result.BillFromAddressName;
					OrderTypeId = OrderType.Purchase;
				}
				Dreq.SalesPersonId = InvoiceInfo.Result.SalesPersonId;
				Dreq.SalesPersonName = InvoiceInfo.Result.SalesPersonName;
				Dreq.LobId = InvoiceInfo.Result.LobId;
				Dreq.LobName = InvoiceInfo.Result.LobName;
				Dreq.RefNo = InvoiceInfo.Result.RefNo;
				Dreq.OrganizationId = InvoiceInfo.Result.OrganizationId;
				Dreq.OrganizationName = InvoiceInfo.Result.OrganizationName;
				Dreq.OrgContactId = InvoiceInfo.Result.OrgContactId;
				// Resolved by type id; ItemType, availability check, AutoMrp and series stay at
				// their defaults when no setting is returned.
				var settinginfo = await GetLobSettingsAsync(srequest, InvoiceInfo.Result.LobId, InvoiceInfo.Result.BranchId, DctypeId);
				if (settinginfo.Result != null)
				{
					Dreq.ItemType = settinginfo.Result.ItemType;
					Dreq.CheckAvailability = settinginfo.Result.CheckAvailability;
					Dreq.AutoMrp = settinginfo.Result.AutoMrp;
					Dreq.SeriesId = settinginfo.Result.SeriesId;
					Dreq.SeriesName = settinginfo.Result.SeriesName;
				}
				// Receives the order type chosen above, so the apply type follows the same sales
				// or purchase split as the addresses.
				var InventoryInfo = await _ordermanager.GetInventoryApplyTypeAsync(srequest, InvoiceInfo.Result.LobId, OrderTypeId, InvoiceInfo.Result.BranchId);
				Dreq.InventoryApplyType = (int)InventoryInfo.Result;
               
			}
			else
			{
				return SelectResponse<Dc>.CreateErrorResponse("417", "Invoice Details not found");
			}
			return SelectResponse<Dc>.CreateSuccessResponse("", Dreq);
		}
	}
}
