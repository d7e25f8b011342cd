/*
 * Recomputes sales target achievements after an invoice document property changes. It loads the
 * invoice by its version guid and finds the target providers whose target type equals the
 * invoice's installed app id. For each target definition of each provider, it deletes that
 * definition's achievement rows and then runs the provider's update query, filled in with the
 * definition's values. All reads share one SelectRequest bound to the request's transaction. The
 * deletes and updates go through a resolved IDbContext on the request's connection.
 */
using static Galmelio.TM.Resources;
using System.Collections.Generic;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data;
using System.Data;
using System;

namespace Galmelio.TM.Targets.ActionProviders
{
    public class UpdateInvoiceTargetActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        #region IDocPropertyActionProvider
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.UpdateInvoiceTargetActionProvider";

        public string FormActionName => "UpdateInvoiceTargetActionProvider";

        public string Description => "Update Invoice Target ActionProvider";

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UpdateInvoiceTarget;
            }
        }
        public int ActionType
        {
            get { return 2; }
        }
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj docpropertyActionobj)
        {
            string Versionguid = docpropertyActionobj.Versionguid;
            long OldId = docpropertyActionobj.OldId;
            long NewId = docpropertyActionobj.NewId;
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            Select Select = new Select()
            .AllColumns()
            .From("galmeliotransact_invoices")
            .Where("Versionguid", Versionguid);
           

            List<Parameter> Providerparameterslist = new List<Parameter>();
            Providerparameterslist.Add(new Parameter("@Versionguid", Versionguid));
            // Only the first invoice row is read, here and again for invoicetypeid below. If no
            // invoice matches the version guid, Rows[0] throws before anything is deleted.
            DataTable invoiceList = await GetDataTableAsync(srequest, Select, Providerparameterslist);
            long installedappid =Convert.ToInt64(invoiceList.Rows[0]["installedappid"].ToString());
            Select providerlist = new Select()
                .AllColumns()
                .From("galmeliotm_targetproviders")
                .Where("targettype", installedappid);
            List<Parameter> Providerparameters = new List<Parameter>();
            Providerparameters.Add(new Parameter("@targettype", installedappid));
            DataTable providerList = await GetDataTableAsync(srequest, providerlist, Providerparameters);

            // Providers are matched on the invoice's installed app id, so every definition under
            // every matching provider is recomputed, not only the ones this invoice touches.
            if (providerList.Rows.Count != 0)
            {
                foreach (DataRow item in providerList.Rows)
                {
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
                            // The delete is parameterized by the definition id, so only this
                            // definition's achievement rows are removed before its query rebuilds
                            // them.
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
                            // Only breakupcolumns loses its trailing commas. For example,
                            // "col1,col2," becomes "col1,col2". breakupachievedcolumns is inserted
                            // exactly as stored.
                            breckupcolumns = breckupcolumns.TrimEnd(',');
                            // The provider's stored UpdateTargetQuery is a text template. Each
                            // Replace swaps every occurrence of a {{...}} placeholder for the raw
                            // value, so the values end up in the SQL text itself rather than in
                            // parameters.
                            string achQuery = item["UpdateTargetQuery"].ToString();
                            achQuery =achQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedcolumns);
                            achQuery =achQuery.Replace("{{breakupcolumns}}", breckupcolumns);
                            string targetdef1 = row["TargetDefinitionId"].ToString();
                            string breakuptenuretypeid = row["breakuptenureid"].ToString();
                            string tagParentid= row["tagparentid"].ToString();
                           long invoicetypeid = Convert.ToInt64(invoiceList.Rows[0]["invoicetypeid"].ToString());
                            achQuery =achQuery.Replace("{{TargetDefinitionId}}", targetdef1);
                            achQuery =achQuery.Replace("{{Breakuptenuretypeid}}", breakuptenuretypeid);
                            achQuery =achQuery.Replace("{{TagParentid}}", tagParentid);
                            achQuery =achQuery.Replace("{{InvoiceTypeId}}", invoicetypeid.ToString());
                            // The query runs only when at least one column list is non-empty. If
                            // breakupcolumns was "," it trims to "", and with empty achieved
                            // columns the definition is left cleared with nothing recomputed.
                            if (breckupcolumns!="" || breakupAchievedcolumns!="")
                            {
                                await _dbContext.ExecuteAsync(connection, achQuery, Unibase.Data.Enums.InstructionType.Text);

                            }                           
                        }
                    }
                }
            }
            // Success is returned even when no provider or definition matched and nothing was
            // changed.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj docproActionobj)
        {
            // No check runs before the change, and this returns null rather than a response
            // object.
            return null;
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.UpdateInvoiceTarget };

            }
        }

        #endregion
    }
}
