/*
 * Before a stage change is applied, this code loads the target stage by its id and the item by its
 * version guid. If the target stage has status id 2, it updates the item's row to turn off its
 * purchasable flag and to record the acting user and the current UTC time. Both lookups share one
 * select request, built from the caller's transaction and identity. Nothing happens after the
 * change.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Forms.Providers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.ActionProviderss
{
    class ItemsStageChangePreActionProvider : BaseManager_Ext, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.ItemsStageChangePreActionProvider";

        public string FormActionName => "ItemsStageChange";

        public string Description => "Items Stage Change";

        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.ItemStageChange;

        /// <summary>
        /// Returns null, so no work or response follows a completed stage change.
        /// </summary>
        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            //Am trying to get the stagename and statusid
            IStageManager _stagemanager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest s = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            SelectResponse<Stage> stage2 = _stagemanager.GetStage(s, NewId);

            IItemManager _manager = DependencyConfig.Resolve<IItemManager>();
            // The async lookup is blocked on synchronously because this method returns a plain
            // ActionResponse.
            SelectResponse<Item> itm2 = _manager.GetItemsByGuidAsync(s, Versionguid).GetAwaiter().GetResult();
            // If either the item or the stage is not found, the update is skipped and success is
            // still reported.
            if (itm2.Result != null)
            {
                if (stage2.Result != null)
                {
                    // Only a status id of 2 triggers the update; any other status leaves the item
                    // untouched.
                    if (stage2.Result.RefStatusId == 2)
                    {
                        // The item id is written back with the value the where clause matches, so
                        // it stays unchanged.
                        Dictionary<string, object> fields = new Dictionary<string, object>
                            {
                            { "lastupdatedby", request.Identity.UserId},
                            { "lastupdateddate", DateTime.UtcNow},
                            { "purchasable", false},
                            { "itemid", itm2.Result.ItemId }
                        };
                        Update query = new Update("galmeliotransact_items").Values(fields)
                        .Where(Exp.Eq("itemid", itm2.Result.ItemId));

                        ActionResponse res = _repository.Execute(request, query);
                    }
                }
            }           
            // Success is returned whether or not the update ran, and it carries the item lookup
            // response.
            return ActionResponse.CreateSuccessResponse("Success", itm2);
        }
    }
}
