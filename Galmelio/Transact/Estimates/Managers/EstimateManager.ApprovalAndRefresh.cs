/*
 * Checks whether an order may be approved, rebuilds an estimate's free-of-charge lines,
 * recalculates totals, looks up settings and adds list prices for estimates. It works on estimate
 * header and line records through the shared repository, and on other managers resolved from
 * DependencyConfig inside each method. RefreshTotalsAsync is the main path. With IsRefresh set, it
 * first rebuilds the free lines from related volume offers through _RefreshFocItemsAsync, then
 * recalculates each line's tax and the header's tax, discount and amount. _GetEstimateItemAsync is
 * the shared line reader, and it narrows the request's own filter to one estimate. The two
 * settings methods pick a sales or purchase settings name from the estimate type and fetch that
 * setting by the estimate's LobId and a branch value.
 */
using Galmelio.Transact.Estimates.Entities;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Enums;
using EstimateType = Galmelio.Transact.Orders.Enums.OrderType;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using _rows = System.Collections.Generic.KeyValuePair<Unibase.Platform.Data.ActionRequest, System.Collections.Generic.List<Galmelio.Transact.Estimates.Requests.EstimateItem>>;
using Galmelio.Transact.Automation.Managers;
using Unibase.Data;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Infos;
using Unibase.Dependency;

namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {
        /// <summary>
        /// Returns whether an order passes the credit and invoice-count rules. As a side effect, it
        /// writes the collected notes onto the estimate row with id EstimateId. The Notes argument
        /// is the starting text, and rule messages are appended to it.
        /// </summary>
        private async Task<bool> _IsOrderApprovedAsync(SelectRequest srequest, OrderType orderType, decimal orderTotalAmount, long OrgContactId, string Notes, long OrganizationId, long EstimateId)
        {
            // Both estimate types skip every rule and return true before any lookup, so their
            // notes are never rewritten.
            if (orderType == OrderType.SalesEstimate || orderType == OrderType.PurchaseEstimate)
                return true;
            // A null Notes becomes empty, so the appends below and the notes update never work on
            // null.
            if (string.IsNullOrEmpty(Notes)) Notes = "";
            IContactDetailManager cmanager = DependencyConfig.Resolve<IContactDetailManager>();
            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            IOrgContactManager spocmanager = DependencyConfig.Resolve<IOrgContactManager>();
            bool isApproved = true;

            // Only Sales orders get the credit limit check; other order types go straight to the
            // invoice-count rules.
            if (orderType == OrderType.Sales)
            {
                decimal availLimit = await cmanager.GetAvailableLimitAsync(srequest, OrganizationId);

                // The outstanding amount from the credit health result is taken off the available
                // limit. For example, a limit of 1000 with 600 outstanding leaves 400. When Result
                // is null, nothing is deducted.
                var health = await OrderManager.GetCustomerCreditHealthAsync(srequest, OrgContactId, OrganizationId);
                decimal dueamount = 0;
                if (health.Result != null)
                {
                    // The amount is parsed from its string form; if parsing fails, dueamount is 0
                    // and the limit is unchanged.
                    decimal.TryParse(health.Result.OutStandingAmount.ToString(), out dueamount);
                    availLimit = availLimit - dueamount;
                }
                // An order total above the remaining limit fails the check; a total equal to the
                // limit passes.
                if (availLimit < orderTotalAmount)
                {
                    string message = "Credit limit exceed, Available limit is " + availLimit.ToString();
                    // Existing notes get a comma separator before the message, so notes of
                    // "Urgent" become "Urgent, Credit limit exceed, Available limit is " followed
                    // by the remaining limit.
                    if (!string.IsNullOrEmpty(Notes)) message = ", " + message;
                    Notes = Notes + message;
                    // The order is not approved; the notes update below saves the message.
                    isApproved = false;
                }
            }
            // The permitted counts start at zero, and the rule messages are built from them at
            // this point, so the messages carry the values held here.
            int bouncecheques = 0;
            int outstandingbills = 0;
            int overduebills = 0;
            int bouncetenure = 0;
            string bounceRuleMsg = " invoices are overdue, permitted overdue invoices are " + overduebills.ToString();
            string outstandingRuleMsg = " invoices are pending, permitted pending invoices are " + outstandingbills.ToString();
            string overduebillRuleMsg = " invoices are overdue, permitted overdue invoices are " + overduebills.ToString();


            int pendinginvoices = 0;
            int overdueinvoices = 0;
            // The invoice counts are queried only when a permitted count is above zero; otherwise
            // both counts stay 0.
            if (overduebills > 0 || outstandingbills > 0)
            {
                string sql = "";
                // Counts invoices with an unpaid balance: for the organization when OrganizationId
                // is set, and for the contact otherwise.
                if (OrganizationId != 0)
                    sql = "select count(invoiceid) from vw_GalmelioTransact_InvoiceInfo where OrganizationId=" + OrganizationId.ToString() + " and (totalamount-paidamount) !=0";
                else
                    sql = "select count(invoiceid) from vw_GalmelioTransact_InvoiceInfo where OrgContactId=" + OrgContactId.ToString() + " and (totalamount-paidamount) !=0";
                string pendinginvoicesstring = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(srequest), sql, InstructionType.Sql);
                // A null or non-numeric scalar leaves the count at 0.
                int.TryParse(pendinginvoicesstring, out pendinginvoices);
                // The second query reuses the same filter and adds the due-date condition, so its
                // count can never exceed the first count.
                sql = sql + " and duedate>invoicedate";
                string pendingoverinvoicesstring = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(srequest), sql, InstructionType.Sql);
                int.TryParse(pendingoverinvoicesstring, out overdueinvoices);
            }
            Dictionary<string, object> _values = new Dictionary<string, object>();
            var exp = Exp.Eq("estimateid", EstimateId);
            // Each invoice rule fails when the count reaches its permitted number; a zero on
            // either side turns that rule off.
            if (overdueinvoices >= overduebills && overdueinvoices != 0 && overduebills != 0)
            {
                isApproved = false;
                Notes = Notes + overduebillRuleMsg;
            }
            if (pendinginvoices >= outstandingbills && pendinginvoices != 0 && outstandingbills != 0)
            {
                isApproved = false;
                if (!string.IsNullOrEmpty(Notes))
                    Notes = Notes + ",";
                Notes = Notes + outstandingRuleMsg;
            }
            // The notes column is written even when every rule passed, replacing the stored notes
            // with the starting text plus any messages.
            _values = new Dictionary<string, object>()
            {
                {"notes",Notes}
            };
            var result = new Update("galmeliotransact_estimates").Values(_values).Where(exp);
            var arequest = ActionRequest.FromRequest(srequest);
            // The update's response is not checked; the method returns only the approval flag.
            var res = await _repository.ExecuteAsync(arequest, result);
            return isApproved;
        }
        /// <summary>
        /// Rebuilds an estimate's free-of-charge lines from the volume offers its paid lines
        /// qualify for. Every existing free line is zeroed, matching payouts refill those lines,
        /// unmatched payouts become new lines, and free lines still at zero quantity are deleted.
        /// </summary>
        private async Task<ActionResponse<EstimateItem>> _RefreshFocItemsAsync(ActionRequest request, long EstimateId)
        {
            // Divisor that turns DiscountPercent into a fraction in the discount sum below.
            int bie = 100;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var Estimateitems = await this._GetEstimateItemAsync(srequest, EstimateId);
            var estimateInfo = await this.GetEstimateAsync(srequest, EstimateId);
            InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;
            // Purchase estimates look up purchase offers; every other type looks up sales offers.
            if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.Purchase)
                invoiceApplyType = InvoiceApplyType.Purchases;
            // Only paid lines are sent to the offer lookup, as OrderItems carrying item, quantity,
            // packs and pieces.
            var nonFocItems = Estimateitems.Result.Where(o => o.IsFoc == false).Select(o => new OrderItem { ItemId = o.ItemId, Quantity = o.Quantity, Packs = (decimal)o.Packs, Pieces = (decimal)o.Pieces }).ToList();
            var focItems = Estimateitems.Result.Where(o => o.IsFoc == true).ToList();
            // Offers are looked up for the organization when one is set, and for the contact
            // otherwise.
            var contactId = estimateInfo.Result.OrganizationId == 0 ? estimateInfo.Result.OrgContactId : estimateInfo.Result.OrganizationId;
            var _offerManager = DependencyConfig.Resolve<IOfferManager>();
            var volumeInfos = await _offerManager.GetRelatedOffersAsync(srequest, invoiceApplyType, estimateInfo.Result.EstimateDate, contactId, nonFocItems);
            List<OrderItem> newfocitems = new List<OrderItem>();
            List<Requests.EstimateItem> EstItems = new List<Requests.EstimateItem>();
            // Every free line is zeroed first, so a line that no payout refills ends at quantity
            // zero and is removed by the cleanup at the end.
            if (focItems.Count > 0)
            {
                foreach (EstimateItem item in focItems)
                {
                    EstimateItemEntity entity = await _repository.GetAsync<EstimateItemEntity>(srequest, item.EstimateItemId);
                    entity.Quantity = decimal.Zero;
                    entity.RowDiscount = decimal.Zero;
                    entity.RowTotal = decimal.Zero;
                    await _repository.SaveAsync<EstimateItemEntity>(request, entity);
                }
            }
            if (volumeInfos.Result != null)
            {
                foreach (PlanVolume vol in volumeInfos.Result)
                {
                    foreach (ItemVolumePayout itempayout in vol.ItemVolumePayouts)
                    {
                        // A payout matches an existing free line on three conditions: the same
                        // item id, equal RefItemIds, and a discount equal to either the line's
                        // DiscountValue or its DiscountPercent. The first match is used.
                        EstimateItem existingFocItem = focItems.Where(foc => foc.ItemId == itempayout.ItemId && (foc.DiscountValue == itempayout.Discount || foc.DiscountPercent == itempayout.Discount) && foc.RefItemIds == itempayout.RefItemIds).FirstOrDefault();
                        if (existingFocItem == null)
                        {
                            // A new free line takes the payout's quantity and stores the payout's
                            // discount as a percentage.
                            Requests.EstimateItem estimateitemRequest = new Requests.EstimateItem { EstimateItemStatusId = (int)OrderItemStatus.Active, ItemId = itempayout.ItemId, EstimateId = EstimateId, Quantity = itempayout.Quantity, DiscountPercent = itempayout.Discount, IsFoc = true, RefItemIds = itempayout.RefItemIds, RefEstimateItemIds = itempayout.RefOrderItemIds };
                            EstItems.Add(estimateitemRequest);
                        }
                        else
                        {
                            EstimateItemEntity entity = await _repository.GetAsync<EstimateItemEntity>(srequest, existingFocItem.EstimateItemId);
                            // The quantity is compared with the reloaded row. When that row
                            // carries the zeroed quantity, any non-zero payout takes this branch,
                            // and a zero payout leaves the row at zero for deletion.
                            if (entity.Quantity != itempayout.Quantity)
                            {

                                // Quantity and row total are added to the stored values. For
                                // example, from zero with a payout of 3 at unit price 10,
                                // DiscountPercent 5, DiscountValue 0 and no opt-out: quantity
                                // becomes 3, row total 30, and row discount 30 * 5 / 100 = 1.5.
                                entity.Quantity = entity.Quantity + itempayout.Quantity;
                                entity.RefItemIds = itempayout.RefItemIds;
                                entity.RefEstimateItemIds = itempayout.RefOrderItemIds;
                                entity.RowTotal = entity.RowTotal + Convert.ToDecimal(entity.Quantity * entity.UnitPrice);
                                decimal? totalDiscountAmount = (((entity.Quantity * entity.UnitPrice) * entity.DiscountPercent) / bie) + (entity.DiscountValue * entity.Quantity);
                                // If any term is null, the sum is null and Convert.ToDecimal turns
                                // it into zero, so the row discount is left as it was.
                                decimal rowDiscount = Convert.ToDecimal(totalDiscountAmount + entity.RowOptOut);
                                entity.RowDiscount = entity.RowDiscount + rowDiscount;
                                await _repository.SaveAsync<EstimateItemEntity>(request, entity);
                            }
                        }
                        OrderItem item = new OrderItem { ItemId = itempayout.ItemId, DiscountValue = itempayout.Discount, DiscountPercent = itempayout.Discount };
                        newfocitems.Add(item);
                    }
                    if (EstItems.Count > 0)
                    {
                        // The new lines queued so far are saved through SaveEstimateItemsAsync
                        // after each plan's payouts have been processed.
                        var result = await this.SaveEstimateItemsAsync(request, EstItems, true, EstimateId);
                    }
                }
            }
            // Lines are read again so the cleanup sees the zeroing, updates and new lines saved
            // above.
            Estimateitems = await _GetEstimateItemAsync(srequest, EstimateId);
            var focItemsnew = Estimateitems.Result.Where(o => o.IsFoc == true && o.Quantity == decimal.Zero).ToList();
            if (focItemsnew.Count > 0)
            {
                foreach (EstimateItem item in focItemsnew)
                {
                    // Free lines left at zero quantity are deleted one by one.
                    await _repository.DeleteAsync<EstimateItemEntity>(request, item.EstimateItemId);
                }
            }
            // The response carries no estimate item, and RefreshTotalsAsync ignores it.
            return ActionResponse<EstimateItem>.CreateSuccessResponse("Success", null);
        }
        /// <summary>
        /// Adds an EstimateId equality condition to whatever filter the request already holds, then
        /// stores the combined filter back on the request. A request passed in again therefore
        /// keeps the condition.
        /// </summary>
        public async Task<SelectResponse<List<EstimateItem>>> _GetEstimateItemAsync(SelectRequest request, long EstimateId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
            request.Filter(exp);
            return await this.GetListAsync<EstimateItem>(request);
        }
        /// <summary>
        /// Sales and Credit estimates use the sales order setting with the estimate's BranchId.
        /// Every other type uses the purchase order setting and passes BillingAddressId as the
        /// branch argument. The setting is then fetched from the order manager by LobId and that
        /// value.
        /// </summary>
        public async Task<SelectResponse<OrderSettings>> GetOrderSettingsAsync(SelectRequest srequest, long OrderId)
        {
            var orderInfo = await GetEstimateAsync(srequest, OrderId);
            string SettingName = "";
            long BranchId = 0;
            if (orderInfo.Result.EstimateTypeId == (int)EstimateType.Sales || orderInfo.Result.EstimateTypeId == (int)EstimateType.Credit)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                BranchId = orderInfo.Result.BranchId;
            }
            else
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                BranchId = orderInfo.Result.BillingAddressId;
            }
            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var setingInfo = await _orderManager.GetSettingByLobIdAsync(srequest, SettingName,orderInfo.Result.LobId,BranchId);
            return setingInfo;
        }
        /// <summary>
        /// Recomputes an estimate's header totals from its lines. With IsRefresh, the free lines
        /// are rebuilt and each line's tax is recalculated first. Without it, the stored line taxes
        /// and the header charges are summed as they are.
        /// </summary>
        public async Task<ActionResponse<Estimate>> RefreshTotalsAsync(ActionRequest request, long EstimateId, bool IsRefresh)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The header is read before the refresh, so its Tax and OtherTax are the values stored
            // before this call.
            var estimate = await this.GetEstimateAsync(srequest, EstimateId);
            // The free lines are refreshed first, so the lines and totals below are read after it.
            if (IsRefresh) await _RefreshFocItemsAsync(request, EstimateId);

            var getInfo = await this._GetEstimateItemAsync(srequest, EstimateId);
            // The pre-discount amount is the sum of the line RowTotals; the discount comes from
            // GetTotalDiscount over the same lines.
            var totalAmount = getInfo.Result.Sum(o => o.RowTotal);
            var discount = this.GetTotalDiscount(getInfo.Result);

            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();
            decimal orderTotal = decimal.Zero;

            if (IsRefresh)
            {
                decimal taxtotalAmount = 0;
                foreach (EstimateItem estimateitem in getInfo.Result)
                {
                    decimal rowtaxamount = 0;
                    // Each line is reloaded as an entity, and its tax is requested from the order
                    // manager using its item and current RowTotal.
                    EstimateItemEntity estimateentity = await _repository.GetAsync<EstimateItemEntity>(srequest, estimateitem.EstimateItemId);
                    var taxdetails = await OrderManager.GetTaxDetailsAsync(request, estimateentity.ItemId, estimateentity.RowTotal);

                    if (taxdetails.Result != null)
                    {
                        decimal? tax1 = decimal.Zero;
                        decimal? tax2 = decimal.Zero;
                        decimal? tax3 = decimal.Zero;
                        decimal? tax4 = decimal.Zero;
                        // Null tax amounts count as zero, so the row tax is the sum of whichever
                        // of the four amounts are set, and zero when no tax details come back.
                        if (taxdetails.Result.TaxAmount1 != null) tax1 = taxdetails.Result.TaxAmount1 ?? 0;
                        if (taxdetails.Result.TaxAmount2 != null) tax2 = taxdetails.Result.TaxAmount2 ?? 0;
                        if (taxdetails.Result.TaxAmount3 != null) tax3 = taxdetails.Result.TaxAmount3 ?? 0;
                        if (taxdetails.Result.TaxAmount4 != null) tax4 = taxdetails.Result.TaxAmount4 ?? 0;
                        rowtaxamount = Convert.ToDecimal(tax1 + tax2 + tax3 + tax4);
                    }
                    else
                    {
                        rowtaxamount = 0;
                    }
                    taxtotalAmount = taxtotalAmount + rowtaxamount;
                    if (estimateitem.RowTax != rowtaxamount)
                    {
                        estimateentity.RowTax = rowtaxamount;
                    }
                    // The line is saved on every pass, whether or not its RowTax changed.
                    await _repository.SaveAsync<EstimateItemEntity>(request, estimateentity);
                }
                // On the refresh path, header charges are set to zero rather than taken from the
                // stored header.
                var charges = 0;
                var taxamount = estimate.Result.OtherTax;

                // The header is written only when the new tax total differs from the stored Tax,
                // because taxamount is read from the stored OtherTax. Otherwise, the header keeps
                // its stored totals.
                if (estimate.Result.Tax != taxtotalAmount || estimate.Result.OtherTax != taxamount)
                {

                    // Example: line totals 1000, discount 50, line tax 90, charges 0 and other tax
                    // 10 give an amount of 1050.
                    orderTotal = totalAmount - discount + taxtotalAmount + charges + taxamount;

                    // The header is reloaded and saved through a request built from a new, empty
                    // SelectRequest rather than the caller's request.
                    EstimateEntity itementity = await _repository.GetAsync<EstimateEntity>(ActionRequest.FromRequest(new SelectRequest()), EstimateId);
                    itementity.Tax = Convert.ToDecimal(taxtotalAmount);
                    itementity.Discount = Convert.ToDecimal(discount);
                    itementity.Charges = charges;
                    itementity.Amount = orderTotal;
                    itementity.OtherTax = taxamount;
                    ActionResponse e = await _repository.SaveAsync(ActionRequest.FromRequest(new SelectRequest()), itementity);
                    // A failed save returns an error response with code "1" and the repository's
                    // message.
                    if (e.Status == ResponseStatus.Error) return ActionResponse<Estimate>.CreateErrorResponse("1", e.Message);
                }
            }
            else
            {
                // Without refresh, the stored RowTax values and header Charges are used, and the
                // header is always saved.
                decimal taxtotalAmount = getInfo.Result.Sum(o => o.RowTax);
                var charges = estimate.Result.Charges;
                var taxamount = estimate.Result.OtherTax;
                orderTotal = totalAmount - discount + taxtotalAmount + charges + taxamount;
                EstimateEntity itementity = await _repository.GetAsync<EstimateEntity>(ActionRequest.FromRequest(new SelectRequest()), EstimateId);
                itementity.Tax = Convert.ToDecimal(taxtotalAmount);
                itementity.Discount = Convert.ToDecimal(discount);
                itementity.Charges = charges;
                itementity.Amount = orderTotal;
                itementity.OtherTax = taxamount;
                ActionResponse e = await _repository.SaveAsync(ActionRequest.FromRequest(new SelectRequest()), itementity);
                if (e.Status == ResponseStatus.Error) return ActionResponse<Estimate>.CreateErrorResponse("1", e.Message);
            }


            // The success response has a null Result.
            return ActionResponse<Estimate>.CreateSuccessResponse("Success", null);


        }

        /// <summary>
        /// Returns an estimate's lines with ListPrice replaced by the latest list price from
        /// GetUnitPriceAsync, which is 0 when the item or price is not found.
        /// </summary>
        [SelectMethod(ApiName = "getestimatesbyestimateid", AppName = "transact", Description = "get estimateitems details by estimateid", MethodName = "getestimateitembyid", ModuleName = "estimates", PackageName = "galmelio", UniqueName = "galmelio_transact_estimates_getestimateitembyid", ParamName1 = "estimateid")]
        public async Task<SelectResponse<List<EstimateItem>>> GetEstimateItembyIdAsync(SelectRequest request, long EstimateId)
        {
            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();
            var result = await _GetEstimateItemAsync(request, EstimateId);
            List<EstimateItem> estimateItems = new List<EstimateItem>();
            foreach (EstimateItem item in result.Result)
            {
                // Each line makes its own item and price lookups, one after another.
                decimal unitprice = await GetUnitPriceAsync(request, item.OrgContactId, item.ItemId, false);

                item.ListPrice = unitprice;
                estimateItems.Add(item);
            }
            // Only Result is set on the returned response; other fields of the list response are
            // not copied.
            SelectResponse<List<EstimateItem>> select2option = new SelectResponse<List<EstimateItem>>
            {
                Result = estimateItems
            };
            return select2option;
        }

        /// <summary>
        /// Saves the estimate through SaveEstimateAsync. On success, it replaces the result with a
        /// fresh read of the saved estimate; a failed save is returned as it came back.
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_estimates_manage_price", ApiName = "manage price", AppName = "transact", Description = "manage price", ModuleName = "estimates", MethodName = "manageprice", PackageName = "galmelio")]
        public async Task<ActionResponse<Estimate>> ManagePriceAsync(ActionRequest request, Requests.Estimate obj)
        {

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var result = await this.SaveEstimateAsync(request, obj);
            if (result.Succeeded)
            {
                var selectreq = SelectRequest.FromRequest(request);
                result.Result = (await this.GetEstimateAsync(selectreq, result.Result.EstimateId)).Result;
            }
            return result;
        }
        /// <summary>
        /// Returns the ListPrice of the latest price value for the item, looked up with the item's
        /// own ItemId and LobId. A missing item or price gives 0, so 0 cannot be told apart from a
        /// real zero price.
        /// </summary>
        private async Task<decimal> GetUnitPriceAsync(SelectRequest srequest, long ContactId, long ItemId, bool includeExcise)
        {
            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            var _priceManager = DependencyConfig.Resolve<IPriceListManager>();
            var _TaxManager = DependencyConfig.Resolve<ITaxManager>();
            var item = await _itemManager.GetItemAsync(srequest, ItemId);
            if (item.Result == null) return 0;
            var lobid = item.Result.LobId;

            var priceValue = await _priceManager.GetLatestPriceValueAsync(srequest, item.Result.ItemId, 0, item.Result.LobId);
            if (priceValue.Result == null) return 0;
            return priceValue.Result.ListPrice;


        }

        /// <summary>
        /// Unlike GetOrderSettingsAsync, only Sales estimates map to the sales order setting, so
        /// Credit estimates use the purchase order setting here. BranchId is always passed as the
        /// branch argument.
        /// </summary>
        public async Task<SelectResponse<OrderSettings>> GetSettingsAsync(SelectRequest srequest, long EstimateId)
        {
            var Info = await GetEstimateAsync(srequest, EstimateId);
            string SettingName = "";
            if (Info.Result.EstimateTypeId == (int)EstimateType.Sales)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
            }
            else
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
            }
            var OrderManager = DependencyConfig.Resolve<IOrderManager>();
            var setingInfo = await OrderManager.GetSettingByLobIdAsync(srequest, SettingName, Info.Result.LobId, Info.Result.BranchId);
            return setingInfo;
        }
    }
}
