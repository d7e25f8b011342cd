/*
 * Adds TargetManager actions that move a target definition to its app's stage named "Completed",
 * run a stored procedure, and rebuild the targets-versus-achievement rows. Both status methods
 * load the definition and look up the Completed stage for its installed app. They then pass the
 * old and new stage ids, with the definition's VersionGuid, to the stage manager.
 * UpdateAllTargetvsAchieveeAsync takes the listed definitions in turn. For each one it deletes
 * that definition's galmeliotm_targetsvsachieve rows and then runs its provider's
 * UpdateTargetQuery with the placeholders filled, so the delete comes before the query for every
 * definition.
 */
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.DataSources;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Membership.Managers;
using System.Threading.Tasks;
using Unibase.Platform.Membership.Requests;
using System;
using Unibase.Data;
using Unibase.Platform.Data;
using Galmelio.TM.Targets.Requests;
using Galmelio.TM.Targets.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Infos;
using Unibase.Data.Enums;
using Unibase.Platform.Membership.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Newtonsoft.Json;
using Galmelio.TM.Targets.Enums;

namespace Galmelio.TM.Targets.Managers
{
    partial class TargetManager : BaseManager, ITargetManager
    {
        /// <summary>
        /// The stage lookup runs before the definition is checked. With no definition the app id
        /// falls back to 0, and the method then returns the TargetDefinitionIsNull error whatever
        /// the lookup found.
        /// </summary>
        public async Task<ActionResponse> ChangeDBPTargetDefinitionStatusAsync(ActionRequest arequest, long TargetDefinitionId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);

            IStageManager stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            string stageStatusName = "Completed";
            var stageInfo = await stageManager.GetStageByStageStatusAsync(srequest, targetDefinitionInfo.Result?.InstalledAppId ?? 0, stageStatusName);
            if (targetDefinitionInfo.Result != null)
            {
                if (stageInfo.Result != null)
                {
                    ChangeStage stageChangeReq = new ChangeStage
                    {
                        VersionGuid = targetDefinitionInfo.Result.VersionGuid,
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = targetDefinitionInfo.Result.InstalledAppId,
                        OldStageId = targetDefinitionInfo.Result.StageId
                    };
                    // The stage manager's response becomes the data of a new success response;
                    // this method does not inspect its outcome.
                    ActionResponse changedStageInfo = await stageManager.ChangeStageAsync(arequest, stageChangeReq);
                    return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);
                }
                else
                {
                    // Error code 417 is returned both when no Completed stage exists and when the
                    // definition is missing, and only the message constant tells the two apart.
                    return ActionResponse.CreateErrorResponse("417", Constants.TargetDefinitionStageIsNull);
                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", Constants.TargetDefinitionIsNull);
            }

        }


        /// <summary>
        /// Follows the same steps as ChangeDBPTargetDefinitionStatusAsync, exposed as the
        /// changedbptargetdefinitionstatus API action with targetdefinitionid as its parameter.
        /// </summary>
        [ActionMethod(ApiName = "changedbptargetdefinitionstatus", AppName = "mobil", Description = "to save contact targets", MethodName = "changedbptargetdefinitionstatus", ModuleName = "targets", PackageName = "galmelio", UniqueName = "galmelio_tm_targets_ChangeTargetDefinitionStatus", ParamName1 = "targetdefinitionid")]
        public async Task<ActionResponse> ChangeDBCTargetDefinitionStatusAsync(ActionRequest arequest, long TargetDefinitionId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            var connectionInfo = GetConnectionAsync(srequest);
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);

            IStageManager stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            string stageStatusName = "Completed";
            var stageInfo = await stageManager.GetStageByStageStatusAsync(srequest, targetDefinitionInfo.Result?.InstalledAppId ?? 0, stageStatusName);
           
            if (targetDefinitionInfo.Result != null)
            {
                if (stageInfo.Result != null)
                {
                    ChangeStage stageChangeReq = new ChangeStage
                    {
                        VersionGuid = targetDefinitionInfo.Result.VersionGuid,
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = targetDefinitionInfo.Result.InstalledAppId,
                        OldStageId = targetDefinitionInfo.Result.StageId
                    };
                    ActionResponse changedStageInfo = await stageManager.ChangeStageAsync(arequest, stageChangeReq);
                    return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("417", Constants.TargetDefinitionStageIsNull);
                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", Constants.TargetDefinitionIsNull);
            }
            
        }

        #region TargetsImport

        /// <summary>
        /// Calls the named stored procedure with an empty parameter list. It reports success once
        /// the call returns and never reads a result from the procedure.
        /// </summary>
        [ActionMethod(ApiName = "executeprocedure", AppName = "tm", Description = "executeprocedurel", MethodName = "updateapputilityprocedure", ModuleName = "targets", PackageName = "galmelio", UniqueName = "galmelio_tm_targets_employeetargetimport_procedure", EnableLog = true)]
        public async Task<ActionResponse> ImportTargetsAsync(ActionRequest arequest)
        {

            List<Parameter> parameters = new List<Parameter>();
            await _repository.ExecuteProcedureAsync(arequest, "galmeliomobil_utilityproviders_count_day", parameters);

            return ActionResponse.CreateSuccessResponse("Refershed Sucessfully", null);
        }

