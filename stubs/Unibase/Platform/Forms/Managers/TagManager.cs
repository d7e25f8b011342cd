using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibasecmn_tags.</summary>
    public class TagManager : BaseManager, ITagManager
    {
        public TagManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public TagManager(BaseRequest request) { MadeWith = request; }

        /// <summary>The tag category of the unique id.</summary>
        public Task<SelectResponse<TagCategory>> GetTagCategoryAsync(SelectRequest request, string uniqueId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("uniqueid", uniqueId));
            return GetSingleAsync<TagCategory>(srequest);
        }

        public Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, long tagId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tagid", tagId));
            return GetSingleAsync<Tag>(srequest);
        }

        public Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, string tagName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("tagname", tagName) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<Tag>(srequest);
        }

        /// <summary>The tag groups given to the record (refid) in the group.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<GroupWiseTag>>> GetGroupWiseTagByRefidandTaggroupidAsync(SelectRequest request, long refId, long tagGroupId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("refid", refId) & Exp.Eq("taggroupid", tagGroupId) & Exp.Eq("statusid", 1));
            return GetListAsync<GroupWiseTag>(srequest);
        }

        /// <summary>Gives the tag group to the record (refid).</summary>
        public Task<ActionResponse> SaveGroupWiseTagAsync(ActionRequest request, long tagGroupId, long refId)
        {
            var values = new System.Collections.Generic.Dictionary<string, object> { ["taggroupid"] = tagGroupId, ["refid"] = refId };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_groupwisetags", PkColumn = "groupwisetagid", IsNewEntity = true, IsIdentity = true }, values);
        }

        /// <summary>The tag groups given to the record (refid).</summary>
        public Task<SelectResponse<System.Collections.Generic.List<GroupWiseTag>>> GetGroupWiseTagAsync(SelectRequest request, long refId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("refid", refId) & Exp.Eq("statusid", 1));
            return GetListAsync<GroupWiseTag>(srequest);
        }

        /// <summary>Writes the tag's row of unibasecmn_tags (a new one when its TagId is 0).</summary>
        public async Task<ActionResponse<Tag>> SaveTagAsync(ActionRequest request, Requests.Tag tag)
        {
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tagname"] = tag.TagName, ["displaytext"] = tag.DisplayText, ["tagcategoryid"] = tag.TagCategoryId,
                ["parenttagcategoryid"] = tag.ParentTagCategoryId, ["tagshowtypeid"] = (int)tag.TagShowTypeId, ["tagtypeid"] = (int)tag.TagTypeId,
                ["taggroupid"] = tag.TagGroupId, ["isrequired"] = tag.IsRequired, ["ismultiple"] = tag.IsMultiple, ["parentid"] = tag.ParentId,
                ["parentrootid"] = tag.ParentRootId, ["remoteid"] = tag.RemoteId
            };
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_tags", PkColumn = "tagid", Id = tag.TagId, IsNewEntity = tag.TagId == 0, IsIdentity = true }, values);
            if (saved.Status == ResponseStatus.Error) return ActionResponse<Tag>.CreateErrorResponse(saved.Code, saved.Message);
            return ActionResponse<Tag>.CreateSuccessResponse(saved.Message, new Tag { TagId = System.Convert.ToInt64(saved.PkValue), TagName = tag.TagName, TagCategoryId = tag.TagCategoryId, ParentId = tag.ParentId, ParentRootId = tag.ParentRootId });
        }

        /// <summary>The tenant's active tags that the request's filter (if any) keeps.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsAsync(SelectRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(request.Filter() & Exp.Eq("tenantid", request.Identity.TenantId) & Exp.Eq("statusid", 1));
            return GetListAsync<Tag>(srequest);
        }

        /// <summary>The tags given to the record (refid), with the tags' names.</summary>
        /// <summary>The first active item (by id) of the tag; null when the tag is on no record.</summary>
        public async Task<SelectResponse<Requests.TagItem>> GetTagItemTagIdAsync(SelectRequest request, long tagId)
        {
            var dt = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT ti.tagitemid, ti.tagid, ti.refid, t.tagname AS tagnames FROM unibasecmn_tagitems ti INNER JOIN unibasecmn_tags t ON t.tagid = ti.tagid WHERE ti.tagid = @tagid AND ti.statusid = 1 ORDER BY ti.tagitemid LIMIT 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("@tagid", tagId) });
            return new SelectResponse<Requests.TagItem> { Result = dt.Rows.Count == 0 ? null : RowMapper.Map<Requests.TagItem>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }

        /// <summary>The records (refid) that carry one tag.</summary>
        public async Task<SelectResponse<System.Collections.Generic.List<Requests.TagItem>>> GetTagItemsByTagIdAsync(SelectRequest request, long tagId)
        {
            var dt = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT ti.tagitemid, ti.tagid, ti.refid, t.tagname AS tagnames FROM unibasecmn_tagitems ti INNER JOIN unibasecmn_tags t ON t.tagid = ti.tagid WHERE ti.tagid = @tagid AND ti.statusid = 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("@tagid", tagId) });
            var items = RowMapper.MapAll<Requests.TagItem>(dt);
            return new SelectResponse<System.Collections.Generic.List<Requests.TagItem>> { Result = items, TotalRecords = items.Count };
        }

        public async Task<SelectResponse<System.Collections.Generic.List<Requests.TagItem>>> GetTagItemsByRefIdAsync(SelectRequest request, long refId)
        {
            var dt = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT ti.tagitemid, ti.tagid, ti.refid, t.tagname AS tagnames, COALESCE(r.tagname, t.tagname) AS parentrootname FROM unibasecmn_tagitems ti INNER JOIN unibasecmn_tags t ON t.tagid = ti.tagid LEFT JOIN unibasecmn_tags r ON r.tagid = t.parentrootid WHERE ti.refid = @refid AND ti.statusid = 1 ORDER BY ti.tagitemid",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("@refid", refId) });
            var items = RowMapper.MapAll<Requests.TagItem>(dt);
            return new SelectResponse<System.Collections.Generic.List<Requests.TagItem>> { Result = items, TotalRecords = items.Count };
        }

        /// <summary>Gives the tag to the record (a new tag item when TagItemId is 0, else that item).</summary>
        public Task<ActionResponse> SaveTagItemAsync(ActionRequest request, Requests.TagItem tagItem)
        {
            var values = new System.Collections.Generic.Dictionary<string, object> { ["tagid"] = tagItem.TagId, ["refid"] = tagItem.RefId, ["refguid"] = tagItem.RefGuid };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_tagitems", PkColumn = "tagitemid", Id = tagItem.TagItemId, IsNewEntity = tagItem.TagItemId == 0, IsIdentity = true }, values);
        }

        /// <summary>The tag groups of the signed-in user's tenant whose name has the term.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<TagGroup>>> GetTagGroupsByCurrentUserAsync(SelectRequest request, string term)
        {
            var srequest = SelectRequest.FromRequest(request);
            var exp = Exp.Eq("tenantid", request.Identity.TenantId) & Exp.Eq("statusid", 1);
            if (!string.IsNullOrEmpty(term)) exp &= Exp.Like("groupname", term);
            srequest.Filter(exp);
            return GetListAsync<TagGroup>(srequest);
        }

        /// <summary>The tag categories of the comma-separated unique ids.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<TagCategory>>> GetTagCategoryByUniqueIdsAsync(SelectRequest request, string uniqueIds)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.In("uniqueid", uniqueIds.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)));
            return GetListAsync<TagCategory>(srequest);
        }

        /// <summary>The active tags of the category.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsByTagCategoryIdAsync(SelectRequest request, long tagCategoryId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tagcategoryid", tagCategoryId) & Exp.Eq("statusid", 1));
            return GetListAsync<Tag>(srequest);
        }

        /// <summary>The older form: the tag groups (the request's paging and filter).</summary>
        public Task<SelectResponse<System.Collections.Generic.List<TagGroup>>> SelectTagGroupAsync(SelectRequest request) =>
            GetListAsync<TagGroup>(InContext(request));

        /// <summary>The older form: the tags the request's filter keeps (its paging too).</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Tag>>> SelectTagAsync(SelectRequest request) =>
            GetListAsync<Tag>(InContext(request));

        /// <summary>The older form: the same read of the tags.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Tag>>> SelectAsync(SelectRequest request) => SelectTagAsync(request);

        /// <summary>The older form's tag items, under its names (tagtiemid, tagitemurn) for the filter.</summary>
        private const string OlderTagItems = "SELECT tagitemid, tagitemid AS tagtiemid, tagid, refid, refid AS tagitemurn, refguid, entityurn, parentrootid, tenantid FROM unibasecmn_tagitems WHERE statusid = 1";

        /// <summary>The older form: the active tag items the request's filter keeps.</summary>
        public async Task<SelectResponse<System.Collections.Generic.List<Requests.TagItem>>> SelectTagItemAsync(SelectRequest request)
        {
            InContext(request);
            var b = new Unibase.Data.Sql.SqlBuilder();
            var where = request.Filter()?.ToSql(b);
            var sql = "SELECT * FROM (" + OlderTagItems + ") AS info" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where) + " ORDER BY tagitemid";
            if (request.Rows > 0) sql += " LIMIT " + request.Rows + " OFFSET " + request.Offset;
            var dt = await Unibase.Data.Db.TableAsync(request.Connection, sql, b.Parameters);
            var items = RowMapper.MapAll<Requests.TagItem>(dt);
            return new SelectResponse<System.Collections.Generic.List<Requests.TagItem>> { Result = items, TotalRecords = items.Count };
        }

        /// <summary>The older form: deletes the tag items the request's filter keeps (of the item given, when its id is set).</summary>
        public async Task<ActionResponse> DeleteTagItemAsync(SelectRequest request, Requests.TagItem tagItem = null, long counter = 0)
        {
            InContext(request);
            var b = new Unibase.Data.Sql.SqlBuilder();
            var exp = request.Filter() & (tagItem != null && tagItem.TagTiemId > 0 ? Exp.Eq("tagtiemid", tagItem.TagTiemId) : null);
            var where = exp?.ToSql(b);
            var sql = "DELETE FROM unibasecmn_tagitems WHERE tagitemid IN (SELECT tagitemid FROM (" + OlderTagItems + ") AS info" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where) + ")";
            var deleted = await Unibase.Data.Db.ExecuteAsync(request.Connection, sql, b.Parameters);
            return ActionResponse.CreateSuccessResponse(deleted + " tag items deleted", deleted);
        }

        /// <summary>The older form: writes a new tag (row of unibasecmn_tags) under its root.</summary>
        public async Task<ActionResponse> InsertAsync(Requests.Tag tag, long counter)
        {
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tagname"] = tag.TagTitle, ["shortcode"] = tag.ShortCode, ["ispopular"] = tag.IsPopular, ["parentid"] = tag.ParentId, ["parentrootid"] = tag.ParentRootId
            };
            return await _repository.SaveAsync(MadeWith != null ? ActionRequest.FromRequest(MadeWith) : new ActionRequest(), new EntityOptions { TableName = "unibasecmn_tags", PkColumn = "tagid", IsNewEntity = true, IsIdentity = true }, values);
        }

        /// <summary>The older form: gives the tag to the record (a new row of unibasecmn_tagitems).</summary>
        public async Task<ActionResponse> AddTagItemAsync(Requests.TagItem tagItem, long counter)
        {
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tagid"] = tagItem.TagId, ["refid"] = tagItem.TagItemURN, ["entityurn"] = tagItem.EntityURN, ["parentrootid"] = tagItem.ParentRootId
            };
            return await _repository.SaveAsync(MadeWith != null ? ActionRequest.FromRequest(MadeWith) : new ActionRequest(), new EntityOptions { TableName = "unibasecmn_tagitems", PkColumn = "tagitemid", IsNewEntity = true, IsIdentity = true }, values);
        }
    }
}
