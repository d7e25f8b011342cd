/*
 * Reacts to a document's stage change. When the new stage has RefStatusId 3, it turns an item
 * reconciliation's count differences into stock documents and then locks the reconciliation.
 * OnChangedAsync reads the old and new stages and rejects any change from a RefStatusId 3 stage.
 * It then loads the reconciliation by version guid, along with its detail rows, and splits those
 * rows into outward DC lines and inward GRN lines. Each non-empty list goes to SaveObjectAsync,
 * GRN first; that method fills series, company and stage, saves the matching create form and sets
 * issystemlock on the new Dc row.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;

using DcItem = Galmelio.Transact.Inventory.Requests.DcItem;
using DCTypes = Galmelio.Transact.Inventory.Enums.DcType;
using Dc = Galmelio.Transact.Inventory.Infos.Dc;
namespace Galmelio.Transact.Inventory.ActionProviders
{
    class ItemRecStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        #region IActionProvider Members
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.ItemRecStageChangeActionProvider"; } }
        public string FormActionName { get { return "ItemRecStageChange"; } }
        public string Description { get { return "Create GRN Or Dc When Stage update to Reconcil"; } }

        //Activity | Json Form | Rule Engine | Field
        public int ActionType { get { return (int)DocPropertyActionProviderType.JsonForm; } }

        /// <summary>
        /// UniqueId ties this provider to the ReConcilStageChange action key, and ActionType
        /// reports it as a JSON form action.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.ReConcilStageChange; } }
        #endregion IActionProvider Members

        #region IDocPropertyActionProvider Members
        /// <summary>
        /// Runs after the stage has changed; OldId and NewId are stage ids looked up through
        /// IStageManager. Every path that does no work, including a missing reconciliation or
        /// detail list, ends in a success response.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long  NewId = obj.NewId;
            IStageManager _stagemamager = DependencyConfig.Resolve<IStageManager> ();
            IDcManager _dcmanager = DependencyConfig.Resolve<IDcManager>();
            IItemManager _Imanager = DependencyConfig.Resolve<IItemManager>();
            // srequest is built once from the incoming request and reused for every lookup in this
            // method.
            SelectRequest srequest = SelectRequest.FromRequest((Request)request);
           SelectResponse<Stage> Newstageinfo = await _stagemamager.GetStageAsync(srequest, NewId);
           SelectResponse<Stage> oldstageinfo = await _stagemamager.GetStageAsync(srequest, OldId);
            // A stage with RefStatusId 3 is the reconciled stage here; once a document is in it,
            // any change away is rejected with code 417 before anything is written.
            if (oldstageinfo.Result.RefStatusId == 3)
            {
              return  ActionResponse.CreateErrorResponse("417", "You Cant Change Stage Reconcil to " + Newstageinfo.Result.StageName);
            }
            // Documents are generated only on entry into a RefStatusId 3 stage; any other
            // transition falls through to success.
            if (Newstageinfo.Result.RefStatusId == 3)
            {
                // The reconciliation is found by the document's version guid, and its ItemRecId
                // keys both the detail rows and the final lock update.
                SelectResponse<ItemReconcilation> RecInfo = await _Imanager.GetItemReconcilationAsync(srequest, Versionguid);
                if (RecInfo.Result != null)
                {
                    SelectResponse<List<ItemReconcilationDetails>> RecDetailsInfo = await _Imanager.GetItemReconcilationDetailsAsync(srequest, RecInfo.Result.ItemRecId);
                    if (RecDetailsInfo.Result != null)
                    {
                        // With an empty detail list no Dc is created, but the reconciliation below
                        // is still locked.
                        if (RecDetailsInfo.Result.Count > 0)
                        {
                            List<DcItem> Out_DcItemList = new();
                            List<DcItem> In_DcItemList = new();
                            // Outward rows are those where the system quantity exceeds the
                            // physical count; for example, AvalQty 10 and PhylQty 7 gives 3 to
                            // send out by DC.
                            List<ItemReconcilationDetails> outwardItems = RecDetailsInfo.Result.FindAll(x => x.AvalQty - x.PhylQty > decimal.Zero);
                            // Inward rows have a physical count above the system quantity, or a
                            // negative system quantity; for example, AvalQty 5 and PhylQty 8 gives
                            // -3 and lands here. A row with negative AvalQty but a positive
                            // difference meets both filters.
                            List<ItemReconcilationDetails> inwardItems = RecDetailsInfo.Result.FindAll(x => x.AvalQty - x.PhylQty < decimal.Zero || x.AvalQty < decimal.Zero);

                            if (outwardItems.Count > 0 || inwardItems.Count > 0)
                            {
                                if (outwardItems.Count > 0)
                                {


                                    foreach (var items in outwardItems)
                                    {
                                        // Outward lines start a new Dc, with DcId and DcItemId 0.
                                        // Quantity and delivered quantity are the surplus; when
                                        // PhylQty is 0 both branches give AvalQty. Damaged
                                        // quantity and unit price come from the row.
                                        DcItem Req = new()
                                        {
                                            ItemId = items.ItemId,
                                            DcItemId = 0,
                                            DcId = 0,
                                            Quantity = items.PhylQty == 0 ? items.AvalQty : (items.AvalQty ) - items.PhylQty,
                                            DeliveredQty = items.PhylQty == 0 ? items.AvalQty : (items.AvalQty) - items.PhylQty,
                                            OrderItemId = 0,
                                            OrderId = 0,
                                            DamagedQty = items.PhyDmgQty,
                                            ExchangeDC = false,
                                            MrpId = 0,
                                            BatchId = 0,
                                            LobId = RecInfo.Result.LobId,
                                            ItemRecId = RecInfo.Result.ItemRecId,
                                            UPrice = items.UPrice,
                                        };
                                        Out_DcItemList.Add(Req);
                                    }
                                }
                                if (inwardItems.Count > 0)
                                {
                                    foreach (var items in inwardItems)
                                    {
                                        // Inward quantity is the shortfall made positive, PhylQty
                                        // - AvalQty, so AvalQty 5 and PhylQty 8 gives 3.
                                        decimal Quantity = decimal.MinusOne * (items.AvalQty - items.PhylQty);
                                        // When the system quantity is negative and something was
                                        // counted, a second quantity is worked out. Example:
                                        // AvalQty -4, PhylQty 4 gives 4 - 4 = 0, and Quantity
                                        // stays the full difference PhylQty - AvalQty = 8.
                                        if(items.AvalQty < decimal.Zero && items.PhylQty > decimal.Zero)
                                        {
                                            decimal qty = decimal.MinusOne * items.AvalQty - items.PhylQty;
                                            if (qty == decimal.Zero) Quantity = items.PhylQty - items.AvalQty;
                                        }
                                        // Inward lines keep the row's DcId and DcItemId.
                                        // SaveObjectAsync reads DcId from the first line so it can
                                        // reuse that Dc's series, company and stage.
                                        DcItem Req = new()
                                        {
                                            ItemId = items.ItemId,
                                            DcItemId = items.DcItemId,
                                            DcId = items.DcId,
                                            Quantity = Quantity,
                                            DeliveredQty = Quantity,
                                            OrderItemId = 0,
                                            OrderId = 0,
                                            DamagedQty = items.PhyDmgQty,
                                            ExchangeDC = false,
                                            MrpId = 0,
                                            BatchId = 0,
                                            LobId = RecInfo.Result.LobId,
                                            ItemRecId = RecInfo.Result.ItemRecId,
                                            UPrice = items.UPrice,
                                        };
                                        In_DcItemList.Add(Req);
                                    }

                                }
                            }
                            // The GRN is saved before the DC. A failure returns at once with its
                            // message, so the DC is not attempted and the reconciliation is not
                            // locked.
                            if(In_DcItemList.Count > 0)
                            {
                                ActionResponse res = await SaveObjectAsync(request, (int)DCTypes.GRN, In_DcItemList,RecInfo.Result);

                                if(res.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse.CreateErrorResponse("417", res.Message.ToString());
                                }
                            }
                            // A DC failure also returns before the lock update, after any GRN has
                            // already been saved.
                            if (Out_DcItemList.Count > 0)
                            {
                                ActionResponse res = await SaveObjectAsync(request, (int)DCTypes.DC, Out_DcItemList, RecInfo.Result);

                                if (res.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse.CreateErrorResponse("417", res.Message.ToString());
                                }
                            }

                        }
                        // Reached whenever a detail list was returned, even an empty one: it marks
                        // the reconciliation as system locked and stamps the user and the UTC
                        // time.
                        Dictionary<string, object> _values = new Dictionary<string, object>
                        {
                            { "lastupdatedby", request.Identity.UserId },
                            { "lastupdateddate", DateTime.UtcNow },
                            { "issystemlock",true },
                        };
                        // Updates the galmeliotransact_itemsrecs row directly through the
                        // inherited repository, matched on the reconciliation's ItemRecId.
                        Update result = new Update("galmeliotransact_itemsrecs").Values(_values).Where(Exp.Eq("itemrecid",RecInfo.Result.ItemRecId,"itemrecid1"));
                        var res2 = await _repository.ExecuteAsync(request, result);
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Always returns success, so nothing is blocked at the changing step; the reconciled-stage
        /// rule is enforced only in OnChangedAsync.
        /// </summary>
        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return Task.FromResult(ActionResponse.CreateSuccessResponse("Success"));
        }

        #endregion IDocPropertyActionProvider Members

        /// <summary>
        /// Creates one GRN or DC from the given lines by saving the matching create form. DcItems
        /// must hold at least one line, because the first line's DcId is read. RecInfo supplies
        /// branch, line of business and reference number, and is dereferenced without a null check.
        /// Returns failure with the form's message or a lookup error, otherwise success.
        /// </summary>
        public async Task<ActionResponse> SaveObjectAsync(ActionRequest request, int DcTypeId, List<DcItem> DcItems, ItemReconcilation? RecInfo)
        {
            //variables
            var ruleManager = DependencyConfig.Resolve<IRuleManager>();
            var formmanager = DependencyConfig.Resolve<IFormManager>();
            var seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
            var stagemanager = DependencyConfig.Resolve<IStageManager>();
            var companymanager = DependencyConfig.Resolve<ICompanyManager>();
            var dcmanager = DependencyConfig.Resolve<IDcManager>();
            var srequest = SelectRequest.FromRequest(request);
            var seriesid = 0L;

            long companyId = 0;
            dynamic FormResult = null;
            long stageId = 0;
            // A nonzero DcId on the first line points at an existing Dc whose series, company and
            // stage are reused; that id is also sent as dcid in the form record.
            var dcId = DcItems[0].DcId == 0 ? 0 : DcItems[0].DcId;

            SelectResponse<Dc?> dcinfo = new ();
            if(dcId != 0)
            {
               dcinfo = await dcmanager.GetDcAsync(srequest, dcId);
                if(dcinfo.Result != null)
                {
                    seriesid = dcinfo.Result.SeriesId;
                    companyId = dcinfo.Result.CompanyId;
                    stageId = dcinfo.Result.StageId;
                }
            }
            
            
            // The lines travel to the form as one JSON string in the DcItem field.
            string DcItemJson = JsonSerializer.Serialize(DcItems);

            

            SelectResponse<Unibase.Platform.Forms.Infos.Form> forminfo = new SelectResponse<Unibase.Platform.Forms.Infos.Form?>();
            // GRN uses the GRN create form and every other type uses the DC create form. A missing
            // form ends with 417 before any other lookup or save.
            if (DcTypeId == (long)DCTypes.GRN)
            {
                forminfo = await formmanager.GetFormAsync(srequest, "Galmelio_Extension_Tansact_GRN_App_GRN_CreateForm");
                if(forminfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("417", "GRN Form Not Found");
                }
            }
            else
            {
                forminfo = await formmanager.GetFormAsync(srequest, "Galmelio_Extension_Transact_Dc_App_Dc_CreateForm");
                if (forminfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("417", "DC Form Not Found");
                }
            }
            if (forminfo.Result != null)
            {
               
                    
                    // Without a company from an existing Dc, the company of the reconciliation's
                    // branch is used; if the branch is not found, companyId stays 0.
                    if (companyId == 0)
                    {
                        SelectResponse<Galmelio.CRM.Companies.Infos.Branch> BrInfo = await companymanager.GetBranchAsync(srequest,RecInfo.BranchId);
                        if (BrInfo.Result != null)
                        {
                            companyId = BrInfo.Result.CompanyId;
                        }
                    }
                    // The series comes from the existing Dc first, then the first series setting
                    // for this line of business, branch and form app, then the first active series
                    // of the app. With LobId 0 no lookup is made and seriesid stays 0.
                    if (seriesid == 0)
                    {
                        if (RecInfo.LobId != 0)
                        {
                        SelectResponse<List<Galmelio.Transact.Automation.Infos.SeriesSetting>?> result = await ruleManager.GetSeriesSettingsAsync(srequest, RecInfo.LobId, RecInfo.BranchId, forminfo.Result.FormInstalledAppId);
                            if (result.Result.Count > 0)
                            {
                            seriesid = result.Result[0].SeriesId;
                            }
                            else
                            {
                            SelectResponse<List<Series>?> sresult = await seriesmanager.GetActiveSeriesListAsync(srequest, 0, forminfo.Result.FormInstalledAppId);
                                if (sresult.Result != null && sresult.Result.Count > 0)
                                {
                                seriesid = sresult.Result[0].SeriesId;
                                }
                                else
                                {
                                // Only this branch rolls back the request's transaction before
                                // failing, and its error code is 1 rather than 417.
                                await request.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("1", "No Series Found");
                                }
                            }
                        }
                     
                    }
                    // Without a stage from an existing Dc, the first stage of the form's app is
                    // fetched. The sort is ascending on stageid and is applied to the shared
                    // select request.
                    if(stageId == 0)
                    {
                    SortList sort = new SortList { new Sort("stageid", SortOrder.Ascending) };
                    srequest.SortBy(sort);
                    SelectResponse<Stage> stageresult = await stagemanager.GetFirstStageAsync(srequest, forminfo.Result.FormInstalledAppId,4);
                    if (stageresult.Result != null)
                    {
                        stageId = stageresult.Result.StageId;
                    }
                }
                // Builds the record passed to SaveDynFormAsync. Shipper, order and salesperson
                // fields are blank or zero, all dates are the current UTC time, dcstatusid is 3
                // and istransfer is true.
                dynamic eds = new ExpandoObject();
                eds.dcid = dcId;
                eds.dcstatusid = 3;
                eds.orderid = 0;
                eds.shipperrefno = "";
                eds.shipperid = 0;
                eds.shippercontactperson = "";
                eds.shippercontactno = 0;
                eds.shipmentdate = DateTime.UtcNow;
                eds.shipmentduedate = DateTime.UtcNow;
                eds.lrdate = DateTime.UtcNow;
                eds.lobid = RecInfo.LobId;
                eds.salespersonid = 0;
                eds.companyid = companyId;
                eds.purchaserefno = "";
                eds.refno = RecInfo.RefNo;
                eds.organizationid = 0;
                eds.dctypeid = DcTypeId;
                // Branch placement follows direction: a DC ships and bills from the
                // reconciliation's branch, a GRN ships and bills to it, and the other side is 0.
                eds.shipfromaddressid = DcTypeId == (long)DCTypes.DC ? RecInfo.BranchId : 0;
                eds.billfromaddressid = DcTypeId == (long)DCTypes.DC ? RecInfo.BranchId : 0;
                eds.shiptoaddressid = DcTypeId == (long)DCTypes.GRN ? RecInfo.BranchId : 0;
                eds.billtoaddressid = DcTypeId == (long)DCTypes.GRN ? RecInfo.BranchId : 0;
                eds.DcItem = DcItemJson;
                eds.stageid = stageId;
                eds.dcitemid = 0;
                eds.istransfer = true;
                eds.dcdate = DateTime.UtcNow;
                eds.refdate = DateTime.UtcNow;
                eds.refdcid = 0;
                eds.seriesid = seriesid;
                // SaveDynFormAsync runs only for a nonzero FormId, and its Result is taken as the
                // new Dc id.
                if (forminfo.Result.FormId != 0)
                {
                    FormResult = await formmanager.SaveDynFormAsync(request, forminfo.Result.FormId, eds);
                }
                if (FormResult.Status == ResponseStatus.Failure)
                {
                    return ActionResponse.CreateErrorResponse("417", FormResult.Message.ToString());
                }
                long dcid = FormResult.Result;
            // The saved Dc gets issystemlock set, the same flag the reconciliation receives in
            // OnChangedAsync.
            Update dresult = new Update("galmeliotransact_dcs").Value("issystemlock", true).Where(Exp.Eq("dcid", dcid));

            await _repository.ExecuteAsync(request, dresult);

        }

            return ActionResponse.CreateSuccessResponse("Success");
        }
    }

}
