/*
 * Declares the asynchronous contract for reading and updating inventory data: items and their
 * settings, availability and quantities, products, aliases, portals, reconciliation records, UOM
 * schemas, BoM entries, prices, HSN records and item groups. Most reads take a SelectRequest and
 * come back wrapped in a SelectResponse<T>. State-changing calls take an ActionRequest and return
 * an ActionResponse. GetItemSpecifications and GetIsPointsItemsAsync are the exceptions to that
 * pairing. Lookups for one record take a long id, and their batch forms take the ids as one string
 * and return a List.
 */
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.Transact.Inventory.Infos;
using System.Collections.Generic;
using Galmelio.Transact.Orders.Enums;
using Unibase.Platform.Templates.Infos;

namespace Galmelio.Transact.Inventory.Managers
{
	public interface IItemManager : IManager
	{
		/// <summary>
		/// Unlike most members, this returns a bare string with no SelectResponse envelope, so
		/// callers get no status wrapper around the specification text.
		/// </summary>
		Task<string> GetItemSpecifications(SelectRequest request, long ItemId);

		Task<ActionResponse> ChangeItemsStage(ActionRequest request);

		/// <summary>
		/// Takes item ids and a lob id on top of the term and auth token that
		/// ItemsAutoCompleteAsync takes, and both return Option lists from the AutoComplete
		/// helpers.
		/// </summary>
		Task<SelectResponse<List<Option>>> AutoItemsAsync(SelectRequest request, string itemids, long lobid, string term, string authtoken);

		Task<SelectResponse<Item>> GetItemAsync(SelectRequest request, long itemid);

		Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request, string ItemIds);

		Task<SelectResponse<List<Item>>> GetItemsbySKUsAsync(SelectRequest request, string SKUs);

		Task<SelectResponse<Item>> GetItemBySKUAsync(SelectRequest request, string SKU);

