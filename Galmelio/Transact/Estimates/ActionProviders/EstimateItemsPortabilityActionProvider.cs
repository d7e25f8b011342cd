/*
 * Validates a form request that adds one line item to an existing estimate, then builds and saves
 * that item. ExecuteAsync takes the nested "RequestObj" expando out of the provider's request
 * object. It rejects a blank estimate number, a blank material code, or a quantity that is blank,
 * negative or zero, and then passes the field dictionary to SaveEstimateItemAsync. That method
 * finds the estimate by number and the item by SKU within the estimate's LobId, splits the
 * quantity into packs and pieces, and saves a one-item list against the estimate id. Lookup and
 * validation failures come back as error responses, while malformed numbers throw from
 * Convert.ToDecimal.
 */
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Estimates.Requests;
using Galmelio.Transact.Inventory.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;


using EstimateItem = Galmelio.Transact.Estimates.Requests.EstimateItem;
namespace Galmelio.Transact.Estimates.ActionProviders
{

    /// <summary>
    /// Form action that checks the estimate number, material code and quantity fields of one
    /// submitted row before the estimate item is created.
    /// </summary>
    public class EstimateItemsPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Estimates.EstimateItemsPortabilityActionProvider";
        public string FormActionName => "EstimateItem Portability";
        public string Description => "EstimateItem Portability ActionProvider";
        /// <summary>
        /// The action registers under the same key that it lists as its only applied app.
        /// </summary>
        public UniqueKey UniqueId => Actions.EstimateItemPortableControl;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey> { Actions.EstimateItemPortableControl }; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList ?? null;
            var defaultPKVal = providerObject.DefaultPKValue;
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, dynamic> dictObj = obj;
            ActionResponse<ExpandoObject> controlResult = new ActionResponse<ExpandoObject>();
            // Both "DocParameters" and "RequestObj" must be present in the request object, because
            // a missing key makes the dictionary indexer throw.
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            ExpandoObject obj1 = dictObj["RequestObj"];

