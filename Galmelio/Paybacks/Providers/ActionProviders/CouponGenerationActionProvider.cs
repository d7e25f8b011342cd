/*
 * When the request object carries a "RequestObj" dictionary, finds the installed coupon-generation
 * app, picks a stage id (preferring the stage named "Active"), and writes it onto the coupon
 * generation record named by the matching doc parameter. ExecuteAsync reads its inputs from the
 * provider object's RequestObject dictionary, resolves the app and stage managers from the
 * dependency container, then sends one Update through the shared repository. When it completes, it
 * returns a success response carrying the request object and the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponGenerationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponGenerationActionProvider";
         public string FormActionName => "CouponGeneration";
        public string Description => "CouponGeneration Action Provider";
        
        public UniqueKey UniqueId => Actions.CouponGeneration;
	    public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            var idvalue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultpkvalue = providerObject.DefaultPKValue;
            var srequest = SelectRequest.FromRequest(request);
            var dictObj=obj as IDictionary<string, object>;

            // The value under "DocParameters" is converted through dynamic, so it must be a
            // List<DocParameter> at runtime or the conversion throws.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];  

            dynamic stageInfo = "";
            object parameters = "";
            string pkColumn = "";
            dynamic pkid = 0;

            // Find returns null when no parameter has this doc type; Schemeinfo is only
            // dereferenced inside the stage branch below.
            DocParameter Schemeinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_coupongenerations");
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            var appmanager = DependencyConfig.Resolve<IAppManager>();


            // Without a RequestObj dictionary, no lookup or update happens, yet the method still
            // reports success.
            if (requestObj!=null)
            {

            SelectResponse<List<InstalledApp>> appinfo = await appmanager.GetInstalledAppsAsync(srequest);
            // Find returns null if no installed app has this unique id, and the next line then
            // fails when reading InstalledAppId.
            InstalledApp appinstalledresult = appinfo.Result.Find(x => x.UniqueId == "Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations");
            SelectResponse<InstalledApp> appinstalledappInfo = await appmanager.GetInstalledAppAsync(srequest, appinstalledresult.InstalledAppId);

            var stageManager = DependencyConfig.Resolve<IStageManager>();
            // This list, fetched with the extra true argument, is the one whose first entry
            // supplies the stage id written later.
            stageInfo = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId, true);

            SelectResponse<List<Stage>> stageInfo1 = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId);
            // Each stage named "Active" overwrites the first entry's StageId, so with two such
            // stages the later one wins; the [0] index needs stageInfo to be non-empty whenever a
            // match occurs.
            foreach (Stage stages in stageInfo1.Result)
            {
                if (stages.StageName == "Active")
                {
                    stageInfo.Result[0].StageId = stages.StageId;
                }
            }

         

            if (stageInfo.Result.Count > 0)
            {

                // The stage id is written only when the key already exists, and since requestObj
                // belongs to dictObj, the returned object carries the new value.
                if (requestObj.ContainsKey("stageid"))
                {
                    requestObj["stageid"] = stageInfo.Result[0].StageId;
                }
                if (requestObj.ContainsKey("stageid"))
                {
                    requestObj["stageid"] = stageInfo.Result[0].StageId;
                }


                Update Schemeupdate = new Update(Schemeinfo.DocType);
                dynamic Schemeparameters = ""; dynamic Schemeparametersdetails = new Dictionary<string, object>();
                parameters = Schemeinfo.Parameters;
                pkColumn = Schemeinfo.PrimaryKeyColumn;
                // The primary key value goes through a string and is converted to the type named
                // by Pk_DatatypeUniqueKey, e.g. "42" with "System.Int32" yields the int 42; an
                // unresolvable type name leaves Type.GetType null and ChangeType throws.
                pkid = Convert.ChangeType(((IDictionary<string, object>)Schemeinfo.Parameters)[pkColumn].ToString(), Type.GetType(Schemeinfo.Pk_DatatypeUniqueKey));
                Schemeparametersdetails.Add("stageid", stageInfo.Result[0].StageId);
                // Only the stageid column is set, on rows whose primary key column equals pkid.
                Schemeupdate.Values(Schemeparametersdetails).Where(Exp.Eq(pkColumn, pkid));
                var orgcontupdate = await BaseManager._repository.ExecuteAsync(request, Schemeupdate);
            }

            }      
            FormActionResponse returnresponse = new FormActionResponse();
            // The as cast yields null when the request object is not an ExpandoObject.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultpkvalue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);

        }

         public List<UniqueKey> AppliedApps 
        { 
           // Each read builds a new single-item list.
           get { return new List<UniqueKey> {Actions.CouponGeneration};}
        }
    }
}
