/*
 * Declares the asynchronous contract through which callers read and change orders, their items,
 * work-order operations, totals and tracked quantities, plus related settings, purchase indents
 * and payment-gateway transactions. Most lookups take a SelectRequest and answer with a
 * SelectResponse wrapper, and most changes take an ActionRequest and answer with an
 * ActionResponse. A few members return a bare bool, int, decimal, DataTable or list instead.
 * Inputs use the fully qualified Requests shapes of Order, OrderItem and WorkOrderOperation, while
 * results use the unqualified types resolved through the using directives, so input and output are
 * distinct types. An order can be located by numeric Id, version GUID, order number, reference
 * number, reference order, opportunity or split parent, depending on the member chosen.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Enums;
using Unibase.Core.Helpers;
using Unibase.Platform.Templates.Infos;

using System.Data;
using System;
using Unibase.Platform.Forms.Requests;
using Galmelio.Transact.Invoices.Infos;

using Galmelio.Transact.Inventory.Infos;


using Galmelio.Transact.Payments.Infos;

namespace Galmelio.Transact.Orders.Managers
{
	/// <summary>
	/// Extends IManager, so an implementing class must also satisfy that interface's members.
	/// </summary>
	public interface IOrderManager: IManager
	{
		/// <summary>
		/// Defaults declared here apply to calls made through the interface type. Omitting BranchId
		/// passes 0 and omitting IsMobilOpp passes false, whatever defaults an implementing class
		/// declares.
		/// </summary>
		Task<SelectResponse<Order>> GetDetailsAsync( SelectRequest  request, long OrganizationId, long LobId, OrderType OrderTypeId, bool IsPointsOrder, long BranchId = 0, bool IsMobilOpp = false);
		Task<bool> IsSkipMandatoryTagsValidationAsync( SelectRequest  srequest,long LobId);
		Task<bool> IsValidatePhoneNumberAsync( SelectRequest  srequest,long LobId);
		/// <summary>
		/// Takes the order type as an int, unlike GetDetailsAsync, so a caller holding an OrderType
		/// value must cast it, as in (int)orderType.
		/// </summary>
		Task<string> GetMissingRequiredTags( SelectRequest  srequest,int OrderTypeId, bool IsPointsOrder, long OrganizationId, long LobId);
		Task<SelectResponse< Dictionary<string, string> >> GetPermissionsAsync( SelectRequest  srequest,long InstalledAppId);
		Task<SelectResponse<List<Order>>> GetOrdersAsync(SelectRequest  srequest, string VersionGuid);
		/// <summary>
		/// The overload is chosen by the arguments after the request. A string alone selects this
		/// version GUID lookup, a long alone selects the Id overload below, and a string followed
		/// by a long ContactId selects the RefGuId lookup.
		/// </summary>
		Task<SelectResponse<Order>> GetOrderAsync(SelectRequest  srequest, string VersionGuid );
		Task<SelectResponse<Order>> GetOrderAsync( SelectRequest request, string RefGuId, long ContactId);
		Task<SelectResponse<Order>> GetOrderAsync( SelectRequest request, long Id);
		Task<SelectResponse<Order>> GetOrderByOrderNoAsync( SelectRequest request, string No);
		Task<SelectResponse<Order>> GetOrderByRefNoAsync( SelectRequest request, string RefNo);
		Task<SelectResponse<Order>> ValidateOrderAsync( SelectRequest request, DocParameter ordersinfo);
		Task<SelectResponse<Order>> GetOrderByRefOrderIdAsync( SelectRequest request, long RefOrderId);
		/// <summary>
		/// These order-level actions identify the order only by OrderId, and each reports through
		/// ActionResponse&lt;Order&gt;.
		/// </summary>
		Task<ActionResponse<Order>> DuplicateOrderAsync( ActionRequest request, long OrderId);
        Task<ActionResponse<Order>> ConfirmOrderAsync(ActionRequest request, long OrderId);
        Task<ActionResponse<Order>> VoidOrderAsync(ActionRequest request, long OrderId);
		Task<ActionResponse<Order>> ValidateVoidOrderAsync(ActionRequest request, long OrderId);
		/// <summary>
		/// Takes the Requests.Order input shape, which is fully qualified because only the Infos
		/// namespace is imported, and returns a response carrying the separate unqualified Order
		/// type.
		/// </summary>
		Task<ActionResponse<Order>> SaveOrderAsync( ActionRequest  request, Galmelio.Transact.Orders.Requests.Order obj );

		Task<SelectResponse<PrintTemplate>> GetOrderHtmlAsync(SelectRequest  srequest, long OrderId, long TemplateId);
		Task<SelectResponse<Order>> GetOrderByOpportunityIdAsync( SelectRequest request, long RefOpportunityId);

		/// <summary>
		/// Work-order item methods take the item list and the owning OrderId as separate arguments.
		/// </summary>
		Task<ActionResponse<List<OrderItem>>> DeleteWorkOrderItemsAsync( ActionRequest request, List<Galmelio.Transact.Orders.Requests.OrderItem> orderItems, long OrderId);
		Task<ActionResponse<List<OrderItem>>> SaveWorkOrderItemsAsync( ActionRequest request, List<Galmelio.Transact.Orders.Requests.OrderItem> obj, long OrderId);
		/// <summary>
		/// Operation saves take both the OrderId and the order's version GUID. The Task variant
		/// below takes no operation list, only those identifiers and an IsFromForm flag.
		/// </summary>
		Task<ActionResponse<List<WorkOrderOperation>>> SaveWorkOrderOperationsAsync( ActionRequest request, List<Galmelio.Transact.Orders.Requests.WorkOrderOperation> obj, long OrderId, string OrderVersionGuid);
		Task<ActionResponse<List<WorkOrderOperation>>> SaveWorkOrderOperationsTaskAsync(ActionRequest request, long OrderId, string OrderVersionGuid, bool IsFromForm);
        Task<SelectResponse<List<OrderItem>>> GetOrderItemsAsync( SelectRequest request, long OrderId, long ItemId);
		Task<SelectResponse<OrderItem>> GetOrderItembyOrderandItemAsync( SelectRequest request, long OrderId, long ItemId);
		Task<SelectResponse<List<OrderItem>>> GetOrderItemsByDcIdAsync( SelectRequest request, long DcId);
		Task<SelectResponse<List<OrderItem>>> GetPendingItemsForInvoiceAsync(SelectRequest sRequest, long orderId, bool isMergeOrder);
		Task<SelectResponse<List<OrderItem>>> GetPendingOrderItemsAsync( SelectRequest srequest, long OrderId);
		Task<SelectResponse<List<OrderItemSummary>>> GetOrderItemsAsync(SelectRequest request, long Id, int Dctype, long OrderItemId, long BranchId);
		/// <summary>
		/// Interface members are public, so these underscore-prefixed members can be called by any
		/// holder of an IOrderManager.
		/// </summary>
		Task<SelectResponse<List<OrderItem>>> _GetOrderItemsAsync( SelectRequest request, long OrderId);
		Task<SelectResponse<List<OrderItem>>> _GetAllOrderItemsAsync( SelectRequest request, long OrderId);
		Task<SelectResponse<OrderItem>> GetOrderItemAsync( SelectRequest request, long OrderItemId);
		/// <summary>
		/// The three _GetOrderItemAsync overloads differ only in their trailing arguments.
		/// IsExchangeItem followed by three decimals selects this discount overload, and
		/// IsExchangeItem with an int StockJournalType and a Quantity selects the stock overload.
		/// _GetOrderItemAsync(r, 5, 7, 0) selects the UnitPrice overload, because only that
		/// signature has four parameters and the int literal converts implicitly to decimal.
		/// </summary>
		Task<SelectResponse<OrderItem>> _GetOrderItemAsync( SelectRequest request, long OrderId, long ItemId, bool IsExchangeItem, decimal UnitPrice, decimal DiscountValue, decimal DiscountPercent);
		Task<SelectResponse<OrderItem>> _GetOrderItemAsync( SelectRequest request, long OrderId, long ItemId, bool IsExchangeItem, int StockJournalType, decimal Quantity);
		Task<SelectResponse<OrderItem>> _GetOrderItemAsync( SelectRequest request, long OrderId, long ItemId, decimal UnitPrice);
		/// <summary>
		/// GetOrderItemAsync(r, 12) looks up by OrderItemId. Supplying OrderId, ItemId and
		/// IsExchangeItem selects this overload instead.
		/// </summary>
		Task<SelectResponse<OrderItem>> GetOrderItemAsync( SelectRequest request, long OrderId, long ItemId,bool IsExchangeItem);
        Task<SelectResponse<List<OrderItem>>> GetPendingOrderItemsByItemandCustomerAsync(SelectRequest srequest, OrderType OrderType, long itemid, long OrganizationId, long OrderId, int page, int rows);
		/// <summary>
		/// Shares its name with the SelectResponse overload above, but it returns a bare DataTable
		/// filtered by OrderType, ItemId, BranchId, LobId, OrganizationId and OrderId, with no
		/// response wrapper around it.
		/// </summary>
		Task<DataTable > GetPendingOrderItemsAsync( SelectRequest request,OrderType OrderType, long ItemId,long BranchId,long LobId, long OrganizationId, long OrderId);
		/// <summary>
		/// Only this eight-argument overload exposes ApplyOffer and ApplyBOM. Callers who need to
		/// set either flag must use it rather than the six-argument form below.
		/// </summary>
		Task<ActionResponse<List<OrderItem>>> SaveOrderItemsAsync( ActionRequest  request, List<Galmelio.Transact.Orders.Requests.OrderItem> obj, bool IsDirectSave, long OrderId, bool IsIntegration, bool IsFromAddOrderItems, bool ApplyOffer, bool ApplyBOM);
		Task<ActionResponse<List<OrderItem>>> SaveOrderItemsAsync(ActionRequest request, List<Galmelio.Transact.Orders.Requests.OrderItem> obj, bool IsDirectSave, long OrderId, bool IsIntegration, bool IsFromAddOrderItems);
		Task<ActionResponse<OrderItem>> DeleteOrderItemAsync( ActionRequest  request, long OrderItemId);
		/// <summary>
		/// Takes several item ids packed into one string, unlike DeleteOrderItemAsync, which takes
		/// a single long. This signature does not fix the format of that string.
		/// </summary>
		Task<ActionResponse<OrderItem>> DeleteOrderItemsAsync( ActionRequest  request,long OrderId, string OrderItemIds);
		Task<ActionResponse<OrderItem>> AdjustOrderItemQuantitybyItemAsync( ActionRequest request, long OrderItemId);
		Task<ActionResponse<OrderItem>> AdjustOrderItemQuantitybyOrderAsync(ActionRequest request, long Id);
		Task<SelectResponse<OrderItemSummary>> GetPendingOrderItemQtyAsync(SelectRequest request, long OrderItemId);
		Task<ActionResponse<OrderItem>> AutoCompleteOrderAsync(ActionRequest request, long OrderId);
		Task<SelectResponse<List<Discount>>> GetDiscountsAsync(SelectRequest request, long Id);
		Task<SelectResponse<Dictionary<string, decimal>>> checkOrderDcCompletedAsync(SelectRequest  srequest, long OrderId, long DcTypeId);
		Task<SelectResponse<CreditHealth>> GetCustomerCreditHealthAsync(SelectRequest request, long OrgContactId, long OrgId);
		Task<SelectResponse<SalesFrequency>> GetSalesFrequencyAsync(SelectRequest srequest, long OrgContactId, long OrgId);
		/// <summary>
		/// Together with _IsOrderApprovedAsync, _GetTotalAsync and _GetInvoicedQtyAsync, this
		/// returns a bare value. No response object exists to carry messages alongside the result.
		/// </summary>
		Task<int> GetAvgClearanceDaysAsync(SelectRequest request, long OrgContactId, long OrgId);
		Task<SelectResponse<ItemTaxDetails>> GetTaxDetailsAsync(ActionRequest request, long ItemId, decimal Amount);
		Task<SelectResponse< Galmelio.Transact.Inventory.Infos.Item >> GetItemTaxDetailsAsync( SelectRequest srequest, long ItemId, decimal AssessableAmount, OrderType OrderType, long OrderPortalId, long BillingAddressId, bool isCform,bool IsExcise);
        Task<bool> _IsOrderApprovedAsync( SelectRequest srequest, OrderType orderType, decimal orderTotalAmount, long OrgContactId, string Notes, long OrganizationId,long OrderId, bool isLeverageError);
		Task<decimal> _GetTotalAsync( SelectRequest srequest, long orderItemId, decimal TotalDiscount, decimal TotalTax, decimal AfterDiscountAmount, decimal CalculatedUnitPrice);
		Task<decimal> _GetInvoicedQtyAsync( SelectRequest srequest, long OrderId, long ItemId);
		Task<SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> GetPendingItemsSummaryAsync(SelectRequest request, long Id, string Orderitemids, int Dctype, string term, string authtoken);
		Task<SelectResponse<OrderItemSummary>> GetItemPendingQtyAsync(SelectRequest request, long OrderId, long ItemId, int Dctype, long OrderItemId);
		Task<SelectResponse<List<OrderItem>>> GetNonInvoicedOrderItemsAsync( SelectRequest srequest, long OrderId,string ItemIds);
		Task<ActionResponse<OrderItem>> _RefreshFocItemsAsync(ActionRequest request, long OrderId);
		Task<ActionResponse> _UpdateOrderStatusOnAddedItemAsync(ActionRequest request, long orderId, bool UpdateDraftStage);
		/// <summary>
		/// GetTotalsAsync works from a Requests.Order value passed in. RefreshTotalsAsync, on the
		/// next line, names an order only by its id.
		/// </summary>
		Task<ActionResponse<OrderTotals>> GetTotalsAsync( ActionRequest arequest, Galmelio.Transact.Orders.Requests.Order obj);
    	Task<ActionResponse<Order>> RefreshTotalsAsync(ActionRequest request, long orderId, bool IsRefresh);
		Task<ActionResponse<Order>> UpdateDeliveredQtyAsync(ActionRequest request, long  orderId);
		Task<ActionResponse> UpdateOrderInAndOutDCQtyAsync(ActionRequest request, long OrderItemId);
		Task<ActionResponse> _UpdateOrderStatusAsync(ActionRequest request, long orderId);
		Task<ActionResponse<Order>> UpdateOrderStatusIdAsync(ActionRequest request, long orderId, int orderStatusId);
		Task<ActionResponse<Order>> UpdateReturnedQtyAsync(ActionRequest request, long orderId);
		Task<ActionResponse<Order>> UpdateInvoicedQtyAsync(ActionRequest request, long orderId);
		Task<ActionResponse> UpdateInandOutQtyByOrderItemIdAsync(ActionRequest request, long OrderItemId);
		Task<SelectResponse<List<OrderItemQuantitySummary>>> GetOrderItemQuantityAsync(SelectRequest request, long OrderId);
		Task<SelectResponse<OrderItemQuantitySummary>> GetOrderItemQuantitySummaryAsync( SelectRequest request, long OrderItemId);
		Task<SelectResponse<OrderSettings>> GetOrderSettingsAsync(SelectRequest  srequest, long OrderId);
		Task<SelectResponse<OrderSettings>> GetSettingByLobIdAsync(SelectRequest  srequest, string SettingName, long LobId, long BranchId);
		Task<SelectResponse<Galmelio.Transact.Accounting.Infos.LobLedgerSetting>> GetLobLedgerSettingAsync(SelectRequest  srequest, long LobId, long BranchId);
		Task<SelectResponse<Galmelio.Transact.Orders.Infos.PurPlanLoB>> GetPurPlanLoBSettingsAsync(SelectRequest  srequest, long LobId, string BranchIds, long ContactId);
		Task<SelectResponse<Galmelio.Transact.Inventory.Enums.InventoryApplyType>> GetInventoryApplyTypeAsync(SelectRequest  srequest, long LobId, Galmelio.Transact.Orders.Enums.OrderType type, long BranchId);
	
		/// <summary>
		/// Unlike the other settings lookups, which take a LobId, this one is keyed by a
		/// VersionGuid string together with SettingName and BranchId.
		/// </summary>
		Task<SelectResponse<Galmelio.Transact.Inventory.Infos.LobInventorySettings>> GetInventorySettingsAsync(SelectRequest srequest, string VersionGuid, string SettingName, long BranchId);
		Task<SelectResponse<OrderItemQuantitySummary>> GetClaimPendingQuantityAsync(SelectRequest srequest, long ClaimId);
		Task<SelectResponse<List<OrderItemSummary>>> GetClaimOrderItemsAsync(SelectRequest request, long Id, int Dctype, long OrderItemId, long BranchId);
		Task<SelectResponse<List<Galmelio.Transact.PriceLists.Infos.DefaultPrice>>> GetEstimatePriceContactAsync(SelectRequest request, long ContactId, string ItemIds,OrderType Type);
		Task<SelectResponse<List<Galmelio.Transact.Orders.Infos.OrderItemSummary>>> GetItemsSummaryAsync(SelectRequest srequest, long OrderId,long ItemId);
		Task<SelectResponse<List<Galmelio.Transact.Orders.Infos.OrderItemSummary>>> GetItemsSummaryByOrderItemIdAsync(SelectRequest srequest, long OrderId, long OrderItemId);
		Task<SelectResponse<List<OrderItemSummary>>> GetOrderItemsSummaryAsync(SelectRequest srequest, long OrderId ,bool IsPendingQty);
		/// <summary>
		/// These three members take the same arguments and return the same type, so the compiler
		/// cannot catch a call to the wrong one.
		/// </summary>
		Task<ActionResponse<List<OrderItem>>> GetReorderItemsAsync( ActionRequest  arequest, Galmelio.Transact.Orders.Requests.Order obj);
		Task<ActionResponse<List<OrderItem>>> PredictPurchasePlanAsync( ActionRequest  arequest, Galmelio.Transact.Orders.Requests.Order obj);
		Task<ActionResponse<List<OrderItem>>> PurchasePlanPredictAsync( ActionRequest  arequest, Galmelio.Transact.Orders.Requests.Order obj);
		Task<SelectResponse<CartItem>> GetCartItemAsync(SelectRequest srequest, long ContactId, long ItemId, long LobId);
		/// <summary>
		/// Has the same parameter and return types as UpdateDeliveredQtyAsync, so only the member
		/// name tells the two apart.
		/// </summary>
		Task<ActionResponse<Order>> Update_DeliveredQtyAsync(ActionRequest request, long  OrderId);
		Task<SelectResponse<PrintTemplate>> GetPurchaseIndentHtmlAsync(SelectRequest  srequest, long PurchaseIndentId, long TemplateId);
		Task<SelectResponse<PurchaseIndent>> GetPurchaseIndentAsync( SelectRequest request, long PurchaseIndentId);
		Task<SelectResponse<PurchaseIndent>> GetPurchaseIndentAsync(SelectRequest request, string VersionGuid);
		Task<SelectResponse<PaymentGateWayTransaction>> GetPaymentGateWayTransactionAsync( SelectRequest request, long RefId);
		/// <summary>
		/// Returns the Requests.OrderItem list directly, with no response wrapper, and not the
		/// Infos OrderItem type that the other item reads return.
		/// </summary>
		Task<List<Galmelio.Transact.Orders.Requests.OrderItem>> GetSplitOrderItemsByOrderIdAsync(SelectRequest  srequest,long OrderId);
		Task<SelectResponse<Order>> GetSplitOrderByOrderIdAsync(SelectRequest  srequest, long OrderId);

    }
}
