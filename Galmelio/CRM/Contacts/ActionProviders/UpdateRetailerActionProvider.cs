/*
 * Moves an organization to the stage named "Qualify" in the installed Contacts app. The private
 * ExecuteAsync finds the installed app by title and loads that app's stages. It then writes the
 * matching stage id into the galmeliocrm_organizations row keyed by defaultPKValue. The lookups
 * and the write run inside a transaction begun on the request.
 */
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders;

/// <summary>
/// Registered for the Customers app with action type 2; the public ExecuteAsync unpacks the
/// provider object into the private overload.
/// </summary>
public class UpdateRetailerActionProvider : BaseFormActionProvider, IFormActionProvider
{
    #region Properties

    public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Customers };

    public string ControllerClass => GetType().AssemblyQualifiedName;

    public string FormActionName => "Update Retailer";

    public string Description => "Update Retailer";

    public UniqueKey UniqueId => Actions.UpdateRetailer;

    public int ActionType => 2;

    #endregion Properties

    #region Constructors

    #endregion Constructors

    #region Private Methods

    private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue,
                                        ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
    {
        IDictionary<string, object> dictObj = obj;
        // The transaction scope spans the app and stage lookups and the raw update, and it is
        // disposed when the block ends.
        using (await request.BeginTransactionAsync())
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            var appinfo = await appmanager.GetInstalledAppsAsync(srequest);
            // The app is matched on the exact title "Contacts", and the first match is used.
            var appinstalledresult = appinfo.Result.Find(x => x.AppTitle == "Contacts");

            var appinstalledappInfo = await appmanager.GetInstalledAppAsync(srequest, appinstalledresult.InstalledAppId);

            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var stageInfo = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId);
            // The stage is picked by its status name "Qualify", not by id, and the first match
            // wins.
            var stageinfo = stageInfo.Result.Find(x => x.StageStatusName == "Qualify");
            var stageid = stageinfo.StageId;

            IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();

            // The target row is defaultPKValue, not a form field. With stageid 5 and key 42, the
            // statement becomes "update galmeliocrm_organizations set stageid=5 where
            // organizationid=42".
            string sql = "update galmeliocrm_organizations set stageid=" + stageid + " where organizationid=" + defaultPKValue;
            await dbcon.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Sql, null);
        }

        FormActionResponse Returnresponse = new FormActionResponse();
        Returnresponse.Obj = null;
        // The caller gets back the same key it supplied, with no object.
        Returnresponse.PkValue = defaultPKValue;


        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
    }

    #endregion Private Methods

    #region Public Methods

    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
    }

    #endregion Public Methods
}
