/*
 * Runs as a serial pre-action on a voucher form, before the voucher is saved. It reads the
 * invoice, journal and landing cost ids from the submitted fields and looks up the matching
 * landing cost row within a request transaction. When a row is found, the submitted amount moves
 * to "newamount" and the stored amount replaces it. The same request object is then handed back
 * with the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Vouchers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Vouchers.ActionProviders
{
    /// <summary>
    /// Voucher Pre ProductionLanding Cost ActionProvider
    /// </summary>
    public class VoucherProductLandingCostPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        /// <summary>
        /// returns Provider class namespace
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Vouchers.VoucherProductLandingCostPreActionProvider";
            }
        }

        /// <summary>
        /// Name of the FormAction
        /// </summary>
        public string FormActionName
        {
            get
            {
                return "Voucher Pre ProductionLanding Cost";
            }
        }

        /// <summary>
        /// Description of the ActionProvider
        /// </summary>
        public string Description
        {
            get
            {
                return "Voucher Pre ProductionLanding Cost ActionProvider";
            }
        }

        /// <summary>
        /// Returns UniqueId of the ActionProvider
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.Transact.Actions.PreVoucherProductionLandingCost;
            }
        }

        /// <summary>
        /// Type of the ActionProvider of Serial or Parallel
        /// </summary>
        public int ActionType
        {
            // Serial means this provider is reported as running in sequence rather than in
            // parallel with other form actions.
            get { return (int)ActionMethodType.Serial; }
        }

        /// <summary>
        /// ExecuteAsync
        /// </summary>
        /// <param name="providerObject">Form Object parameters</param>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object voucherId = providerObject.IdValue;
            ExpandoObject voucher = providerObject.RequestObject;
            List<DocParameter> DocParametersList = providerObject.DocParametersList;        // keep it for Doc Parameters replacements if required 
            long DefaultPKValue = providerObject.DefaultPKValue;
            // ExpandoObject implements IDictionary<string, object>, so data is null only when
            // RequestObject is null; the lookup is then skipped and a null object is returned.
            var data = voucher as IDictionary<string, object>;
            // The transaction scope is disposed when the method returns, including on the early
            // exits caused by conversion errors below.
            using (RequestTransaction transaction = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = SelectRequest.FromRequest(request);

                if(data != null){
                    var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                    // Each key must exist and hold integer text: 42 or "42" both give 42L, a
                    // missing key throws KeyNotFoundException, and a null value becomes "" which
                    // makes Convert.ToInt64 throw FormatException.
                    var invoiceId = Convert.ToInt64(Convert.ToString(data["invoiceid"]));
                    var journalId = Convert.ToInt64(Convert.ToString(data["refjournalid"]));
                    var productlandingcostid = Convert.ToInt64(Convert.ToString(data["productlandingcostid"]));
                    // The row must match all three ids at once; the same values are also passed as
                    // named parameters for the generated query.
                    var outputs = await GetDataTableAsync(selectRequest, new Select()
                        .Columns(@"amount as productlandingcostamount,perunitcost as perunitcost")
                        .From(@"galmeliotransact_productlandingcost")
                        .Where("invoiceid", invoiceId)
                        .Where("refjournalid", journalId)
                        .Where("productlandingcostid", productlandingcostid)
                    , new List<Parameter>(){
                        new Parameter("invoiceid", invoiceId),
                        new Parameter("refjournalid", journalId),
                        new Parameter("productlandingcostid", productlandingcostid)
                    });

                    // Only the first row is used; with no match the voucher keeps its submitted
                    // amount and gains no newamount key.
                    if(outputs !=null && outputs.Rows.Count >0){
                        // The copy must happen before the overwrite, otherwise the submitted value
                        // is lost: submitted amount 120 with stored 100 gives newamount 120 and
                        // amount 100.
                        data["newamount"] = data["amount"];
                        data["amount"] = outputs.Rows[0]["productlandingcostamount"];
                    }
                }

                FormActionResponse response = new FormActionResponse();
                // The dictionary is the same ExpandoObject instance, so the edits above are
                // visible in the returned object.
                response.Obj = data as ExpandoObject;
                // The primary key is passed through unchanged from the provider object.
                response.PkValue = DefaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is built on each read, so no apps are listed for this provider.
                List<UniqueKey> apps = new List<UniqueKey> { };
                return apps;
            }
        }
    }
}
