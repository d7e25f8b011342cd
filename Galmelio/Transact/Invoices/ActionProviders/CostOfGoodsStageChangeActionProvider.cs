/*
 * Reacts to a change of an invoice's stage, reading the invoice by the version guid in the action
 * object. OnChangingAsync can refuse the move: going to Final needs invoice confirmation to
 * succeed, and going to Void is refused when a coupon linked to one of the invoice's Dc stock
 * records sits in a stage named Redeemed; otherwise the invoice is voided. OnChangedAsync compares
 * the old and new stages and registers a cost-of-goods save to run on commit. Both methods resolve
 * their managers on each call.
 */
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using System;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Managers;

using StageStatus = Unibase.Data.StageStatuses;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    class CostOfGoodsStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.CostOfGoodsStageChangeActionProvider";

        public string FormActionName => "CostOfGoodsStageChange";

        public string Description => "To CostOfGoodsStageChange";

        public int ActionType => 2; //PostAction

        public UniqueKey UniqueId => Actions.CostOfGoodsStageChange;
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var stagemamager = DependencyConfig.Resolve<IStageManager>();
            var  _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = new SelectRequest(request.Transaction)
            { Identity = request.Identity };

            var info = await manager.GetInvoiceByGuidAsync(sRequest,
                    Versionguid.ToString());

            var iteminfo = await manager.GetInvoiceItemsAsync(sRequest,
                     info.Result.InvoiceId);
           

            // Each stage's RefStatusId decides the branch, and a stage lookup with no result
            // leaves that status at Draft. Example: with a missing old stage and a Final new
            // stage, the move counts as Draft to Final, so the save is scheduled.
            var newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            
            var oldstageinfo = await stagemamager.GetStageAsync(sRequest, OldId);
            var stagestatus = (int)StageStatus.Draft;
            var oldstagestatus = (int)StageStatus.Draft;


            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;

            }

            if (oldstageinfo.Result != null)
            {
                oldstagestatus = oldstageinfo.Result.RefStatusId;

            }

            var newactionRequest = new ActionRequest { Identity = request.Identity };
            var appUniqueName = "";
           
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            // Only two moves schedule the save: Draft to Final, and a move into Void from any
            // stage. Final to Final, Draft to Draft, and Void back to Draft schedule nothing.
            if ((int)oldstagestatus == (int)StageStatus.Draft && (int)stagestatus == (int)StageStatus.Final)

            {
                
                // Both branches register the same deferred call. It runs from OnCommit with a new
                // request holding only the caller's identity, and the invoice is turned back into
                // a request through ToRequest.
                request.Transaction.OnCommit(() => manager.SaveCOGAsync(newactionRequest, info.Result.ToRequest(info), new System.Collections.Generic.List<InvoiceItem>()));
            }
            else if ((int)stagestatus == (int)StageStatus.Void)
            {
                request.Transaction.OnCommit(() => manager.SaveCOGAsync(newactionRequest, info.Result.ToRequest(info), new System.Collections.Generic.List<InvoiceItem>()));
            }


            // Success is returned whether or not a save was registered.
            return ActionResponse.CreateSuccessResponse("Success");


        }
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var jmanager = DependencyConfig.Resolve<Accounting.Managers.IVoucherManager>();
            var stagemamager = DependencyConfig.Resolve<IStageManager>();
            var  _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = new SelectRequest(request.Transaction)
            { Identity = request.Identity };

            var info = await manager.GetInvoiceByGuidAsync(sRequest,
                    Versionguid.ToString());
        
            // Only the target stage matters here. Its status defaults to Draft when the stage is
            // not found, which falls to the default case and lets the change through.
            var newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            var stagestatus = (int)StageStatus.Draft;

            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;

            }

            // DisableEventLog is set on the caller's own request. It therefore stays set for the
            // confirm and void calls below and for any later use of this request.
            request.DisableEventLog = true;
            switch (stagestatus)
            {
                case (int)StageStatus.Final:

                    // Confirmation runs before the stage is stored. Any failure it reports stops
                    // the move to Final.
                    var confirmResult = await manager.ConfirmInvoiceAsync(request, Versionguid.ToString(), true);
                    if (confirmResult.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("1", confirmResult.Message);
                    break;


                // The coupon check walks from the invoice to its Dc, then to the Dc items, then to
                // each item's stocks. It is skipped when the invoice has no Dc (DcId of 0) or the
                // Dc is not found, and the void still goes ahead.
                case (int)StageStatus.Void:
                    
                    if (info.Result != null)
                    {
                        if (info.Result.DcId != 0) 
                        {
                            var dcinfo = await _dcmanager.GetDcAsync(sRequest, info.Result.DcId);


                            if (dcinfo.Result != null)
                            {
                                var dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);


                                foreach (var item in dciteminfo.Result)
                                {
                                    var dcstocksinfo = await _dcmanager.GetDcStocksbydcItemIdAsync(sRequest, item.DcItemId);
                                    if (dcstocksinfo.Result.Count > 0)
                                    {
                                        foreach (var data in dcstocksinfo.Result)
                                        {
                                            var exp = sRequest.Filter();
                                            var parameters = new System.Collections.Generic.List<Unibase.Data.Parameter>();
                                            var postresultType = exp & Exp.Eq("refid1", data.StockId);
                                            var postexptype1 = postresultType & Exp.Eq("isredeemed", true);
                                            // For each stock, the view is filtered by the
                                            // request's base filter plus refid1 equal to the stock
                                            // id and isredeemed equal to true. The parameter names
                                            // match the column names used in the expression.
                                            var select = new Unibase.Data.Sql.Select().Columns("stageid").From("vw_galmeliopaybacks_coupons_activeinfo").Where(postexptype1);
                                            parameters.Add(new Unibase.Data.Parameter("refid1", data.StockId));
                                            parameters.Add(new Unibase.Data.Parameter("isredeemed", true));
                                            var res = await GetDataTableAsync(sRequest, select, parameters);
                                            if (res.Rows.Count > 0)
                                            {
                                                // Only the first matching row is read. Its stageid
                                                // is parsed from text and looked up so that the
                                                // stage name can be compared.
                                                var StageId = System.Convert.ToInt64(res.Rows[0]["stageid"].ToString());
                                                var stagemanagerinfo = await stagemamager.GetStageAsync(sRequest, StageId);
                                                // The comparison is exact and case-sensitive. The
                                                // first redeemed coupon found ends the method with
                                                // code 417, so no later stock is checked and the
                                                // invoice is not voided.
                                                if (stagemanagerinfo.Result.StageName == "Redeemed")
                                                {
                                                    return ActionResponse.CreateErrorResponse("417", "Coupons are Redeemed. You Can't Change Stage to Void");
                                                }
                                            }
                                        }
                                    }
                                
                                }
                            }
                        }
                    }
                   
                    // Voiding runs only after every stock has passed the coupon check. An error
                    // from it is returned as error code 1 with the manager's message.
                    var result = await manager.VoidInvoiceAsync(request, info.Result.InvoiceId);
                    if (result.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("1",result.Message);

                    break;
                // Any other target status, including Draft, passes with no action.
                default:
                    break;
            }

            return ActionResponse.CreateSuccessResponse("Success");


        }
    }
}
