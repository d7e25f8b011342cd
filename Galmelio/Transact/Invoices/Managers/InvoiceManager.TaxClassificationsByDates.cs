/*
 * Recomputes the tax classification stored on journal rows for invoices in a date range, and
 * serves two other invoice operations. The refresh action opens one request transaction and runs
 * six update passes in a row. Each pass selects invoice ids from the GST summary query with its
 * own filter and writes one fixed classification number to the journal rows with those ids. The
 * first failing pass rolls back and ends the action. The other two methods return a salesperson's
 * latest pending invoice, and hand a manager change to the organization manager before looking up
 * the old employee's invoices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Objects;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Platform.Managers;
using Galmelio.Transact.Invoices.Requests;
using System.Globalization;
using QRCoder;
using Unibase.Dependency;
using Galmelio.Transact.Payments.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;

using Invoice = Galmelio.Transact.Invoices.Infos.Invoice;
namespace Galmelio.Transact.Invoices.Managers
{
	internal partial class InvoiceManager : BaseManager, IInvoiceManager
	{
		[ActionMethod(ApiName = "refreshtaxclassificaions", ParamName1 = "fromdate", ParamName2="todate", AppName = "transact", Description = "refreshtaxclassificaions", UniqueName = "galmelio_transact_invoices_refreshtaxclassificaions", MethodName = "refreshtaxclassificaions", ModuleName = "invoices", PackageName = "galmelio")]
		public async Task<ActionResponse> RefreshTaxClassificationsbetweenDatesAsync(ActionRequest request, string FromDate, string ToDate)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request);
			// Invoice types that split the passes: the passes writing 4 and 9 require
			// InvoiceTypeId in this set, and the others exclude it.
			List<int> ids = new List<int>();
			ids.Add(3);
			ids.Add(4);
			ids.Add(6);
			ids.Add(7);
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{
				// Only the first pass uses this variable; later passes put literal numbers into
				// the same dictionary.
				int taxclassificationid = 1;
				GSTSummary GstinvoiceInfo = new GSTSummary();
				Exp exp = srequest.Filter();
				// The six filters exclude one another by tax amount, type set, GST presence and
				// state equality, so no row matches two passes and the pass order does not change
				// the end result.
				exp &= Exp.Gt("TaxAmount", 0);
				exp &= !Exp.Eq("FromGSTNo", "");
				exp &= !Exp.Eq("ToGSTNo", "");
				exp &= !Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				// Every pass keeps this test, so rows flagged as overridden are never rewritten.
				exp &= Exp.Eq("isoverridetaxclassification", false);

				// The exact "yyyy-MM-dd" format throws FormatException on any other input, before
				// any update runs. The parsed dates are added to the filter of every pass, so the
				// passes are limited to this range.
				DateTime fromdate = DateTime.ParseExact(FromDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				DateTime todate = DateTime.ParseExact(ToDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				exp &= Exp.Ge("InvoiceDate", fromdate) & Exp.Lt("InvoiceDate", todate.AddDays(1));
				// Later passes start from srequest.Filter(), so they pick up the range from here.
				srequest.Filter(srequest.Filter() & Exp.Ge("InvoiceDate", fromdate) & Exp.Lt("InvoiceDate", todate.AddDays(1)));

				Select GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				// The GST summary query becomes a derived table q, and the filter columns refer to
				// its columns. Its invoiceid values are matched against journalid by the update,
				// so invoice ids serve as journal ids.
				Select NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
				dict.Add("taxclassificationid", taxclassificationid);
				// Journal rows that no pass matches keep their earlier classification.
				Update UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				ActionResponse response = await _repository.ExecuteAsync(request, UGst);
				// On error the transaction is rolled back only when this method started it, and
				// the error is returned without running the next pass.
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }

				// Second pass: taxed, total at least 250000, at least one empty GST number, and
				// different from and to states.
				exp = srequest.Filter();
				exp &= Exp.Gt("TaxAmount", 0);
				exp &= Exp.Ge("TotalAmount", 250000);
				exp &= !Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				Exp Orexp = srequest.Filter();
				// The two empty-GST tests form one OR group that is ANDed in, so either side
				// lacking a GST number qualifies.
				Orexp = Exp.Eq("FromGSTNo", "");
				Orexp |= Exp.Eq("ToGSTNo", "");
				exp &= Orexp;
				exp &= !Exp.EqColumns("fromstateid", "tostateid");
				exp &= Exp.Eq("isoverridetaxclassification", false);
				GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				// The dictionary is reused, and only its value changes between passes.
				dict["taxclassificationid"] = 2;
				UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				response = await _repository.ExecuteAsync(request, UGst);
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }

				// Third pass: taxed, total below 250000, same from and to state, and an empty GST
				// number. For example, a total of 200000 with an empty GST number and different
				// states fits neither this pass nor the second one, so it is left unchanged.
				exp = srequest.Filter();
				exp &= Exp.Gt("TaxAmount", 0);
				exp &= !Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				Orexp = srequest.Filter();
				exp &= Exp.Lt("TotalAmount", 250000);
				exp &= Exp.Eq("isoverridetaxclassification", false);
				// Orexp carries the request filter plus the same-state test, so ANDing it repeats
				// the date range and adds state equality.
				Orexp &= Exp.EqColumns("fromstateid", "tostateid");
				exp &= Orexp;
				Orexp = srequest.Filter();
				Orexp = Exp.Eq("FromGSTNo", "");
				Orexp |= Exp.Eq("ToGSTNo", "");
				exp &= Orexp;
				GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				dict["taxclassificationid"] = 3;
				UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				response = await _repository.ExecuteAsync(request, UGst);
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }

				// Fourth pass: taxed invoices of the listed types with both GST numbers present.
				exp = srequest.Filter();
				exp &= Exp.Gt("TaxAmount", 0);
				exp &= Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				exp &= !Exp.Eq("FromGSTNo", "");
				exp &= !Exp.Eq("ToGSTNo", "");
				exp &= Exp.Eq("isoverridetaxclassification", false);
				GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				dict["taxclassificationid"] = 4;
				UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				response = await _repository.ExecuteAsync(request, UGst);
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }


				// Fifth pass writes 9: taxed invoices of the listed types where either GST number
				// is empty.
				exp = srequest.Filter();
				exp &= Exp.Gt("TaxAmount", 0);
				exp &= Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				exp &= Exp.Eq("isoverridetaxclassification", false);
				Orexp = srequest.Filter();
				Orexp = Exp.Eq("FromGSTNo", "");
				Orexp |= Exp.Eq("ToGSTNo", "");
				exp &= Orexp;
				GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				dict["taxclassificationid"] = 9;
				UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				response = await _repository.ExecuteAsync(request, UGst);
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }

				// Last pass writes 5: TaxAmount exactly 0 and types outside the set, with no GST
				// or state test.
				exp = srequest.Filter();
				exp &= Exp.Eq("TaxAmount", 0);
				exp &= !Exp.In("InvoiceTypeId", ids);
				exp &= Exp.Ge("InvoiceDate", new DateTime(2017, 7, 1));
				exp &= Exp.Eq("isoverridetaxclassification", false);
				GstInvoicesQuery = GstinvoiceInfo.GetQuery();
				NewGstInvoicesQuery = new Select().From("(" + GstInvoicesQuery + ")q").Columns("invoiceid").Where(exp);
				dict["taxclassificationid"] = 5;
				UGst = new Update("galmeliotransact_journals").Values(dict).Where(Exp.In("journalid", NewGstInvoicesQuery));
				response = await _repository.ExecuteAsync(request, UGst);
				if (response.Status == ResponseStatus.Error) { if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(); return response; }
				// The commit is reached only when every pass succeeded, and the method then
				// reports success.
				if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
			}
			// Success is also returned when the passes matched no rows.
			return ActionResponse.CreateSuccessResponse("Invoice TaxClassifications refreshed successfully.");

		}
		#region SelectMethodAsync

		[SelectMethod(ApiName = "getfirstpendinginvoices", ParamName1 = "salespersionid", AppName = "transact", Description = "getfirstpendinginvoicesbysalesperson", UniqueName = "galmelio_transact_invoices_getfirstpendinginvoicesbysalesperson", MethodName = "getfirstpendinginvoices", ModuleName = "invoices", PackageName = "galmelio")]
		public async Task<SelectResponse<Invoice>> GetFirstPendingInvoicesBySalesPersonIdAsync(SelectRequest srequest, long SalesPersonId)
		{
			Exp filter = srequest.Filter();

			// The salesperson test and the status set 2, 3, 4 are ANDed onto the filter the caller
			// supplied.
			filter &= Exp.Eq(Invoice.Property.SalesPersonId.ToString(), SalesPersonId);
			srequest.Filter(filter);

			int[] InvoiceStatusId = { 2, 3, 4 };
			srequest.Filter(filter & Exp.In(Invoice.Property.InvoiceStatusId.ToString(), InvoiceStatusId));

			// With descending dates, index 0 is the invoice with the latest date.
			srequest.SortBy(new SortList() { new Sort("invoicedate", SortOrder.Descending) });

			SelectResponse<List<Invoice>> infoList = await GetListAsync<Invoice>(srequest);
			// Result is null when nothing matches, and only Result is set on the response.
			return new SelectResponse<Invoice>{ Result = (infoList.Result.Count == 0) ? null : infoList.Result[0] };
		}

		#endregion
		#region ActionMethodAsync

		[ActionMethod(ApiName = "change managers", AppName = "transact", Description = "change managers", UniqueName = "galmelio_transact_invoice_changemanagers", MethodName = "changemanagers", ModuleName = "invoices", PackageName = "galmelio")]
		public async Task<ActionResponse<Galmelio.CRM.Contacts.Infos.Manager>> ChangeManagerTotallyAsync(ActionRequest request, Galmelio.CRM.Contacts.Requests.Manager obj)
		{
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{
				ActionResponse<Galmelio.CRM.Contacts.Infos.Manager> result = new ActionResponse<Galmelio.CRM.Contacts.Infos.Manager>();
				SelectRequest srequest = SelectRequest.FromRequest(request);

				IOrganizationManager organizationmanager = DependencyConfig.Resolve<IOrganizationManager>();

				// This result alone decides the message returned at the end.
				result = await organizationmanager.ChangeManagersAsync(request, obj);

				int[] InvoiceStatusId = { 2, 3, 4 };
				Exp exp1 = srequest.Filter();

				exp1 &= Exp.Eq(Invoice.Property.LobId.ToString(), obj.LobId);

				exp1 &= Exp.In(Invoice.Property.InvoiceStatusId.ToString(), InvoiceStatusId);
				DateTime InvDate = (obj.InvoiceDate);
				DateTime InvToDate = (obj.InvoiceToDate);

				// MinValue means no start date was given, and then the date filter and the invoice
				// lookup are skipped. InvoiceToDate is not checked by itself.
				if (InvDate != DateTime.MinValue)
				{
					// Formatting and parsing again drops the time of day. Gt then leaves out an
					// invoice at midnight on the start day, and Le leaves out any later time on
					// the end day.
					string invoicedate = InvDate.ToString("yyyy-MM-dd");
					string invoicetodate = InvToDate.ToString("yyyy-MM-dd");
					exp1 &= Exp.Gt(Invoice.Property.InvoiceDate.ToString(), Convert.ToDateTime(invoicedate));
					exp1 &= Exp.Le(Invoice.Property.InvoiceDate.ToString(), Convert.ToDateTime(invoicetodate));
					srequest.Filter(exp1);
					SelectResponse<List<Invoice>> invoiceInfo = await GetInvoicesBySalesPersonIdAsync(srequest, obj.OldEmployeeId);
				}
				// The commit runs whatever result.Status is, and the status only picks the message
				// below.
				if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
				if (result.Status == ResponseStatus.Success)
				{
					return ActionResponse<Galmelio.CRM.Contacts.Infos.Manager>.CreateSuccessResponse("Manager Updated Successfully");
				}
				else
				{
					return ActionResponse<Galmelio.CRM.Contacts.Infos.Manager>.CreateErrorResponse("1", "Manager Updated  Failed");
				}
			}
		}

		#endregion
	}
}
