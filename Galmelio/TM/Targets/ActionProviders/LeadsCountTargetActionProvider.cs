/*
 * Rebuilds target-versus-achievement data for two target providers, looked up in
 * galmeliotm_targetproviders by the uniqueid values "Galmelio_TM_LeadsCountTargetforEmployee" and
 * then "Galmelio_TM_ConfirmedCountTargetforEmployee". For each matching provider it loads that
 * provider's rows from galmeliotm_targetdefinitions. For each definition it deletes the
 * definition's rows from galmeliotm_targetsvsachieve, then fills the provider's UpdateTargetQuery
 * template with the definition's values and runs it. The two passes run one after the other and
 * differ only in the uniqueid. The form's request object and default key are passed back unchanged
 * in a success response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Resources = Galmelio.TM.Resources;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Platform.Forms.Providers;

using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Galmelio.TM.Targets.Managers;

namespace Galmelio.TM.Targets.ActionProviders
{
    public class LeadsCountTargetActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns the fully qualified name of this class as a fixed string.
        /// </summary>
        public string ControllerClass
        {
            get { return "Galmelio.TM.Targets.ActionProviders.LeadsCountTargetActionProvider"; }
        }

        public string FormActionName
        {
            get { return "LeadsCountPostActionProvider"; }
        }

        public string Description
        {
            get { return "Update Leads Couont Target"; }
        }

        public UniqueKey UniqueId
        {
            get { return Resources.Actions.LeadsCountTargetPostAction; }
        }

        /// <summary>
        /// Holds a single key, the same one UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                                {
                                    Resources.Actions.LeadsCountTargetPostAction
                                };
            }
        }

        /// <summary>
        /// Marks this provider as a post action by casting the ActionProviderType value to int.
        /// </summary>
        public int ActionType
        {
            get { return (int)ActionProviderType.PostActionProvider; }
        }

        /// <summary>
        /// Of the provider object, only RequestObject and DefaultPKValue reach the response. The
        /// work is done through database side effects, and every query runs awaited and in
        /// sequence.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue; //PrimaryKeyValues
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            // Built once from the incoming request and reused for every select in both passes.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            ////Get TargetProviders


            string uniqueid = "Galmelio_TM_LeadsCountTargetforEmployee";
            // Reads every column of the provider rows whose uniqueid matches; the parameter list
            // supplies the @uniqueid value.
            Select providerlist = new Select().AllColumns().From("galmeliotm_targetproviders").Where("uniqueid", uniqueid);
            List<Parameter> Providerparameters = new List<Parameter>();
            Providerparameters.Add(new Parameter("@uniqueid", uniqueid));
            var providerList = await GetDataTableAsync(srequest, providerlist, Providerparameters);

            // If no provider row matches, this pass does nothing and execution moves on to the
            // second pass.
            foreach (DataRow item in providerList.Rows)
            {
                // The id is converted through its string form, so a DBNull value becomes "" and
                // Convert.ToInt64 throws a FormatException.
                var providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                Select targetDefinationList = new Select().AllColumns().From("galmeliotm_targetdefinitions").Where("providerid", providerid);
                List<Parameter> targetparameters = new List<Parameter>();
                targetparameters.Add(new Parameter("@providerid", providerid));
                var targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {
                        // A database context is resolved afresh for each definition row.
                        IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();


                        string tablename = "galmeliotm_targetsvsachieve";
                        string TargetDefinitionId = "targetdefinitionid";



                        // Table and column names are fixed literals; only the definition id is
                        // passed as a parameter.
                        string sql = "DELETE FROM " + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";

                        var connection = this.GetConnection(request);
                        List<Parameter> parameters = new List<Parameter>();
                        var targetdef = Convert.ToInt64(row["TargetDefinitionId"].ToString());
                        parameters.Add(new Parameter("@TargetDefinitionId", targetdef));
                        await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, parameters);

                        string breckupcolumns = row["breakupcolumns"].ToString();
                        string breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        // Only breakupcolumns has trailing commas trimmed: "a,b," becomes "a,b".
                        // breakupachievedcolumns is used as stored.
                        breckupcolumns = breckupcolumns.TrimEnd(',');                    

                        // The template comes from the provider row and the values from the
                        // definition row, so every definition of one provider runs the same
                        // template with its own values.
                        string achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        // Replace substitutes every occurrence of a placeholder; if a placeholder
                        // is absent from the template, the query is left unchanged.
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);


                        string targetdef1 = row["TargetDefinitionId"].ToString();
                        string breakuptenuretypeid = row["breakuptenureid"].ToString();
                        string tagParentid = row["tagparentid"].ToString();
                        
                        int invoicetypeid = 0;
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        // {{InvoiceTypeId}} is always filled with "0".
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());

                        // DBNull.ToString() returns an empty string, so null column values count
                        // as empty here. The query runs when at least one of the two lists has
                        // text.
                        if (breckupcolumns != "" || breakupAchievedcolumns != ""  )
                        {                           
                            // No parameters are passed; every value has already been spliced into
                            // the SQL text.
                            await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Text, null);
                        }
                    }

                }

            }

            string Uniqueid = "Galmelio_TM_ConfirmedCountTargetforEmployee";
            Select providerlists = new Select().AllColumns().From("galmeliotm_targetproviders").Where("uniqueid", Uniqueid);
            List<Parameter> Providerparameter = new List<Parameter>();
            Providerparameter.Add(new Parameter("@uniqueid", Uniqueid));
            var providerLists = await GetDataTableAsync(srequest, providerlists, Providerparameter);

            foreach (DataRow item in providerLists.Rows)
            {
                var providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                Select targetDefinationList = new Select().AllColumns().From("galmeliotm_targetdefinitions").Where("providerid", providerid);
                List<Parameter> targetparameters = new List<Parameter>();
                targetparameters.Add(new Parameter("@providerid", providerid));
                var targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {
                        IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();


                        string tablename = "galmeliotm_targetsvsachieve";
                        string TargetDefinitionId = "targetdefinitionid";



                        string sql = "DELETE FROM " + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";

                        var connection = this.GetConnection(request);
                        List<Parameter> parameters = new List<Parameter>();
                        // This delete clears only this definition's rows, so definitions from the
                        // first pass are left as the first pass wrote them.
                        var targetdef = Convert.ToInt64(row["TargetDefinitionId"].ToString());
                        parameters.Add(new Parameter("@TargetDefinitionId", targetdef));
                        await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, parameters);

                        string breckupcolumns = row["breakupcolumns"].ToString();
                        string breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        breckupcolumns = breckupcolumns.TrimEnd(',');

                        string achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);


                        string targetdef1 = row["TargetDefinitionId"].ToString();
                        string breakuptenuretypeid = row["breakuptenureid"].ToString();
                        string tagParentid = row["tagparentid"].ToString();

                        int invoicetypeid = 0;
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());

                        if (breckupcolumns != "" || breakupAchievedcolumns != "")
                        {
                            await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Text, null);
                        }
                    }

                }

            }


            // The response carries back the request object (null if it is not an ExpandoObject)
            // and the default primary key value taken from the provider object.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;

            // The message text is passed through as written. The response reports success whenever
            // no query above threw.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }


    }
}
