/*
 * Moves a submitted coupon request into its app's stage named "Active". When the form data carries
 * a RequestObj, it finds the installed coupon requests app and reads that app's stages. It takes
 * the id of the "Active" stage, writes it into the request object and runs a SQL update that sets
 * stageid on the coupon request row named by the document parameters. It always returns the
 * incoming object and the default primary key as a success.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CuponRequestActionProvider : BaseFormActionProvider
    {
        public override string ControllerClass { get => "Galmelio.Paybacks.Providers.ActionProviders.CuponRequestActionProvider"; }
        public override string FormActionName { get => "CouponRequest"; }
        public override string Description { get => "CouponRequest Action Provider"; }
        public override UniqueKey UniqueId => Actions.CouponRequest;
        public override int ActionType => 2;
        public override async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;

            // The form data must hold both "DocParameters" and "RequestObj" entries; the stage
            // change happens only when RequestObj is a string-keyed dictionary.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            IDictionary<string, dynamic> requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;
            dynamic stageInfo = "";
            dynamic parameters = "";
            string pkColumn = "";
            dynamic pkid = 0;
            // List.Find returns null when no parameter has this DocType; the later reads of
            // Parameters and PrimaryKeyColumn depend on it.
            DocParameter Schemeinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_couponrequests");
            var appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            if (requestObj != null)
            {
                var appinfo = await appManager.GetInstalledAppsAsync(srequest);
                // The app is matched by its UniqueId string among all installed apps.
                var appinstalledresult = appinfo.Result.Find(x => x.UniqueId == "Galmelio_Paybacks_Coupons_CouponRequests_App_CouponRequests");
                var appinstalledappInfo = await appManager.GetInstalledAppAsync(srequest, appinstalledresult.InstalledAppId);
                var stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
                // The stage list fetched with the extra true argument is the one whose first entry
                // is edited and used below; the second fetch is only searched by name.
                stageInfo = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId, true);
                var stage = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId);
                // Each stage named "Active" overwrites the first entry's StageId, so the last
                // match wins; with no match the first entry keeps its own id.
                foreach (var stages in stage.Result)
                {
                    if (stages.StageName == "Active")
                    {
                        stageInfo.Result[0].StageId = stages.StageId;
                    }
                }

                if (stageInfo.Result.Count > 0)
                {
                    // The key is only updated when the form already sent it; it is never added.
                    if (requestObj.ContainsKey("stageid"))
                    {
                        requestObj["stageid"] = stageInfo.Result[0].StageId;
                    }
                    if (requestObj.ContainsKey("stageid"))
                    {
                        requestObj["stageid"] = stageInfo.Result[0].StageId;
                    }
                    dynamic Schemeparametersdetails = new Dictionary<string, dynamic>();
                    parameters = (IDictionary<string, dynamic>)Schemeinfo.Parameters;
                    pkColumn = Schemeinfo.PrimaryKeyColumn;
                    // The key value is turned into a string and then converted to the type named
                    // by Pk_DatatypeUniqueKey, e.g. "42" becomes the long 42 when that name is
                    // "System.Int64".
                    pkid = Convert.ChangeType(((IDictionary<string, dynamic>)Schemeinfo.Parameters)[pkColumn].ToString(), Type.GetType(Schemeinfo.Pk_DatatypeUniqueKey));
                    Schemeparametersdetails.Add("stageid", stageInfo.Result[0].StageId);

                    // Builds an UPDATE on the table named by DocType that sets stageid where the
                    // primary key column equals pkid; the returned result is not inspected.
                    var Schemeupdate = new Unibase.Data.Sql.Update(Schemeinfo.DocType);
                    Schemeupdate.Values(Schemeparametersdetails).Where(Unibase.Data.Expressions.Exp.Eq(pkColumn, pkid));
                    var orgcontupdate = await _repository.ExecuteAsync(request, Schemeupdate);
                }

            }
            var returnresponse = new FormActionResponse();
            // The response carries the same object, so a stageid written above goes back to the
            // caller.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }

        public override List<UniqueKey> AppliedApps { get => new List<UniqueKey> { Actions.CouponRequest }; }
    }
}
