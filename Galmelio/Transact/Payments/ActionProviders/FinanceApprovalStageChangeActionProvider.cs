/*
 * When a document property changes, stamps the matching payment process with the current local
 * time as its last stage change date. It finds the paymentprocessid by versionguid, then updates
 * that row through the repository with the given request. The hook that runs before the change
 * does no work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Data.Sql;
using System.Data.Common;
using Unibase.Platform.Managers;
using static Unibase.Data.Sql.Update;
using System.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using static Unibase.Data.Expressions.Exp;
using Unibase.Platform.Apps.Infos;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public class FinanceApprovalStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.FinanceApprovalStageChangeActionProvider";
        public string FormActionName => "FinanceApprovalStageChange";
        public string Description => "Finance Approval stage changed.";
        public int ActionType { get { return 2; } }
        public UniqueKey UniqueId => Actions.FinanceApprovalStageChange;



        /// <summary>
        /// Only Versionguid from obj is used, and only the first matching row is updated. When no
        /// table or no row comes back, the same success response is still returned.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {

            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;

            var srequest = SelectRequest.FromRequest(request);
            var _dbcontext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();

            var select = new Select()
                            .Columns("paymentprocessid")
                            .From("galmeliotransact_paymentprocess")
                            .Where("versionguid", Versionguid);

            List<Parameter> japaram = new List<Parameter>();
            japaram.Add(new Parameter("@versionguid", Versionguid));

            var dt = await GetDataTableAsync(srequest, select, japaram);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    var PaymentProcessId = Convert.ToInt64(dt.Rows[0]["paymentprocessid"]);

                    // System.DateTime.Now is the server's local time, not UTC.
                    var UpdateLastStageDate = new Update("galmeliotransact_paymentprocess")
                       .Value("laststagechangedate", System.DateTime.Now)
                       .Where(Exp.Eq("paymentprocessid", PaymentProcessId));
                    await _repository.ExecuteAsync(request, UpdateLastStageDate);
                }
            }
            return ActionResponse.CreateSuccessResponse("Last stage change date updated successfully", null);

        }

        /// <summary>
        /// Does no work before the change and returns null rather than an ActionResponse.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;

        }
    }
}
