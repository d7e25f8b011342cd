using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_stages.</summary>
    public class StageManager : BaseManager, IStageManager
    {
        public StageManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public StageManager(BaseRequest request) { MadeWith = request; }

        /// <summary>The older form: the stages the request's filter keeps, of the request's app when it names
        /// one (its installed app, UniqueKey.Id).</summary>
        public Task<SelectResponse<List<Stage>>> SelectAsync(SelectRequest request)
        {
            InContext(request);
            if (request.AppId != null) request.Filter(request.Filter() & Exp.Eq("installedappid", request.AppId.Id));
            return GetListAsync<Stage>(request);
        }

        public Task<SelectResponse<Stage>> GetStageAsync(SelectRequest request, long stageId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("stageid", stageId));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The first stage (by index) of the tenant's stages of that workflow type (refstatusid), or null.</summary>
        public async Task<Stage> GetStageByWorkFlowTypeAsync(SelectRequest request, int workFlowTypeId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("refstatusid", workFlowTypeId));
            return (await GetSingleAsync<Stage>(srequest)).Result;
        }

        /// <summary>The app's first stage (by index) of its flow; the stand-in keeps one flow an app, whatever the version type.</summary>
        public Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, Enums.AppVersionTypes versionType)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The app's first stage (by index) of the given kind.</summary>
        public Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, int refStatusId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("refstatusid", refStatusId));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The app's stages of the given kind, in stage order.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Stage>>> GetStagesByRefStatusIdAsync(SelectRequest request, long installedAppId, int refStatusId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("refstatusid", refStatusId));
            return GetListAsync<Stage>(srequest);
        }

        /// <summary>The app's stages in their order (only the active ones when asked).</summary>
        public Task<SelectResponse<List<Stage>>> GetStagesAsync(SelectRequest request, long installedAppId, bool activeOnly = false)
        {
            var srequest = SelectRequest.FromRequest(request);
            var exp = Exp.Eq("installedappid", installedAppId);
            if (activeOnly) exp &= Exp.Eq("statusid", 1);
            srequest.Filter(exp);
            return GetListAsync<Stage>(srequest);
        }

        /// <summary>The app's first stage (by index) whose stage status has the given name.</summary>
        public Task<SelectResponse<Stage>> GetStageByStageStatusAsync(SelectRequest request, long installedAppId, string stageStatusName)
        {
            var srequest = SelectRequest.FromRequest(request);
            var statuses = new Unibase.Data.Sql.Select("unibase_stagestatus").Columns("stagestatusid").Where(Exp.EqCaseInSensitive("stagestatusname", stageStatusName));
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.In("stagestatusid", statuses));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The app's stage of the given name.</summary>
        public async Task<SelectResponse<Stage>> GetStageByFieldAsync(SelectRequest request, string condition, List<Unibase.Data.Parameter> parameters)
        {
            var b = new Unibase.Data.Sql.SqlBuilder();
            var sql = "SELECT * FROM (" + new Stage().GetQuery().ToSql(b) + ") AS info WHERE " + condition + " ORDER BY stageindex, stageid LIMIT 1";
            var dt = await Unibase.Data.Db.TableAsync(request.Connection, sql, System.Linq.Enumerable.Concat(b.Parameters, parameters ?? new List<Unibase.Data.Parameter>()));
            return new SelectResponse<Stage> { Result = dt.Rows.Count == 0 ? null : RowMapper.Map<Stage>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }
        public Task<SelectResponse<Stage>> GetStageAsync(SelectRequest request, long installedAppId, string stageName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("stagename", stageName));
            return GetSingleAsync<Stage>(srequest);
        }
        /// <summary>Moves the app's record of the VersionGuid to the new stage, in the app's table
        /// (unibase_installedapps.tablename); the record must still be at OldStageId when one is given.</summary>
        public async Task<ActionResponse> ChangeStageAsync(ActionRequest request, ChangeStage obj)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", obj.InstalledAppId));
            var app = await GetSingleAsync<InstalledApp>(srequest);
            if (app.Result == null || string.IsNullOrEmpty(app.Result.TableName))
                return ActionResponse.CreateErrorResponse("STAGE404", "The app has no table to change the stage in.");
            var where = Exp.Eq("versionguid", obj.VersionGuid);
            if (obj.OldStageId > 0) where &= Exp.Eq("stageid", obj.OldStageId);
            var update = new Unibase.Data.Sql.Update(app.Result.TableName).Value("stageid", obj.StageId).Where(where);
            var result = await _repository.ExecuteAsync(request, update);
            if (result.Status == ResponseStatus.Error) return result;
            return ActionResponse.CreateSuccessResponse("Stage changed successfully.", obj.StageId);
        }
        /// <summary>Moves the app's record of the VersionGuid from oldStageId to the app's stage of the
        /// given name; an error when the app has no stage of that name.</summary>
        public async Task<ActionResponse> ChangeStageThroughApiAsync(ActionRequest request, long installedAppId, string stageName, string versionGuid, long oldStageId)
        {
            var stage = await GetStageAsync(SelectRequest.FromRequest(request), installedAppId, stageName);
            if (stage.Result == null)
                return ActionResponse.CreateErrorResponse("STAGE404", "The app has no stage named " + stageName + ".");
            return await ChangeStageAsync(request, new ChangeStage { InstalledAppId = installedAppId, StageId = stage.Result.StageId, VersionGuid = versionGuid, OldStageId = oldStageId });
        }

        public async Task<SelectResponse<Infos.StageStatus>> GeStageStatusByAppkeyAsync(SelectRequest request, long appKeyId, int refStatusId)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibase_stagestatus").Where(Exp.Eq("appkeyid", appKeyId) & Exp.Eq("refstatusid", refStatusId)));
            return new SelectResponse<Infos.StageStatus> { Result = dt.Rows.Count == 0 ? null : RowMapper.Map<Infos.StageStatus>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }

        public Task<SelectResponse<Infos.StageStatus>> GeStageStatusByAppkeyAsync(SelectRequest request, long appKeyId, Unibase.Data.StageStatuses stageStatus) =>
            GeStageStatusByAppkeyAsync(request, appKeyId, (int)stageStatus);
    }
}
