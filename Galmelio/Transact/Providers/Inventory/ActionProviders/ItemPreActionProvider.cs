/*
 * Fills in the item id on an item form submission whose SKU already exists, as a pre-action run
 * before the Items app's form is saved. It reads "sku" from the submitted object and looks the
 * item up by that SKU through the item manager. If an item is found, its ItemId is written into
 * the same object under "itemid". The object goes back in a success response with the default
 * primary key value unchanged.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Forms.Managers;

namespace Galmelio.Transact.Providers.Inventory.ActionProviders
{
    /// <summary>
    /// Marked as a pre-action through ActionType and attached to the Items app through AppliedApps.
    /// </summary>
    public class ItemPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.Inventory.ActionProviders.ItemPreActionProvider";

        public string FormActionName => "ItemPreAction";

        public string Description => "Item Pre Action";

        
        public UniqueKey UniqueId => Actions.ItemPreAction;

        public int ActionType => (int)ActionTypes.Pre;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() {  Actions.Items };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;

            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            
           
            // A missing "sku" key makes the ExpandoObject indexer throw KeyNotFoundException, and
            // a null value throws on ToString.
            string itemname = dictObj["sku"].ToString();

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var item = await _itemManager.GetItemBySKUAsync(srequest, itemname);
            // When no item has this SKU the object is returned exactly as submitted.
            if (item.Result != null)
            {
                dictObj["itemid"] = item.Result.ItemId;
            }
            FormActionResponse returnresponse = new FormActionResponse();
            // dictObj and obj are the same instance, so this returns the request object with
            // "itemid" set when a match was found.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
        }
    }
}
