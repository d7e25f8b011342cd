/*
 * Runs after a document's stage changes, and for an employee whose new stage has a RefStatusId of
 * 5 or 6 it removes that employee's platform user. It loads the new stage and the employee, found
 * by version guid. If the employee's identity still has login enabled, it deletes the user,
 * disables login, refreshes the subscription's active-user count on subscription tenants, and ends
 * the user's sessions. The managers come from DependencyConfig on every call, and OnChangingAsync
 * does no work.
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
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class EmployeeStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "EmployeeStageChange";

        public string Description => "to disable the login when employee is relieved ,termination";

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.DisableEmployeeLogin;
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);

            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var userManager = DependencyConfig.Resolve<IUserManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var identityManager = DependencyConfig.Resolve<IIdentityManager>();

            // One SelectRequest built from the action request serves every read below, while the
            // write calls take the original request.
            var srequest = SelectRequest.FromRequest(request);

            int stagestatus = 5;

            int stagestatus1 = 6;
            int onboardstagestatus = 3;

            var newStageInfo = await stageManager.GetStageAsync(srequest, obj.NewId);
            var oldStageInfo = await stageManager.GetStageAsync(srequest, obj.OldId);
            var employeeinfo = await contactManager.GetEmployeeByGuidAsync(srequest, obj.Versionguid.ToString());


            // Both the new stage and the employee must be found before anything is changed. For
            // example, a new stage with RefStatusId 3 falls straight through to the success
            // response.
            if (newStageInfo.Result != null && employeeinfo.Result != null && (newStageInfo.Result.RefStatusId == stagestatus || newStageInfo.Result.RefStatusId == stagestatus1))
            {
                var userInfo = await identityManager.GetUserAsync(srequest, employeeinfo.Result.UnibaseId);

                if (userInfo.Result != null)
                {
                    // Only a user whose login is still enabled is processed, so a user already
                    // handled by an earlier change is not deleted or disabled a second time.
                    if (userInfo.Result.LoginEnabled == true)
                    {
                        // Deleting the user and disabling its login both act on the employee's
                        // UnibaseId, and both finish before the active count below is read.
                        await userManager.DeleteUserAsync(request, employeeinfo.Result.UnibaseId);
                        await identityManager.DisableLoginAsync(request, employeeinfo.Result.UnibaseId);

                        // The setting is read as text. Convert.ToBoolean turns a missing (null)
                        // value into false, so tenants without the key skip the count update.
                        var IsSubScriptionTenant = Unibase.Configurations.ConfigurationRegistry.Configuration["TemplateSettings:IsSubScriptionTenant"];

                        if (Convert.ToBoolean(IsSubScriptionTenant) && IsSubScriptionTenant != null)
                        {
                            var empinfo = DependencyConfig.Resolve<IContactManager>();
                            // The current active internal-login count is read after this user was
                            // deleted and disabled. Its TotalRecords is passed to the subscription
                            // as an int.
                            var EmpCount = empinfo.GetCurrentInternalUserLoginActiveCount(srequest);
                            var SubscriptionInfo = DependencyConfig.Resolve<ISubscriptionManager>();
                            await SubscriptionInfo.UpdateactiveusercountAsync(request, Convert.ToInt32(EmpCount.Result.TotalRecords));
                        }

                        // Sessions are ended last, once the account can no longer log in again.
                        SessionManager.DestroySessions(employeeinfo.Result.UnibaseId);
                    }
                }

            }

            // Success is returned even when nothing changed, for example when the stage or the
            // employee is missing or the user has no login.
            return ActionResponse.CreateSuccessResponse("Success");
        }


        /// <summary>
        /// No check is made before the change, and the returned task completes with a null
        /// response.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);
            return default;
        }
    }

}
