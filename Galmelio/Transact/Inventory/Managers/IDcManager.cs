/*
 * Declares the contract a manager implements for Dc records, their items, serial-numbered stock
 * and the links between them, on top of the platform's IManager. Reads take a SelectRequest and
 * return a SelectResponse wrapper, and writes take an ActionRequest and return an ActionResponse
 * wrapper. A few members break that pattern, which the comments below point out. Inputs to saves
 * are mostly typed from the Requests namespace, while results use the unqualified info types.
 */
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data;

#region Import
using System.Collections.Generic;
using Galmelio.Transact.Inventory.Enums;
using System.Dynamic;
using System;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.Templates.Infos;
#endregion

namespace Galmelio.Transact.Inventory.Managers
{
	/// <summary>
	/// Every member is asynchronous except BravetoGenerateSerialNos, so implementers must provide
	/// both forms of that operation.
	/// </summary>
	public interface IDcManager : IManager
	{
		#region Dc

		/// <summary>
		/// Overloaded with the four-argument GetDcAsync below; this one selects by a single id, the
		/// other by contact, line and type together.
		/// </summary>
		Task<SelectResponse<Dc>> GetDcAsync(SelectRequest srequest, long Dcid);

		Task<SelectResponse<Dc>> GetDcByGuidAsync(SelectRequest srequest, string VersionGuid);

		Task<SelectResponse<Dc>> GetDcByRefDcIdAsync(SelectRequest srequest, long RefDcid);

		/// <summary>
		/// The type filter is an int here but a long in GetLatestDCAsync; an int argument widens to
		/// long implicitly, so either call compiles with the same variable.
		/// </summary>
		Task<SelectResponse<Dc>> GetDcByRefNoAsync(SelectRequest srequest, string RefNo, int DcTypeId);

		Task<SelectResponse<List<Dc>>> GetDcsAsync(SelectRequest srequest, long OrderId);

		Task<SelectResponse<Dc>> GetDcAsync(SelectRequest request, long OrgContactId, long LobId, int DcTypeId);

		Task<SelectResponse<Dc>> GetLatestDCAsync(SelectRequest SelectReq, long DcType);

		/// <summary>
		/// Takes the Requests.Dc input shape and returns the saved record in the unqualified Dc
		/// type.
		/// </summary>
		Task<ActionResponse<Dc>> SaveDcAsync(ActionRequest request, Requests.Dc obj);

		Task<SelectResponse<Dc>> GetDcByDcNoAsync(SelectRequest srequest, string dcno);

		Task<SelectResponse<PrintTemplate>> GetDcHtmlAsync(SelectRequest srequest, long DcId, long TemplateId);

		Task<SelectResponse<List<OrderItem>>> GetPendingDcItemsForInvoiceAsync(SelectRequest request, long DcId);

		Task<SelectResponse<List<Dc>>> GetDcsByOrderIdAsync(SelectRequest sRequest, long OrderId);

		Task<SelectResponse<OrderSettings>> GetOrderSettingbyDcTypeAsync(SelectRequest srequest, long LobId, long BranchId, int DcType);

		/// <summary>
		/// Returns a bare list instead of a response wrapper, so a caller gets no status or message
		/// from this call, only the reallocated items.
		/// </summary>
		Task<List<Requests.DcItem>> AllocateItemsbyMRPAsync(SelectRequest srequest, List<Requests.DcItem> dcItems, long LobId);

		/// <summary>
		/// The window is given as DateTime values, while RefreshStockValue below takes its dates as
		/// strings.
		/// </summary>
		Task<ActionResponse<List<string>>> schedulerSaveInvoiceAsync(ActionRequest request, DateTime FromDate, DateTime ToDate);

		/// <summary>
		/// Unlike SaveDcAsync, this takes an already-built Dc plus a separate item list and three
		/// ids, and the caller supplies all of them.
		/// </summary>
		Task<ActionResponse<Dc>> SaveGRNAsync(ActionRequest request, Dc Dcinfo, List<Requests.DcItem> DcItemReq, long SeriesId, long FormId, long StageId);

