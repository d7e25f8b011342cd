/*
 * Runs before an item form is saved and links the item to a product chosen by line of business
 * (LoB) and inventory type. It reads the submitted form as a dictionary and builds a product code
 * from the inventory type and the LoB's short code. If a product with that code exists, its id
 * goes into the form. If not, it first resolves a series, a tax code, an item group and a unit,
 * then creates the product through a dynamic create form and stores the new id. The edited
 * dictionary is returned as the form object with the default primary key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Analytics.Infos;
using Unibase.Platform.Analytics.Managers;

using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Core;

using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Data;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Dependency;
using Galmelio.CRM.Companies.Managers;
using Action = System.Action;

namespace Galmelio.Transact.providers.Inventory.ActionProviders
{
    public class CouponItemPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.Inventory.ActionProviders.CouponItemPreActionProvider";
        public string FormActionName => "CouponItemPreAction";
        public string Description => "Coupon Item Pre Action";
        public UniqueKey UniqueId => Actions.CouponItemPreAction;
        /// <summary>
        /// Registered as a pre-action, and only for the Items app listed below.
        /// </summary>
        public int ActionType => (int)Unibase.Platform.Forms.Providers.FormActionTypes.PreAction;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Items };
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            dynamic form = providerObject.RequestObject;

            var DocParametersList = providerObject.DocParametersList;
            long DefaultPKValue = providerObject.DefaultPKValue;
            dynamic dataObject = form;
            var _db = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
            var sRequest = SelectRequest.FromRequest(request);
            var _formS = DependencyConfig.Resolve<IFormManager>();
            var _seriesS = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
            var _lobManager = DependencyConfig.Resolve<ILobManager>();
            // The form's fields are read and written through this dictionary view, so the edits
            // below change the object that is returned at the end.
            var dict = (IDictionary<string, object>)dataObject;
            // The indexer throws if the form has no "inventorytypeid" key, and Convert throws on
            // non-numeric text.
            var inventorytypeid = Convert.ToInt32(dict["inventorytypeid"].ToString());
            var code = "";
            long lobid = 0;
            // An empty "lobid" leaves lobid at 0, which the next check turns into an error
            // response.
            if (!string.IsNullOrEmpty(dict["lobid"].ToString()))
            {
                lobid = Convert.ToInt64(dict["lobid"].ToString());
            }
            if (lobid == 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Select LoBId");
            }
            var lobResponse = await _lobManager.GetLobAsync(sRequest, lobid);
            // The prefix comes from the inventory type: for example, type 6 with short code "NS"
            // gives "Discount_NS". Any other type, or an LoB lookup with no result, leaves code as
            // "", and the product lookup below still runs with that empty code.
            if (lobResponse.Result != null)
            {
                if (inventorytypeid == 5)
                {
                    code = "Coupons_" + lobResponse.Result.ShortCode;
                }
                if (inventorytypeid == 6)
                {
                    code = "Discount_" + lobResponse.Result.ShortCode;

                }
                if (inventorytypeid == 7)
                {
                    code = "Expense_" + lobResponse.Result.ShortCode;

                }
            }
            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            // The LoB id is parsed again from the form here; it is the same value as lobid above.
            var productResponse = await _itemManager.GetProductAsync(sRequest, code, inventorytypeid, Convert.ToInt64(dict["lobid"].ToString()));
            if (productResponse.Result != null)
            {
                // Both product keys get the same id, and pack count and pack size are fixed at 1
                // for the linked product.
                dict["productid"] = productResponse.Result.ProductId;
                dict["productid_Products"] = productResponse.Result.ProductId;
                dict["packcount"] = 1;
                dict["packsize"] = 1;

            }
            else
            {
                dynamic dyFrm = new ExpandoObject();
                dynamic result = null;
                long formId = 0;
                // This form's id is used for the save below, and its installed app id scopes the
                // series lookup.
                var dynForm = await _formS.GetFormAsync(sRequest, "Galmelio_Extension_Transact_Products_App_Products_CreateForm");
                formId = dynForm.Result.FormId;
                var SeriesResponse = await _seriesS.GetActiveSeriesListAsync(sRequest, 0, dynForm.Result.FormInstalledAppId);
                long seriesId = 0;
                if (SeriesResponse.Result != null && SeriesResponse.Result.Count > 0)
                {
                    // The first active series is used when there are several.
                    seriesId = SeriesResponse.Result[0].SeriesId;
                }
                else
                {
                    // Only this error path rolls back the request's transaction before it returns.
                    await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Product Series Not Found");
                }

                var _hsnMaster = await _itemManager.GetHsnAsync(sRequest, "ServiceHSN");
                if (_hsnMaster.Result != null)
                    dyFrm.hsnid = _hsnMaster.Result.HsnId;
                else
                {
                    // When no "ServiceHSN" tax code exists yet, the refresh is expected to create
                    // it and return its id. Its error stops the save, as the item-group refresh's
                    // below does.
                    var hsnResponse = await _itemManager.RefreshHSNsAsync(request);
                    if (hsnResponse.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", hsnResponse.Message);
                    }
                    dyFrm.hsnid = hsnResponse.Result.HSNId;
                }
                var item_grp = await _itemManager.GetItemGroupsAsync(sRequest, "ServiceItemGroups");
                // The item group comes from the "ServiceItemGroups" lookup. If that returns
                // nothing, the refresh call must supply one.
                if (item_grp.Result != null)
                    dyFrm.itemgroupid = item_grp.Result.ItemGroupId;
                else
                {
                    var item = await _itemManager.RefreshServiceItemsAsync(request);
                    if (item.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", item.Message);
                    }
                    dyFrm.itemgroupid = item.Result.ItemGroupId;
                }
                var uoms = await _itemManager.GetUOMsAsync(sRequest);
                // The first unit in the list becomes the product's unit.
                if (uoms.Result.Count > 0)
                    dyFrm.unitid = uoms.Result[0].UnitId;
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Uom Not Found");
                }
                dyFrm.inventorytypeid = inventorytypeid;
                dyFrm.ismultipleuoms = "false";
                dyFrm.itemid = 0;
                dyFrm.itemlabeltypeid = 1;
                // The new product gets the form's LoB, and its manufacturer is taken from the
                // form's "accountid" field.
                dyFrm.lobid = Convert.ToInt64(dict["lobid"].ToString());
                dyFrm.manufacturerid = Convert.ToInt64(dict["accountid"].ToString());
                dyFrm.notes = "";
                dyFrm.productid = 0;
                // The product is named with the same code the earlier lookup searched by.
                dyFrm.productname = code;
                dyFrm.remoteid = 0;
                dyFrm.unitname = "";
                dyFrm.uomschemaid = 0;

                // A form id of 0 skips the save, so "productid" is not set and the action still
                // reports success.
                if (formId != 0)
                {
                    // The save runs on a new request that carries only the caller's identity.
                    result = await _formS.SaveDynFormAsync(new ActionRequest() { Identity = request.Identity }, formId, dyFrm);
                    // Whatever the save returns as its result is written to both product keys.
                    dict["productid"] = result.Result;
                    dict["productid_Products"] = result.Result;
                }

            }
            var provActResponse1 = new FormActionResponse();
            // The "as" cast gives null when the request object is not an ExpandoObject.
            provActResponse1.Obj = dict as ExpandoObject;
            // The primary key is passed through unchanged from the provider object.
            provActResponse1.PkValue = DefaultPKValue;
            
           return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", provActResponse1);
        }
    }
}
