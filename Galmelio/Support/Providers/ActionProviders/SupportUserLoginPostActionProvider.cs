/*
 * Runs after the support user login form. It loads the user named by the nested unibaseid. A
 * known, non-anonymous user with no link to the caller's tenant gets a new user-tenant link and
 * has login enabled. An anonymous user gets an error. An unknown or already-linked user passes
 * straight through to the success response, which returns the submitted object unchanged.
 */
using System.Dynamic;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using UserTenant = Unibase.Platform.Common.Requests.UserTenant;
using Unibase.Platform.Keys;
using Unibase.Platform.Membership.Managers;

namespace Galmelio.Support.Providers.ActionProviders;

#region Support User Login PostAction For Email
/// <summary>
///  Support User Login PostAction For Email
/// </summary>
public class SupportUserLoginPostActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public new string ControllerClass => "Galmelio.Support.Providers.ActionProviders.SupportUserLoginPostActionProvider";
    public new string FormActionName => "Support User Login";
    public new string Description => "Support User Login PostActionProvider";

    public new UniqueKey UniqueId
    {
        get { return Actions.SupportUserLoginPost; }
    }

    public new int ActionType => 2;

    public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        object IdValue = providerObject.IdValue;
        ExpandoObject obj = providerObject.RequestObject as ExpandoObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        var defaultPKValue = providerObject.DefaultPKValue;
        IDictionary<string, object> dictObj = obj;
        // The payload sits under "RequestObj" and must be a string-keyed dictionary; otherwise
        // requestObj is null and the reads below throw.
        IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

        var reftenantid = requestObj["reftenantid"].ToString();
        var oldunibaseid = requestObj["unibaseid"].ToString();

        // The tenant to link is the caller's current tenant, not the reftenantid from the payload.
        long newtenantid = request.Identity.TenantId;

        IUserManager usermanager = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
        ICommonManager commonManager = Unibase.Dependency.DependencyConfig.Resolve<ICommonManager>();
        var identityManager = DependencyConfig.Resolve<IIdentityManager>();

        var sRequest = new SelectRequest(null) { Identity = request.Identity };
        var UserInfo = await usermanager.GetUserAsync(sRequest, oldunibaseid);
        // A null user Result skips both branches and returns success without creating a link.
        if (UserInfo.Result != null && UserInfo.Result.IsAnonymousUser == false)
        {
            // A link is created only when none exists yet for this user in the caller's tenant, so
            // repeated logins do not add duplicates.
            var usertenantinfo = await commonManager.GetUserTenantAsync(sRequest, newtenantid, oldunibaseid);
            if (usertenantinfo.Result == null)
            {
                var arequest = new ActionRequest { Identity = request.Identity };
                // The identity's tenant is set to 0 for the save call and set back to the new
                // tenant id right after it.
                arequest.Identity.TenantId = 0;

                // The new link is marked not default with AutoLogin on, so the user's existing
                // default tenant is kept.
                var usertenantreq = new UserTenant()
                {
                    UnibaseId = oldunibaseid,
                    TenantId = newtenantid,
                    StatusId = 1,
                    IsDefault = false,
                    AutoLogin = true
                };

                var usertenant = await commonManager.SaveUserTenantAsync(arequest, usertenantreq);
                arequest.Identity.TenantId = newtenantid;
                var contact = await usermanager.GetUserAsync(sRequest, oldunibaseid);

                if (contact == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "There is an error while registering!");
                }

                // Login is enabled with the original request; the returned result is not checked.
                await identityManager.EnableLoginAsync(request, oldunibaseid);

            }
        }
        else if (UserInfo.Result != null && UserInfo.Result.IsAnonymousUser == true)
        {
            // Anonymous users are rejected, whether or not a tenant link exists.
            return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Anonymous User Login!");

        }
        FormActionResponse returnresponce = new FormActionResponse();
        returnresponce.Obj = dictObj as ExpandoObject;
        returnresponce.PkValue = defaultPKValue;

        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
    }

    /// <summary>
    /// AppliedApps lists only this provider's own action key.
    /// </summary>
    public new List<UniqueKey> AppliedApps
    {
        get
        {
            return new List<UniqueKey>
            {
               Actions.SupportUserLoginPost
            };
        }
    }

}
#endregion
