/*
 * Handles delivery-challan actions: resetting serial-number stock scans, invoicing challans in
 * bulk or one at a time, creating goods-receipt notes from type-2 challans, and looking up
 * available quantity. Each action builds a SelectRequest from the caller's request for reads. It
 * resolves platform managers from the dependency container on every call and loads the challan
 * through GetDcAsync before acting on it. Invoice and receipt saving goes to SaveInvoiceAsync or
 * the other SaveGRNAsync overload, and some paths run that save through the reminder manager's
 * RunUnibaseTaskAsync under a new request that carries the caller's identity.
 */
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Requests;
using Microsoft.AspNetCore.Http.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Constants;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Series.Constants;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using System.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Automation.Infos;
using Newtonsoft.Json;
using Galmelio.Transact.Automation.Managers;
using System.Linq.Expressions;
using Dc = Galmelio.Transact.Inventory.Infos.Dc;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Undoes the serial-number scans of one challan line, and only when the serial-numbers app
        /// is installed. Every stock row linked to the line through dcstocks gets a status chosen
        /// from the challan type, loses its inward and outward line links and gets the caller as
        /// current in-charge. The links are then deleted and the line's scanned quantity is set to
        /// 0.
        /// </summary>
        [ActionMethod(ApiName = "ChangeSerialNoStage", AppName = "transact", Description = "Change SerialNo Stage", UniqueName = "galmelio_transact_SerialNo_ChangeSerialNoStage", MethodName = "ChangeSerialNoStage", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<ActionResponse<Infos.Stock>> _ChangeSerialNoStageAsync(ActionRequest request, long DcItemId, long DcId, int DcTypeId, bool IsTransfer)
        {
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // A null Result here means the serial-numbers app is not installed. The whole reset is
            // then skipped, yet the method still returns success.
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            // Both stay 0 unless set below. A DcTypeId other than 1 or 2 leaves StockStatusId at
            // 0, and the first-stage lookup runs with that 0.
            long StageId = 0;
            int StockStatusId = 0;


            if (serialNumberAppinfo.Result != null)
            {
                // Type 1 gives status 9 when IsTransfer is set and 1 otherwise. Type 2 gives
                // status 5 whatever IsTransfer is.
                if (DcTypeId == 1)
                {
                    if (IsTransfer)
                    {
                        StockStatusId = 9;
                    }
                    else
                    {
                        StockStatusId = 1;
                    }
                }
                if (DcTypeId == 2)
                {
                    StockStatusId = 5;
                }
                // The stage is the first one the stage manager returns for the serial-numbers app
                // and the chosen status. If none is found, StageId stays 0 and the update writes
                // stageid = 0.
                SelectResponse<Stage> stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, StockStatusId);
                if (stageinfo.Result != null)
                {
                    StageId = stageinfo.Result.StageId;
                }
                // For type-2 transfers the reset is refused if any stock linked to this line
                // already has status 5 or 2. Example: three linked serials with statuses 5, 1 and
                // 1 give stockcount 1, so error 417 is returned before any data changes.
                if (DcTypeId == 2 & IsTransfer)
                {
                    Unibase.Data.Expressions.Exp onexpression = Exp.EqColumns("galmeliotransact_stocks.stockid", "galmeliotransact_dcstocks.stockid");
                    Unibase.Data.Expressions.Exp clause = Exp.Eq("galmeliotransact_dcstocks.DcItemId", DcItemId);
                    clause &= Exp.In("galmeliotransact_stocks.StockStatusId", new List<int> { 5, 2 });
                    Select selectqry = new Select().Columns("count(galmeliotransact_stocks.stockid) as stockcount").From("galmeliotransact_stocks").InnerJoin("galmeliotransact_dcstocks", onexpression).Where(clause);
                    // These parameters are supplied by hand to pair with the values in the clause:
                    // the line id first, then the two status values in the same order as the In
                    // list.
                    List<Parameter> parameters = new List<Parameter>();
                    parameters.Add(new Parameter("@galmeliotransact_dcstocks.DcItemId", DcItemId));
                    parameters.Add(new Parameter("@galmeliotransact_stocks.StockStatusId_0", 5));
                    parameters.Add(new Parameter("@galmeliotransact_stocks.StockStatusId_1", 2));
                    long _Count = 0;
                    var countdt = await GetDataTableAsync(srequest, selectqry, parameters);
                    // A null table or an empty result leaves the count at 0, which lets the reset
                    // go ahead.
                    if (countdt != null && countdt.Rows.Count > 0)
                        _Count = Convert.ToInt64(countdt.Rows[0]["stockcount"].ToString());
                    if (_Count > 0)
                        return ActionResponse<Infos.Stock>.CreateErrorResponse("417", "Serial No is Allocated/Delivered. You can't Change");
                }
                string sql = "";
                // The challan is read only for its ship-from address. If it is not found, no
                // stock, link or line is changed, yet success is still returned.
                SelectResponse<Dc> DcInfo = await GetDcAsync(srequest, DcId);
                if (DcInfo.Result != null)
                {
                    // A non-zero ship-from address also moves each stock's current warehouse to
                    // it. With 0, the warehouse column is left as it was.
                    long BranchId = DcInfo.Result.ShipFromAddressId;
                    if (BranchId != 0)
                        sql = " update galmeliotransact_stocks set stockstatusid=" + StockStatusId.ToString() + ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + request.Identity.UserId.ToString() + ", currentwarehouseid = " + BranchId.ToString() + ",  stageid = " + StageId.ToString() + " from galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + DcItemId.ToString() + " ";
                    else
                        sql = " update galmeliotransact_stocks set stockstatusid=" + StockStatusId.ToString() + ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + request.Identity.UserId.ToString() + ",  stageid = " + StageId.ToString() + " from galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + DcItemId.ToString() + " ";


                    // The stock update joins through galmeliotransact_dcstocks, so it must run
                    // before the dcstocks rows for this line are deleted. Run the other way round,
                    // it would match no rows.
                    ConnectionInfo connection = GetConnectionAsync(request);
                    // Both raw statements run on the connection taken from the request. The
                    // scanned-quantity reset below goes through the repository instead.
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                    string dcstocksdel = " delete from galmeliotransact_dcstocks  where dcitemid=" + DcItemId.ToString() + " ";
                    await _dbContext.ExecuteAsync(connection, dcstocksdel, InstructionType.Text, null);

                    // The scanned quantity is set to 0 whatever it held, so the line no longer
                    // reflects the serials that were just unlinked.
                    Update updatescannedsql = new Update("galmeliotransact_dcitems").Value("scannedqty", 0).Where(Exp.Eq("dcitemid", DcItemId));
                    await _repository.ExecuteAsync(request, updatescannedsql);
                }


            }

            // Returned on every path except the allocated/delivered refusal, including when the
            // app or the challan is missing.
            return ActionResponse<Infos.Stock>.CreateSuccessResponse("SerialNo Deleted Successfully", null);
        }
        /// <summary>
        /// Invoices challans in a date range whose types are set to create an invoice on page load.
        /// It reads the challan app's type flows for that action, keeps the types whose ActionType
        /// is 0, loads the matching challans and saves an invoice for each one with no end stage
        /// and no invoice.
        /// </summary>
        [ActionMethod(ApiName = "schedulersaveinvoice", AppName = "transact", Description = "schedulersaveinvoice", UniqueName = "galmelio_transact_dc_schedulersaveinvoice", MethodName = "schedulersaveinvoice", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "fromdate", ParamName2 = "todate")]
        public async Task<ActionResponse<List<string>>> schedulerSaveInvoiceAsync(ActionRequest request, DateTime FromDate, DateTime ToDate)
        {
            List<string> Resp = new List<string>();
            SelectRequest srequest = SelectRequest.FromRequest(request);

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

            SelectResponse<InstalledApp> appinfo = await _appManager.GetInstalledAppAsync(srequest, AppActions.DC);

            SelectResponse<List<DcTypeFlow>> DcTypeFlowObject = await GetDcTypeFlowListAsync(srequest, DCFlowAction.CreateInvoiceOnPageLoad, appinfo.Result.InstalledAppId);

            if (DcTypeFlowObject != null)
            {
                // Only flow entries with ActionType 0 pass. Their DcTypeId values become the type
                // filter for the challan query.
                List<long> FilterDcInfo = DcTypeFlowObject.Result.Where(dc => dc.ActionType == 0).Select(dc => dc.DcTypeId).ToList();

                SelectResponse<List<Dc>> DcinfoList = await GetDCInfosByDcTypeAsync(srequest, FromDate, ToDate, FilterDcInfo);

                if (DcinfoList != null)
                {
                    foreach (Dc DcInfo in DcinfoList.Result)
                    {
                        // Skipped challans and failed saves still have their id added, because the
                        // save result is not read. Example: five challans found, two already
                        // invoiced, gives the message "5 Auto Invoice Completed".
                        if (DcInfo.Endstageid == 0 && !DcInfo.HasInvoice)
                        {
                            ActionResponse<Dc> saveinvoicemresult = await SaveInvoiceAsync(request, DcInfo);
                        }

                        Resp.Add(DcInfo.DcId.ToString());
                    }

                }



                return ActionResponse<List<string>>.CreateSuccessResponse(Resp.Count.ToString() + " Auto Invoice Completed", Resp);

            }
            // Returned only when the flow lookup itself gives null. An empty challan list instead
            // returns "0 Auto Invoice Completed".
            return ActionResponse<List<string>>.CreateSuccessResponse("No records found For Auto Invoice", Resp);

        }
        /// <summary>
        /// Invoices a single challan when it has no end stage and no invoice. The save runs through
        /// the reminder manager's task runner under a new request that carries the caller's
        /// identity.
        /// </summary>
        public async Task<ActionResponse<string>> AutoInvoice(ActionRequest request, string Description, long DcId, string DataApiLogId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            SelectResponse<Dc> DcInfo = await GetDcAsync(srequest, DcId);
            if (DcInfo.Result != null)
            {
                if (DcInfo.Result.Endstageid == 0 && !DcInfo.Result.HasInvoice)
                {
                    // The new Request copies only the identity from the caller. The runner gets it
                    // together with a delegate to SaveInvoiceAsync, and the runner's result is
                    // discarded.
                    Request newRequest = new Request();
                    newRequest.Identity = request.Identity;
                    ActionRequest newactionRequest = new ActionRequest(newRequest);
                    IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                    _ = await _reminderManager.RunUnibaseTaskAsync(newactionRequest, "Save Invoice ", () => SaveInvoiceAsync(newactionRequest, DcInfo.Result), true, 0);
                }

                // The message uses the billable voucher number and is returned whether or not an
                // invoice save was started.
                return ActionResponse<string>.CreateSuccessResponse(DcInfo.Result.VouchernoBillable + " Auto Invoice Processed", null);

            }
            // A missing challan still gives a success status. The id is joined to the text with no
            // space, so id 42 gives "42Record not found For Auto Invoice".
            return ActionResponse<string>.CreateSuccessResponse(DcId.ToString() + "Record not found For Auto Invoice", null);

        }


        /// <summary>
        /// Moves a challan to the first status-4 stage of its app. For a type-2 challan that no
        /// other challan references yet, it also builds a goods-receipt request from the challan's
        /// lines and queues it. Success is also returned when DcId is 0, and when a type-1 challan
        /// only had its stage changed.
        /// </summary>
        [ActionMethod(ApiName = "save grn", AppName = "transact", Description = "save grn", UniqueName = "galmelio_transact_save_grn", MethodName = "savegrn", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<ActionResponse<Dc>> SaveGRNAsync(ActionRequest request, Requests.Dc Obj)
        {
            // The select request shares the caller's transaction and identity, so the reads here
            // and the rollback below act on the same transaction.
            SelectRequest srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            long DcId = Obj.DcId;

            if (DcId != 0)
            {
                SelectResponse<Infos.Dc> DCResponse = await GetDcAsync(srequest, DcId);

                if (DCResponse.Result != null)
                {
                    // For type-2 challans the stage app is the outward-transfer app when it is
                    // installed, and the challan app otherwise. For other types InstalledAppId
                    // stays 0 and the stage lookup uses 0.
                    long InstalledAppId = 0;
                    if (DCResponse.Result.DcTypeId == 2)
                    {
                        SelectResponse<InstalledApp> DcAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_DC_App_DC");
                        InstalledAppId = DcAppInfo.Result.InstalledAppId;
                        SelectResponse<InstalledApp> OutwardTransferAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_OutwardTransfer_App_OutwardTransfer");
                        if (OutwardTransferAppInfo.Result != null)
                        {
                            InstalledAppId = OutwardTransferAppInfo.Result.InstalledAppId;
                        }
                    }
                    SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, 4);

                    if (stageInfo.Result != null)
                    {
                        // The old stage and version guid come from the challan just read, and
                        // ChangeStageAsync receives them together with the target stage.
                        ChangeStage StageReq = new ChangeStage()
                        {
                            StageId = stageInfo.Result.StageId,
                            InstalledAppId = InstalledAppId,
                            OldStageId = DCResponse.Result.DcStageId,
                            VersionGuid = DCResponse.Result.VersionGuid
                        };
                        ActionResponse stageresult = await stageManager.ChangeStageAsync(request, StageReq);

                        // A stage-change error ends the method with 417 and the stage manager's
                        // message, so no receipt is queued.
                        if (stageresult.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<Dc>.CreateErrorResponse("417", stageresult.Message.ToString());
                        }
                        else
                        {
                            if (DCResponse.Result.DcTypeId == 2)
                            {

                                // If some challan already has this one as its reference, no
                                // receipt is created and the method falls through to success.
                                SelectResponse<Dc> refdcinfo = await GetDcByRefDcIdAsync(srequest, DCResponse.Result.DcId);

                                if (refdcinfo.Result == null)
                                {
                                    IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();
                                    IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
                                    ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

                                    // The receipt form supplies the form id and a default app id.
                                    // The inward-transfer app, when installed, replaces that app
                                    // id for the series and stage lookups.
                                    SelectResponse<Unibase.Platform.Forms.Infos.Form> forminfo = await _formManager.GetFormAsync(srequest, "Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm");
                                    if (forminfo.Result != null)
                                    {
                                        // The queued save runs under this request, which carries
                                        // only the caller's identity.
                                        ActionRequest newactionRequest = new ActionRequest();
                                        newactionRequest.Identity = request.Identity;
                                        long GrnInstalledAppId = forminfo.Result.FormInstalledAppId;

                                        SelectResponse<InstalledApp> InwardTransferAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_InwardTransfer_App_InwardTransfer");
                                        if (InwardTransferAppInfo.Result != null)
                                        {
                                            GrnInstalledAppId = InwardTransferAppInfo.Result.InstalledAppId;
                                        }
                                        // Organization and contact come from the transfer accounts
                                        // of the ship-from address. When there are none, both are
                                        // set to the company id. They are written onto the loaded
                                        // challan object, which is then passed to the save. With a
                                        // ship-from address of 0, both are left as loaded.
                                        if (DCResponse.Result.ShipFromAddressId != 0)
                                        {
                                            SelectResponse<TransaferAccounts> AccountInfo = await GetTransferAccDetailsAsync(srequest, DCResponse.Result.ShipFromAddressId);
                                            if (AccountInfo.Result != null)
                                            {
                                                DCResponse.Result.OrganizationId = AccountInfo.Result.OrganizationId;
                                                DCResponse.Result.OrgContactId = AccountInfo.Result.OrgContactId;
                                            }
                                            else
                                            {
                                                DCResponse.Result.OrganizationId = DCResponse.Result.CompanyId;
                                                DCResponse.Result.OrgContactId = DCResponse.Result.CompanyId;
                                            }
                                        }

                                        // Each challan line is copied as a type-1 direct line with
                                        // flexible quantity and automatic MRP allocation, keeping
                                        // item, packs, pieces, quantities, MRP and unit price.
                                        // Order ids, batch, damaged quantity and line id are set
                                        // to 0.
                                        List<Requests.DcItem> DcItemReq = new List<Requests.DcItem>();
                                        SelectResponse<List<Infos.DcItem>> dciteminfo = await GetDcItemsbydcIdAsync(srequest, DCResponse.Result.DcId);
                                        foreach (Infos.DcItem item in dciteminfo.Result)
                                        {
                                            Requests.DcItem req = new Requests.DcItem
                                            {
                                                ItemId = item.ItemId,
                                                Packs = item.Packs,
                                                Pieces = item.Pieces,
                                                Quantity = item.Quantity,
                                                DeliveredQty = item.DeliveredQty,
                                                OrderItemId = 0,
                                                OrderId = 0,
                                                DamagedQty = 0,
                                                ExchangeDC = false,
                                                MrpId = item.MrpId,
                                                Mrp = item.Mrp,
                                                IsFlexibleQty = true,
                                                IsDirectDc = true,
                                                AutoMRPAllocation = true,
                                                BatchId = 0,
                                                DcTypeId = 1,
                                                DcItemId = 0,
                                                UPrice = item.UPrice
                                            };
                                            DcItemReq.Add(req);
                                        }

                                        // The series is taken from the series settings for lob_id,
                                        // the ship-to branch and the receipt app. If there is no
                                        // setting, the first active series of the receipt app is
                                        // used. A lob_id of 0 skips both lookups and leaves
                                        // SerieId at 0.
                                        long lob_id = DCResponse.Result.LobId;
                                        long SerieId = 0;
                                        if (lob_id != 0)
                                        {
                                            long branchId = DCResponse.Result.ShipToAddressId;
                                            SelectResponse<List<SeriesSetting>> SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(srequest, lob_id, branchId, GrnInstalledAppId);
                                            if (SeriesInfo.Result.Count > 0)
                                            {
                                                SerieId = SeriesInfo.Result[0].SeriesId;
                                            }
                                            else
                                            {
                                                SelectResponse<List<Series>> _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(srequest, 0, GrnInstalledAppId);
                                                if (_SeriesInfo.Result != null)
                                                {
                                                    SerieId = _SeriesInfo.Result[0].SeriesId;
                                                }
                                                else
                                                {
                                                    // Only a null active-series result rolls back the
                                                    // caller's transaction before the "No Series Found"
                                                    // error.
                                                    await request.RollbackTransactionAsync();
                                                    return ActionResponse<Dc>.CreateErrorResponse("1", "No Series Found");
                                                }

                                            }
                                        }

                                        // Drafts go to the first status-1 stage of the receipt
                                        // app. Non-drafts, or drafts with no such stage, pass
                                        // StageId 0.
                                        long StageId = 0;
                                        if (Obj.IsDraft)
                                        {
                                            SelectResponse<Stage> stageinfo = await stageManager.GetFirstStageAsync(srequest, GrnInstalledAppId, 1);
                                            if (stageinfo.Result != null)
                                            {
                                                StageId = stageinfo.Result.StageId;
                                            }
                                        }

                                        // The runner is given the stage app id in InstalledAppId,
                                        // not the receipt app id. Its result is not read, so the
                                        // method reports success either way.
                                        await _reminderManager.RunUnibaseTaskAsync(newactionRequest, "Save GRN ", () => SaveGRNAsync(newactionRequest, DCResponse.Result, DcItemReq, SerieId, forminfo.Result.FormId, StageId), true, InstalledAppId);
                                    }
                                    else
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "GRN Form Not Found");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Returned when no status-4 stage exists for the resolved app.
                        return ActionResponse<Dc>.CreateErrorResponse("417", "Completed Stage not found");
                    }
                }
                else
                {
                    return ActionResponse<Dc>.CreateErrorResponse("417", "DC not found");
                }
            }

            return ActionResponse<Dc>.CreateSuccessResponse("GRN Saved Successfully", null);
        }
        /// <summary>
        /// With a non-zero MrpId it asks for the quantity at that MRP and does not use IsClaim.
        /// With MrpId 0 it asks for the item's overall branch quantity and passes IsClaim on. The
        /// last argument is false in both calls.
        /// </summary>
        public async Task<SelectResponse<decimal>> CheckAvailableQtyAsync(SelectRequest srequest, long ItemId, long BranchId, long MrpId, bool IsClaim)
        {
            IItemManager ItemManager = DependencyConfig.Resolve<IItemManager>();
            if (MrpId != 0)
            {
                return await ItemManager.GetAvailableMRPQtyAsync(srequest, ItemId, BranchId, MrpId, false);
            }
            else
            {

                return await ItemManager.GetAvailableQtyAsync(srequest, ItemId, BranchId, IsClaim, false);


            }
        }
        /// <summary>
        /// Saves an invoice for the challan and then returns the challan with its tax invoice
        /// number. The save's own response is not used for the reply.
        /// </summary>
        public async Task<ActionResponse<Dc>> CreateInvoiceFromDCAsync(ActionRequest request, long DcId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<Dc> DcInfo = await GetDcAsync(srequest, DcId);
            ActionResponse<Dc> saveinvoicemresult = await SaveInvoiceAsync(request, DcInfo.Result);
            // The challan is read again after the save, so TaxinvoiceNo in the message and the
            // returned object reflect what the save wrote.
            DcInfo = await GetDcAsync(srequest, DcId);
            return ActionResponse<Dc>.CreateSuccessResponse(DcInfo.Result.TaxinvoiceNo + " Invoice Created", DcInfo.Result);
        }



    }

}
