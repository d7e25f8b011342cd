/*
 * A form action that, after the request's transaction commits, finds every ticket whose ticket
 * group is tied to one of the submitted tag groups, then saves matching ticket members of the
 * submitted contact as follower level members. ExecuteAsync only registers NeedtoexecuteAsync as a
 * commit callback and returns at once. Both methods return the same success response: the
 * unchanged request object with the default primary key. The deferred work runs only when the
 * support tickets app is installed.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using SelectOptions = Unibase.Platform.Data.SelectOptions;
using Unibase.Platform.Keys;
using static Galmelio.Support.Actions;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class TagLevelMemberPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.TagLevelMemberPostActionProvider";
        public string FormActionName => "Tag Level Member Post";
        public string Description => "Tag Level Member PostActionProvider";
        public UniqueKey UniqueId
        {
            get { return Galmelio.Support.Actions.TagLevelMemberPost; }
        }

        public int ActionType => 2;

        /// <summary>
        /// Does the deferred work. It reads the contact and tag groups from the request, queries
        /// ticket ids with raw SQL, then, for each ticket, loads the matching ticket members and
        /// passes any it finds to SaveFollowerLevelMembersAsync.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> NeedtoexecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest (request);
            IDictionary<string, object> dictObj = obj;

            // The payload must hold a "RequestObj" dictionary with "contactid" and "TagControl"
            // keys. If either key is missing, the indexer throws. If the value is not a
            // dictionary, the cast yields null and the next read throws.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var identitymanager = DependencyConfig.Resolve<IIdentityManager>();
            var supportmanager = DependencyConfig.Resolve<ISupportManager>();
            var appmanager = DependencyConfig.Resolve<IAppManager>();

            var contactid = System.Convert.ToInt64(requestObj["contactid"].ToString());
            var groupWiseTags = requestObj["TagControl"].ToString();
            // TagControl is a JSON array of GroupWiseTag. Only the TagGroupId values are used, and
            // duplicates pass unchanged into the IN list.
            var groupWiseTagsReq = JsonHelper.DeserializeJson<List<GroupWiseTag>>(groupWiseTags);
            List<long> taggroupids = groupWiseTagsReq.Select(x=> x.TagGroupId).ToList();
            string supportuniqueid = "Galmelio_Extension_Support_Tickets_App_Tickets";
            var installedappinfo = await appmanager.GetInstalledAppAsync (srequest, supportuniqueid);
            // If the app is not installed, no tickets are touched and the method falls through to
            // the success response.
            if (installedappinfo.Result != null && !string.IsNullOrEmpty(installedappinfo.Result.InstalledAppId.ToString()))
            {
                string[] columns = new string[] { "tic.ticketid"};
                // For tag groups 3 and 7, this keeps tickets whose ticket group points to a
                // support setting with taggroupid 3 or 7.
                Exp condition = Exp.In("se.taggroupid", taggroupids);
                Unibase.Data.Sql.Select sql = new Unibase.Data.Sql.Select().Columns(columns)
                        .From("galmeliosupport_tickets tic")
                        .InnerJoin("galmeliosupport_ticketgroups tg", Exp.EqColumns("tic.ticketgroupid", "tg.ticketgroupid"))
                        .InnerJoin("galmeliosupport_settings se", Exp.EqColumns("tg.supportsettingid", "se.settingid"))
                        .Where(condition);
                // The sort goes on the shared select request, which GetJsonAsync then uses, since
                // DefaultSort in the options is empty.
                srequest.SortBy(new SortList { new Sort("TicketId", SortOrder.Ascending) });
                var parameters = sql.GetParameters(SqlDialect.Default());

                SelectOptions options = new SelectOptions()
                {
                    DefaultSort = "",
                    Parameters = parameters,
                    Query = sql.ToString(),
                    __TableName = ""
                };

                List<Ticket> ticketinfo = new List<Ticket>();
                // The query results come back as JSON text. Empty text leaves ticketinfo empty, so
                // the loop below does nothing.
                var data = await GetJsonAsync(srequest, "", options);
                if (!string.IsNullOrEmpty(data.Result.Data))
                {
                    ticketinfo = JsonHelper.DeserializeJson<List<Ticket>>(data.Result.Data);
                }


                for (int i = 0; i < ticketinfo.Count; i++)
                {
                   
                    var userroleinfo = await identitymanager.GetUserRolesAsync(srequest, contactid);
                    var roleIds = userroleinfo.Result.Select(x=> x.RoleId).ToList();

                    // A member qualifies only when all four conditions hold: its ticket is the
                    // current ticket, its user is the contact, its role is one of the contact's
                    // roles, and its LevelMemberTypeId equals 1.
                    Exp exp = Exp.And(Exp.And(Exp.And(Exp.Eq(TicketMember.Property.TicketId.ToString (), ticketinfo[i].TicketId),
                                  Exp.Eq(TicketMember.Property.UserId.ToString(), contactid)),
                                  Exp.In(TicketMember.Property.RoleId.ToString (), roleIds)),
                                  Exp.Eq(TicketMember.Property.LevelMemberTypeId.ToString(), 1)
                                  );
                    // The filter is set on the same select request that carried the ticket query's
                    // sort.
                    srequest.Filter(exp);
                    var ticketmemberinfo = await supportmanager.GetTicketMembersAsync(srequest);

                    // The save runs only when at least one member matched, and its response is not
                    // inspected.
                    if (ticketmemberinfo.Result.Count != 0)
                    {
                        var savefollower = await supportmanager.SaveFollowerLevelMembersAsync(request, ticketmemberinfo.Result);
                    }
                }

            }
            FormActionResponse returnresponce = new FormActionResponse();
            returnresponce.Obj = (dictObj as ExpandoObject);
            returnresponce.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;

            await DoNothingAsync();
           
            // The member update is handed to the transaction's OnCommit instead of being awaited.
            // The response built below therefore does not depend on the update's outcome.
            request.Transaction.OnCommit(() => NeedtoexecuteAsync (request, providerObject));

            FormActionResponse returnresponce = new FormActionResponse();
            returnresponce.Obj = (dictObj as ExpandoObject);
            returnresponce.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }

        /// <summary>
        /// Returns a new list holding just the TagLevelMemberPost key, the same key UniqueId
        /// returns.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.TagLevelMemberPost};
            }
        }
    }
}
