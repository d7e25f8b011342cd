using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): writes one unibase_followers row for each listed contact
    /// that does not follow the record yet (the record by its guid, or by its key, FollowId, in its app).</summary>
    public class FollowerManager : BaseManager, IFollowerManager
    {
        /// <summary>The contact's row of the record: its guid, or its key in its app where one of the two has no guid.</summary>
        private const string Follows = "SELECT 1 FROM unibase_followers WHERE contactid = @contactid AND (refguid = @refguid::varchar OR followid = @followid " +
            "AND coalesce(installedappid, 0) = @installedappid AND (refguid IS NULL OR @refguid::varchar IS NULL))";

        /// <summary>One unibase_followerparents row a user and parent (kept when it is there).</summary>
        public async Task<ActionResponse> SaveFollowerParentAsync(ActionRequest request, FollowerParent parent)
        {
            try
            {
                await Db.ExecuteAsync(request.Connection,
                    "INSERT INTO unibase_followerparents (userid, parentid, statusid, tenantid, createdby, createddate) " +
                    "SELECT @userid, @parentid, @statusid, @tenantid, @createdby, now() WHERE NOT EXISTS " +
                    "(SELECT 1 FROM unibase_followerparents WHERE userid = @userid AND parentid = @parentid)",
                    new List<Parameter>
                    {
                        new Parameter("userid", parent.UserId), new Parameter("parentid", parent.ParentId), new Parameter("statusid", parent.statusid),
                        new Parameter("tenantid", request.Identity?.TenantId ?? 0), new Parameter("createdby", request.Identity?.UserId ?? 0)
                    });
                return ActionResponse.CreateSuccessResponse("Follower parent saved");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        public async Task<ActionResponse> SaveFollowerAsync(ActionRequest request, Follower follower)
        {
            try
            {
                var ids = (follower.ContactIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim())).Distinct();
                foreach (var contactId in ids)
                {
                    await Db.ExecuteAsync(request.Connection,
                        "INSERT INTO unibase_followers (followid, refguid, contactid, issystemgenerated, installedappid, createdby, createddate, tenantid) " +
                        "SELECT @followid, @refguid::varchar, @contactid, @issystemgenerated, @installedappid, @createdby, now(), @tenantid WHERE NOT EXISTS (" + Follows + ")",
                        new List<Parameter>
                        {
                            new Parameter("followid", follower.FollowId), new Parameter("refguid", follower.RefGuid ?? follower.FollowGuid),
                            new Parameter("contactid", contactId), new Parameter("issystemgenerated", follower.IsSystemGenerated),
                            new Parameter("installedappid", follower.InstalledAppId), new Parameter("createdby", follower.UserId), new Parameter("tenantid", request.Identity?.TenantId ?? 0)
                        });
                }
                return ActionResponse.CreateSuccessResponse("Followers saved");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>The followers of the record (by its guid).</summary>
        public Task<SelectResponse<List<Infos.Follower>>> GetFollowersAsync(SelectRequest request, string refGuid)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Eq("refguid", refGuid));
            return GetListAsync<Infos.Follower>(srequest);
        }

        /// <summary>Makes the user a follower of the record (RefGuid, else FollowGuid).</summary>
        /// <summary>The user's follow of the record (followid), or none.</summary>
        public Task<SelectResponse<Infos.Follower>> GetFollowerAsync(SelectRequest request, long userId, long followId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("contactid", userId) & Exp.Eq("followid", followId));
            return GetSingleAsync<Infos.Follower>(srequest);
        }

        public async Task<ActionResponse> AddFollowerAsync(ActionRequest request, Follower follower)
        {
            if (await Db.ScalarAsync(request.Connection, Follows, new List<Parameter> { new Parameter("contactid", follower.UserId), new Parameter("refguid", follower.RefGuid ?? follower.FollowGuid),
                new Parameter("followid", follower.FollowId), new Parameter("installedappid", follower.InstalledAppId) }) != null)
                return ActionResponse.CreateSuccessResponse("Follower saved");
            var values = new Dictionary<string, object>
            {
                ["followid"] = follower.FollowId, ["refguid"] = follower.RefGuid ?? follower.FollowGuid, ["contactid"] = follower.UserId,
                ["issystemgenerated"] = follower.IsSystemGenerated, ["installedappid"] = follower.InstalledAppId, ["ismanager"] = follower.IsManager
            };
            return await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_followers", PkColumn = "followerid", IsNewEntity = true, IsIdentity = true }, values);
        }

        /// <summary>The user's following of the record (by the record's id), or null.</summary>
        public Task<SelectResponse<Infos.Follower>> GetFollowerbyfollowidAsync(SelectRequest request, long userId, long followId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Eq("userid", userId) & Unibase.Data.Expressions.Exp.Eq("followid", followId));
            return GetSingleAsync<Infos.Follower>(srequest);
        }

        /// <summary>Writes the follower's user, record and guid onto its row (FollowerId).</summary>
        public async Task<ActionResponse> UpdateFollowerAsync(ActionRequest request, Follower follower)
        {
            var values = new Dictionary<string, object>
            {
                ["followid"] = follower.FollowId, ["contactid"] = follower.UserId, ["refguid"] = follower.RefGuid ?? follower.FollowGuid,
                ["issystemgenerated"] = follower.IsSystemGenerated
            };
            return await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_followers", PkColumn = "followerid", Id = follower.FollowerId, IsNewEntity = false }, values);
        }
    }
}
