/*
 * Resaves stored orders and turns a confirmed purchase plan into a purchase order, both by passing
 * field dictionaries to the form manager's dynamic save. ReSaveOrderAsync reads rows from the temp
 * orders table and handles each in its own transaction: it opens a session as that row's user and
 * tenant, zeroes its item totals, replays the stored request object through the form save, and
 * deletes items left at zero quantity. SavePurchasePlanOrderAsync moves the plan between stages
 * and copies header fields from the estimate and confirmed item values into an expando, taking the
 * series from GetOrderSeriesAsync. It then hands _SavePurchasePlanOrderAsync to the reminder
 * manager's task runner, and that method saves the form, loads the new order and advances the
 * plan's stage in one transaction.
 */
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Objects;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Galmelio.Transact.Orders;
using Galmelio.Transact.Estimates.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        [ActionMethodAttribute(ApiName = "resaveorder",
        ParamName1 = "orderid",
        ParamName2 = "tenantid",
         ParamName3 = "formid",
         AppName = "transact",
        Description = "resaveorder",
        UniqueName = "galmelio_transact_orders_resaveorder",
        MethodName = "resaveorder",
        ModuleName = "orders",
        PackageName = "galmelio")]

        public async Task<ActionResponse> ReSaveOrderAsync(ActionRequest request, long OrderId, int TenantId, long FormId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            SelectResponse<List<Order1>> infoList = new SelectResponse<List<Order1>>();
            infoList.Result = new List<Order1>();

            IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();

           
            // --- Build query ---
            var Select = new Select()
                .From(new string[] { "temp_GalmelioTransact_Orders" })
                .AllColumns();

            // Starts from the caller's own filter, so with no id arguments above zero the caller's
            // filter alone decides which temp rows are resaved.
            Exp exp = srequest.Filter();
            
            // A positive OrderId replaces the caller's filter outright rather than adding to it.
            // With OrderId 5 and TenantId 2 the filter becomes OrderId = 5 AND TenantId = 2. With
            // OrderId 0 and TenantId 2 it becomes the caller's filter AND TenantId = 2.
            if (OrderId > 0)
                exp = Exp.Eq("OrderId", OrderId);

            if (TenantId > 0)
                exp &= Exp.Eq("TenantId", TenantId);

            if (FormId > 0)
                exp &= Exp.Eq("FormId", FormId);

            List<Parameter> Param = new List<Parameter>();

            // --- Apply filter + sorting ---
            srequest.Filter(exp);
            // Oldest rows first by created date, so the loop below resaves orders in the order
            // they were first stored.
            srequest.SortBy(new SortList()
            {
                new Sort("createddate", SortOrder.Ascending)
            });

            var options = new SelectOptions
            {
                DefaultSort = "createddate",
                Parameters = Param,
                Query = Select.ToString(),
                __TableName = ""
            };

            // The rows come back as a JSON string in Result.Data and are turned into Order1
            // objects below. An empty string leaves the list empty, so the loop does nothing and
            // the method still reports success.
            var ItemsList_Json = await base.GetJsonAsync(srequest, "", options);
            var oData = ItemsList_Json.Result.Data;

            // --- DESERIALIZE your Order1 list ---
            if (!string.IsNullOrEmpty(oData))
            {
                var infoList1 = JsonHelper.DeserializeJson<List<Order1>>(oData);
                infoList.Result.AddRange(infoList1);
            }

            IUserManager _userManager = DependencyConfig.Resolve<IUserManager>();
            // Each order is resaved under a session generated for its own UnibaseId and TenantId,
            // so the form save runs as that user in that tenant rather than as the caller.
            for (int i = 0; i < infoList.Result.Count; i++)
            {
                Order1 info = infoList.Result[i];
                var identity = await _userManager.GenerateSessionAsync(info.UnibaseId, info.TenantId);
                if (identity == null)
                    return ActionResponse.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + info.TenantId);

                ActionRequest arequest = new ActionRequest()
                {
                    Identity = identity
                };

                // One transaction per order: the zeroing update, the form save and the cleanup
                // delete below either all commit or, on a failed save, roll back together.
                using (var requestTrans = await arequest.BeginTransactionAsync())
                {
                    // Every item of the order is reset to zero quantity and zero totals before the
                    // save. Any item the save does not give a nonzero quantity again is removed by
                    // the delete further down.
                    Dictionary<string, object> _values = new Dictionary<string, object>
            {
                { "quantity", 0 },
                { "rowtotal", 0 },
                { "taxtotal", 0 },
                { "rowdiscount", 0 },
                {"packs",0 },
                {"pieces",0 }
            };

                    var result = new Update("galmeliotransact_orderitems")
                    .Values(_values)
                    .Where(Exp.Eq("orderid", info.OrderId));
                    ActionResponse res1 = await _repository.ExecuteAsync(arequest, result);

                    // The stored request object is the form payload to replay. Setting orderid
                    // makes the form save target the existing order, with its items already zeroed
                    // above.
                    var req = JsonHelper.DeserializeJson<ExpandoObject>(info.RequestObject) as IDictionary<string, object>;
                    req["orderid"] = info.OrderId;

                    
                     var res = await _formManager.SaveDynamicFormAsync(arequest, info.FormId, req as ExpandoObject, null, 0, true);
                    if (res.Status == ResponseStatus.Error)
                    {
                        // Only rolls back when this request opened the transaction, so an outer
                        // transaction started by a caller is left to that caller.
                        if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("1", res.Message);
                    }

                    // Removes the items still at quantity zero after the resave, which are the
                    // ones the replayed form did not fill back in.
                    string Sql = "delete from galmeliotransact_orderitems where quantity = 0 and orderid = " + info.OrderId;

                    await _dbContext.ExecuteAsync(GetConnectionAsync(arequest), Sql, InstructionType.Update, null);

                    // Commits only a transaction this request started; the loop then moves on to
                    // the next order with a fresh request and session.
                    if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();
                }
            }
            return ActionResponse.CreateSuccessResponse("Sales Order Saved successfully", null);
        }
        [ActionMethodAttribute(ApiName = "save purchaseplan order",
        AppName="transact",
        Description = "save purchaseplan order",
        ParamName1 = "estimateid",
        UniqueName = "galmelio_transact_orders_savepurchaseplanorder",
        MethodName = "savepurchaseplanorder",
        ModuleName = "orders",
        PackageName = "galmelio")]
        public async Task<ActionResponse<Order>> SavePurchasePlanOrderAsync(ActionRequest request, long EstimateId)
        {
            // The select request is built from the caller's request and shared by every lookup
            // below; the IsConfirmed filter set on it near the end applies to the item query.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();

            string FormUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder_CreatePurchaseOrder";
            SelectResponse<Unibase.Platform.Forms.Infos.Form> form = await _formManager.GetFormAsync(srequest, FormUniqueName);

            IDictionary<string, object> expando = new ExpandoObject();

            long InstalledAppId = 0;
            long StageId = 0;
            long SeriesId = 0;

            string appUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";

            // Moves the plan to stage 4 before anything else; the branches below that end without
            // saving an order move it to stage 3.
            ActionResponse stageRes = await this.ChangePurchasePlanStageAsync(request, 4, EstimateId);

            if (stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse<Order>.CreateErrorResponse("1", stageRes.Message);
            }

           
            // If the purchase order app is not installed, InstalledAppId and StageId stay 0 and
            // are written into the expando as 0.
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;

                // Takes the first stage of the installed app for the new order's stageid; with no
                // stage found StageId stays 0.
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest,InstalledAppId,2);
                if (stageInfo.Result != null)
                {
                    StageId = stageInfo.Result.StageId;
                }
            }

           


            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();

            SelectResponse<Transact.Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);
            if (EstimateInfo.Result != null)
            {
                Transact.Estimates.Infos.Estimate Est_Info = EstimateInfo.Result;
                 // At most one order per purchase plan: if an order already references this
                 // estimate, the plan is moved to stage 3 and the call fails, naming the existing
                 // order number.
                 SelectResponse<Galmelio.Transact.Orders.Infos.Order> orderInfo = await GetOrderByRefEstimateIdAsync(srequest, Est_Info.EstimateId);
                if (orderInfo.Result != null)
                {
                    stageRes = await this.ChangePurchasePlanStageAsync(request, 3, EstimateId);
                    if (stageRes.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<Order>.CreateErrorResponse("1", stageRes.Message);
                    }


                    return ActionResponse<Order>.CreateErrorResponse("1", "Already Order (" + orderInfo.Result.OrderNo + ") Exists for this Purchase Plan");
                }
                 // Picks the numbering series for the estimate's LOB, branch and app. The caller
                 // reads only SeriesId, so a deactivated or missing series leaves seriesid 0 in
                 // the expando and its message is dropped.
                 SelectResponse<Order> seriesInfo = await GetOrderSeriesAsync(srequest, Est_Info.LobId, Est_Info.BranchId, InstalledAppId);
                if (seriesInfo.Result != null)
                {
                    SeriesId = seriesInfo.Result.SeriesId;
                }
               



                // Header fields are copied from the estimate under the lowercase keys the form
                // save reads. The branch fills both billfromaddressid and branchid, while orderno,
                // orderid and the amount fields start as empty or 0.
                expando.Add("currencyid", Est_Info.CurrencyId);
                expando.Add("conversionrate", Est_Info.ConversionRate);
                expando.Add("operatortype", Est_Info.OperatorType);
                expando.Add("organizationid", Est_Info.OrganizationId);
                expando.Add("orgcontactid", Est_Info.OrgContactId);
                expando.Add("companyid", Est_Info.CompanyId);
                expando.Add("seriesid", SeriesId);
                expando.Add("lobid", Est_Info.LobId);
                expando.Add("salespersonid", Est_Info.SalesPersonId);
                expando.Add("billingaddressid", Est_Info.BillingAddressId);
                expando.Add("shippingaddressid", Est_Info.ShippingAddressId);
                expando.Add("billfromaddressid", Est_Info.BranchId);
                expando.Add("branchid", Est_Info.BranchId);
                expando.Add("shipfromaddressid", Est_Info.ShipFromAddressId);
                expando.Add("consultantid", Est_Info.ConsultantId);
                expando.Add("paymenttermid", Est_Info.PaymentTermId);
                expando.Add("paymentmethodid", 0);
                expando.Add("orderdate", DateTime.UtcNow);
                expando.Add("expecteddeliverydate", Est_Info.ExpectedDeliveryDate);
                expando.Add("istaxinclusive", false);
                expando.Add("terms", Est_Info.Terms);
                expando.Add("description", Est_Info.Description);
                expando.Add("orderno", "");
                expando.Add("ordertypeid", 2);
                expando.Add("orderid", 0);
                expando.Add("orderitemid", 0);
                expando.Add("pricecodeid", 0);
                expando.Add("totalamount", 0);
                expando.Add("taxamount", 0);
                expando.Add("discountamount", 0);
                expando.Add("scrapdiscountamount", 0);
                expando.Add("templateid", 0);
                expando.Add("stageid", StageId);
                expando.Add("isfocorder", false);
                expando.Add("ispointsorder", false);
                expando.Add("refno", Est_Info.RefNo);
                expando.Add("duedate", Est_Info.DueDate);
                expando.Add("refdate", Est_Info.RefDate);
                expando.Add("invoicedate", Est_Info.InvoicedDate);
                expando.Add("orderstatusid", 1);
                expando.Add("installedappid", InstalledAppId);
                expando.Add("refguid", "");
                // Links the new order back to the estimate; GetOrderByRefEstimateIdAsync above
                // looks orders up by this same estimate id.
                expando.Add("refestimateid", EstimateId);
            }

            // Replaces any filter already on srequest, so only confirmed plan items are read by
            // the call below.
            Exp exp = Exp.Eq("IsConfirmed", true);
            srequest.Filter(exp);
            SelectResponse<List<Infos.OrderItem>> OrderItemsInfo = await GetPurchasePlanItemsAsync(srequest, EstimateId, 0, "",0);

            // Keeps items with any confirmed amount above zero. An item with ConfirmedQty 0 but
            // ConfirmedPieces 3 is kept; one with all three at 0 is dropped.
            OrderItemsInfo.Result = OrderItemsInfo.Result.FindAll(x => (x.ConfirmedQty > 0 || x.ConfirmedPacks >0) || x.ConfirmedPieces > 0);

            if (OrderItemsInfo.Result.Count > 0)
            {
                // The confirmed packs, pieces, quantity and unit price overwrite the ordinary
                // fields, so the order is built from the confirmed values and not the planned
                // ones.
                OrderItemsInfo.Result.ForEach(x => { 

                    x.Packs= x.ConfirmedPacks;
                    x.Pieces = x.ConfirmedPieces;
                    x.Quantity = x.ConfirmedQty;
                    x.UnitPrice= x.ConfirmedUnitPrice;
                });

                // The items travel to the form save as one JSON string under the OrderItems key,
                // alongside the header fields.
                expando.Add("OrderItems", JsonSerializer.Serialize(OrderItemsInfo.Result));

                Unibase.Platform.Reminders.Managers.IReminderManager _reminderManager = DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
                // The save runs through the reminder manager's task runner with the same request
                // and the filled expando. This call is not awaited, so the success message below
                // is returned without waiting on the saved order, and the order itself is not
                // returned.
                _reminderManager.RunUnibaseTaskAsync(request, "Purchase Plan Order", () => this._SavePurchasePlanOrderAsync(request, EstimateId, expando),true,InstalledAppId);

                return ActionResponse<Order>.CreateSuccessResponse("Purchase Plan Order Saved Successfully", null);
            }
            // No confirmed items means no order: the plan is moved to stage 3 and the call reports
            // that no items were selected.
            stageRes = await this.ChangePurchasePlanStageAsync(request, 3, EstimateId);
            if (stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse<Order>.CreateErrorResponse("1", stageRes.Message);
            }
            return ActionResponse<Order>.CreateErrorResponse("1", "Purchase Plan Items not selected");
        }
        /// <summary>
        /// Finds the numbering series for a new order and returns it as an Order carrying only
        /// series fields. Configured series settings for the LOB, branch and app take priority;
        /// without any, the first active series of the installed app is used.
        /// </summary>
        private async Task<SelectResponse<Order>> GetOrderSeriesAsync(SelectRequest srequest,long LobId, long BranchId, long InstalledAppId)
        {
            long SeriesId = 0;
            Order orderInfo = new Order();

            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            Unibase.Platform.Series.Managers.ISeriesManager _seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();


            SelectResponse<List<Galmelio.Transact.Automation.Infos.SeriesSetting>> SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(srequest, LobId, BranchId, InstalledAppId);

            if (SeriesInfo.Result.Count > 0)
            {
                
                if (SeriesInfo.Result.Count > 0)
                {
                    // Only the first setting is checked. A status of 1 makes it usable; any other
                    // status returns a success response whose message says the series is
                    // deactivated, with SeriesId left at 0.
                    if (SeriesInfo.Result[0].SeriesStatusId == 1)
                    {
                        SeriesId = SeriesInfo.Result[0].SeriesId;
                        orderInfo.SeriesId = SeriesId;
                        orderInfo.SeriesName = SeriesInfo.Result[0].SeriesName;
                        orderInfo.SeriesSettings = SeriesInfo.Result;
                        orderInfo.ManualNumbering = SeriesInfo.Result[0].ManualNumbering;
                        orderInfo.SeriesList = new List<Unibase.Platform.Series.Infos.Series>();
                    }
                    else
                    {
                        return SelectResponse<Order>.CreateSuccessResponse("Configured Series ('" + SeriesInfo.Result[0].SeriesName + "') is De-Activated. Please Activate/Re-Configure the Series to Continue.", orderInfo, 0);
                    }
                }
            }
            else
            {
                // Fallback when no settings exist: the first active series of the app is used, and
                // the whole active list is kept in SeriesList.
                SelectResponse<List<Unibase.Platform.Series.Infos.Series>> _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(srequest, 0, InstalledAppId);
                if (_SeriesInfo.Result != null && _SeriesInfo.Result.Count > 0)
                {
                    SeriesId = _SeriesInfo.Result[0].SeriesId;
                    orderInfo.SeriesId = SeriesId;
                    orderInfo.SeriesName = _SeriesInfo.Result[0].SeriesName;
                    orderInfo.ManualNumbering = _SeriesInfo.Result[0].ManualNumbering;
                    orderInfo.SeriesSettings = new List<Galmelio.Transact.Automation.Infos.SeriesSetting>();
                    orderInfo.SeriesList = _SeriesInfo.Result;
                }
                else
                {
                    // Still a success response, carrying an Order with SeriesId 0 and a message
                    // the caller can show.
                    return SelectResponse<Order>.CreateSuccessResponse("No Series Found", orderInfo, 0);
                }
            }
            return SelectResponse<Order>.CreateSuccessResponse("", orderInfo, 0);
        }
        /// <summary>
        /// Does the actual save of a purchase plan order from the expando built by
        /// SavePurchasePlanOrderAsync; only the form save and the stage change run inside its
        /// transaction.
        /// </summary>
        public async Task<ActionResponse<Order>> _SavePurchasePlanOrderAsync(ActionRequest request, long EstimateId, IDictionary<string, object> expando)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);

                IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();

                string FormUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder_CreatePurchaseOrder";
                // The form is looked up by its unique name on every call, and its FormId picks the
                // form the expando is saved through.
                SelectResponse<Unibase.Platform.Forms.Infos.Form> formInfo = await _formManager.GetFormAsync(srequest, FormUniqueName);

                ActionResponse res = await _formManager.SaveDynFormAsync(request, formInfo.Result.FormId, expando as ExpandoObject);
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse<Order>.CreateErrorResponse("1", res.Message);
                }
                // The form save's Result is taken as the new order's id, and it is used both to
                // load the order returned to the caller and nowhere else.
                long OrderId = Convert.ToInt64(res.Result);
                SelectResponse<Order> OrdersInfo = await GetOrderAsync(srequest, OrderId);


                // Moves the plan to stage 6 once the order is saved; a failure here rolls back a
                // transaction opened by this request, so the saved order is undone with it.
                ActionResponse stageRes = await this.ChangePurchasePlanStageAsync(request, 6, EstimateId);
                if (stageRes.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Order>.CreateErrorResponse("1", stageRes.Message);
                }

                // Commits only a transaction this request started, then returns the order loaded
                // above.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                return ActionResponse<Order>.CreateSuccessResponse("Purchase Plan Order Saved Successfully", OrdersInfo.Result);
            }
        }
    }
}
