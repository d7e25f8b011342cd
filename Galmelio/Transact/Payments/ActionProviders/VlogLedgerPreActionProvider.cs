/*
 * Checks that a ledger adjustment balances before the form is saved. The "Adjustment" field holds
 * a JSON list of lines, and the code totals their credits and debits. The first credit line and
 * the first debit line can also fill the form's secondledgerid and firstledgerid when those are
 * still "0". If the totals differ, the action returns a 417 error. Otherwise it returns the
 * updated request object with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public class VlogLedgerPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.VlogLedgerPreActionProvider";

        public string FormActionName => "VlogLedgerPreActionProvider";

        public string Description => "VlogLedgerPreActionProvider";

        public UniqueKey UniqueId => Actions.VlogLedgerPreActionProvider;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            decimal Credit = 0;
            decimal debit = 0;
            await Task.Delay(0);
            string AdjustmentInfo = Convert.ToString(dictObj["Adjustment"]);
            var deserializeJEntriesObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(AdjustmentInfo);
            for (int i = 0; i < deserializeJEntriesObj.Count; i++)
            {
                var data = deserializeJEntriesObj[i];
                // An entry that parses to an empty object has no keys, so it adds nothing to
                // either total.
                IDictionary<string, object> DeductionsData = data as IDictionary<string, object>;
                if (DeductionsData.Count > 0)
                {
                    string CreditAmount = Convert.ToString(DeductionsData["credit"]);
                    // Checked as a number, so an empty credit or any zero such as "0.00" counts
                    // as no credit and the line's debit is read instead.
                    if (!string.IsNullOrWhiteSpace(CreditAmount) && Convert.ToDecimal(CreditAmount) != 0)
                    {
                        decimal Diffamount = Convert.ToDecimal(Convert.ToString(CreditAmount));
                        Credit += Diffamount;
                        string SecondLedgerId = Convert.ToString(DeductionsData["ledgerid"]);
                        var secondledgerid = dictObj["secondledgerid"].ToString();
                        // The ledger is filled only while the field is still "0", so the first
                        // non-zero credit line sets secondledgerid and later credit lines do not
                        // replace it.
                        if (secondledgerid == "0")
                            dictObj["secondledgerid"] = SecondLedgerId;
                    }
                    else
                    {
                        // Debit is read only when credit is zero or empty, so a line carrying both amounts
                        // counts toward the credit total alone.
                        string DebitAmount = Convert.ToString(DeductionsData["debit"]);
                        // This is a string comparison, so only the exact text "0" is skipped. A
                        // value such as "0.00" is converted and adds zero to the debit total.
                        if (DebitAmount != "0")
                        {
                            decimal debitAmount = Convert.ToDecimal(Convert.ToString(DebitAmount));
                            debit += debitAmount;
                            string FirstLedgerId = Convert.ToString(DeductionsData["ledgerid"]);
                            var firstledgerid = dictObj["firstledgerid"].ToString();
                            // The same first-wins rule applies here: the first non-zero debit line
                            // sets firstledgerid.
                            if (firstledgerid == "0")
                                dictObj["firstledgerid"] = FirstLedgerId;
                        }
                    }
                }
            }
            // Credit lines of 500 and debit lines of 300 and 200 both total 500, so the check
            // passes. Debits of 300 and 150 total 450, so the action returns the 417 error
            // instead.
            if (Credit != debit)
            { return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Re-check the Transaction"); }
            FormActionResponse formobj = new FormActionResponse();
            formobj.Obj = dictObj as ExpandoObject;
            formobj.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formobj);
        }
    }
}
