/*
 * Runs after a contact form is posted against a support ticket. It links the contact to the ticket
 * and sets the contact's user row, email and number rows, role, branch and organization to one
 * installed app. Row ids come from the doc parameter list, where DocType names the table. The
 * other values come from the posted RequestObj dictionary, including JSON-encoded map,
 * navigation-tag and issue lists. The steps run in order: phone-length check, ticket update,
 * ticket-issue links, ticket group lookup, optional stage and series lookup, branch and role
 * setup, contact and user updates, user registration, then tag and organization updates. Wherever
 * con_installedappid is 0, the ticket group's app id is written in its place.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Requests;
using Galmelio.CRM.Places.Managers;
using Unibase.Platform.Forms.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Actions.UpdateContactMailAndPhoneNo; ExecuteAsync
    /// holds all the behaviour and the properties only identify the action.
    /// </summary>
    public class UpdateContactPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.UpdateContactPostActionProvider";
        public string FormActionName => "Update Contact Email And Phone Number";
        public string Description => "This is used to update contact email and phone number";
        public UniqueKey UniqueId => Actions.UpdateContactMailAndPhoneNo;
        public int ActionType => 2;

        /// <summary>
        /// Returns an error response early when the phone number is short, when no help setting
        /// exists for a new branch or role, or when user registration fails. Otherwise it returns
        /// success carrying the posted object and the default primary key. Only the registration
        /// failure calls RollbackTransactionAsync itself; writes made before the other error
        /// returns are left to the caller's transaction handling.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var response = new FormActionResponse();
            object iDValue = providerObject.IdValue;
            dynamic dynamicData = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // request2 is the request form used for reads. Its TenantId and IsCommonRequest are
            // switched and restored around the user lookup further down, so reads that come after
            // it depend on that restore.
            SelectRequest request2 = SelectRequest.FromRequest(request);
            var enService = DependencyConfig.Resolve<ISupportManager>();
            var commonManager = DependencyConfig.Resolve<ICommonManager>();
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            // RequestObject is treated as a string-keyed dictionary, and its RequestObj entry must
            // itself be a dictionary; otherwise requestObj is null and the first lookup fails.
            IDictionary<string, object> paramsDict = dynamicData;
            IDictionary<string, object> requestObj = paramsDict["RequestObj"] as IDictionary<string, object>;

            // Find returns null when no entry has that DocType. The contacts, contactemails and
            // tickets entries are dereferenced directly, so the list must contain them;
            // contactnumbers is the only one of these handled as optional.
            var contactData = docParametersList.Find(x=>x.DocType == "galmeliocrm_contacts");
            long contactid = Convert.ToInt64(contactData.Parameters["contactid"]);

            var contactName = Convert.ToString(requestObj["contactname"]);

            var contatcemailData=docParametersList.Find(x=>x.DocType== "galmeliocrm_contactemails");
            long contactemailid = Convert.ToInt64(contatcemailData.Parameters["contactemailid"]);
            var emailAddress = contatcemailData.Parameters["emailaddress"].ToString();

            var contactnumberData = docParametersList.Find(x=>x.DocType== "galmeliocrm_contactnumbers");
            // Without a contactnumbers entry, contactnumberid becomes 0 and phoneNo becomes null.
            // Both values are still written later, as defaultnumberid and phonenumber.
            long contactnumberid = contactnumberData != null ? Convert.ToInt64(contactnumberData.Parameters["contactnumberid"]) : 0;
            var phoneNo = contactnumberData?.Parameters["phonenumber"].ToString();

            long installedAppId = Convert.ToInt64(requestObj["con_installedappid"]);
            long contacttype = Convert.ToInt64(requestObj["contact_type"]);
            var unibaseId = Convert.ToString(requestObj["unibaseid"]);
            long addressid = 0;
            long branchid = 0;
            var ticketData = docParametersList.Find(x=>x.DocType == "galmeliosupport_tickets");
            long reftenantid = Convert.ToInt64(ticketData.Parameters["reftenantid"]);

            /// Skip the mobile number validation
            var validationManager = DependencyConfig.Resolve<ICommonManager>();
            // Whether the length check runs is decided per tenant, using reftenantid from the
            // ticket's doc parameters.
            var isSkipMobilenumberValidation = await validationManager.IsSkipMobileNumberValidationEnabled(request2, reftenantid);
            bool b = isSkipMobilenumberValidation;
            // The check applies only when a number row was posted and skipping is off. It uses
            // string length, so every character counts toward the 10: "98765" (5) is rejected,
            // while "+91 98765" (9) is also rejected. Only a lower bound is enforced.
            if (contactnumberData != null && (!b))
            {
                int count = phoneNo.Length;
                if (count < 10)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Phone Number should contain 10 digits ");
                }
            }
            long orgid = 0;
            // For contact type 2 no organizations entry is read and orgid stays 0. Every other
            // type needs that entry to be present.
            if (contacttype != 2)
            {
                var organizationData = docParametersList.Find(x=>x.DocType== "galmeliocrm_organizations");
                orgid = Convert.ToInt64(organizationData.Parameters["organizationid"]);
            }
            var getTicketData = docParametersList.Find(x=>x.DocType== "galmeliosupport_tickets");
            /// To get the latitude and longitude
            var branchmap = JsonHelper.DeserializeJson(requestObj["supportmap"].ToString(), typeof(List<object>), null) as List<object>;
            // supportmap arrives as a JSON array string. Only its first element is used: it is
            // turned back into a string and parsed again into an ExpandoObject so its fields can
            // be read by key.
            var supportmap = (dynamic)JsonHelper.DeserializeJson(branchmap[0].ToString(), typeof(System.Dynamic.ExpandoObject), null);
            IDictionary<string, object> supportdict = supportmap;
            // Latitude and Longitude are kept as their string forms and written as-is to the
            // ticket row.
            object latitude = supportdict["Latitude"].ToString();
            object longitude = supportdict["Longitude"].ToString();
            /// To get the navigation tag and tag id
            var navigationMap = JsonHelper.DeserializeJson(requestObj["navigationtag"].ToString(), typeof(List<object>), null) as List<object>;
            var navmap = (dynamic)JsonHelper.DeserializeJson(navigationMap[0].ToString(), typeof(System.Dynamic.ExpandoObject), null);
            IDictionary<string, object> navigationdict = navmap;
            // TagId and TicketGroupId from the first navigation-tag element drive both the ticket
            // update and the ticket group lookup below.
            long tagid = Convert.ToInt64(Convert.ToString((navigationdict["TagId"])));
            long ticketgroupid = Convert.ToInt64(Convert.ToString(navigationdict["TicketGroupId"]));

            long ticketid = Convert.ToInt64(getTicketData.Parameters["ticketid"]);
            long installedavailablappId = Convert.ToInt64(getTicketData.Parameters["installedappid"]);

            /// Contact Update Query
            var ticketUpdate = new Update("galmeliosupport_tickets")
                .Values(new Dictionary<string, object>
                {
                {"contactid", Convert.ToInt64(contactid)},
               {"tagid",Convert.ToInt64(tagid)},
               {"ticketgroupid",ticketgroupid},
               {"latitude", latitude},
               {"longitude", longitude}
                })
                .Where(Exp.Eq("ticketid", ticketid));
            // The ticket row is written before any branch or help-setting checks. If a later step
            // returns an error, this update has already been sent.
            await BaseManager._repository.ExecuteAsync(request, ticketUpdate);
            //Issue Wise Ticket Update
            if (requestObj.ContainsKey("issueids"))
            {
                // Collects issue ids as a pipe-separated string, with the same layout as a posted
                // issueids value, so one loop below handles both sources.
                var issueidsvalues = "";
                // The mere presence of the IsPortabilityProvider key selects name lookup; its
                // value is not read. In that case issueids holds JSON whose first element has a
                // pipe-separated issuename. For example, "A|B|" resolves through GetIssueAsync to
                // something like "12|15|".
                if (navigationdict.ContainsKey("IsPortabilityProvider"))
                {
                    var issuenamemap = JsonHelper.DeserializeJson(requestObj["issueids"].ToString(), typeof(List<object>), null) as List<object>;
                    var issueMap = (dynamic)JsonHelper.DeserializeJson(issuenamemap[0].ToString(), typeof(System.Dynamic.ExpandoObject), null);
                    IDictionary<string, object> issuedict = issueMap;
                    var issueNames = issuedict["issuename"].ToString();
                    var issueName = issueNames.Split('|');
                    foreach(var item in issueName)
                    {
                        // Skips the empty segment left by a trailing or doubled pipe, so "A|B|"
                        // makes only two lookups.
                        if (item != "")
                        {
                            var issueData = await enService.GetIssueAsync(request2, item);
                            issueidsvalues += issueData.Result.IssueId + "|";
                        }
                    }
                }
                else
                {
                    issueidsvalues = requestObj["issueids"].ToString();
                }
                // Splitting "12|15|" gives "12", "15" and "". Empty or blank pieces are skipped
                // after Trim, and a non-numeric piece makes Convert.ToInt64 throw.
                var split = issueidsvalues.ToString().Split('|');
                foreach (var newId in split)
                {
                    var teckeid = newId.Trim();
                    if (teckeid != "")
                    {
                        var requestInputs = new Galmelio.Support.Requests.TicketIssue();
                        // A link is inserted only when none exists yet for this ticket and issue
                        // pair, so re-posting the same ids does not create duplicates.
                        var result = await enService.GetTicketIssuesAsync(request2, ticketid, Convert.ToInt64(teckeid));
                        if(result.Result.Count == 0)
                        {
                            requestInputs.TicketId = ticketid;
                            requestInputs.IssueId = Convert.ToInt64(teckeid);
                            // The link takes its installed app id from the ticket's doc
                            // parameters, not from the posted con_installedappid.
                            requestInputs.InstalledappId = installedavailablappId;
                            var AssIssue = await enService.SaveTicketIssueAsync(request, requestInputs);
                        }
                    }
                }
            }

            request2.Filter(Exp.Eq(TicketGroup.Property.TicketGroupId.ToString(), ticketgroupid));
            // Loads the ticket group named by the navigation tag. Whenever con_installedappid is
            // 0, the code below reads Result.AppId, so a group must exist in that case.
            var ticketGroupdata = await GetSingleAsync<TicketGroup>(request2);
            //contact stage update
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var identityManager = DependencyConfig.Resolve<IIdentityManager>();
            var userManager = DependencyConfig.Resolve<IUserManager>();
            var companyManager = DependencyConfig.Resolve<ICompanyManager>();
            var addressManager = DependencyConfig.Resolve<IAddressManager>();
            var membershipManager = DependencyConfig.Resolve<IMembershipManager>();
            // Loaded now and used near the end to decide whether the organization row is
            // reassigned (IsRestrictedUser).
            var checkContact = await contactManager.GetContactAsync(request2, contactid);
            long stageId = 0;
            var CiN = "";
            // Stage and series values are computed only for a contact that is not yet tied to an
            // app. Otherwise stageId stays 0 and CiN stays empty.
            if (installedAppId == 0)
            {
                if (ticketGroupdata.Result != null)
                {
                    if (ticketGroupdata.Result.AppId != 0)
                    {
                        //stage update
                        var installed_app = await appManager.GetInstalledAppAsync(request2, ticketGroupdata.Result.AppId);
                        // Finds the stage status for the app's key with the argument 3, then the
                        // stage with that status name in the group's app. If either lookup returns
                        // nothing, stageId stays 0.
                        var stagestatus = await stageManager.GeStageStatusByAppkeyAsync(request2, installed_app.Result.AppKeyId, 3);
                        if (stagestatus.Result != null)
                        {
                            var stage = await stageManager.GetStageByStageStatusAsync(request2, ticketGroupdata.Result.AppId, stagestatus.Result.StageStatusName);
                            if (stage.Result != null)
                            {
                                stageId = stage.Result.StageId;
                            }
                        }
                        //get CiN
                        CiN = await contactManager.GenerateSeriesAsync(request,ticketGroupdata.Result.AppId);
                    }
                }
            }
            // Contact type 0 also gets a branch row, an optional default address and a role row,
            // each tied to the contact.
            if (contacttype == 0)
            {
                long userroleid = 0;
                var userBranchData = docParametersList.Find(x=>x.DocType == "galmeliocrm_userbranches");
                // An existing userbranches entry supplies branchid. Without one, the branch comes
                // from the help setting and a new userbranches row is inserted for the contact.
                if (userBranchData != null)
                {
                    branchid = Convert.ToInt64(userBranchData.Parameters["userbranchid"]);
                }
                else
                {
                    /// if branch data not present take the branch from help settings
                    var getHelpData = await enService.GetHelpSettingAsync(request2);
                    if (getHelpData.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "To Save Branch for new contact need to Create in HelpSetting App");

                    }
                    branchid = getHelpData.Result.BranchId;
                    var Entity = true;
                    // Id 0 with IsIdentity and IsNewEntity makes SaveAsync insert a row with a
                    // generated userbranchid. The __Id and __IsNewEntity keys in the value
                    // dictionary repeat that for the save.
                    var contactBranchOptions = new EntityOptions
                    {
                        Id = 0,
                        IsIdentity = true,
                        IsNewEntity = Entity,
                        TableName = "galmeliocrm_userbranches",
                        PkColumn = "userbranchid",
                        IsExcludeFromAudit = false
                    };
                    var contactBranchDict = new Dictionary<string, object>();
                    contactBranchDict.Add("userid", contactid);
                    contactBranchDict.Add("branchid", branchid);
                    contactBranchDict.Add("__Id", 0);
                    contactBranchDict.Add("__IsNewEntity", Entity);
                    contactBranchDict.Add("statusid", 1);
                    contactBranchDict.Add("ownerid", 0);
                    var savecontacBranch = await BaseManager._repository.SaveAsync(request, contactBranchOptions, contactBranchDict);
                }
                var contactAddressData= docParametersList.Find(x=>x.DocType == "galmeliocrm_contactaddress");
                if(contactAddressData != null)
                {
                    // Without a contactaddress entry, addressid stays 0 and is written as
                    // defaultaddressid on the unlinked path.
                    addressid = Convert.ToInt64(contactAddressData.Parameters["contactaddressid"]);
                }
                var userData = docParametersList.Find(x=>x.DocType == "unibasepermissions_userroles");
                if (userData != null)
                {
                    userroleid = Convert.ToInt64(userData.Parameters["userroleid"]);
                }
                else
                {
                    //userrole get helpsetting data
                    var getHelpData = await enService.GetHelpSettingAsync(request2);
                    if (getHelpData.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "To Save Branch for new contact need to Create in HelpSetting App");

                    }
                    userroleid = getHelpData.Result.RoleId;
                    var reqUserRole = new UserRole()
                    {

                        UserId = contactid,
                        RoleId = userroleid,
                        IsSysGenerated = true,
                    };
                    // The new role row is flagged IsSysGenerated and uses the help setting's
                    // RoleId.
                    var saveReqRole = await identityManager.AddRoleToUserAsync(request, reqUserRole);
                }

                // Stamps the role row and the branch row, each found by the id chosen above, with
                // the contact and the effective app id.
                var qry = new Update("unibasepermissions_userroles")
                .Values(new Dictionary<string, object>
                {
                    { "userid", contactid },
                    { "installedappid", installedAppId != 0 ? installedAppId : ticketGroupdata.Result.AppId }
                })
                .Where(Exp.Eq("userroleid", userroleid));
                await BaseManager._repository.ExecuteAsync(request, qry);
                var qry1 = new Update("galmeliocrm_userbranches")
                .Values(new Dictionary<string, object>
                {
                    { "userid", contactid },
                    { "installedappid", installedAppId != 0 ? installedAppId : ticketGroupdata.Result.AppId }
                })
                .Where(Exp.Eq("userbranchid", branchid));
                await BaseManager._repository.ExecuteAsync(request, qry1);
            }
            // The contact's default email and number always point at the posted rows.
            // defaultnumberid is 0 when no number row was posted.
            var contactValues = new Dictionary<string, object>
            {
                {"defaultemailid", contactemailid },
                {"defaultnumberid", contactnumberid }
            };
            // An already-linked contact only has installedappid rewritten. An unlinked one also
            // gets stageid and cin, plus defaultbranchid and defaultaddressid when its type is 0.
            if (installedAppId != 0)
            {
                contactValues.Add("installedappid", installedAppId);
            }
            else
            {
                contactValues.Add("installedappid", ticketGroupdata.Result.AppId);
                contactValues.Add("stageid", stageId);
                if (contacttype == 0)
                {
                    contactValues.Add("defaultbranchid", branchid);
                    contactValues.Add("defaultaddressid", addressid);
                }
                contactValues.Add("cin", CiN);
            }
            var upd = new Update("galmeliocrm_contacts")
                .Values(contactValues)
                .Where(Exp.Eq("contactid", contactid));
            await BaseManager._repository.ExecuteAsync(request, upd);

            var userValues = new Dictionary<string, object>
            {
                { "phonenumber", phoneNo },
                { "emailaddress", emailAddress },
                { "cin", CiN }
            };
            var unibaseid = "";
            // A posted unibaseid is reused unless it is empty or "0". Otherwise a new GUID is
            // generated with its hyphens removed, giving a 32-character hex string.
            if (!string.IsNullOrEmpty(unibaseId) && unibaseId != "0")
            {
                userValues.Add("unibaseid", unibaseId);
                unibaseid = unibaseId;
            }
            else
            {
                var guid = Guid.NewGuid().ToString();
                guid = guid.Replace("-", "");
                userValues.Add("unibaseid", guid);
                unibaseid = guid;
            }
            userValues.Add("installedappid", installedAppId != 0 ? installedAppId : ticketGroupdata.Result.AppId);
            var upd1 = new Update("unibasecmn_users")
                .Values(userValues)
                .Where(Exp.Eq("userid", contactid));
            await BaseManager._repository.ExecuteAsync(request, upd1);

            // After the branch above, unibaseid is never empty or "0", so this block runs on every
            // path that reaches it.
            if (!string.IsNullOrEmpty(unibaseid) && unibaseid != "0")
            {
                /// get userdata based on unibase id
                var tenantid = request2.Identity.TenantId;
                var commonuserRequivalue = request2.IsCommonRequest;
                request2.IsCommonRequest = true;
                request2.Identity.TenantId = 0;
                var getUserDatas = await userManager.GetUserAsync(request2, unibaseid);
                // actionRequest is built while the switched identity is in place, so a save below
                // uses the same tenant 0 context as the lookup.
                var actionRequest = ActionRequest.FromRequest(request2);
                if (getUserDatas.Result == null)
                {
                    // Registers a user whose user name is the unibaseid, with the contact's phone
                    // number and email.
                    var reqUser = new Unibase.Platform.Common.Requests.User(phoneNo, unibaseid, "<DEFAULT_USER_PASSWORD>", 0)
                    {
                        UserName = unibaseid,
                        ContactNumber = phoneNo,
                        Email = emailAddress,
                    };
                    var saveUser = await userManager.SaveUserAsync(actionRequest, reqUser);
                    if (saveUser.Status == ResponseStatus.Error)
                    {
                        // The transaction is rolled back before the error is returned. This is the
                        // only step that undoes the writes already made by this method.
                        await request2.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "user not registered in galmelio app");
                    }
                }
                request2.IsCommonRequest = commonuserRequivalue;
                request2.Identity.TenantId = tenantid;
            }
            // Every email row and every number row belonging to the contact gets the effective app
            // id, not just the default rows.
            var emailUpdate = new Update("galmeliocrm_contactemails")
                .Values(new Dictionary<string, object>
                {
                    { "installedappid", installedAppId != 0 ? installedAppId : ticketGroupdata.Result.AppId }
                })
                .Where(Exp.Eq("contactid", contactid));
            await BaseManager._repository.ExecuteAsync(request, emailUpdate);

            var numberUpdate = new Update("galmeliocrm_contactnumbers")
                .Values(new Dictionary<string, object>
                {
                    { "installedappid", installedAppId != 0 ? installedAppId : ticketGroupdata.Result.AppId }
                })
                .Where(Exp.Eq("contactid", contactid));
            await BaseManager._repository.ExecuteAsync(request, numberUpdate);

            // Tags and the organization's app and stage are assigned only for a contact that was
            // not yet linked to an app.
            if (installedAppId == 0)
            {
                //tag assign
                var tagManager = DependencyConfig.Resolve<ITagManager>();
                var reqTag = new TagItem();
                // A group with a nonzero TagId tags the contact and also records a group-wise tag
                // keyed by the group's LoBId.
                if (ticketGroupdata.Result.TagId != 0)
                {
                    reqTag.RefId = Convert.ToInt64(contactid);
                    reqTag.TagId = ticketGroupdata.Result.TagId;
                    var saveTag = await tagManager.SaveTagItemAsync(request, reqTag);
                    var saveGrouptag = await tagManager.SaveGroupWiseTagAsync(request, ticketGroupdata.Result.LoBId, Convert.ToInt64(contactid));
                }
                // update for regular contact
                if (checkContact.Result.IsRestrictedUser == false)
                {
                    //org assign
                    if (ticketGroupdata.Result != null)
                    {
                        // For a non-restricted contact, the organization row found by orgid gets
                        // its organizationid set to contactid, together with the group's app and
                        // stage. When contact type 2 left orgid at 0, the filter looks for
                        // organizationid 0.
                        var orgquery = new Update("galmeliocrm_organizations")
                        .Value("organizationid", contactid)
                        .Value("installedappid", ticketGroupdata.Result.AppId)
                        .Value("stageid", stageId)
                        .Where(Exp.Eq("organizationid", orgid, "orgid1"));
                        await BaseManager._repository.ExecuteAsync(request, orgquery);
                    }
                }
            }
            else
            {
                if (ticketGroupdata.Result != null)
                {
                    // For an already-linked contact, the organization row whose id equals
                    // contactid is re-stamped with the ticket group's app id.
                    var orupdna = new Update("galmeliocrm_organizations").Values(new Dictionary<string, object>{{"installedappid", ticketGroupdata.Result.AppId}}).Where(Exp.Eq("organizationid", contactid));
                    await BaseManager._repository.ExecuteAsync(request, orupdna);
                }
            }
            // The response returns the posted object unchanged, together with the default primary
            // key passed in.
            response.Obj = dynamicData as System.Dynamic.ExpandoObject;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }
        /// <summary>
        /// Lists only this action's own key, the same value as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.UpdateContactMailAndPhoneNo };
            }
        }
    }
}
