/*
 * Checks an uploaded bank statement before a bank reconciliation form is saved, and fills in extra
 * values on the submitted form object. ExecuteAsync reads the ledger, date range, row date format,
 * import mapping and reconciliation id from that object. It looks for an existing reconciliation
 * overlapping the range and locates the CSV file. It then reads the statement's first and last
 * dates and checks each dated row against stored reconciliation details. Any failed check returns
 * a "417" error response; otherwise the same object comes back with the added keys.
 * IsRelativeInsideBase vets the file path before the file helper is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Portability.Infos;
using Unibase.Platform.Portability.Managers;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class BankReconciliationPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Identity members that register this provider with the form action framework; UniqueId
        /// and AppliedApps both point at the same action key.
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.BankReconciliationPreActionProviders";
        public string FormActionName { get { return "Bank Reconciliation Pre Action Providers"; } }
        public string Description { get { return "Ban kReconciliation PreActionProviders"; } }
        public UniqueKey UniqueId => Actions.BankReconcilitionPreAction;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new() { Actions.BankReconcilitionPreAction };

        /// <summary>
        /// Works entirely on the submitted form object: every check that fails returns early with a
        /// "417" error, and only a run that passes all of them reaches the success response at the
        /// end.
        /// </summary>
        public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            // After the file is parsed, this holds the statement's first transaction date, first
            // as "yyyy-MM-dd H:mm:ss" and then cut to "yyyy-MM-dd".
            string typestatus = "";
            // Start of the range the user entered, taken from the "fromdate" key.
            string befromdate = "";
            // After the file is parsed, this holds the statement's last transaction date, in the
            // same two formats as typestatus.
            string reconcileproperty = "";
            // Date pattern for the file's date column, from "ref1"; the value "0" turns off
            // reading the statement dates from the file.
            string rowformat = "";
            string datecolumnname = "";
            string refnocolumnname = "";
            string filepath = "";
            // These ids are parsed to long and then stored back as strings, so later code converts
            // them again with Convert.ToInt64.
            dynamic bankreconcileid = 0;
            dynamic ledgeridlong = 0;
            dynamic portabilityidlong = 0;
            dynamic filepathid = 0;
            // End of the range the user entered, taken from the "todate" key despite the name.
            string FromDate = "";
            string filepath_name = "";
            DataTable datatable = new DataTable();
            dynamic id = providerObject.IdValue;
            dynamic Obj = providerObject.RequestObject;
            dynamic dplist = providerObject.DocParametersList;
            dynamic pkvalue = providerObject.DefaultPKValue;
            // Treats the request object as a key/value map, so keys can be tested and values
            // written back before it is returned.
            IDictionary<string, dynamic> response = Obj;
            SelectRequest objRequest = SelectRequest.FromRequest(request);

            var portabilityManager = DependencyConfig.Resolve<IPortabilityManager>();
            if (response != null)
            {
                // Each key below is read only when present and non-empty; otherwise its default
                // above ("" or 0) stays in place.
                if (response.ContainsKey("ref1") && Convert.ChangeType(response["ref1"].ToString(), Type.GetType("System.String")) != "")
                {
                    rowformat = Convert.ChangeType(response["ref1"].ToString(), typeof(string)).ToString();
                    // In .NET patterns "mm" is minutes and "MM" is month, so a pattern such as
                    // "dd@mm@yyyy" becomes "dd@MM@yyyy"; every "mm" is changed, including one
                    // meant as minutes.
                    rowformat = rowformat.Replace("mm", "MM");
                }
                if (response.ContainsKey("fromdate") && Convert.ChangeType(response["fromdate"].ToString(), Type.GetType("System.String")) != "")
                    befromdate = Convert.ChangeType(response["fromdate"].ToString(), typeof(string)).ToString();
                if (response.ContainsKey("todate") && Convert.ChangeType(response["todate"].ToString(), Type.GetType("System.String")) != "")
                    FromDate = Convert.ChangeType(response["todate"].ToString(), typeof(string)).ToString();
                if (response.ContainsKey("bankreconcileid") && Convert.ChangeType(response["bankreconcileid"].ToString(), Type.GetType("System.String")) != "")
                    bankreconcileid = Convert.ChangeType(response["bankreconcileid"].ToString(), typeof(long)).ToString();
                if (response.ContainsKey("ledgerid") && Convert.ChangeType(response["ledgerid"].ToString(), Type.GetType("System.String")) != "")
                    ledgeridlong = Convert.ChangeType(response["ledgerid"].ToString(), typeof(long)).ToString();
                if (response.ContainsKey("portabilityid") && Convert.ChangeType(response["portabilityid"].ToString(), Type.GetType("System.String")) != "")
                    portabilityidlong = Convert.ChangeType(response["portabilityid"].ToString(), typeof(long)).ToString();
                // App type key used to find the installed reconciliation app, whose stages drive
                // the filter below.
                string typeUrl = "Galmelio_Extension_Transact_BankReconcile_App_BankReconcile";
                var appmanager = DependencyConfig.Resolve<IAppManager>();
                var stagemanager = DependencyConfig.Resolve<IStageManager>();
                long? statusid = 0;
                long? firwtstatusid = 0;
                var installedapp = await appmanager.GetInstalledAppAsync(objRequest, typeUrl);
                // The "Void" stage supplies a status id, which stays 0 when there is no such
                // stage; that id then selects the first stage, whose StageId is kept.
                var voidstage = await stagemanager.GetStageByStageStatusAsync(objRequest, installedapp.Result.InstalledAppId, "Void");
                if (voidstage.Result != null)
                    statusid = voidstage.Result.RefStatusId;
                var firststage = await stagemanager.GetFirstStageAsync(objRequest, installedapp.Result.InstalledAppId, Convert.ToInt32(statusid));
                if (firststage.Result != null)
                    firwtstatusid = firststage.Result.StageId;

                // Builds on the request's own filter. It adds: same ledger; stage other than that
                // first stage (only when one was found); and a stored FromDate between the entered
                // start and end.
                var where = objRequest.Filter();

                where = where & Exp.Eq(BankReconciliation.Property.LedgerId.ToString(), Convert.ToInt64(ledgeridlong));
                if (firwtstatusid != 0)
                    where &= !Exp.Eq(BankReconciliation.Property.StageId.ToString(), Convert.ToInt64(firwtstatusid));
                where &= Exp.Between(BankReconciliation.Property.FromDate.ToString(), Convert.ToDateTime(befromdate), Convert.ToDateTime(FromDate));

                objRequest.Filter(where);

                // Only one matching reconciliation is fetched; the form's own bankreconcileid
                // decides below whether a match is a conflict or the record being edited.
                var result = await GetSingleAsync<BankReconciliation>(objRequest);
                // A match with bankreconcileid 0 means a new import would overlap a stored one, so
                // the request is refused.
                if (result.Result != null && Convert.ToInt64(bankreconcileid) == 0)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement already imported  Between These Date : " + befromdate + " and " + FromDate);
                if (result.Result != null)
                {
                    // When editing, the stored file name and id are carried forward; the file name
                    // stays in use if no new file is given below.
                    filepath_name = result.Result.FilePathName;
                    response["bankreconcileid"] = result.Result.BankReconcileId;
                }

                filepathid = response["filepathid"];
                // filepathid holds a JSON list of file entries; an empty string skips the file
                // checks and goes straight to the success response.
                if (filepathid.ToString() != "")
                {
                    dynamic files = JsonHelper.DeserializeJson<List<Unibase.Core.Helpers.Files.Requests.File>>(filepathid.ToString());
                    IFileHelper fileHelper = DependencyConfig.Resolve<IFileHelper>();
                    // Both branches take the path from the second entry. The first runs when the
                    // first entry's FileId is 0, the second when a nonzero first entry has a
                    // second one after it.
                    if (files[0].FileId == 0)
                    {
                        filepath = files[1].FilePath;
                        // The "~/" prefix is stripped so the path can be checked as relative and
                        // passed to the file helper.
                        filepath = filepath.Replace("~/", "");
                        if (!IsRelativeInsideBase(filepath))
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Invalid file path");
                        var fileResult = await fileHelper.GetBase64Async(filepath);
                        // The name the file helper returns is what the CSV reader uses, not the
                        // path just checked.
                        filepath_name = fileResult.FilePath;
                        response["filepathname"] = filepath_name;
                    }
                    else if (files.Count > 1)
                    {
                        filepath = files[1].FilePath;
                        filepath = filepath.Replace("~/", "");
                        if (!IsRelativeInsideBase(filepath))
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Invalid file path");
                        var fileResult = await fileHelper.GetBase64Async(filepath);
                        filepath_name = fileResult.FilePath;
                        response["filepathname"] = filepath_name;
                    }
                    // The CSV is read from filepath_name, which is either the freshly resolved
                    // file or the one stored on the matching reconciliation.
                    datatable = await ExcelHelper.ConvertCSVtoDataTableAsync(filepath_name);
                    response["filepathname"] = filepath_name;
                    if (datatable.Rows.Count > 0)
                    {
                        // With a pattern other than "0", the first and last dates in the file
                        // become the statement's own date range.
                        if (rowformat != "0")
                        {
                            try
                            {
                                var datecolumn = "";
                                // The import mapping for the chosen portability id names the file
                                // column that holds "transactiondate".
                                var importDetails = await portabilityManager.GetImportColumnsAsync(objRequest, Convert.ToInt64(portabilityidlong));
                                if (importDetails.Result != null)
                                {
                                    List<ImportColumn> ImportColumns = importDetails.Result;
                                    var columns = ImportColumns.Where(s => s.DocPropertyName == "transactiondate").ToList();
                                    datecolumn = columns[0].ColumnName;
                                }
                                // "@" becomes "/", which in a .NET custom pattern means the
                                // current culture's date separator because no provider is passed.
                                // For example "dd@MM@yyyy" becomes "dd/MM/yyyy" and parses
                                // "05/03/2021"-style cells.
                                var importcolumndate = rowformat.Replace("@", "/");
                                DateTime firstdate = DateTime.ParseExact(datatable.Rows[0][datecolumn].ToString(), importcolumndate, null);
                                typestatus = firstdate.ToString("yyyy-MM-dd H:mm:ss");
                                response["statementfromdate"] = typestatus;

                                // The last row with a date gives the statement end date. It is read
                                // from the same mapped "transactiondate" column.
                                DataRow secons = datatable.Rows.Cast<DataRow>().Last(r => !string.IsNullOrEmpty(r[datecolumn].ToString()));
                                // Blank date cells are skipped, so trailing total or footer rows
                                // without a date do not set the end date.
                                DateTime ts = DateTime.ParseExact(secons[datecolumn].ToString(), importcolumndate, null);
                                reconcileproperty = ts.ToString("yyyy-MM-dd H:mm:ss");
                                response["statementtodate"] = reconcileproperty;
                            }
                            catch (Exception ex)
                            {
                                // Any failure while parsing — missing mapping, wrong pattern or
                                // unreadable cell — ends here, and the message echoes the file's
                                // first cell.
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Please Select Correct Date Format  : " + datatable.Rows[0][0].ToString());
                            }
                        }
                        // All four dates are cut to whole days so the comparisons below ignore
                        // times.
                        befromdate = System.Convert.ToDateTime(befromdate).ToString("yyyy-MM-dd");
                        FromDate = System.Convert.ToDateTime(FromDate).ToString("yyyy-MM-dd");
                        typestatus = System.Convert.ToDateTime(typestatus).ToString("yyyy-MM-dd");
                        reconcileproperty = System.Convert.ToDateTime(reconcileproperty).ToString("yyyy-MM-dd");
                        // The statement must fall inside the entered range; no check runs when the
                        // entered start is after the end.
                        if (System.Convert.ToDateTime(befromdate) <= System.Convert.ToDateTime(FromDate))
                        {
                            // If the statement starts on or before the entered start, it passes
                            // only if it starts exactly on that day and ends by the entered end.
                            // With a range of day 1 to day 30, a statement of day 1 to day 20
                            // passes; one of day 1 to day 35 fails the second test.
                            if (System.Convert.ToDateTime(befromdate) >= System.Convert.ToDateTime(typestatus))
                            {
                                // A statement that ends on or before the entered start is refused
                                // unless the entered end is no later than the statement's end.
                                if (System.Convert.ToDateTime(befromdate) >= System.Convert.ToDateTime(reconcileproperty) && System.Convert.ToDateTime(reconcileproperty) < System.Convert.ToDateTime(FromDate))
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement dates not between these dates : " + System.Convert.ToDateTime(befromdate).ToString("dd-MM-yyyy") + " and " + System.Convert.ToDateTime(FromDate).ToString("dd-MM-yyyy"));
                                if (System.Convert.ToDateTime(FromDate) < System.Convert.ToDateTime(reconcileproperty))
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement dates not between these dates : " + System.Convert.ToDateTime(befromdate).ToString("dd-MM-yyyy") + " and " + System.Convert.ToDateTime(FromDate).ToString("dd-MM-yyyy"));
                                if (System.Convert.ToDateTime(typestatus) < System.Convert.ToDateTime(befromdate))
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement dates not between these dates : " + System.Convert.ToDateTime(befromdate).ToString("dd-MM-yyyy") + " and " + System.Convert.ToDateTime(FromDate).ToString("dd-MM-yyyy"));
                            }
                            else
                            {
                                // If the statement starts after the entered start, it must start
                                // and end no later than the entered end. With a range of day 1 to
                                // day 30, a statement of day 5 to day 31 fails on the second test.
                                if (System.Convert.ToDateTime(typestatus) > System.Convert.ToDateTime(FromDate))
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement dates not between these dates : " + System.Convert.ToDateTime(befromdate).ToString("dd-MM-yyyy") + " and " + System.Convert.ToDateTime(FromDate).ToString("dd-MM-yyyy"));
                                if (System.Convert.ToDateTime(FromDate) < System.Convert.ToDateTime(reconcileproperty))
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Statement dates not between these dates : " + System.Convert.ToDateTime(befromdate).ToString("dd-MM-yyyy") + " and " + System.Convert.ToDateTime(FromDate).ToString("dd-MM-yyyy"));
                            }
                        }

                        // The mapping is fetched again because the per-row check needs five mapped
                        // columns, not only the date column.
                        var importColumnsResult = await portabilityManager.GetImportColumnsAsync(objRequest, Convert.ToInt64(portabilityidlong));
                        datecolumnname = "";
                        string creditcolumnname = "";
                        string debitcolumnname = "";
                        string narrationcolumnname = "";
                        refnocolumnname = "";
                        // Each DocPropertyName is expected to be mapped exactly once; the first
                        // match is used for each.
                        if (importColumnsResult.Result != null)
                        {
                            List<ImportColumn> ImportColumns = importColumnsResult.Result;
                            var columns = ImportColumns.Where(s => s.DocPropertyName == "transactiondate").ToList();
                            datecolumnname = columns[0].ColumnName;

                            var columnscredit = ImportColumns.Where(s => s.DocPropertyName == "credit").ToList();
                            creditcolumnname = columnscredit[0].ColumnName;

                            var columnsdebit = ImportColumns.Where(s => s.DocPropertyName == "debit").ToList();
                            debitcolumnname = columnsdebit[0].ColumnName;

                            var columnsnarration = ImportColumns.Where(s => s.DocPropertyName == "narration").ToList();
                            narrationcolumnname = columnsnarration[0].ColumnName;

                            var columnsrefno = ImportColumns.Where(s => s.DocPropertyName == "refno").ToList();
                            refnocolumnname = columnsrefno[0].ColumnName;
                        }
                        foreach (DataRow dr in datatable.Rows)
                        {
                            // Rows with an empty date cell are skipped, as in the end-date lookup
                            // above.
                            if (!string.IsNullOrEmpty(dr[datecolumnname].ToString()))
                            {
                                decimal credit = 0;
                                decimal debit = 0;
                                // Each row's date is parsed with the same "@"-to-"/" pattern;
                                // blank credit or debit cells count as 0.
                                DateTime transactiondate = Convert.ToDateTime(DateTime.ParseExact(dr[datecolumnname].ToString(), rowformat.Replace("@", "/"), null));
                                if (!string.IsNullOrEmpty(dr[creditcolumnname].ToString()))
                                    credit = Convert.ToDecimal(dr[creditcolumnname]);
                                if (!string.IsNullOrEmpty(dr[debitcolumnname].ToString()))
                                    debit = Convert.ToDecimal(dr[debitcolumnname]);
                                string narration = dr[narrationcolumnname].ToString();
                                string refno = dr[refnocolumnname].ToString();

                                List<Parameter> ltParams = new List<Parameter>();
                                // Looks for a stored detail row equal to this file row on
                                // narration, date, reference, debit and credit; the Where clauses
                                // do not restrict by reconciliation, so a match in any
                                // reconciliation counts.
                                var sql = new Select().AllColumns().From("galmeliotransact_reconciliationdetails").Where("narration", narration)
                                            .Where("transactiondate", transactiondate).Where("refno", refno)
                                            .Where("debit", debit).Where("credit", credit);
                                ltParams.Add(new Parameter("@bankreconcileid", Convert.ToInt64(bankreconcileid)));
                                ltParams.Add(new Parameter("@narration", narration));
                                ltParams.Add(new Parameter("@transactiondate", transactiondate));
                                ltParams.Add(new Parameter("@refno", refno));
                                ltParams.Add(new Parameter("@debit", debit));
                                ltParams.Add(new Parameter("@credit", credit));
                                // A row already stored unchanged needs no further check; only rows
                                // without an exact match go on to the amount comparison.
                                var datatable1 = await GetDataTableAsync(objRequest, sql, ltParams);
                                if (datatable1 != null)
                                {
                                    if (datatable1.Rows.Count == 0)
                                    {
                                        List<Parameter> ltParams1 = new List<Parameter>();
                                        // Finds stored details on the same ledger with the same
                                        // narration, reference and date, ignoring amounts, to see
                                        // whether this row existed before with other figures.
                                        var sqldetails = new Select().Columns("galmeliotransact_reconciliationdetails.narration", "galmeliotransact_reconciliationdetails.credit"
                                            , "galmeliotransact_reconciliationdetails.debit", "galmeliotransact_reconciliationdetails.ledgerid")
                                                .From("galmeliotransact_reconciliation").InnerJoin("galmeliotransact_reconciliationdetails",
                                                                        Exp.EqColumns("galmeliotransact_reconciliation.bankreconcileid", "galmeliotransact_reconciliationdetails.bankreconcileid"))
                                                                        .Where("galmeliotransact_reconciliationdetails.narration", narration)
                                                                        .Where("galmeliotransact_reconciliation.ledgerid", Convert.ToInt64(ledgeridlong))
                                                                                            .Where("galmeliotransact_reconciliationdetails.refno", refno)
                                                                                            .Where("galmeliotransact_reconciliationdetails.transactiondate", transactiondate);
                                        // Parameter names here carry the table-qualified column
                                        // names used in the Where clauses above.
                                        ltParams1.Add(new Parameter("@galmeliotransact_reconciliationdetails.narration", narration));
                                        ltParams1.Add(new Parameter("@galmeliotransact_reconciliation.ledgerid", Convert.ToInt64(ledgeridlong)));
                                        ltParams1.Add(new Parameter("@galmeliotransact_reconciliationdetails.refno", refno));
                                        ltParams1.Add(new Parameter("@galmeliotransact_reconciliationdetails.transactiondate", transactiondate));
                                        var result1 = await GetDataTableAsync(objRequest, sqldetails, ltParams1);
                                        if (result1 != null)
                                        {
                                            if (result1.Rows.Count > 0)
                                            {
                                                for (int i = 0; i < result1.Rows.Count; i++)
                                                {
                                                    decimal currentamount = 0;
                                                    // Amounts are compared as credit plus debit, so
                                                    // swapping a value between credit and debit does not
                                                    // count as a change. For example stored 100/0
                                                    // against file 0/100 gives 100 on both sides and
                                                    // passes.
                                                    currentamount = Convert.ToDecimal(result1.Rows[i]["credit"].ToString()) + Convert.ToDecimal(result1.Rows[i]["debit"].ToString());
                                                    // A stored credit of 100 with debit 0 against a file
                                                    // credit of 120 gives 100 versus 120, and the whole
                                                    // import is refused.
                                                    if ((currentamount != credit + debit))
                                                    {
                                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " Please Do not Modified Bank Statement : " + befromdate + " and " + FromDate);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only reached after every check passes; the response carries the added
            // statementfromdate, statementtodate, filepathname and bankreconcileid values.
            FormActionResponse res = new FormActionResponse();
            // The cast yields null if the request object is not an ExpandoObject.
            res.Obj = response as ExpandoObject;
            res.PkValue = pkvalue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }

        private static bool IsRelativeInsideBase(string path)
        {
            // Rooted paths such as "/data/x.csv" or "C:\x.csv" are refused, as is null.
            if (path == null || System.IO.Path.IsPathRooted(path))
                return false;
            // Both separators are split so that "..\" and "../" segments are caught;
            // "uploads/a.csv" passes while "uploads/../a.csv" and "uploads/ .. /a.csv" are
            // refused.
            return !path.Split('/', '\\').Any(segment => segment.Trim() == "..");
        }
    }
}
