/*
 * Validates an order's move to a new stage before the change is applied, returning an error
 * response to block it. A Void target is delegated to the order manager's void validation. Any
 * other target is rejected when the order has no items, unless that target is the Created status.
 */
using System;
   using System.Threading.Tasks;
   using Unibase.Dependency;
   using Unibase.Platform.Apps.Managers;
   using Unibase.Platform.Apps.Infos;
   using Unibase.Platform.Data;
   using Unibase.Platform.Forms.Managers;
   using Unibase.Platform.Forms.Providers;
   using Unibase.Platform.Keys;
   using Unibase.Platform.Templates.Managers;
   using Galmelio.Transact.Orders.Managers;
   using Unibase.Platform.Forms.Infos;
   using Unibase.Platform.Objects.Managers;
   using Unibase.Helpers.NumberHelper;
   using Galmelio.CRM.Companies.Managers;
   using Galmelio.CRM.Companies.Infos;
   using Galmelio.Transact.Orders.Infos;
   using Unibase.Platform.Templates.Infos;
   using Unibase.Platform.Forms.Constants;
   using Newtonsoft.Json;
   using Galmelio.Paybacks.Infos;
   using Unibase.Platform.Common.Managers;
   using System.Text.Json;
   using Newtonsoft.Json.Linq;
   using OrderStage = Galmelio.Transact.Orders.Enums.OrderStatus;
namespace Galmelio.Transact.Providers.ActionProviders.Orders
{
    /// <summary>
    /// The provider is registered as a rules-based document property action, under the
    /// OrderStageChange name and key.
    /// </summary>
    internal class OrderStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderStageChangeActionProvider";
        public string FormActionName => "OrderStageChange";
        public string Description => "To check whether DC or Invoice Exists for Order before changing to Void Stage";
        public int ActionType => (int)ProviderType.RulesBased;
        public UniqueKey UniqueId => Actions.OrderStageChange;

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        /// <summary>
        /// NewId is the target stage id. A null stage lookup lets the change through with a success
        /// response.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj obj)
        {

            string VersionGuid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest srequest = SelectRequest.FromRequest(arequest);

            var stageInfo = await _stageManager.GetStageAsync(srequest, NewId);

            if (stageInfo.Result != null)
            {
                int OrderRefStatus = stageInfo.Result.RefStatusId;
                var OrdersInfo = await _orderManager.GetOrderAsync(srequest, VersionGuid);
                // A missing response or a missing order blocks the change with an error.
                if (OrdersInfo == null || OrdersInfo.Result == null)
                    return ActionResponse.CreateErrorResponse("1", $"Order Not Found.");
                var res = new ActionResponse<Order>();
                // A change started from a task is allowed only when the order's current
                // RefStatusId is 2.
                if (obj.IsFromTask)
                {
                    if (OrdersInfo.Result.RefStatusId != 2)
                    {
                        return ActionResponse.CreateErrorResponse("1", $"Stage Not Changed");
                    }
                }

                if (OrderRefStatus == (int)OrderStage.Void)
                {
                    res = await _orderManager.ValidateVoidOrderAsync(arequest, OrdersInfo.Result.OrderId);
                }
                else
                {
                    var orderItemsInfo = await _orderManager._GetOrderItemsAsync(srequest, OrdersInfo.Result.OrderId);
                    // With zero items, a move to Created passes, while a move to any other status
                    // is rejected.
                    if (orderItemsInfo.Result.Count == 0 && OrderRefStatus != (int)OrderStage.Created)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Without Items Order Cannot be Confirmed");
                    }
                }
                // Only the void validation assigns res, and its error message is passed back
                // unchanged as the blocking error.
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("1", res.Message);
                }

                return ActionResponse.CreateSuccessResponse($"Order Stage Changed Successfully", "");
            }
            return ActionResponse.CreateSuccessResponse("1", "Stage Changed Successfully.");
        }
    }
}
