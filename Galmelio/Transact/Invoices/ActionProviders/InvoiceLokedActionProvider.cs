/*
 * Locks an invoice when its document stage changes to a stage whose status is a win.
 * OnChangedAsync loads the invoice by its version guid and the new stage by id, then sets the
 * invoice's system lock flag directly in the invoices table. Any other stage change leaves the
 * invoice as it is and still reports success.
 */
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Core.Costants;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    internal class InvoiceLokedActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.InvoiceLokedActionProvider"; } }

        public string FormActionName { get => "InvoiceLokedWhenConfirmed"; }

        public string Description { get => "To Lock The invoice when stage changed to confirm"; }

        public int ActionType { get => (int)Unibase.Platform.Forms.Constants.FormAction.Change; }
        public Unibase.Platform.Keys.UniqueKey UniqueId { get => Actions.InvoiceLock; }

        /// <summary>
        /// OldId and NewId are stage ids; only NewId decides the outcome. The invoice lookup and
        /// the update both run in the request's transaction.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;

            long OldId = obj.OldId;
            long NewId = obj.NewId;
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();
            IDcManager _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            SelectResponse<Invoice> info = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid.ToString());
            var newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            // If the new stage cannot be found, the status stays LeadOpen, so the invoice is not
            // locked.
            var stagestatus = (int)LeadObjects.LeadOpen;

            if (newstageinfo.Result!=null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;
            }

            // The stage's RefStatusId is compared with LeadWin. For example, a move to a stage
            // mapped to LeadWin locks the invoice, and a move back to an open stage does not.
            if (stagestatus == (int)LeadObjects.LeadWin)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("issystemlock", true);

                var e = Unibase.Data.Expressions.Exp.Eq(nameof(Invoice.Property.InvoiceId), info.Result.InvoiceId);

                // Only the issystemlock column is written, and only for the row matching this
                // invoice's id.
                var p = new Unibase.Data.Sql.Update("Galmeliotransact_invoices").Values(dict).Where(e);
                ActionResponse result = await BaseManager._repository.ExecuteAsync(request, p);
                // The repository's message is passed on inside a new success response.
                return ActionResponse.CreateSuccessResponse(result.Message);

            }
            return ActionResponse.CreateSuccessResponse("Success");
          
        }
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
