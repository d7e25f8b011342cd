/*
 * Reads Lob records through the base manager's single and list queries. Most lookups take the
 * caller's SelectRequest, AND one condition onto its existing filter and write it back, so the
 * request object stays changed for any later use. Methods carrying SelectMethod also declare an
 * API name and, where present, the name of their one parameter in ParamName1. Address lookups are
 * handed to the organization manager, and tag lookups limit non-admin users through a contact-tag
 * view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.CRM.Companies.Managers
{
    internal class LobManager : BaseManager, ILobManager
    {
        [SelectMethod(Description = "getlobbylobid", ApiName = "getlobbylobid", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "getlobbylobid", UniqueName = "galmelio_crm_lobs_getlobbylobid", ParamName1 = "lobid")]
        public async Task<SelectResponse<Lob>> GetLobAsync(SelectRequest srequest, long LobId)
        {
            // The existing filter is kept and the id condition ANDed onto it, so the lob must
            // match both.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Lob.Property.LobId.ToString(), LobId);
            srequest.Filter(exp);

            // A single record is returned; when no lob matches, Result is null, which the tag
            // action checks for.
            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }

        public async Task<SelectResponse<Lob>> GetLobbyLobNameAsync(SelectRequest srequest, string LobName)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Lob.Property.LobName.ToString(), LobName);
            srequest.Filter(exp);

            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }

        public async Task<SelectResponse<Lob>> GetLobbyNameAsync(SelectRequest srequest, string LobName)
        {
            var exp = srequest.Filter();

            // Like matches LobName as a pattern, so any wildcards must be in the value passed in;
            // GetLobbyLobNameAsync uses exact equality instead.
            exp &= Exp.Like(Lob.Property.LobName.ToString(), LobName);
            srequest.Filter(exp);

            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }

        [SelectMethod(Description = "getlobs", ApiName = "getlobs", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "getlobs", UniqueName = "galmelio_crm_lobs_getlobs")]
        public async Task<SelectResponse<List<Lob>>> GetLobsAsync(SelectRequest srequest)
        {
            // Applies whatever filter the request already carries, adding no condition of its own.
            var result = await base.GetListAsync<Lob>(srequest);
            return result;
        }

        [SelectMethod(Description = "getactivelobs", ApiName = "getactivelobs", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "getactivelobs", UniqueName = "galmelio_crm_lobs_getactivelobs")]
        public async Task<SelectResponse<List<Lob>>> GetActiveLobsAsync(SelectRequest srequest)
        {
            // Unlike the other lookups, this builds the filter from the active flag alone without
            // reading the request's existing filter before setting it.
            var exp = Exp.Eq(Lob.Property.IsActive.ToString(), 1);
            srequest.Filter(exp);

            return await GetLobsAsync(srequest);
        }

        public async Task<SelectResponse<Lob>> GetLobByShortCodeAsync(SelectRequest srequest, string ShortCode)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Lob.Property.ShortCode.ToString(), ShortCode);
            srequest.Filter(exp);
            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }

        [SelectMethod(Description = "getlobtaggroups", ApiName = "getlobtaggroups", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "getlobtaggroups", UniqueName = "galmelio_crm_lobs_getlobtaggroups", ParamName1 = "taggroupid")]
        public async Task<SelectResponse<Lob>> GetLobTagGroupsAsync(SelectRequest srequest, long TagGroupId)
        {
            var exp = srequest.Filter();
            // Looks up a lob by its tag group, the reverse of reading TagGroupId from a lob as the
            // tag action does.
            exp &= Exp.Eq(Lob.Property.TagGroupId.ToString(), TagGroupId);

            srequest.Filter(exp);

            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }

        [SelectMethod(Description = "getlobsbyaddressid", ApiName = "getlobsbyaddressid", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "getlobsbyaddressid", UniqueName = "galmelio_crm_lobs_getlobsbyaddressid", ParamName1 = "addressid")]
        public async Task<SelectResponse<List<OrganizationLob>>> LobsByAddressIdAsync(SelectRequest srequest, long AddressId)
        {
            // Resolved per call from the dependency container; the query and its result come
            // entirely from the organization manager.
            var organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            var lobInfo = await organizationManager.GetOrgLobsByAddressAsync(srequest, AddressId);
            return lobInfo;
        }

        [SelectMethod(Description = "gettaglobs", ApiName = "gettaglobs", PackageName = "galmelio", AppName = "crm", ModuleName = "lobs", MethodName = "gettaglobs", UniqueName = "galmelio_crm_lobs_gettaglobs")]
        public async Task<SelectResponse<List<Lob>>> GetTagLobsAsync(SelectRequest request)
        {
            var exp = request.Filter();

            // Admins see every active lob allowed by the incoming filter; other users see only
            // active lobs linked to them in the contact-tag view.
            if (request.Identity.IsAdmin)
            {
                exp &= Exp.Eq(Lob.Property.IsActive.ToString(), 1);

                request.Filter(exp);
            }
            else
            {
                // The subquery selects the lobid of each view row whose contactid equals the
                // current user's id, giving the lob ids that user is tagged with.
                var sql = new Select("vw_galmeliocrm_contacttags")
              .Columns("lobid")
              .Where("contactid", request.Identity.UserId);
                // This condition is ANDed onto the caller's existing filter in the non-admin branch.
                exp &= Exp.InQuery(Lob.Property.LobId.ToString(), sql);

                exp &= Exp.Eq(Lob.Property.IsActive.ToString(), 1);

                request.Filter(exp);
            }

            var infoList = await base.GetListAsync<Lob>(request);

            return infoList;
        }
        public async Task<SelectResponse<Lob>> GetLobByNameAsync(SelectRequest srequest, string LobName)
        {
            var exp = srequest.Filter();
            // The value is lowercased before the EqString comparison; LobName must not be null,
            // since ToLower is called on it.
            exp &= Exp.EqString(Lob.Property.LobName.ToString().ToLower(), LobName.ToLower());
            srequest.Filter(exp);
            var result = await base.GetSingleAsync<Lob>(srequest);
            return result;
        }
    }
}
