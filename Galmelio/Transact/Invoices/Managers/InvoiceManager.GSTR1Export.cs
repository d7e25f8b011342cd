/*
 * Builds a GSTR1 export by running a fixed sequence of stored analytics reports for one date range
 * and collecting each report's output as a string in a list. For each report, the method first
 * looks up its definition by unique name with the incoming select request. It then runs the report
 * with an action request derived from that same request. The optional GST number becomes a
 * "fromgstno" filter on every report except the series report. Any report whose definition is not
 * found is skipped. Any exception makes the whole call return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Analytics.Managers;
using Unibase.Dependency;
using Unibase.Platform.Analytics.Requests;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {

        #region ExportGSTR1ReturnDetails
        /// <summary>
        /// Exposes the method as a select data source whose three named parameters, gstno, fromdate
        /// and todate, feed GSTNo, FromDate and ToDate. The method returns the collected report
        /// outputs as the response data.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "export GSTR1 Return Details", AppName = "transact", Description = "export GSTR1 Return Details", UniqueName = "galmelio_transact_invoice_ExportGSTR1ReturnDetails", MethodName = "exportgstr1returndetails", ModuleName = "invoices", PackageName = "galmelio", ParamName1 = "gstno", ParamName2 = "fromdate", ParamName3 = "todate")]
        public async Task<SelectResponse<object>> ExportGSTR1ReturnDetailsAsync(SelectRequest srequest, string GSTNo, string FromDate, string ToDate)
        {
            // One try block covers every lookup and run, so a failure in any report discards the
            // outputs already gathered rather than returning a partial list.
            try
            {
                var ds = new DataSet();
                // Report outputs are appended in call order: GST summary, B2B sales, B2CS sales,
                // B2CL sales, registered notes, unregistered notes, HSN summary, purchase HSN
                // summary, B2B purchase, then GST series. There is no placeholder for a skipped
                // report.
                var tables = new List<string>();
                // The report manager is resolved from the dependency container on each call and
                // used for every lookup and run below.
                var _reportManager = DependencyConfig.Resolve<IReportManager>();

                // A GST number of "0" is treated as "no GST number". With "0", an empty string or
                // null, none of the reports below receive a "fromgstno" filter.
                if (GSTNo == "0") GSTNo = "";

                //////////////Gstsummaery

                var reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_GSTSummaryReport");
                // The action request is built once from the select request and reused for every
                // report run. The name lookups keep using the original select request.
                var arequest = ActionRequest.FromRequest(srequest);
                // A null lookup result means the report is not defined, so its block is skipped
                // and the list gets shorter. For example, if only the B2CS report is missing, the
                // list holds nine strings and the B2CL output moves to position 2 (zero-based).
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();
                    HiddenParameters parameters = new HiddenParameters();

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        // The filter key is "fromgstno" with the GST number as its value. The
                        // summary report gets only this filter, so its parameter list is empty
                        // when no GST number is given.
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    // Each run uses the same shape: IsJson off, IsStaticReport on, and the
                    // caller's FromDate and ToDate passed through unchanged. Only ReportId and the
                    // hidden parameter list differ between reports.
                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    // The run's Result is a string, which is appended to the list as is, even if
                    // it is null.
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var GStSummary = reportdata.Result;
                    tables.Add(GStSummary);
                }

                // The B2B invoice report is requested here for sales. The same report name is
                // requested again further down for purchases.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_B2BInvoices_d");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    // Sales rows are selected with the key "type" and the value "Sales". The B2CL
                    // and note reports below use a different key and letter case.
                    HiddenParameters parameters = new HiddenParameters { Key = "type", Value = "Sales", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var b2bdt = reportdata.Result;
                    tables.Add(b2bdt);
                }


                // The B2CS report takes the same "type" = "Sales" filter, with an optional GST
                // number, as the B2B sales run.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_B2CSinvoices_d");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    HiddenParameters parameters = new HiddenParameters { Key = "type", Value = "Sales", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var b2cdt = reportdata.Result;
                    tables.Add(b2cdt);
                }



                // For B2CL the transaction filter key is "invoicetype" rather than "type", still
                // with the value "Sales".
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_B2CLInvoices_d");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    HiddenParameters parameters = new HiddenParameters { Key = "invoicetype", Value = "Sales", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var b2cldt = reportdata.Result;
                    tables.Add(b2cldt);
                }


                // The registered credit/debit notes report is filtered with "invoicetype" and the
                // lowercase value "sales".
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_CreditDebitNotesRegistered_new");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    HiddenParameters parameters = new HiddenParameters { Key = "invoicetype", Value = "sales", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var CDNR = reportdata.Result;
                    tables.Add(CDNR);
                }

                // The unregistered notes report uses the same "invoicetype" = "sales" filter as
                // the registered notes report. Its output is appended right after it.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_CreditDebitNotesUnRegistered_new");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    HiddenParameters parameters = new HiddenParameters { Key = "invoicetype", Value = "sales", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var CDNU = reportdata.Result;
                    tables.Add(CDNU);
                }




                // The sales HSN summary gets no transaction type filter. Its only possible
                // parameter is the GST number, so without one the report runs with an empty list.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_GSTHSNSummaryReport");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();


                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        HiddenParameters parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var hsndt = reportdata.Result;
                    tables.Add(hsndt);
                }


                // The purchase HSN summary is a separate report definition, filtered like the
                // sales one only by the optional GST number.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_PurchaseGSTHSNSummary");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();


                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        HiddenParameters parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var purhsndt = reportdata.Result;
                    tables.Add(purhsndt);
                }


                // This is a second lookup and run of the same B2B report, now with "type" =
                // "Purchase". Its output is a separate entry near the end of the list, apart from
                // the sales B2B entry near the start.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_B2BInvoices_d");
                if (reportinfo.Result != null)
                {
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    HiddenParameters parameters = new HiddenParameters { Key = "type", Value = "Purchase", ExpOp = 1 };
                    parameterlist.Add(parameters);

                    if (!string.IsNullOrEmpty(GSTNo))
                    {
                        parameters = new HiddenParameters { Key = "fromgstno", Value = GSTNo, ExpOp = 1 };
                        parameterlist.Add(parameters);
                    }

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var purchaseb2bdt = reportdata.Result;
                    tables.Add(purchaseb2bdt);
                }

                // The GST series report is the last entry. It is not limited by GST number, even
                // when one is supplied.
                reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_GSTSeries");
                if (reportinfo.Result != null)
                {
                    // The list stays empty, so this report runs only with its ID and the date
                    // range.
                    List<HiddenParameters> parameterlist = new List<HiddenParameters>();

                    var reportreq = new ReportViewer()
                    {
                        ReportId = reportinfo.Result.ReportId,
                        InputParameters = parameterlist,
                        IsJson = false,
                        FromDate = FromDate,
                        ToDate = ToDate,
                        IsStaticReport = true,
                    };
                    var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);

                    var srdt = reportdata.Result;
                    tables.Add(srdt);
                }


                // Returns the collected strings as a success response. Positions in the list
                // depend on which reports were found, so a caller reading by index must expect
                // shifts when a definition is missing.
                return SelectResponse<object>.CreateSuccessResponse("Success", tables, 0);
            }
            catch (Exception)
            {
                // Any exception is swallowed and null is returned instead of a response object.
                // Callers must check for null, because an error response is never returned.
                return null;
            }
        }
        #endregion ExportGSTR1ReturnDetails
    }
}