		Task<ActionResponse<Dc>> CreateInvoiceFromDCAsync(ActionRequest request, long DcId);

		/// <summary>
		/// Returns a string payload and, unlike every other async member, has no Async suffix; the
		/// log id is passed as a string.
		/// </summary>
		Task<ActionResponse<string>> AutoInvoice(ActionRequest request, string Description, long DcId, string DataApiLogId);

		#endregion Dc

		#region DcItem
		/// <summary>
		/// Paired with a list overload below; passing a List selects that overload, which returns a
		/// list of saved items.
		/// </summary>
		Task<ActionResponse<DcItem>> SaveDcItemAsync(ActionRequest request, Requests.DcItem obj);

		Task<ActionResponse<List<DcItem>>> SaveDcItemAsync(ActionRequest request, List<Requests.DcItem> obj);

		Task<SelectResponse<DcItem>> GetDcItemAsync(SelectRequest request, long DcItemId);

		/// <summary>
		/// Differs from GetDcItemsbydcIdAsync only by the letter s and has the same parameters, so
		/// check which one the caller needs before swapping them.
		/// </summary>
		Task<SelectResponse<List<DcItem>>> GetDcItembydcIdAsync(SelectRequest request, long DcId);

		Task<SelectResponse<List<DcItem>>> GetDcItemsByOrderItemAsync(SelectRequest request, long OrderItemId);

		Task<SelectResponse<List<DcItem>>> GetDcItemsbydcIdAsync(SelectRequest request, long DcId);

		/// <summary>
		/// The five-argument overload below narrows by item and price id too and returns one item
		/// instead of a list.
		/// </summary>
		Task<SelectResponse<List<DcItem>>> GetDcItemsAsync(SelectRequest request, long DcId, long OrderItemId);

		Task<SelectResponse<DcItem>> GetDcItemsAsync(SelectRequest request, long DcId, long OrderItemId, long ItemId, long MrpId);

		Task<SelectResponse<DcItem>> GetDCItemsByItemandDcIdAsync(SelectRequest request, long ItemId, long DcId);

		Task<SelectResponse<List<DcItem>>> GetDCItemsByItemAsync(SelectRequest request, long DcId, long ItemId);

		/// <summary>
		/// Takes a response from an earlier item query instead of an id, so the caller must run
		/// that query first and pass its result in.
		/// </summary>
		Task<List<OrderItem>> ReturnDcitemsAsync(SelectRequest srequest, SelectResponse<List<DcItem>> dcitems);

		Task<ActionResponse<DcItem>> DeleteDcItemAsync(ActionRequest request, long DcItemId, bool isinvoice);

		/// <summary>
		/// The untyped ExpandoObject overload accepts a list and returns one ExpandoObject; the
		/// typed overload below saves a single Requests.ItemAvailability.
		/// </summary>
		Task<ActionResponse<ExpandoObject>> SaveItemAvailabilityAsync(ActionRequest request, List<ExpandoObject> obj);

		Task<ActionResponse<ItemAvailability>> SaveItemAvailabilityAsync(ActionRequest request, Requests.ItemAvailability obj);

		Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemAvailabilityId);

