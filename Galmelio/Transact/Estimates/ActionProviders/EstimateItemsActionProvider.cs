/*
 * Runs as a form action that saves an estimate's line items, refreshes its totals and writes
 * header fields back to the estimate row. ExecuteAsync reads the posted request object and its
 * document parameters. When an estimates document parameter is present, the ids come from it;
 * otherwise the "AddEstimateItems" JSON is parsed and the estimate and its stored items are
 * loaded, to spot a changed rounding residue or item count. After the items are saved or the
 * totals refreshed, the items are reloaded to choose a stage and sum amounts. All header changes
 * gather in one dictionary that is saved in a single repository call, and the posted record object
 * is returned as it came in.
 */
using Galmelio.Transact.Estimates.Enums;
using Galmelio.Transact.Orders.Enums;
using Unibase.Core.Helpers;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Estimates.Requests;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Helpers;
using Unibase.Data;
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Templates.Managers;
using Galmelio.Transact.Estimates.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Estimates.ActionProviders
{

    /// <summary>
    /// This is to handle custom action.
    /// </summary>
    public class EstimateItemsActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get => "Galmelio.Transact.Providers.ActionProviders.Estimates.EstimateItemsActionProvider"; }
        /// <summary>
        /// FormAction Name
        /// </summary>
        public string FormActionName { get => " EstimateItems"; }

        /// <summary>
        /// FormAction Description
        /// </summary>
        public string Description { get => "EstimateItems ActionProvider"; }

        /// <summary>
        /// FormAction Type
        /// </summary>
        public int ActionType { get => 2; }

        /// <summary>
        /// FormAction UniqueKey
        /// </summary>
        public Unibase.Platform.Keys.UniqueKey UniqueId { get => Actions.EstimateItems; }

        /// <summary>
        /// FormAction AppliedApps
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps { get => new List<Unibase.Platform.Keys.UniqueKey>(); }

        /// <summary>
        /// Executes this custom action.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="providerObject">The provider object.</param>
        /// <returns>System.Threading.Tasks.Task&lt;ActionResponse&gt;.</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object idValue = providerObject.IdValue;
            ExpandoObject recordObj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultpkvalue = providerObject.DefaultPKValue;
            // The database context is used only for the raw query on the order types table below.
            var context = DependencyConfig.Resolve<IDbContext>();
            // Built from the incoming request and used for every read call and for rounding, while
            // saves take the original request.
            var dataRequest = SelectRequest.FromRequest(request);

            // Viewing the ExpandoObject as a dictionary allows lookup by key; a missing
            // "RequestObj" or "DocParameters" key makes the indexer throw KeyNotFoundException.
            IDictionary<string, dynamic> recordObject = recordObj;
            ExpandoObject reqObj = recordObject["RequestObj"];
            List<DocParameter> doc = recordObject["DocParameters"];
            IDictionary<string, dynamic> requestObj = reqObj;

            // Whether this document parameter exists picks the main path: present means the
            // estimate header is posted with the form, null means items are being added to an
            // existing estimate on their own.
            DocParameter estimateObject = doc.Find(x => x.DocType == "galmeliotransact_estimates");

            bool isNewEntity = false;

            var dataValue = "";

            long estimateId = 0;
            long estimateTypeId = 0;
            long billingAddressId = 0;
            long shippingAddressId = 0;
            long shipFromAddressId = 0;
            long branchId = 0;
            long installedappId = 0;
            long lobId = 0;
            long stageId = 0;
            List<Galmelio.Transact.Estimates.Requests.EstimateItem> _estimateItemList = new List<Galmelio.Transact.Estimates.Requests.EstimateItem>();

            // Collects column values for the estimate row (templateid, StageId and the amounts);
            // it is saved only if at least one entry was added.
            dynamic estimateItemsObject = new Dictionary<string, object>();

            // Set only on the standalone path, when the stored and submitted first item leave
            // different rounding residues.
            bool isLines = false;

            // Number of stored items before the save; it stays 0 on the form path, so the count
            // comparison further down can only fire on the standalone path.
            int _count = 0;

            var _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
            var _stageManager = DependencyConfig.Resolve<IStageManager>();

            bool isfocorder = false;

            if (requestObj.ContainsKey("isfocorder"))
            {
                isfocorder = requestObj["isfocorder"];
            }

            if (estimateObject != null)
            {
                // A missing "__IsNewEntity" key throws, and a non-boolean value fails the cast.
                isNewEntity = (bool)((IDictionary<string, object>)estimateObject.Parameters)["__IsNewEntity"];

                // "EstimateItems" is optional; without it the list stays empty, so the items save
                // is skipped and only the totals are refreshed.
                if (requestObj.ContainsKey("EstimateItems"))
                {
                    dataValue = Convert.ToString(requestObj["EstimateItems"]);

                    _estimateItemList = JsonConvert.DeserializeObject<List<Galmelio.Transact.Estimates.Requests.EstimateItem>>(dataValue);
                }

                // Convert.ToInt64 turns a null value into 0, but a missing key throws.
                estimateId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["estimateid"]);
                estimateTypeId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["estimatetypeid"]);
                billingAddressId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["billingaddressid"]);
                shippingAddressId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["shippingaddressid"]);
                shipFromAddressId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["shipfromaddressid"]);
                branchId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["branchid"]);
                installedappId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["installedappid"]);
                lobId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["lobid"]);

                lobId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["lobid"]);

                stageId = Convert.ToInt64(((IDictionary<string, object>)estimateObject.Parameters)["stageid"]);
            }
            else
            {
                // On this path "AddEstimateItems" is required and must hold at least one item,
                // since index 0 is read; an empty array throws ArgumentOutOfRangeException.
                dataValue = Convert.ToString(requestObj["AddEstimateItems"]);

                _estimateItemList = JsonConvert.DeserializeObject<List<Galmelio.Transact.Estimates.Requests.EstimateItem>>(dataValue);

                // The first submitted item stands for the whole batch: its estimate id and item id
                // drive the lookups below.
                estimateId = _estimateItemList[0].EstimateId;

                var estimateItem = _estimateItemList[0].EstimateItemId;

                // The header, the stored copy of the first item and all stored items are read
                // before anything is saved, so they reflect the state before this request.
                var estimate = await _estimateManager.GetEstimateAsync(dataRequest, estimateId);

                var estimateResult = estimate;

                estimate = null;

                var getestimateItem = await _estimateManager.GetEstimateItemAsync(dataRequest, estimateItem);

                var estimateItemResult = getestimateItem;

                getestimateItem = null;

                var getestimateItembyId = await _estimateManager.GetEstimateItembyIdAsync(dataRequest, estimateId);

                var estimateItemResults = getestimateItembyId;

                getestimateItembyId = null;

                // Assumes the item list result is not null; this count is compared after the save
                // to detect added or removed items.
                _count = estimateItemResults.Result.Count;


                if (estimateResult.Result != null)
                {

                    // Address and branch ids are only copied when the estimate is found; otherwise
                    // they stay 0.
                    estimateTypeId = estimateResult.Result.EstimateTypeId;
                    billingAddressId = estimateResult.Result.BillingAddressId;
                    shippingAddressId = estimateResult.Result.ShippingAddressId;
                    shipFromAddressId = estimateResult.Result.ShipFromAddressId;
                    branchId = estimateResult.Result.BranchId;

                    if (estimateItemResult.Result != null)
                    {
                        // Expected total for the stored item, e.g. quantity 2, unit price 50,
                        // discount 10 percent, discount value 1, RowOptOut 0 gives 2*50*10/100 +
                        // 1*2 + 0 = 12.
                        var estimateItemTotal = (estimateItemResult.Result.Quantity * estimateItemResult.Result.UnitPrice * estimateItemResult.Result.DiscountPercent / 100 + estimateItemResult.Result.DiscountValue * estimateItemResult.Result.Quantity + estimateItemResult.Result.RowOptOut);

                        var _estimateItemTotal = (_estimateItemList[0].Quantity * _estimateItemList[0].UnitPrice * _estimateItemList[0].DiscountPercent / 100 + _estimateItemList[0].DiscountValue * _estimateItemList[0].Quantity + _estimateItemList[0].RowOptOut);

                        // The residue is the stored RowTotal minus that figure, rounded away from
                        // zero; a RowTotal of 88 with the figure above leaves 76. The next line
                        // does the same for the submitted first item.
                        var roundtotal = RoundHelper.AwayFromZero(dataRequest, Convert.ToDecimal(estimateItemResult.Result.RowTotal - estimateItemTotal));

                        var _roundtotal = RoundHelper.AwayFromZero(dataRequest, Convert.ToDecimal(_estimateItemList[0].RowTotal - _estimateItemTotal));

                        // A differing residue marks the lines as changed, which later sends the
                        // estimate to the stage reset branch.
                        if (roundtotal != _roundtotal)
                        {
                            isLines = true;
                        }
                    }
                }

                estimateResult = null;
                estimateItemResult = null;
                estimateItemResults = null;
            }

            // Only reachable on the form path, since isNewEntity is set only when the estimates
            // document parameter exists.
            if (isNewEntity)
            {
                    List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                    // Reads every order type row; seeding happens only when the table is fully
                    // empty and never tops up a partial table.
                    var orderTypeQuery = new Unibase.Data.Sql.Select().AllColumns().From("galmeliotransact_ordertypes").ToString();
                    var orderType = await context.GetTableAsync(GetConnectionAsync(request), orderTypeQuery, InstructionType.Text, parameters);
                    var orderTypearr = Unibase.Core.Helpers.JsonHelper.ToJson(orderType);

                    if (orderTypearr.Count == 0)
                    {
                        // Eleven names seeded in this order; each row's ordertypeid and __Id are
                        // its position plus one, so Sales gets 1 and Calibration gets 11.
                        var orderTypes = new[] { OrderType.Sales.ToString(),OrderType.Purchase.ToString(),OrderType.DeliveryChallan.ToString(),
                    OrderType.CreditNote.ToString(),OrderType.DebitNote.ToString(),OrderType.Reversal.ToString(),OrderType.CreditNoteOutgoing.ToString(),
                    OrderType.DebitNoteIncoming.ToString(),OrderType.Transfer.ToString(),OrderType.Consolidation.ToString(),OrderType.Calibration.ToString()};

                        for (int i = 0; i < orderTypes.Length; i++)
                        {
                            // IsIdentity is false and each row supplies its own ordertypeid.
                            EntityOptions entityOptions = new EntityOptions
                            {
                                IsIdentity = false,
                                IsNewEntity = true,
                                TableName = "galmeliotransact_ordertypes",
                                PkColumn = "ordertypeid",
                                IsExcludeFromAudit = false,
                                Id = 0,
                            };

                            dynamic rObj = new Dictionary<string, object>();
                            rObj.Add("ordertypeid", i + 1);
                            rObj.Add("ordertypename", orderTypes[i]);
                            rObj.Add("__Id", i + 1);
                            rObj.Add("__IsNewEntity", true);
                            rObj.Add("statusid", 0);
                            var result = await _repository.SaveAsync(request, entityOptions, rObj);

                            entityOptions = null;
                            rObj = null;
                            result = null;
                        }

                        orderTypes = null;
                    }
                    if (requestObj.ContainsKey("orgcontactid"))
                    {
                        dynamic orgcontactId = Convert.ToInt64(requestObj["orgcontactid"]);
                        orgcontactId = null;
                    }

                    var _TemplateManager = DependencyConfig.Resolve<ITemplateManager>();
                    // Template setting is looked up by line of business, branch and installed app;
                    // when none is found, templateid is written as 0.
                    var templatesettings = await _TemplateManager.GetTemplateSettingAsync(dataRequest,lobId , branchId, installedappId);

                    long templateId = 0;
                    if (templatesettings.Result != null)
                    {
                        templateId = templatesettings.Result.TemplateId;
                    }
                    estimateItemsObject.Add("templateid", templateId);

                    parameters = null;
                    orderTypeQuery = null;
                    orderType = null;
                    orderTypearr = null;
                    _TemplateManager = null;
                    templatesettings = null;
            }

            // Items are saved for a new estimate or a standalone add, as long as the list is not
            // empty. An error returns at once, so header values gathered so far, such as
            // templateid, are not saved.
            if ((isNewEntity || estimateObject == null) && _estimateItemList.Count > 0)
            {

                var dataresults = await _estimateManager.SaveEstimateItemsAsync(request, _estimateItemList, true, estimateId);
                if (dataresults.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", dataresults.Message);
                }

                dataresults = null;

            }
            else
            {

                // For an existing estimate posted through the form, or when no items were
                // submitted, only the totals are recomputed.
                var result = await _estimateManager.RefreshTotalsAsync(request, estimateId, true);
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                }

                result = null;

            }

            // The items are reloaded after the save; this list drives the stage choice and the
            // summed amounts.
            var resultd = await _estimateManager._GetEstimateItemAsync(dataRequest, estimateId);

            if (resultd.Result != null)
            {
                // When the estimate has no items left, its stage is set to the first stage of its
                // installed app, found with the second argument 1.
                if (resultd.Result.Count == 0)
                {

                    var stageduplicate = 1;

                    var resultrefstatusC = await _estimateManager.GetEstimateAsync(dataRequest, estimateId);

                    var estimateresultC = resultrefstatusC;

                    resultrefstatusC = null;

                    // Assumes the estimate exists; a null Result here throws
                    // NullReferenceException.
                    var resultstagec = await _stageManager.GetFirstStageAsync(dataRequest, estimateresultC.Result.InstalledAppId, stageduplicate);

                    var stageresultc = resultstagec;
                    resultstagec = null;

                    if (stageresultc.Result != null)
                    {
                        estimateItemsObject.Add("StageId", stageresultc.Result.StageId);
                    }

                    estimateresultC = null;
                    stageresultc = null;

                }
                else if ((resultd.Result.Count > 0 && estimateObject == null && isLines) || (_count != 0 && _count != resultd.Result.Count))
                {

                    // Reached on a standalone add whose first item's residue changed, or when the
                    // item count differs from before the save, e.g. 3 stored items that became 4.
                    var resultrefstatus = await _estimateManager.GetEstimateAsync(dataRequest, estimateId);

                    var estimateresult = resultrefstatus;

                    resultrefstatus = null;

                    var resultstage = await _stageManager.GetStageAsync(dataRequest, estimateresult.Result.StageId);

                    var stageresult = resultstage;
                    resultstage = null;

                    // The stage is reset through GetFirstStageAsync with 2 only when RefStatusId
                    // is neither 1 nor 2.
                    if (estimateresult.Result.RefStatusId != 1 && estimateresult.Result.RefStatusId != 2)
                    {

                        var stageduplicate = 2;

                        var resultstagec = await _stageManager.GetFirstStageAsync(dataRequest, estimateresult.Result.InstalledAppId, stageduplicate);

                        var stageresultc = resultstagec;
                        resultstagec = null;

                        if (stageresultc.Result != null)
                        {
                            // Add is safe here because the three branches are exclusive, so
                            // StageId is added at most once before the draft block.
                            estimateItemsObject.Add("StageId", stageresultc.Result.StageId);
                        }

                        stageresultc = null;
                    }


                    estimateresult = null;
                    stageresult = null;
                }
                else
                {
                    // When neither stage case applies, the totals are refreshed, and an error ends
                    // the action before the header save.
                    var results5 = await _estimateManager.RefreshTotalsAsync(request, estimateId, true);

                    if (results5.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", results5.Message);
                    }

                    results5 = null;
                }

                if (estimateObject == null)
                {
                    // Only standalone adds write the amounts, summed over the reloaded items: two
                    // rows with RowTotal 100 and 50 give totalamount 150. Despite its name,
                    // taxtotal accumulates RowTotal.
                    decimal taxtotaltotal = 0;
                    decimal taxtotal = 0;
                    decimal discount = 0;
                    for (int i = 0; i < resultd.Result.Count; i++)
                    {
                        taxtotaltotal = taxtotaltotal + resultd.Result[i].TaxTotal;
                        taxtotal = taxtotal + resultd.Result[i].RowTotal;
                        discount = discount + resultd.Result[i].RowDiscount;
                    }
                    estimateItemsObject.Add("taxamount", taxtotaltotal);
                    estimateItemsObject.Add("totalamount", taxtotal);
                    estimateItemsObject.Add("discountamount", discount);
                }
            }

            if (_estimateItemList.Count > 0)
            {
                // The first item's IsDraft flag decides for the whole batch.
                var isdraft = _estimateItemList[0].IsDraft;
                if (isdraft)
                {
                    var stageduplicate = 1;

                    var resultrefstatusD = await _estimateManager.GetEstimateAsync(dataRequest, estimateId);

                    var estimateresultD = resultrefstatusD;

                    resultrefstatusD = null;

                    var resultstageD = await _stageManager.GetFirstStageAsync(dataRequest, estimateresultD.Result.InstalledAppId, stageduplicate);

                    var stageresultD = resultstageD;
                    resultstageD = null;


                    if (stageresultD.Result != null)
                    {
                        // The indexer is used rather than Add so that a StageId already set above
                        // is overwritten; Add with an existing key would throw ArgumentException.
                        estimateItemsObject["StageId"] = stageresultD.Result.StageId;
                    }

                    estimateresultD = null;
                    stageresultD = null;
                }

            }

            // Nothing is written when no header value was collected, e.g. an existing estimate
            // posted through the form with no stage change and no draft item.
            if (estimateItemsObject.Count > 0)
            {
                // Updates the existing estimate row keyed by estimateId with only the collected
                // columns.
                var _estimate = new Unibase.Platform.Data.EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_estimates", PkColumn = "estimateid", IsExcludeFromAudit = false, Id = estimateId };

                await _repository.SaveAsync(request, _estimate, estimateItemsObject);
            }



            var response = new FormActionResponse();
            // The response returns the posted record object and the provider's default primary
            // key, not estimateId.
            response.Obj = recordObj as ExpandoObject;
            response.PkValue = defaultpkvalue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);



        }
    }
}
