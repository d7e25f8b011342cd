/*
 * Blocks a stage change on a record when it goes from the stage named Account to the stage named
 * Lead, or from Lead to Account, and lets every other change through. OnChangingAsync looks up the
 * old and new stages by id through the stage manager and compares their names. It returns an error
 * response with code 417 to stop the change, or a success response to allow it.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class AccountStageChangePreActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass { get { return "Unibase.Platform.Providers.ActionProviders.AccountStageChangePreActionProvider"; } }

        public string FormActionName { get { return "Account Stage Change"; } }

        public string Description { get { return "Account Stage ActionProvider"; } }

        public int ActionType => 1;

        /// <summary>
        /// Ties this provider to the Actions.AccountStagetoLead key.
        /// </summary>
        public UniqueKey UniqueId => Actions.AccountStagetoLead;

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
           
            // Both lookups share one select request built from the incoming action request.
            var newStageInfo = await stageManager.GetStageAsync(srequest, obj.NewId);
            var oldStageInfo = await stageManager.GetStageAsync(srequest, obj.OldId);           
            // A stage that isn't found keeps its name as an empty string, so it never matches
            // either rule and the change is allowed.
            var oldstagename = "";
            var newstagename = "";
            if (oldStageInfo.Result != null)
            {
                oldstagename = oldStageInfo.Result.StageName;
            }
            if (newStageInfo.Result != null)
            {
                newstagename = newStageInfo.Result.StageName;
            }
            // The name checks are exact and case-sensitive: old "Account" with new "Lead" returns
            // 417, but "account" with "Lead" succeeds.
            if (oldstagename == "Account" && newstagename == "Lead")
            {
                return ActionResponse.CreateErrorResponse("417", "Lead Stage couldn't be moved to Account");
            }
            if (oldstagename == "Lead" && newstagename == "Account")
            {
                return ActionResponse.CreateErrorResponse("417", "Lead Stage couldn't be moved to Account");
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
