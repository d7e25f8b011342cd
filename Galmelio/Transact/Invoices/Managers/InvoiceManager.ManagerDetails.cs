/*
 * Carries out an approved manager change recorded in a ChangeManager row, and sums a contact's
 * outstanding invoice amounts. UpdateManagerDetailsAsync loads the change record, resolves the
 * installed app that owns its stages, and moves the record to its first Draft or Approved stage
 * through IStageManager. On approval it runs raw SQL updates over followers, manager assignments,
 * invoices and opportunities. Which updates run is chosen by the record's IsManager,
 * IsNewManagerSameForAll and IsApplyForOpportunity flags. Every statement shares the same
 * _dbContext and a connection taken from the request. GetDueAmountAsync builds a Select with
 * filters and returns a single summed decimal.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Invoices.Common;
using Galmelio.Transact.Invoices.Infos;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Common;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using static Galmelio.Transact.Invoices.Infos.Invoice;

namespace Galmelio.Transact.Invoices.Managers
{
    /// <summary>
    /// Provides methods for inserting, updating, and deleting a invoices. 
    ///</summary>
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
	{
        /// <summary>
        /// Moves change-manager record ChangeManagerId to a new stage and, on approval, rewrites
        /// the affected data. IsConfirm = false targets the first Approved stage and then applies
        /// updates; IsConfirm = true only targets the first Draft stage. Any stage-change error
        /// returns code "417" with the stage manager's message. Otherwise the result is a success
        /// with a null payload, even when no update branch ran.
        /// </summary>
        [ActionMethod(MethodName = "updatemanagerdetails", ApiName = "update manager details", AppName = "transact", Description = "update manager", PackageName = "galmelio", ModuleName = "invoices", UniqueName = "galmelio_transact_invoice_getchangemanagerdetails")]
        public async Task<ActionResponse<ChangeManager>> UpdateManagerDetailsAsync(ActionRequest request, long ChangeManagerId, bool IsConfirm)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            Exp exp = srequest.Filter();
            // The id condition is ANDed onto whatever filter the incoming request already carries,
            // so both must match for the record to be found.
            exp &= Exp.Eq(ChangeManager.Property.ChangeManagerId.ToString(), ChangeManagerId);
            srequest.Filter(exp);
            SelectResponse<ChangeManager> info = await this.GetSingleAsync<ChangeManager>(srequest);

            long InstalledAppId = 0;
            IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            // The installed app is looked up by its unique name. Its InstalledAppId scopes both
            // stage lookups and the ChangeStage request below.
            SelectResponse<InstalledApp> ChangeManagerAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Platform_Crm_ChangeManagers_App_ChangeManagers");
            InstalledAppId = ChangeManagerAppInfo.Result.InstalledAppId;

            IStageManager _stagemanager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();

            if (!IsConfirm)
            {
                //Status - Approve

                SelectResponse<Stage> stageInfo = await _stagemanager.GetFirstStageAsync(srequest, InstalledAppId, (int)RefStatusIdEnum.Approved);
                // If the app has no Approved stage, the stage change is skipped. The RefStatusId
                // checks below then compare null and fail, and the per-organization branch also
                // requires a non-null stage, so no SQL runs and the call still reports success.
                if (stageInfo.Result != null)
                {
                    // The record's current StageId and VersionGuid go into the request as
                    // OldStageId and VersionGuid, so ChangeStageAsync works from the record's
                    // existing state.
                    ChangeStage StageReq = new ChangeStage()
                    {
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = InstalledAppId,
                        OldStageId = info.Result.StageId,
                        VersionGuid = info.Result.VersionGuid
                    };

                    var stageresult = await _stagemanager.ChangeStageAsync(request, StageReq);
                    // Returning here stops the data updates: no SQL runs when the record could not
                    // be moved to the approved stage.
                    if (stageresult.Status == ResponseStatus.Error)
                        return ActionResponse<ChangeManager>.CreateErrorResponse("417", stageresult.Message.ToString());
                }

                //scenario  when IsNewManagerSameForAll = true
                if (stageInfo.Result?.RefStatusId == (int)RefStatusIdEnum.Approved && info.Result.IsNewManagerSameForAll && !info.Result.IsManager)
                {
                    // Non-manager change applied to every organization. The derived table t lists
                    // each organization whose contact address has a managers row. Followers of
                    // those organizations held by OldManagerId are reassigned to NewManagerId.
                    string sql = "";

                    //Update ArCustomers Follower
                    sql = "update unibasecmn_followers set userid=" + info.Result.NewManagerId.ToString() +
                        " from (select m.employeeid,o.organizationid from " +
                        "galmeliocrm_organizations o inner join galmeliocrm_contactaddress ca on ca.contactid=o.organizationid " +
                        "inner join galmeliocrm_managers m on m.contactaddressid=ca.contactaddressid ) t " +
                        " where  unibasecmn_followers.followid=t.organizationid and " +
                        "unibasecmn_followers.userid=" + info.Result.OldManagerId.ToString();

                    var connection = base.GetConnectionAsync(request);
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //Update Parties Below Manager
                    sql = "update galmeliocrm_managers set employeeid =" + info.Result.NewManagerId.ToString() + ",remoteid='" + info.Result.VersionGuid + "'" +
                          " where managerid in(select managerid from galmeliocrm_managers m " +
                          " where m.LobId = " + info.Result.LobId.ToString() + " and m.employeeid = " + info.Result.OldManagerId.ToString() + ")";

                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                }

                //scenario  when IsNewManagerSameForAll = false
                else if (stageInfo.Result?.RefStatusId == (int)RefStatusIdEnum.Approved && !info.Result.IsManager && !info.Result.IsNewManagerSameForAll && !info.Result.IsApplyForOpportunity)
                {
                    // Non-manager change chosen per organization: reads the per-organization rows
                    // of this change. The inner join on contact address drops rows whose addressid
                    // matches no address.
                    Select select = new Select();
                    select = new Select()
                             .Columns("cmo.changemanagerid", "cmo.organizationid", "cmo.oldmanagerid", "cmo.changemanagerid", "cmo.versionguid", "ca.contactaddressid", "cmo.newmanagerid")
                             .From("galmeliocrm_changemanagerbyorganizations cmo")
                             .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "cmo.addressid"))
                             .Where("cmo.changemanagerid", info.Result.ChangeManagerId);
                    List<Parameter> param = select.GetParameters(SqlDialect.Default());
                    DataTable changemanager = await GetDataTableAsync(srequest, select, param);
                    // A null or empty table means no per-organization rows exist, and nothing is
                    // updated.
                    if (changemanager != null && changemanager.Rows.Count > 0)
                    {
                        for (int i = 0; i < changemanager.Rows.Count; i++)
                        {
                            string sql = "";
                            //Update ArCustomers Follower
                            sql = "update unibasecmn_followers set userid=" + changemanager.Rows[i]["newmanagerid"]?.ToString() +
                                " from (select m.employeeid,o.organizationid from " +
                                "galmeliocrm_organizations o inner join galmeliocrm_contactaddress ca on ca.contactid=o.organizationid " +
                                "inner join galmeliocrm_managers m on m.contactaddressid= " + changemanager.Rows[i]["contactaddressid"]?.ToString() + ") t " +
                                " where  unibasecmn_followers.followid=" + changemanager.Rows[i]["organizationid"]?.ToString() + " and " +
                                "unibasecmn_followers.userid=" + changemanager.Rows[i]["oldmanagerid"]?.ToString();

                            var connection = base.GetConnectionAsync(request);
                            await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                            //Update Parties Below Manager
                            sql = "update galmeliocrm_managers set employeeid =" + changemanager.Rows[i]["newmanagerid"]?.ToString() + ",remoteid='" + changemanager.Rows[i]["versionguid"]?.ToString() + "'" +
                                  " where managerid in(select managerid from galmeliocrm_managers " +
                                  "where LobId = " + info.Result.LobId.ToString() + " and employeeid = " + changemanager.Rows[i]["oldmanagerid"]?.ToString() + " and contactaddressid= " + changemanager.Rows[i]["contactaddressid"]?.ToString() + ")";

                            await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                        }
                    }
                }

                //scenario  when IsNewManagerSameForAll = true  Apply to Opportunity true.
                //  invoices - followers , invoice salespersonid , invoice adhocfollowers and Opportunity salespersonid. should be changed.
                if (stageInfo.Result?.RefStatusId == (int)RefStatusIdEnum.Approved && info.Result.IsManager && info.Result.IsNewManagerSameForAll && info.Result.IsApplyForOpportunity)
                {

                    string sql = "";

                    //Update ArCustomers Follower
                    sql = "update unibasecmn_followers set userid=" + info.Result.NewManagerId.ToString() +
                          " from (select m.employeeid,o.organizationid from " +
                          "galmeliocrm_organizations o inner join galmeliocrm_contactaddress ca on ca.contactid=o.organizationid " +
                          "inner join galmeliocrm_managers m on m.contactaddressid=ca.contactaddressid ) t " +
                          " where  unibasecmn_followers.followid=t.organizationid and " +
                          "unibasecmn_followers.userid=" + info.Result.OldManagerId.ToString();

                    var connection = base.GetConnectionAsync(srequest);
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //Update Parties Below Manager
                    sql = "update galmeliocrm_managers set employeeid =" + info.Result.NewManagerId.ToString() + ",remoteid='" + info.Result.VersionGuid + "'" +
                          " where managerid in(select managerid from galmeliocrm_managers where LobId = " + info.Result.LobId.ToString() + " and employeeid = " + info.Result.OldManagerId.ToString() + ")";
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);


                    //invoice adhoc follower
                    sql = "update  unibasecmn_followers set userid=" + info.Result.NewManagerId.ToString() + " where userid=" + info.Result.OldManagerId.ToString() +
                          " and  followid in(select invoiceid from galmeliotransact_invoices inner join " +
                          "galmeliotransact_journals on galmeliotransact_invoices.invoiceid=galmeliotransact_journals.journalid" +
                          " where lobid=" + info.Result.LobId.ToString() + " and salespersonid =" + info.Result.OldManagerId.ToString() +
                          " and journaldate >='" + info.Result.FromDate.ToString() + "' and galmeliotransact_invoices.invoicetypeid =" + (int)InvoiceTypeIdEnum.TaxInvoice +
                          " and galmeliotransact_invoices.issystemlock = " + false.ToString() + " and journaldate<='" + info.Result.ToDate.ToString() + "')";

                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //invoice salespersonid
                    sql = " update galmeliotransact_invoices set salespersonid=" + info.Result.NewManagerId.ToString() + ",remoteid='" + info.Result.VersionGuid + "'" +
                          " where invoiceid in(select invoiceid from galmeliotransact_invoices inner join " +
                          "galmeliotransact_journals on galmeliotransact_invoices.invoiceid=galmeliotransact_journals.journalid" +
                          " where lobid=" + info.Result.LobId.ToString() + " and salespersonid =" + info.Result.OldManagerId.ToString() +
                          " and journaldate>='" + info.Result.FromDate.ToString() + "' and galmeliotransact_invoices.invoicetypeid=" + (int)InvoiceTypeIdEnum.TaxInvoice +
                          " and galmeliotransact_invoices.issystemlock = " + false.ToString() + " and journaldate<='" + info.Result.ToDate.ToString() + "')";

                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //Update Opportunity
                    sql = "update galmeliotransact_opportunities set salespersonid = " + info.Result.NewManagerId.ToString() + ",remoteid = '" + info.Result.VersionGuid + "'" +
                        " where lobid = " + info.Result.LobId.ToString() + "  and salespersonid = " + info.Result.OldManagerId.ToString() +
                        " and opportunitydate >= '" + info.Result.FromDate.ToString() +
                        "' and opportunitydate <= '" + info.Result.ToDate.ToString() + "'";

                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                }

                //scenario  when IsNewManagerSameForAll = true  Apply to Opportunity false.
                //  invoices - followers , invoice salespersonid , invoice adhocfollowers. should be changed.
                else if (stageInfo.Result?.RefStatusId == (int)RefStatusIdEnum.Approved && info.Result.IsManager && info.Result.IsNewManagerSameForAll && !info.Result.IsApplyForOpportunity)
                {
                    string sql = "";

                    //Update ArCustomers Follower
                    sql = "update unibasecmn_followers set userid=" + info.Result.NewManagerId.ToString() +
                          " from (select m.employeeid,o.organizationid from " +
                          "galmeliocrm_organizations o inner join galmeliocrm_contactaddress ca on ca.contactid=o.organizationid " +
                          "inner join galmeliocrm_managers m on m.contactaddressid=ca.contactaddressid ) t " +
                          " where  unibasecmn_followers.followid=t.organizationid and " +
                          "unibasecmn_followers.userid=" + info.Result.OldManagerId.ToString();

                    var connection = base.GetConnectionAsync(srequest);
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //Update Parties Below Manager
                    sql = "update galmeliocrm_managers set employeeid =" + info.Result.NewManagerId.ToString() + ",remoteid='" + info.Result.VersionGuid + "'" +
                          " where managerid in(select managerid from galmeliocrm_managers where LobId = " + info.Result.LobId.ToString() + " and employeeid = " + info.Result.OldManagerId.ToString() + ")";
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);


                    //invoice adhoc follower
                    sql = "update  unibasecmn_followers set userid=" + info.Result.NewManagerId.ToString() + " where userid=" + info.Result.OldManagerId.ToString() +
                          " and  followid in(select invoiceid from galmeliotransact_invoices inner join " +
                          "galmeliotransact_journals on galmeliotransact_invoices.invoiceid=galmeliotransact_journals.journalid" +
                          " where lobid=" + info.Result.LobId.ToString() + " and salespersonid=" + info.Result.OldManagerId.ToString() +
                          " and journaldate>='" + info.Result.FromDate.ToString() + "' and galmeliotransact_invoices.invoicetypeid=" + (int)InvoiceTypeIdEnum.TaxInvoice +
                          " and galmeliotransact_invoices.issystemlock= " + false.ToString() + " and journaldate<='" + info.Result.ToDate.ToString() + "')";
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);

                    //invoice salespersonid
                    sql = " update galmeliotransact_invoices set salespersonid=" + info.Result.NewManagerId.ToString() + ",remoteid ='" + info.Result.VersionGuid + "'" +
                         " where invoiceid in(select invoiceid from galmeliotransact_invoices inner join " +
                         "galmeliotransact_journals on galmeliotransact_invoices.invoiceid=galmeliotransact_journals.journalid" +
                         " where lobid=" + info.Result.LobId.ToString() + " and salespersonid=" + info.Result.OldManagerId.ToString() +
                         " and journaldate>='" + info.Result.FromDate.ToString() + "' and galmeliotransact_invoices.invoicetypeid=" + (int)InvoiceTypeIdEnum.TaxInvoice +
                         " and galmeliotransact_invoices.issystemlock = " + false.ToString() + " and journaldate <='" + info.Result.ToDate.ToString() + "')";
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                }

                else if (stageInfo.Result != null && info.Result.IsManager)
                {
                    Select select = new Select();
                    // Joins contacts rather than contact addresses, so only organization rows
                    // whose id exists as a contact are returned.
                    select = new Select()
                             .Columns("cmo.changemanagerid", "cmo.organizationid", "cmo.oldmanagerid", "cmo.changemanagerid", "cmo.versionguid", "cmo.newmanagerid")
                             .From("galmeliocrm_changemanagerbyorganizations cmo")
                             .InnerJoin("galmeliocrm_contacts ca", Exp.EqColumns("ca.contactid", "cmo.organizationid"))
                             .Where("cmo.changemanagerid", info.Result.ChangeManagerId);
                    List<Parameter> param = select.GetParameters(SqlDialect.Default());
                    DataTable changemanager = await GetDataTableAsync(srequest, select, param);
                    if (changemanager != null && changemanager.Rows.Count > 0)
                    {
                        for (int i = 0; i < changemanager.Rows.Count; i++)
                        {
                            string sql = "";
                            //invoice salespersonid
                            {
                                // Only invoice salespersons change in this branch; followers and
                                // manager rows are left alone. Matching uses the row's
                                // organization and old manager but the record's LobId and date
                                // range.
                                sql = " update galmeliotransact_invoices set salespersonid=" + changemanager.Rows[i]["newmanagerid"]?.ToString() + ",remoteid='" + changemanager.Rows[i]["versionguid"]?.ToString() + "'" +
                                     " where invoiceid in(select invoiceid from galmeliotransact_invoices inner join " +
                                     "galmeliotransact_journals on galmeliotransact_invoices.invoiceid=galmeliotransact_journals.journalid" +
                                     " where lobid=" + info.Result.LobId.ToString() + " and salespersonid=" + changemanager.Rows[i]["oldmanagerid"]?.ToString() +
                                     " and organizationid=" + changemanager.Rows[i]["organizationid"]?.ToString() +
                                     " and journaldate>='" + info.Result.FromDate.ToString() + "' and galmeliotransact_invoices.invoicetypeid= " + (int)InvoiceTypeIdEnum.TaxInvoice +
                                     " and galmeliotransact_invoices.issystemlock= " + false.ToString() + " and journaldate<='" + info.Result.ToDate.ToString() + "')";
                                var connection = base.GetConnectionAsync(srequest);
                                await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, null);
                            }
                        }
                    }
                }
            }
            else
            {
                //when Status = Draft

                SelectResponse<Stage> stageInfo = await _stagemanager.GetFirstStageAsync(srequest, InstalledAppId, (int)RefStatusIdEnum.Draft);

                // No data updates happen when returning to Draft; only the record's stage changes.
                ChangeStage StageReq = new ChangeStage()
                {
                    StageId = stageInfo.Result.StageId,
                    InstalledAppId = InstalledAppId,
                    OldStageId = info.Result.StageId,
                    VersionGuid = info.Result.VersionGuid
                };

                var stageresult = await _stagemanager.ChangeStageAsync(request, StageReq);
                if (stageresult.Status == ResponseStatus.Error)
                    return ActionResponse<ChangeManager>.CreateErrorResponse("417", stageresult.Message.ToString());
            }

            return ActionResponse<ChangeManager>.CreateSuccessResponse("Manager Updated Successfully", null);
        }

        /// <summary>
        /// Returns the summed outstanding amount of one contact's invoices. Invoices are excluded
        /// when their type is in InvoiceTypeIds or their number is Like "#". Only those whose
        /// InvoiceStageId is in RefStatusIds are kept. The result is a single scalar from the
        /// summed column.
        /// </summary>
        public async Task<decimal> GetDueAmountAsync(SelectRequest request, long ContactId)
        {
            int[] RefStatusIds = { 2, 3, 4, 5 };
            int[] InvoiceTypeIds = { 3, 7 };

            // Conditions are combined with &=, so an invoice must pass all four to be counted.
            Exp filter = !Exp.In(Invoice.Property.InvoiceTypeId.ToString(), InvoiceTypeIds);
            filter &= !Exp.Like(Invoice.Property.InvoiceNumber.ToString(), "#");
            filter &= Exp.In(Invoice.Property.InvoiceStageId.ToString(), RefStatusIds);
            filter &= Exp.Eq(Invoice.Property.ContactId.ToString(), ContactId);

            // Each invoice is joined to its journal row, where journalid equals invoiceid, to read
            // TotalAmount. The joins to stages and stage status also require the invoice's stage
            // to exist.
            Select select = new Select()
                .From("GalmelioTransact_Invoices i")
                .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
                .InnerJoin("unibase_stages s", Exp.EqColumns("i.stageid", "s.stageid"))
                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
                .Where(filter)
                .SelectSum("coalesce(ABS(j.TotalAmount - PaidAmount)::numeric(18,2), 0.00)", "OutStandingAmount");

            var sql = select.ToString();

            // The SQL text and its parameters both come from the same Select, so the placeholders
            // in the text line up with the parameter list passed here.
            var DueAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql, InstructionType.Text, select.GetParameters(SqlDialect.Default()));
            return DueAmount;
        }
    }
}