		/// <summary>
		/// The type argument is a plain int rather than an enum, so nothing in this contract limits
		/// which values callers pass.
		/// </summary>
		Task<SelectResponse<Item>> GetItemSettingAsync(SelectRequest srequest, long ItemId, long BranchId, int type);

		Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemId, long BranchId, bool IsClaim);

		Task<SelectResponse<List<ItemAvailability>>> GetItemsAvailabilityAsync(SelectRequest request, string ItemIds, string BranchIds, bool IsClaim);

		/// <summary>
		/// This is the only member that takes an OrderType, which is why the Orders enums namespace
		/// is imported.
		/// </summary>
		Task<SelectResponse<List<Item>>> GetVariantDetailsWithAvailabilityAsync(SelectRequest srequest, string ItemIds, long PriceCodeId, long ContactId, OrderType OrderType, bool isExcise, long WareHouseId);
		
		/// <summary>
		/// Returns an ActionResponse even though it takes a SelectRequest, unlike the other read
		/// methods here.
		/// </summary>
		Task<ActionResponse<List<Item>>> GetIsPointsItemsAsync(SelectRequest srequest, long LobId, decimal Points, long BranchId, bool IsEligibleItemsOnly, int Page, int Rows, string SearchTerm ,string ItemIds, long ContactId);
		
		Task<SelectResponse<List<Option>>> ItemsAutoCompleteAsync(SelectRequest request, string term, string authtoken);

		Task<SelectResponse<ItemPortal>> GetItemPortalByBranchIdsAsync(SelectRequest request, long itemId, string BranchIds);

		Task<SelectResponse<List<ItemPortal>>> GetItemsPortalsByBranchIdsAsync(SelectRequest request, string ItemIds, string BranchIds);

		Task<SelectResponse<ItemAlias>> GetItemAliasAsync(SelectRequest request, long itemId, long contactId);

		Task<SelectResponse<List<ItemAlias>>> GetItemAliasListAsync(SelectRequest request, string itemIds, long contactId);


		/// <summary>
		/// This is one of three GetItemsAsync overloads: it takes no filter, while the others take
		/// an id string or a LobId.
		/// </summary>
		Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request);

		Task<SelectResponse<Product>> GetProductAsync(SelectRequest request, long ProductId);

		Task<SelectResponse<Product>> GetProductbyNameAsync(SelectRequest request, string ProductName);

		Task<SelectResponse<SNoSeriesSetting>> GetSnoSeriesSettingAsync(SelectRequest request, long ItemId);

		/// <summary>
		/// Returns just the quantity as a decimal inside the SelectResponse, and
		/// GetAvailableQtyAsync is the form without an MRPId.
		/// </summary>
		Task<SelectResponse<decimal>> GetAvailableMRPQtyAsync(SelectRequest srequest, long ItemId,long BranchId,long MRPId,bool isdcqty);
		
		Task<SelectResponse<decimal>> GetAvailableQtyAsync(SelectRequest srequest, long ItemId,long BranchId,bool isclaim,bool isdcqty);
		
		Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request, long LobId);

		Task<SelectResponse<Item>> GetGeneralSettingAsync(SelectRequest request, long itemid);

		Task<SelectResponse<Item>> GetItemBySKUandLobAsync(SelectRequest request, string SKU, long LobId);

		Task<SelectResponse<List<Item>>> GetItemsByLobAsync(SelectRequest request, long LobId);

		Task<ActionResponse<Item>> RefreshServiceItemsAsync(ActionRequest request);

		Task<ActionResponse<Item>> RefreshHSNsAsync(ActionRequest request);

		Task<SelectResponse<Item>> GetItemsByGuidAsync(SelectRequest request, string VersionGuid);

		Task<SelectResponse<Item>> GetItembyNameAsync(SelectRequest request, string itemname);

		Task<SelectResponse<ItemAvailability>> GetItemMrpAvailabilityAsync(SelectRequest request, long ItemId, long BranchId, long mrpid);

		Task<SelectResponse<List<ItemAvailability>>> GetItemAvailabilityByItemIdsAsync(SelectRequest request, string ItemIds, long BranchId, bool IsClaim);

		//Item Reconcilation

		Task<ActionResponse<ItemReconcilationDetails>> UpdateIsReconcilAsync(ActionRequest request,long ItemRecDetailId);

		/// <summary>
		/// Returns a PrintTemplate, which is why the Unibase templates namespace is imported.
		/// </summary>
		Task<SelectResponse<PrintTemplate>> GetItemsHtmlAsync(SelectRequest srequest, long ItemId, long TemplateId);

		Task<SelectResponse<ItemReconcilation>> GetItemReconcilationAsync(SelectRequest request,string VersionGuid );

		Task<SelectResponse<List<ItemReconcilationDetails>>> GetItemReconcilationDetailsAsync(SelectRequest request,long ItemRecId);

		Task<SelectResponse<List<ItemReconcilationDetails>>> GetItemRecDetailsAsync(SelectRequest request, long ItemRecId, long ItemId);

		Task<SelectResponse<ItemAvailability>> GetItemAvailability_RecAsync(SelectRequest request, long ItemId, long BranchId);

		Task<SelectResponse<ItemReconcilationDetails>> GetReconciliationDetailsAsync(SelectRequest request, long ItemId,bool IsReconcil);

		//UOM Schemas

		Task<SelectResponse<List<UOMSchemaDetails>>> GetUOMSchemaDetailsByDefaultUnitIdAsync(SelectRequest request, long DefaultUnitId);

		Task<SelectResponse<UOMSchemaDetails>> GetUOMSchemaDetailByAltUnitIdAsync(SelectRequest request, long AlternateUnitId);

		Task<SelectResponse<UOMSchemaDetails>> GetUOMSchemaDetailByIdAsync(SelectRequest request, long SchemaDetailId);

		Task<SelectResponse<List<Uom>>> GetUOMsAsync(SelectRequest request);

		//ItemBom

		Task<SelectResponse<List<ItemBoM>>> GetItemBoMByParentItemIdAsync(SelectRequest request, long ParentItemId);

		Task<SelectResponse<List<ItemBoM>>> GetItemsBoMByParentItemIdsAsync(SelectRequest request, string ParentItemIds);

		Task<SelectResponse<ItemBoM>> GetItemBoMByItemIdAsync(SelectRequest request, long ItemId);

		/// <summary>
		/// This method and RefreshListPriceAsync act on a child item, while UpdateBoMListPriceAsync
		/// and UpdateBoMCustomPriceAsync take the parent item id along with the same price ids.
		/// </summary>
		Task<ActionResponse> RefreshCustomPriceAsync(ActionRequest request, long ChildItemId, long PriceListId, long PriceCodeId, long PriceValueId);

		Task<ActionResponse> RefreshListPriceAsync(ActionRequest request, long ChildItemId, long PriceListId);

		Task<SelectResponse<ItemBoM>> GetItemBoMByItemIdAndParentItemIdAsync(SelectRequest request, long ChildItemId, long ParentItemId);

		Task<ActionResponse> UpdateBoMListPriceAsync(ActionRequest request, long ParentItemId, long PriceListId);

		Task<ActionResponse> UpdateBoMCustomPriceAsync(ActionRequest request, long ParentItemId, long PriceListId, long PriceCodeId, long PriceValueId);

		Task<SelectResponse<List<Item>>> GetItemsByProductIdAsync(SelectRequest request,long ProductId);

		Task<SelectResponse<List<Product>>> GetProductsByLobAsync(SelectRequest request, long lobId);

		/// <summary>
		/// Overloads GetProductAsync to find a product by name, inventory type and lob instead of
		/// by ProductId.
		/// </summary>
		Task<SelectResponse<Product>> GetProductAsync(SelectRequest request, string ProductName, int InventoryTypeId, long LobId);

		Task<SelectResponse<Hsn>> GetHsnAsync(SelectRequest request, string HsnCode);
		
		/// <summary>
		/// Returns a single ItemGroups matched by name despite the plural method name, while
		/// GetItemGroupListAsync returns the list.
		/// </summary>
		Task<SelectResponse<ItemGroups>> GetItemGroupsAsync(SelectRequest request, string ItemGroupName);

		Task<SelectResponse<ItemGroups>> GetItemGroupAsync(SelectRequest request, long ItemGroupId);

		Task<SelectResponse<List<ItemGroups>>> GetItemGroupListAsync(SelectRequest request);
		
		Task<SelectResponse<List<ItemGroups>>> GetItemGroupsByTarrifGroupAsync(SelectRequest request, long TariffGroupid);
	}
}
