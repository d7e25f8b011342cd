/*
 * Writes order-item rows and removes them from an order, keeping the order's free items, totals
 * and status in step afterwards. InsertorUpdateOrderItemAsync runs hand-written SQL: an INSERT
 * that returns the new key, or an UPDATE keyed on the entity's id. It stamps audit columns from
 * the caller's AppIdentity. The two delete methods run inside a request transaction and refuse to
 * remove items tied to delivery challans or invoices. After the change they call the refresh
 * helpers (_RefreshFocItemsAsync, RefreshTotalsAsync and an order-status update). They commit or
 * roll back only when they opened the transaction themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unibase.Security;
using Unibase.Security.Principal;
using System.Threading.Tasks;

using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

using Entity = Galmelio.Transact.Orders.Entities;
using Info = Galmelio.Transact.Orders.Infos;
using Unibase.Platform.DataSources.Attributes;

using Galmelio.Transact.Orders.Entities;
using Unibase.Dependency;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager : BaseManager_Ext, IOrderManager
    {

        /// <summary>
        /// Returns the highest OrderItemIndex stored for the order, using SQL MAX rather than a row
        /// count. For example, items indexed 1, 2 and 5 give 5, not 3.
        /// </summary>
        public async Task<int> GetOrderItemsCountAsync(SelectRequest srequest, long OrderId)
        {
            Select select = new Select()
                                    .SelectMax(Entity.OrderItemEntity.Fields.OrderItemIndex)
                                    .From(Entity.OrderItemEntity.Table)
                                    .Where(Entity.OrderItemEntity.Fields.OrderId, OrderId);
            // The builder's query is rendered to SQL text and its parameters are taken for the
            // default dialect, then run as a scalar on the connection for srequest.
            int OrderItemsCount = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), select.ToString(), InstructionType.QueryString, select.GetParameters(SqlDialect.Default()));
            return OrderItemsCount;
        }

        //Order HELPER METHODS
        public async Task<long> InsertorUpdateOrderItemAsync(ActionRequest arequest, Entity.OrderItemEntity entity)
        {
            // Builds one parameterised statement and runs it as a scalar. The insert branch reads
            // the new key back from it, and the update branch falls back to the entity's own id.
            List<Unibase.Data.Parameter> Params = new List<Unibase.Data.Parameter>();
            long OrderItemId = 0;
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            string Sql = "";
            AppIdentity identity = arequest.Identity;
            decimal latd, lgtd;
            latd = lgtd = 0;
            // decimal.TryParse leaves the out value at 0 when parsing fails, including for a null
            // string. An unreadable location from the identity is therefore stored as 0, not
            // raised as an error.
            decimal.TryParse(identity.Latd, out latd);
            decimal.TryParse(identity.LgId, out lgtd);
            // __IsNewEntity alone picks the branch. A new entity is inserted and gets its key from
            // the database; any other entity is updated by __Id.
            if (entity.__IsNewEntity)
            {

                // The RETURNING clause makes the INSERT yield the new orderitemid as its scalar
                // result, which is read back below. Every column name here needs a matching
                // parameter added below.
                Sql = "INSERT INTO GalmelioTransact_OrderItems(OrderId, ItemId, Description, OrderItemStatusId, Quantity, ConversionQuantity, ReturnedQty, UnitPrice, HideOnInvoice, ExchangeDC, ExpectedPrice, DiscountPercent, DiscountValue, RefNo, TaxGroupId, ParentId, TaxTotal, RowTotal, ExciseAmount, IsEstConfirmed, DeliveryDays, PriceListId, InvoicedQty, DcQty, DiscountGroupId, RowDiscount, Packs, Pieces, IsAfterTax, In_DcQty, Out_DcQty, OptOutAmount, RowOptOut, IsFoc, StockJournalType, StockJournalMrpId, IsFlexibleQty, OrderItemIndex, ConfirmedQty, ActualQty, PriceTypeId, RefItemIds, RefOrderItemId, AlternateUnitId, DefaultSize, InstalledAppId, CategoryName, IsItemLock, versionguid, createddate, createdby, lastupdateddate, lastupdatedby, statusid, latid, lngid, sourceid, ownerid, ipaddress, deviceid, tenantid) values (@OrderId, @ItemId, @Description, @OrderItemStatusId, @Quantity, @ConversionQuantity, @ReturnedQty, @UnitPrice, @HideOnInvoice, @ExchangeDC, @ExpectedPrice, @DiscountPercent, @DiscountValue, @RefNo, @TaxGroupId, @ParentId, @TaxTotal, @RowTotal, @ExciseAmount, @IsEstConfirmed, @DeliveryDays, @PriceListId, @InvoicedQty, @DcQty, @DiscountGroupId, @RowDiscount, @Packs, @Pieces, @IsAfterTax, @In_DcQty, @Out_DcQty, @OptOutAmount, @RowOptOut, @IsFoc, @StockJournalType, @StockJournalMrpId, @IsFlexibleQty, @OrderItemIndex, @ConfirmedQty, @ActualQty, @PriceTypeId, @RefItemIds, @RefOrderItemId, @AlternateUnitId, @DefaultSize, @InstalledAppId, @CategoryName, @IsItemLock, @versionguid, @createddate, @createdby, @lastupdateddate, @lastupdatedby, @statusid, @latid, @lngid, @sourceid, @ownerid, @ipaddress, @deviceid, @tenantid) returning orderitemid";

                Params.Add(new Parameter("@OrderId", entity.OrderId));
                Params.Add(new Parameter("@ItemId", entity.ItemId));
                Params.Add(new Parameter("@Description", entity.Description));
                Params.Add(new Parameter("@OrderItemStatusId", entity.OrderItemStatusId));
                Params.Add(new Parameter("@Quantity", entity.Quantity));
                Params.Add(new Parameter("@ConversionQuantity", entity.ConversionQuantity));
                Params.Add(new Parameter("@ReturnedQty", entity.ReturnedQty));
                Params.Add(new Parameter("@UnitPrice", entity.UnitPrice));
                Params.Add(new Parameter("@HideOnInvoice", entity.HideOnInvoice));
                Params.Add(new Parameter("@ExchangeDC", entity.ExchangeDC));
                Params.Add(new Parameter("@ExpectedPrice", entity.ExpectedPrice));
                Params.Add(new Parameter("@DiscountPercent", entity.DiscountPercent));
                Params.Add(new Parameter("@DiscountValue", entity.DiscountValue));
                Params.Add(new Parameter("@RefNo", entity.RefNo));
                Params.Add(new Parameter("@TaxGroupId", entity.TaxGroupId));
                Params.Add(new Parameter("@ParentId", entity.ParentId));
                Params.Add(new Parameter("@TaxTotal", entity.TaxTotal));
                Params.Add(new Parameter("@RowTotal", entity.RowTotal));
                Params.Add(new Parameter("@ExciseAmount", entity.ExciseAmount));
                Params.Add(new Parameter("@IsEstConfirmed", entity.IsEstConfirmed));
                Params.Add(new Parameter("@DeliveryDays", entity.DeliveryDays));
                Params.Add(new Parameter("@PriceListId", entity.PriceListId));
                Params.Add(new Parameter("@InvoicedQty", entity.InvoicedQty));
                Params.Add(new Parameter("@DcQty", entity.DcQty));
                Params.Add(new Parameter("@DiscountGroupId", entity.DiscountGroupId));
                Params.Add(new Parameter("@RowDiscount", entity.RowDiscount));
                Params.Add(new Parameter("@Packs", entity.Packs));
                Params.Add(new Parameter("@Pieces", entity.Pieces));
                Params.Add(new Parameter("@IsAfterTax", entity.IsAfterTax));
                Params.Add(new Parameter("@In_DcQty", entity.In_DcQty));
                Params.Add(new Parameter("@Out_DcQty", entity.Out_DcQty));
                Params.Add(new Parameter("@OptOutAmount", entity.OptOutAmount));
                Params.Add(new Parameter("@RowOptOut", entity.RowOptOut));
                Params.Add(new Parameter("@IsFoc", entity.IsFoc));
                Params.Add(new Parameter("@StockJournalType", entity.StockJournalType));
                Params.Add(new Parameter("@StockJournalMrpId", entity.StockJournalMrpId));
                Params.Add(new Parameter("@IsFlexibleQty", entity.IsFlexibleQty));
                Params.Add(new Parameter("@OrderItemIndex", entity.OrderItemIndex));
                Params.Add(new Parameter("@ConfirmedQty", entity.ConfirmedQty));
                Params.Add(new Parameter("@ActualQty", entity.ActualQty));
                Params.Add(new Parameter("@PriceTypeId", entity.PriceTypeId));
                Params.Add(new Parameter("@RefItemIds", entity.RefItemIds));
                Params.Add(new Parameter("@RefOrderItemId", entity.RefOrderItemId));
                Params.Add(new Parameter("@AlternateUnitId", entity.AlternateUnitId));
                Params.Add(new Parameter("@DefaultSize", entity.DefaultSize));
                Params.Add(new Parameter("@InstalledAppId", entity.InstalledAppId));
                Params.Add(new Parameter("@CategoryName", entity.CategoryName));
                Params.Add(new Parameter("@IsItemLock", entity.IsItemLock));
                // Each insert gets a fresh version guid. The created and last-updated stamps both
                // come from the current UTC clock, and the created/last-updated user comes from
                // the identity, not the entity.
                Params.Add(new Parameter("@versionguid", System.Guid.NewGuid().ToString()));
                Params.Add(new Parameter("@createddate", System.DateTime.UtcNow));
                Params.Add(new Parameter("@createdby", identity.UserId));
                Params.Add(new Parameter("@lastupdateddate", System.DateTime.UtcNow));
                Params.Add(new Parameter("@lastupdatedby", identity.UserId));
                // A new row's statusid is fixed at 1, whatever entity.statusid holds. The update
                // branch instead copies entity.statusid.
                Params.Add(new Parameter("@statusid", 1));
                Params.Add(new Parameter("@latid", latd));
                Params.Add(new Parameter("@lngid", lgtd));
                Params.Add(new Parameter("@sourceid", identity.SourceId));
                // ownerid comes from the entity, while source, IP address, device and tenant come
                // from the request identity.
                Params.Add(new Parameter("@ownerid", entity.ownerid));
                Params.Add(new Parameter("@ipaddress", identity.IpAddress));
                Params.Add(new Parameter("@deviceid", identity.DeviceId));
                Params.Add(new Parameter("@tenantid", identity.TenantId));
            }
            else
            {
                // Columns missing from this SET list keep their stored values on update. These are
                // RefOrderItemId, CategoryName, versionguid, the created stamps, latid/lngid,
                // sourceid, ownerid, deviceid and tenantid. To make any of them editable, add both
                // the SET term and its parameter.
                Sql = "UPDATE GalmelioTransact_OrderItems SET OrderId = @OrderId, ItemId = @ItemId, Description = @Description, OrderItemStatusId = @OrderItemStatusId, Quantity = @Quantity, ConversionQuantity = @ConversionQuantity, ReturnedQty = @ReturnedQty, UnitPrice = @UnitPrice, HideOnInvoice = @HideOnInvoice, ExchangeDC = @ExchangeDC, ExpectedPrice = @ExpectedPrice, DiscountPercent = @DiscountPercent, DiscountValue = @DiscountValue, RefNo = @RefNo, TaxGroupId = @TaxGroupId, ParentId = @ParentId, TaxTotal = @TaxTotal, RowTotal = @RowTotal, ExciseAmount = @ExciseAmount, IsEstConfirmed = @IsEstConfirmed, DeliveryDays = @DeliveryDays, PriceListId = @PriceListId, InvoicedQty = @InvoicedQty, DcQty = @DcQty, DiscountGroupId = @DiscountGroupId, RowDiscount = @RowDiscount, Packs = @Packs, Pieces = @Pieces, IsAfterTax = @IsAfterTax, In_DcQty = @In_DcQty, Out_DcQty = @Out_DcQty, OptOutAmount = @OptOutAmount, RowOptOut = @RowOptOut, IsFoc = @IsFoc, StockJournalType = @StockJournalType, StockJournalMrpId = @StockJournalMrpId, IsFlexibleQty = @IsFlexibleQty, OrderItemIndex = @OrderItemIndex, ConfirmedQty = @ConfirmedQty, ActualQty = @ActualQty, PriceTypeId = @PriceTypeId, RefItemIds = @RefItemIds, AlternateUnitId = @AlternateUnitId, DefaultSize = @DefaultSize, IsItemLock = @IsItemLock, InstalledAppId = @InstalledAppId, lastupdateddate = @lastupdateddate, lastupdatedby = @lastupdatedby, statusid = @statusid, ipaddress = @ipaddress where (OrderItemId) = (@OrderItemId)";
                Params.Add(new Parameter("@OrderId", entity.OrderId));
                Params.Add(new Parameter("@ItemId", entity.ItemId));
                Params.Add(new Parameter("@Description", entity.Description));
                Params.Add(new Parameter("@OrderItemStatusId", entity.OrderItemStatusId));
                Params.Add(new Parameter("@Quantity", entity.Quantity));
                Params.Add(new Parameter("@ConversionQuantity", entity.ConversionQuantity));
                Params.Add(new Parameter("@ReturnedQty", entity.ReturnedQty));
                Params.Add(new Parameter("@UnitPrice", entity.UnitPrice));
                Params.Add(new Parameter("@HideOnInvoice", entity.HideOnInvoice));
                Params.Add(new Parameter("@ExchangeDC", entity.ExchangeDC));
                Params.Add(new Parameter("@ExpectedPrice", entity.ExpectedPrice));
                Params.Add(new Parameter("@DiscountPercent", entity.DiscountPercent));
                Params.Add(new Parameter("@DiscountValue", entity.DiscountValue));
                Params.Add(new Parameter("@RefNo", entity.RefNo));
                Params.Add(new Parameter("@TaxGroupId", entity.TaxGroupId));
                Params.Add(new Parameter("@ParentId", entity.ParentId));
                Params.Add(new Parameter("@TaxTotal", entity.TaxTotal));
                Params.Add(new Parameter("@RowTotal", entity.RowTotal));
                Params.Add(new Parameter("@ExciseAmount", entity.ExciseAmount));
                Params.Add(new Parameter("@IsEstConfirmed", entity.IsEstConfirmed));
                Params.Add(new Parameter("@DeliveryDays", entity.DeliveryDays));
                Params.Add(new Parameter("@PriceListId", entity.PriceListId));
                Params.Add(new Parameter("@InvoicedQty", entity.InvoicedQty));
                Params.Add(new Parameter("@DcQty", entity.DcQty));
                Params.Add(new Parameter("@DiscountGroupId", entity.DiscountGroupId));
                Params.Add(new Parameter("@RowDiscount", entity.RowDiscount));
                Params.Add(new Parameter("@Packs", entity.Packs));
                Params.Add(new Parameter("@Pieces", entity.Pieces));
                Params.Add(new Parameter("@IsAfterTax", entity.IsAfterTax));
                Params.Add(new Parameter("@In_DcQty", entity.In_DcQty));
                Params.Add(new Parameter("@Out_DcQty", entity.Out_DcQty));
                Params.Add(new Parameter("@OptOutAmount", entity.OptOutAmount));
                Params.Add(new Parameter("@RowOptOut", entity.RowOptOut));
                Params.Add(new Parameter("@IsFoc", entity.IsFoc));
                Params.Add(new Parameter("@StockJournalType", entity.StockJournalType));
                Params.Add(new Parameter("@StockJournalMrpId", entity.StockJournalMrpId));
                Params.Add(new Parameter("@IsFlexibleQty", entity.IsFlexibleQty));
                Params.Add(new Parameter("@OrderItemIndex", entity.OrderItemIndex));
                Params.Add(new Parameter("@ConfirmedQty", entity.ConfirmedQty));
                Params.Add(new Parameter("@ActualQty", entity.ActualQty));
                Params.Add(new Parameter("@PriceTypeId", entity.PriceTypeId));
                Params.Add(new Parameter("@RefItemIds", entity.RefItemIds));
                Params.Add(new Parameter("@AlternateUnitId", entity.AlternateUnitId));
                Params.Add(new Parameter("@DefaultSize", entity.DefaultSize));
                Params.Add(new Parameter("@IsItemLock", entity.IsItemLock));
                Params.Add(new Parameter("@InstalledAppId", entity.InstalledAppId));
                Params.Add(new Parameter("@lastupdateddate", System.DateTime.UtcNow));
                Params.Add(new Parameter("@lastupdatedby", identity.UserId));
                Params.Add(new Parameter("@statusid", entity.statusid));
                Params.Add(new Parameter("@ipaddress", identity.IpAddress));
                // The same __Id is the WHERE key and is also preset as the value returned when the
                // scalar below comes back empty.
                Params.Add(new Parameter("@OrderItemId", entity.__Id));
                OrderItemId = entity.__Id;
            }

            var connection = GetConnectionAsync(arequest);
            string response = await _dbContext.ExecuteScalarAsync<string>(connection,
                 Sql, InstructionType.QueryString, Params);
            // A null or empty scalar keeps the preset id: __Id for an update, 0 for an insert. A
            // non-numeric string makes Convert.ToInt64 throw.
            if (!String.IsNullOrEmpty(response))
                OrderItemId = Convert.ToInt64(response);

            return OrderItemId;
        }


        /// <summary>
        /// Registers the method as the "deleteorderitem" action of the orders module, taking a
        /// single orderitemid argument.
        /// </summary>
        [ActionMethod(ApiName = "deleteorderitem", AppName = "transact", Description = "delete orderitem", MethodName = "deleteorderitem", ModuleName = "orders", PackageName = "galmelio", UniqueName = "galmelio_transact_orders_deleteorderitem", ParamName1 = "orderitemid")]
        public async Task<ActionResponse<Info.OrderItem>> DeleteOrderItemAsync(ActionRequest request, long OrderItemId)
        {
            // Id 0 is rejected before any transaction is opened.
            if (OrderItemId == 0)
                return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", "Invalid Order Item.");
            // BeginTransactionAsync may join a transaction the caller already opened. StartedLocal
            // tells whether this method owns it, so the rollbacks and the commit below act only in
            // that case.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ActionResponse<Info.OrderItem> result = new ActionResponse<Info.OrderItem>();
                // A missing item ends the call with an error before any DC, invoice or status
                // work.
                var orderItemInfo = await GetOrderItemAsync(srequest, OrderItemId);
                if (orderItemInfo.Result == null)
                {
                    return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", "OrderItem not found.");
                }
                if (OrderItemId != 0)
                {
                    // The inventory and invoice managers are resolved from the dependency
                    // container on each call, not held as fields.
                    var _dcManager = DependencyConfig.Resolve<IDcManager>();
                    var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                    // The same srequest carries this filter into the DC lookup. The invoice filter
                    // that follows replaces it (Filter sets the request's filter), so the invoice
                    // query does not carry the DC condition.
                    srequest.Filter(!Exp.Eq(Galmelio.Transact.Inventory.Entities.DcItemEntity.Fields.DcRefStatusId, 5));
                    var dcItemInfo = await _dcManager.GetDcItemsByOrderItemAsync(srequest, orderItemInfo.Result.OrderItemId);
                    srequest.Filter(!Exp.Eq(Galmelio.Transact.Invoices.Entities.InvoiceItemEntity.Fields.InvoiceRefStatusId, 6));
                    var invoiceItemInfo = await _invoiceManager.GetInvoiceItemsByOrderItemAsync(srequest, orderItemInfo.Result.OrderItemId);
                    // Any DC item still linked to this order item blocks the delete. The SKU is
                    // put in the message so the user can see which line is held.
                    if (dcItemInfo.Result.Count > 0)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", "Can't delete OrderItem, Item with SKU - '" + orderItemInfo.Result.SKU + "' has DC");
                    }
                    // Same rule for linked invoice items; the DC check runs first, so an item with
                    // both reports the DC.
                    if (invoiceItemInfo.Result.Count > 0)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", "Can't delete OrderItem, Item with SKU - '" + orderItemInfo.Result.SKU + "' has Invoice");
                    }
                }
                // The row is not removed. Both OrderItemStatusId and the generic status column are
                // set to 3, so readers that filter on status stop seeing it.
                Dictionary<string, object> updateVal = new Dictionary<string, object>()
                    {
                        { Entity.OrderItemEntity.Fields.OrderItemStatusId, 3},
                        { Entity.OrderItemEntity.Fields._Status, 3}
                    };
                Update update = new Update(Entity.OrderItemEntity.Table)
                                    .Values(updateVal)
                                    .Where(Exp.Eq(Entity.OrderItemEntity.Fields.OrderItemId, OrderItemId));

                // The update goes through the repository with the original request, so it shares
                // the transaction opened above.
                ActionResponse info = await _repository.ExecuteAsync(request, update);
                if (info.Status == ResponseStatus.Success)
                {
                    result = ActionResponse<Info.OrderItem>.CreateSuccessResponse("Item Deleted Successfully", null);

                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", info.Message);
                }
                // The refresh steps run only when the status update above succeeded. The result
                // of the BoM delete is not checked.
                var sresult = await _RefreshFocItemsAsync(request, orderItemInfo.Result.OrderId);
                await DeleteBoMItemsAsync(request, OrderItemId);
                var sres = await RefreshTotalsAsync(request, orderItemInfo.Result.OrderId, false);
                if (sresult.Status == ResponseStatus.Error || sres.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", sresult.Status == ResponseStatus.Error ? sresult.Message : sres.Message);
                }
                // The order-status helper runs last, after totals are refreshed, and receives
                // false as its flag.
                var ores = await _UpdateOrderStatusOnAddedItemAsync(request, orderItemInfo.Result.OrderId, false);
                // A failed free-item refresh, totals refresh or order-status update turns the result
                // into an error. A failure in the BoM delete still ends in a commit with the
                // success message.
                if (ores.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", ores.Message);
                }

                // The commit is reached only when every checked step above succeeded; a
                // caller-owned transaction is left for the caller to finish.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                return result;
            }
        }

        /// <summary>
        /// Deletes several items of one order in one transaction. OrderItemIds is handed as-is to
        /// GetOrderItemsAsync, which decides its format. Unlike the single delete, rows are removed
        /// outright and the block is based on the items' own quantity columns.
        /// </summary>
        public async Task<ActionResponse<Info.OrderItem>> DeleteOrderItemsAsync(ActionRequest request, long OrderId, string OrderItemIds)
        {
            if (string.IsNullOrEmpty(OrderItemIds))
                return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", "Invalid Order Items.");
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ActionResponse<Info.OrderItem> result = new ActionResponse<Info.OrderItem>();
                // An item id that does not belong to OrderId is not returned here, so it is
                // neither checked nor deleted.
                var orderItemsInfo = await GetOrderItemsAsync(srequest, OrderId, OrderItemIds);
                if (orderItemsInfo.Result.Count > 0)
                {
                    // Any item with a delivered (DcQty) or invoiced quantity above zero blocks the
                    // whole batch; no item is deleted if even one qualifies.
                    var Delivered_InvoicedOrderItems = orderItemsInfo.Result.FindAll(x => x.DcQty > 0 || x.InvoicedQty > 0);
                    if (Delivered_InvoicedOrderItems.Count > 0)
                    {
                        // With blocked SKUs A and B, the loop yields "…SKU - A, B," and TrimEnd
                        // drops the trailing comma, giving "…SKU - A, B".
                        string Msg = "Can't Delete OrderItem, as DC/Invoice exists for Item/s with SKU -";
                        Delivered_InvoicedOrderItems.ForEach(x =>
                        {
                            Msg = Msg + " " + x.SKU + ",";
                        });
                        Msg = Msg.TrimEnd(',');
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", Msg);
                    }

                    // Items are deleted one at a time. The first failed delete rolls back the
                    // owned transaction, which also undoes the earlier deletes in this loop.
                    for (int i = 0; i < orderItemsInfo.Result.Count; i++)
                    {
                        long OrderItemId = orderItemsInfo.Result[i].OrderItemId;
                        var info = await _repository.DeleteAsync<Entity.OrderItemEntity>(request, OrderItemId);
                        // The BoM rows are removed before the item delete's status is checked, and
                        // the BoM result itself is never inspected.
                        await DeleteBoMItemsAsync(request, OrderItemId);
                        if (info.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", info.Message);
                        }
                    }
                }
                // These refreshes run even when no items matched and nothing was deleted. An error
                // from either one makes the call fail, with the free-item refresh's message
                // reported first.
                var sresult = await _RefreshFocItemsAsync(request, OrderId);
                var sres = await RefreshTotalsAsync(request, OrderId, false);
                if (sresult.Status == ResponseStatus.Error || sres.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Info.OrderItem>.CreateErrorResponse("1", sresult.Status == ResponseStatus.Error ? sresult.Message : sres.Message);
                }
                // This status update differs from the one used by the single delete. Its result is
                // not checked, so the commit and success message follow whatever it returns.
                var orderStatusres = await _UpdateOrderStatusAsync(request, OrderId);

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                // The message is the same however many items were removed, including none.
                return ActionResponse<Info.OrderItem>.CreateSuccessResponse("Order Items Deleted Successfully", null);
            }
        }
    }
}
