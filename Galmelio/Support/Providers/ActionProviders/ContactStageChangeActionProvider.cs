/*
 * Reacts to a change of a contact's stage by adding or removing support level memberships for that
 * person. Only OnChangedAsync does any work. It loads the new stage and continues only if the
 * support tickets app is installed. It then resolves the person from the version guid, first as an
 * employee and otherwise as a contact or organization. For each of the user's roles it finds
 * matching levels, saves or deletes the membership depending on the new stage's RefStatusId, and
 * saves ticket members of that level group as followers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class ContactStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.ContactStageChangeActionProvider";

        public string FormActionName => "ContactStageChange";

        public string Description => "Contact Stage Change";

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.ContactStageChange;

        /// <summary>
        /// The synchronous variant ignores its arguments and always reports success; the membership
        /// work lives in OnChangedAsync.
        /// </summary>
        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            // srequest is given the ticket member filter inside the loop. sRequest is never
            // filtered and serves the stage, employee, role and level lookups.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IContactManager contactmanager = DependencyConfig.Resolve<IContactManager>();
            IStageManager stagemanager = DependencyConfig.Resolve<IStageManager>();
            IIdentityManager identitymanager = DependencyConfig.Resolve<IIdentityManager>();
            ISupportManager supportmanager = DependencyConfig.Resolve<ISupportManager>();
            IOrgContactManager orgcontactmanager = DependencyConfig.Resolve<IOrgContactManager>();
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            Int64 userId = 0, DesignationId = 0, userinstalledappid = 0;
            // The new stage is loaded once up front because its RefStatusId decides, for every
            // level, whether a membership is saved or deleted.
            var newstageinfo = await stagemanager.GetStageAsync(sRequest, NewId);
            var supportuniqueid = "Galmelio_Extension_Support_Tickets_App_Tickets";
            var supinstalledappinfo = await appmanager.GetInstalledAppAsync(srequest, supportuniqueid);
            // When no installed app record comes back for the support tickets unique id,
            // everything below is skipped and the method still returns success.
            if (supinstalledappinfo.Result != null && !string.IsNullOrEmpty(supinstalledappinfo.Result.InstalledAppId.ToString()))
            {
                var customeruniqueid = "Galmelio_Platform_Crm_Customers_App_Customers";
                var phonebookuniqueid = "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook";
                // The customers and phonebook installed app ids are needed so that an organization
                // stored under the customers app is recorded with the phonebook app id instead.
                var custinstalledappidresult = await appmanager.GetInstalledAppAsync(srequest, customeruniqueid);
                long custinstalledappid = custinstalledappidresult.Result.InstalledAppId;
                var phoneinstalledappidresult = await appmanager.GetInstalledAppAsync(srequest, phonebookuniqueid);
                long phoneinstalledappid = phoneinstalledappidresult.Result.InstalledAppId;
                // The version guid is tried as an employee first. An employee directly supplies
                // the user id, designation and owning installed app.
                var empinfo = await contactmanager.GetEmployeeByGuidAsync(sRequest, Versionguid.ToString());
                if (empinfo.Result != null)
                {
                    userId = empinfo.Result.EmployeeId;
                    DesignationId = empinfo.Result.DesignationId;
                    userinstalledappid = empinfo.Result.InstalledAppId;
                }
                else
                {
                    // If it is not an employee, the guid is treated as a contact. Its
                    // OrganizationId becomes the user id, and the designation is taken from the
                    // org contact record when one exists.
                    var orginfo = await contactmanager.GetContactByVersionGuidAsync(srequest, Versionguid.ToString());
                    userId = orginfo.Result.OrganizationId;
                    var orgcontactinfo = await orgcontactmanager.GetOrgContactAsync(srequest, userId);
                    if (orgcontactinfo.Result != null)
                    {
                        DesignationId = orgcontactinfo.Result.DesignationId;
                    }
                    if (orginfo.Result != null)
                    {
                        userinstalledappid = orginfo.Result.InstalledAppId;
                    }
                    else
                    {
                        // When the contact lookup returned nothing, the organization is loaded
                        // through the org contact's OrgId. A customers app id is then swapped for
                        // the phonebook app id, so with customers 12 and phonebook 15 a stored 12
                        // becomes 15.
                        orginfo = await contactmanager.GetOrganizationAsync(srequest, orgcontactinfo.Result.OrgId);
                        userinstalledappid = orginfo.Result.InstalledAppId;
                        if (userinstalledappid == custinstalledappid)
                        {
                            userinstalledappid = phoneinstalledappid;
                        }
                    }
                }
                var roleinfores = await identitymanager.GetUserRolesAsync(sRequest, userId);
                List<UserRole> roleinfo = roleinfores.Result;
                for (int r = 0; r < roleinfo.Count; r++)
                {
                    // Each role id is passed to the level lookup in the form %id%, so role 7 is
                    // sent as "%7%".
                    var roleids = "%" + roleinfo[r].RoleId.ToString() + "%";
                    var levelinfo = await supportmanager.GetLevelsByRoleIdAsync(sRequest, roleids.ToString());
                    foreach (Level level in levelinfo.Result)
                    {
                        var levmeminfo = await supportmanager.GetLevelMembersAsync(sRequest, level.LevelId, userId);
                        // No membership exists yet for this user at this level. A one-item request
                        // is built from the level's ids plus the user's role and designation,
                        // marked as role-based with Status 1.
                        if (levmeminfo.Result == null)
                        {
                            List<Requests.LevelMember> levmem = new();
                            Requests.LevelMember levmemReq = new();
                            levmemReq.LevelMemberTypeId = level.LevelMemberTypeId;
                            levmemReq.LevelGroupId = level.LevelGroupId;
                            levmemReq.LevelId = level.LevelId;
                            levmemReq.InstalledappId = level.InstalledAppId;
                            levmemReq.UserId = userId;
                            levmemReq.RoleId = roleinfo[r].RoleId;
                            levmemReq.DesignationId = DesignationId;
                            levmemReq.Status = 1;
                            levmemReq.UserInstalledAppId = userinstalledappid;
                            levmemReq.IsRole = true;
                            levmem.Add(levmemReq);
                            // The built request is saved only when the new stage's RefStatusId is
                            // 3; otherwise it is discarded.
                            if (newstageinfo.Result.RefStatusId == 3)
                            {
                                var savelevmem = await supportmanager.SaveLevelMemberAsync(request, levmem);
                            }
                        }
                        else
                        {
                            ConnectionInfo connection = GetConnection(request);
                            // An existing membership is kept only while the new stage's
                            // RefStatusId is 3 and is deleted for any other value.
                            if (!(newstageinfo.Result.RefStatusId == 3))
                            {
                                await _repository.DeleteAsync<Entities.LevelMemberEntity>(request, levmeminfo.Result.LevelMemberId);
                            }
                        }
                        // This runs after either branch. It selects ticket members of this level
                        // group for this user whose LevelMemberTypeId is 1.
                        Exp exp = Exp.And(Exp.And(Exp.Eq(TicketMember.Property.LevelGroupId.ToString(), level.LevelGroupId), Exp.Eq(TicketMember.Property.UserId.ToString(), userId)), Exp.Eq(TicketMember.Property.LevelMemberTypeId.ToString(), 1));
                        srequest.Filter(exp);
                        var ticketmemberinfo = await supportmanager.GetTicketMembersAsync(srequest);
                        // Followers are saved only when at least one ticket member matched the
                        // filter.
                        if (ticketmemberinfo.Result.Count != 0)
                        {
                            var savefollower = await supportmanager.SaveFollowerLevelMembersAsync(request, ticketmemberinfo.Result);
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Neither OnChanging variant does pre-change work; both return null rather than a
        /// response.
        /// </summary>
        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
