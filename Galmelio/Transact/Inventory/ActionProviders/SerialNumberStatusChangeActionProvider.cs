/*
 * Handles a form action that moves a serial-numbered stock record to a new stage and stock status.
 * It reads the submitted form values. Where an id field is zero, it resolves the stock, stage and
 * status ids from their display values and writes the resolved ids back into the same dictionary.
 * When the stock has type id 2, its child stocks get the new stage and status through direct table
 * updates. A missing field, a missing app, an unknown stage or a failed child update rolls back
 * the request transaction and returns an error coded "1".
 */
namespace Galmelio.Transact.Inventory.ActionProviders;

using Unibase.Data.Sql;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Enums;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.CRM;
using Unibase.Platform.Keys;
using Galmelio.Transact.Inventory.Infos;

public class SerialNumberStatusChangeActionProvider: BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass => "Galmelio.SPRL.Providers.ActionProviders.SerialNumberStatusChangeActionProvider";
    public string FormActionName =>"SerialNumber StatusChange";
    public string Description => "SerialNumber StatusChange";
    public UniqueKey UniqueId => Galmelio.CRM.Actions.SerialNumberStatusChnage;
    public int ActionType => 1;
    public List<UniqueKey> AppliedApps => new List<UniqueKey>();

    /// <summary>
    /// Each check below runs in a fixed order: stock, then stage, then status, then the child
    /// cascade. An error at any point returns before the later steps run.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        object IdvalueString = providerObject.IdValue;
        ExpandoObject requestObject = providerObject.RequestObject;
        List<DocParameter> DocParametersList = providerObject.DocParametersList;
        long defaultpkvalue = providerObject.DefaultPKValue;
        // ExpandoObject implements IDictionary, so writes through dict change requestObject
        // itself, and that object is what gets returned at the end.
        IDictionary<string, dynamic> dict = requestObject;

        long stockid = 0;
        long stageid = 0;
        int stockStatusID = 0;

        var dcManager = DependencyConfig.Resolve<IDcManager>();

        // A single SelectRequest carries the request's transaction and identity and is reused for
        // every lookup below.
        SelectRequest select = new SelectRequest(request.Transaction) { Identity = request.Identity};
        if (dict.ContainsKey("stockid"))
        {
            stockid = Convert.ToInt64(dict["stockid"].ToString());
            // A zero id means no stock was chosen, so the typed serial number in the companion
            // "stockid_serialno" key is used to find it.
            if (stockid == 0)
            {
                var serialno = dict["stockid_serialno"].ToString();
                var serialnoResult = await dcManager.GetStockbySerialNoAsync(select, serialno, 0, 0);
                if (serialnoResult != null && serialnoResult.Result != null)
                {
                    stockid = serialnoResult.Result.StockId;
                }
                // This is written back even when the lookup finds nothing, so stockid can remain
                // 0. For example, a match with StockId 57 stores 57, while no match stores 0.
                dict["stockid"] = stockid;
            }
        }
        else
        {
            await request.RollbackTransactionAsync();
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SerialNo is Mandatory");
        }

        if (dict.ContainsKey("stageid"))
        {
            stageid = Convert.ToInt64(dict["stageid"].ToString());
            // A zero stage id falls back to the stage name in "stageid_stagename".
            if (stageid == 0)
            {
                var stageName = dict["stageid_stagename"].ToString();
                var appManager = DependencyConfig.Resolve<IAppManager>();
                // The stage name is looked up only under this installed app's id, so names from
                // other apps are not matched.
                var appinstalled = await appManager.GetInstalledAppAsync(select, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                if (appinstalled.Result == null)
                {
                    await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", " Installed App 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers' not found");
                }
                var stageManager = DependencyConfig.Resolve<IStageManager>();
                var stageData = await stageManager.GetStageAsync(select, appinstalled.Result.InstalledAppId, stageName);
                if (stageData.Result != null)
                {
                    stageid = stageData.Result.StageId;
                    // The id is written back only when the stage name matches. Otherwise an error
                    // is returned.
                    dict["stageid"] = stageid;
                }
                else
                {
                    await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Name not found");
                }
            }
        }
        else
        {
            await request.RollbackTransactionAsync();
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Name is Mandatory");
        }
        if (dict.ContainsKey("stockstatusid"))
        {
            stockStatusID = Convert.ToInt32(dict["stockstatusid"].ToString());
            // A zero status id falls back to the name in "stockstatusid_stagestatusname".
            if (stockStatusID == 0)
            {
                var stockStatusName = dict["stockstatusid_stagestatusname"].ToString();
                // Enum.Parse matches the text against StockStatus member names, case-sensitively.
                // The member's integer value then becomes the id stored back in the dictionary.
                var name = (StockStatus)Enum.Parse(typeof(StockStatus), stockStatusName);
                stockStatusID = (int)name;
                dict["stockstatusid"] = stockStatusID;
            }
        }
        else
        {
            await request.RollbackTransactionAsync();
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stock Status Name is Mandatory");
        }


        // When no stock is found, or its type id is not 2, nothing is updated and the action still
        // succeeds.
        var stockresult = await dcManager.GetStockbyStockIdAsync(select, stockid);
        if (stockresult.Result != null)
        {
            if(stockresult.Result.StockTypeId==2)
            {
                var parentstockresult = await dcManager.GetStocksbyParentStockIdAsync(select, stockid);
                // Child stocks are updated one statement at a time. The first failing update rolls
                // back the request transaction and returns that update's message.
                if(parentstockresult.Result.Count > 0)
                {
                    for (int i = 0; i < parentstockresult.Result.Count; i++)
                    {
                        var childstockid = Convert.ToInt64(parentstockresult.Result[i].StockId);
                        var dictoDate = new Dictionary<string, object>();
                        // Only the stageid and stockstatusid columns are set, and each update is
                        // filtered by the child's own stockid.
                        var stockUpdate = new Update("galmeliotransact_stocks");
                        dictoDate.Add("stageid", stageid);
                        dictoDate.Add("stockstatusid", stockStatusID);
                        stockUpdate.Values(dictoDate).Where(Exp.Eq("stockid", childstockid));
                        var upresult = await _repository.ExecuteAsync(request, stockUpdate);
                        if (upresult.Status != ResponseStatus.Success)
                        {
                            await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", upresult.Message);
                        }
                    }
                }
            }
            
        }

        var result = new FormActionResponse();
        // Obj carries the request values with the resolved ids in place. PkValue is the provider's
        // DefaultPKValue, passed through unchanged.
        result.Obj = dict as ExpandoObject;
        result.PkValue = defaultpkvalue;
        return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", result);
    }


}