            IDictionary<string, dynamic> req1 = obj1;
            // If the field is absent this check is skipped, and SaveEstimateItemAsync then reports
            // the empty estimate number itself.
            if (req1.ContainsKey("estimateid_estimateno"))
            {
                if (String.IsNullOrEmpty(req1["estimateid_estimateno"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Estimate No can't be empty");
                }
            }
            // An absent itemid_sku passes this check, but the save step reads that key directly by
            // indexer, so the key must still be present once the estimate is found.
            if (req1.ContainsKey("itemid_sku"))
            {
                if (String.IsNullOrEmpty(req1["itemid_sku"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Material Code can't be empty");
                }
            }
            // If quantity is absent no check runs, and the item is saved with Quantity 0.
            if (req1.ContainsKey("quantity"))
            {
                // Blank input is rejected before conversion. Non-numeric input fails inside
                // Convert.ToDecimal.
                if (String.IsNullOrEmpty(Convert.ToString(req1["quantity"])))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Quantity can't be empty");
                }
                decimal Qty = Convert.ToDecimal(req1["quantity"]);
                if (Qty < 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Quantity shouldn't be negative");
                }
                if (Qty == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Quantity must be greater than Zero.");
                }
            }
           
            return await SaveEstimateItemAsync(request, req1);
        }

        /// <summary>
        /// Resolves the estimate and the item, converts the optional price and discount fields, and
        /// saves one EstimateItem. The estimate lookup must succeed first, because the item lookup
        /// is scoped by the estimate's LobId.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> SaveEstimateItemAsync(ActionRequest request, IDictionary<string, dynamic> Req)
        {
            IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
            IItemManager _itemManager= DependencyConfig.Resolve<IItemManager>();
            ActionResponse<FormActionResponse> controlRes = new ActionResponse<FormActionResponse>();
            // One SelectRequest built from the incoming request serves both the estimate and item
            // lookups.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<EstimateItem> EstimateItemList = new List<EstimateItem>();
            string EstimateNo = "";
            if (Req.ContainsKey("estimateid_estimateno"))
            {
                EstimateNo = Req["estimateid_estimateno"].ToString();
            }
            if (!string.IsNullOrEmpty(EstimateNo))
            {
                var estimateinfo = await _estimateManager.GetEstimateAsync(srequest, EstimateNo);
                if (estimateinfo.Result != null)
                {
                    // Each optional numeric field stays 0 when its key is missing or its value is
                    // blank.
                    decimal Quantity = 0,  UnitPrice = 0,  ExpectedPrice = 0,  Discount=0, DiscountValue=0, DiscountPercent=0;
                    string DiscountType = "value";
                    if (Req.ContainsKey("quantity"))
                    {
                        Quantity = Convert.ToDecimal(Req["quantity"]);
                    }
                    if (Req.ContainsKey("unitprice"))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(Req["unitprice"])))
                        UnitPrice = Convert.ToDecimal(Req["unitprice"]);
                    }
                    if (Req.ContainsKey("expectedprice"))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(Req["expectedprice"])))
                        ExpectedPrice = Convert.ToDecimal(Req["expectedprice"]);
                    }
                    // DiscountValue takes the amount even when the field is blank, in which case
                    // both are 0.
                    if (Req.ContainsKey("discountamount"))
                    {
                        if(!string.IsNullOrEmpty(Req["discountamount"].ToString()))
                        Discount = Convert.ToDecimal(Req["discountamount"]);
                        DiscountValue = Discount;
                    }
                    // The "description" field carries the discount type. "value" in any case keeps
                    // the amount as a value, and "percent" moves it to DiscountPercent and zeroes
                    // DiscountValue. Any other text leaves the amount as a value, the same as
                    // "value". For example, discountamount 10 with "Percent" gives DiscountPercent
                    // 10 and DiscountValue 0.
                    if (Req.ContainsKey("description"))
                    {
                        DiscountType = Convert.ToString(Req["description"]);
                        if (!string.IsNullOrEmpty(DiscountType))
                        {
                            if (DiscountType.ToLower()== "value")
                            {
                                DiscountValue = Discount;
                            }
                            else if (DiscountType.ToLower()== "percent")
                            {
                                DiscountPercent = Discount;
                                DiscountValue = 0;
                            }
                        }
                    }

                        string ItemSku = Req["itemid_sku"].ToString();

                // The SKU is matched only within the line of business of the estimate that was
                // found, so the same SKU in another LobId is not found.
                var iteminfo = await _itemManager.GetItemBySKUandLobAsync(srequest, ItemSku, estimateinfo.Result.LobId);
                if (iteminfo.Result != null)
                {
                            // A pack holds PackCount × PackSize units. The ratio is truncated to
                            // whole packs, and then turned into an int below. A zero PackCount or
                            // PackSize makes this decimal division throw.
                            decimal Packs = Math.Truncate(Quantity / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                            // Pieces counts the leftover units in PackSize groups, rounded to
                            // whole numbers by RoundHelper. Example: Quantity 54, PackCount 4,
                            // PackSize 6 gives 24 units per pack, so Packs is 2, the remainder is
                            // 6, and Pieces is 1.
                            decimal Pieces = Unibase.Platform.Helpers.RoundHelper.AwayFromZero((Quantity - (Packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / (iteminfo.Result.PackSize), 0);
                            // Convert.ToInt32 throws an OverflowException if Packs or Pieces falls
                            // outside the int range.
                            EstimateItem req = new EstimateItem()
                            {
                        ItemId = iteminfo.Result.ItemId,
                        Quantity = Quantity,
                        UnitPrice = UnitPrice,
                        ExpectedPrice = ExpectedPrice,
                        EstimateTypeId = estimateinfo.Result.EstimateTypeId,
                                EstimateItemId = 0,
                        Packs = Convert.ToInt32(Packs),
                        Pieces = Convert.ToInt32(Pieces),
                        DiscountPercent = DiscountPercent,
                        DiscountValue = DiscountValue
                    };
                    EstimateItemList.Add(req);
                    // The list is saved against the estimate's numeric EstimateId, not its
                    // estimate number.
                    var res = await _estimateManager.SaveEstimateItemsAsync(request, EstimateItemList, false, estimateinfo.Result.EstimateId);
                    if (res.Status == ResponseStatus.Error)
                    {
                        // A manager error is passed on with code "417" and the manager's own
                        // message.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", res.Message.ToString(), null);
                    }
                    FormActionResponse returnresponse = new FormActionResponse();
                    // The `as` cast gives null when the save response is not a dictionary, and Obj
                    // is then null.
                    IDictionary<string, object> dictObj = res as IDictionary<string, object>;


                            returnresponse.Obj = dictObj as ExpandoObject;
                    // PkValue returns the parent estimate's id, not an id for the new item.
                    returnresponse.PkValue = estimateinfo.Result.EstimateId;
                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
                    }
                    // Reached when no item with this SKU exists in the estimate's LobId.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SKU Not Found");
                }
                // Reached when the number is given but no estimate with that number is found.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Estimate with EstimateNo - '" + EstimateNo + "' not found");
            }
            // Reached when estimateid_estimateno is absent or blank.
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Estimate No can't be empty");
        }
    }
}
