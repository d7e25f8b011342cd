/*
 * Turns an estimate into a new sales or purchase order when the Confirm Order form action runs.
 * ExecuteAsync reads the estimate id and the expected delivery date from the form's request
 * object. It loads the estimate and its not-yet-confirmed items, and for lead estimates it takes
 * contact, address and salesperson details from an order transfer record. It then checks the
 * organization stage, picks the order app and number series, generates an order number and saves
 * the order header row straight into the orders table. Finally it writes the order fields, the new
 * order id and the item list as JSON back into the same request object and returns that object to
 * the form pipeline.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Estimates;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Orders;
using Galmelio.Transact.Orders.Managers;
using Unibase.Core;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.Transact.Estimates.ActionProviders
{
    /// <summary>
    /// Confirm Order Pre Action Provider
    /// </summary>
    public class ConfirmOrderPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Fixed metadata the form framework reads to identify and list this action; UniqueId ties
        /// it to the ConfirmOrder action key.
        /// </summary>
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Estimates.ConfirmOrderPreActionProvider"; } }
        public string FormActionName { get { return "Confirm Order"; } }
        public string Description { get { return "Confirm Order Action Provider"; } }
        public int ActionType { get { return 1; } }
        public UniqueKey UniqueId { get { return Actions.ConfirmOrder; } }
        /// <summary>
        /// Builds a new empty list on every read, so no app is named here and a caller changing the
        /// list does not affect later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }
        /// <summary>
        /// Each failed business check (lead order message, organization stage, missing app, series
        /// problems, number generation, header save) ends with an error response carrying code "1"
        /// and a message. Only the full path returns success with the updated form object.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic id = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docPatameterList = providerObject.DocParametersList;
            long pKValue = providerObject.DefaultPKValue;
            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
            Unibase.Platform.Data.SelectRequest selectRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            // csObj is the dictionary view of the same ExpandoObject, so every write through it
            // later also changes obj, which is what the response hands back.
            IDictionary<string, dynamic> csObj = obj;
            // The form object must carry refestimateid, because reading a key the ExpandoObject
            // lacks through its dictionary view throws KeyNotFoundException. The value goes
            // through text first, so a string or a number both convert.
            long estimateId = Convert.ToInt64(Convert.ToString(csObj["refestimateid"]));
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
            IOrganizationManager _orgManager = DependencyConfig.Resolve<IOrganizationManager>();
            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            // The date entered on the form becomes the order's expected delivery date, while the
            // order date itself is taken from the estimate date further down.
            DateTime orderdate = Convert.ToDateTime(Convert.ToString(csObj["expecteddeliverydate"]));
            ISeriesManager _transactSeriesManager = DependencyConfig.Resolve<ISeriesManager>();
            SelectResponse<Estimate> estimateResponse = await _estimateManager.GetEstimateAsync(selectRequest, estimateId);
            // The filter is added to the shared selectRequest. The item lookup therefore returns
            // only items not yet confirmed, and every later call that receives selectRequest
            // carries the same filter.
            selectRequest.Filter(Exp.Eq(EstimateItem.Property.IsEstConfirmed.ToString(), false));
            var estimateDetailsResponse = await _estimateManager.GetEstimateItembyIdAsync(selectRequest, estimateId);
            // Zero means no organization and skips the stage check below.
            long organizationId = estimateResponse.Result != null ? estimateResponse.Result.OrganizationId : 0;
            bool isLead = false;
            // Estimate type 7 with a lead set takes its organization from the lead rather than
            // from the estimate itself.
            if (estimateResponse.Result != null && estimateResponse.Result.EstimateTypeId == 7 && estimateResponse.Result.LeadId != 0)
            {
                isLead = true;
                var resLead = await _orgManager.GetOrganizationByLeadIdAsync(selectRequest, estimateResponse.Result.LeadId);
                // If no organization is linked to the lead, the estimate's own organization id is
                // kept.
                organizationId = resLead.Result != null ? resLead.Result.OrganizationId : organizationId;
                estimateResponse.Result.OrganizationId = organizationId;
                // Looks up an order transfer record for that organization. When one exists, any
                // non-empty message on it stops the action. Otherwise its contact, addresses,
                // salesperson and organization overwrite the estimate's values, so the new order
                // inherits them.
                var resOrderLead = await _orderManager.GetDetailsAsync(selectRequest, organizationId, 0, Galmelio.Transact.Orders.Enums.OrderType.OrderTransfer, false, 0, false);
                if (resOrderLead.Result != null)
                {
                    if (resOrderLead.Message != null && resOrderLead.Message != "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", resOrderLead.Message.ToString());
                    }
                    estimateResponse.Result.OrgContactId = resOrderLead.Result.OrgContactId;
                    estimateResponse.Result.BillingAddressId = resOrderLead.Result.BillingAddressId;
                    estimateResponse.Result.ShippingAddressId = resOrderLead.Result.ShippingAddressId;
                    estimateResponse.Result.SalesPersonId = resOrderLead.Result.SalesPersonId;
                    estimateResponse.Result.OrganizationId = resOrderLead.Result.OrganizationId;
                }
            }

            // The check uses the local organizationId, which in the lead case is the lead's
            // organization even if the transfer record put a different OrganizationId on the
            // estimate. An organization whose StatusId is not 1 blocks the order; a missing
            // organization record does not.
            if (organizationId != 0)
            {
                var resQOrg = await _contactManager.GetOrganizationAsync(selectRequest, organizationId);
                if (resQOrg.Result != null && (resQOrg.Result.StatusId != 1))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Change Organization Stage to Confirmed..");
                }

            }

            // Options for inserting a new row with an identity key into the orders table: the
            // database assigns orderid, and Id 0 refers to no existing row.
            var inputs = new EntityOptions()
            {
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliotransact_orders",
                PkColumn = "orderid",
                IsExcludeFromAudit = false, //setting to false, because this is not a user action. This is internal action.
                Id = 0
            };

            // Estimate types 8 and 13 become purchase orders (type 2); any other type, including
            // 7, becomes a sales order (type 1). From here on the estimate is read without a null
            // check, so it must have been found.
            int orderTypeId = 1;
            if (estimateResponse.Result.EstimateTypeId == 8 || estimateResponse.Result.EstimateTypeId == 13)
                orderTypeId = 2;
            string appName = "";
            string orderType = "";

            if (orderTypeId == 2)
            {
                appName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                orderType = "Purchase Order";
            }
            else
            {
                appName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                orderType = "Sales Order";
            }
            // The order app must be installed, because its InstalledAppId keys the series settings
            // lookup, the first stage lookup and the saved order.
            SelectResponse<InstalledApp> resInstalledApp = await _appManager.GetInstalledAppAsync(selectRequest, appName);
            if (resInstalledApp.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", orderType + " Does Not Exist");
            }
            long lobId = estimateResponse.Result.LobId;
            long branchId = estimateResponse.Result.BranchId;
            long installedAppId = resInstalledApp.Result.InstalledAppId;

            // Series settings configured for the estimate's line of business, branch and app take
            // priority. Only when there are none is the first active series of the app used. For
            // example, if the first setting has any status other than 1, the action stops with the
            // deactivated message instead of falling back.
            long seriesId = 0;
            var resEstimatesListSS = await _ruleManager.GetSeriesSettingsAsync(selectRequest, lobId, branchId, installedAppId);
            if (resEstimatesListSS.Result.Count > 0)
            {
                if (resEstimatesListSS.Result.Count > 0)
                {
                    if (resEstimatesListSS.Result[0].SeriesStatusId == 1)
                    {
                        seriesId = resEstimatesListSS.Result[0].SeriesId;
                        estimateResponse.Result.SeriesId = seriesId;
                        estimateResponse.Result.SeriesName = resEstimatesListSS.Result[0].SeriesName;
                        // When the settings decide the series, the settings list is kept and the
                        // series list is set empty; the fallback branch does the reverse.
                        estimateResponse.Result.SeriesSettings = resEstimatesListSS.Result;
                        estimateResponse.Result.SeriesList = new List<Unibase.Platform.Series.Infos.Series>();

                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Configured Series ('"+ resEstimatesListSS.Result[0].SeriesName+ "') is De-Activated. Please Activate/Re-Configure the Series to Continue.");
                    }
                }
            }
            else
            {
                // Falls back to the first active series the series manager returns for the order
                // app.
                var resEstimatesList = await _transactSeriesManager.GetActiveSeriesListAsync(selectRequest, 0, installedAppId);
                if (resEstimatesList.Result != null && resEstimatesList.Result.Count > 0)
                {

                    seriesId = resEstimatesList.Result[0].SeriesId;
                    estimateResponse.Result.SeriesId = seriesId;
                    estimateResponse.Result.SeriesName = resEstimatesList.Result[0].SeriesName;
                    estimateResponse.Result.SeriesSettings = new List<Galmelio.Transact.Automation.Infos.SeriesSetting>();
                    estimateResponse.Result.SeriesList = resEstimatesList.Result;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "No Series Found");
                }


            }

            // Either branch above can still leave seriesId at 0 if the chosen entry itself carries
            // a zero id, and this guard catches that case.
            if (seriesId == 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Configure Series for " + orderType);
            }


            // Status 3 is both the status stored on the order and the status passed when looking
            // up the app's first stage.
            int orderStatusId = 3;
            
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            // A missing stage does not stop the action. In that case stageid and orderstatusid are
            // left out of the saved row, while only stageid is left out of the form object.
            SelectResponse<Unibase.Platform.Apps.Infos.Stage> resStages = await _stageManager.GetFirstStageAsync(selectRequest, resInstalledApp.Result.InstalledAppId, orderStatusId);
            //Genrate Series
            Unibase.Platform.Series.Requests.GenerateSeries seriesRequest = new Unibase.Platform.Series.Requests.GenerateSeries()
            {
                SeriesId = seriesId,
                TransactionDate = DateTime.Now,
                TableName = "galmeliotransact_orders",
                SeriesColumnName = "orderno"
            };



            // The number is generated for the orderno column of the orders table, dated with the
            // current time. This call takes the raw ActionRequest rather than the filtered
            // selectRequest.
            ActionResponse<GeneratedSeries> seriesResponse = await _seriesManager.GenerateSeriesCodeAsync(request, seriesRequest);

            if (seriesResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", seriesResponse.Message.ToString());
                
            }
            string orderNo = seriesResponse.Result.SeriesCode;
            
            // These keys are table column names in galmeliotransact_orders. The form object filled
            // below uses some different keys (for example description_Orders and terms_orders), so
            // the two lists are not interchangeable.
            dynamic csExpnd = new Dictionary<string, object>();
            if (resStages.Result != null)
            {
                csExpnd["stageid"] = resStages.Result.StageId;
                csExpnd["orderstatusid"] = orderStatusId;
            }
            csExpnd["orderno"] = orderNo;
            csExpnd["seriesid"] = seriesId;
            csExpnd["description"] = estimateResponse.Result.Description;
            csExpnd["refno"] = estimateResponse.Result.EstimateNo;
            csExpnd["orderdate"] = estimateResponse.Result.EstimateDate;
            csExpnd["ordertypeid"] = orderTypeId;
            csExpnd["duedate"] = estimateResponse.Result.DueDate;
            csExpnd["orgcontactid"] = estimateResponse.Result.OrgContactId;
            csExpnd["billingaddressid"] = estimateResponse.Result.BillingAddressId;
            csExpnd["shipfromaddressid"] = estimateResponse.Result.ShipFromAddressId;
            csExpnd["shippingaddressid"] = estimateResponse.Result.ShippingAddressId;
            // billfromaddressid is filled from the estimate's branch id, and the form object below
            // does the same.
            csExpnd["billfromaddressid"] = estimateResponse.Result.BranchId;
            csExpnd["currencyid"] = estimateResponse.Result.CurrencyId;
            csExpnd["conversionrate"] = estimateResponse.Result.ConversionRate;
            csExpnd["operatortype"] = estimateResponse.Result.OperatorType;
            csExpnd["branchid"] = estimateResponse.Result.BranchId;
            csExpnd["salespersonid"] = estimateResponse.Result.SalesPersonId;
            csExpnd["totalamount"] = estimateResponse.Result.TotalAmount;
            csExpnd["lobid"] = estimateResponse.Result.LobId;
            csExpnd["refdate"] = estimateResponse.Result.RefDate;
            csExpnd["pricecodeid"] = estimateResponse.Result.PriceCodeId;
            csExpnd["invoicedate"] = estimateResponse.Result.InvoicedDate;
            csExpnd["discountamount"] = estimateResponse.Result.DiscountAmount;
            csExpnd["taxamount"] = estimateResponse.Result.TaxAmount;
            csExpnd["expecteddeliverydate"] = orderdate;
            csExpnd["paymenttermid"] = estimateResponse.Result.PaymentTermId;
            csExpnd["istaxinclusive"] = estimateResponse.Result.IsTaxInclusive;
            csExpnd["consultantid"] = estimateResponse.Result.ConsultantId;
            csExpnd["terms"] = estimateResponse.Result.Terms;
            csExpnd["organizationid"] = estimateResponse.Result.OrganizationId;
            csExpnd["companyid"] = estimateResponse.Result.CompanyId;
            csExpnd["installedappid"] = resInstalledApp.Result.InstalledAppId;
            csExpnd["refestimateid"] = estimateId;
            // __Id 0 and __IsNewEntity true mark the row as an insert, matching the EntityOptions
            // above; statusid starts at 0.
            csExpnd["__Id"] = 0;
            csExpnd["__IsNewEntity"] = true;
            csExpnd["statusid"] = 0;
            csExpnd["refopportunityid"] = estimateResponse.Result.RefOpportunityId;

            // The header is saved through the base manager's shared repository rather than the
            // order manager. On success, its result exposes the new key under _Id, which both the
            // items and the form object use.
            var saveResponse = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, inputs, csExpnd);
            if (saveResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", Convert.ToString(saveResponse.Message));
            }

            List<Galmelio.Transact.Orders.Requests.OrderItem> orderItemList = new List<Galmelio.Transact.Orders.Requests.OrderItem>();
            // Only the unconfirmed items from the filtered lookup are copied. An empty list still
            // gives an order header with no items, serialized as an empty JSON array.
            foreach (var records in estimateDetailsResponse.Result)
            {
                // Each item is reloaded by its id, one call per item, to get the full item record
                // before its fields are mapped.
                var resestimateItemById = await _estimateManager.GetEstimateItemAsync(selectRequest, records.EstimateItemId);
                var orderItem = resestimateItemById.Result;
                // Items are not saved here; they are only serialized into the form object. Each
                // one points at the new order through OrderId, carries the estimate number as
                // RefNo and has OrderFromEstimate set to true.
                Galmelio.Transact.Orders.Requests.OrderItem newItem = new Galmelio.Transact.Orders.Requests.OrderItem()
                {
                    OrderItemId = 0,
                    OrderId = saveResponse.Result["_Id"],
                    ItemId = orderItem.ItemId,
                    Description = orderItem.Description,
                    OrderItemStatusId = orderItem.EstimateItemStatusId,
                    Quantity = orderItem.Quantity,
                    ConversionQuantity = orderItem.ConversionQuantity,
                    AlternateUnitId = orderItem.AlternateUnitId,
                    CategoryName = orderItem.CategoryName,
                    UnitPrice = orderItem.UnitPrice,
                    DiscountPercent = orderItem.DiscountPercent,
                    DiscountValue = orderItem.DiscountValue,
                    RefNo = estimateResponse.Result.EstimateNo,
                    TaxGroupId = orderItem.TaxGroupId,
                    TaxTotal = orderItem.TaxTotal,
                    RowTotal = orderItem.RowTotal,
                    ExciseAmount = orderItem.ExciseAmount,
                    IsEstConfirmed = orderItem.IsEstConfirmed,
                    ParentId = orderItem.ParentId,
                    ExpectedPrice = orderItem.ExpectedPrice,
                    DeliveryDays = orderItem.DeliveryDays,
                    PriceListId = orderItem.PriceListId,
                    InvoicedQty = orderItem.InvoicedQty,
                    DcQty = orderItem.DcQty,
                    HideOnInvoice = orderItem.HideOnInvoice,
                    ExchangeDC=orderItem.ExchangeDC,
                    DiscountGroupId = orderItem.DiscountGroupId,
                    DiscountGroupName = orderItem.DiscountGroupName,
                    RowDiscount = orderItem.RowDiscount,
                    Packs = (decimal)orderItem.Packs,
                    Pieces = (decimal)orderItem.Pieces,
                    OptOutAmount = orderItem.OptOutAmount,
                    RowOptOut = orderItem.RowOptOut,
                    SKU = orderItem.SKU,
                    OrderTypeId = orderTypeId,
                    OrderFromEstimate = true

                };
                orderItemList.Add(newItem);

            }
            // System.Text.Json writes the item list with its property names as they are, and the
            // resulting string goes under the OrderItems key.
            var itemsJson = System.Text.Json.JsonSerializer.Serialize(orderItemList);
            ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>> orderResponse = new ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>();
            // These writes mirror the saved header into the form object, using the form's own keys
            // where they differ from column names (description_Orders, refno_orders,
            // expecteddeliverydate_orders, paymenttermid_orders, terms_orders). refstatusid gets
            // the same status 3 as orderstatusid.
            csObj["orderno"] = orderNo;
            csObj["seriesid"] = seriesId;
            csObj["description_Orders"] = estimateResponse.Result.Description;
            csObj["refno_orders"] = estimateResponse.Result.EstimateNo;
            csObj["orderdate"] = estimateResponse.Result.EstimateDate;
            csObj["ordertypeid"] = orderTypeId;
            csObj["duedate"] = estimateResponse.Result.DueDate;
            csObj["orgcontactid"] = estimateResponse.Result.OrgContactId;
            csObj["billingaddressid"] = estimateResponse.Result.BillingAddressId;
            csObj["orderstatusid"] = orderStatusId;
            csObj["refstatusid"] = orderStatusId;
            csObj["salespersonid"] = estimateResponse.Result.SalesPersonId;
            csObj["totalamount"] = estimateResponse.Result.TotalAmount;
            csObj["shippingaddressid"] = estimateResponse.Result.ShippingAddressId;
            csObj["branchid"] = estimateResponse.Result.BranchId;
            csObj["lobid"] = estimateResponse.Result.LobId;
            csObj["refdate"] = estimateResponse.Result.RefDate;
            csObj["pricecodeid"] = estimateResponse.Result.PriceCodeId;
            csObj["invoicedate"] = estimateResponse.Result.InvoicedDate;
            csObj["discountamount"] = estimateResponse.Result.DiscountAmount;
            csObj["taxamount"] = estimateResponse.Result.TaxAmount;
            csObj["expecteddeliverydate_orders"] = orderdate;
            csObj["paymenttermid_orders"] = estimateResponse.Result.PaymentTermId;
            csObj["istaxinclusive"] = estimateResponse.Result.IsTaxInclusive;
            csObj["consultantid"] = estimateResponse.Result.ConsultantId;
            if (resStages.Result != null)
            {
                csObj["stageid"] = resStages.Result.StageId;
            }
            csObj["terms_orders"] = estimateResponse.Result.Terms;
            csObj["shipfromaddressid"] = estimateResponse.Result.ShipFromAddressId;
            csObj["organizationid"] = estimateResponse.Result.OrganizationId;
            csObj["companyid"] = estimateResponse.Result.CompanyId;
            csObj["installedappid"] = resInstalledApp.Result.InstalledAppId;
            csObj["refestimateid"] = estimateId;
            // orderid carries the key returned by the header save, read from the same _Id entry
            // the items use.
            csObj["orderid"] = saveResponse.Result["_Id"];
            // advanceorderdate gets the estimate date, the same value as orderdate.
            csObj["advanceorderdate"] = estimateResponse.Result.EstimateDate;
            csObj["OrderItems"] = itemsJson;
            csObj["billfromaddressid"] = estimateResponse.Result.BranchId;
            csObj["conversionrate"] = estimateResponse.Result.ConversionRate;
            csObj["currencyid"] = estimateResponse.Result.CurrencyId;
            csObj["operatortype"] = estimateResponse.Result.OperatorType;
            if (orderResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", orderResponse.Message.ToString());
            }
            if (orderResponse.Status == ResponseStatus.Success)
            {
                pKValue = Convert.ToInt64(Convert.ToString(csObj["orderid"]));
            }

            // Obj is the request object itself, now holding the order fields. PkValue is the
            // provider's default key unless the block above replaced it with the new order id.
            FormActionResponse resObj = new FormActionResponse();
            resObj.Obj = obj as ExpandoObject;
            resObj.PkValue = pKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", resObj);
        }
    }
}
