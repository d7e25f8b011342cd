/*
 * Replaces the member list of a support level once the form save commits. ExecuteAsync only
 * registers NeedtoexecuteAsync on the transaction's commit and returns the request object
 * immediately. The deferred step stamps the level's ids onto every posted member and deletes
 * stored members missing from the post. It then saves the posted list, refreshes follower level
 * members on the level group's tickets, and removes followers for the deleted users.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Support.Entities;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Galmelio.Support.Requests;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    internal class LevelMemberPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.LevelMemberPostActionProvider";

        public string FormActionName => "Level Member Post";

        public string Description => "Level Member PostActionProvider";

        public UniqueKey UniqueId => Actions.LevelMemberPost;

        public int ActionType => 2;

        private async Task<ActionResponse<FormActionResponse>> NeedtoexecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            ISupportManager supportmanager = DependencyConfig.Resolve<ISupportManager>();
            IFollowerManager followermanager = DependencyConfig.Resolve<IFollowerManager>();
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            ITagManager tagmanager = DependencyConfig.Resolve<ITagManager>();
            var customeruniqueid = "Galmelio_Platform_Crm_Customers_App_Customers";
            var phonebookuniqueid = "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook";
            // The first .Result blocks until the lookup task finishes; the second reads the
            // response payload holding the installed app.
            var custinstalledappidAsync = appmanager.GetInstalledAppAsync(srequest, customeruniqueid).Result;
            long custinstalledappid = custinstalledappidAsync.Result.InstalledAppId;
            var phoneinstalledappidAsync = appmanager.GetInstalledAppAsync(srequest, phonebookuniqueid).Result;
            long phoneinstalledappid = phoneinstalledappidAsync.Result.InstalledAppId;
            // The form values sit under "RequestObj". levelgroupid and levelmembers, a JSON array
            // string, are read from there.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // If no doc parameter has this doc type, Find returns null and the next line throws a
            // NullReferenceException.
            DocParameter levelinfo = docParametersList.Find(x => x.DocType == "galmeliosupport_levels");
            long levelId = Convert.ToInt64((levelinfo.Parameters as IDictionary<string, object>)["levelid"]);
            int levelmembertypeid = Convert.ToInt32((levelinfo.Parameters as IDictionary<string, object>)["levelmembertypeid"]);
            long installedappid = Convert.ToInt64((levelinfo.Parameters as IDictionary<string, object>)["installedappid"]);
            long levelgroupId = Convert.ToInt64(requestObj["levelgroupid"].ToString());
            var levelMemberInfo = requestObj["levelmembers"].ToString();
            List<Requests.LevelMember> levmemReq = JsonHelper.DeserializeJson<List<Requests.LevelMember>>(levelMemberInfo);
            // The level's member type, group, level and installed app ids overwrite whatever was
            // posted for each member. A member from the customers app is moved to the phonebook
            // app id.
            for (int i = 0; i < levmemReq.Count; i++)
            {
                levmemReq[i].LevelMemberTypeId = levelmembertypeid;
                levmemReq[i].LevelGroupId = levelgroupId;
                levmemReq[i].LevelId = levelId;
                levmemReq[i].InstalledappId = installedappid;
                if (levmemReq[i].UserInstalledAppId == custinstalledappid)
                {
                    levmemReq[i].UserInstalledAppId = phoneinstalledappid;
                }
            }
            var levmeminfo = await supportmanager.GetLevelMembersByLevelIdAsync(srequest, levelId);            
            // Stored members whose LevelMemberId is not among the posted ids are deleted. For
            // example, stored ids {4, 5, 6} with posted ids {5, 0} delete 4 and 6.
            HashSet<long> diffids = new(levmemReq.Select(s => s.LevelMemberId));
            List<Infos.LevelMember> differentLevelMembers = levmeminfo.Result.Where(a => !diffids.Contains(a.LevelMemberId)).ToList();
            if (differentLevelMembers.Count > 0)
            {
                foreach (Infos.LevelMember del in differentLevelMembers)
                {
                    await _repository.DeleteAsync<LevelMemberEntity>(request, del.LevelMemberId);
                }
            }
            // Saving happens after the deletions, so the stored level ends up matching the posted
            // list.
            var info = await supportmanager.SaveLevelMemberAsync(request,levmemReq);
            // Unlike the stage change handler, this filter does not restrict by user; it takes
            // every type-1 ticket member in the level group.
            Exp exp = Exp.And(Exp.Eq(TicketMember.Property.LevelGroupId.ToString(), levelgroupId),Exp.Eq(TicketMember.Property.LevelMemberTypeId.ToString(), 1));
            srequest.Filter(exp);
            var ticketmemberinfo = await supportmanager.GetTicketMembersAsync(srequest);
            var savefollower = await supportmanager.SaveFollowerLevelMembersAsync(request, ticketmemberinfo.Result);
            // The HashSet removes duplicate ticket ids, so each ticket is processed once even when
            // it has several matching members.
            List<long> tMemberInfo = new HashSet<long>(ticketmemberinfo.Result.Select(s => s.TicketId)).ToList();
            // These are the user ids of the deleted members. Their follower entries are removed
            // from each ticket, and when nothing was deleted the per-ticket delete is skipped.
            List<long> userids = differentLevelMembers.Select(s => s.UserId).ToList();
            foreach (long ticket in tMemberInfo)
            {
                var ticketinfo = await supportmanager.GetTicketAsync(srequest, ticket);
                if (userids.Count>0)
                {
                    var deletefollowerlevmem = await supportmanager.DeleteFollowerLevelMembersAsync(srequest, userids, ticketinfo.Result);
                }                
            }
            FormActionResponse returnresponce = new();
            // The as cast yields null if the request object is not an ExpandoObject.
            returnresponce.Obj = dictObj as ExpandoObject;
            returnresponce.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success",returnresponce);
        }
        /// <summary>
        /// Does no membership work itself. The changes run only through the commit callback, so a
        /// rolled-back save leaves members and followers untouched.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            FormActionResponse returnresponce = new();
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            returnresponce.Obj = dictObj as ExpandoObject;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            await DoNothingAsync();
            // providerObject is captured by the lambda and read only when the commit callback
            // runs.
            request.Transaction.OnCommit(() => NeedtoexecuteAsync(request, providerObject));
            returnresponce.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                    Actions.LevelMemberPost
                };
            }
        }
    }
}
