/*
 * Runs after a coupon generation form is saved. It queues coupon creation only when no stock is
 * yet linked to the record and coupon offers exist for its item. Before queuing, it moves the
 * record to the stage with status 2. The queued GenerateSerialNo opens its own transaction,
 * creates inward serial-number stock for the generated quantity and turns that stock into coupons
 * through the scheme manager. It then moves the record to the stage with status 3, or, on an
 * exception, rolls back, sets the stage with status 4 and rethrows. GenerateSerialNoAsync does the
 * same work without the failure handling.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Galmelio.Paybacks.Infos;
using Unibase.Dependency;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Reminders.Managers;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponGenerationWithoutGRNPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Paybacks.Providers.ActionProviders.CouponGenerationWithoutGRNPostActionProvider"; } }
        public string FormActionName { get { return "Coupon Generation Without GRN Post Action Provider"; } }
        public string Description { get { return "Coupon Generation Without GRN Post Action Provider"; } }
        public UniqueKey UniqueId { get { return Actions.CouponGenerationWithoutGRNPostActionProvider; } }
        public int ActionType { get { return 2; } }
        /// <summary>
        /// Same steps as GenerateSerialNo but with no try/catch, so an exception leaves the
        /// record's stage as it was instead of moving it to status 4.
        /// </summary>
        public async Task<ActionResponse> GenerateSerialNoAsync(ActionRequest request, CouponGeneration CouponGeneration, List<CouponOffer> offers, int Count)
        {
            // A new request carrying only the caller's Identity, so the transaction begun next
            // belongs to this work rather than to the form request.
            ActionRequest arequest = new ActionRequest { Identity = request.Identity };
            using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync())
            {
                IDcManager dcManager = DependencyConfig.Resolve<IDcManager>();
                ISchemeManager schememanager = DependencyConfig.Resolve<ISchemeManager>();
                IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();
                // The branch comes from the identity's "branchid" setting, converted to long.
                // Count serials are created as inward stock with CouponGenerationId as their
                // reference, which is what the lookup below reads back.
                ActionResponse<Stock> generation = await dcManager.GenerateSerialNosWithoutDcAsync(arequest, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue), CouponGeneration.ItemId, Count, CouponGeneration.CouponGenerationId, StockType.inward);
                SelectRequest srequest = SelectRequest.FromRequest(arequest);
                if (CouponGeneration != null)
                {
                    // Stock is read back by the same reference id used above, so coupons are built
                    // from the serials linked to this generation.
                    SelectResponse<List<Stock>> stck = await dcManager.GetStocksbyRefIdAsync(srequest, CouponGeneration.CouponGenerationId);
                    ActionResponse cpns = await schememanager.GenerateCouponsAsync(arequest, offers, stck.Result, CouponGeneration.CreatedDate);
                }
                // Looks up the first stage with status 3 in the record's installed app. If none
                // exists, the stage is not updated, but the transaction is still committed below.
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> CompleteStage = await stagemamager.GetFirstStageAsync(srequest, CouponGeneration.InstalledAppId, 3);
                if (CompleteStage.Result != null)
                {

                    Dictionary<string, object> UpdateValues = new Dictionary<string, object> { { "lastupdatedby", request.Identity.UserId }, { "lastupdateddate", DateTime.UtcNow }, { "stageid", CompleteStage.Result.StageId } };
                    var CgRes = new Update("galmeliopaybacks_coupongenerations").Values(UpdateValues).Where(Exp.Eq("coupongenerationid", CouponGeneration.CouponGenerationId));
                    ActionResponse response = await _repository.ExecuteAsync(arequest, CgRes);
                }
                // Commits only when this request opened the transaction. A transaction begun
                // elsewhere is left for its owner to finish.
                if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("You will get notification once coupons generated");
        }
        /// <summary>
        /// Used as the background task queued by ExecuteAsync. Wrapping the work in try/catch lets
        /// a failure be recorded on the coupon generation record before the exception reaches the
        /// task runner.
        /// </summary>
        private async Task<ActionResponse> GenerateSerialNo(ActionRequest request, CouponGeneration CouponGeneration, List<CouponOffer> offers, int Count)
        {
            ActionRequest arequest = new ActionRequest { Identity = request.Identity };
            using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync())
            {
                IDcManager dcManager = DependencyConfig.Resolve<IDcManager>();
                ISchemeManager schememanager = DependencyConfig.Resolve<ISchemeManager>();
                IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();
                SelectRequest srequest = SelectRequest.FromRequest(arequest);
                try
                {

                    // Count becomes the number of serials created. For example, a
                    // generatedquantity of 50 asks for 50 inward stock rows referenced to the
                    // generation id.
                    ActionResponse<Stock> result = await dcManager.GenerateSerialNosWithoutDcAsync(arequest, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue), CouponGeneration.ItemId, Count, CouponGeneration.CouponGenerationId, StockType.inward);
                    if (CouponGeneration != null)
                    {
                        SelectResponse<List<Stock>> stck = await dcManager.GetStocksbyRefIdAsync(srequest, CouponGeneration.CouponGenerationId);
                        ActionResponse cpns = await schememanager.GenerateCouponsAsync(arequest, offers, stck.Result, CouponGeneration.CreatedDate);
                    }
                }
                catch (Exception)
                {
                    // Rolls back the partial serial and coupon writes before the failure stage is
                    // written.
                    if (requestTrans.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                    // Status 4 is the value the ExecuteAsync comment treats as Failed. Finding it
                    // lets the record be generated again by a later post.
                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> Stage = await stagemamager.GetFirstStageAsync(srequest, CouponGeneration.InstalledAppId, 4);
                    if (Stage.Result != null)
                    {
                        if (requestTrans.StartedLocal) { await arequest.RollbackTransactionAsync(); }
                        Dictionary<string, object> UpdateValues = new Dictionary<string, object> { { "lastupdatedby", request.Identity.UserId }, { "lastupdateddate", DateTime.UtcNow }, { "stageid", Stage.Result.StageId } };
                        var CgRes = new Update("galmeliopaybacks_coupongenerations").Values(UpdateValues).Where(Exp.Eq("coupongenerationid", CouponGeneration.CouponGenerationId));
                        ActionResponse response = await _repository.ExecuteAsync(arequest, CgRes);
                    }
                    // Rethrows after the stage change so the caller still sees the original
                    // exception.
                    throw;
                }
                // Reached only when serial and coupon creation did not throw; the record moves to
                // the stage with status 3.
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> CompleteStage = await stagemamager.GetFirstStageAsync(srequest, CouponGeneration.InstalledAppId, 3);
                if (CompleteStage.Result != null)
                {

                    Dictionary<string, object> UpdateValues = new Dictionary<string, object> { { "lastupdatedby", request.Identity.UserId }, { "lastupdateddate", DateTime.UtcNow }, { "stageid", CompleteStage.Result.StageId } };
                    var CgRes = new Update("galmeliopaybacks_coupongenerations").Values(UpdateValues).Where(Exp.Eq("coupongenerationid", CouponGeneration.CouponGenerationId));
                    ActionResponse response = await _repository.ExecuteAsync(arequest, CgRes);
                }
                if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("You will get notification once coupons generated");
        }
        /// <summary>
        /// Validates the posted coupon generation, moves it to the status 2 stage and hands the
        /// heavy work to the reminder manager, so the form returns without waiting for coupons to
        /// be created.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // When RequestObject is null, none of the generation steps run and the success
            // response is returned with a null Obj.
            IDictionary<string, dynamic> dictObj = obj;
            if (dictObj != null)
            {

                List<Unibase.Platform.Forms.Requests.DocParameter> docParameters = dictObj["DocParameters"];
                dynamic cpnParameters = new Dictionary<string, object>();
                string pkColumn = "";
                dynamic pkid = 0;
                long coupongenerationid = 0;
                dynamic ActivecouponId = 0;
                // Picks the doc parameter entry for the coupon generation table; its primary key
                // column and type drive the id conversion below.
                Unibase.Platform.Forms.Requests.DocParameter couponGRNinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_coupongenerations");
                cpnParameters = couponGRNinfo.Parameters;
                pkColumn = couponGRNinfo.PrimaryKeyColumn;
                // The key value is read under the doc's primary key column and converted to the
                // type named by Pk_DatatypeUniqueKey. For example, with "System.Int64" and a value
                // of "15", pkid is 15L and coupongenerationid becomes 15.
                pkid = Convert.ChangeType(couponGRNinfo.Parameters[pkColumn].ToString(), Type.GetType(couponGRNinfo.Pk_DatatypeUniqueKey));
                object pkValue = Convert.ChangeType(cpnParameters["__Id"], Type.GetType(couponGRNinfo.Pk_DatatypeUniqueKey));
                coupongenerationid = Convert.ToInt64(pkid);
                // The quantity is taken from the doc parameters, not from RequestObj. A value of
                // "50" becomes 50 and is later passed as Count.
                int GeneratedQuantity = Convert.ToInt32(Convert.ChangeType(cpnParameters["generatedquantity"], typeof(int)));
                var schememanager = DependencyConfig.Resolve<ISchemeManager>();
                IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                if (requestObj != null)
                {
                    // The presence of a generatedquantity key in the posted request is only the
                    // trigger; its value there is not read.
                    if (requestObj.ContainsKey("generatedquantity"))
                    {
                        // Reloads the saved record so ItemId, CreatedDate, StageId and
                        // InstalledAppId come from stored data rather than the form.
                        var CpnGeneration = await schememanager.GetCouponGenerationAsync(sRequest, coupongenerationid);
                        if (CpnGeneration.Result != null)
                        {
                            IDcManager dcManager = DependencyConfig.Resolve<IDcManager>();
                            var serialnos = await dcManager.GetStocksbyRefIdAsync(sRequest,CpnGeneration.Result.CouponGenerationId);
                            // Generation proceeds only when no stock yet references this record,
                            // so re-posting after serials exist does not create a second batch.
                            if (serialnos.Result.Count == 0)
                            {
                                IOfferManager _offferManager = DependencyConfig.Resolve<IOfferManager>();
                                // Offers are matched by the item and the record's creation date.
                                // An empty list ends the action with error code "1".
                                var offers = await _offferManager.GetCouponItemsAsync(sRequest, CpnGeneration.Result.ItemId, CpnGeneration.Result.CreatedDate);
                                if (offers.Count > 0)
                                {
                                    IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();
                                    // Reads the record's current stage so its status decides
                                    // whether a run may start.
                                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> CurrStage = await stagemamager.GetStageAsync(sRequest, CpnGeneration.Result.StageId);
                                    if (CurrStage.Result != null)
                                    {
                                        //if Status is Open or Failed then generation will call and Status become inprogress
                                        if (CurrStage.Result.RefStatusId == 1 || CurrStage.Result.RefStatusId == 4)
                                        {
                                            // Other statuses, such as 2 while a run is queued or 3
                                            // after one finished, skip this block and fall through
                                            // to the success response. This keeps a record from
                                            // being queued twice.
                                            SelectResponse<Unibase.Platform.Apps.Infos.Stage> InprgStage = await stagemamager.GetFirstStageAsync(sRequest, CpnGeneration.Result.InstalledAppId, 2);
                                            if (InprgStage.Result != null)
                                            {

                                                // Marks the record in progress under the form's own
                                                // request before queuing, so the status change does
                                                // not wait on the background work.
                                                Dictionary<string, object> UpdateValues = new Dictionary<string, object> { { "lastupdatedby", request.Identity.UserId }, { "lastupdateddate", DateTime.UtcNow }, { "stageid", InprgStage.Result.StageId } };
                                                var CgRes = new Update("galmeliopaybacks_coupongenerations").Values(UpdateValues).Where(Exp.Eq("coupongenerationid", CpnGeneration.Result.CouponGenerationId));
                                                ActionResponse response = await _repository.ExecuteAsync(request, CgRes);
                                                long InstalledAppId = CpnGeneration.Result.InstalledAppId;
                                                IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                                                // The delegate captures the reloaded record, the
                                                // offers and the quantity. GenerateSerialNo later
                                                // builds its own request from this request's
                                                // Identity.
                                                await _reminderManager.RunUnibaseTaskAsync(request, "Coupons Genaration", () => GenerateSerialNo(request, CpnGeneration.Result, offers, GeneratedQuantity), true, InstalledAppId);
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Offers not found."); ;
                                }
                            }
                        }
                    }
                }
            }
            // Returned both after queuing and when the generation was skipped. If dictObj is not
            // an ExpandoObject, the as cast makes Obj null.
            var returnresponse = new FormActionResponse { Obj = dictObj as ExpandoObject, PkValue = defaultPKValue };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);

        }
        /// <summary>
        /// Lists the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey> { Actions.CouponGenerationWithoutGRNPostActionProvider }; } }
    }
}
