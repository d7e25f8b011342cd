/*
 * Reacts after a dc document's stage changes, using the RefStatusId of the old and new stages to
 * pick at most one action. Moving into status 5 voids the dc. Moving out of status 5 first rejects
 * the change if restoring the dc would push delivered quantity above the order quantity, then
 * calls the dc manager's stage change. Moving into status 4 sets issystemlock on a dc tied to an
 * order when its Lob and customer app match. The dc is found by the version guid; when none
 * matches, nothing happens and success is returned.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    internal class DcStageChangeActionProvider:BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.DcStageChangeActionProvider";
        public string FormActionName => "DCStageChange";
        public string Description => "Update Stock when stage changed to Void";
        public int ActionType => 2;
        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.DCStageChange;

        /// <summary>
        /// The branches are checked in order, so a change from void to void voids again, and a move
        /// from void to status 4 takes the second branch and never sets the lock.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;

            var _stagemamager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            var _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = new SelectRequest(request.Transaction);
            sRequest.Identity = request.Identity;
            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            var oldstageinfo = await _stagemamager.GetStageAsync(sRequest, OldId);
            var dcinfo = await _dcmanager.GetDcByGuidAsync(sRequest, Versionguid);
            if (dcinfo.Result != null)
            {
                if (stageinfo.Result.RefStatusId == 5)  // status -Void 
                {
                    // Only an Error status from VoidDCAsync stops the change, reported with code
                    // 417 and the manager's message.
                    var res = await _dcmanager.VoidDCAsync(request, dcinfo.Result.DcId, false);
                    if (res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", res.Message);
                    }
                }
                else if (oldstageinfo.Result.RefStatusId == 5)
                {
                    if (dcinfo.Result.OrderId != 0)
                    {
                        var ordermanager = DependencyConfig.Resolve<IOrderManager>();
                        var OrderItemInfo = ordermanager.checkOrderDcCompletedAsync(sRequest, dcinfo.Result.OrderId,0);
                        if(OrderItemInfo.Result!=null)
                        {
                            // The check adds this dc's delivered quantities to the DcQty recorded
                            // for the order. For example, DcQty 80 plus 30 delivered here gives
                            // 110, which exceeds an OrderQuantity of 100 and blocks the change,
                            // while a total of exactly 100 passes.
                            var dcqty = OrderItemInfo.Result.Result["DcQty"];
                            var orderqty = OrderItemInfo.Result.Result["OrderQuantity"];
                            var dciteminfo = _dcmanager.GetDcItemsbydcIdAsync(sRequest, dcinfo.Result.DcId);
                            // If this dc has no items, the order's DcQty is compared unchanged.
                            if (dciteminfo.Result != null && dciteminfo.Result.Result.Count>0)
                                dcqty += dciteminfo.Result.Result.Sum(x => x.DeliveredQty);
                            if (dcqty > orderqty)
                            {
                                return ActionResponse.CreateErrorResponse("417", "Dc Quantity Can't Greater Than Order Quantity.");
                            }
                        }
                    }
                    // Reached for a dc without an order, for an order whose quantities pass the
                    // check, and for an order whose completion lookup returned nothing.
                    var res = await _dcmanager.DcStageChangeAsync(request, dcinfo.Result.DcId);
                    if (res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", res.Message);
                    }
                }
                else if(stageinfo.Result.RefStatusId == 4)
                {
                    if (dcinfo.Result.OrderId != 0)
                    {
                        var _orgmanager = DependencyConfig.Resolve<IOrganizationManager>();
                    var _appmanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                        // Both the installed customer app and the dc's organization must be found;
                        // a missing one returns error code 1 and leaves the dc unlocked.
                        var orgappinfo = await _appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_Crm_Customers_App_Customers");
                        if (orgappinfo.Status == ResponseStatus.Error || orgappinfo.Result == null)
                            return ActionResponse.CreateErrorResponse("1", "Customer App Details Not Found.");

                        var orginfo = await _orgmanager.GetOrganizationAsync(sRequest, dcinfo.Result.OrganizationId);
                        if (orginfo.Status == ResponseStatus.Error || orginfo.Result == null)
                            return ActionResponse.CreateErrorResponse("1", "Customer  Details Not Found.");
                        // The lock is set only when the dc's LobName matches one fixed name,
                        // compared after lowercasing, and the organization belongs to that
                        // installed customer app; otherwise the stage change succeeds without an
                        // update.
                        if (dcinfo.Result.LobName.ToLower() == "mobil" && orginfo.Result.InstalledAppId == orgappinfo.Result.InstalledAppId)
                        {
                            var _values = new Dictionary<string, object> {
                            { "lastupdatedby", request.Identity.UserId },
                            { "lastupdateddate", DateTime.UtcNow },
                            { "issystemlock", true }
                    };
                            var result = await _repository.ExecuteAsync(request, new Unibase.Data.Sql.Update("galmeliotransact_dcs").Values(_values).Where(Unibase.Data.Expressions.Exp.Eq("dcid", dcinfo.Result.DcId)));

                            if (result.Status == ResponseStatus.Error)
                            {
                                return ActionResponse.CreateErrorResponse("417", result.Message);
                            }
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
        /// <summary>
        /// No check runs before a stage change; the method returns null rather than a response
        /// object.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
