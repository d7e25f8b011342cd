/*
 * Saves a purchase price for one item on one price list, taking its inputs from the form's request
 * object. ExecuteAsync reads the price list id, item id, price value id and price value, loads the
 * price list to get its LobId, then fetches that LobId's price codes. For each code named exactly
 * "PurPrice" it looks up any existing custom price and saves a CustomPrice through the resolved
 * IPriceListManager. The first failed save ends the loop with an error; otherwise success is
 * returned.
 */
#region Usings

using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

#endregion

namespace Galmelio.Transact.PriceLists.ActionProviders
{
    public class CustomPricePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {


        public string ControllerClass => "Unibase.Platform.Providers.ActionProviders.CustomPricePreActionProvider";



        public string FormActionName => "CustomPrice";
        public string Description => "CustomPrice ActionProvider";
        public UniqueKey UniqueId => Actions.CustomPrice;
        public int ActionType => 1;




        /// <summary>
        /// Synchronous entry point; it does no work and returns null.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj,
            List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;

            var selectRequest = SelectRequest.FromRequest(request);

            // Viewing the ExpandoObject as a dictionary lets the code read and write fields by
            // name; a missing key throws KeyNotFoundException.
            IDictionary<string, dynamic> data = obj;

            // A null field throws on ToString, and a value that is not a whole number throws
            // FormatException.
            var priceListId = Convert.ToInt64(data["pricelistid"].ToString());

            var itemId = Convert.ToInt64(data["itemid"].ToString());

            var pricevalueid = Convert.ToInt64(data["pricevalueid"].ToString());

            // The decimal is parsed with the current culture, so "1,5" and "1.5" may be read
            // differently depending on the server locale.
            var pricevalue = Convert.ToDecimal(data["pricevalue"].ToString());

            var manager = DependencyConfig.Resolve<IPriceListManager>();
            var priceList = await manager.GetPriceListAsync(selectRequest, priceListId);

            var lobId = priceList.Result.LobId;

            var priceCodes = await manager.GetPriceCodesAsync(selectRequest, Convert.ToInt64(lobId));

            foreach (var priceCode in priceCodes.Result)
            {
                // The match is exact and case-sensitive, so "purprice" is skipped.
                if (priceCode.PriceCodeName == null || priceCode.PriceCodeName != "PurPrice") continue;

                // Writes into the caller's request object; if several codes match, the last one's
                // id remains.
                data["pricecodeid"] = priceCode.PriceCodeId;

                var itemCustomPrice = await manager.GetCustomPriceAsync(selectRequest, itemId, priceCode.PriceCodeId,
                    priceListId, pricevalueid);

                
                CustomPrice customPrice = new CustomPrice();


                    // With no existing record the id is 0, otherwise the existing CustomPriceId is
                    // carried over to the save.
                    if (itemCustomPrice.Result == null)
                    {
                        customPrice.CustomPriceId = 0;
                    }
                    else
                    {
                        customPrice.CustomPriceId = itemCustomPrice.Result.CustomPriceId;
                    }
                    customPrice.ItemId = itemId;
                    customPrice.PriceCodeId = priceCode.PriceCodeId;
                    customPrice.PriceListId = priceListId;
                    customPrice.PriceValue = pricevalue;
                    customPrice.PriceValueId = pricevalueid;

                    var saveResponse = await manager.SaveCustomPriceAsync(request, customPrice);

                    // Prices saved in earlier iterations are not rolled back when a later save
                    // fails.
                    if (saveResponse.Status == ResponseStatus.Failure)
                        return
                            ActionResponse<FormActionResponse>.CreateErrorResponse("417", saveResponse.Errors);

             

            }


            var response = new FormActionResponse();
            response.Obj = null;

            // Returns the incoming default primary key, not an id of the saved custom price.
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }

        /// <summary>
        /// Specifies the list of Action Identifiers, this provider is assigned for.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.CustomPrice
        };
    }
}
