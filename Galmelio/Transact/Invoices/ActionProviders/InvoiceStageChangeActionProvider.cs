/*
 * Reacts to a sales invoice moving to a new stage. It loads the invoice by version guid and the
 * target stage by NewId, then branches on the stage's RefStatusId. Status 3 confirms the invoice,
 * and status 6 voids it. Before voiding, every stock row of the invoice's linked Dc is checked for
 * a coupon whose stage is named "Redeemed". OnChangingAsync and OnChangedAsync repeat the same
 * steps. OnChangedAsync returns a confirm failure as an error, while OnChangingAsync turns off the
 * event log and ignores the confirm result.
 */
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Managers;
using System.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    /// GetDataTableAsync, used for the coupon query, comes from BaseDocPropertyActionProvider.
    /// </summary>
    internal class InvoiceStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.InvoiceStageChangeActionProvider"; }
        }

        public string FormActionName
        {
            get { return "InvoiceStageChange"; }
        }

        public string Description
        {
            get { return "To generate permanent number in sales invoice when stage changed to confirm"; }
        }

        public int ActionType
        {
            get { return 2; }
        }
        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get { return Actions.InvoiceStageChange; }
        }

        /// <summary>
        /// Only the target stage decides the action; the invoice is loaded before the branch so the
        /// void path can use its DcId and InvoiceId.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            IInvoiceManager manager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
            IVoucherManager jmanager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
            IStageManager stagemamager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            IDcManager _dcmanager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();

            // Built on request.Transaction, so these reads run in the same transaction as the
            // confirm and void calls, which take request directly.
            SelectRequest sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            SelectResponse<Invoices.Infos.Invoice> info = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid.ToString());

            SelectResponse<Stage> newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            // If the stage is not found, the default of 2 matches neither case below, and the
            // method returns success without acting.
            int stagestatus = 2;
            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;
            }
            switch (stagestatus)
            {
                case 3:
                    // A confirm failure is returned with code "1" and the manager's message; a
                    // successful result is discarded.
                    ActionResponse<Invoices.Infos.Invoice> invresult = await manager.ConfirmInvoiceAsync(request, Versionguid.ToString(), true);
                    if (invresult.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("1", invresult.Message);
                    break;
                case 6:
                    // The coupon check runs only when the invoice was found and has a nonzero
                    // DcId; otherwise the void goes ahead at once.
                    if (info.Result != null)
                    {
                        if (info.Result.DcId != 0)
                        {
                            SelectResponse<Inventory.Infos.Dc> dcinfo = await _dcmanager.GetDcAsync(sRequest, info.Result.DcId);
                            if (dcinfo.Result != null)
                            {
                                SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);
                                // One query runs per stock row of each Dc item, so the cost grows
                                // with the number of stock rows.
                                foreach (var item in dciteminfo.Result)
                                {
                                    SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcStock>> dcstocksinfo = await _dcmanager.GetDcStocksbydcItemIdAsync(sRequest, item.DcItemId);
                                    if (dcstocksinfo.Result.Count > 0)
                                    {
                                        foreach (var data in dcstocksinfo.Result)
                                        {
                                            var exp = sRequest.Filter();
                                            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                                            // The base filter from sRequest is combined with
                                            // refid1 equal to the stock id and isredeemed true.
                                            // The parameters added below supply values for these
                                            // named placeholders, so the names must match.
                                            var finalexp = exp & Unibase.Data.Expressions.Exp.Eq("refid1", data.StockId) & Unibase.Data.Expressions.Exp.Eq("isredeemed", true);
                                            var select = new Unibase.Data.Sql.Select()
                                                .Columns("stageid")
                                                .From("vw_galmeliopaybacks_coupons_activeinfo").Where(finalexp);
                                            parameters.Add(new Unibase.Data.Parameter("refid1", data.StockId));
                                            parameters.Add(new Unibase.Data.Parameter("isredeemed", true));
                                            DataTable res = await GetDataTableAsync(sRequest, select, parameters);
                                            if (res.Rows.Count > 0)
                                            {
                                                // Only the first returned row is checked. Its stage
                                                // is loaded and compared by the exact name
                                                // "Redeemed"; any other name lets the loop go on.
                                                long StageId = Convert.ToInt64(res.Rows[0]["stageid"].ToString());
                                                SelectResponse<Stage> stagemanagerinfo = await stagemamager.GetStageAsync(sRequest, StageId);
                                                if (stagemanagerinfo.Result.StageName == "Redeemed")
                                                {
                                                    // Returning here stops the change before
                                                    // VoidInvoiceAsync runs, so the invoice stays
                                                    // unvoided.
                                                    return ActionResponse.CreateErrorResponse("417", "Coupons are Redeemed. You Can't Change Stage to Void");
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The void uses the loaded invoice's InvoiceId, and any void failure is
                    // returned with code "1".
                    ActionResponse<Invoices.Infos.Invoice> result = await manager.VoidInvoiceAsync(request, info.Result.InvoiceId);
                    if (result.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("1", result.Message);
                    break;
            }


            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Runs the same confirm and void branch as OnChangedAsync, with the differences noted
        /// below.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            IInvoiceManager manager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
            IVoucherManager jmanager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
            IStageManager stagemamager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            IDcManager _dcmanager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();
            SelectRequest sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            SelectResponse<Invoices.Infos.Invoice> info = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid.ToString());


            SelectResponse<Stage> newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            int stagestatus = 2;
            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;
            }
            // Set on the shared request before confirm or void, so those calls and anything that
            // later uses this request see it turned off.
            request.DisableEventLog = true;
            switch (stagestatus)
            {
                case 3:
                    // The result is not checked here, so a failed confirm does not stop this hook
                    // from returning success.
                    await manager.ConfirmInvoiceAsync(request, Versionguid.ToString(), true);
                    break;
                case 6:
                    if (info.Result != null)
                    {
                        if (info.Result.DcId != 0)
                        {
                            SelectResponse<Inventory.Infos.Dc> dcinfo = await _dcmanager.GetDcAsync(sRequest, info.Result.DcId);
                            if (dcinfo.Result != null)
                            {
                                SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);
                                foreach (var item in dciteminfo.Result)
                                {
                                    SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcStock>> dcstocksinfo = await _dcmanager.GetDcStocksbydcItemIdAsync(sRequest, item.DcItemId);
                                    if (dcstocksinfo.Result.Count > 0)
                                    {
                                        foreach (var data in dcstocksinfo.Result)
                                        {
                                            var exp = sRequest.Filter();
                                            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                                            var finalexp = exp & Unibase.Data.Expressions.Exp.Eq("refid1", data.StockId) & Unibase.Data.Expressions.Exp.Eq("isredeemed", true);
                                            var select = new Unibase.Data.Sql.Select()
                                                .Columns("stageid")
                                                .From("vw_galmeliopaybacks_coupons_activeinfo").Where(finalexp);
                                            parameters.Add(new Unibase.Data.Parameter("refid1", data.StockId));
                                            parameters.Add(new Unibase.Data.Parameter("isredeemed", true));
                                            // Same coupon query as in OnChangedAsync: any stock
                                            // row whose first matching coupon is in the "Redeemed"
                                            // stage blocks the void with code "417".
                                            DataTable res = await GetDataTableAsync(sRequest, select, parameters);
                                            if (res.Rows.Count > 0)
                                            {
                                                long StageId = Convert.ToInt64(res.Rows[0]["stageid"].ToString());
                                                SelectResponse<Stage> stagemanagerinfo = await stagemamager.GetStageAsync(sRequest, StageId);
                                                if (stagemanagerinfo.Result.StageName == "Redeemed")
                                                {
                                                    return ActionResponse.CreateErrorResponse("417", "Coupons are Redeemed. You Can't Change Stage to Void");
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Unlike the confirm call above, a void failure in this hook is returned as an
                    // error with code "1".
                    ActionResponse<Invoices.Infos.Invoice> result = await manager.VoidInvoiceAsync(request, info.Result.InvoiceId);
                    if (result.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("1", result.Message);
                    break;
            }


            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
