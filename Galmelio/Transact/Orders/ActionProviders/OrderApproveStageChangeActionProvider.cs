/*
 * Checks an order stage change before it is applied and can move the order onward. It loads the
 * target stage by NewId and the order by version guid. Only when the change comes from a task and
 * the target stage has RefStatusId 2 and StageIndex 3, it compares the customer's available limit
 * with the order total. If the limit covers the total, it moves the order to the stage that
 * GetFirstStageAsync returns for the argument 3. Managers are resolved from DependencyConfig on
 * each call, so no state is kept between calls.
 */
namespace Galmelio.Transact.Orders.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Unibase.Platform.Apps.Infos;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Apps.Requests;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;

    using Galmelio.Transact.Automation.Managers;
    using Galmelio.Transact.Orders.Infos;
    using Galmelio.Transact.Orders.Managers;
    using Unibase.Dependency;

    /// <summary>
    /// OrderApproveStageChange provider class
    /// </summary>
    class OrderApproveStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Orders.OrderApproveStageChangeActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "OrderApproveStageChange";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.OrderApproveStageChange;
            }
        }

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj obj)
        {
            string VersionGuid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            IContactDetailManager _contactDetailManager = DependencyConfig.Resolve<IContactDetailManager>();
            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();

            // One SelectRequest serves every read, while ChangeStageAsync is given the original
            // action request.
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            SelectResponse<Stage> stageInfo = await _stageManager.GetStageAsync(srequest, NewId);

            // An unknown target stage id is not rejected: it falls through to the generic success
            // response at the end.
            if (stageInfo.Result != null)
            {
                int orderRefStatusId = stageInfo.Result.RefStatusId;
                // The order is found by the version guid carried on the property object, not by
                // its id.
                SelectResponse<Order> orderInfo = await _orderManager.GetOrderAsync(srequest, VersionGuid);

                if (orderInfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("1", "Order Not Found.");
                }

                ActionResponse<Order> res = new();


                // Changes that do not come from a task skip every check below and go straight to
                // the success response.
                if (obj.IsFromTask)
                {
                    // The "Finance Approval" stage is found by name within the order's installed
                    // app. Only its existence is checked, but a missing stage blocks the change
                    // with an error.
                    SelectResponse<Stage> financeApproval_stage = await _stageManager.GetStageAsync(srequest, orderInfo.Result.InstalledAppId, "Finance Approval");

                    if (financeApproval_stage.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Finance Approval Stage not found");
                    }

                    if (stageInfo.Result.RefStatusId == 2 && stageInfo.Result.StageIndex == 3)
                    {
                        // The limit is looked up by the order's OrganizationId, and the credit
                        // health result is fetched but not read further here.
                        decimal availLimit = await _contactDetailManager.GetAvailableLimitAsync(srequest, orderInfo.Result.OrganizationId);

                        SelectResponse<CreditHealth> health = await _orderManager.GetCustomerCreditHealthAsync(srequest, orderInfo.Result.OrgContactId, orderInfo.Result.OrganizationId);

                        SelectResponse<List<OrderItem>> orderItemsInfo = await _orderManager._GetOrderItemsAsync(srequest, orderInfo.Result.OrderId);
                        decimal orderTotalAmount = new decimal();
                        // Only items with DcQty zero count toward the total. For example, item A
                        // at UnitPrice 10 and Quantity 5 with DcQty 0 adds 50, while item B with
                        // DcQty 1 is skipped, so the total is 50.
                        orderItemsInfo.Result.ForEach(x => { if (x.DcQty == decimal.Zero) orderTotalAmount += (x.UnitPrice * x.Quantity); });

                        // With a limit of 40 against that total of 50, the method returns success
                        // and leaves the order at the target stage without any further move. With
                        // a limit of 60, it goes on to the move.
                        if (availLimit < orderTotalAmount)
                        {
                            return ActionResponse.CreateSuccessResponse("Order Stage Changed Successfully", "");
                        }  
                        SelectResponse<Stage> activeStageInfo = await _stageManager.GetFirstStageAsync(srequest, orderInfo.Result.InstalledAppId, 3);
                        // If no such stage is found, no move is made, but the 404-coded response
                        // below is still returned.
                        if (activeStageInfo.Result != null)
                        {
                            long NewStageId = activeStageInfo.Result.StageId;
                            // When the order already sits at that stage, ChangeStageAsync is not
                            // called at all.
                            if (NewStageId != orderInfo.Result.StageId)
                            {
                                ChangeStage StageReq = new()
                                {
                                    StageId = NewStageId,
                                    InstalledAppId = orderInfo.Result.InstalledAppId,
                                    OldStageId = orderInfo.Result.StageId,
                                    VersionGuid = orderInfo.Result.VersionGuid
                                };

                                ActionResponse stage_res = await _stageManager.ChangeStageAsync(arequest, StageReq);
                                // A failed stage change is reported with code "1" and the stage
                                // manager's own message.
                                if (stage_res.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse.CreateErrorResponse("1", stage_res.Message);
                                }
                            }
                            
                        }                   

                        // The status here is Success, so callers can tell this path from the plain
                        // success responses only by the Code "404".
                        return new ActionResponse
                        {
                            Code = "404",
                            Status = ResponseStatus.Success,
                            Message = "",

                        };
                    }
                }

                return ActionResponse.CreateSuccessResponse("Order Stage Changed Successfully", "");
            }
            return ActionResponse.CreateSuccessResponse("1", "Stage Changed Successfully.");
        }
    }
}
