/*
 * Fills in form values just before a ledger record is inserted. ExecuteAsync looks up the Debtors
 * and Creditors ledger groups, the installed app matching this provider's key, the app named
 * Cashbook, and the Ledger and Cashbook number series. It then compares the request's ledgertype
 * query value with the two group ids to choose a branch. Generated numbers are written into one
 * dynamic bag as AccountingNumber, and the bag is returned as the form's before-action updates.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Common;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Managers;
using Unibase.Data.Expressions;
using Unibase.Helpers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Themes.Managers;
using Unibase.Platform.Visual.Managers;
using Unibase.Platform.Visual.Requests;
using static Unibase.Platform.Constants.ActionTypes;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class LedgerPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerPreActionProviders";

        public string FormActionName => "Ledger Pre Action Provider";

        public string Description => "Ledger Pre Action Provider";

        public UniqueKey UniqueId => Actions.LedgerPreAction;

        /// <summary>
        /// Registers this provider to run before an insert rather than after.
        /// </summary>
        public int ActionType => (int)OnPreActions.OnPreInsert;

        /// <summary>
        /// The values are collected on an ExpandoObject, so only the members set on a given run
        /// reach the form.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic parameters = new ExpandoObject();
            var orders = request.Params<List<Unibase.Platform.Forms.Requests.DocParameter>>("Orders");
            var basedOnRecordId = request.QueryString<long>("sys-basedonrecordid");
            var query = request.Params<IDictionary<string, object>>("query");

            var ledgerGroupResponse = await this.SelectAsync<LedgerGroup>(new SelectRequest
            {
                Expression = Exp.Eq("LedgerGroupName", "Debtors")
            });
            var ledgerGroupResponse1 = await this.SelectAsync<LedgerGroup>(new SelectRequest
            {
                Expression = Exp.Eq("LedgerGroupName", "Creditors")
            });
            var ledgerTypeName = "";
            // This provider's own key is used to find its installed-app record, which is later
            // compared with the Cashbook app.
            var appId = this.UniqueId.Value;
            var appResponse = await this.SelectAsync<InstalledApp>(new SelectRequest
            {
                Expression = Exp.Eq("AppUniqueId", appId)
            });

            var appResponse1 = await this.SelectAsync<InstalledApp>(new SelectRequest
            {
                Expression = Exp.Eq("AppName", "Cashbook")
            });

            // The query dictionary must contain ledgertype, or the indexer throws before any
            // branch runs.
            var LedgerIdRef = query["ledgertype"];

            var seriesResponse = await this.SelectAsync<Unibase.Platform.Series.Infos.Series>(new SelectRequest
            {
                Expression = Exp.Eq("CurrentKey", "Ledger")
            });

            var seriesResponseCashbook = await this.SelectAsync<Unibase.Platform.Series.Infos.Series>(new SelectRequest
            {
                Expression = Exp.Eq("CurrentKey", "Cashbook")
            });

            ISeriesManager seriesManager = this.Resolve<ISeriesManager>();
            if (LedgerIdRef.ToLong() == ledgerGroupResponse.Data.FirstOrDefault().LedgerGroupId)
                ledgerTypeName = "Debit";

            // This runs after the debit check, so an id matching both groups ends as "Credit". For
            // example, ledgertype 7 with both group ids equal to 7 gives "Credit".
            if (LedgerIdRef.ToLong() == ledgerGroupResponse1.Data.FirstOrDefault().LedgerGroupId)
                ledgerTypeName = "Credit";

            // This matches only when the app found by this provider's key is the same record as
            // the Cashbook app. In that case a Cashbook series number is generated first.
            if (appResponse.Data.FirstOrDefault().InstalledAppId.Equals(appResponse1.Data.FirstOrDefault().InstalledAppId))
            {
                var seriesdata = new GenerateSeries
                {
                    SeriesId = seriesResponseCashbook.Data.FirstOrDefault().SeriesId
                };
                ActionResponse<GeneratedSeries> seriesResult = await seriesManager.GenerateAsync(seriesdata);
                // The new number is read from the UniqueGeneratedNumber entry in the generation
                // response's Params.
                dynamic _Cashbooknumber = seriesResult.Params["UniqueGeneratedNumber"];
                parameters.AccountingNumber = _Cashbooknumber.NewValue<string>();
            }
            // A debit ledger draws from the Ledger series. Because this runs after the Cashbook
            // block, it overwrites any Cashbook number already stored in AccountingNumber.
            if (ledgerTypeName == "Debit")
            {
                var series = new GenerateSeries
                {
                    SeriesId = seriesResponse.Data.FirstOrDefault().SeriesId
                };
                ActionResponse<GeneratedSeries> seriesResult = await seriesManager.GenerateAsync(series);
                dynamic _accountingNumber = seriesResult.Params["UniqueGeneratedNumber"];
                parameters.AccountingNumber = _accountingNumber.NewValue<string>();
            }
            else if (ledgerTypeName == "Credit")
            {
                // For a credit ledger, the request and the parameter bag are passed on instead of
                // generating a number here.
                DebitToCreditRefLedger(request, parameters);
            }

            parameters.Locked = true;
            // This applies only when the record is based on an existing one and at least one order
            // line was sent.
            if (basedOnRecordId != 0 && orders.Count != 0)
            {

                // The ledger id is taken from the second field of the first order line.
                long ledgerId = orders.FirstOrDefault().Fields[1].NewValue<long>();
                parameters.Ledgers = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("LedgerId", ledgerId, "Arial, Helvetica, sans-serif", "black", false) };
            }
            return ActionResponse<FormActionResponse>.Send(new FormActionResponse
            {
                BeforeActionUpdates = parameters,
            });
        }
        /// <summary>
        /// The only listed key is the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LedgerPreAction };
    }

}
