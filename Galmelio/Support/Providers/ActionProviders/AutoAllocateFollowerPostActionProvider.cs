/*
 * Adds followers to a support ticket after its form is saved. The ticket id comes from the ticket
 * document parameters, and the contact and contact type come from the request object. The ticket
 * group id comes from the first entry of the JSON navigation tag. For restricted users, the
 * manager linked to the user's organisation's default address becomes a follower and the ticket's
 * allocatedto. Group members with a tag in the support setting's tag group and the login's default
 * branch are then added, followed by the request contact. The provider object is returned with the
 * default primary key.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;

using Galmelio.CRM.Contacts.Managers;
using Galmelio.Support.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using O = Unibase.Data.Expressions.Exp;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class AutoAllocateFollowerPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => typeof(AutoAllocateFollowerPostActionProvider).ToString();
        public string FormActionName => "Auto Allocate Follower";
        public string Description => "Auto Allocate Follower PostActionProvider";

        public UniqueKey UniqueId => Actions.AutoAllocateFollowerPost;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var providerObjectId = providerObject.IdValue;

            var providerObjectExpando = providerObject.RequestObject;

            var docParameters = providerObject.DocParametersList;
            var DefaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> providerObjectDictionary = providerObjectExpando;
            // The provider object must hold a RequestObj dictionary with navigationtag, contactid
            // and contact_type entries, since each is read by key below.
            IDictionary<string, object> requestDictionary = providerObjectDictionary["RequestObj"] as IDictionary<string, object>;
            
           var selectRequest = SelectRequest.FromRequest(request);
           
           var ticketParameter = docParameters.Find(x => x.DocType == "galmeliosupport_tickets");

            // navigationtag is a JSON array whose first element is itself a JSON object, so an
            // empty array leaves nothing to index at position 0.
            List<object> naviTag = JsonHelper.DeserializeJson(requestDictionary["navigationtag"].ToString(), typeof(List<object>)) as List<object>;
            ExpandoObject parentTag = (ExpandoObject)JsonHelper.DeserializeJson(naviTag[0].ToString(), typeof(ExpandoObject));

            IDictionary<string, object> parentTagDictionary = parentTag;

            // TicketGroupId goes through its string form into a long, so a value of "15" becomes
            // 15. Because the result is declared dynamic, the manager calls that take it are bound
            // at run time.
            dynamic parentTicketId = Convert.ToInt64(Convert.ChangeType(((dynamic)parentTagDictionary["TicketGroupId"]).ToString(), typeof(object)).ToString());

            // Requires a document parameter of type galmeliosupport_tickets that carries a
            // ticketid entry.
            var ticketId = Convert.ToInt64(ticketParameter.Parameters["ticketid"]);
            var contactId = Convert.ToInt64(requestDictionary["contactid"]);
            var contactType = Convert.ToInt64(requestDictionary["contact_type"]);
            var userId = selectRequest.Identity.UserId;

            long defaultbranchid = 0;
            // When the identity has no settings, this returns an error before any follower or
            // ticket row is written. Otherwise the login's branchid setting becomes the branch
            // that group members must share.
            if (selectRequest.Identity.Settings == null)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("messages.error.pleaseConfigureDefaultBranchforthisLogin", "Please Configure Default Branch for this login");
            defaultbranchid = Convert.ToInt64(selectRequest.Identity.GetSetting("branchid").SettingValue);

            var supportManager = DependencyConfig.Resolve<ISupportManager>();
            var tagManager = DependencyConfig.Resolve<ITagManager>();
            var followManager = DependencyConfig.Resolve<IFollowerManager>();
            var userBranchManager = DependencyConfig.Resolve<ICompanyManager>();
            var ticketGroup = await supportManager.GetTicketGroupAsync(selectRequest, parentTicketId);
            // The filter is added to the shared selectRequest, so it stays on the request passed
            // to every later manager call in this method.
            var settingFilter = O.Eq(Galmelio.Support.Infos.Setting.Property.SettingId.ToString(), ticketGroup.Result.SupportSettingId);
            selectRequest.Filter(settingFilter);
            var supsettinginfo = await supportManager.GetSupportSettingAsync(selectRequest);
            var ticketGroupinfo = await supportManager.GetUsersTicketGroupAsync(selectRequest, parentTicketId);
            if (selectRequest.Identity.IsRestrictedUser)
            {
                var orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
                var contactManager = DependencyConfig.Resolve<IContactManager>();
                var orguserinfo = await orgContactManager.GetOrgContactAsync(selectRequest, userId);
                // Stays 0 when the user has no organisation contact, and the manager lookup then
                // runs with address id 0.
                var contactaddressId = Convert.ToInt64(0);
                if (orguserinfo.Result != null)
                {
                    var userinfo = await contactManager.GetContactByUseridAsync(selectRequest, orguserinfo.Result.OrgId);
                    contactaddressId = userinfo.Result.DefaultAddressId;
                }
                var mailboxconfiguration = new List<Parameter>();
                mailboxconfiguration.Add(new Parameter($"@contactaddressid", Convert.ToInt64(contactaddressId)));
                // Only the first matching manager row is used, even if several rows share the
                // address.
                var query = new Select().AllColumns().From("galmeliocrm_managers").Where("contactaddressid", Convert.ToInt64(contactaddressId));
                var mailbox = await GetDataTableAsync(selectRequest, query, mailboxconfiguration);
                if (mailbox.Rows.Count > 0)
                {
                    // The same employeeid is saved both as a follower and as the ticket's
                    // allocatedto value.
                    var manager = mailbox.Rows[0]["employeeid"];
                    var follower = new Unibase.Platform.Forms.Requests.Follower
                    {
                        ContactIds = manager.ToString(),
                        IsManager = false,
                        IsSystemGenerated = false,
                        FollowId = Convert.ToInt64(ticketId)
                    };
                    await followManager.SaveFollowerAsync(request, follower);
                    var dependency = new Update("galmeliosupport_tickets");
                    var dependencyValues = new Dictionary<string, object>();
                    dependencyValues.Add("allocatedto", manager);
                    dependency.Values(dependencyValues)
                        .Where(O.Eq("ticketid", Convert.ToInt64(ticketId)));
                    // Runs through the base class repository with the original action request, not
                    // the filtered selectRequest.
                    var objinsertdependency = await _repository.ExecuteAsync(request, dependency);
                }
            }
            // Collects qualifying group members into one comma-separated list so they are saved by
            // a single SaveFollowerAsync call.
            if (ticketGroupinfo.Count != 0)
            {
                var extractedTag = "";
                // A member qualifies only when they have a tag in the setting's tag group and also
                // belong to the default branch. For example, if contacts 4 and 9 qualify, the list
                // builds as "4,9," and is trimmed to "4,9".
                for(int i=0;i< ticketGroupinfo.Count; i++)
                {
                    List<GroupWiseTag> grpwisetaginfo = await tagManager.GetGroupWiseTagAsync(selectRequest, ticketGroupinfo[i].ContactId).Result;
                    List<UserBranch> companyinfo = await userBranchManager.GetUserBranchesAsync(selectRequest, ticketGroupinfo[i].ContactId).Result;
                    var matchedTags = grpwisetaginfo.Where(x => x.TagGroupId == supsettinginfo.Result.TagGroupId).ToList();
                    var matchedBranches = companyinfo.Where(a => a.BranchId == defaultbranchid).ToList();
                    if (matchedTags.Count > 0 && matchedBranches.Count > 0)
                    {
                        extractedTag += ticketGroupinfo[i].ContactId + ",";
                    }
                }

                // The list starts as an empty string, so this skips the save when no member
                // qualified.
                if (extractedTag != null && extractedTag != "")
                {
                    extractedTag = extractedTag.TrimEnd(',');
                    var follower = new Unibase.Platform.Forms.Requests.Follower
                    {
                        ContactIds = extractedTag,
                        IsManager = false,
                        IsSystemGenerated = false,
                        FollowId = Convert.ToInt64(ticketId)
                    };
                    await followManager.SaveFollowerAsync(request, follower);
                }
            }

            // The request contact is added as a follower in every successful run, whether or not
            // the earlier steps added anyone.
            var allfollower = new Unibase.Platform.Forms.Requests.Follower
            {
                ContactIds = contactId.ToString(),
                IsManager = false,
                IsSystemGenerated = false,
                FollowId = Convert.ToInt64(ticketId)
            };
            await followManager.SaveFollowerAsync(request, allfollower);

            // For contact type 0, a follower parent row is saved with the contact as both user and
            // parent and a statusid of 1. The response is not checked.
            if (contactType == 0)
            {
                var userFollower = new FollowerParent
                {
                    statusid = 1,
                    UserId = contactId,
                    ParentId = contactId
                };
                ActionResponse resultObj = await followManager.SaveFollowerParentAsync(request, userFollower);
            }


            var respObj = new FormActionResponse();
            
           // The incoming provider object is passed back unchanged as the response object, paired
           // with the default primary key.
           respObj.Obj = providerObjectDictionary as ExpandoObject;

            respObj.PkValue = DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", respObj);
        }

        /// <summary>
        /// The action applies only to its own key, which is the same value as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.AutoAllocateFollowerPost };
    }
}
