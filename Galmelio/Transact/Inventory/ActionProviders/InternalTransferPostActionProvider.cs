/*
 * Builds a goods receipt from a transfer delivery record when the record is posted, unless a
 * receipt already exists. ExecuteAsync loads the record by its primary key and checks whether
 * another record already refers back to it. If not, it copies the record's lines into new direct
 * items and picks a series and a Draft stage for the receipt form. It then hands the save to the
 * reminder manager as a task. Other records pass through with a success response that carries only
 * the primary key, and errors return when the receipt form or a series cannot be found.
 */
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using System.Dynamic;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Series.Managers;
using DcTypeEnum = Galmelio.Transact.Inventory.Enums.DcType;
using DcItem = Galmelio.Transact.Inventory.Requests.DcItem;



namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// A post-type form action tied to the GRNTransfer key; the members below only return constants
    /// apart from ExecuteAsync.
    /// </summary>
    internal class InternalTransferPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.InternalTransferPostActionProvider";
        public string FormActionName => "GRN Transfer";

        public string Description => "Internal Transfer Post ActionProvider";

        public UniqueKey UniqueId { get { return Actions.GRNTransfer; } }
        public int ActionType => (int)FormActionTypeEnum.Post;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.GRNTransfer };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            // The default primary key value is the id of the record loaded below, and it is echoed
            // back as PkValue in both success responses.
            var pkValue = providerObject.DefaultPKValue;

            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = SelectRequest.FromRequest(request);
            var controlResult = new ActionResponse<ExpandoObject>();

            var dcinfo = await _dcmanager.GetDcAsync(sRequest, pkValue);

            
            // Only transfer records of the PDC type get a receipt; a missing record, a
            // non-transfer or any other type takes the else branch and succeeds with nothing
            // saved.
            if (dcinfo.Result != null && dcinfo.Result.IsTransfer == true && dcinfo.Result.DcTypeId == (int)DcTypeEnum.PDC)
            {
                var refdcinfo = await _dcmanager.GetDcByRefDcIdAsync(sRequest, dcinfo.Result.DcId);
                // A record whose reference points at this one means a receipt already exists, so
                // posting again creates no second receipt and just returns success.
                if (refdcinfo.Result == null)
                {
                    var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                    var _formManager = DependencyConfig.Resolve<IFormManager>();
                    var _ruleManager = DependencyConfig.Resolve<IRuleManager>();
                    var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    long InstalledAppId = 0;
                    // The receipt form is found by a fixed name; its FormInstalledAppId drives the
                    // series and stage lookups, and its FormId is passed to the save.
                    var forminfo = await _formManager.GetFormAsync(sRequest, "Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm");
                    if (forminfo.Result != null)
                    {
                        // The save runs under a fresh request that carries only the caller's
                        // identity.
                        var newactionRequest = new ActionRequest { Identity = request.Identity };
                        List<DcItem> DcItemReq = new List<DcItem>();
                        var dciteminfo = await _dcmanager.GetDcItemsbydcIdAsync(sRequest, dcinfo.Result.DcId);
                        foreach (var item in dciteminfo.Result)
                        {
                            // Each copied line keeps only item, quantity and price fields; order links,
                            // batch, MRP and damage values are reset so the receipt stands alone
                            // as a direct DC.
                            var req = new DcItem
                            {
                                ItemId = item.ItemId,
                                Packs = item.Packs,
                                Pieces = item.Pieces,
                                Quantity = item.Quantity,
                                DeliveredQty = item.DeliveredQty,
                                UPrice = item.UPrice,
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
                                DcTypeId = (int)DcTypeEnum.DC,
                                DcItemId = 0
                            };
                            DcItemReq.Add(req);
                        }
                        long lob_id = dcinfo.Result.LobId;
                        long SerieId = 0;

                        // With a line-of-business id of zero no series is looked up, and the save
                        // goes ahead with SerieId still 0.
                        if (lob_id != 0)
                        {
                            long branchId = dcinfo.Result.ShipToAddressId;
                            // The branch used for the series rule is the record's ship-to address
                            // id; when several settings match, the first one wins.
                            var SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(sRequest, lob_id, BranchId: branchId, InstalledAppId: forminfo.Result.FormInstalledAppId);
                            if (SeriesInfo.Result.Count > 0)
                            {
                                SerieId = SeriesInfo.Result[0].SeriesId;
                            }
                            else
                            {
                                // With no rule-based series, the first active series for the
                                // form's installed app is used instead.
                                var _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(sRequest, 0, forminfo.Result.FormInstalledAppId);
                                if (_SeriesInfo.Result != null && _SeriesInfo.Result.Count > 0)
                                {
                                    SerieId = _SeriesInfo.Result[0].SeriesId;
                                }
                                else
                                {
                                    // The caller's transaction is rolled back before the error is
                                    // returned, so nothing done so far under that request is kept.
                                    await request.RollbackTransactionAsync();
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "No Series Found");
                                }
                            }
                        }

                        long StageId = 0;

                        var _stageManager = DependencyConfig.Resolve<IStageManager>();
                        var StageInfo = await _stageManager.GetStagesAsync(sRequest, forminfo.Result.FormInstalledAppId);
                        if (StageInfo.Result != null)
                        {
                            if (StageInfo.Result.Count > 0)
                            {
                                // Only a stage named exactly "Draft" is used. If the stage list is
                                // null or empty, or has no Draft entry, StageId stays 0. If
                                // several stages are named Draft, the first one wins.
                                var DraftStageId = StageInfo.Result.Where(x => x.StageName == "Draft").Select(x => x.StageId).ToList();
                                if (DraftStageId.Count > 0)
                                {
                                    StageId = DraftStageId[0];
                                }
                            }
                        }
                        // The save runs as a task with the loaded record, the copied lines, the
                        // chosen series, form and stage, the flag true and the record's install
                        // app id. The success response below is built the same way whatever the
                        // save returns.
                        await _reminderManager.RunUnibaseTaskAsync(newactionRequest, "Save GRN ", async () => await _dcmanager.SaveGRNAsync(newactionRequest, dcinfo.Result, DcItemReq, SerieId, forminfo.Result.FormId, StageId: StageId), true, dcinfo.Result.DcInstallAppId);
                    }
                    else
                    {
                        // Without the receipt form no receipt can be built, so the post fails with
                        // code "1".
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "GRN Form Not Found");
                    }
                }
                // This response covers both a newly saved receipt and one that already existed;
                // only its "Success" message sets it apart from the pass-through response below.
                var returnresponse = new FormActionResponse();
                returnresponse.Obj = null;
                returnresponse.PkValue = pkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
            }
            else
            {
                var actionres = new FormActionResponse();
                actionres.Obj = null;
                actionres.PkValue = pkValue;
                // Records that need no receipt still succeed, with an empty message and no object.
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("", actionres);
            }
            
        }
    }
}
