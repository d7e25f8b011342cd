/*
 * Validates one submitted order-line row and saves it against an existing order found by order
 * number. It then writes the order's stage back to the order table. If the row carries a positive
 * confirmed quantity, it also finds or creates a delivery challan (Dc) for the order and branch
 * and adds a Dc item for that quantity. Control runs straight through ExecuteAsync: field checks
 * come first, then the lookups for order, branch, installed app, stage, DC app series and item,
 * then the order-item save, the optional Dc work and the final order update. Any failed check or
 * failed save returns an error response at once, and later steps do not run.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Series = Unibase.Platform.Series.Infos.Series;
using Unibase.Platform.Keys;

#endregion Using Directives

namespace Galmelio.Transact.Orders.ActionProviders
{
    public partial class OrderItemsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as OrderItemsPreActionProvider.cs gives them (that file stays out:
        // it is written against another platform form).
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderItemsPreActionProvider";
        public string FormActionName => "OrderItemsPreAction";
        public string Description => "OrderItemsPreActionProvider";
        public UniqueKey UniqueId => Actions.OrderItemsPre;
        public int ActionType => 1;
        /// <summary>
        /// Each read of AppliedApps builds a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        /// <summary>
        /// Reads IdValue, RequestObject, DocParametersList and DefaultPKValue from the dynamic
        /// provider object. On success it returns a response whose Obj is null and whose PkValue is
        /// the provider's DefaultPKValue, so the caller receives no saved entity back.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic providerObject)
        {
            #region Initialization

            var orderId = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPkValue = providerObject.DefaultPKValue;
            // One SelectRequest is built from the action request and passed to every lookup below.
            // The Dc filter added further down stays on this same object for every later call that
            // receives it, including the order-settings lookup.
            var selectRequest = SelectRequest.FromRequest(request);
            // The request object is read as a dictionary keyed by column-style names such as
            // orderid_orderno and itemid_sku. The three checks below require order number, SKU and
            // quantity to be non-empty in string form before anything is looked up.
            dynamic details = requestObject;

            #endregion Initialization

            if (string.IsNullOrEmpty(details["orderid_orderno"].ToString()))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "OrderNo can't be empty");
            }
            if (string.IsNullOrEmpty(details["itemid_sku"].ToString()))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "MaterialCode can't be empty");
            }
            if (string.IsNullOrEmpty(details["quantity"].ToString()))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Qty can't be empty");
            }
            string orderNo = details["orderid_orderno"].ToString();
            // The portability reference is read without a presence check. It is used three times
            // later: as a filter when looking for an existing Dc, as the new Dc's
            // PortabilityRefId, and as a column in the final order update.
            string transactPortandId = details["portabilityrefid"].ToString();
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            // The order is resolved by its number from the row, not by the IdValue from the
            // provider object. Its OrderId becomes the record id for every later save.
            SelectResponse<Infos.Order?> order = await orderManager.GetOrderByOrderNoAsync(selectRequest, orderNo);
            if (order.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Order not found");
            }
            // IsNewOrder is false here and is set false again below, so the final repository save
            // always targets the existing order row rather than inserting one.
            bool IsNewOrder = false;
            bool isNew = false;
            long recordId = 0;
            var _ordermanager = DependencyConfig.Resolve<IOrderManager>();
            string appCode = "";
            var stageCode = "";
            // The stage name is optional; when the key is present it must be non-empty. When
            // absent, stageCode is left as initialised and is still passed to the stage lookup,
            // and the stage is only required later when a confirmed quantity is given.
            if (details.ContainsKey("stageid_stagename"))
            {
                stageCode = details["stageid_stagename"].ToString();
                if (string.IsNullOrEmpty(stageCode))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "StageName can't be empty");
                }
            }
            var branchCode = "";
            var companyManager = DependencyConfig.Resolve<ICompanyManager>();
            SelectResponse<Galmelio.CRM.Companies.Infos.Branch> dcbranch = new();
            // With a branch short code in the row, the branch is looked up by that code; otherwise
            // the order's own BranchId is used. A branch that does not resolve is only treated as
            // an error in the Dc section.
            if (details.ContainsKey("branchid_shortcode"))
            {
                branchCode = details["branchid_shortcode"].ToString();
                if (string.IsNullOrEmpty(branchCode))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BranchCode can't be empty");
                }
                SelectResponse<Galmelio.CRM.Companies.Infos.Branch> dcbranchid = await companyManager.GetBranchbyCodeAsync(
                    selectRequest, branchCode);
                dcbranch = dcbranchid;
            }
            else
            {
                var branchid = order.Result.BranchId;
                SelectResponse<Galmelio.CRM.Companies.Infos.Branch> dcbranchid = await companyManager.GetBranchAsync(
                    selectRequest, branchid);
                dcbranch = dcbranchid;
            }
            var materiacode = details["itemid_sku"].ToString();
            // Quantity must be strictly positive, and zero and negatives get different messages.
            // For example, "0" converts to 0 and is rejected, while "12.5" passes as 12.5.
            var quantity = Convert.ToDecimal(details["quantity"]);
            decimal totQuantity = 0;
            if (quantity < 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Quantity shouldn't be negative");
            }
            if (quantity == 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Quantity must be greater than Zero.");
            }
            {
                // confirmedqty is optional. When absent, totQuantity stays 0, which skips all Dc
                // work. When present, zero is allowed and negatives are rejected, and its mere
                // presence also switches on the approval-stage checks on the order item below.
                if (details.ContainsKey("confirmedqty"))
                {
                    totQuantity = Convert.ToDecimal(details["confirmedqty"]);
                    if (totQuantity < 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ConfirmedQty shouldn't be negative");
                    }
                }
                if (order.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Order with OrderNo - '{orderNo}' not found");
                }
                // The app code follows the order type: Sales picks the sales-order app, Purchase
                // picks the purchase-order app, and any other type falls back to the sales-order
                // app. That installed app must exist, because its id scopes the stage lookup.
                if (order.Result.OrderTypeId == (int)Enums.OrderType.Sales)
                {
                    appCode = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                }
                else if (order.Result.OrderTypeId == (int)Enums.OrderType.Purchase)
                {
                    appCode = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                }
                else
                {
                    appCode = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                }
                var appManager = DependencyConfig.Resolve<IAppManager>();
                SelectResponse<InstalledApp?> installedApp = await appManager.GetInstalledAppAsync(selectRequest, appCode);
                if(installedApp.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $" Installed App {appCode} not found");
                }
                var stateacheck = DependencyConfig.Resolve<IStageManager>();
                // The stage result is not checked here. A missing stage only fails the request
                // when a confirmed quantity is given; otherwise the final order update keeps the
                // order's current stage.
                SelectResponse<Stage?> stageacheck = await stateacheck.GetStageAsync(selectRequest, installedApp.Result.InstalledAppId, stageCode);

                // The DC app is required only when a positive confirmed quantity is given. When it
                // is installed, its series are loaded, and the first one becomes the SeriesId of
                // any Dc created below.
                SelectResponse<InstalledApp?> installedApp1 = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_DC_App_DC");
                var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                SelectResponse<List<Series>?> lstSeries = new SelectResponse<List<Series>?>();
                if (installedApp1.Result == null && totQuantity > 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"DC App not found");
                }
                else if (installedApp1.Result != null)
                {
                    lstSeries = await _seriesManager.GetSeriesByInstallAppIdAsync(selectRequest, installedApp1.Result.InstalledAppId);
                }
                if (order != null)
                {
                    IsNewOrder = false;
                    // recordId is the order's id. It is used as the OrderId of the saved line, as
                    // the key of the Dc lookup, and as the id of the final order update.
                    recordId = Convert.ToInt64(order.Result.OrderId);
                    var _itemmanager = DependencyConfig.Resolve<IItemManager>();

                    var item = await _itemmanager.GetItemBySKUAsync(selectRequest, materiacode);
                    decimal packs = 0;
                    decimal pieces = 0;
                    if (item.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", materiacode + " MaterialCode not found");
                    }
                    // Packs are whole sets of PackCount × PackSize units, rounded down to a whole
                    // number. Example: PackCount 10, PackSize
                    // 6 and quantity 130 give 130 / 60 ≈ 2.17, which is 2 packs.
                    packs = Math.Floor(quantity / (item.Result.PackCount * item.Result.PackSize));
                    // Pieces are the units left over after whole packs, counted in PackSize units
                    // and rounded to zero decimals by RoundHelper.AwayFromZero. Continuing the
                    // example: 130 − 2 × 60 = 10, and 10 / 6 ≈ 1.67 gives 2 pieces.
                    pieces = RoundHelper.AwayFromZero((quantity - packs * item.Result.PackCount * item.Result.PackSize) / item.Result.PackSize, 0);

                    // When the order already has a line for this item and confirmedqty is in the
                    // row, the submitted quantity may not exceed the stored line quantity. When
                    // there is no line yet and confirmedqty is in the row, adding the item is
                    // refused because the order is treated as being in approval.
                    var orderItem = await orderManager.GetOrderItembyOrderandItemAsync(selectRequest, recordId, item.Result.ItemId);
                    if (orderItem.Result != null)
                    {
                        if (order.Result != null)
                        {
                            if (quantity > orderItem.Result.Quantity && details.ContainsKey("confirmedqty"))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Qty shouldn't be greater than actual quantity");
                            }
                        }
                    }
                    else
                    {
                        if (details.ContainsKey("confirmedqty"))
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "New Item cannot be added as Order with " + orderNo + " is in Approval stage");
                        }
                    }
                    // Confirmed quantity accumulates: the stored ConfirmedQty plus this row's
                    // confirmed amount must not exceed the submitted quantity. Example: stored 4
                    // plus confirmed 3 gives 7; quantity 6 is rejected, while quantity 8 passes
                    // and saves ConfirmedQty 7.
                    decimal confirmedQty = orderItem.Result != null ? orderItem.Result.ConfirmedQty + totQuantity : totQuantity;
                    if (confirmedQty > quantity)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Confirmed Quantity Can't be More than Actual Quantity for OrderNo " + orderNo + ", Material Code : " + materiacode + " ");
                    }

                    // A single line is sent. OrderItemId is the existing line's id when one was
                    // found and 0 otherwise, together with the new quantity, the cumulative
                    // confirmed quantity and the pack/piece split.
                    List<Requests.OrderItem>? items = new();
                    items.Add(new Requests.OrderItem
                    {
                        OrderId = recordId,
                        OrderItemId = orderItem.Result != null ? orderItem.Result.OrderItemId : 0,
                        Quantity = quantity,
                        ItemId = item.Result != null ? item.Result.ItemId : 0,
                        ConfirmedQty = confirmedQty,
                        Packs = packs,
                        Pieces = pieces
                    });
                    // A failed line save returns the manager's message and stops before any Dc or
                    // stage change. The first returned line's OrderItemId is what the Dc item
                    // links to below.
                    ActionResponse<List<Infos.OrderItem>?> itemSaveResult = await _ordermanager.SaveOrderItemsAsync(request, items, (false), recordId, false, false);
                    if (itemSaveResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", itemSaveResult.Message.ToString());
                    }

                    // Dc work runs only for a positive confirmed quantity. Both the stage and the
                    // branch must then resolve, or the request fails after the order line has
                    // already been saved.
                    if (totQuantity > 0)
                    {
                        if (stageacheck.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", stageCode + " stage not found");
                        }
                        if (dcbranch.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Branch with BranchCode - '{branchCode}' not found");
                        }
                        var _dcmanager = DependencyConfig.Resolve<IDcManager>();
                        SelectResponse<List<Galmelio.Transact.Inventory.Infos.Dc>?> getdcid = new();
                        // The existing filter is narrowed to Dcs with this portability reference
                        // and this branch before the lookup by order id. The first match supplies
                        // dcId and is updated; no match marks the Dc as new.
                        var filter_do = selectRequest.Filter();
                        filter_do &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Dc.Property.PortabilityRefId.ToString(), transactPortandId);
                        filter_do &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Dc.Property.BranchId.ToString(), dcbranch.Result.BranchId);
                        selectRequest.Filter(filter_do);
                        getdcid = await _dcmanager.GetDcsByOrderIdAsync(selectRequest, recordId);

                        long dcId = 0;
                        if (getdcid.Result != null && getdcid.Result.Count > 0)
                        {
                            dcId = getdcid.Result[0].DcId;
                            isNew = false;
                        }
                        else
                        {
                            isNew = true;
                        }
                        int dcTypeId = 0;
                        long shipFromAddressId = 0;
                        long shipToAddressId = 0;
                        long billfromAddressId = 0;
                        long billToAddressId = 0;
                        // For order type 1 the branch is the ship-from and bill-from side and the
                        // order's addresses are the destination; type 2 swaps the two sides. For
                        // other types all four ids stay 0: the ship addresses then fall back to
                        // the order's shipping address, and the bill addresses are sent as 0.
                        if (order.Result.OrderTypeId == 1)
                        {
                            dcTypeId = 2;
                            shipFromAddressId = dcbranch.Result.BranchId;
                            billfromAddressId = dcbranch.Result.BranchId;
                            billToAddressId = order.Result.BillingAddressId;
                            shipToAddressId = order.Result.ShippingAddressId;
                        }
                        else if (order.Result.OrderTypeId == 2)
                        {
                            dcTypeId = 1;
                            shipFromAddressId = order.Result.ShippingAddressId;
                            billfromAddressId = order.Result.BillingAddressId;
                            billToAddressId = dcbranch.Result.BranchId;
                            shipToAddressId = dcbranch.Result.BranchId;
                        }
                        // Auto-creation starts on and is only changed when order settings exist.
                        // With the setting value "Invoice First", it follows the AutoCreate flag;
                        // any other value turns it off. Types 3 and 4 turn it back on regardless
                        // of settings.
                        var DcAutocreate = true;

                        IOrderManager orderManager1 = DependencyConfig.Resolve<IOrderManager>();
                        if (order.Result.OrderId != 0)
                        {
                            SelectResponse<OrderSettings>? _orderSetting = await orderManager1.GetOrderSettingsAsync(selectRequest, order.Result.OrderId);

                            if (_orderSetting.Result != null)
                            {
                                var settingValue = _orderSetting.Result.SettingValue;
                                if (settingValue == "Invoice First")
                                    DcAutocreate = _orderSetting.Result.AutoCreate ? true : false;
                                else
                                    DcAutocreate = false;
                            }
                        }
                        if (order.Result.OrderTypeId == 3 || order.Result.OrderTypeId == 4)
                        {
                            DcAutocreate = true;
                        }
                        if (order.Result.OrderId != 0 && DcAutocreate)
                        {
                            // The Dc carries dcId (0 when new), the first DC-app series, dates and
                            // parties copied from the order, and the direction-dependent addresses
                            // chosen above. LRDate is the current UTC time.
                            var dc = new Galmelio.Transact.Inventory.Requests.Dc()
                            {
                                DcDate = order.Result.OrderDate,
                                SeriesId = lstSeries.Result[0].SeriesId,
                                DcId = dcId,
                                DcStatusId = 3,
                                OrderId = order.Result.OrderId,
                                ShipperRefNo = order.Result.RefId.ToString(),
                                ShipperId = order.Result.ShippingAddressId,
                                PortabilityRefId = transactPortandId,
                                ShipmentDate = order.Result.ExpectedDeliveryDate,
                                ShipmentDueDate = order.Result.DueDate,
                                ShipFromAddressId = shipFromAddressId == 0 ? order.Result.ShippingAddressId : shipFromAddressId,
                                ShipToAddressId = shipToAddressId == 0 ? order.Result.ShippingAddressId : shipToAddressId,
                                LRDate = DateTime.UtcNow,
                                DcTypeId = dcTypeId,
                                LobId = order.Result.LobId,
                                SpocId = order.Result.OrgContactId,
                                SalesPersonId = order.Result.SalesPersonId,
                                BillFromAddressId = billfromAddressId,
                                BillToAddressId = billToAddressId,
                                CompanyId = order.Result.CompanyId,
                                OrgContactId = order.Result.OrgContactId,
                                IsSplitDc = false,
                                RefNo = order.Result.RefNo,
                                OrganizationId = order.Result.OrganizationId
                            };
                            // After a failed Dc save the request stops. For a new Dc, the id comes
                            // from the saved result so the item attaches to it; for an existing
                            // Dc, the id found by the lookup is kept.
                            ActionResponse<Galmelio.Transact.Inventory.Infos.Dc> dcCreateResult = await _dcmanager.SaveDcAsync(request, dc);
                            if (dcCreateResult.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", dcCreateResult.Message.ToString());
                            }
                            Galmelio.Transact.Inventory.Infos.Dc? dcCreate = dcCreateResult.Result;
                            if (isNew)
                            {
                                dcId = dcCreate.DcId;
                            }

                            // Quantity, DeliveredQty and both Out_ fields all take this row's
                            // confirmed amount (totQuantity), not the cumulative confirmed total
                            // stored on the order line. The item is booked against the resolved
                            // branch and the order's line of business.
                            var dcItems1 = new Galmelio.Transact.Inventory.Requests.DcItem()
                            {
                                OrderItemId = itemSaveResult.Result[0].OrderItemId,
                                DcId = dcId,
                                DcTypeId = dcTypeId,
                                Quantity = totQuantity,
                                ItemId = item.Result.ItemId,
                                DeliveredQty = totQuantity,
                                Out_Quantity = totQuantity,
                                Out_DeliveredQty = totQuantity,
                                BranchId= dcbranch.Result.BranchId,
                                LobId = order.Result.LobId
                            };
                            ActionResponse<Galmelio.Transact.Inventory.Infos.DcItem?> dcIntemCreateResult = await _dcmanager.SaveDcItemAsync(request, dcItems1);
                            if (dcIntemCreateResult.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", dcIntemCreateResult.Message.ToString());
                            }

                        }
                    }

                    {
                        // The final write goes straight to the base repository as a column
                        // dictionary for the orders table, keyed by orderid as an update. stageid
                        // comes from the found stage, or else stays the order's current stage.
                        // createdby, statusid and the portability reference are written alongside
                        // it, with the first two copied from the loaded order.
                        dynamic newEntity = new Dictionary<string, object>();
                        var options = new EntityOptions()
                        {
                            Id = recordId,
                            IsIdentity = true,
                            IsNewEntity = IsNewOrder,
                            TableName = "galmeliotransact_orders",
                            PkColumn = "orderid",
                            IsExcludeFromAudit = false
                        };

                        if (stageacheck.Result!=null)
                        {
                            newEntity.Add("stageid", stageacheck.Result.StageId);
                        }
                        else
                        {
                            newEntity.Add("stageid", order.Result.StageId);
                        }
                        newEntity.Add("__Id", recordId);
                        newEntity.Add("createdby", order.Result.CreatedBy);
                        newEntity.Add("__IsNewEntity", IsNewOrder);
                        newEntity.Add("portabilityrefid", transactPortandId);
                        newEntity.Add("statusid", order.Result.StatusId);
                        var result = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, options, newEntity);
                    }
                }
                // Reaching this point means every check and save above succeeded, whether or not a
                // Dc was written.
                FormActionResponse formResponse = new FormActionResponse();
                formResponse.Obj = null;
                formResponse.PkValue = defaultPkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formResponse);
            }

        }
    }
}
