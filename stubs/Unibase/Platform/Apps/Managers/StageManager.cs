using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_stages.</summary>
    public class StageManager : BaseManager, IStageManager
    {
        public Task<SelectResponse<Stage>> GetStageAsync(SelectRequest request, long stageId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("stageid", stageId));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The app's first stage (by index) of the given kind.</summary>
        public Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, int refStatusId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("refstatusid", refStatusId));
            return GetSingleAsync<Stage>(srequest);
        }

        /// <summary>The app's stages in their order.</summary>
        public Task<SelectResponse<List<Stage>>> GetStagesAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId));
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
    }
}
