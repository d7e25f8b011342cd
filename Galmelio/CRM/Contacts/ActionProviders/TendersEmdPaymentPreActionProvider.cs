/*
 * Checks, before a tender EMD payment is saved, that the payment would not push the tender's total
 * paid EMD above the tender's EMD amount. ExecuteAsync reads the tender id and the new amount from
 * the form's request object. It queries the tender together with the sum of its other payments. It
 * then returns either a 417 error response or the same object as a success carrying the default
 * primary key. When the request has no tender id, or the id is 0, no query runs and the request
 * passes unchanged.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Galmelio.Transact.Payments.Managers;
using System.Linq;
using Unibase.Data.Sql;
using System.Data;
using Unibase.Data.Expressions;
using Unibase.Data;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class TendersEmdPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.TendersEmdPaymentPreActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "Pre EMD Payments ";
            }
        }

        public string Description
        {
            get
            {
                return "EMD Payments Pre Action Provider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Transact.Actions.TenderEmdPrePayments;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var paymentmanager = DependencyConfig.Resolve<IPaymentManager>();
            // The query runs inside the caller's transaction and under the caller's identity.
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            IDictionary<string, object> dictObj = obj;
            if (dictObj.ContainsKey("tenderid"))
            {
                // The value is converted through its string form, so both numbers and numeric text
                // are accepted. Text that is not a whole number makes the conversion throw.
                long TenderId = Convert.ToInt64(Convert.ToString(dictObj["tenderid"]));
                if (TenderId != 0)
                {
                    // These columns are the GroupBy list, so every non-aggregated column in the
                    // select also appears here.
                    var columns = new string[] { "td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber","td.organizationid","td.emdamount" };
                    // Only payment rows with emdtypeid 0 or 1, other than the one being saved,
                    // count toward the paid total. The left join keeps a tender that has no
                    // payments, and its emdrecamount then sums to 0 through COALESCE.
                    var select = new Select().Columns("td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber", "td.organizationid", "td.emdamount", "SUM(CASE WHEN tp.emdtypeid in (0,1) THEN COALESCE(tp.emdpaidamount, 0) ELSE 0 END) AS emdrecamount")
                        .From("galmeliocrm_tenders td")
                        .LeftOuterJoin("galmeliotransact_tenderpayments tp", Exp.EqColumns("tp.tenderid", "td.tenderid") & Exp.NotEq("tp.tenderpaymentid", defaultPKValue))
                        .GroupBy(columns)
                        .Where("td.tenderid",TenderId);
                    var parameters = new List<Parameter> { new Parameter("td.tenderid", TenderId) };
                    DataTable dt = await GetDataTableAsync(srequest, select, parameters);
                    // A null table fails the action. A table with no rows, as for an unknown
                    // tender id, skips both checks and falls through to success.
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            decimal EMDRecAmount = default(decimal);
                            // emdamount is the tender's EMD ceiling, despite the variable name.
                            // emdrecamount is the amount already paid by the tender's other
                            // payment rows.
                            decimal EmdPaidAmount = Convert.ToDecimal(dt.Rows[0]["emdamount"]);
                            decimal EmdReceivableAmount = Convert.ToDecimal(dt.Rows[0]["emdrecamount"]);

                            // Without emdpaidamount in the request, EMDRecAmount stays 0 and only
                            // the existing total is checked. With it, both variables become
                            // existing plus new. For example, with a ceiling of 1000 and 700
                            // already paid, a new 400 gives 1100 and fails the first check. A new
                            // 300 gives exactly 1000 and passes, because equality is allowed.
                            if (dictObj.ContainsKey("emdpaidamount"))
                            {
                                decimal RecAmount = Convert.ToDecimal(Convert.ToString(dictObj["emdpaidamount"]));
                                EMDRecAmount = RecAmount + EmdReceivableAmount;
                                EmdReceivableAmount += RecAmount;
                            }
                            if (EMDRecAmount > EmdPaidAmount)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "given amount cannot be greater than Emd Amount.");
                            }
                            // This check can only fail on its own when no new amount was sent and
                            // the stored payments already exceed the ceiling.
                            if (EmdReceivableAmount > EmdPaidAmount)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "EmdReceivableAmount cannot be greater than EMD Amount.");
                            }
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "EMD payments not found ");
                    }
                }
            }
            var formobj = new FormActionResponse();
            // The request object is passed back as it came in. The as cast yields null if it is
            // not an ExpandoObject.
            formobj.Obj = dictObj as ExpandoObject;
            formobj.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formobj);
        }


        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new list is built on each read, holding only the same key that UniqueId
                // returns.
                return new List<UniqueKey> { Transact.Actions.TenderEmdPrePayments };
            }
        }

        
    }
}
