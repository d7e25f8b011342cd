/*
 * Checks, before a balance sheet group record is saved, that no other record already uses the same
 * ledger type, ledger group and report type. ExecuteAsync reads these three ids from the request
 * object and selects matching balsheetid values from galmeliotransact_balancesheetgroups. If any
 * of the returned rows belongs to a different record, it returns a 417 "Already Exists" error.
 * Otherwise it returns a success response that carries the request object and the default primary
 * key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public class BalanceSheetPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.BalanceSheetPreActionProviders";
        public string FormActionName => "Balance Sheet Pre Action Providers";
        public string Description => $"BalanceSheet PreActionProviders";
        public Unibase.Platform.Keys.UniqueKey UniqueId => Galmelio.Transact.Actions.BalanceSheetPreAction;
        public int ActionType => (int)ActionProviderType.PreEventAction;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object idValue = providerObject.IdValue;
            ExpandoObject requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            //Dictionary Changes
            IDictionary<string, dynamic> obj = requestObject;
            var selectRequest = SelectRequest.FromRequest(request);
            if (obj != null)
            {
                // ExpandoObject keys are case-sensitive, so the request must use these exact
                // names, including the lower-case "reporttypeid". A missing key makes the indexer
                // throw.
                var ledgertypeid = Convert.ToInt32(obj["LedgerTypeId"].ToString());
                var LedgerGroupId = Convert.ToInt64(obj["LedgerGroupId"].ToString());
                var ReportTypeId = Convert.ToInt64(obj["reporttypeid"].ToString());
                var index = Convert.ToInt64(obj["index"].ToString());

                var selectquery = new Unibase.Data.Sql.Select()
                                      .Columns("balsheetid")
                                      .From("galmeliotransact_balancesheetgroups")
                                      .Where("ledgertypeid", ledgertypeid)
                                      .Where("ledgergroupid", LedgerGroupId)
                                      .Where("reporttypeid", ReportTypeId);

                List<Unibase.Data.Parameter> keyValues = new List<Unibase.Data.Parameter>();
                keyValues.Add(new Unibase.Data.Parameter("ledgertypeid", ledgertypeid));
                keyValues.Add(new Unibase.Data.Parameter("ledgergroupid", LedgerGroupId));
                keyValues.Add(new Unibase.Data.Parameter("reporttypeid", ReportTypeId));

                // The parameter list is passed along with the query, and its names match the three
                // Where columns.
                var dtstable = await this.GetDataTableAsync(selectquery,selectRequest,keyValues);

                // Any other row with the same three ids rejects the save; the row whose id matches
                // the current id is the one being edited and is ignored.
                var duplicateFound = false;
                foreach (System.Data.DataRow row in dtstable.Rows)
                {
                    // Ids are compared as strings, so numeric types that differ but print the same
                    // still match. For example, with idValue 5 and rows 5 and 8, row 8 sets the
                    // flag. When idValue is null, as for a new record, any matching row counts as
                    // a duplicate.
                    if (idValue == null || Convert.ToString(row["balsheetid"]) != Convert.ToString(idValue))
                    {
                        duplicateFound = true;
                    }
                }
                if (duplicateFound)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Already Exists");
                }
            }

            // When obj is null, no check is made and the save goes ahead.
            FormActionResponse response = new FormActionResponse();
            response.Obj = obj as ExpandoObject;
            // The response returns the request object unchanged, together with the default key
            // value.
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
        }
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new() { Galmelio.Transact.Actions.BalanceSheetPreAction };

    }
}
