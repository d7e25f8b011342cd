/*
 * Adds every user who holds a given role as a follower of a target id taken from the submitted
 * form, then returns the form data unchanged. ExecuteAsync reads the role id and target id from
 * the request dictionary and asks the identity manager for that role's users. It inserts one
 * follower row per user, awaiting each save in turn. The action is keyed and applied under
 * Actions.LevelMember.
 */
using System.Dynamic;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Infos;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class LevelMemberPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.LevelMemberPreActionProvider";

        public string FormActionName => "Level Member";

        public string Description => "Level Member PreActionProvider";

        public UniqueKey UniqueId => Actions.LevelMember;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            dynamic requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var reqObj = requestObject as IDictionary<string, object>;
            var selectRequest = SelectRequest.FromRequest(request);
            var role = reqObj["roleid"].ToString();
            // Despite its name, this value becomes the followed id on each inserted row.
            var userId = reqObj["ticketgroupid"].ToString();

            var iidentityManager = DependencyConfig.Resolve<IIdentityManager>();
            var identityManagerResponse = await iidentityManager.GetUserRolesByRoleIdAsync(selectRequest, Convert.ToInt64(role));

            foreach (var role_user in identityManagerResponse.Result) 
            {    
                if(role_user.ToString() != "")
                {
                    // A fresh options object with Id 0 and IsNewEntity true marks each save as an
                    // insert into the followers table.
                    var option = new EntityOptions()
                    {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = true,
                            TableName = "unibasecmn_followers",
                            PkColumn = "followerid",
                            IsExcludeFromAudit = false
                    };
                    dynamic obj = new Dictionary<string, object>();
                    obj.Add("userid", Convert.ToInt64(role_user.UserId));
                    obj.Add("followid", Convert.ToInt64(userId));
                    // The "__Id" and "__IsNewEntity" keys repeat the options' Id and IsNewEntity
                    // values.
                    obj.Add("__Id", 0);
                    obj.Add("__IsNewEntity", true);
                    obj.Add("statusid", 1);
                    await _repository.SaveAsync(request, option, obj);
                }
            }
            var response = new FormActionResponse();
            // If the request object is not an ExpandoObject, Obj is set to null rather than
            // throwing.
            response.Obj = reqObj as ExpandoObject;
            response.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }

        public List<UniqueKey> AppliedApps => new() { Actions.LevelMember };
    }
}
