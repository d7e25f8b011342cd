/*
 * Builds a default service HSN record through the dynamic form system and returns its saved id. It
 * resolves the form and series managers and looks up two create forms. It takes the first active
 * series of the item-groups form's installed app, fills a fixed set of zeroed fields, and saves
 * them against the HSN form. Each failure the code checks for returns an error response.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    // class for Item Manager
    partial class ItemManager : BaseManager, IItemManager
    {


        /// <summary>
        /// Creates one default service tax-classification record and returns an Item whose HSNId
        /// holds the saved record's id; fails with code 417 when the target form is absent or its
        /// save fails.
        /// </summary>
        async Task<ActionResponse<Item>> IItemManager.RefreshHSNsAsync(ActionRequest request)
        {
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            Item item = new Item();
            var formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
            var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();
            dynamic dynData = new ExpandoObject();
            // The item-groups form is fetched only to supply the installed app id for the series
            // lookup; the HSN form is the one that gets saved.
            var prodform = await formManager.GetFormAsync(selectRequest, "Galmelio_Extension_Transact_ItemGroups_App_ItemGroups_CreateForm");
            var hsnform = await formManager.GetFormAsync(selectRequest, "Galmelio_Extension_Transact_HSN_App_HSN_CreateForm");
            if(hsnform.Result != null) {
                dynData= new ExpandoObject();
                // Only the first entry of the active series list is used, so the list's order
                // decides which series the record gets.
                var serlist = await seriesManager.GetActiveSeriesListAsync(selectRequest, 0, prodform.Result.FormInstalledAppId);
                if(serlist.Result != null && serlist.Result.Count > 0) {

                    dynData.seriesid = serlist.Result[0].SeriesId;
                }
                else
                {
                    // With no series, the caller's transaction is rolled back and error code "1"
                    // is returned, unlike the "417" code of the other failures.
                    await request.RollbackTransactionAsync();
                    return ActionResponse<Item>.CreateErrorResponse("1", "No Series Found");
                }

                dynData.code = "0";
                dynData.description = "0";
                // The effective date is two days past the current UTC time; a call at 10:00 UTC
                // gives 10:00 UTC two days later.
                dynData.effectivedate=DateTime.UtcNow.AddDays(2);
                dynData.hsncode = "ServiceHSN";
                dynData.hsnid = "0";
                dynData.hsnparentid = "0";
                dynData.taxslab_hsnid ="0";
                dynData.taxslab_hsnparentid = "0";
                dynData.taxslabhsnid = "0";
                dynData.taxslabid = "0";
                // The save runs on a new request that carries only the caller's Identity, not the
                // original request object.
                ActionRequest actionRequest = new ActionRequest {
                    Identity = request.Identity
                };
                var save = await formManager.SaveDynFormAsync(actionRequest, hsnform.Result.FormId, dynData);
                if (save.Status != ResponseStatus.Success)
                {
                    return ActionResponse<Item>.CreateErrorResponse("417", save.Message);
                }
                // The save result is taken as the new record's id and set on an otherwise empty
                // Item.
                item.HSNId = save.Result;
                return ActionResponse<Item>.CreateSuccessResponse("Saved Successfully", item);
            }
            else
            {
                return ActionResponse<Item>.CreateErrorResponse("417","HSN form not found" );
            }
        }
    }
}
