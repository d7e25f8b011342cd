/*
 * Handles a document's stage property after it has changed, looking up the new stage and the DC
 * record found by the object's version guid. When the stage has RefStatusId 4 and the DC is a
 * transfer of type 2 that no other DC references yet, it copies the DC's items into a GRN request,
 * picks a series and saves the GRN through the reminder manager's task runner. When the stage is
 * named "Scanning Completed" with RefStatusId 3, it instead compares the scanned serial numbers
 * with the count a SQL query expects, and returns an error if fewer were scanned. In every other
 * case it reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    public class SerialNoCompletedStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.SerialNoCompletedStageChangeActionProvider";

        public string FormActionName => "SerialNoCompletedStage";

        public string Description => "Serial No Completed Stage";

        public int ActionType => 2;

        /// <summary>
        /// The new modifier hides the base class's UniqueId, and the explicit interface member
        /// below returns the same key, so both ways of reaching it agree.
        /// </summary>
        public new UniqueKey UniqueId => Actions.SerialNoCompletedStage;

        UniqueKey IDocPropertyActionProvider.UniqueId => Actions.SerialNoCompletedStage;
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Only the new stage id and the version guid drive the checks below.
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            IStageManager _stagemamager = DependencyConfig.Resolve<IStageManager>();
            IDcManager _dcmanager = DependencyConfig.Resolve<IDcManager>();
            // One SelectRequest, built from the incoming request and sorted by stageid, is reused
            // for every lookup in this method.
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            SortList sl = new SortList()
            {
            new Sort("stageid", SortOrder.Ascending)};
            sRequest.SortBy(sl);
            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            var dcinfo = await _dcmanager.GetDcByGuidAsync(sRequest, Versionguid);
            // This branch always returns, so the scanning check below is reached only when this
            // condition fails.
            if ((stageinfo.Result.RefStatusId == 4) && (dcinfo.Result.IsTransfer == true) && (dcinfo.Result.DcTypeId == 2))
            {
                var refdcinfo = await _dcmanager.GetDcByRefDcIdAsync(sRequest, dcinfo.Result.DcId);
                // A GRN is created only when no DC already references this one by its DcId. If one
                // exists, the method returns success without saving again, so repeated stage
                // changes do not create a second GRN.
                if (refdcinfo.Result == null)
                {
                    IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                    IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();
                    IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
                    ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    long InstalledAppId = 0;
                    // The GRN form supplies the installed app id used for the series lookup and
                    // the form id passed to SaveGRNAsync. If the form is not found, the method
                    // returns an error.
                    var forminfo = await _formManager.GetFormAsync(sRequest, "Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm");
                    if (forminfo.Result != null)
                    {
                        // The GRN is saved under a fresh request that carries only the caller's
                        // identity.
                        var newactionRequest = new ActionRequest()
                        {
                            Identity = request.Identity,
                        };
                        List<Requests.DcItem> DcItemReq = new List<Requests.DcItem>();
                        var dciteminfo = await _dcmanager.GetDcItemsbydcIdAsync(sRequest, dcinfo.Result.DcId);
                        foreach (Infos.DcItem item in dciteminfo.Result)
                        {
                            // Each source line keeps its item and its packs, pieces, quantity and
                            // delivered quantity. Order links, MRP, batch, damaged quantity and
                            // DcItemId are set to 0, and DcTypeId is set to 1.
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
                                MrpId = 0,
                                Mrp = 0,
                                IsFlexibleQty = true,
                                IsDirectDc = true,
                                AutoMRPAllocation = true,
                                BatchId = 0,
                                DcTypeId = 1,
                                DcItemId = 0,
                            };
                            DcItemReq.Add(req);
                        }
                        var lob_id = dcinfo.Result.LobId;
                        // SerieId stays 0 when the DC has no LOB, and that 0 is passed on to
                        // SaveGRNAsync.
                        long SerieId = 0;
                        if (lob_id != 0)
                        {
                            var branchId = dcinfo.Result.ShipToAddressId;
                            // Series settings are matched on the DC's LOB, its ship-to address
                            // used as the branch, and the GRN form's installed app. The first
                            // match is used.
                            var SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(sRequest, lob_id, branchId, forminfo.Result.FormInstalledAppId);
                            if (SeriesInfo.Result.Count > 0)
                            {
                                SerieId = SeriesInfo.Result[0].SeriesId;
                            }
                            else
                            {
                                // Fallback: the first active series for the GRN form's app,
                                // queried with 0L as the first filter.
                                var _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(sRequest, 0L, forminfo.Result.FormInstalledAppId);
                                if (_SeriesInfo.Result != null)
                                {
                                    SerieId = _SeriesInfo.Result[0].SeriesId;
                                }
                                else
                                {
                                    // The incoming request's transaction is rolled back before
                                    // reporting that no series was found.
                                    await request.RollbackTransactionAsync();
                                    return ActionResponse.CreateErrorResponse("1", "No Series Found");
                                }
                            }
                        }
                        // The save runs inside RunUnibaseTaskAsync with the title "Save GRN ", the
                        // true flag and the DC's installed app id. The call is awaited before
                        // success is returned.
                        await _reminderManager.RunUnibaseTaskAsync(newactionRequest, "Save GRN ", async () =>
                        {
                            var resp = await _dcmanager.SaveGRNAsync(newactionRequest, dcinfo.Result, DcItemReq, SerieId, forminfo.Result.FormId, 0);
                            return resp;
                        }, true, dcinfo.Result.DcInstallAppId);
                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("1", "GRN Form Not Found");
                    }

                }



                return ActionResponse.CreateSuccessResponse("Success");
            }
            if (stageinfo.Result.RefStatusId == 3 && stageinfo.Result.StageName == "Scanning Completed")
            {
                var parameters = new List<Parameter>();
                // Expected serial count: each DC line counts only if its item is in a plan of an
                // offer with statusid 1 whose date range covers the DC date. Such a line adds
                // packcount*packs, plus packs again unless packsize and packcount are both 1.
                // Example: packcount 3, packs 2, packsize 5 gives 3*2+2 = 8, while packsize 1,
                // packcount 1, packs 2 gives 2. Coalesce makes the sum 0 when no line matches.
                string selectsql = "select coalesce(sum (CASE WHEN it.packsize = 1::numeric AND it.packcount = 1::numeric THEN it.packcount* dci.packs::numeric ELSE it.packcount* dci.packs::numeric +dci.packs::numeric END),0) AS serialnocountfrom from galmeliotransact_dcitems dci inner join galmeliotransact_items it on it.itemid=dci.itemid inner join galmeliotransact_dcs dcs on dcs.dcid=dci.dcid where dci.itemid in(select pi.itemid from galmeliotransact_planitems pi inner join galmeliotransact_plans pl on pl.planid=pi.planid inner join 	galmeliotransact_offers ofe on ofe.offerid=pl.offerid  where  dcs.dcdate between ofe.fromdate and   ofe.todate and ofe.statusid=1) and dcs.dcid=@dcid";
                Select sql = new Select().FromQuery(selectsql).AllColumns();
                parameters.Add(new Parameter("dcid", dcinfo.Result.DcId));
                var dt = await GetDataTableAsync(sRequest, sql, parameters);
                // The query returns a single aggregate row, so its first cell is the total.
                long TotalSerialNumberCount = Convert.ToInt64(dt.Rows[0][0]);
                long ScannedCount = 0;
                var dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);
                // Scanned counts are summed over the DC's lines, each looked up with the DC's type
                // and transfer flag.
                foreach (Infos.DcItem item in dciteminfo.Result)
                {
                    var stockinfo = await _dcmanager.GetDcSerialNosCountbyDcItemIdAsync(sRequest, item.DcItemId, dcinfo.Result.DcTypeId, dcinfo.Result.IsTransfer);
                    ScannedCount = ScannedCount + stockinfo.Result.ScannedSerialNos;
                }
                // An equal or higher scanned count passes; only a shortfall returns error code
                // 417.
                if (ScannedCount < TotalSerialNumberCount)
                {
                    return ActionResponse.CreateErrorResponse("417", "Please Scan All Serial Numbers");

                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// No check runs before the change; all handling is in OnChangedAsync.
        /// </summary>
        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
