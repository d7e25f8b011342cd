/*
 * Loads one invoice by its id by building a SQL select that joins journal rows to invoice rows,
 * passing the query text to the base class's JSON fetch, and deserializing the rows it returns.
 * The request's own filter is narrowed to the given invoiceid before the query is built, and only
 * the first matching row is kept. The remaining properties identify this provider to the form
 * framework: its controller class, display name, key and the apps it applies to.
 */
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    internal partial class InvoiceItemPortabilityPreactionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.InvoiceItemPortabilityActionProvider";

        public string FormActionName => "InvoiceItem Portability";

        public string Description => "InvoiceItem Portability ActionProvider";

        public UniqueKey UniqueId => Actions.InvoiceItemPortableControl;

        public int ActionType => 1;

        /// <summary>
        /// A new list is built on every read, and it holds only the provider's own key, which is
        /// also its UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Actions.InvoiceItemPortableControl};

        public async Task<SelectResponse<Invoice>> GetInvoiceByIdAsync(SelectRequest request, long InvoiceId)
        {
            var InfoList = new SelectResponse<Invoice>();
            List<Invoice> infoList = new List<Invoice>();
            var Filters = request.Filter();
            // The caller's filter is kept and combined with an AND on invoiceid, so any conditions
            // already in the request still apply.
            Filters = Filters & Exp.Eq("invoiceid", InvoiceId);

            // A row comes back only when an invoice's invoiceid equals a journal's journalid, and
            // the journal date is returned under the name invoicedate.
            var Query = new Select("galmeliotransact_journals journals").InnerJoin(
                   $"galmeliotransact_invoices invoices",
                      Exp.EqColumns("journals.journalid", "invoices.invoiceid"))
                .Columns(new string[] { "journals.journalid,journals.journalno,journals.journaltypeid,journals.refno,journals.refdate,journals.seriesid,journals.adjustedamount,invoices.invoiceid,invoices.billfromaddressid,invoices.shipfromaddressid,invoices.salespersonid,invoices.paymenttermitemid,invoices.assessableamount,invoices.orgcontactid,invoices.organizationid,invoices.lobid,invoices.shiptoaddressid,invoices.billtoaddressid,invoices.paymenttermitemid,invoices.stageid,invoices.branchid,invoices.invoicetypeid,invoices.paymentmethodid,invoices.paymenttermid,invoices.dcid,invoices.orderid,journals.journaldate as invoicedate,invoices.duedate,invoices.autoadjustment,invoices.adjustmentaccountid" })
                  .Where(Filters);

            var Sql = Query;
            var Param = new List<Parameter>();
            Param.Add(new Parameter("@invoiceid", InvoiceId));

            request.SortBy(new SortList { new Sort("invoiceid", SortOrder.Asc) });
            var options = new SelectOptions
            {
                DefaultSort = "invoiceid",
                Parameters = Param,
                Query = Sql.ToString(),
                __TableName = ""
            };

            // The assembled SQL is passed to the base fetch as a string through the options, not
            // as the Select object.
            var ItemsList_Json = await base.GetJsonAsync(request, "", options);
            // When the returned data is an empty string, deserialization is skipped and infoList
            // stays the empty list created above.
            if (ItemsList_Json.Result.Data != "")
            {
                infoList = JsonHelper.DeserializeJson<List<Invoice>>(ItemsList_Json.Result.Data);
            }
            var response = new SelectResponse<Invoice>();
            // Only the first row is returned; with no match infoList is empty and the
            // response is returned without a result.
            if (infoList.Count > 0)
            {
                response.Result = infoList[0];
            }
            return response;
        }

    }
}
