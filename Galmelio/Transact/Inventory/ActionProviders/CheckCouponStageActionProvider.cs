/*
 * Blocks an invoice stage change when stock behind the invoice already has a redeemed coupon. When
 * the target stage has RefStatusId 6, it finds the invoice by version guid and follows it to its
 * DC, the DC's items and each item's stock rows. For each stock id it queries the coupons view for
 * a redeemed coupon. The first such coupon whose stage is named Redeemed ends the walk with error
 * 417, and every other path returns success. OnChangingAsync does no checking.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Galmelio.Transact;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Apps;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Objects;
using Unibase.Platform.Objects.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Coupons;
using Galmelio.Transact.Coupons.Managers;
using Galmelio.Transact.Coupons.Infos;
using Sql = Unibase.Data.Sql;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Property action keyed by Actions.CouponStageChange with ActionType 2.
    /// </summary>
    public class CheckCouponStageActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.CheckCouponStageActionProvider";
        public string FormActionName => "CheckCouponStage";
        public string Description => "Check Coupons when Invoice Stage changed to Void";
        public int ActionType => 2;
        public UniqueKey UniqueId { get { return Actions.CouponStageChange; } }
        #region Action
        /// <summary>
        /// Every lookup uses one SelectRequest built from the caller's transaction and identity.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            var _stagemamager = DependencyConfig.Resolve<IStageManager>();
            var _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var _itemmanager = DependencyConfig.Resolve<IItemManager>();
            var _invoicemanager = DependencyConfig.Resolve<IInvoiceManager>();
            var _couponmanager = DependencyConfig.Resolve<ICouponManager>();
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // NewId is read as the stage being moved to, and any RefStatusId other than 6 skips
            // all checks and succeeds.
            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            if (stageinfo.Result.RefStatusId == 6)
            {
                // Without an invoice for that version guid, the stage change is allowed.
                var invoiceinfo = await _invoicemanager.GetInvoiceByGuidAsync(sRequest, Versionguid);
                if (invoiceinfo.Result != null)
                {
                    // A DcId of 0 means the invoice has no DC, so there is no stock to check.
                    if (invoiceinfo.Result.DcId != 0)
                    {
                        var dcinfo = await _dcmanager.GetDcAsync(sRequest, invoiceinfo.Result.DcId);
                        if (dcinfo.Result != null)
                        {
                            var dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);
                            foreach(var item in dciteminfo.Result)
                            {
                                var dcstocksinfo = await _dcmanager.GetDcStocksbydcItemIdAsync(sRequest, item.DcItemId);
                                // Every DC item is visited, and every stock row of each item gets
                                // its own query.
                                if(dcstocksinfo.Result.Count > 0)
                                {
                                    foreach (var data in dcstocksinfo.Result)
                                    {
                                        // The caller's base filter is ANDed with the stock id and
                                        // the redeemed flag. The parameter list below uses the
                                        // same names as the Exp.Eq columns and is passed along
                                        // with the select.
                                        Exp exp = sRequest.Filter();
                                        List<Parameter> parameters = new List<Parameter>();
                                        Sql.Select select = new Sql.Select()
                                        .Columns(new[] { "stageid" })
                                        .From(new[] { "vw_galmeliopaybacks_coupons_activeinfo" })
                                        .Where(exp & Exp.Eq("refid1", data.StockId) & Exp.Eq("isredeemed", true));
                                        parameters.Add(new Parameter("refid1", data.StockId));
                                        parameters.Add(new Parameter("isredeemed", true));
                                        var res = await GetDataTableAsync(sRequest, select, parameters);
                                        if (res.Rows.Count > 0)
                                        {
                                            // Only the first row's stageid is examined when
                                            // several rows match.
                                            var StageId = Convert.ToInt64(res.Rows[0]["stageid"].ToString());
                                            var stagemanagerinfo = await _stagemamager.GetStageAsync(sRequest, StageId);
                                            // Stage names are compared as exact, case-sensitive
                                            // strings.
                                            if (stagemanagerinfo.Result.StageName == "Redeemed")
                                            {
                                                // Returns at the first match, leaving the remaining
                                                // stock rows unchecked.
                                                return ActionResponse.CreateErrorResponse("417", "You Can't Change Stage to Void");
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
        /// <summary>
        /// Returns null without inspecting the request.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
        #endregion
    }
}
