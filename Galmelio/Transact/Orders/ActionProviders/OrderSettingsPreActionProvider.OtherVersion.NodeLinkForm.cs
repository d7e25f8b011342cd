/*
 * Checks and applies stage rules for an order when its settings form action runs, reporting each
 * outcome through an alert on the form response. The order is loaded first. A default stage id is
 * then chosen from the order settings, using the settings node's parent link and the node's type.
 * Once that stage is known, and if the order's nodes include a category node, the stage code
 * decides what happens: CREATED or OPEN is rejected, and ACCEPTED is pushed to related asset
 * request or work order orders. Failures come back as failed alerts inside a success response,
 * while exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Links.Managers;
using Unibase.Platform.Objects.Infos;
using Unibase.Platform.Templates.Managers;
using Galmelio.Transact.Orders.Managers;
using Unibase.Platform.Users.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Nodes.Managers;
using Unibase.Platform.Objects.Managers;
using Unibase.Helpers.HttpHelper;
using Unibase.Platform.Apps.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.Logging;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Common.Constants;
using Unibase.Platform.Users.Infos;
using Unibase.Platform.Nodes.Infos;
using Unibase.Platform.Forms.Constants;
using Newtonsoft.Json;
using Unibase.Platform.Common.Helpers;
using Unibase.Platform.Common.Managers;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Common.Bots;
using Unibase.Platform.Forms.Managers.Services;
using Galmelio.CRM.Companies.Managers.Services;
using Unibase.Platform.Core.Managers;
using Unibase.Platform.Permissions.Managers;
using Unibase.Platform.Permissions.Constants;
using Unibase.Platform.Objects.Infos.Datum;
using Galmelio.Transact.Orders.Infos.Serializer;
using Unibase.Platform.Templates.Constants;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public partial class OrderSettingsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public new async Task<ActionResponse<FormActionResponse>> ExecuteAync(ActionRequest request, FormActionObj obj)
        {
            try
            {
                // Every manager is resolved from one factory bound to this request, so they all
                // share its context.
                IDependencyFactory depFactory = DependencyFactory.Bind((Request)request);
                ITemplateManager _tmplManager = depFactory.Resolve<ITemplateManager>();
                IOrderManager _orderManager = depFactory.Resolve<IOrderManager>();
                ILinkManager _linkManager = depFactory.Resolve<ILinkManager>();
                IObjectManager _ObjectManager = depFactory.Resolve<IObjectManager>();
                IStageManager _stageManager = depFactory.Resolve<IStageManager>();
                ICompanyManager _companyManager = depFactory.Resolve<ICompanyManager>();
                ICoreManager _coreManager = depFactory.Resolve<ICoreManager>();
                IAppManager _appManager = depFactory.Resolve<IAppManager>();
                IUserManager _userManager = depFactory.Resolve<IUserManager>();
                IFormManager _FormManager = depFactory.Resolve<IFormManager>();
                IPermissionManager _PermissionManager = depFactory.Resolve<IPermissionManager>();

                // Read calls take this SelectRequest, while app, link and update calls take the
                // original ActionRequest.
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // The response starts as a success alert with no message. Each failure branch
                // overwrites the alert type and message and returns early, so reaching the end
                // returns this unchanged.
                var res = new FormActionResponse
                {
                    ShowAlert = true,
                    AlertType = AlertType.Success,
                    AlertMessage = string.Empty,
                };
                // An empty ParamAppVersionGuid skips every check and returns the untouched success
                // response.
                if (obj.ParamAppVersionGuid != string.Empty)
                {
                    // The order is looked up by obj.VersionGuid, not by the parameter guid checked
                    // above.
                    var orderInfo = await _orderManager.GetOrderAsync(srequest, obj.VersionGuid);
                    var userInfo = await _userManager.GetUserAsync(srequest, request.UserId);
                    if (orderInfo.Result != null)
                    {
                        // Zero means no default stage has been found yet and is tested after the
                        // lookup. orderId is reused here to hold the order setting id taken from
                        // the link.
                        long stageId = 0;
                        long orderId = 0;
                        // Without a settings node reference, stageId stays 0 and the action fails
                        // at the stage check below.
                        if (obj.ParamNodeVersionGuid != Guid.Empty.ToString() && obj.ParamNodeVersionGuid != null)
                        {
                            var orderSettingsNode = await _coreManager.GetNodeAsync(srequest, obj.ParamNodeVersionGuid);


                            if (orderSettingsNode.Result != null)
                            {
                                if (orderInfo.Result != null)
                                {
                                    var orderAppInfo = await _appManager.GetAppAsync(request, orderInfo.Result.ObjectId);
                                    // The chain runs from the settings node to its parent node,
                                    // then to the link that points at that parent. The link's
                                    // SecondObjectId is the key for the order settings record.
                                    var orderAppSettingsNode = await _coreManager.GetNodeAsync(srequest, orderSettingsNode.Result.ParentNodeId);

                                    var orderAppLinkinfo = await _linkManager.GetLinkByPointerAsync(request, orderAppSettingsNode.Result.NodeId);
                                    if (orderAppLinkinfo.Result != null)
                                    {
                                        orderId = Convert.ToInt64(orderAppLinkinfo.Result.SecondObjectId);
                                        var orderAppSettingInfo = await _orderManager.GetOrderSettingAsync(srequest, orderId);
                                        if (orderAppSettingInfo.Result != null)
                                        {
                                            // The node type picks which default stage applies: 1
                                            // selects DefaultOrderStageId, 2
                                            // DefaultSalesOrderStageId, 3 DefaultQuoteStageId and
                                            // 4 DefaultSalesQuoteStageId, while any other type
                                            // gives 0. For example, a node of type 3 takes
                                            // DefaultQuoteStageId.
                                            stageId = orderSettingsNode.Result.NodeType == 1 ? orderAppSettingInfo.Result.DefaultOrderStageId : orderSettingsNode.Result.NodeType == 2 ? orderAppSettingInfo.Result.DefaultSalesOrderStageId :
                                            orderSettingsNode.Result.NodeType == 3 ? orderAppSettingInfo.Result.DefaultQuoteStageId : orderSettingsNode.Result.NodeType == 4 ? orderAppSettingInfo.Result.DefaultSalesQuoteStageId : 0;
                                        }


                                    }

                                }
                            }
                        }
                        // The missing stage is reported as a failed alert inside a success
                        // response, so the form shows the message instead of raising an error.
                        if (stageId == 0)
                        {
                            res.ShowAlert = true;
                            res.AlertType = AlertType.Failed;
                            res.AlertMessage = "Please Add and Save Order Stages in Settings under Order Products";
                            return ActionResponse.CreateSuccessResponse(res);
                        }
                        var orderApp = await _appManager.GetAppAsync(srequest, orderInfo.Result.ObjectId);
                        // These are all nodes of the order's version. They are used both to find
                        // the category node and, later, to find the stage and order nodes.
                        var orderNodeInfo = await _coreManager._GetNodesAsync(srequest, orderInfo.Result.VersionGuid, Includes.Node);
                        // The category node is the first non-root node with the category crud id
                        // whose alias is not "ItemCategory", and its child Nodes are taken. If
                        // none is found, the stage checks are skipped and the success response is
                        // returned.
                        var categoryNode = orderNodeInfo.Result.Where(x => x.ParentNodeId != 0 && x.NodeCrudId == AppSettings.appCategoryNode && x.NodeAlias != "ItemCategory").Select(y => y.Nodes).FirstOrDefault();
                        if (categoryNode != null)
                        {
                            // A stage code of CREATED or OPEN blocks the action. The message names
                            // the object of the first node in the list.
                            if (_stageManager.GetStageCodeByIdAsync(srequest, stageId).Result == AppSettings.CREATED_Status
                           || _stageManager.GetStageCodeByIdAsync(srequest, stageId).Result == AppSettings.OPEN_Status)
                            {
                                res.ShowAlert = true;
                                res.AlertType = AlertType.Failed;
                                res.AlertMessage = orderNodeInfo.Result[0]._Object.Name + " Stage Cannot be Changed";
                                return ActionResponse.CreateSuccessResponse(res);
                            }

                            // Only an ACCEPTED stage goes on to update the orders linked through
                            // related apps. Any other code falls through to the success response.
                            if (_stageManager.GetStageCodeByIdAsync(srequest, stageId).Result == AppSettings.ACCEPTED_Status)
                            {
                                var appInfo = await _appManager._GetAppIdAsync(srequest, obj.AppVersionGuid);
                                // The related apps are the RelatedApps system links of the app
                                // identified by obj.AppVersionGuid, and each link's SecondObjectId
                                // is an app id.
                                var relatedAppLinkInfo = await _linkManager._GetSingleLinkAsync(srequest, appInfo.Result, null, null, SystemLinks.RelatedApps);
                                if (relatedAppLinkInfo.Result != null)
                                {
                                    var appIds = relatedAppLinkInfo.Result.Select(x => (long)x.SecondObjectId).ToList();
                                    var appObjs = await _appManager._GetAppListAsync(srequest, x => appIds.Contains(x.ObjectId));
                                    if (appObjs.Result != null)
                                    {
                                        // The first related app named as the asset request app or
                                        // the work order app decides which set of related orders
                                        // is loaded.
                                        var relatedApp = appObjs.Result.Where(x => x.Name == AppSettings.AssetRequestAppName || x.Name == AppSettings.WorkOrderAppName).FirstOrDefault();
                                        if (relatedApp != null)
                                        {
                                            // This starts as an empty response, so when neither
                                            // branch assigns it, Result stays unset and the loop
                                            // below does not run.
                                            SelectResponse<List<Orders.Infos.Order>> orderRequests = new SelectResponse<List<Orders.Infos.Order>>();
                                            if (relatedApp.Name == AppSettings.AssetRequestAppName)
                                            {
                                                orderRequests = await _orderManager._GetInAssetRequestAsnyc(srequest, orderInfo.Result.OrderId);
                                            }
                                            else if (relatedApp.Name == AppSettings.WorkOrderAppName)
                                            {
                                                orderRequests = await _orderManager._GetInWorkOrdersAsnyc(srequest, orderInfo.Result.OrderId);
                                            }
                                            if (orderRequests.Result != null)
                                            {
                                                foreach (var orderId2 in orderRequests.Result)
                                                {
                                                    // The stage node is the non-root node aliased as the
                                                    // stage. The order node is the one aliased ab_order.
                                                    var orderId2Stage = orderNodeInfo.Result.Where(x => x.NodeAlias == AppSettings.stage && x.ParentNodeId != 0).FirstOrDefault();
                                                    var order_Node = orderNodeInfo.Result.Where(x => x.NodeAlias == AppSettings.ab_order).FirstOrDefault();
                                                    // The update payload pairs the ab_order node with
                                                    // the related order's id, written as a string.
                                                    var OrderNodeList = new List<_Node>() {
                                                new _Node {
                                                    NodeId = order_Node.NodeId,
                                                    Value = orderId2.OrderId.ToString()
                                                }
                                            };
                                                    // The data is written under this order's version
                                                    // guid, keyed by the stage node.
                                                    var orderData = await _orderManager.UpdateOrderDataAsync(request, orderId2Stage.NodeId, orderInfo.Result.VersionGuid, OrderNodeList);
                                                    // The first failed update stops the loop with a
                                                    // failed alert. Related orders handled in earlier
                                                    // iterations keep their changes.
                                                    if ((object)orderData == null) {
                                                        res.ShowAlert = true;
                                                        res.AlertType = AlertType.Failed;
                                                        res.AlertMessage = "Stage CHange in References are Not Changed...";
                                                        return ActionResponse.CreateSuccessResponse(res);
                                                    }
                                                    SelectResponse<Stage> StageInfo = new SelectResponse<Stage>();
                                                    // The ACCEPTED stage is looked up only for users
                                                    // whose object type is 7. For anyone else
                                                    // StageInfo.Result stays unset and the related
                                                    // order's stage is not changed.
                                                    if (userInfo.Result._ObjectType == 7)
                                                    {
                                                        StageInfo = await _stageManager._GetStageAsync(srequest, x => x.StageCode == "ACCEPTED");
                                                    }
                                                    if (StageInfo.Result != null)
                                                    {


                                                        // Moves the related order to the ACCEPTED stage,
                                                        // passing the stage id as a string.
                                                        var changedStageData = await _orderManager.ChangeOrderStageAsync(request, orderId2.OrderId, StageInfo.Result.StageId.ToString());
                                                        if ((object)changedStageData == null) {
                                                            res.ShowAlert = true;
                                                            res.AlertType = AlertType.Failed;
                                                            res.AlertMessage = "Stage CHange in References are Not Changed...";
                                                            return ActionResponse.CreateSuccessResponse(res);
                                                        }

                                                    }
                                                }

                                            }

                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                return ActionResponse.CreateSuccessResponse(res);
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so the caller still
                // receives the failure.
                DependencyConfig.Resolve<ILog>().LogError(ex);
                throw;
            }
        }
    }
}
