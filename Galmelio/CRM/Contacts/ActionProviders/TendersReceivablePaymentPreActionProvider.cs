/*
 * Validates a tender's EMD refund before the form saves it. When the submitted object carries a
 * nonzero tenderid, one grouped query totals the EMD already paid out for that tender (emdtypeid 0
 * or 1) and the refunds already recorded (emdtypeid 2), leaving out the payment row whose key is
 * the form's default PK value. The submitted emdpaidamount is added to the recorded refunds, and a
 * 417 error response stops the save if that total exceeds the amount paid. Otherwise the request
 * object goes back unchanged with the default PK value.
 */
using System;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Galmelio.Transact;
using Unibase.Dependency;
using Galmelio.Transact.Payments.Managers;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Data.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using System.Diagnostics.Contracts;
using Unibase.Data.Expressions;
using System.Data;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class TendersReceivablePaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.TendersReceivablePaymentPreActionProvider"; }
        }

        public string FormActionName
        {
            //The name of the form action which will be executed. Ex: on form save Execute() method will be called. Use this to find the action being called.

            get { return "Pre EMD Receivable Payments "; }
        }

        public string Description
        {
            get
            {
                //Description for the action
                return "EMD Receivable Payments Pre Action Provider";
            }
        }

        public UniqueKey UniqueId
        {
            //Unique ID for the Activity. i.e App ID which is used to differentiate apps
            get
            {
                return Galmelio.Transact.Actions.TenderReceivablePrePayments;
            }
        }

        public int ActionType
        {
            //Returns the Control where action is getting called
            //1,2,3
            //1 --> PreAction
            //2 --> PostAction
            //3 --> Post async action
            get { return 1; }
        }

        /// <summary>
        /// Reads the form's submitted fields through the ExpandoObject's dictionary view; without a
        /// tenderid key, or with a tenderid of 0, no check runs and the save is allowed.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var selectId = providerObject.IdValue;
            ExpandoObject requestobj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> parameters = providerObject.DocParametersList;
            long defpkvalue = providerObject.DefaultPKValue;

            IPaymentManager paymentmanager = DependencyConfig.Resolve<IPaymentManager>();
            // The query runs with the caller's transaction and identity, taken from the incoming
            // request.
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,

            };
            var linkobj = requestobj as IDictionary<string, object>;

            if (linkobj.ContainsKey("tenderid"))
            {
                // The value goes through its string form so that a boxed number or a numeric
                // string both convert to a long.
                long TenderId = Convert.ToInt64(Convert.ToString(linkobj["tenderid"]));
                if (TenderId != 0)
                {

                  string[] columns = new[]
                  {
                    "td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber", "td.organizationid", "td.emdamount"
                  };
                    // The exclusion of the current payment sits in the join condition rather than
                    // the WHERE clause, so the tender row still comes back, with zero sums, when
                    // that payment is its only one. The plain columns are repeated in GroupBy
                    // because the two SUMs make this an aggregate query.
                    Select select = new Select()
                                 .Columns("td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber", "td.organizationid",  "td.emdamount", "SUM(CASE WHEN tp.emdtypeid = 2 THEN COALESCE(tp.emdpaidamount, 0) ELSE 0 END) AS emdrecamount", "SUM(CASE WHEN tp.emdtypeid in (0,1) THEN COALESCE(tp.emdpaidamount, 0) ELSE 0 END) AS emdpayableamount")
                                 .From("galmeliocrm_tenders td")
                                 .LeftOuterJoin("galmeliotransact_tenderpayments tp", Exp.EqColumns("tp.tenderid", "td.tenderid") & Exp.NotEq("tp.tenderpaymentid", defpkvalue))
                                 .GroupBy(columns)
                                 .Where("td.tenderid", TenderId); 
                    var parameter = new List<Parameter>();
                    parameter.Add(new Parameter("td.tenderid", TenderId));


                    var dt = await GetDataTableAsync(srequest, select, parameter);
                    if (dt != null)
                    {
                        // If the tender id matches no tender, the table is empty, no check runs
                        // and the save goes ahead.
                        if (dt.Rows.Count > 0)
                        {
                            decimal EMDRecAmount = 0;
                            decimal EmdPaidAmount = Convert.ToDecimal(dt.Rows[0]["emdpayableamount"]);
                            // emdrecamount sums only emdtypeid 2 rows, the refunds already
                            // recorded other than the one being saved. Both sums come back 0 when
                            // the left join finds no payment rows.
                            decimal EmdReceivableAmount = Convert.ToDecimal(dt.Rows[0]["emdrecamount"]);
                            // Example: paid 10000, refunds already recorded 6000 and submitted
                            // 5000 give 11000, which exceeds 10000 and returns the error; a
                            // submitted 4000 gives exactly 10000 and passes. Without an
                            // emdpaidamount key, only the recorded refunds are compared with the
                            // paid amount.
                            if (linkobj.ContainsKey("emdpaidamount"))
                            {
                                decimal RecAmount = Convert.ToDecimal(Convert.ToString(linkobj["emdpaidamount"]));
                                EMDRecAmount = RecAmount + EmdReceivableAmount;
                                EmdReceivableAmount = EmdReceivableAmount + RecAmount;
                             
                               
                            }
                            if (EMDRecAmount > EmdPaidAmount)
                            {
                                return ActionResponse<FormActionResponse>
                          .CreateErrorResponse("417", "given amount cannot be greater than EMD Paid Amount.");
                            }
                            if(EmdReceivableAmount > EmdPaidAmount)
                            {
                                return ActionResponse<FormActionResponse>
                          .CreateErrorResponse("417", "EmdReceivableAmount cannot be greater than EMD Paid Amount.");
                            }
                        }

                    }                    
                    else
                    {
                        return ActionResponse<FormActionResponse>
                    .CreateErrorResponse("417", "EMD payments not found ");

                    }

                }
            }

            // The submitted object is returned as it is, with the default PK value, letting the
            // save continue.
            FormActionResponse formobj = new FormActionResponse();
            formobj.Obj = linkobj as ExpandoObject;
            formobj.PkValue = defpkvalue;
            return ActionResponse<FormActionResponse>
      .CreateSuccessResponse("Sucess", formobj);
        }

        /// <summary>
        /// Lists the same action key as UniqueId, the only app this provider applies to.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                var list = new List<UniqueKey>()
      {
        Galmelio.Transact.Actions.TenderReceivablePrePayments
      };

                return list;
            }
        }
    }
}
