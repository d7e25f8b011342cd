/*
 * Checks the tags submitted for a ticket group and then brings the level members of the group's
 * tickets into line with the group's level members. ExecuteAsync reads its inputs from the
 * submitted form object and requires a support setting id. It returns an error naming the other
 * ticket group as soon as a submitted tag is already held by a different ticket group. If every
 * entry passes, it works through each ticket of the group: it removes members who are not level
 * members and adds missing level members who qualify by tag group and branch. It then returns
 * success with the request object and default primary key unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Tag = Unibase.Platform.Forms.Infos.Tag;

namespace Galmelio.Support.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Actions.TicketGroupTagItemPre and listed for the
    /// TicketGroup app through AppliedApps.
    /// </summary>
    public class TicketGroupTagItemsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// ControllerClass repeats this type's full namespace-qualified name.
        /// </summary>
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.TicketGroupTagItemsPreActionProvider";
        public string FormActionName => "TicketGroup TagItems";
        public string Description => "TicketGroup TagItems PreActionProvider";

        public UniqueKey UniqueId => Actions.TicketGroupTagItemPre;

        public int ActionType => 1;


        /// <summary>
        /// Inputs come from the ExpandoObject in providerObject.RequestObject, read through its
        /// IDictionary view, so a missing key such as TagControl or ticketgroupid throws
        /// KeyNotFoundException.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var recordId = providerObject.IdValue;
            var ExpandoObject = providerObject.RequestObject;
            var DocParameters = providerObject.DocParametersList;
            long PKValue = providerObject.DefaultPKValue;

            SelectRequest sr = SelectRequest.FromRequest(request);
            IDictionary<string, object> obj = ExpandoObject;
            // TagControl holds a JSON array. Each element is turned back into a string and
            // deserialized again inside the loop.
            var TagControl = JsonHelper.DeserializeJson(obj["TagControl"].ToString(), typeof(List<object>)) as List<object>;

            ITagManager tagmanager = DependencyConfig.Resolve<ITagManager>();
            ISupportManager supmanager = DependencyConfig.Resolve<ISupportManager>();
            IFollowerManager folmanager = DependencyConfig.Resolve<IFollowerManager>();
            ICompanyManager commanager = DependencyConfig.Resolve<ICompanyManager>();
            // Id of the ticket group being edited. Zero skips the step that drops tags this group
            // already owns.
            long TagRefid = Convert.ToInt64(obj["ticketgroupid"].ToString());
            var SupportSettingId = obj["supportsettingid"].ToString();
            // Despite its name, this holds the issuegroupid value, which selects the level member
            // users further down.
            string IsAllowAssign = Convert.ToString(obj["issuegroupid"].ToString());
            // Every new follower must share the caller's branch, taken from the identity's
            // branchid setting.
            long defaultbranchid = Convert.ToInt64(sr.Identity.GetSetting("branchid").SettingValue);
            SelectResponse<Setting> supsettinginfo = new SelectResponse<Setting>();
            // Only an exact empty string is rejected here. A whitespace or non-numeric id reaches
            // Convert.ToInt64 and throws FormatException.
            if (SupportSettingId != "")
            {
                var eq = Exp.Eq(Setting.Property.SettingId.ToString(), Convert.ToInt64(SupportSettingId));
                sr.Filter(eq);
                // The TagGroupId of this setting later decides which level members can be added as
                // followers.
                supsettinginfo = await supmanager.GetSupportSettingAsync(sr);
            }
            else {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Support Setting is Required");
            }



            // Returns on the first conflict found, so later entries are not checked and no
            // membership changes happen.
            foreach (var grp in TagControl)
            {
                var ecp = (System.Dynamic.ExpandoObject)JsonHelper.DeserializeJson(grp.ToString(), typeof(System.Dynamic.ExpandoObject));
                IDictionary<string, dynamic> gdict = ecp;
                // An entry with an IsPortabilityProvider key carries tag names, and an entry with
                // a TagItems key carries tag ids. An entry with neither key is ignored.
                if (gdict.ContainsKey("IsPortabilityProvider"))
                {
                    var TagNames = gdict["TagNames"].ToString();
                    
                    // For example, "Billing|Refunds" gives two name lookups. Names with no
                    // matching tag are skipped.
                    var TagNamescon = TagNames.Split('|');
                    Tag supportTicketGroupTags = new Tag();
                    foreach (var records in TagNamescon)
                    {
                        var result = await tagmanager.GetTagAsync(sr, records);
                        supportTicketGroupTags = result.Result;
                        if (supportTicketGroupTags != null)
                        {
                            SelectResponse<TagItem> tgrefid = await tagmanager.GetTagItemTagIdAsync(sr, Convert.ToInt64(supportTicketGroupTags.TagId));
                            // A tag item whose RefId equals this group's id is the group's own
                            // tag, so it is not a conflict. A conflict also needs that RefId to
                            // resolve to an existing ticket group.
                            if (tgrefid.Result != null && tgrefid.Result.RefId != TagRefid)
                            {
                                SelectResponse<TicketGroup> sup = await supmanager.GetTicketGroupAsync(sr, tgrefid.Result.RefId);
                                if (sup.Result != null)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", tgrefid.Result.TagName + " Tag has been assigned to " + sup.Result.TicketGroupname);
                                }
                            }
                        }
                    }
                }
                else if (gdict.ContainsKey("TagItems"))
                {
                    var TagItems = gdict["TagItems"].ToString();
                    var tagitems = JsonHelper.DeserializeJson<List<Unibase.Platform.Forms.Requests.TagItem>>(TagItems) as List<Unibase.Platform.Forms.Requests.TagItem>;
                    // For example, if group 5 already owns tags 10 and 11 and the entry submits 10
                    // and 12, only tag 12 is checked below.
                    if (TagRefid != 0)
                    {
                        var filtertagrefid = await tagmanager.GetTagItemsByRefIdAsync(sr, TagRefid);
                        
                            var diffids = new HashSet<long>(filtertagrefid.Result.Select(s => s.TagId));
                            var difftagitems = tagitems.Where(a => !diffids.Contains(a.TagId)).ToList();
                            tagitems = difftagitems;
                        
                    }
                    // When TagRefid is zero nothing was filtered out, so any existing tag item
                    // whose RefId resolves to a ticket group fails the request.
                    for (int j = 0; j < tagitems.Count; j++)
                    {
                        var TagPropertyName = await tagmanager.GetTagItemTagIdAsync(sr, tagitems[j].TagId);
                        if (TagPropertyName.Result != null)
                        {
                            SelectResponse<TicketGroup> sup = await supmanager.GetTicketGroupAsync(sr, TagPropertyName.Result.RefId);
                            if (sup.Result != null)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("", TagPropertyName.Result.TagName + " Tag has been assigned to " + sup.Result.TicketGroupname);
                            }
                        }                        
                    }
                }
            }
                    // Reached only when no tag conflict was found.
                    var LevelMemberInfo = await supmanager.GetLevelMemberUsersAsync(sr, IsAllowAssign);
                    var AssignedtTickets = await supmanager.GetTicketByTicketGroupAsync(sr, TagRefid);
                    // If either lookup has no result, ticket membership is left unchanged and
                    // success is still returned.
                    if (AssignedtTickets.Result != null && LevelMemberInfo.Result != null)
                    {
                        foreach (var library in AssignedtTickets.Result)
                        {
                            string MemberIds = "";
                            // Restricts the member lookup to Member-type entries for this group
                            // and this ticket.
                            sr.Filter(Exp.And(Exp.And(Exp.Eq(TicketMember.Property.TicketGroupId.ToString(), TagRefid), Exp.Eq(TicketMember.Property.TicketId.ToString(), library.TicketId)), Exp.Eq(TicketMember.Property.LevelMemberTypeId.ToString(), (int)LevelMemberTypes.Member)));
                            var TicketMemberList = await supmanager.GetTicketMembersAsync(sr);
                            HashSet<long> del_diffid = new HashSet<long>(LevelMemberInfo.Result.Select(s => s.UserId));
                            // For example, with level members {1, 2} and ticket members {2, 3},
                            // user 3 is deleted, and user 1 is the only one considered for adding.
                            var del_diffids = TicketMemberList.Result.Where(a => !del_diffid.Contains(a.UserId)).ToList();
                            var filterTicketmembers = del_diffids.Select(s => s.UserId).ToList();
                            var BatchDel = await supmanager.DeleteFollowerLevelMembersAsync(sr, filterTicketmembers, library);
                            // The add step only looks at level members not yet recorded as level
                            // members of this ticket.
                            HashSet<long> diffid = new HashSet<long>(TicketMemberList.Result.Select(s => s.UserId));
                            var difffounds = LevelMemberInfo.Result.Where(a => !diffid.Contains(a.UserId)).ToList();
                            foreach (var l in difffounds)
                            {
                                var getgrpsupport = await tagmanager.GetGroupWiseTagAsync(sr, l.UserId);
                                var suppgrps = getgrpsupport.Result;
                                var userbranches = await commanager.GetUserBranchesAsync(sr, l.UserId);
                                var benches = userbranches.Result;
                                // A candidate qualifies only with at least one group-wise tag in
                                // the support setting's tag group and at least one branch equal to
                                // the caller's branchid.
                                var filrgrpwithoutsupp = suppgrps.Where(x => x.TagGroupId == supsettinginfo.Result.TagGroupId).ToList();
                                var filterbenches = benches.Where(a => a.BranchId == defaultbranchid).ToList();
                                if (filrgrpwithoutsupp.Count > 0 && filterbenches.Count > 0)
                                {
                                    // Builds a list such as "1,4,". The trailing comma is trimmed
                                    // before saving.
                                    MemberIds = MemberIds + l.UserId.ToString() + ',';
                                }
                            }
                            if (!String.IsNullOrEmpty(MemberIds))
                            {
                                MemberIds = MemberIds.TrimEnd(',');
                                if (difffounds.Count > 0)
                                {
                                    // One follower request per ticket carries every qualifying
                                    // user id, with FollowId set to the ticket id.
                                    Unibase.Platform.Forms.Requests.Follower follower = new Unibase.Platform.Forms.Requests.Follower()
                                    {
                                        ContactIds = MemberIds,
                                        IsManager = false,
                                        IsSystemGenerated = false,
                                        FollowId = Convert.ToInt64(library.TicketId),
                                    };
                                    await folmanager.SaveFollowerAsync(request, follower);
                                }
                            }
                        }
                    }
            // The response passes back the original request object and the default primary key,
            // with no changes.
            var iscontactresponse = new FormActionResponse();
            iscontactresponse.Obj = ExpandoObject as ExpandoObject;
            iscontactresponse.PkValue = PKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", iscontactresponse);
        }
        /// <summary>
        /// Lists the apps this action provider applies to, here only the TicketGroup app.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.TicketGroup };
            }
        }
    }
}
