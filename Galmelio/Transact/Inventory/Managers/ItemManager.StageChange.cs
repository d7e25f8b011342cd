/*
 * Moves items returned by an integration service to the first stage of the items app. StageChange
 * resolves the installed app and its first stage, then runs the "items_stagechange" service. For
 * each item it returns, the method writes that stage id and a status of 2 to the item's row
 * through the shared repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers;

internal partial class ItemManager : BaseManager, IItemManager
{
    public async Task<ActionResponse> StageChange(ActionRequest request)
    {
		IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
		var selectRequest = SelectRequest.FromRequest(request);
		var appResponse= await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Items_App_Items");
		var installedAppid = appResponse.Result.InstalledAppId;
		
		IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
		// The stage lookup needs the installed app id from the previous call, so the app lookup
		// must run first.
		var stageResponse = await stageManager.GetFirstStageAsync(selectRequest, installedAppid, 3);
		var stageId = stageResponse.Result.StageId;

        ExecuteService executeServiceRequest = new ExecuteService();
		IIntegratorManager integratorManager = DependencyConfig.Resolve<IIntegratorManager>();
        var responese = await integratorManager.ExecuteRequestByServiceCodeAsync(request, "items_stagechange", executeServiceRequest);

        // If the service reports an error, the method stops before any row is saved and returns
        // code "417" with the service message.
        if (Equals(responese.Status, ResponseStatus.Error))
            return ActionResponse.CreateErrorResponse("417", responese.Message, null);

        var str = responese.Result.ToString();
        // The service result is parsed as JSON and iterated as a sequence of objects, each read
        // for an itemid.
        dynamic result = JToken.Parse(str);
        var scriptOutput = new List<long> { };
        foreach (var item in result)
        {
            scriptOutput.Add(item.itemid == null ? 0L : (long)Convert.ToInt64(item.itemid));

            // Items whose id is null or zero are skipped, so their rows get no stage update.
            if (item.itemid == 0 || item.itemid == null)
                continue;

            bool isnew = false;
            // IsNewEntity false, with itemid as the key column, makes the save an update of the
            // existing row for this item.
            EntityOptions options = new EntityOptions
            {
                Id = item.itemid,
                IsIdentity = true,
                IsNewEntity = isnew,
                TableName = "galmeliotransact_items",
                PkColumn = "itemid"
            };
            dynamic data = new Dictionary<string, object>();
            data.Add("itemid", Convert.ToInt64(item.itemid));
            data.Add("stageid", stageId);
            data.Add("statusid", 2);

            // Saves are awaited one at a time, in the order the service returned the items.
            var returnData = await _repository.SaveAsync(request, options, data);
        }

        return ActionResponse.CreateSuccessResponse("Success");
    }
}
