/*
 * Recomputes target achievement rows. It loads the target providers whose targettype matches the
 * "installedappid" from the first DocParameters entry. If there are none, it uses the providers of
 * the installed app named "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice" instead. For
 * each provider it loads that provider's target definitions. For each definition it deletes the
 * definition's existing rows in galmeliotm_targetsvsachieve, fills the provider's
 * UpdateTargetQuery template with values from the definition row, and runs the filled query. The
 * request object and default primary key are returned unchanged in a success response.
 */
using static Galmelio.TM.Resources;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;
using Unibase.Data.Sql;
using Unibase.Data;
using System.Data;
using System;

namespace Galmelio.TM.Targets.ActionProviders
{
    /// <summary>
    /// Form action provider whose identity comes from the properties below and whose work is done
    /// entirely in ExecuteAsync.
    /// </summary>
    public class ToUpdateTargetAchievements : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider
        public string ControllerClass => "Galmelio.TM.Targets.ActionProviders.ToUpdateTargetAchievements";

        public string FormActionName => "ToUpdateTargetAchievements";

        public string Description => "To Update Target Achievements";

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ToUpdateTargetAchievements;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Applies the action only to the app key it is itself registered under, the same
                // key returned by UniqueId.
                return new List<UniqueKey> { Actions.ToUpdateTargetAchievements };

            }
        }

        public int ActionType
        {
            // Fixed value passed to the form framework as is.
            get { return 2; }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var appManager = DependencyConfig.Resolve<IAppManager>();
           
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, dynamic> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Requires a DocParameters list with at least one entry whose Parameters contain
            // "installedappid"; otherwise the indexing here or on the next line throws before any
            // database work.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            DataTable providerList = new DataTable();
            var installedAppId = docParameters[0].Parameters["installedappid"];

            // The Where clause names the column, and the matching @targettype value is supplied
            // separately in the parameter list passed with the query.
            Select providerlist = new Select()
               .AllColumns()
               .From("galmeliotm_targetproviders")
               .Where("targettype", installedAppId);
            List<Parameter> Providerparameters = new List<Parameter>();
            Providerparameters.Add(new Parameter("@targettype", installedAppId));
            providerList = await GetDataTableAsync(srequest, providerlist, Providerparameters);
            if (providerList.Rows.Count == 0)
            {
                // Fallback when no provider is registered for the requesting app. It assumes the
                // named app is installed, because Result is dereferenced without a check.
                var appInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice");
                var appinstalledId = appInfo.Result.InstalledAppId;

                Select providerlist1 = new Select()
                .AllColumns()
                .From("galmeliotm_targetproviders")
                .Where("targettype", appinstalledId);
                List<Parameter> Providerparameters1 = new List<Parameter>();
                Providerparameters1.Add(new Parameter("@targettype", appinstalledId));
                providerList = await GetDataTableAsync(srequest, providerlist1, Providerparameters1);

            }
            if (providerList.Rows.Count > 0)
            {
                foreach (DataRow item in providerList.Rows)
                {
                    // The provider id is converted through its string form, so a null or
                    // non-numeric value throws and stops the whole run.
                    long providerid = Convert.ToInt64(item["targetproviderid"].ToString());

                    Select targetDefinationList = new Select()
                   .AllColumns()
                   .From("galmeliotm_targetdefinitions")
                   .Where("providerid", providerid);
                    List<Parameter> targetparameters = new List<Parameter>();
                    targetparameters.Add(new Parameter("@providerid", providerid));
                    DataTable targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);

                    if (targetDefList.Rows.Count > 0)
                    {
                        foreach (DataRow row in targetDefList.Rows)
                        {

                            var _dbContext = DependencyConfig.Resolve<IDbContext>();
                            string tablename = "galmeliotm_targetsvsachieve";
                            string TargetDefinitionId = "targetdefinitionid";
                            // Clears earlier achievement rows for this definition. The template
                            // query below then starts from no rows for it. The delete runs even
                            // when the template is skipped at the check further down.
                            string sql =
                                "DELETE FROM "
                                + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";
                            ConnectionInfo connection = GetConnection(request);
                            List<Parameter> parameters1 = new List<Parameter>();
                            long targetdef = Convert.ToInt64(row["TargetDefinitionId"].ToString());

                            parameters1.Add(new Parameter("@TargetDefinitionId", targetdef));
                            await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, parameters1);
                            string breckupcolumns = row["breakupcolumns"].ToString();
                            string breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                            // Only the breakup column list loses its trailing comma, for example
                            // "region,zone," becomes "region,zone". The achieved column list is
                            // inserted exactly as stored.
                            breckupcolumns= breckupcolumns.TrimEnd(',');
                            // The template belongs to the provider row, not the definition. Each
                            // {{...}} placeholder is replaced by plain text substitution, so one
                            // provider query is specialised once per definition.
                            string achQuery = item["UpdateTargetQuery"].ToString();
                            achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                            achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                            string targetdef1 = row["TargetDefinitionId"].ToString();
                            string breakuptenuretypeid = row["breakuptenureid"].ToString();                          
                            string tagParentid = row["tagparentid"].ToString();
                            // The {{InvoiceTypeId}} placeholder always receives 1, whatever the
                            // request or definition holds.
                            int invoicetypeid = 1;
                            achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                            achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                            achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                            achQuery =achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                            // Uses the trimmed breakup list, so a stored value of "," counts as
                            // empty. A definition with both lists empty ends this loop with its
                            // rows deleted and no query run.
                            if (breckupcolumns!="" || breakupAchievedcolumns != "")
                            {
                                // Runs without a parameter list, because every value is already
                                // embedded in the query text.
                                await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Text);

                            }                           
                        }
                    }
                }
            }

            FormActionResponse returnresponse = new FormActionResponse();
            // The "as" cast yields null if the request object is not an ExpandoObject, and the
            // response then carries a null Obj.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }

        #endregion
    }
}
