/*
 * Voids a DC or GRN record together with its item lines, moves all of a record's item lines to
 * status 3, and scraps one stock serial number. VoidDCAsync loads the record and refuses to void
 * if it is invoiced and the call is not part of invoicing. It may check stock per item, then sets
 * each item to status 4 and moves its serial numbers through _ChangeSerialNoStageAsync. It then
 * moves the header to the first status-5 stage, refreshes a linked order's delivered quantities
 * and commits. DcStageChangeAsync and ScrappedSNoAsync write inside the caller's transaction and
 * never commit or roll back themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Platform.Objects;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Helpers;
using Unibase.Platform.Apps.Infos;
using System.Web;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;

using Dc = Galmelio.Transact.Inventory.Infos.Dc;
namespace Galmelio.Transact.Inventory.Managers
{

    internal partial class DcManager : Unibase.Platform.Managers.BaseManager_Ext, IDcManager
    {
        /// <Summary>
        /// VoidDCAsync
        /// </Summary>
        [ActionMethod(ApiName = "void dc", ParamName1 = "dcid", ParamName2 = "isinvoice", AppName = "transact", Description = "void dc", UniqueName = "galmelio_transact_Dcs_VoidDc", MethodName = "voiddc", ModuleName = "dcs", PackageName = "galmelio")]
        public async Task<ActionResponse<Dc>> VoidDCAsync(ActionRequest request, long DcId,bool IsInvoice)
        {
            // Everything below, the order refresh too, runs in one transaction; it is committed or
            // rolled back here only when this method started the transaction.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    // The managers are resolved per call from the dependency container rather than
                    // held as fields.
                    var _OrderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
                    var _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
                    var sRequest = SelectRequest.FromRequest(request);
                    var dcinfo = await GetDcAsync(sRequest, DcId);
                    // Only used for error text: DcTypeId 1 or 3 gives "GRN"; 2, 4 or a missing
                    // record gives "DC".
                    var DcTypeName =(dcinfo.Result != null && (dcinfo.Result.DcTypeId == 1 || dcinfo.Result.DcTypeId == 3)) ? "GRN" : "DC";
                    // An invoiced record can only be voided when IsInvoice is true; otherwise this
                    // returns 417 before anything is written.
                    if (dcinfo.Result != null && dcinfo.Result.InvoiceId != 0 && !IsInvoice)
                    {
                        return ActionResponse<Dc>.CreateErrorResponse("417", DcTypeName+" has Invoice,You Can't Change Stage to Void");
                    }
                    // When the record is not found, nothing is updated and the method still
                    // reaches the success response below.
                    if (dcinfo.Result != null)
                    {
                        // Types 2 and 4 take stock from the ship-from address, others from the
                        // ship-to address; this branch drives both the setting lookup and the
                        // availability check.
                        var BranchId = dcinfo.Result.ShipToAddressId;
                        // Types 3 and 4 are passed to the availability check as claims.
                        var IsClaim = false;
                        bool checkavailbility = true;
                        if (dcinfo.Result.DcTypeId ==2 || dcinfo.Result.DcTypeId == 4)
                            BranchId = dcinfo.Result.ShipFromAddressId;
                        if (dcinfo.Result.DcTypeId == 3 || dcinfo.Result.DcTypeId == 4)
                            IsClaim = true;
                        // Types 2 and 4 read the sales availability setting, all other types the
                        // purchase one, both scoped by LobId and the branch chosen above.
                        var Settingname = "Galmelio_Extension_Transact_Orders_Setting_Purchase_CheckAvailability";
                        if (dcinfo.Result.DcTypeId == 2 || dcinfo.Result.DcTypeId == 4)
                            Settingname= "Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability";
                        var Settinginfo = await _OrderManager.GetSettingByLobIdAsync(sRequest, Settingname, dcinfo.Result.LobId, BranchId);

                        // A missing setting turns the check on; any value other than exactly "Yes"
                        // (case-sensitive) turns it off.
                        checkavailbility = (Settinginfo.Result == null) ? true : (Settinginfo.Result.SettingValue == "Yes") ? true : false;
                        var dciteminfo = await GetDcItembydcIdAsync(sRequest, DcId);
                        if (dciteminfo.Result != null && dciteminfo.Result.Count>0)
                        {

                            // Each item is updated as it is checked, so an error return for a
                            // later item leaves earlier items updated in the open transaction;
                            // they are only committed by reaching the commit below.
                            foreach (var item in dciteminfo.Result)
                            {
                                if (checkavailbility)
                                {
                                    // Available quantity is looked up per item for the branch, MRP
                                    // and claim flag.
                                    var QuantityInfo = await CheckAvailableQtyAsync(sRequest, item.ItemId, BranchId, item.MrpId, IsClaim);
                                    if (IsInvoice && (dcinfo.Result.DcTypeId == 3 || dcinfo.Result.DcTypeId == 1))
                                    {
                                        // When voiding from an invoice, the item's delivered-in
                                        // quantity is subtracted first, e.g. 10 available minus 12
                                        // delivered-in gives -2, which fails the test below.
                                        QuantityInfo.Result = QuantityInfo.Result - item.In_DeliveredQty;
                                    }
                                    // A negative quantity only blocks types 1 and 3; for types 2
                                    // and 4 the looked-up quantity leads to no error.
                                    if ((dcinfo.Result.DcTypeId == 3 || dcinfo.Result.DcTypeId == 1) && QuantityInfo.Result < 0)
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "Stock Delivered For this  " + item.ItemName + ". You Can't Change Stage to Void");
                                    }
                                }

                                // Status 4 is the value this method writes for voided item lines;
                                // DcStageChangeAsync writes 3 instead.
                                var values = new Dictionary<string, object>
                                   {
                                       { "lastupdatedby", request.Identity.UserId },
                                       { "lastupdateddate", DateTime.UtcNow },
                                       { "dcitemstatusid", 4 }
                                   };

                                var dcresult = new Unibase.Data.Sql.Update("galmeliotransact_dcitems").Values(values).Where(Exp.Eq("dcitemid", item.DcItemId));
                                await _repository.ExecuteAsync(request, dcresult);


                              
                                // Serial numbers of the item are moved using the record's id, type
                                // and IsTransfer flag; a failure stops the loop and returns 417
                                // with that message.
                                var res = await _ChangeSerialNoStageAsync(request, item.DcItemId, dcinfo.Result.DcId, dcinfo.Result.DcTypeId, dcinfo.Result.IsTransfer);
                                if (res.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse<Dc>.CreateErrorResponse("417", res.Message.ToString());
                                }


                            }

                        }
                        // The header is only moved when its stage status is not already 5, which
                        // keeps a repeated void from rewriting the stage.
                        if (dcinfo.Result.StageStatusId != 5)
                        {
                            // The target is the first stage with status 5 in the record's own
                            // installed app; its Result is used without a null check.
                            var StageInfo = await _stageManager.GetFirstStageAsync(sRequest, dcinfo.Result.DcInstallAppId, 5);
                            var _values = new Dictionary<string, object>
                                   {
                                       { "lastupdatedby", request.Identity.UserId },
                                       { "lastupdateddate", DateTime.UtcNow },
                                       { "stageid", StageInfo.Result.StageId }
                                   };

                            var _dcresult = new Unibase.Data.Sql.Update("galmeliotransact_dcs").Values(_values).Where(Exp.Eq("dcid", dcinfo.Result.DcId));
                            var dcresult = await _repository.ExecuteAsync(request, _dcresult);
                        }

                        // Order delivered quantities are recomputed in the same transaction, before
                        // the commit, so they see the voided lines; an OrderId of 0 means no linked order.
                        if(dcinfo.Result.OrderId!=0)
                        {
                            var refreshOrderInfo = await _OrderManager.Update_DeliveredQtyAsync(request, dcinfo.Result.OrderId);
                            if (refreshOrderInfo.Status == ResponseStatus.Failure)
                            {
                                // When an outer caller owns the transaction, rollback is left to
                                // that caller and only the error is returned.
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                return ActionResponse<Dc>.CreateErrorResponse("1", refreshOrderInfo.Message);
                            }
                        }
                        // Reached only when every item and the order refresh succeeded.
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                        
                    }
                    // The success response carries no record, and is returned for a missing record
                    // as well.
                    return ActionResponse<Dc>.CreateSuccessResponse("Success", null);
                }
                catch (Exception ex)
                {
                    throw ex;

                }

            }
        }

        /// <summary>
        /// Sets every item line of the record to status 3, without touching the header, serial
        /// numbers or stock, and without starting or ending a transaction.
        /// </summary>
        public async Task<ActionResponse<Dc>> DcStageChangeAsync(ActionRequest request, long DcId)
        {
            // The select request is built on request.Transaction so reads see rows already written
            // in the caller's transaction.
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var dcinfo = await GetDcAsync(sRequest, DcId);
            if (dcinfo.Result != null)
            {

                var dciteminfo = await GetDcItembydcIdAsync(sRequest, DcId);
                if (dciteminfo.Result != null && dciteminfo.Result.Count > 0)
                {

                    foreach (var item in dciteminfo.Result)
                    {

                        // Only status and audit columns change; quantities are left as they are.
                        var values = new Dictionary<string, object>
                                   {
                                       { "lastupdatedby", request.Identity.UserId },
                                       { "lastupdateddate", DateTime.UtcNow },
                                       { "dcitemstatusid", 3 }
                                   };

                        var dcresult = new Unibase.Data.Sql.Update("galmeliotransact_dcitems").Values(values).Where(Exp.Eq("dcitemid", item.DcItemId));
                        await _repository.ExecuteAsync(request, dcresult);


                    }
                }
            }
                // Success is returned whether or not the record or its items were found.
                return ActionResponse<Dc>.CreateSuccessResponse("Success", null);
        }
        /// <Summary>
        /// scrapedsnoAsync
        /// </Summary>
        [ActionMethod(ApiName = "scrappedsno", AppName = "transact", Description = "scrapped sno", UniqueName = "galmelio_transact_generatemastercode_scrappedsno", MethodName = "scrappedsno", ModuleName = "generatemastercode", PackageName = "galmelio")]
        public async Task<ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>> ScrappedSNoAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.Stock obj)
        {

            // Reads join the caller's transaction; this method neither begins, commits nor rolls
            // one back.
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();

            // The stock row supplies the serial number's current stage and version for the change
            // below.
            var stockinfo = await GetStockbyStockIdAsync(srequest, obj.StockId);
            if (stockinfo.Result == null )
            {
                return ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>.CreateErrorResponse("417", "stock not found");
            }
            // The Scrapped stage is looked up in the installed serial-number app, so a missing app
            // returns 417 before any stage lookup.
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            if (serialNumberAppinfo.Result == null )
            {
                return ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>.CreateErrorResponse("417", " SerialNo App not found");
            }
            var _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            var stageStatus = "Scrapped";
                // The stage is found by the name "Scrapped" within that app; a missing stage
                // returns 417 and nothing is written.
                var stageinfo = await _stageManager.GetStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, stageStatus);
                if (stageinfo.Result == null )
                {
                    return ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>.CreateErrorResponse("417", " Scrapped stage not found");
                }
            // The stock's current VersionGuid and StageId are passed as the record and old stage,
            // with the Scrapped stage as the new one.
            var ChangeStage = new ChangeStage()
            {
                VersionGuid = stockinfo.Result.VersionGuid,
                OldStageId = stockinfo.Result.StageId,
                StageId = stageinfo.Result.StageId,
                InstalledAppId = serialNumberAppinfo.Result.InstalledAppId
            };
            var stageresult = await _stageManager.ChangeStageAsync(request, ChangeStage);

            // A failed stage change returns code "1" with the stage manager's message.
            if (stageresult.Status == ResponseStatus.Failure)
            {
                return ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>.CreateErrorResponse("1", stageresult.Message);
            }
            // The stock returned is the copy read before the change, so its StageId still holds
            // the old stage.
            return ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>.CreateSuccessResponse("Serial No Scrapped Successfully.", stockinfo.Result);
        }
    }
}
