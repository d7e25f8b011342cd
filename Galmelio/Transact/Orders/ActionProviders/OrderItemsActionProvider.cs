/*
 * Handles the OrderItems form action: it checks an order header sent with the form, fills in
 * derived header fields, saves or refreshes the order's line items, and writes the collected
 * header changes back to the galmeliotransact_orders row. ExecuteAsync takes one of two paths.
 * With a galmeliotransact_orders doc parameter it validates the header and, for a new entity,
 * resolves the series, template, branch and addresses. With an AddOrderItems payload it skips all
 * of that and reads the order type and addresses from the stored order. Header changes build up in
 * recordInfoBase and are saved in one update at the end; the chosen series id is also written to
 * the table as soon as it is picked.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Orders.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Managers;
using System.Web;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.Transact.Orders.ActionProviders
{
    /// <summary>
    /// Form action provider for the OrderItems action, and all of its work happens in ExecuteAsync.
    /// The class declares no _repository, so the _repository it uses for direct table writes comes
    /// from BaseFormActionProvider.
    /// </summary>
    public class OrderItemsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider Members

        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderItemsActionProvider";

        public string FormActionName => "OrderItems";

        public string Description => "OrderItems ActionProvider";

        public UniqueKey UniqueId => Actions.OrderItems;
        public int ActionType => 2;
        /// <summary>
        /// Returns an error response with code "1" or "500" at the first failed check or save.
        /// Otherwise it returns success with the same request data object it received, which may
        /// have been changed along the way, and the provider's default primary key value.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var reqObj = providerObject.RequestObject;
            var inParameters = providerObject.DocParametersList;
            var defPkVal = providerObject.DefaultPKValue;

            var ordSrvc = DependencyConfig.Resolve<ILobManager>();
            var _addressManager = DependencyConfig.Resolve<IAddressManager>();
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var iTpltMngr = DependencyConfig.Resolve<ITemplateManager>();
            var payTermMngr = DependencyConfig.Resolve<IPaymentTermManager>();
            var rulMngr = DependencyConfig.Resolve<IRuleManager>();
            var appMngr = DependencyConfig.Resolve<IAppManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
            var context = DependencyConfig.Resolve<IDbContext>();

            var selectRequest = SelectRequest.FromRequest(request);

            // requestObj and data refer to the objects that end up in resp.Obj. Any value written
            // into requestObj later in the method reaches the caller.
            IDictionary<string, dynamic> data = reqObj;
            ExpandoObject requestData = data["RequestObj"];
            IDictionary<string, dynamic> requestObj = requestData;
            List<DocParameter> docParametersList = data["DocParameters"];
            // Find returns null when no orders doc parameter is present, and a null inParameter
            // selects the add-items path below.
            var inParameter = docParametersList.Find(x => x.DocType == "galmeliotransact_orders");
            bool isnewEntity = false;
            string orderItems = "";
            long orderId = 0;
            long ordTypeId = 0;
            long inBillId = 0;
            long inshipId = 0;
            long inShipfromid = 0;
            long inShipto = 0;
            long branchId = 0;
            long installedAppId = 0;
            long lId = 0;

            decimal scrapdisc = 0;
            long orderItemId = 0;
            List<Galmelio.Transact.Orders.Requests.OrderItem> ordItems = new List<Galmelio.Transact.Orders.Requests.OrderItem>();
            // recordInfoBase collects header columns for the final update of the orders row.
            // Dictionary.Add throws on a duplicate key, and along every path each key name here is
            // added at most once.
            dynamic recordInfoBase = new Dictionary<string, object>();
            long stageId = 0;
            bool isLoggedInUser = false;
            // Stays true unless the first submitted item comes from an estimate. It is passed to
            // SaveOrderItemsAsync.
            bool isEste = true;
            bool isIntegration = false;
            bool isFOCOrder = false;
            bool applyOffer = true;
            bool applyBom = true;
            // MinValue stands for "no order date supplied". It is replaced later with the current
            // UTC time.
            DateTime orderDate = DateTime.MinValue;

            // Each flag is converted through a string. "true" or "false" in any case parses, a
            // null value gives false, and any other text throws a FormatException.
            if (requestObj.ContainsKey("isintegration"))
                isIntegration = Convert.ToBoolean(Convert.ToString(requestObj["isintegration"]));
            if (requestObj.ContainsKey("isfocorder"))
                isFOCOrder = Convert.ToBoolean(Convert.ToString(requestObj["isfocorder"]));
            if (requestObj.ContainsKey("applyoffer"))
                applyOffer = Convert.ToBoolean(Convert.ToString(requestObj["applyoffer"]));
            if (requestObj.ContainsKey("applybom"))
                applyBom = Convert.ToBoolean(Convert.ToString(requestObj["applybom"]));

            // If an AddOrderItems payload is present, the add-items path is forced even when an
            // orders doc parameter was sent.
            if (requestObj.ContainsKey("AddOrderItems"))
                inParameter = null;

            if (inParameter is object)
            {
                // A non-zero default key means the order already exists. If the form sent no
                // stageid, the stored order's stage is copied in and isLoggedInUser is set, which
                // later forces the items to be saved.
                if (defPkVal != 0)
                {
                    var orderResult = await orderManager.GetOrderAsync(selectRequest, defPkVal);
                    if (!inParameter.Parameters.ContainsKey("stageid"))
                    {
                        isLoggedInUser = true;
                        if (orderResult.Result is object)
                            inParameter.Parameters["stageid"] = orderResult.Result.StageId;
                    }
                }
                var result = await orderManager.ValidateOrderAsync(selectRequest, inParameter);

                if (result.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message); ;
                }
                // lobid and ordertypeid must be present in requestObj. Reading a missing key
                // through the ExpandoObject dictionary throws KeyNotFoundException.
                long lobId = Convert.ChangeType(requestObj["lobid"].ToString(), Type.GetType("System.Int64"));
                int orderTypeId = Convert.ChangeType(requestObj["ordertypeid"].ToString(), Type.GetType("System.Int32"));
                long organizationId = Convert.ToInt64(inParameter.Parameters["organizationid"]);
                bool isPointsOrder = false;
                if (requestObj.ContainsKey("ispointsorder"))
                    isPointsOrder = Convert.ChangeType(requestObj["ispointsorder"].ToString(), Type.GetType("System.Boolean"));

                // The mandatory-tag check runs unless the line of business is set to skip it.
                // Missing tag names come back as one string that is put into the error text.
                bool skipTagsValidation = await orderManager.IsSkipMandatoryTagsValidationAsync(selectRequest, lobId);
                if (!skipTagsValidation)
                {
                    string missingTags = await orderManager.GetMissingRequiredTags(selectRequest, orderTypeId, isPointsOrder, organizationId, lobId);
                    if (!string.IsNullOrEmpty(missingTags))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", "Please assign the required tag (" + missingTags + ") for this customer. <a class='text-primary' onclick='Galmelio.Apps.Transact.Controls.Order.Instance().loadCustomerTagsForm();'> Click here </a> to assign tags.");
                    }
                }

                long paymentTermId = 0;
                if (inParameter.Parameters.ContainsKey("paymenttermid"))
                    paymentTermId = Convert.ToInt64(inParameter.Parameters["paymenttermid"]);

                // Order types 5 and 6 never get a payment term assigned here. For other types
                // without one, the organisation's term for the lob is tried first, then the
                // default term, and if neither exists the action fails.
                if (paymentTermId == 0 && orderTypeId != 5 && orderTypeId != 6)
                {
                    long paymentLobId = Convert.ToInt64(inParameter.Parameters["lobid"]);
                    var payterm = await payTermMngr.GetPaymentTermByOrgAsync(selectRequest, organizationId, paymentLobId);

                    if (payterm.Result is null)
                    {
                        payterm = await payTermMngr.GetDefaultPaymentTermAsync(selectRequest);
                    }
                    if (payterm.Result is object)
                    {
                        // Terms are stored URL-decoded. The id and text are only sent with the
                        // final update, not saved here.
                        var paytermText = HttpUtility.UrlDecode(payterm.Result.Terms);
                        recordInfoBase.Add("paymenttermid", payterm.Result.PaymentTermId);
                        recordInfoBase.Add("terms", paytermText);
                        paytermText = null;
                    }
                    else { return ActionResponse<FormActionResponse>.CreateErrorResponse("500", "Please Configure Payment Term"); }

                    payterm = null;

                }

                if (inParameter.Parameters.ContainsKey("orderdate"))
                {
                    orderDate = Convert.ToDateTime(inParameter.Parameters["orderdate"]);


                }
                //Lock Settings

                if (orderDate == DateTime.MinValue || orderDate.Year == 1901)
                {
                    orderDate = DateTime.UtcNow;
                    recordInfoBase.Add("orderdate", orderDate);
                }

                var lobData = await ordSrvc.GetLobAsync(selectRequest, lobId);
                // Lock dates apply only to types 1 and 2. Type 1 is checked against OrderLockDate
                // and type 2 against PurchaseLockDate, so a type 2 order dated one day before the
                // purchase lock date is rejected.
                if (lobData.Result is object && (orderTypeId == 1 || orderTypeId == 2))
                {
                    DateTime? lockDate = lobData.Result.OrderLockDate;
                    if (orderTypeId == 2)
                    {
                        lockDate = lobData.Result.PurchaseLockDate;
                    }

                    if (lockDate is object && lockDate != DateTime.MinValue && orderDate < lockDate)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "OrderDate shouldn't be less than Lock Date");
                    }
                }
                // A null or empty code, and likewise a name, is stored as an empty string rather
                // than left out.
                if (requestObj.ContainsKey("code"))
                {
                    var code = Convert.ToString(requestObj["code"]);
                    if (string.IsNullOrEmpty(code)) { code = ""; };
                    recordInfoBase.Add("code", code);
                }

                if (requestObj.ContainsKey("name"))
                {
                    var name = Convert.ToString(requestObj["name"]);
                    if (string.IsNullOrEmpty(name)) { name = ""; };
                    recordInfoBase.Add("name", name);
                }

                // Only written when the key exists. The value must convert to "true" or "false".
                if (requestObj.ContainsKey("issystemlock"))
                {
                    var Issystemlock = Convert.ToBoolean(requestObj["issystemlock"].ToString());
                    recordInfoBase.Add("issystemlock", Issystemlock);
                }
            }

            bool isNew = false;
            bool isFirstOrderItem = false;

            // isNew records that event logging was turned off for this request, so that it can be
            // turned back on after the final save.
            if (inParameter is not null)
            {
                isNew = true;
                request.DisableEventLog = true;
                stageId = Convert.ToInt64(inParameter.Parameters["stageid"]);
                // The cast needs a boolean stored under "__IsNewEntity". If the key is missing the
                // lookup throws, and if the type is wrong the cast throws.
                isnewEntity = (bool)inParameter.Parameters["__IsNewEntity"];

                if (requestObj.ContainsKey("OrderItems"))
                {
                    orderItems = requestObj["OrderItems"].ToString();
                    ordItems = JsonHelper.DeserializeJson<List<Galmelio.Transact.Orders.Requests.OrderItem>>(orderItems);
                }
                // Turning an estimate into an order is handled as a new entity, and isEste is
                // cleared for the item save.
                if (ordItems.Count > 0 && ordItems[0].OrderFromEstimate)
                {
                    isnewEntity = true;
                    isEste = false;
                }
                // Every id below must be present in the parameters. Note that inShipto is read
                // from billfromaddressid, not from a ship-to field.
                orderId = Convert.ToInt64(inParameter.Parameters["orderid"]);

                ordTypeId = Convert.ToInt64(inParameter.Parameters["ordertypeid"]);
                inBillId = Convert.ToInt64(inParameter.Parameters["billingaddressid"]);
                inshipId = Convert.ToInt64(inParameter.Parameters["shippingaddressid"]);
                inShipfromid = Convert.ToInt64(inParameter.Parameters["shipfromaddressid"]);
                inShipto = Convert.ToInt64(inParameter.Parameters["billfromaddressid"]);
                branchId = Convert.ToInt64(inParameter.Parameters["branchid"]);
                installedAppId = Convert.ToInt64(inParameter.Parameters["installedappid"]);
                lId = Convert.ToInt64(inParameter.Parameters["lobid"]);

                if (requestObj.ContainsKey("OrderItems"))
                    scrapdisc = Convert.ToDecimal(inParameter.Parameters["scrapdiscountamount"].ToString().Replace("-", ""));

            }

           else
            {
                // Add-items path. The JSON list must hold at least one item, because the first
                // item supplies the order id. isFirstOrderItem is passed as true to the save.
                orderItems = requestObj["AddOrderItems"].ToString();
                ordItems = JsonHelper.DeserializeJson<List<Galmelio.Transact.Orders.Requests.OrderItem>>(orderItems);

                isFirstOrderItem = true;

                orderId = ordItems[0].OrderId;
                orderItemId = ordItems[0].OrderItemId;

                var searchOrder = await orderManager.GetOrderAsync(selectRequest, orderId);
                var searchOrderItem = await orderManager.GetOrderItemAsync(selectRequest, orderItemId);

                // If the stored order is not found, the type and address ids stay 0.
                // installedAppId and lId always stay 0 on this path, and isnewEntity stays false,
                // so the series and template block is skipped.
                if (searchOrder.Result is object)
                {
                    ordTypeId = searchOrder.Result.OrderTypeId;
                    inBillId = searchOrder.Result.BillingAddressId;
                    inshipId = searchOrder.Result.ShippingAddressId;
                    inShipfromid = searchOrder.Result.ShipFromAddressId;
                    branchId = searchOrder.Result.BranchId;

                }

                searchOrder = null;
                searchOrderItem = null;

            }
            // isnewEntity can only be true on the doc-parameter path, so inParameter is non-null
            // inside this block.
            if (isnewEntity)
            {
                // By default the ship-from address becomes ShipBranchId, and the bill-from address
                // becomes both BillBranchId and BranchId. Shipping goes to ShipAddressId and
                // billing to BillAddressId.
                long billships, shipBill, shipto, billfrom;

                billships = inShipfromid;
                shipBill = inShipto;
                shipto = inshipId;
                billfrom = inBillId;
                branchId = inShipto;

                // Types 2 and 5 swap the roles. With billing 10, shipping 11, ship-from 12 and
                // bill-from 13, the results are BranchId 10, ShipBranchId 11, BillBranchId 10,
                // ShipAddressId 12 and BillAddressId 13.
                if (ordTypeId == 2 || ordTypeId == 5)
                {
                    branchId = inBillId;
                    billships = inshipId;
                    shipBill = inBillId;
                    shipto = inShipfromid;
                    billfrom = inShipto;
                }

                long seriesId = 0;


                if (inParameter.Parameters.ContainsKey("seriesid"))
                {
                    seriesId = Convert.ToInt64(inParameter.Parameters["seriesid"]);
                }

                // With no series given, the series settings rule for this lob, branch and app is
                // used, and only its first row counts. If no rule exists, the first active series
                // for the app is taken.
                if (seriesId == 0)
                {
                    var publicFormsResponse = await rulMngr.GetSeriesSettingsAsync(selectRequest, lId, branchId, installedAppId);

                    if (publicFormsResponse.Result.Count > 0)
                    {
                        if (publicFormsResponse.Result.Count > 0)
                        {
                            // Only status 1 is accepted. Any other status on the first rule stops
                            // the action with the series name in the message.
                            if (publicFormsResponse.Result[0].SeriesStatusId == 1)
                            {
                                seriesId = publicFormsResponse.Result[0].SeriesId;
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Configured Series ('" + publicFormsResponse.Result[0].SeriesName + "') is De-Activated. Please Activate/Re-Configure the Series to Continue.");
                            }
                        }

                    }
                    else
                    {
                        var seriesResult = await seriesManager.GetActiveSeriesListAsync(selectRequest, 0, installedAppId);

                        if (seriesResult.Result != null && seriesResult.Result.Count > 0)
                            seriesId = seriesResult.Result[0].SeriesId;
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "No Series Found");
                        }
                        seriesResult = null;
                    }

                    recordInfoBase.Add("SeriesId", seriesId);
                    // The chosen series id is written to the orders row at once, and it is also
                    // added to the final update.
                    var dbSeries = new Update("galmeliotransact_orders").Value("seriesid", seriesId).Where(Exp.Eq("orderid", orderId));
                    await _repository.ExecuteAsync(request, dbSeries);
                }


                //Barnach update
                recordInfoBase.Add("BranchId", branchId);
                recordInfoBase.Add("ShipBranchId", billships);
                recordInfoBase.Add("BillBranchId", shipBill);
                recordInfoBase.Add("ShipAddressId", shipto);
                recordInfoBase.Add("BillAddressId", billfrom);
                //End barnach update

                //Template Updation Start
                //Taking templateid   
                var templateData = await iTpltMngr.GetTemplateSettingAsync(selectRequest, lId, branchId, installedAppId);
                long templateId = 0;

                // The template rule for the lob, branch and app is required, with no default. If
                // it is missing, the error names the lob and the branch alias, and either name is
                // left blank if that lookup also fails.
                if (templateData.Result is object)
                {
                    templateId = templateData.Result.TemplateId;
                }
                else
                {
                    //template cannot go with default template value
                    var templatelobName = "";

                    var templatebranchName = "";

                    var tmpData = await ordSrvc.GetLobAsync(selectRequest, lId);
                    if (tmpData.Result is object)
                        templatelobName = tmpData.Result.LobName;
                    var tmpData1 = await _addressManager.GetAddressAsync(selectRequest, branchId);
                    if (tmpData1.Result is object)
                        templatebranchName = tmpData1.Result.AliasName;
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Configure Template Rule for Lob - " + templatelobName + ", Branch - " + templatebranchName);

                }
                recordInfoBase.Add("templateid", templateId);

                // Checks the series whether it came from the parameters or from the rules. It must
                // exist, belong to this installed app and have status 1.
                var seriesRes = await seriesManager.GetSeriesAsync(selectRequest, seriesId);
                if (seriesRes.Result is null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series '" + seriesId + "' not found.");
                }

                if (seriesRes.Result.InstalledAppId != installedAppId)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series '" + seriesRes.Result.SeriesName + "' doesn't belong to this App.");
                }
                if (seriesRes.Result.StatusId != 1)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series '" + seriesRes.Result.SeriesName + "') is De-Activated.");
                }

                // The stage id taken from the parameters must exist and belong to the same
                // installed app.
                var docStatus = await stageManager.GetStageAsync(selectRequest, stageId);
                if (docStatus.Result is null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage '" + stageId + "' not found.");
                }

                if (docStatus.Result.InstalledAppId != installedAppId)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage '" + docStatus.Result.StageName + "' doesn't belong to this App.");
                }
            }

            // If the isintegration key is present, items are saved only when it is true, and true
            // is then passed as the fifth argument. If the key is present but false, nothing is
            // saved and totals are not refreshed.
            if (requestObj.ContainsKey("isintegration"))
            {
                if (isIntegration)
                {
                    var response = await orderManager.SaveOrderItemsAsync(request, ordItems, isEste, orderId, true, isFirstOrderItem, applyOffer, applyBom);
                    if (response.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", response.Message); ;
                    }
                }
            }
            else
            {
                // Items are saved for a new entity, on the add-items path, for FOC orders, or when
                // the stage came from the stored order, and only when the list is non-empty. Every
                // other case only recalculates the order totals.
                if ((isnewEntity || inParameter is null || isFOCOrder || isLoggedInUser) && ordItems.Count > 0)
                {
                    var response = await orderManager.SaveOrderItemsAsync(request, ordItems, isEste, orderId, false, isFirstOrderItem, applyOffer, applyBom);
                    if (response.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", response.Message); ;
                    }

                }
                else
                {
                    var res = await orderManager.RefreshTotalsAsync(request, orderId, true);
                    if (res.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", res.Message);
                    }
                }

            }
            // Reloads the items as stored after the save, so the checks below see the order's real
            // item list.
            var orderItemResponse = await orderManager._GetOrderItemsAsync(selectRequest, orderId);

            if (orderItemResponse.Result is object)
            {
                // If a non-empty refsourceid_sourcename was sent, the stored items are serialized
                // back into requestObj and stageid is reset to 0. Because requestObj is part of
                // data, the caller receives these values in resp.Obj.
                if (requestObj.ContainsKey("refsourceid_sourcename"))
                {
                    var sourceDataId = Convert.ChangeType(requestObj["refsourceid_sourcename"].ToString(), Type.GetType("System.String"));
                    if (!string.IsNullOrEmpty(sourceDataId))
                    {
                        requestObj["OrderItems"] = System.Text.Json.JsonSerializer.Serialize(orderItemResponse.Result);
                        requestObj["stageid"] = 0;
                    }
                }

                // An order left with no items is moved back to the app's first stage for order
                // status 1, if such a stage exists.
                if (orderItemResponse.Result.Count == 0)
                {
                    int orderStatus = 1;
                    var ord = await orderManager.GetOrderAsync(selectRequest, orderId);

                    var orderStageManager = DependencyConfig.Resolve<IStageManager>();
                    var firststage = await orderStageManager.GetFirstStageAsync(selectRequest, installedAppId, orderStatus);

                    if (firststage.Result is object)
                    {
                        recordInfoBase.Add("StageId", firststage.Result.StageId);
                        recordInfoBase.Add("OrderStatusId", orderStatus);
                    }
                }
            }
            // For orders made from estimates, the installed app is switched by order type. Type 1
            // maps to the sales order app, and every other type maps to the purchase order app.
            if (ordItems.Count > 0 && ordItems[0].OrderFromEstimate)
            {
                long ordType = ordItems[0].OrderTypeId;
                string appName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                if (ordType == 1)
                {
                    appName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                }

                var appManager = DependencyConfig.Resolve<IAppManager>();
                var installedApp = await appManager.GetInstalledAppAsync(selectRequest, appName);
                recordInfoBase.Add("installedappid", installedApp.Result.InstalledAppId);
            }
            // Every collected header field is written in one update of the existing row, keyed by
            // orderId. This runs only when at least one field was collected.
            if (recordInfoBase.Count > 0)
            {
                var res = await _repository.SaveAsync(request, new EntityOptions() { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_orders", PkColumn = "orderid", IsExcludeFromAudit = false, Id = orderId }, recordInfoBase);
            }
            // Turns event logging back on now that the final update is done.
            if (isNew == true)
                request.DisableEventLog = false;

            // The response carries the request data, including any changes made to requestObj, and
            // the default key value, not orderId.
            FormActionResponse resp = new FormActionResponse();
            resp.Obj = data as ExpandoObject;
            resp.PkValue = defPkVal;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", resp);
        }

        /// <summary>
        /// Returns a new empty list on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        #endregion IFormActionProvider Members
    }
}
