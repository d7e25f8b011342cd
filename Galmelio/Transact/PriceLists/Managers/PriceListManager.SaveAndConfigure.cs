/*
 * Saves price lists together with their price values and customer prices in one transaction, runs
 * rule reconfiguration through the reminder manager, and serves MRP lookups, MRP autocomplete and
 * MRP allocation for price lists. SavePriceListAsync creates or loads the list, saves it, then
 * saves each price value and customer price against it. It refreshes the item's prices after each
 * row is saved, commits only a transaction it began itself, and reloads the saved list for the
 * response. Configure_RulesAsync hands ConfigureAsync to the reminder manager as a task.
 * ConfigureAsync runs the action provider whose controller class matches the rule's form.
 */
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using System.Dynamic;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Linq;

using MRP = Galmelio.Transact.PriceLists.Infos.MRP;
using CustomPrice = Galmelio.Transact.PriceLists.Requests.CustomPrice;
namespace Galmelio.Transact.PriceLists.Managers
{
    #region PriceList

    internal partial class PriceListManager
    {
        /// <summary>
        /// A PriceListId of 0 builds a new list; any other value loads and overwrites the stored
        /// one. The response carries the list as reloaded after commit, not the request object.
        /// </summary>
        public async Task<ActionResponse<Infos.PriceList>> SavePriceListAsync(ActionRequest request, Requests.PriceList obj)
        {
            // Commits further down run only when StartedLocal is true, so a caller that opened the
            // transaction keeps control of commit and rollback.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                string code = "";

                // Reads go through a select request built on the same transaction, so they can see
                // rows written earlier in this save.
                SelectRequest rrequest = new SelectRequest(request.Transaction);
                rrequest.Identity = request.Identity;

                PriceListEntity entity;

                if (obj.PriceListId == 0)
                {
                    entity = new PriceListEntity();
                    entity.__IsNewEntity = true;
                    entity.__Id = 0;
                    // A code is generated only for new lists that name a series. If the series
                    // lookup returns nothing, SeriesId is still stored and Code is set to the
                    // empty initial value.
                    if (obj.SeriesId != 0)
                    {
                        var seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
                        var seriesInfo = await seriesManager.GetSeriesAsync(rrequest, obj.SeriesId);
                        if (seriesInfo.Result != null)
                        {
                            // The code is generated for the Code column of the price list table,
                            // using the current time as the transaction date.
                            var _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries
                            {
                                SeriesId = seriesInfo.Result.SeriesId,
                                TransactionDate = DateTime.Now,
                                TableName = "GalmelioTransact_PriceLists",
                                SeriesColumnName = "Code"
                            };
                            var seriesCode = await seriesManager.GenerateSeriesCodeAsync(request, _generateReq);
                            code = seriesCode.Result.SeriesCode;
                        }
                        entity.SeriesId = obj.SeriesId;
                        entity.Code = code;
                    }
                }
                else
                {
                    // The loaded id is written back to obj.PriceListId, so the later checks on
                    // that field treat this path as an update.
                    entity = await _repository.GetAsync<PriceListEntity>(rrequest, obj.PriceListId);
                    obj.PriceListId = entity.__Id;
                }

                entity.PriceListName = obj.PriceListName;

                entity.PriceListDate = obj.PriceListDate;
                entity.LobId = obj.LobId;
                entity.AveragePrice = obj.AveragePrice;

                // InstalledAppId is taken from the request only for new lists, so an update keeps
                // the stored value.
                if (obj.PriceListId == 0)
                {
                    entity.InstalledAppId = obj.InstalledAppId;
                }

                if (obj.Description == null)
                {
                    obj.Description = " ";
                }

                IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();

                // The list is saved before its child rows so that the rows can carry its id in
                // PriceListId.
                var result = await _repository.SaveAsync<PriceListEntity>(request, entity);

                if (obj.valuelist != null)
                {

                    // Each price value with id 0 is inserted and any other is loaded and updated;
                    // in both cases every listed field is overwritten from the request.
                    foreach (Requests.PriceValue pricevalue in obj.valuelist)
                    {
                        PriceValueEntity pricevalentity;

                        if (pricevalue.PriceValueId == 0)
                        {
                            pricevalentity = new PriceValueEntity();
                            pricevalentity.__IsNewEntity = true;
                        }
                        else
                        {
                            pricevalentity = await _repository.GetAsync<PriceValueEntity>(rrequest, pricevalue.PriceValueId);
                            pricevalentity.__IsNewEntity = false;
                        }

                        pricevalentity.PriceListId = entity.__Id;
                        pricevalentity.ListPrice = pricevalue.ListPrice;
                        pricevalentity.PurchasePrice = pricevalue.PurchasePrice;
                        pricevalentity.ItemId = pricevalue.ItemId;
                        pricevalentity.Mrp = pricevalue.Mrp;
                        pricevalentity.PriceStatusId = pricevalue.PriceStatusId;
                        pricevalentity.Excise = pricevalue.Excise;
                        pricevalentity.ExcisePercent = pricevalue.ExcisePercent;
                        pricevalentity.MrpId = pricevalue.MrpId;


                        var pricevalentity1 = await _repository.SaveAsync<PriceValueEntity>(request, pricevalentity);

                        // Item prices are refreshed once per saved row, using the item and this
                        // list's id.
                        await _itemManager.RefreshListPriceAsync(request, pricevalentity.ItemId, pricevalentity.PriceListId);
                    }
                }
                // Customer prices follow the same rule as price values: id 0 inserts, any other id
                // loads the stored row first.
                if (obj.custpricelist != null)
                {
                    foreach (CustomPrice custvalue in obj.custpricelist)
                    {
                        CustomPrice oldreq = null;
                        CustomPriceEntity Custentity;

                        if (custvalue.CustomPriceId == 0)
                        {

                            Custentity = new CustomPriceEntity();
                        }
                        else
                        {

                            Custentity = await _repository.GetAsync<CustomPriceEntity>(rrequest, custvalue.CustomPriceId);

                            oldreq = new CustomPrice
                            {
                                CustomPriceId = Custentity.__Id,
                                PriceCodeId = Custentity.PriceCodeId,
                                PriceValue = Custentity.PriceValue,
                                PriceListId = Custentity.PriceListId,
                                ItemId = Custentity.ItemId,
                                PriceStatusId = Convert.ToInt32(Custentity.PriceStatusId),
                                PriceValueId = Custentity.PriceValueId,
                            };
                        }
                        // Looks up the price value row for this list, item and MRP, so that the
                        // customer price can be linked to it.
                        var pricevalue = await GetPriceValueAsync(rrequest, result.Result.__Id, custvalue.ItemId, custvalue.MrpId);

                        Custentity.PriceCodeId = custvalue.PriceCodeId;
                        Custentity.PriceValue = custvalue.PriceValue;
                        Custentity.PriceListId = result.Result.__Id;
                        Custentity.ItemId = custvalue.ItemId;
                        // A CustomPriceId of 0 saves a new customer price; any other value updates
                        // the loaded row.
                        Custentity.__IsNewEntity = custvalue.CustomPriceId == 0;
                        Custentity.PriceStatusId = custvalue.PriceStatusId;
                        // A price value found by the lookup wins over the id in the request. For
                        // example, if the lookup returns row 12, 12 is stored even when the
                        // request sent 0.
                        Custentity.PriceValueId = (pricevalue.Result != null) ? pricevalue.Result.PriceValueId : custvalue.PriceValueId;
                        var Custentity1 = await _repository.SaveAsync<CustomPriceEntity>(request, Custentity);

                        // Refreshes the item's customer price for this list and price code after
                        // each saved row.
                        await _itemManager.RefreshCustomPriceAsync(request, Custentity.ItemId, Custentity.PriceListId, Custentity.PriceCodeId, 0);
                        var newreq = new CustomPrice
                        {
                            CustomPriceId = Custentity1.Result.__Id,
                            PriceCodeId = Custentity1.Result.PriceCodeId,
                            PriceValue = Custentity1.Result.PriceValue,
                            PriceListId = Custentity1.Result.PriceListId,
                            ItemId = Custentity1.Result.ItemId,
                            PriceStatusId = Convert.ToInt32(Custentity1.Result.PriceStatusId),
                            PriceValueId = Custentity1.Result.PriceValueId
                        };
                        oldreq = null;


                    }
                }
                // The commit comes before the reload, so the returned data is read back from the
                // saved state.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                var info = new SelectResponse<Infos.PriceList>();
                info = await GetPriceListAsync(rrequest, result.Result.__Id);
                var sinfo = new Infos.PriceList
                {
                    PriceListId = info.Result.PriceListId,
                    PriceListName = info.Result.PriceListName,
                    PriceListDate = info.Result.PriceListDate,
                    IsDefault = info.Result.IsDefault,
                    LobId = info.Result.LobId,

                    Code = info.Result.Code,

                    RemoteId = info.Result.RemoteId,
                    AveragePrice = info.Result.AveragePrice
                };
                // Because the update path copies the loaded id into obj.PriceListId, every update
                // gets the "Updated" message and every insert gets "Saved".
                if (obj.PriceListId != 0)
                    return ActionResponse<Infos.PriceList>.CreateSuccessResponse("Price List Updated Successfully", info.Result);
                return ActionResponse<Infos.PriceList>.CreateSuccessResponse("Price List Saved Successfully", info.Result);
            }
        }
    }

    #endregion

    #region Rule AutoComplete
    internal partial class PriceListManager
    {
        /// <summary>
        /// Exposed as a select API that takes a version guid, a rule name, a primary key and a line
        /// of business. It passes ConfigureAsync to RunUnibaseTaskAsync as a delegate. The returned
        /// text is set before that call and does not depend on what the task returns.
        /// </summary>
        [SelectMethod(ApiName = "configure ruleActionProviders", AppName = "transact",
            ParamName1 = "versionguid", ParamName2 = "rulename", ParamName3 = "pkid", ParamName4 = "lobid",
            Description = "configure ruleActionProviders", UniqueName = "unibase_pricelists_ruleconfigureActionProviders",
            MethodName = "configureruleactionprovider", ModuleName = "pricelists", PackageName = "galmelio")]
        public async Task<Unibase.Platform.Data.SelectResponse> Configure_RulesAsync(SelectRequest request, string VersionGuid, string rulename, long pkid, long LobId = 0)
        {
            var sel = new Unibase.Platform.Data.SelectResponse();
            sel.Result = "rule Reconfigured Successfully";
            // The action request carries the same identity and transaction as the incoming select
            // request.
            var arequest = new ActionRequest();
            arequest.Identity = request.Identity;
            arequest.Transaction = request.Transaction;
            Unibase.Platform.Reminders.Managers.IReminderManager _reminderManager = DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            // The task is named after the rule, for example "CreditLimit Rule" gives "CreditLimit
            // RuleRule Reconfigure".
            await _reminderManager.RunUnibaseTaskAsync(arequest, rulename + "Rule Reconfigure", async () => { return await ConfigureAsync(request, VersionGuid, rulename, pkid, LobId); });

            return sel;
        }
        /// <summary>
        /// Finds the form registered for the rule, picks the action provider whose controller class
        /// matches it, and executes that provider inside a transaction. If no form or provider is
        /// found, it still commits and returns the same success text.
        /// </summary>
        public async Task<Unibase.Platform.Data.SelectResponse> ConfigureAsync(SelectRequest request, string VersionGuid, string rulename, long pkid, long LobId = 0)
        {
            var sel = new Unibase.Platform.Data.SelectResponse();
            // "0" means no version and is mapped to an empty string, which the FormId conversion
            // below turns back into 0.
            if (VersionGuid == "0")
            {
                VersionGuid = "";
            }
            var add = new ActionRequest();
            add.Identity = request.Identity;
            var arequest = add;
            arequest.Transaction = request.Transaction;
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    var ves = VersionGuid.ToString();
                    Unibase.Platform.Forms.Managers.IFormManager formManager = DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.IFormManager>();
                    var formactiondata = formManager.GetActionProvidersAsync();
                    // Clears any filter on the request before the rule form lookup.
                    request.Filter(null);

                    var formdatadata = formManager.GetruleFormActionAsync(request, rulename).Result;
                    if (formdatadata.Result != null)
                    {
                        var controlClassname = formdatadata.Result.ControllerClass.ToString();
                        // Providers are matched by the string form of ControllerClass, and the
                        // first match is used.
                        IFormActionProvider providerObj = formactiondata.Where(x => x.ControllerClass.ToString() == controlClassname).Select(x => x).FirstOrDefault();
                        if (providerObj != null)
                        {
                            // The provider's request object always carries VersionGuid and carries
                            // LobId only when it is non-zero.
                            dynamic x = new ExpandoObject();
                            x.VersionGuid = VersionGuid;
                            if (LobId != 0)
                            {

                                x.LobId = LobId;
                            }
                            var pkvalue = pkid;
                            // FormId parses VersionGuid as a number: "" becomes "0" and so 0, and
                            // "42" becomes 42. A non-numeric guid makes Convert.ToInt64 throw a
                            // FormatException, which goes to the catch below.
                            FormActionProviderObject obj = new FormActionProviderObject
                            {
                                FormId = Convert.ToInt64(VersionGuid == "" ? "0" : VersionGuid),
                                RequestObject = x as ExpandoObject,
                                DocParametersList = null,
                                DefaultPKValue = pkvalue,
                                IdValue = VersionGuid,
                                InstalledAppId = 0
                            };
                            var controlResult = await providerObj.ExecuteAsync(arequest, obj);
                        }
                    }
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                }
                catch (Exception ex)
                {
                    // On any failure, a transaction opened here is rolled back before the
                    // exception is thrown again to the caller.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    throw ex;
                }

            }
            sel.Result = "rule Reconfigured Successfully";

            return sel;
        }
    }
    #endregion

    #region Mrps
    internal partial class PriceListManager
    {


        /// <summary>
        /// Returns List of Mrps related to item
        /// </summary>
        public async Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest srequest, long itemid)
        {
            // The item condition is ANDed onto the filter already on the request, so filters and
            // paging set by callers such as the autocomplete still apply.
            var exp = srequest.Filter();
            exp &= Exp.Eq(MRP.Property.ItemId.ToString(), itemid);
            srequest.Filter(exp);
            return await base.GetListAsync<MRP>(srequest); ;
        }
        [SelectMethod(ApiName = "get mrps AutoComplete", AppName = "transact", Description = "get mrps AutoComplete", UniqueName = "unibase_transact_pricelists_mrpitemsAutoComplete", MethodName = "mrps_auto", ModuleName = "pricelists", PackageName = "galmelio", ParamName2 = "term", ParamName3 = "authtoken", ParamName1 = "itemid")]
        public async Task<SelectResponse<List<Option>>> MrpsAutoCompleteAsync(SelectRequest srequest, long itemid, string term, string authtoken)
        {
            // An empty term or the literal "undefined" leaves the MRP value unfiltered.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                var exp = srequest.Filter();
                exp &= Exp.Like(MRP.Property.Mrp.ToString(), term);
                srequest.Filter(exp);
            }
            // Returns at most 10 matches, starting from the first record.
            srequest.SetPaging(0, 10);
            var InfoList = await GetMrpsAsync(srequest, itemid);
            List<Option> options = new List<Option>();

            string option = "";
            // With no matches, a "No Data found" placeholder is added. In every case a "Create
            // MRP" option with value "-1" is appended, so TotalRecords counts options rather than
            // matches: 3 matches give 4, and none give 2.
            if (InfoList.Result.Count > 0)
                options = InfoList.Result.Select(obj => new Option(obj.Mrp.ToString(), obj.MrpId.ToString())).ToList();
            else
            {
                options.Add(new Option("No Data found", "", "0"));
            }
            options.Add(new Option("Create MRP", "-1"));
            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            }; ;
            return responseResult;
        }
        [ActionMethod(ApiName = "Save pricelist value", AppName = "transact", Description = "save pricelist value", UniqueName = "galmelio_transact_pricevalues_price_save", MethodName = "savepricevalues", ModuleName = "pricelists", PackageName = "galmelio")]
        public async Task<ActionResponse<Infos.PriceValue>> SavePricevalueAsync(ActionRequest arequest, Requests.PriceValue model)
        {
            // This lookup request is created without a transaction, so its reads are not part of
            // the action's transaction.
            SelectRequest srequest = new SelectRequest(null);
            srequest.Identity = arequest.Identity;
            var response = new ActionResponse<Infos.PriceValue>();

            // Allocation is refused with code 417 when a price value already exists for this list,
            // item, MRP id and MRP value.
            var oldpricevalue = await GetPriceValueByIdAsync(srequest, model.PriceListId, model.PriceValueId, model.ItemId, model.MrpId, model.Mrp);
            if (oldpricevalue.Result != null)
            {
                return ActionResponse<Infos.PriceValue>.CreateErrorResponse("417", "Allocated Mrp Already Exists");

            }

            long mrpid = 0;
            var PriceValue = new SelectResponse<Infos.PriceValue>();
            // First looks up the item's price value with MRP id 0. If the row found carries a
            // non-zero MrpId, the lookup is repeated with the requested MRP. So a row whose MrpId
            // is 0 has its id reused, and a row already tied to another MRP with no row for this
            // one gives PriceValueId 0.
            PriceValue = await GetPriceValueAsync(srequest, model.PriceListId, model.ItemId, 0);
            if (PriceValue.Result != null)
            {
                mrpid = PriceValue.Result.MrpId;
            }
            if (mrpid != 0)
                PriceValue = await GetPriceValueAsync(srequest, model.PriceListId, model.ItemId, model.MrpId);
            // The MRP value comes from the MRP record, and 0 is used when the record is missing.
            // ListPrice is carried over from the row found, or 0 when there is none.
            var Mrp = await GetMrpAsync(srequest, model.MrpId);
            var req = new Requests.PriceValue
            {
                PriceValueId = PriceValue.Result == null ? 0 : PriceValue.Result.PriceValueId,
                Mrp = Mrp.Result == null ? decimal.Zero : Mrp.Result.Mrp,
                MrpId = model.MrpId,
                ItemId = model.ItemId,
                PriceListId = model.PriceListId,
                ListPrice = PriceValue.Result == null ? decimal.Zero : PriceValue.Result.ListPrice,
            };

            // On success the caller gets a message and a null result. On failure the save's
            // message is returned under code 417.
            var result = await SavePriceValueAsync(arequest, req);
            response.Result = result.Result;
            if (result.Status == ResponseStatus.Success)
            {
                return ActionResponse<Infos.PriceValue>.CreateSuccessResponse("Mrp Allocated Successfully", null);

            }
            return ActionResponse<Infos.PriceValue>.CreateErrorResponse("417", result.Message);
        }

        /// <summary>
        /// Runs rule reconfiguration for "CreditLimit Rule" with an empty version, primary key 0
        /// and no line of business. The empty version gives FormId 0, the same as "0".
        /// </summary>
        [SelectMethod(ApiName = "creditlimitrule ", AppName = "transact", Description = "creditlimitrule", UniqueName = "unibase_pricelists_creditlimitrule", MethodName = "creditlimitrule", ModuleName = "pricelists", PackageName = "galmelio")]
        public async Task<SelectResponse> CreditLimitRuleAsync(SelectRequest request)
        {
            var response = await Configure_RulesAsync(request,"", "CreditLimit Rule", 0);
            return response;
        }
    }
    #endregion
}
