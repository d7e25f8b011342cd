/*
 * Checks a coupon request for an item before it is saved, rejecting it with code 417 and a message
 * when the item is not set up to issue coupons. ExecuteAsync reads itemid from the form and checks
 * three things in order: coupon offers exist for the item at the current UTC time, a serial number
 * series setting is configured, and the item's sellable countries are set. The first failing check
 * returns its error. When all pass, the request object is returned unchanged with the default
 * primary key value.
 */
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Offers.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponRequestPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Properties
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponRequestPreActionProvider";

        public string FormActionName => "CouponRequest Pre Action";

        public string Description => "CouponRequest Pre Action";

        public UniqueKey UniqueId => Actions.CouponRequestPreAction;

        public int ActionType => 1;


        #endregion

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region init

            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var sRequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;
            if (dictObj != null)
            {
                // Convert.ToInt64 turns a null itemid into 0, and the lookups below then run with
                // that id.
                long ItemId = Convert.ToInt64(dictObj["itemid"]);

                var _offferManager = DependencyConfig.Resolve<IOfferManager>();
                var _itemManager = DependencyConfig.Resolve<IItemManager>();
                
                // The current UTC time is passed with the item id, so the result depends on when
                // the request runs, not on any date in the form.
                var offers = await _offferManager.GetCouponItemsAsync(sRequest, ItemId, DateTime.UtcNow);
                   
                if (offers.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Offers not found.");
                }

                var Serialnosettinginfo = await _itemManager.GetSnoSeriesSettingAsync(sRequest, ItemId);
                if (Serialnosettinginfo.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Configure Serial Number for this Item");
                }

                var ItemInfo = await _itemManager.GetItemAsync(sRequest, ItemId);
                // An item that is not found skips the countries check, so the request can still
                // succeed.
                if (ItemInfo.Result != null)
                {
                    if (string.IsNullOrEmpty(ItemInfo.Result.SellableCountries))
                    {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Configure Sellable Countries for this Item");
                    }
                }

            }

            #endregion
            var returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponRequestPreAction };

    }
}
