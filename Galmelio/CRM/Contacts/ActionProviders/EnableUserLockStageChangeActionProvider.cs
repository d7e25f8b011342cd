/*
 * Runs before a stage change is saved. It finds the employee from the change's version guid and
 * locks that employee's platform user through EnableUserLockAsync, passing the returned user data
 * back in the success response. OnChangedAsync does no work.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;


using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Membership;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Security;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class EnableUserLockStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass =>"Unibase.Platform.Providers.ActionProviders.EnableUserLockStageChangeActionProvider";

        public string FormActionName => "EnableStageUserLock";

        public string Description => "EnableUserLock ActionProvider";

        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.EnableStageUserLock;

        /// <summary>
        /// Because this method is not async, default here is a null Task rather than a completed
        /// task.
        /// </summary>
        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return default;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);

            var sRequest = SelectRequest.FromRequest(request);
            var umanager = DependencyConfig.Resolve<IUserManager>();
            var _contactmanager = DependencyConfig.Resolve<IContactManager>();
            IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();

            var stageinfo = await stagemamager.GetStageAsync(sRequest, obj.NewId);
            var oldstageinfo = await stagemamager.GetStageAsync(sRequest, obj.OldId);

            var empinfo = await _contactmanager.GetEmployeeByGuidAsync(sRequest, obj.Versionguid);

            // There are three outcomes. If the employee is found and the guid is non-empty, the
            // user is locked and success carries the user data. If the employee is found but the
            // guid is empty, error "1" is returned. If no employee is found, success is returned
            // without data.
            if (empinfo != null && empinfo.Result != null)
            {
                // This guid test runs after the lookup has already used the same guid.
                if (!String.IsNullOrEmpty(obj.Versionguid))
                {
                    var userdata = await umanager.EnableUserLockAsync(request,empinfo.Result.UnibaseId);
                    return ActionResponse.CreateSuccessResponse("Success", userdata);
                }
                return ActionResponse.CreateErrorResponse("1", $"Failed to update Stage");
            }

            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
