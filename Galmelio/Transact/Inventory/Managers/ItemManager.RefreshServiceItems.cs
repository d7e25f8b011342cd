/*
 * Makes sure an item group named ServiceItemGroups exists and returns its id inside an Item. It
 * fetches the item-group create form by name, then reuses the group if it already exists.
 * Otherwise it takes the first active series for the form's installed app, fills dynamic form data
 * and saves it through the form manager. Missing form, missing series or save errors return error
 * responses.
 */
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        async Task<ActionResponse<Item>> IItemManager.RefreshServiceItemsAsync(ActionRequest request)
        {
            var sr = SelectRequest.FromRequest(request);
            var i = new Item();
            var fMgr = DependencyConfig.Resolve<IFormManager>();
            var sMgr = DependencyConfig.Resolve<ISeriesManager>();
            dynamic dynData = new System.Dynamic.ExpandoObject();
            // The form supplies FormInstalledAppId for the series lookup and FormId for the save;
            // if it is not found, the method returns error 417.
            var res = await fMgr.GetFormAsync(sr, "Galmelio_Extension_Transact_ItemGroups_App_ItemGroups_CreateForm");
            if (res.Result != null)
            {
                // Reusing an existing group means repeated calls create it only once.
                var res2 = await this.GetItemGroupsAsync(sr, "ServiceItemGroups");
                if (res2.Result == null)
                {
                    var res3 = await sMgr.GetActiveSeriesListAsync(sr, 0, res.Result.FormInstalledAppId);
                    if (res3.Result != null)
                    {
                        // Only the first active series in the list is used.
                        dynData.seriesid = res3.Result[0].SeriesId;
                    }
                    else
                    {
                        // Only this error path rolls back the request's transaction, and it
                        // returns code "1".
                        await request.RollbackTransactionAsync();
                        return ActionResponse<Item>.CreateErrorResponse("1", "No Series Found");
                    }
                    // Every field goes to the form as a string, with "0" in each id field.
                    dynData.code = "0";
                    dynData.description = "";
                    dynData.isparent = "false";
                    dynData.itemgroupid = "0";
                    dynData.itemgroupname = "ServiceItemGroups";
                    dynData.metergroupid = "0";
                    dynData.tariffgroupid = "0";
                    dynData.shortcode = "Ser";

                    // The save runs under a new request that carries only the caller's Identity.
                    var pr = await fMgr.SaveDynFormAsync(new ActionRequest { Identity = request.Identity }, res.Result.FormId, dynData);
                    if (pr.Errors != null && pr.Errors.Count > 0)
                    {
                        return ActionResponse<Item>.CreateErrorResponse("417", "Product Group-" + pr.Errors.Message);
                    }
                    else
                    {
                        // The save result is taken as the new group's id.
                        i.ItemGroupId = pr.Result;
                    }
                }
                else
                {
                    i.ItemGroupId = res2.Result.ItemGroupId;
                }
            }
            else
            {
                return ActionResponse<Item>.CreateErrorResponse("417", "ItemGroup form not found");
            }
            // On success, ItemGroupId is the only value set on the returned Item.
            return ActionResponse<Item>.CreateSuccessResponse("Saved Successfully", i);
        }
    }
}
