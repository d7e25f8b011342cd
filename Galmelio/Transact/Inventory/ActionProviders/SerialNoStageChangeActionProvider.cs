/*
 * Reacts after a serial number's stage changes; only a move into a stage whose status is Scrapped
 * does anything. It finds the stock row by version guid and rejects the change with a 417 error
 * while a DcStock row ties that stock to a Dc. For a SerialNo stock, it releases every child stock
 * back to Available under the serial number app's Active stage, then marks the stock itself
 * Scrapped. For an Item stock with no parent, it moves the stock's coupons to the coupon app's
 * Scrapped stage and re-stages the stock, but only when an UnRedeemed coupon references it. All
 * lookups and updates share the caller's transaction through the request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Enums;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;
using StageStatus = Unibase.Data.StageStatuses;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Exposes its identity through the constant properties below; all real work happens in
    /// OnChangedAsync, after the stage has changed.
    /// </summary>
    internal class SerialNoStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.SerialNoStageChangeActionProvider";
        public string FormActionName => "SerialNoStage";
        public string Description => "Serial No Stage";
        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.SerialNoStage;

        /// <summary>
        /// Gives a 417 error response when the scrap must be refused, and a success response in
        /// every other case. That includes the cases where nothing is changed: the stage is not
        /// found, it is not a Scrapped stage, or no stock matches the version guid.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            // Services are resolved on each call. sRequest carries the caller's transaction and
            // identity, so these lookups read inside the same transaction that the later updates
            // write to.
            IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();
            IDcManager _dcmanager = DependencyConfig.Resolve<IDcManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            // NewId is the id of the stage the document is moving into; its RefStatusId decides
            // whether any work is done.
            SelectResponse<Stage> stageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            if (stageinfo.Result != null)
            {
                // For example, a move to a stage whose RefStatusId equals StageStatus.Active skips
                // everything and returns success.
                if (stageinfo.Result.RefStatusId == (int)StageStatus.Scrapped)
                {
                    // Stock is located by the document's version guid; when no row matches, the
                    // method falls through to success without updating anything.
                    SelectResponse<Stock> stock = await _dcmanager.GetStockbyVersionguidAsync(sRequest, Versionguid);
                    if (stock.Result != null)
                    {
                        SelectResponse<List<DcStock>> dcstocks = await _dcmanager.GetDcStocksbyStockIdAsync(sRequest, stock.Result.StockId);
                        // Only the first DcStock row is read. Any row at all blocks the scrap
                        // before an update runs, and the Dc's IsTransfer flag picks which of the
                        // two messages is returned.
                        if (dcstocks.Result.Count > 0)
                        {
                            SelectResponse<DcItem> dcitem = await _dcmanager.GetDcItemAsync(sRequest, dcstocks.Result[0].DcItemId);
                            SelectResponse<Dc> dc = await _dcmanager.GetDcAsync(sRequest, dcitem.Result.DcId);
                            if (dc.Result != null)
                            {
                                if (dc.Result.IsTransfer)
                                    return ActionResponse.CreateErrorResponse("417", "Stock in trnasit exist in " + dc.Result.DcNo + ". You Can't Change Stage to Scrap");
                                else
                                    return ActionResponse.CreateErrorResponse("417", "Stock allocated in " + dc.Result.DcNo + ". You Can't Change Stage to Scrap");
                            }
                        }

                        // Only SerialNo and Item stock types are handled; any other type passes
                        // through to success unchanged.
                        if (stock.Result.StockTypeId == (int)StockType.SerialNo)
                        {
                            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                            // The Scrapped stage for the parent stock and the Active stage for its
                            // children both come from the serial number app's stage list.
                            SelectResponse<Stage> Scrappedinfo = await stagemamager.GetFirstStageAsync(sRequest, serialNumberAppinfo.Result.InstalledAppId, (int)StageStatus.Scrapped);
                            SelectResponse<Stage> actstageinfo = new SelectResponse<Stage>();
                            if (serialNumberAppinfo.Result != null)
                            {
                                actstageinfo = await stagemamager.GetFirstStageAsync(sRequest, serialNumberAppinfo.Result.InstalledAppId, (int)StageStatus.Active);
                                // These are the stocks whose parent is the stock being scrapped.
                                // Each one is updated separately, by its own stockid.
                                SelectResponse<List<Stock>> ItemStockInfo = await _dcmanager.GetStocksbyParentStockIdAsync(sRequest, stock.Result.StockId);
                                if (ItemStockInfo.Result.Count > 0)
                                {
                                    foreach (Stock item in ItemStockInfo.Result)
                                    {
                                        // Each child is detached from its parent: both Dc item
                                        // links are cleared, the parent id and name are reset, the
                                        // status becomes Available, the current user becomes the
                                        // one in charge, and the stage becomes Active.
                                        var stock_values = new Dictionary<string, object>
                                        {
                                            { "lastupdatedby", request.Identity.UserId },
                                            { "OutwardDcItemId", 0 },
                                            { "InwardDCItemId", 0 },
                                            { "lastupdateddate", DateTime.UtcNow },
                                            { "stockstatusid", (int)StockStatus.Available },
                                            { "currentparentid", 0 },
                                            { "currentparentname", "" },
                                            { "currentinchargeid", request.Identity.UserId },
                                            { "stageid", actstageinfo.Result.StageId }
                                        };
                                        Update stockres = new Update("galmeliotransact_stocks").Values(stock_values).Where(Exp.Eq("stockid", item.StockId));
                                        ActionResponse response = await _repository.ExecuteAsync(request, stockres);
                                    }
                                }

                                // The parent stock is marked Scrapped only after its children are
                                // released. Its stageid falls back to 0 when the serial number app
                                // has no Scrapped stage.
                                var stock_res = new Dictionary<string, object>
                                    {
                                        { "lastupdatedby", request.Identity.UserId },
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "stockstatusid", (int)StockStatus.Scrapped },
                                        { "currentinchargeid", request.Identity.UserId },
                                        { "stageid", (Scrappedinfo.Result== null ? 0: Scrappedinfo.Result.StageId) }
                                    };
                                    Update res = new Update("galmeliotransact_stocks").Values(stock_res).Where(Exp.Eq("stockid", stock.Result.StockId));
                                    ActionResponse result = await _repository.ExecuteAsync(request, res);


                            }
                        }
                        else if (stock.Result.StockTypeId == (int)StockType.Item)
                        {
                            // An Item serial that still sits inside a parent is refused. Its
                            // current status name comes from Enum.GetName, which returns null for
                            // a value not defined in StockStatus, and that null adds nothing to
                            // the message.
                            if (stock.Result.CurrentParentId != 0)
                            {
                                return ActionResponse.CreateErrorResponse("417", "Serial No is " + Enum.GetName(typeof(StockStatus), stock.Result.StockStatusId) + " You Can't Scrap Item Serial No");
                            }
                            else
                            {
                                List<Parameter> parameters = new List<Parameter>();
                                IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                                // The filter matches the coupon rows that reference this stock
                                // through refid1 and are still in the UnRedeemed stage.
                                Exp filter = Exp.Eq("refid1", stock.Result.StockId);
                                filter &= Exp.Eq("stagename", "UnRedeemed");

                                Select sql = new Select()
                                  .From("galmeliopaybacks_coupons_active")
                                  .AllColumns()
                                  .Where(filter);

                                // These parameter values are passed alongside the rendered SQL
                                // text, and their names match the two filter columns.
                                parameters.Add(new Parameter("@refid1", stock.Result.StockId));
                                parameters.Add(new Parameter("@stagename", "UnRedeemed"));
                                DataTable dt = await _dbContext.GetTableAsync(base.GetConnectionAsync(request), sql.ToString(), InstructionType.Text, parameters);
                                // The coupon and stock updates run only when at least one
                                // UnRedeemed coupon row exists. With no such row, an Item stock is
                                // left as it is and success is returned.
                                if (dt != null)
                                {
                                    if (dt.Rows.Count>0)
                                    {
                                        SelectResponse<InstalledApp> couponinstalledresult = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Paybacks_Coupons_Coupons_App_Coupons");
                                       
                                        var stageStatus = "Scrapped";
                                        // The coupon app's stage is looked up by the status name.
                                        // When it is not found, stageid stays 0 and stagename
                                        // stays empty, and those values are still written.
                                        SelectResponse<Stage> couponstageInfo = await stagemamager.GetStageByStageStatusAsync(sRequest, couponinstalledresult.Result.InstalledAppId, stageStatus);
                                        object cpnstageId = 0;
                                        string stagename = "";
                                        if (couponstageInfo.Result != null)
                                        {
                                            cpnstageId = couponstageInfo.Result.StageId;
                                            stagename = couponstageInfo.Result.StageName;
                                        }

                                        var cpn_values = new Dictionary<string, object>();
                                        cpn_values.Add("lastupdatedby", request.Identity.UserId);
                                        cpn_values.Add("lastupdateddate", DateTime.UtcNow);
                                        cpn_values.Add("stagename", stagename);
                                        cpn_values.Add("stageid", cpnstageId);

                                        // Both the active coupon table and the main coupon table
                                        // get the same values. The filter here is on refid1 alone,
                                        // so every coupon row of this stock is re-staged, not only
                                        // the UnRedeemed ones.
                                        Update cpnactres = new Update("galmeliopaybacks_coupons_active").Values(cpn_values).Where(Exp.Eq("refid1", stock.Result.StockId));
                                        ActionResponse response = await _repository.ExecuteAsync(request, cpnactres);
                                        Update cpnres = new Update("galmeliopaybacks_coupons").Values(cpn_values).Where(Exp.Eq("refid1", stock.Result.StockId));
                                        response = await _repository.ExecuteAsync(request, cpnres);

                                        SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                                        SelectResponse<Stage> scrpstageinfo = new SelectResponse<Stage>();
                                        if (serialNumberAppinfo.Result != null)
                                        {
                                            scrpstageinfo = await stagemamager.GetFirstStageAsync(sRequest, serialNumberAppinfo.Result.InstalledAppId, (int)StageStatus.Scrapped);
                                            // The Item stock is set Available with no parent and
                                            // put in the serial number app's Scrapped stage. This
                                            // differs from the SerialNo branch, which sets its
                                            // status to Scrapped.
                                            var stock_values = new Dictionary<string, object>
                                            {
                                                { "lastupdatedby", request.Identity.UserId },
                                                { "lastupdateddate", DateTime.UtcNow },
                                                { "stockstatusid", (int)StockStatus.Available },
                                                { "currentparentid", 0 },
                                                { "currentinchargeid", request.Identity.UserId },
                                                { "stageid", scrpstageinfo.Result.StageId }
                                            };
                                            Update stockres = new Update("galmeliotransact_stocks").Values(stock_values).Where(Exp.Eq("stockid", stock.Result.StockId));
                                            ActionResponse stresponse = await _repository.ExecuteAsync(request, stockres);

                                        }
                                    }
                                }
                            }
                            

                        }
                    }
                }
            }
            // Reached by every path that is not refused, including the paths that perform no
            // update.
            return ActionResponse.CreateSuccessResponse("Success");

        }

        /// <summary>
        /// The pre-change hook does no validation and returns null instead of a response task.
        /// </summary>
        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
