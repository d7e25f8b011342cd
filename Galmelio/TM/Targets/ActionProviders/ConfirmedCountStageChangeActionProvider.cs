/*
 * Rebuilds stored target achievements for two target providers selected by fixed uniqueid values
 * whenever this document-property action fires. For each provider it loads that provider's target
 * definitions. For each definition it deletes the existing achievement rows, fills placeholders in
 * the provider's UpdateTargetQuery with that definition's values, and runs the query. The two
 * passes use identical loop bodies and differ only in the uniqueid they look up. The platform
 * identifies this provider through UniqueId and AppliedApps, both
 * Actions.UpdateConfirmedCountTarget, and OnChangedAsync performs all the work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Contacts.Managers;
using Resources = Galmelio.TM.Resources;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;


namespace Galmelio.TM.Targets.ActionProviders
{
    public class ConfirmedCountStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// This string equals the type's namespace plus its class name, so moving or renaming the
        /// class means updating it to keep them equal.
        /// </summary>
        public string ControllerClass => "Galmelio.TM.Targets.ActionProviders.ConfirmedCountStageChangeActionProvider";


        public string FormActionName => "ConfirmedCountPostActionProvider";

        public string Description => "Update Confirmed Count Target ActionProvider";

        public UniqueKey UniqueId => Resources.Actions.UpdateConfirmedCountTarget;
        public int ActionType => 2;

        public async Task<ActionResponse> OnChangedAsync(ActionRequest arequest, DocPropertyActionObj docpropertyActionobj)
        {
            var Versionguid = docpropertyActionobj.Versionguid;
            var OldId = docpropertyActionobj.OldId;
            var NewId = docpropertyActionobj.NewId;
            // Reads go through GetDataTableAsync with this SelectRequest built from the incoming
            // request, while deletes and updates use a connection taken from the same request.
            var srequest = SelectRequest.FromRequest(arequest);
            var manager = DependencyConfig.Resolve<IOrganizationManager>();
            var uniqueid = "Galmelio_TM_ConfirmedCountTargetforEmployee";
            // The parameter list supplies @uniqueid to match the column given to Where. The
            // definition lookup below pairs @providerid with providerid in the same way.
            var providerlist = new Select().AllColumns().From("galmeliotm_targetproviders").Where("uniqueid", uniqueid);
            var Providerparameters = new List<Parameter>
            {
                new Parameter("@uniqueid", uniqueid)
            };
            DataTable providerList = await GetDataTableAsync(srequest, providerlist, Providerparameters);
            foreach (DataRow item in providerList.Rows)
            {
                // The id is converted from its string form, so a null column, whose text is empty,
                // makes Convert.ToInt64 throw a FormatException and ends the whole action.
                var providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                var targetDefinationList = new Select().AllColumns().From("galmeliotm_targetdefinitions").Where("providerid", providerid);
                var targetparameters = new List<Parameter>
                {
                    new Parameter("@providerid", providerid)
                };
                DataTable targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {

                        var _dbContext = DependencyConfig.Resolve<IDbContext>();
                        var tablename = "galmeliotm_targetsvsachieve";
                        var TargetDefinitionId = "targetdefinitionid";
                        // Clears every achievement row for this definition before the provider
                        // query runs, so that query starts from an empty set. The delete runs even
                        // when the query is skipped below, so such a definition ends with no rows.
                        var sql = "DELETE FROM " + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";
                        var connection = GetConnection(arequest);
                        var parameters1 = new List<Parameter>
                                {
                                    new Parameter("@TargetDefinitionId", Convert.ToInt64(row["TargetDefinitionId"].ToString()))
                                };
                        await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Delete, parameters1);
                        var breckupcolumns = row["breakupcolumns"].ToString();
                        var breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        // Only trailing commas are trimmed here, so "a,b," becomes "a,b". The
                        // achieved-columns value is inserted into the query exactly as stored.
                        breckupcolumns = breckupcolumns.TrimEnd(',');
                        // The query template comes from the provider row, not the definition row,
                        // so every definition of one provider shares the same text and differs
                        // only in the substituted values.
                        var achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                        var targetdef = row["TargetDefinitionId"].ToString();
                        var breakuptenuretypeid = row["breakuptenureid"].ToString();
                        var tagParentid = row["tagparentid"].ToString();
                        // InvoiceTypeId is always substituted as 0 in this action.
                        int invoicetypeid = 0;
                        // Values are spliced into the SQL as plain text rather than passed as
                        // parameters; the query is executed with a null parameter list, so the
                        // template itself must supply any quoting.
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                        // The check uses the trimmed value. For example, breakupcolumns ","
                        // becomes "", and if breakupachievedcolumns is also empty the query is
                        // skipped.
                        if (breckupcolumns != "" || breakupAchievedcolumns != "")
                        {
                            await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Delete, null);
                        }
                    }

                }



            }
            // The second pass repeats the same steps for the leads-count provider. It starts only
            // after every confirmed-count definition has been processed.
            var Uniqueid = "Galmelio_TM_LeadsCountTargetforEmployee";
            var providerlists = new Select().AllColumns().From("galmeliotm_targetproviders").Where("uniqueid", Uniqueid);
            var Providerparameter = new List<Parameter>
            {
                    new Parameter("@uniqueid", Uniqueid)
            };
            DataTable providerLists = await GetDataTableAsync(srequest, providerlists, Providerparameter);
            foreach (DataRow item in providerLists.Rows)
            {
                var providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                var targetDefinationList = new Select().AllColumns().From("galmeliotm_targetdefinitions").Where("providerid", providerid);
                var targetparameters = new List<Parameter>
                {
                    new Parameter("@providerid", providerid)
                };
                DataTable targetDefList = await GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {
                        var _dbContext = DependencyConfig.Resolve<IDbContext>();
                        var tablename = "galmeliotm_targetsvsachieve";
                        var TargetDefinitionId = "targetdefinitionid";
                        var sql = "DELETE FROM " + tablename + " WHERE " + TargetDefinitionId + "=@TargetDefinitionId";
                        var connection = GetConnection(arequest);
                        var parameters1 = new List<Parameter>
                                {
                                    new Parameter("@TargetDefinitionId", Convert.ToInt64(row["TargetDefinitionId"].ToString()))
                                };
                        await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Delete, parameters1);
                        var breckupcolumns = row["breakupcolumns"].ToString();
                        var breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        breckupcolumns = breckupcolumns.TrimEnd(',');
                        var achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                        var targetdef = row["TargetDefinitionId"].ToString();
                        var breakuptenuretypeid = row["breakuptenureid"].ToString();
                        var tagParentid = row["tagparentid"].ToString();
                        int invoicetypeid = 0;
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                        if (breckupcolumns != "" || breakupAchievedcolumns != "")
                        {
                            await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Delete, null);
                        }
                    }

                }



            }

            // Success is returned only if every read, delete and query in both passes completes
            // without throwing.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj docproActionobj)
        {

            return null;
        }
        /// <summary>
        /// A new list is built on each get, holding only the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>
            {
                Resources.Actions.UpdateConfirmedCountTarget
            };
    }
}
