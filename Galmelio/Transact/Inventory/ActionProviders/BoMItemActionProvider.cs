/*
 * Reprices a parent item from its child item's latest price list when a bill-of-materials item is
 * saved. It reads the parent and child item ids from the submitted form values. When both ids are
 * non-zero and the parent item exists, it updates the parent's BoM list price, then updates its
 * BoM custom price for each price code of the parent's LobId. The save is reported as successful
 * whether or not any repricing ran.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Galmelio.Transact;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Apps;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Objects;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.PriceLists;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;



namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Form action registered under Actions.BoMItem with ActionType 2, and AppliedApps lists the
    /// same key.
    /// </summary>
    class BoMItemActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.BoMItemActionProvider";
        public string FormActionName => "BoMItem";
        public string Description => "BoMItem ActionProvider";
        public UniqueKey UniqueId { get { return Actions.BoMItem; } }
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var requestObj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The request object is read as a dictionary, and its RequestObj entry holds the
            // submitted form values as an ExpandoObject; that is cast to a dictionary below so its
            // keys can be tested with ContainsKey.
            var req = (IDictionary<String, Object>)requestObj;
            ActionResponse<ExpandoObject> controlResult = new ActionResponse<ExpandoObject>();
            var docParameters = (List<DocParameter>)req["DocParameters"];
            var reqObj = (ExpandoObject)req["RequestObj"];
            string data = "";
            List<ExpandoObject> deserializeObj = new List<ExpandoObject>();
            dynamic orderid = 0;
            List<long> deleteitems = new List<long>();
            var req1 = (IDictionary<String, Object>)reqObj;
            IItemManager _ItemManager = DependencyConfig.Resolve<IItemManager>();
            IPriceListManager _PriceListManager = DependencyConfig.Resolve<IPriceListManager>();
            // Built from the caller's transaction and identity, and reused for every read below.
            SelectRequest SelectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            long Parentitemid = 0;
            long Childitemid = 0;
            // BoMDetails takes precedence over flat fields. It holds a JSON array of rows, and
            // only the first row is read, so the array must not be empty. Ids pass through
            // ToString and Convert.ToInt64, so numbers and numeric strings both parse, and
            // anything else throws.
            if (req1.ContainsKey("BoMDetails"))
            {
                data = req1["BoMDetails"].ToString();
                deserializeObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);
                dynamic SingleBoM = deserializeObj[0];
                Parentitemid = Convert.ToInt64(SingleBoM.parentitemid.ToString());
                Childitemid = Convert.ToInt64(SingleBoM.childitemid.ToString());
            }
            else if (req1.ContainsKey("parentitemid"))
            {
                // Fallback for flat form values: once parentitemid is present, childitemid must
                // also exist or the dictionary indexer throws.
                Parentitemid = Convert.ToInt64(req1["parentitemid"].ToString());
                Childitemid = Convert.ToInt64(req1["childitemid"].ToString());
            }
            // A zero id on either side means there is nothing to price, and the method goes
            // straight to the success response.
            if (Parentitemid != 0 && Childitemid != 0)
            {
                var Item = await _ItemManager.GetItemAsync(SelectRequest, Parentitemid);
                if (Item.Result != null)
                {
                    // The price list is looked up by the child item id but applied to the parent
                    // item in the updates below.
                    var PriceList = await _PriceListManager.GetLatestPriceListAsync(SelectRequest, Childitemid);
                    if (PriceList.Result != null)
                    {
                        var ListPriceRes = await _ItemManager.UpdateBoMListPriceAsync(request, Parentitemid, PriceList.Result.PriceListId);
                        var PriceValue = await _PriceListManager.GetPriceValueAsync(SelectRequest, PriceList.Result.PriceListId, Parentitemid, 0);
                        var PriceCodes = await _PriceListManager.GetPriceCodesAsync(SelectRequest, Item.Result.LobId);
                        // One custom-price update runs per price code, each awaited in turn with
                        // the same price list and the parent's price value fetched above. With no
                        // price codes, only the list price is updated.
                        if(PriceCodes.Result.Count > 0)
                        {
                            foreach(var cdc in PriceCodes.Result)
                            {
                                var CustomPrices = await _ItemManager.UpdateBoMCustomPriceAsync(request, Parentitemid, PriceList.Result.PriceListId, cdc.PriceCodeId, PriceValue.Result.PriceValueId);
                            }
                        }
                    }
                }
            }
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = null;
            // The response carries no object, only DefaultPKValue from the provider object as its
            // key.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("BOM Item Saved Successfully", formAction_res);
        }

        public List<UniqueKey> AppliedApps { get => new List<UniqueKey> { Actions.BoMItem }; }
        
    }
}
