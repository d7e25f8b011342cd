/*
 * Registers followers on a support ticket after its form is posted. The ticket group id comes from
 * the first entry of the posted navigation tag, and the ticket id comes from the saved ticket
 * document parameters. Members of that ticket group are added as followers in one comma-separated
 * save when they carry a tag from the support setting's tag group and belong to the login's
 * default branch. The ticket's own contact is then always added, and a contact of type 0 also gets
 * a parent-follower record. The posted request object is returned with the default primary key
 * value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Follower = Unibase.Platform.Forms.Requests.Follower;


namespace Galmelio.Support.Providers.ActionProviders
{
    /// <summary>
    /// PostActionProvider class TicketFollowerPostActionProvider.
    /// </summary>
    public class TicketFollowerPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Gets controller class.
        /// </summary>
        /// <value>The controller class name.</value>
        #region <<FormDesigner Generated>>
        public string ControllerClass
        {
            get
            {
                // The literal matches this class's namespace and name but is not derived from the
                // type, so renaming or moving the class leaves it stale.
                return "Galmelio.Support.Providers.ActionProviders.TicketFollowerPostActionProvider";
            }
        }
        #endregion

        /// <summary>
        /// Gets form action name.
        /// </summary>
        /// <value>The form action name.</value>
        #region <<FormDesigner Generated>>
        public string FormActionName
        {
            get
            {
                return "Ticket Follower";
            }
        }
        #endregion

        /// <summary>
        /// Gets Description.
        /// </summary>
        /// <value>The Description.</value>
        #region <<FormDesigner Generated>>
        public string Description
        {
            get
            {
                return "Ticket Follower PostActionProvider";
            }
        }
        #endregion

        /// <summary>
        /// Gets unique identifier.
        /// </summary>
        /// <value>The unique identifier in unique key format.</value>
        #region <<FormDesigner Generated>>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.TicketFollowerPost;
            }
        }
        #endregion

        public int ActionType { get { return 2; } }

        #region <<FormDesigner Generated>>
		/// <summary>
        /// Executes the form action for provided form POST event.
        /// </summary>
        /// <param name="request">The ActionRequest reference.</param>
        /// <param name="providerObject">The FormActionProviderObject reference.</param>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {   	
           var id = providerObject.IdValue;
           ExpandoObject expandoObject = providerObject.RequestObject;
           var docparameters = providerObject.DocParametersList;
           var defaultpkvalue = providerObject.DefaultPKValue;
           
           // The provider's request object is read as a dictionary, and the form values sit under
           // its "RequestObj" key; if that key is missing, the indexer throws.
           var reqobj = expandoObject as IDictionary<string, object>;
           var ticketParams = reqobj["RequestObj"] as IDictionary<string, object>;
           var inputRequest = SelectRequest.FromRequest(request);
           var record = docparameters.Find(x => x.DocType == "galmeliosupport_tickets");
           // The "navigationtag" value is a JSON array held as a string, and only its first
           // element is parsed below. An empty array makes navigationtag[0] throw.
           var navigationtag =  JsonHelper.DeserializeJson(ticketParams["navigationtag"].ToString(), typeof(List<Object>)) as List<Object>;
           var reqtag = (ExpandoObject)JsonHelper.DeserializeJson(navigationtag[0].ToString(), typeof(ExpandoObject));
           IDictionary<string, dynamic> reqdict = reqtag;
           // The value goes through ToString before conversion, so both a number 12 and the text
           // "12" yield 12.
           var ticketgroupId = Convert.ToInt64(reqdict["TicketGroupId"].ToString());
           // The ticket id comes from the saved galmeliosupport_tickets document parameters, not
           // from the form values; if no such document is in the list, record is null and this
           // line throws.
           var TicketId = Convert.ToInt64(((IDictionary<string, object>)record.Parameters)["ticketid"]);
           // Convert.ToInt64 on an object turns null into 0. For contact_type, 0 is the value that
           // triggers the parent-follower save further down.
           var ContactId = Convert.ToInt64(ticketParams["contactid"]);
           var Contact_Type = Convert.ToInt64(ticketParams["contact_type"]);
           var userId = inputRequest.Identity.UserId;
           long defaultbranchid = 0;
				
           // This returns an error before any manager is resolved or anything is saved, so no
           // followers are written for a login without settings.
           if(inputRequest.Identity.Settings is null)
           {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", $"Please Configure Default Branch for this login");
           }
               // The default branch id is used below to keep only group members assigned to this
               // branch.
               defaultbranchid = Convert.ToInt64(inputRequest.Identity.GetSetting("branchid").SettingValue); 
                
                var supportManager = DependencyConfig.Resolve<ISupportManager>();
                var supportManager1 = DependencyConfig.Resolve<ITagManager>();
                var supportManager2 = DependencyConfig.Resolve<IFollowerManager>(); 
                var supportManager3 = DependencyConfig.Resolve<ICompanyManager>();
                var ticketgroup = await supportManager.GetTicketGroupAsync(inputRequest, ticketgroupId);
                // The filter is added to the shared inputRequest only after the ticket group is
                // loaded, because it needs that group's SupportSettingId. The same request object
                // is then passed to every later lookup.
                inputRequest.Filter(Exp.Eq(Setting.Property.SettingId.ToString(), ticketgroup.Result.SupportSettingId));
                var supsettinginfo = await supportManager.GetSupportSettingAsync(inputRequest);
                var ticketusergroup= await supportManager.GetUsersTicketGroupAsync(inputRequest, ticketgroupId); 

                // With no group members this whole block is skipped, but the ticket's contact is
                // still added below.
                if (ticketusergroup.Count != 0)
                {
                    string contactstring = "";
                    // Each member costs two awaited lookups, a tag lookup and a branch lookup, and
                    // members are processed one after another.
                    for (int i = 0; i < ticketusergroup.Count; i++)
                            {
                                var grouptagsinfo = await supportManager1.GetGroupWiseTagAsync(inputRequest, ticketusergroup[i].ContactId);
                                List<GroupWiseTag> grouptags = grouptagsinfo.Result;
                                var userbranchinfo = await supportManager3.GetUserBranchesAsync(inputRequest, ticketusergroup[i].ContactId);
                                List<UserBranch> userbranches = userbranchinfo.Result;

                                var TicketGroups = grouptags.Where(x => x.TagGroupId == supsettinginfo.Result.TagGroupId).ToList();
                                var Branchs = userbranches.Where(a => a.BranchId == defaultbranchid).ToList();

                                // A member qualifies only with at least one tag in the setting's
                                // tag group and a branch entry equal to the default branch. For
                                // example, with members 5, 9 and 12 where only 5 and 12 pass, the
                                // string becomes "5,12," and is trimmed to "5,12".
                                if (TicketGroups.Count > 0 && Branchs.Count > 0)
                                {
                                    contactstring += ticketusergroup[i].ContactId + ",";
                                }
                                
                            }
                        // contactstring starts as "" and is only ever appended to, so an empty
                        // string here means no member qualified and no group save happens.
                        if (contactstring !="" && contactstring !=null){
                                contactstring = contactstring.TrimEnd(',');
                                var FollowContact = new Follower
                                {
                                    ContactIds = contactstring,
                                    IsManager = false,
                                    IsSystemGenerated = false,
                                    FollowId = Convert.ToInt64(TicketId)
                                };
                                // The save calls receive the original request rather than the
                                // filtered inputRequest.
                                await supportManager2.SaveFollowerAsync(request, FollowContact);
                            } 
                }

                    // The ticket's own contact is saved in a separate call whatever the group
                    // result was. A contact that also qualified as a group member is therefore
                    // sent in both saves.
                    var Follower = new Follower
                    {
                        ContactIds = ContactId.ToString(),
                        IsManager = false,
                        IsSystemGenerated = false,
                        FollowId = Convert.ToInt64(TicketId)
                    };

                    await supportManager2.SaveFollowerAsync(request, Follower);

                    // Only contact type 0 gets a parent-follower record, with the contact serving
                    // as both user and parent and a status id of 1.
                    if(Contact_Type == 0) {
                        var FollowCompany = new FollowerParent
                                        {
                                            statusid = 1,
                                            UserId = ContactId,
                                            ParentId = ContactId,
                                        };
                        var saveFollower = await supportManager2.SaveFollowerParentAsync(request, FollowCompany);
                    }                   

                // The success response carries back the posted request object and the default
                // primary key value, not the ticket id.
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", new FormActionResponse()
                                {
                                    Obj = reqobj as ExpandoObject,
                                    PkValue = defaultpkvalue
                                });
        }
        #endregion

        #region <<FormDesigner Generated>>
        /// <summary>
        /// Gets the list of applied apps.
        /// </summary>
        /// <value>The applied apps in a list of unique key format.</value>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new single-element list holding Actions.LevelMember is built on every read.
                return new List<UniqueKey>
                             {
                                    Actions.LevelMember
                             };
            }
        }
        #endregion
    }
}
