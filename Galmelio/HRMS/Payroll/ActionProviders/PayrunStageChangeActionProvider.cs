/*
 * Handles a change of a payroll document's stage. It reads the payrun id for the document's
 * version guid, loads the new stage, and branches on that stage's reference status. With status 4
 * and an existing payrun journal, it voids the journal and returns the outcome of that void. With
 * status 3 or 5 it runs the database function generate_salary_pivot. Every other path returns
 * success wrapping the stage lookup. OnChangingAsync does no work and returns null.
 */
namespace Galmelio.Hrms.Payroll.ActionProviders
{
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Accounting.Managers;
    using Unibase.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Platform.Apps;
    using Unibase.Platform.Apps.Infos;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Threading.Tasks;
    public class PayrunStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass { get; } = "Galmelio.Transact.Providers.ActionProviders.PayrunStageChangeActionProvider";
        public string FormActionName { get; } = "PayrollStageChange";
        public string Description { get; } = "Payroll Stage Change ActionProvider.";
        public int ActionType { get; } = 2;
        public UniqueKey UniqueId { get; } = Actions.PayrunStageChange;
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj docpropertyActionobj)
        {
            var Versionguid = docpropertyActionobj.Versionguid;
            var OldId = docpropertyActionobj.OldId;
            var NewId = docpropertyActionobj.NewId;
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var select = new Select()
                .Columns("payrunid")
                .From("galmeliopayroll_payrun")
                .Where("versionguid", Versionguid);
            var japaram = new List<Parameter>();
            japaram.Add(new Parameter("@versionguid", Versionguid));
            // The payrun query runs before the stage is known, so it runs on every stage change,
            // even when the status branch never reads its result.
            var dt = await GetDataTableAsync(srequest, select, japaram);
            var stageInfo = await stageManager.GetStageAsync(srequest, NewId);
            if (stageInfo.Result != null)
            {
                int refstatus = stageInfo.Result.RefStatusId;
                // Status 4 with no payrun row, or a payrun that has no journal, falls through to
                // the generic success response at the end.
                if (refstatus == 4)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first matching row is used. If several payruns share the
                        // version guid, the rest are ignored.
                        var payrunId = Convert.ToInt64(dt.Rows[0]["payrunid"]);
                        // Journals are looked up by the payrun id as a string reference. For
                        // example, payrun 1052 is matched with the reference "1052".
                        var jdata = await jmanager.GetJournalByRefIdAsync(srequest, payrunId.ToString());
                        if (jdata.Result != null)
                        {
                            var voucherId = Convert.ToInt64(jdata.Result.JournalId);
                            var jInfo = await jmanager.VoidJournalAsync(request, voucherId);
                            // A failed void becomes an error response, and the manager's message
                            // is appended to the text.
                            if (jInfo.Status == ResponseStatus.Failure)
                                return ActionResponse.CreateErrorResponse("error", "Stage change failed due to " + jInfo.Message);
                            return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", jInfo);
                        }
                    }
                }
                else if (refstatus == 3 || refstatus == 5)
                {
                    List<Parameter> parameters = new List<Parameter>();
                    IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                    string sql = @"select * from generate_salary_pivot()";
                    // The function runs as plain text with no parameters, and its result is not
                    // checked. The method reports success whatever the function does.
                    await _dbContext.ExecuteAsync(GetConnectionAsync(srequest), sql, InstructionType.Text, null);
                }
            }
            // The response carries the stage lookup result, not any journal or pivot output.
            return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", stageInfo);
        }
        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj docproActionobj)
        {
            return null;
        }
    }
}
