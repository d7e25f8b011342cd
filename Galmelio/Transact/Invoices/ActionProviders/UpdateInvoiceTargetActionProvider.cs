/*
 * Rebuilds target-versus-achieved data after an invoice's target property changes. OnChangedAsync
 * loads the invoice by its version guid. It then finds every target provider whose targettype
 * equals the invoice's installed app id and walks each of that provider's target definitions. For
 * each definition it deletes the existing galmeliotm_targetsvsachieve rows. It then runs the
 * provider's UpdateTargetQuery template, with placeholders filled from the definition row and the
 * invoice type. All statements use the caller's request, and the before-change hook does no work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public class UpdateInvoiceTargetActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {

        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Invoices.UpdateInvoiceTargetActionProvider";

        public string FormActionName => "UpdateInvoiceTarget";

        public string Description => "UpdateInvoiceTarget ActionProvider";

        public UniqueKey UniqueId => Actions.UpdateInvoiceTarget;
        public int ActionType => 2;
        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // The before-change hook has no logic of its own.
            return null;
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            // The select request reuses the caller's transaction and identity, so these lookups
            // run inside the same unit of work as the change.
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var info = await manager.GetInvoiceByGuidAsync(srequest, Versionguid);
            var installedappid = info.Result.InstalledAppId;
            // Providers are chosen by the invoice's installed app id, so only targets tied to that
            // app are recomputed.
            var providerlist = new Select()
                  .AllColumns().From("galmeliotm_targetproviders")
                .Where("targettype", installedappid);
            List<Parameter> Providerparameters = new List<Parameter>();
            Providerparameters.Add(new Parameter("@targettype", installedappid));
            var providerList = await this.GetDataTableAsync(srequest, providerlist, Providerparameters);

            // Each provider is handled on its own; with no matching providers the loop does
            // nothing and the method still succeeds.
            foreach (DataRow item in providerList.Rows)
            {
                long providerid = Convert.ToInt64(item["targetproviderid"].ToString());
                var targetDefinationList = new Select()
                 .AllColumns().From("galmeliotm_targetdefinitions")
                 .Where("providerid", providerid);
                List<Parameter> targetparameters = new List<Parameter>();
                targetparameters.Add(new Parameter("@providerid", providerid));
                var targetDefList = await this.GetDataTableAsync(srequest, targetDefinationList, targetparameters);
                if (targetDefList.Rows.Count > 0)
                {
                    foreach (DataRow row in targetDefList.Rows)
                    {
                        var _dbContext = DependencyConfig.Resolve<IDbContext>();
                        var tablename = "galmeliotm_targetsvsachieve";
                        var TargetDefinitionId = "targetdefinitionid";
                        // Clearing this definition's rows comes before running the provider query
                        // for it, so the query starts from no stored rows for that definition.
                        var sql = $"DELETE FROM {tablename} WHERE {TargetDefinitionId}=@TargetDefinitionId";
                        var connection = GetConnectionAsync(request);
                        List<Parameter> parameters = new List<Parameter>();
                        long targetdef = Convert.ToInt64(row["TargetDefinitionId"].ToString());
                        parameters.Add(new Parameter("@TargetDefinitionId", targetdef));
                        await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.DML, parameters);

                        var breckupcolumns = row["breakupcolumns"].ToString();
                        var breakupAchievedcolumns = row["breakupachievedcolumns"].ToString();
                        // Only the breakup column list loses trailing commas, so "region,branch,"
                        // becomes "region,branch". The achieved-column list is substituted exactly
                        // as stored.
                        breckupcolumns = breckupcolumns.TrimEnd(',');
                        // The template comes from the provider row, not the definition, so every
                        // definition under one provider runs the same query text with different
                        // values filled in.
                        var achQuery = item["UpdateTargetQuery"].ToString();
                        achQuery = achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                        achQuery = achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                        var targetdef1 = row["TargetDefinitionId"].ToString();
                        var breakuptenuretypeid = row["breakuptenureid"].ToString();
                        var tagParentid = row["tagparentid"].ToString();
                        var invoicetypeid = info.Result.InvoiceTypeId;
                        // Placeholders are replaced as plain, case-sensitive text, so a token
                        // spelled differently in the template stays in the SQL unchanged.
                        achQuery = achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                        achQuery = achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                        achQuery = achQuery.Replace("{{TagParentid}}", tagParentid);
                        achQuery = achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                        // No parameters are passed because every value has already been written
                        // into the query text.
                        await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.DML, null);
                    }
                }
            }

            // Success is returned whatever number of providers or definitions were processed,
            // including none.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.UpdateInvoiceTarget };
    }
}
