/*
 * Rebuilds target-versus-achievement rows after a meeting changes. OnChangedAsync loads the
 * meeting by its version GUID and uses its installed app id to find the target providers of that
 * type. For each provider it walks the provider's target definitions. For each definition it first
 * deletes the existing rows in galmeliotm_targetsvsachieve, then runs the provider's
 * UpdateTargetQuery after filling the query's placeholders from the definition row. These
 * statements run one after another, and the method reports success once every definition has been
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.Communication.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Communications.Providers.ActionProviders.Meetings
{
    public class MeetingsTargetActionProvider : BaseManager, IDocPropertyActionProvider
    {

        public string ControllerClass
        {
            get { return "Galmelio.Communication.Objects.Providers.MeetingsTargetActionProvider"; }
        }
        public string FormActionName
        {
            get { return "MeetingsUpdateTarget"; }
        }
        public string Description
        {
            get { return "Meetings Update Target ActionProvider"; }
        }


        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.MeetingsUpdateTarget;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var srequest = SelectRequest.FromRequest(request);
            var manager = Unibase.Dependency.DependencyConfig.Resolve<IMeetingManager>();
            // The changed document's version GUID is the lookup key. The meeting's InstalledAppId
            // then decides which provider rows apply.
            var info = await manager.GetMeetingByGuidAsync(srequest, obj.Versionguid.ToString());
            var installedappid = info.Result.InstalledAppId;

            // Providers are matched on targettype equal to the installed app id, and the same
            // value is also supplied as the @targettype parameter.
            Select providerlist = new Select()
                .AllColumns()
                .From("galmeliotm_targetproviders")
                .Where("targettype", installedappid);
            var Providerparameters = new List<Parameter>();
            Providerparameters.Add(new Parameter("@targettype", installedappid));
            var providerList = await GetDataTableAsync(srequest, providerlist, Providerparameters);
            foreach (DataRow item in providerList.Rows)
            {
                // The id goes through ToString and Convert.ToInt64, so a DBNull cell, which
                // becomes an empty string, or a non-numeric cell throws a FormatException here.
                var providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                Select targetDefinationList = new Select()
               .AllColumns()
               .From("galmeliotm_targetdefinitions")
               .Where("providerid", providerid);
                var targetparameters = new List<Parameter>();
                targetparameters.Add(new Parameter("@providerid", providerid));
                var targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {
                        var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
                       // Delete from galmeliotm_targetsvsachieve
                        string tablename = "galmeliotm_targetsvsachieve";
                        string TargetDefinitionId = "targetdefinitionid";
                        // Existing achievement rows for this definition are removed before the
                        // update query runs, so the query starts with none for it. The definition
                        // id is bound as a parameter, while the table and column names are local
                        // constants.
                        string sql = "DELETE FROM " + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";
                        var connection = GetConnection(request);
                        var parameters = new List<Parameter>();
                        var targetdef = Convert.ToInt64(row["TargetDefinitionId"].ToString());
                        parameters.Add(new Parameter("@TargetDefinitionId", targetdef));
                        await _dbContext.ExecuteAsync(connection, sql, InstructionType.Update, parameters);
                        string breckupcolumns = row["breakupcolumns"].ToString();
                        string breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        // TrimEnd drops every trailing comma: for example, "a,b,," becomes "a,b".
                        // The achieved-columns list is substituted without trimming.
                        breckupcolumns = breckupcolumns.TrimEnd(',');
                        // The template is read from the provider row (item), not the definition
                        // row. All definitions under one provider therefore share one query and
                        // differ only in the values substituted into it.
                        var achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                        var targetdef1 = row["TargetDefinitionId"].ToString();
                        string breakuptenuretypeid = row["breakuptenureid"].ToString();
                        var tagParentid = row["tagparentid"].ToString();
                        // The invoice type placeholder is always filled with 0.
                        var  invoicetypeid = 0;
                        // Placeholders are filled by plain text replacement, so the values become
                        // part of the SQL text and the statement runs with no parameters.
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                        // Runs once per definition, after that definition's delete above.
                        await _dbContext.ExecuteAsync(connection, achQuery, InstructionType.Update, null);
                    }


                }
            }

            // Success is returned even when no provider or definition matched.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Lists the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() {
                  Resources.Actions.MeetingsUpdateTarget
                };
            }
        }
    }
}
