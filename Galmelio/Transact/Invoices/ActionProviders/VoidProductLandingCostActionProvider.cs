/*
 * Removes product landing cost rows for an invoice when the invoice moves into a void stage.
 * OnChangedAsync loads the invoice by its version guid and the new stage by the new stage id. It
 * reads the stage's status and deletes only when that status is Void and the invoice was found.
 * Every other status, or a stage that cannot be found, leaves the data untouched. The method
 * reports success in all of these cases, and the before-change hook does no work.
 */
using Unibase.Data.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using RefStatuses = Unibase.Data.StageStatuses;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    /// Bound to the void stage-change action through UniqueId below.
    /// </summary>
    internal class VoidProductLandingCostActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        #region Base Properties

        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.VoidProductLandingCostActionProvider";

        public string FormActionName => "Void Product Landing Cost ActionProvider";

        public string Description => "Void Product Landing Cost ActionProvider";

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.VoidProductLandingCostStageChange;

        #endregion Base Properties
        #region Methods

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var stagemamager = DependencyConfig.Resolve<IStageManager>();
            // Both lookups run inside the caller's transaction with the caller's identity.
            SelectRequest sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var info = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid);
            var newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);

            // Active is the fallback, so a stage id that resolves to no stage never triggers the
            // delete.
            var stagestatus = (int)RefStatuses.Active;
            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;
            }
            // Only the Void status has a case; any other status falls through to the success
            // response.
            switch (stagestatus)
            {
                case ((int)RefStatuses.Void):
                    // A void stage for an invoice that cannot be found by guid deletes nothing.
                    if (info.Result != null)
                    {
                        var connection = GetConnectionAsync(request);
                        List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                        // Landing cost rows point at the invoice through refjournalid, so every
                        // row for this invoice is removed in one statement.
                        var sql = "DELETE FROM galmeliotransact_productlandingcost  WHERE refjournalid = @refjournalid";
                        parameters.Add(new Unibase.Data.Parameter("@refjournalid", info.Result.InvoiceId));
                        // The statement runs on the connection obtained for this request.
                        await BaseManager._dbContext.ExecuteAsync(connection, sql, InstructionType.DML, parameters);
                    }
                    break;
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// The before-change hook has no logic of its own, so a voiding change is never blocked
        /// here.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        #endregion Methods
    }
}