        #endregion

        /// <summary>
        /// This overload takes no id and returns the target definitions that GetListAsync yields
        /// for the request, unchanged.
        /// </summary>
        public async Task<SelectResponse<List<TargetDefinition>>> GetTargetDefinitionAsync(SelectRequest srequest)
        {

            var targetDefinitionsList = await GetListAsync<Galmelio.TM.Targets.Infos.TargetDefinition>(srequest);

            return targetDefinitionsList;

        }

        [ActionMethod(ApiName = "updatealltargetvsachievee", AppName = "tm", Description = "to update all target vs achievee", MethodName = "updatealltargetvsachievee", ModuleName = "targets", PackageName = "galmelio", UniqueName = "galmelio_tm_targets_updatealltargetvsachievee")]
        public async Task<ActionResponse> UpdateAllTargetvsAchieveeAsync(ActionRequest arequest)
        {
            // The request is built from the transaction and identity alone, not through
            // SelectRequest.FromRequest as the status methods do.
            SelectRequest srequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };
            var targetDefList = await GetTargetDefinitionAsync(srequest);

            // An empty list skips the loop and still returns the success response.
            if (targetDefList.Result.Count > 0)
            {

                for (int i = 0; i < targetDefList.Result.Count; i++)
                {
                    // Each definition is reloaded by id. Its ProviderId, BreakupColumns,
                    // BreakupAchievedColumns, BreakupTenureId and TagParentId feed the provider
                    // query below.
                    var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, targetDefList.Result[i].TargetDefinitionId);

                    if (targetDefinitionInfo != null)
                    {
                        var targetProviderInfo = await GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);
                        var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();

                        string tableName = "galmeliotm_targetsvsachieve";
                        string targetDefinitionId = "targetdefinitionid";

                        // The table and column names are fixed strings, and only the id goes in as
                        // a parameter. This definition's rows are deleted before its provider
                        // query runs, so each pass starts from none of its rows in
                        // galmeliotm_targetsvsachieve.
                        string sql = "DELETE FROM " + tableName + " WHERE " + targetDefinitionId + "=@TargetDefinitionId";
                        var connection = GetConnectionAsync(arequest);

                        List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                        parameters.Add(new Unibase.Data.Parameter("@TargetDefinitionId", targetDefList.Result[i].TargetDefinitionId));
                        await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, parameters);

                        string breckupColumns = targetDefinitionInfo.Result.BreakupColumns;
                        string breakupAchievedColumns = targetDefinitionInfo.Result.BreakupAchievedColumns;

                        // Only BreakupColumns loses trailing commas; for example "t1,t2,," becomes
                        // "t1,t2". BreakupAchievedColumns is inserted as it is stored.
                        breckupColumns = breckupColumns.TrimEnd(',');

                        string achieveQuery = targetProviderInfo.Result.UpdateTargetQuery;

                        // The placeholders are filled by plain text replacement, so the stored
                        // column lists become part of the SQL text word for word. Replace is
                        // case-sensitive, so a placeholder spelled differently in the stored query
                        // is left as it is.
                        achieveQuery = achieveQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedColumns);
                        achieveQuery = achieveQuery.Replace("{{breakupcolumns}}", breckupColumns);

                        int breakupTenureTypeId = targetDefinitionInfo.Result.BreakupTenureId;
                        long tagParentId = targetDefinitionInfo.Result.TagParentId;
                        int invoiceTypeId = 0;

                        // The five provider ids listed here set InvoiceTypeId to 1; every other
                        // provider gets 0.
                        if (targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByValue"
                            || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByVolume"
                            || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByValueforCustomer"
                            || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByVolumeforCustomer"
                            || targetProviderInfo.Result.UniqueId == "Galmelio_TM_EmployeeWiseSalesTargetByValue")
                        {
                            invoiceTypeId = 1;
                        }
                        else
                        {
                            invoiceTypeId = 0;
                        }

                        // Example: definition 42 with breakup tenure 3 and tag parent 7 turns
                        // {{TargetDefinitionId}} into 42, {{Breakuptenuretypeid}} into 3 and
                        // {{TagParentid}} into 7 before the query runs.
                        achieveQuery = achieveQuery.Replace("{{TargetDefinitionId}}", targetDefList.Result[i].TargetDefinitionId.ToString());
                        achieveQuery = achieveQuery.Replace("{{Breakuptenuretypeid}}", breakupTenureTypeId.ToString());
                        achieveQuery = achieveQuery.Replace("{{TagParentid}}", tagParentId.ToString());
                        achieveQuery = achieveQuery.Replace("{{InvoiceTypeId}}", invoiceTypeId.ToString());

                        // The filled query runs with no parameters, on the connection the delete
                        // above used.
                        await _dbContext.ExecuteAsync(connection, achieveQuery, InstructionType.Text);
                    }
                }
            }
            // The same success message is returned whether any definition was processed or not.
            return ActionResponse.CreateSuccessResponse(Constants.EmployeeSucessMessage, null);
        }
    }
}
