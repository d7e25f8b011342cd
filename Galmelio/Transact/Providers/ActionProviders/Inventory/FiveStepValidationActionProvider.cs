/*
 * Form action that activates scanned serial numbers. ExecuteAsync deletes the stock entity keyed
 * by the form's default primary key. Then, if the request carries a ScanFiveStepSerialNo JSON
 * list, it passes that list to Acive5StepSerialNosAsync. That method resolves the first stage of
 * the serial numbers app once and sets every listed stock row to status 1 at that stage in the
 * user's branch. It returns the stock for the last id, and that StockId becomes the response's
 * PkValue.
 */
#region Using directives

using System.Collections.Generic;
using System.Dynamic;
using System;

using Galmelio.Transact.Inventory;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Stock = Galmelio.Transact.Inventory.Infos.Stock;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Galmelio.CRM.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;


using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Collections;
using System.Threading.Tasks;

using Unibase.Data.Enums;
using Galmelio.CRM;
using Unibase.Core.Helpers;
using System.Text.Json;
using Unibase.Core;
using Unibase.Platform;
using Unibase.Platform.Apps.Infos;
#endregion

namespace Galmelio.Transact.Providers.ActionProviders.Inventory
{
    public class FiveStepValidationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Managers are resolved once per instance, when the provider is constructed.
        /// </summary>
        IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
        IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
        ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
     
        IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
        IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Inventory.FiveStepValidationActionProvider"; ; } }
        public string FormActionName { get { return "FiveStepValidation"; } }
        public string Description { get { return "FiveStepValidation"; } }
        public int ActionType { get { return 2; } }
        public UniqueKey UniqueId { get { return Actions.FiveStepValidation; } }
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.FiveStepValidation }; } }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = new(request.Transaction)
            {
                Identity = request.Identity
            };


            ActionResponse<ExpandoObject> controlResult = new();

            IDictionary<string, object> dictObj = obj;
            // RequestObject must hold both a DocParameters key and a RequestObj key; a missing key
            // throws.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];

            ExpandoObject obj1 = (dynamic)dictObj["RequestObj"];
            IDictionary<string, object> reqquest = obj1;

            // The delete runs before the scanned list is checked, so it still happens when the
            // list turns out empty and an error is returned.
            _ = await _repository.DeleteAsync<StockEntity>(request, defaultPKValue);

            if (reqquest.ContainsKey("ScanFiveStepSerialNo"))
            {
                string data = reqquest["ScanFiveStepSerialNo"].ToString();
                // ScanFiveStepSerialNo holds JSON text for an array of objects, each carrying a
                // stockid.
                List<ExpandoObject> Obj = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);

                if (Obj.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Scan Serial Number");
                }
                else
                {
                    SelectResponse<Stock> info = await Acive5StepSerialNosAsync(request, Obj);
                    // PkValue becomes the id of the last updated stock; for stockids 10 and 11,
                    // for example, it is 11.
                    defaultPKValue = info.Result.StockId;
                }

            }
            // Without ScanFiveStepSerialNo, the default key is returned unchanged.
            FormActionResponse actionresponse = new() { Obj = null, PkValue = defaultPKValue };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("", actionresponse);
        }

        public async Task<SelectResponse<Stock>> Acive5StepSerialNosAsync(ActionRequest request, List<ExpandoObject> obj)
        {
            SelectRequest srequest = new(request.Transaction)
            {
                Identity = request.Identity
            };
            SelectResponse<Stock> info = new();
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();

            if (serialNumberAppinfo.Result != null)
            {
                // No stageindex sort is set on this request before the first stage is fetched.
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, 1);
            }
            // StageId is 0 when the app or its first stage isn't found, and the rows are still
            // updated with that value.
            var StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;
         
            long stockid = 0; 
            // Each entry gets its own update, and the loop goes on whatever status each update
            // returns. Afterwards stockid holds the last entry's id.
            for (int i = 0; i < obj.Count; i++)
            {
                IDictionary<string, dynamic> serialnoObj = obj[i];
                // Each entry must carry a stockid that converts to a long; otherwise the loop
                // throws partway, after the earlier rows have already been updated.
                stockid = Convert.ToInt64(serialnoObj["stockid"].ToString());
                // Unlike the single-scan update, no validationdate is written here.
                Dictionary<string, object> stock_values = new()
                {
                    { "lastupdatedby", request.Identity.UserId },
                    { "lastupdateddate", DateTime.UtcNow },
                    { "stageid", StageId  },
                    { "stockstatusid",1 },
                    { "currentinchargeid",request.Identity.UserId },
                    { "CurrentWarehouseId",Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue) }
                };
                Update stockresult = new Update("galmeliotransact_stocks")
                    .Values(stock_values)
                    .Where(Exp.Eq("stockid", stockid));
                ActionResponse result = await _repository.ExecuteAsync(request, stockresult);
            }
            // Looks up only the last stockid; an empty list would leave stockid at 0.
            info = await _dcManager.GetStockbyStockIdAsync(srequest, stockid);
            return info;
        }
    }
}
