/*
 * Fills in the opening-balance journal id on a ledger opening balance form request before the
 * request is processed. ExecuteAsync reads the request object as a dictionary. When the object
 * carries a nonzero portalgroupopballedgerid, it reads the matching rows from
 * galmeliotransact_portalgroupledgersopbaldetails and copies objournalid from the first row into
 * the same object. The object and the provider's default primary key are then returned in a
 * success response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;
using Unibase.Core;
using Unibase.Data.Sql;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public class LedgerOpeningBalancePreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider Members

        public String ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerOpeningBalancePreActionProviders";
        public String FormActionName => "Ledger Opening Balance Pre Action Providers";
        public String Description => "Ledger Opening Balance Pre Action Providers";
        public UniqueKey UniqueId => Actions.LedgerOpeningPreBalance;
        public Int32 ActionType => 1;


        #endregion

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // The commit near the end runs only when this call opened the transaction itself
            // (StartedLocal), so an enclosing transaction is left for its owner to commit.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // ExpandoObject implements IDictionary<string, object>, so fields can be tested
                // and written by name, and writes through dictObj change obj, which is what gets
                // returned.
                IDictionary<string, object> dictObj = (IDictionary<string, object>)obj;


                if (dictObj.ContainsKey("portalgroupopballedgerid"))
                {
                    // The value is turned into a string before conversion, so a stored number or
                    // numeric string both parse, while non-numeric text throws.
                    long PortalGroupOpBalLedgerId = Convert.ToInt64(((dynamic)dictObj["portalgroupopballedgerid"]).ToString());

                    // Zero means no ledger is selected, so the lookup is skipped and any
                    // objournalid sent by the client stays as it is.
                    if (PortalGroupOpBalLedgerId != 0)
                    {
                        Unibase.Platform.Data.IDbContext _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                        string selectLBQ = "select * from galmeliotransact_portalgroupledgersopbaldetails where portalgroupopballedgerid=" + PortalGroupOpBalLedgerId;
                        var ledobdt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), selectLBQ, Unibase.Data.Enums.InstructionType.SqlSelect);

                        Select selectSQL = new Unibase.Data.Sql.Select().FromQuery(selectLBQ).AllColumns();
                        var ndt = await GetDataTableAsync(srequest, selectSQL);

                        if (ledobdt != null)
                        {
                            // With several matching rows only the first row's objournalid is used,
                            // and with no rows the field is left unchanged.
                            if (ledobdt.Rows.Count > 0)
                            {
                                dictObj["objournalid"] = Convert.ToInt64(ledobdt.Rows[0]["objournalid"]);
                            }
                        }
                    }
                }


                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                FormActionResponse returnresponse = new FormActionResponse();
                returnresponse.Obj = obj;
                returnresponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
            }
        }

        /// <summary>
        /// Attaches this provider to the LedgerOpeningBalance action, which is a different key from
        /// its own UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LedgerOpeningBalance };
    }
}
