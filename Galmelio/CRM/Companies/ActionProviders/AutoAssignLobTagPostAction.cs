/*
 * Runs as a form action that makes sure the current user has a group-wise tag for a lob's tag
 * group. It loads the lob whose id is the form's default primary key and reads its TagGroupId. It
 * then looks up the user's existing tags for that group and saves one only when none exist. On
 * success the request object and primary key are handed back unchanged; each failure returns an
 * error response with code 501.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Enums;
using Unibase.Dependency;
using System.Dynamic;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Companies.ActionProviders
{
    class AutoAssignLobTagPostAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Unibase.CRM.Providers.ActionProviders.AutoAssignLobTagPostActionProvider";

        public string FormActionName => "AutoAssignLobTag";
        public string Description => "Lob AutoAssignLobTag";

        public UniqueKey UniqueId => Actions.AutoAssignLobTag;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Checked first because both RequestObject and DefaultPKValue are read from
            // providerObject just below.
            if (providerObject is null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("501", "provider Object cannot be null");
            }

            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;

            ILobManager _lobManager = DependencyConfig.Resolve<ILobManager>();
            ITagManager _tagmanager = DependencyConfig.Resolve<ITagManager>();

            var srequest = SelectRequest.FromRequest(request);

            IDictionary<string, object> dictObj = obj;

            if (dictObj is null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("501", "RequestObject cannot be null");
            }

            // The form's primary key is used as the lob id; when no lob matches, Result is null
            // and the next check returns an error.
            var lobInfo = await _lobManager.GetLobAsync(srequest, defaultPKValue);

            if (lobInfo is null || lobInfo.Result is null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("501", "Lob Not fount");
            }

            var TagGroupId = lobInfo.Result.TagGroupId;

            var GroupWiseTagInfo = await _tagmanager.GetGroupWiseTagByRefidandTaggroupidAsync(srequest, request.Identity.UserId, TagGroupId);

            // Saving only on an empty result keeps repeated runs from adding a second tag for the
            // same user and group; one or more existing entries skip the save entirely.
            if (GroupWiseTagInfo.Result.Count == 0)
            {
                var result = await _tagmanager.SaveGroupWiseTagAsync(request, TagGroupId, request.Identity.UserId);

                if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("501", result.Message);
                }

            }
            var formAction_res = new FormActionResponse();
            // The request object is returned as it came in, so this action changes no form values.
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
