using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): the workflow stages of the installed apps.</summary>
    public interface IStageManager
    {
        Task<SelectResponse<Stage>> GetStageAsync(SelectRequest request, long stageId);
        /// <summary>The older, synchronous form of GetStageAsync.</summary>
        SelectResponse<Stage> GetStage(SelectRequest request, long stageId) => GetStageAsync(request, stageId).GetAwaiter().GetResult();
        Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, int refStatusId);
        Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, Enums.AppVersionTypes versionType);
        Task<SelectResponse<List<Stage>>> GetStagesAsync(SelectRequest request, long installedAppId, bool activeOnly = false);
        Task<SelectResponse<System.Collections.Generic.List<Stage>>> GetStagesByRefStatusIdAsync(SelectRequest request, long installedAppId, int refStatusId);
        Task<SelectResponse<Stage>> GetStageByStageStatusAsync(SelectRequest request, long installedAppId, string stageStatusName);
        /// <summary>The app key's stage status of that kind (RefStatusId); Result is null when there is none.</summary>
        Task<SelectResponse<Infos.StageStatus>> GeStageStatusByAppkeyAsync(SelectRequest request, long appKeyId, int refStatusId);
        Task<SelectResponse<Infos.StageStatus>> GeStageStatusByAppkeyAsync(SelectRequest request, long appKeyId, Unibase.Data.StageStatuses stageStatus);
        Task<SelectResponse<Stage>> GetStageAsync(SelectRequest request, long installedAppId, string stageName);
        /// <summary>The first stage that meets the condition (SQL over the stage columns, its values as parameters); Result is null when none does.</summary>
        Task<SelectResponse<Stage>> GetStageByFieldAsync(SelectRequest request, string condition, List<Unibase.Data.Parameter> parameters);
        Task<Stage> GetStageByWorkFlowTypeAsync(SelectRequest request, int workFlowTypeId);
        Task<ActionResponse> ChangeStageAsync(ActionRequest request, ChangeStage obj);
        Task<ActionResponse> ChangeStageThroughApiAsync(ActionRequest request, long installedAppId, string stageName, string versionGuid, long oldStageId);
    }
}