		Task<SelectResponse<ItemAvailability>> GetItemAvailabilitybyitemidAsync(SelectRequest request, long ItemId);

		Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemId, long MrpId, long BranchId, bool IsClaim);

		Task<SelectResponse<ItemAvailability>> GetItemAvailabilitybybranchidAsync(SelectRequest request, long ItemId, long BranchId);

		Task<SelectResponse<List<DcItemSummary>>> GetItemsSummaryAsync(SelectRequest request, long Id, long DcTypeId);

		/// <summary>
		/// Returns the quantity as a decimal inside the response, using the same four filters as
		/// the four-filter GetItemAvailabilityAsync.
		/// </summary>
		Task<SelectResponse<decimal>> CheckAvailableQtyAsync(SelectRequest srequest, long ItemId, long BranchId, long MrpId, bool IsClaim);
		#endregion DcItem

		#region Stock

		Task<ActionResponse<Stock>> GenerateMasterSerialNoAsync(ActionRequest request, Requests.Stock obj);

		Task<SelectResponse<List<Stock>>> GetStocksbyRefIdAsync(SelectRequest request, long RefId);

		Task<SelectResponse<List<Stock>>> GetStocksbyRefIdandStockStatusAsync(SelectRequest request, long RefId, int StockStatusId);

		/// <summary>
		/// Takes the Dc items as a prior SelectResponse rather than loading them by id.
		/// </summary>
		Task<ActionResponse<Stock>> GenerateSerialNosAsync(ActionRequest request, long BranchId, long DcId, SelectResponse<List<DcItem>> dciteminfo);

		/// <summary>Generates the serial numbers of every line of one challan into the branch (GenerateSerialNosAsync over the challan's lines).</summary>
		Task<ActionResponse<Stock>> BravetoGenerateSerialNosAsync(ActionRequest request, long BranchId, long DcId);
		/// <summary>
		/// Synchronous counterpart of the method above, with the same parameters but returning the
		/// response directly instead of a Task.
		/// </summary>
		ActionResponse<Stock> BravetoGenerateSerialNos(ActionRequest request, long BranchId, long DcId);

		/// <summary>
		/// Works without a Dc, creating Count serial numbers for one item against a reference id
		/// and stock type.
		/// </summary>
		Task<ActionResponse<Stock>> GenerateSerialNosWithoutDcAsync(ActionRequest request, long BranchId, long ItemId, int Count, long RefId, StockType StockType);

		/// <summary>
		/// Overloaded on one Requests.Stock versus a list of them; both return a single Stock
		/// response.
		/// </summary>
		Task<ActionResponse<Stock>> RegisterStockAsync(ActionRequest request, List<Requests.Stock> stock);

		Task<ActionResponse<Stock>> RegisterStockAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.Stock obj);

		Task<ActionResponse<DcStock>> SaveDCStockAsync(ActionRequest request, Requests.DcStock obj);

		Task<ActionResponse<Stock>> UpdateStockAsync(ActionRequest request, List<Requests.Stock> stock);
		#endregion Stock

		#region DCStock

		Task<SelectResponse<DcStock>> GetDcStockbydcItemIdAsync(SelectRequest request, long DcItemId, long StockId);

		Task<SelectResponse<List<DcStock>>> GetDcStocksbyStockIdAsync(SelectRequest request, long StockId);

		Task<SelectResponse<List<Stock>>> GetActiveStocksbyDCIdAsync(SelectRequest request, long DcId);

		Task<SelectResponse<List<Stock>>> GetStocksbyDCIdAsync(SelectRequest request, long DcId);

		Task<SelectResponse<List<Stock>>> GetStockbyDCitemAsync(SelectRequest request, long DcItemId);

		Task<SelectResponse<Stock>> GetStockbySerialNoAsync(SelectRequest request, string SerialNo, long DcItemId, long ItemId);

		Task<SelectResponse<Stock>> GetStockbyStockIdAsync(SelectRequest request, long StockId);

		Task<SelectResponse<Stock>> GetStockbyVersionguidAsync(SelectRequest request, string Versionguid);

		/// <summary>
		/// Three overloads share this name and differ only in the type of the third argument: an
		/// int argument binds to the StockStatusId overload and a long argument binds to the
		/// DcItemId overload, so the argument's type decides which filter applies.
		/// </summary>
		Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId);

		Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId, int StockStatusId);

		Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId, long DcItemId);

		Task<SelectResponse<List<Stock>>> GetAllocatedStocksAsync(SelectRequest request, long DcItemId, int StockStatusId);

		Task<SelectResponse<List<Stock>>> GetDeliveredStocksAsync(SelectRequest request, long DcItemId, int StockStatusId);

		Task<ActionResponse<DcStock>> DeleteSerialNoAsync(ActionRequest request, Requests.DcStock obj);

		Task<SelectResponse<List<Stock>>> GetActiveStocksAsync(SelectRequest request, long DcItemId, int StockStatusId);

		Task<SelectResponse<List<Stock>>> GetAllocatedStocksbyItemIdAsync(SelectRequest request, long ItemId);

		Task<ActionResponse<Dc>> GenerateCouponforSNoAsync(ActionRequest request, Requests.Dc obj);

		Task<SelectResponse<Stock>> GetDcSerialNosCountbyDcItemIdAsync(SelectRequest request, long DcItemId, int DcType, bool IsTransfer);

		Task<SelectResponse<List<Stock>>> GetAllocatedSerialNosbyBranchIdAsync(SelectRequest request, long CurrentPortalId, long ItemId);

		Task<SelectResponse<List<Stock>>> GetTransferSerialNobyBranchIdAsync(SelectRequest request, string SerialNo, long BranchId, long ItemId);

		Task<SelectResponse<List<Stock>>> GetTransferedStocksAsync(SelectRequest request, long DcItemId);

		Task<SelectResponse<Stock>> GetInActiveSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo);

		Task<SelectResponse<Stock>> GetActiveSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo);

		Task<SelectResponse<List<Stock>>> GetItemSerialNosByparentNameAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo);

		Task<SelectResponse<List<DcStock>>> GetDcStocksbydcItemIdAsync(SelectRequest request, long DcItemId);
		/// <summary>
		/// Takes DcStock info objects instead of a Requests type, so callers typically pass records
		/// obtained from a read such as GetDcStocksbydcItemIdAsync.
		/// </summary>
		Task<ActionResponse<Stock>> ChangeSerialNoStageAsync(ActionRequest request, List<DcStock> obj);

		Task<SelectResponse<List<Stock>>> GetStocksbyDcItemIdAsync(SelectRequest request, long DcItemId);

		/// <summary>
		/// The IsInvoice flag is passed through to the implementation, as with the isinvoice flag
		/// on DeleteDcItemAsync.
		/// </summary>
		Task<ActionResponse<Dc>> VoidDCAsync(ActionRequest request, long DcId, bool IsInvoice);

		Task<ActionResponse<Dc>> DcStageChangeAsync(ActionRequest request, long DcId);
		Task<SelectResponse<List<Stock>>> ScanItemSerialNosByparentNameAsync(SelectRequest request, long ItemId, long DcId, string SerialNo, long DcItemId);

		Task<ActionResponse<Stock>> ScrappedSNoAsync(ActionRequest request, Requests.Stock obj);

		Task<SelectResponse<Stock>> GetSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo);

		Task<SelectResponse<List<Stock>>> GetScannedSerialNosbyDcitemIdAsync(SelectRequest srequest, long DcItemId);

		Task<SelectResponse<List<Stock>>> GetItemScannedSerialNosAsync(SelectRequest srequest, long DcItemId, long ParentStockId);
		#endregion DCStock
		/// <summary>
		/// Returns the non-generic ActionResponse, so no record comes back, only the outcome.
		/// </summary>
		Task<ActionResponse> _UpdateDcStatusAsync(ActionRequest request, long DcId);

		Task<SelectResponse<Logistics>> GetLogisticsByIdAsync(SelectRequest request, long LogisticId);

		Task<ActionResponse> StockReservationAsync(ActionRequest request, long dcId, long dcItemId);

		Task<SelectResponse<InventoryLedgerSetting>> GetCOGAsync(SelectRequest srequest, long LobId, long BranchId, int InventorySettingTypeId);

		/// <summary>
		/// The date range arrives as strings, so any parsing and format checks fall to the
		/// implementation.
		/// </summary>
		Task<ActionResponse> RefreshStockValue(ActionRequest request, string fromdate, string todate);
	}
}
