/*
 * Moves a coupon scheme record into the stage named "Active" when this form action runs.
 * ExecuteAsync finds the scheme's entry in the request's DocParameters, resolves the installed
 * schemes app through IAppManager, and reads that app's stages through IStageManager. When a
 * RequestObj is present and stages come back, the chosen stage id goes into the request's stageid
 * entry, and an Update on the scheme table sets stageid for the row matching the scheme's primary
 * key. On success the same request object is returned with the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms;
using Unibase.Platform.Keys;
using Unibase.Data.Expressions;
using System.Linq.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using Unibase.Data.Sql;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class SchemeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.SchemeActionProvider";

        public string FormActionName => "Scheme";

        public string Description => "Scheme Action Provider";

        /// <summary>
        /// The action is keyed by Actions.Scheme, and AppliedApps below lists the same key.
        /// </summary>
        public UniqueKey UniqueId => Actions.Scheme;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            var dictObj = obj as IDictionary<string, object>;
            // DocParameters must be present in the request object, because a missing key makes the
            // dictionary indexer throw.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
            dynamic stageInfo = "";
            dynamic parameters = "";
            string pkColumn = "";
            dynamic pkid = 0;
            var Schemeinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_couponschemes");
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            // Without a RequestObj nothing is updated, yet the action still returns a success
            // response.
            if (requestObj != null)
            {
               
                SelectResponse<List<InstalledApp>> appinfo = await appmanager.GetInstalledAppsAsync(srequest);
               
                var appinstalledresult = appinfo.Result.Find(x => x.UniqueId == "Galmelio_Paybacks_Coupons_Schemes_App_Schemes");

                var appinstalledappInfo = await appmanager.GetInstalledAppAsync(srequest, appinstalledresult.InstalledAppId);

                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                // The list fetched with the true flag is the one whose first entry is overwritten
                // and used later. The plain fetch below is only searched for the Active stage's
                // id.
                stageInfo = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId, true);


                var stage = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId);
                // If several stages are named Active, the last one in the list wins, since each
                // match overwrites the same slot.
                foreach (var stages in stage.Result)
                {
                    if (stages.StageName == "Active")
                    {
                        stageInfo.Result[0].StageId = stages.StageId;
                    }
                }
                if (stageInfo.Result.Count > 0)
                {
                    // stageid is only overwritten when the caller already supplied that key, so no
                    // new key is ever added.
                    if (requestObj.ContainsKey("stageid"))
                    {
                        requestObj["stageid"] = stageInfo.Result[0].StageId;
                    }
                    if (requestObj.ContainsKey("stageid"))
                    {
                        requestObj["stageid"] = stageInfo.Result[0].StageId;
                    }
                  
                    Update Schemeupdate = new Update(Schemeinfo.DocType);
                    dynamic Schemeparametersdetails = new Dictionary<string, object>();
                    parameters = (IDictionary<string, object>)Schemeinfo.Parameters;
                    pkColumn = Schemeinfo.PrimaryKeyColumn;
                    
                    // The key value is turned into text and then converted to the type named by
                    // Pk_DatatypeUniqueKey. For example, "42" with "System.Int64" gives 42L, so
                    // the Where clause compares against a value of the column's own type.
                    pkid = Convert.ChangeType(((IDictionary<string, object>)Schemeinfo.Parameters)[pkColumn].ToString(), Type.GetType(Schemeinfo.Pk_DatatypeUniqueKey));
                    Schemeparametersdetails.Add("stageid", stageInfo.Result[0].StageId);
                   
                    // Only the stageid column is written, and only on the row whose primary key
                    // equals pkid.
                    Schemeupdate.Values(Schemeparametersdetails).Where(Exp.Eq(pkColumn, pkid));

                    // A failed update is returned to the caller as an error response.
                    ActionResponse orgcontupdate = await BaseManager._repository.ExecuteAsync(request, Schemeupdate);
                    if (orgcontupdate.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("0", orgcontupdate.Message);
                    }
                }
            }
            FormActionResponse returnresponse = new FormActionResponse();
            // The as cast yields null when the request object is not an ExpandoObject.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Scheme };
    }
}
