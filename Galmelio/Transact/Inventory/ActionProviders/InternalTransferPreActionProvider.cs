/*
 * Fills in default workflow values on an internal transfer form's request object before the form
 * action completes. ExecuteAsync reads the transfer fields from the request dictionary and, only
 * for transfer-type dispatch challans marked as transfers and not flagged as integration requests,
 * looks up the installed dispatch challan app. From that app it sets the first Sales DC stage and,
 * when the caller gave no series, a series taken from the series settings for the line of business
 * and ship-from address, or else the app's active series. The same dictionary is then returned
 * unchanged apart from these keys.
 */
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Data;
using Unibase.Dependency;
using Galmelio.Transact.Orders.Enums;
using DispatchChallanType = Galmelio.Transact.Inventory.Enums.DcType;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    class InternalTransferPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.InternalTransferPreActionProvider";

        public string FormActionName => "Internal Transfer";

        public string Description => "Internal Transfer Pre ActionProvider";

        public UniqueKey UniqueId => Actions.InternalTransfer;

        public int ActionType => (int)Unibase.Platform.Forms.Providers.FormActionType.Pre;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.InternalTransfer };
        /// <summary>
        /// Edits dictObj in place and returns it with DefaultPKValue; no path returns a failure
        /// response, even when no stage or series is found.
        /// </summary>
        public async System.Threading.Tasks.Task<Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExecuteAsync(Unibase.Platform.Data.ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var _ordermanager = DependencyConfig.Resolve<IOrderManager>();
            var dictObj = (IDictionary<string, dynamic>)obj;

            var controlResult = new Unibase.Platform.Data.ActionResponse<ExpandoObject>();
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            var _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            var srequest = SelectRequest.FromRequest(request);
            var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            // The dctypeid, istransfer, lobid and shipfromaddressid keys must all exist with
            // non-null values, or the indexer or ToString throws before any lookup runs.
            int dctypeid = Convert.ToInt32(dictObj["dctypeid"].ToString());
            bool IsTransfer = Convert.ToBoolean(dictObj["istransfer"].ToString());
            long LoBId = Convert.ToInt64(dictObj["lobid"].ToString());
            long BranchId = Convert.ToInt64(dictObj["shipfromaddressid"].ToString());
            // A seriesid key is also required, but its value may be null, which counts as "no
            // series supplied" below.
            var seriesid = dictObj["seriesid"]?.ToString();
            // Only the key's presence is tested, so an isintegration value of false still skips
            // all defaulting.
            if (!dictObj.ContainsKey("isintegration"))
            {
                if (dctypeid == (int)DispatchChallanType.Transfer && IsTransfer)
                {
                    var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_DC_App_DC");
                        
                    // If the app is not installed the stage lookup is skipped and any stageid
                    // already in the request stays as it is.
                    var P_StageInfo = InstalledAppInfo.Result == null ? null : await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, (int)OrderType.SalesDC);
                    if (P_StageInfo?.Result != null)
                    {
                        dictObj["stageid"] = P_StageInfo.Result.StageId;
                    }
                    // A series supplied by the caller is never overwritten; defaults are chosen
                    // only when it is null or empty.
                    if (string.IsNullOrEmpty(seriesid))
                    {
                        if (InstalledAppInfo.Result != null)
                        {
                            long InstalledAppdId = InstalledAppInfo.Result.InstalledAppId;
                            var seriesSettingsInfo = await _ruleManager.GetSeriesSettingsAsync(srequest, LoBId, BranchId, InstalledAppdId);
                            if (seriesSettingsInfo.Result != null)
                            {
                                // When several settings match, the first is used: with settings
                                // for series 12 and 15, seriesid becomes 12.
                                if (seriesSettingsInfo.Result.Count != 0)
                                {
                                    long SeriesId = seriesSettingsInfo.Result[0].SeriesId;
                                    dictObj["seriesid"] = SeriesId;
                                }
                                else
                                {
                                    // With no matching settings the app's active series is used;
                                    // if that also returns nothing, seriesid stays empty.
                                    var SeriesInfo = await _seriesManager.GetActiveSeriesAsync(srequest, InstalledAppdId);
                                    if (SeriesInfo.Result != null)
                                    {
                                        long SeriesId = SeriesInfo.Result.SeriesId;
                                        dictObj["seriesid"] = SeriesId;
                                    }
                                }

                            }
                        }

                    }
                }
            }

            var returnresponse = new FormActionResponse();
            // The as cast gives null rather than throwing if the request object is not an
            // ExpandoObject.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;

            return Unibase.Platform.Data.ActionResponse<FormActionResponse>.CreateSuccessResponse("", returnresponse);
        }
    }
}
