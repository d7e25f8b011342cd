/*
 * Handles a loan repayment form action. It reads the loan id and repayment amount from the
 * submitted form data and derives the new remaining and cumulative paid amounts, either from the
 * first repayment detail row or, when there is none, from the loan amount. It then checks the
 * payment against the disbursal's installment amount and the loan total. Finally it writes the
 * payment and remaining balance onto the disbursal row and returns the updated form data.
 */
using Galmelio.HRMS.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class LoanRepaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Loan";
        public string Description => "LoanRepaymentActionProvider";
        public UniqueKey UniqueId => Resources.Actions.LoanRepayment;
        public int ActionType => (int)FormActionType.View;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            var defaultPkValue = providerObject.DefaultPKValue;
            var loanRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> data = obj;
            // Both values are parsed with Convert.ToInt64 from their string form, so a fractional
            // amount such as "12.5" throws instead of being rounded.
            var loanId = Convert.ToInt64(data["loanid"].ToString());
            var repaymentAmount = Convert.ToInt64(data["repaymentamount"].ToString());

            var loanManager = DependencyConfig.Resolve<ILoanManager>();
            dynamic loanDetails = await loanManager.GetLoanAsync(loanRequest, Convert.ToInt64(loanId));
            var loanAmount = loanDetails.Result.LoanAmount;

            var installmentAmountResponse = await loanManager.GetRepaymentDetailAsync(loanRequest, Convert.ToInt64(loanId));
            // With a first detail row of remaining 8000 and total 2000, a repayment of 1000 gives
            // remaining 7000 and total 3000. With no rows and a loan of 10000, it gives remaining
            // 9000 and total 1000.
            if (installmentAmountResponse.Result.Count > 0)
            {
                // The value is parsed as a decimal first so text like "8000.00" is accepted, then
                // converted to a whole number.
                var remaining = Convert.ToInt64(Convert.ToDecimal(installmentAmountResponse.Result[0]["remainingamount"].ToString()));
                remaining = remaining - repaymentAmount;
                data["remainingamount"] = remaining;
                var total = Convert.ToInt64(Convert.ToDecimal(installmentAmountResponse.Result[0]["totalamount"].ToString()));
                total = total + repaymentAmount;
                data["totalamount"] = total;
            }
            else
            {
                var remaining = loanAmount - repaymentAmount;
                data["remainingamount"] = remaining;
                data["totalamount"] = repaymentAmount;
            }
            // Both branches are read back from the dictionary so the checks below compare plain
            // longs, whichever branch ran.
            var remainingAmount = Convert.ToInt64(Convert.ToDecimal(data["remainingamount"].ToString()));
            var totalAmount = Convert.ToInt64(Convert.ToDecimal(data["totalamount"].ToString()));

            var query = new Select().AllColumns().From("galmeliohrms_loandisbursals").Where("loanid", loanId);
            List<Parameter> loanParameters = new List<Parameter>();
            loanParameters.Add(new Parameter("loanid", loanId));
            var result = await GetDataTableAsync(loanRequest, query, loanParameters);
            // Without a disbursal row, "installmentamount" must already be in the form data, or
            // the lookup below throws.
            if (result.Rows.Count > 0)
                data["installmentamount"] = result.Rows[0]["installmentamount"];

            var installmentAmount = Convert.ToInt64(Convert.ToDecimal(data["installmentamount"].ToString()));
            // Only a payment exactly equal to the installment passes; any other amount is
            // rejected.
            if (installmentAmount < repaymentAmount || installmentAmount > repaymentAmount)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Pay InstallmentAmount");
            }
            // A cumulative total equal to the loan amount still passes, so the installment that
            // clears the loan is allowed.
            if (loanAmount < totalAmount)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "InstallmentAmount Complete");
            }

            var data1 = new Dictionary<string, object>();
            data1.Add("repaymentamount", repaymentAmount);
            data1.Add("remainingamount", remainingAmount);
            // This matches every disbursal row for the loan and overwrites repaymentamount with
            // this single payment rather than adding to it.
            var updateQuery = new Update("galmeliohrms_loandisbursals").Values(data1).Where(Exp.Eq("loanid", loanId));
            await _repository.ExecuteAsync(request, updateQuery);

            var response = new FormActionResponse();
            // The response carries the submitted form data with the derived remaining, total and
            // installment amounts added.
            response.Obj = data as ExpandoObject;
            response.PkValue = defaultPkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
