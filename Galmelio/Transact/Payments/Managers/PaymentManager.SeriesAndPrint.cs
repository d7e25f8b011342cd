/*
 * Serves payment lookups and printing: a bank autocomplete list, per-contact clearance and advance
 * totals, the default numbering series for a payment or receipt, the journal type for a payment
 * mode and type, and the printable HTML of one payment. Queries are built with the Select and Exp
 * builders and run either through the base manager's data-table helper or as a scalar sum on the
 * db context. The print path loads the payment's header row, resolves and URL-decodes a template,
 * and fills its tokens from that row. It then expands one marked item row per allocation row and
 * repeats the whole page once per copy item. The print method turns failures into error responses
 * instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Request = Galmelio.Transact.Payments.Requests.Payment;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.CRM.Leads.Managers;

namespace Galmelio.Transact.Payments.Managers
{
    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        [SelectMethod(
   ApiName = "get bank_payment autocomplete",
   AppName = "transact",
   Description = "get banks autocomplete",
   UniqueName = "galmelio_transact_payments_getpaymentbanksautocomplete",
   MethodName = "paymentbanksautcomplete",
   PackageName = "galmelio",
   ModuleName = "payments",
   ParamName1 = "term",
   ParamName2 = "authtoken")]

        public async Task<SelectResponse<List<Option>>> GetBanksAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            // The default query lists only banks with statusid 1, and it is used as is when no
            // usable search term arrives.
            Select select = new Select()
                .Columns("bankid")
                .Columns("bankname")
                .From("galmeliotransact_banks")
                .Where(Exp.Eq("statusid", 1));
            var bankParams = new List<Parameter>();
            // A literal "undefined" is treated like an empty term, so every active bank is listed.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                // Spaces are removed before matching, so the term "state bank" searches for
                // "statebank" and never matches a name that keeps its space.
                string expTerm = term.Replace(" ", "");
                // The query is rebuilt rather than extended, so the status condition has to be
                // repeated inside the And.
                var exp = Exp.And(Exp.Eq("statusid", 1), Exp.Like("bankname", expTerm));
                select = new Select()
                 .Columns("bankid")
                 .Columns("bankname")
                 .From("galmeliotransact_banks")
                 .Where(exp);

                // The term is wrapped in wildcards for a contains match: "statebank" becomes the
                // parameter "%statebank%".
                bankParams .Add (new Parameter("@bankname", "%" + expTerm + "%"));
            }
            // The status parameter is added whether or not a term was given, so both query shapes
            // get a value for @statusid.
            bankParams.Add(new Parameter("@statusid", 1));

            var dt = await base.GetDataTableAsync(request, select,bankParams);
            var tabledata = JsonHelper.ToJson(dt);
            string json = JsonSerializer.Serialize(tabledata);
            var options = new List<Option>();
            var model = new List<AutoCompletePropertyAsync>();


            // Columns are read by position, so the query must keep bankid first and bankname
            // second. The unboxing cast to long requires the id column to come back as a 64-bit
            // integer, or it throws.
            foreach (DataRow dr in dt.Rows)
            {
                AutoCompletePropertyAsync autocompletes = new AutoCompletePropertyAsync
                {
                    AutoCompleteIdColumn = (long)dr[0],
                    AutoCompleteTextColumn = (dr[1]).ToString()
                };

                model.Add(autocompletes);

            }
            // Each option uses the bank name both as label and value, and the id as a string in
            // the third slot.
            if (dt.Rows.Count > 0)
                options = model.Select(row => new Option(
                  row.AutoCompleteTextColumn,
                  row.AutoCompleteTextColumn,
                  row.AutoCompleteIdColumn.ToString()))
                  .ToList();
            else
            {
                // An empty result still returns one placeholder option with empty value and id, so
                // the caller never gets an empty list.
                options.Add(new Option("No item found", "", ""));
            }

            var AutoCompleteOption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return AutoCompleteOption;

        }
        /// <summary>
        /// Sums journal totals for one contact's payments whose status is 1, 2, 3 or 6. The payment
        /// id is joined to the journal id, so each payment contributes its own journal's
        /// TotalAmount.
        /// </summary>
        public async Task<decimal> GetClearanceAmountAsync(SelectRequest request,long ContactId)
        {
            int[] PaymentStatusIds = {1,2,3,6};
            Exp filter = Exp.In(Payment.Property.PaymentStatusId.ToString(), PaymentStatusIds);
            filter &= Exp.Eq("p.contactid", ContactId);
            // Inner joins to the journal, stage and stage status drop any payment that has no
            // matching row in one of those tables. A null TotalAmount counts as 0.00 through
            // COALESCE.
            var select = new Select()
               .From("GalmelioTransact_Payments p")
               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "p.paymentid"))
               .InnerJoin("unibase_stages s", Exp.EqColumns("p.stageid", "s.stageid"))
               .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
               .Where(filter).SelectSum("COALESCE(j.TotalAmount::numeric(18,2), 0.00)", "ClearanceAmount");

            var sql = select.ToString();
            // The SQL text and its parameters both come from the same Select, so the parameter
            // names in the text match the list that is passed.
            var ClearanceAmount =  await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql, InstructionType.Sql, select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

            return ClearanceAmount;
        }
        
        /// <summary>
        /// Sums the unadjusted part of allocations for one contact's payments with status 4 and
        /// allocation type 3.
        /// </summary>
        public async Task<decimal> GetAdvanceAmountAsync(SelectRequest request, long ContactId)
        {
            Exp filter = Exp.Eq("p.contactid", ContactId);
            filter &= Exp.Eq(Payment.Property.PaymentStatusId.ToString(), 4);
            filter &= Exp.Eq(JournalAlloc.Property.AllocTypeId.ToString(), 3);
            // Each allocation adds (Credit + Debit) minus AdjustedAmount. For example, credit 500,
            // debit 0 and adjusted 200 adds 300. A null result for a row counts as 0.00.
            var select = new Select()
               .From("GalmelioTransact_Payments p")
               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "p.paymentid"))
               .InnerJoin("galmeliotransact_journalallocs ja", Exp.EqColumns("ja.journalid", "j.journalid"))
               .InnerJoin("unibase_stages s", Exp.EqColumns("p.stageid", "s.stageid"))
               .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
               .Where(filter).SelectSum("COALESCE(((ja.Credit+ja.Debit) -ja.AdjustedAmount)::numeric(18,2), 0.00)", "AdvanceAmount");

            var sql = select.ToString();
            var AdvanceAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql, InstructionType.Sql, select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

            return AdvanceAmount;
        }
        /// <summary>
        /// Returns a JSON string with seriesid and seriesname for the default series, or an empty
        /// string when the app is not installed or no active series matches.
        /// </summary>
        public async Task<SelectResponse> GetDefaultPaymentSeriesAsync(SelectRequest sRequest, int paymentTypeId, int paymentModeId)
        {
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
            var appUniqueKey = "";
            var seriesName = "";

            // Payment types equal to PaymentType.Payment use the payments app key, and every other
            // type uses the receipts app key. Both branches then resolve the series name the same
            // way.
            if (paymentTypeId == (int)PaymentType.Payment)
            {
                appUniqueKey = "Galmelio_Extension_Transact_Payments_App_Payments";
                // Resolution takes two steps. The first settings lookup, by mode and type, yields
                // a journal type and branch. These are fed into a second lookup that yields the
                // series name.
                var seriesSettingInfo = await paymentManager.GetSeriesSettingAsync(sRequest, paymentModeId, paymentTypeId);
                // When the first lookup finds nothing, seriesName keeps its initial value and the
                // series search below runs with it.
                if (seriesSettingInfo.Result != null)
                {
                    var journalTypeId = seriesSettingInfo.Result.JournalTypeId;
                    var branchId = seriesSettingInfo.Result.BranchId;
                    var seriesSettingBranchInfo = await paymentManager.GetSeriesSettingAsync(sRequest, journalTypeId, branchId);

                    seriesName = seriesSettingBranchInfo.Result.SeriesName;
                }
            }
            else
            {
                appUniqueKey = "Galmelio_Extension_Transact_Receipts_App_Receipts";
                var seriesSettingInfo = await paymentManager.GetSeriesSettingAsync(sRequest, paymentModeId, paymentTypeId);
                if (seriesSettingInfo.Result != null)
                {
                    var journalTypeId = seriesSettingInfo.Result.JournalTypeId;
                    var branchId = seriesSettingInfo.Result.BranchId;
                    var seriesSettingBranchInfo = await paymentManager.GetSeriesSettingAsync(sRequest, journalTypeId, branchId);

                    seriesName = seriesSettingBranchInfo.Result.SeriesName;
                }
            }

            var pItem = "";
            var appInstalledAppInfo = await appManager.GetInstalledAppAsync(sRequest, appUniqueKey);
            if (appInstalledAppInfo.Result != null)
            {
                var exp = Exp.Eq(Series.Property.IsActive.ToString(),1);
                // The active-series filter is set on the caller's request object, so it is still
                // in place if the same request is used afterwards.
                sRequest.Filter(exp);
                var seriesInfo = await seriesManager.GetSeriesAsync(sRequest, appInstalledAppInfo.Result.AppKeyId, seriesName);
                if (seriesInfo.Result != null)
                {
                    // An anonymous object keeps the JSON keys lowercase: seriesid and seriesname.
                    var pObj = new { seriesid = seriesInfo.Result.SeriesId, seriesname = seriesInfo.Result.SeriesName };
                    pItem = JsonSerializer.Serialize(pObj);
                }
            }

            var response = new SelectResponse
            {
                Result = pItem.ToString()
            };
            return response;
        }
        public async Task<SelectResponse<JournalType>> GetJournalTypeAsync(SelectRequest srequest, int PaymentModeId, int PaymentTypeId)
        {
            // Delegates to voucherManager with the same mode and type and returns its response
            // unchanged.
            var journalTypeInfo = await voucherManager.GetPaymentModeJournalTypeAsync(srequest, PaymentModeId, PaymentTypeId);
            return journalTypeInfo;
        }

        [SelectMethod(
            ApiName = "getpaymenthtml",
            AppName = "transact",
            Description = "getpaymenthtml",
            UniqueName = "galmelio_transact_payments_getpaymenthtml",
            PackageName = "galmelio",
            MethodName = "getpaymenthtml",
            ModuleName = "payments",
            ParamName1 = "paymentid",
            ParamName2 = "templateid"
        )]
        public async Task<SelectResponse<PrintTemplate>> GetPaymentHtmlAsync(SelectRequest srequest, long paymentId, long templateId)
        {
            // Every exception inside the method is caught below and returned as an error response
            // with the exception message.
            try
            {
                SelectResponse<PrintTemplate> result = new SelectResponse<PrintTemplate>();
                PrintTemplate printTemplate = new PrintTemplate();
                var templateManager = DependencyConfig.Resolve<ITemplateManager>();
                var invManager = DependencyConfig.Resolve<IInvoiceManager>();
                var _dbContext = DependencyConfig.Resolve<IDbContext>();

                var helper = new TemplateHelper(_dbContext);

                var param = new List<Parameter>();
                param.Add(new Parameter("@paymentid", paymentId));

                var paymentInfo = new PaymentPrint();
                // Loads the single header row for the payment. Its columns feed the header tokens
                // and the PaymentTypeId, PaymentModeId, BankRefNo, PaymentNo, TemplateId and
                // ItemAmountInWords reads below.
                var paymentSelect = paymentInfo.GetQuery(srequest)
               .Where("paymentid", paymentId);

                var dt = await GetDataTableAsync(srequest, paymentSelect, param);

                if (dt.Rows.Count == 0)
                    return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Payment Not Found");

                // The type id is cast to PaymentType only so that its name can appear in the
                // missing-template message.
                int ptypeid = Convert.ToInt32(dt.Rows[0]["paymenttypeid"]);
                PaymentType paymentTypeName = (PaymentType)ptypeid;
                int pmodeid = Convert.ToInt32(dt.Rows[0]["PaymentModeId"]);
                var bankRefNo = Convert.ToString(dt.Rows[0]["BankRefNo"]);
                var paymentNumber = dt.Rows[0]["PaymentNo"].ToString();

                // A templateId of 0 from the caller means the template is taken from the payment's
                // own TemplateId column.
                if (templateId == 0)
                {
                    templateId = Convert.ToInt64(dt.Rows[0]["TemplateId"]);
                }
                // If the payment row also holds 0, no template can be loaded, and the error names
                // the payment type.
                if (templateId == 0)
                    return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Please Assign Template for  " + paymentTypeName.ToString());


                // Null is passed to Filter before the template lookup, so a filter set earlier on
                // this request does not restrict the template query.
                srequest.Filter(null);
                var templateInfo1 = await templateManager.GetTemplateAsync(srequest, templateId);
                var templateInfo = templateInfo1.Result;

                if (templateInfo == null)
                    return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");

                var DefaultTokens = new Dictionary<string, string>();


                string cdate = "";

                // For payment mode 1 the {{bankrefdate}} token is replaced with cdate in the raw
                // stored text, before URL decoding and before token filling can resolve it.
                if (pmodeid == 1)
                {
                    templateInfo.TemplateText = templateInfo.TemplateText.Replace("{{bankrefdate}}", cdate.ToString());
                }

                // Stored template text is URL-encoded, so it is decoded before any token search or
                // replacement.
                var templateText = HttpUtility.UrlDecode(templateInfo.TemplateText);

                // Fills the template's tokens from the header row. The item-row markup is located
                // in this filled result afterwards.
                var template = helper.GetTemplatedText(srequest, templateText, DefaultTokens, dt.Rows[0]);

                decimal grandTotal = 0;

                if (!string.IsNullOrEmpty(template))
                {
                    // Item expansion runs only when the template contains a table row whose id
                    // attribute is exactly "item-row", written with double quotes.
                    int trStartIndex = template.IndexOf("<tr id=\"item-row\"");

                    if (trStartIndex != -1)
                    {
                        string itemRowTemplatetext = template.Substring(template.IndexOf("<tr id=\"item-row\""));

                        if (!string.IsNullOrEmpty(itemRowTemplatetext))
                        {
                            int trEndIndex = itemRowTemplatetext.IndexOf("</tr>");

                            // The row template runs from the opening tag through the first closing
                            // tag. The 5 added to the index covers the length of "</tr>": if
                            // "</tr>" starts at index 120, characters 0 to 124 are kept.
                            itemRowTemplatetext = itemRowTemplatetext.Substring(0, trEndIndex + 5);

                            var payementItemsInfo = new PaymentItem();
                            var paymentItemsSelect = payementItemsInfo.GetQuery()
                           .Where("paymentid", paymentId);

                            var itemDt = await GetDataTableAsync(srequest, paymentItemsSelect, param);

                            // These accumulators are declared outside the loop. A row whose column
                            // is empty keeps the previous row's value, for example AllocTypeId or
                            // Credit.
                            decimal discount = 0;
                            decimal totamt = 0;
                            string itemsText = "";
                            decimal RefDebit = 0;
                            decimal RefAdjustment = 0;
                            string RefJournalNo = "";
                            string Tenant="";
                            decimal Credit = 0;
                            int AllocTypeId = 0;
                            decimal grandDiscount = 0;
                            string EmailAddress = "";
                            string PhoneNumber="";
                            string spocPhone = "";
                            string customerGstNo = "";
                            string itemAmountInWords = "";

                            // With no item rows, the class token "itemTableClass" becomes "hide".
                            // The item-row markup stays in the template and is not replaced.
                            if (itemDt.Rows.Count == 0)
                            {
                                template = template.Replace("itemTableClass", "hide");
                            }
                            else
                            {
                                int sno = 0;

                                foreach (System.Data.DataRow row in itemDt.Rows)
                                {
                                    // The reference date prints as "MMM dd, yyyy", such as "Mar
                                    // 05, 2024". DateTime.MinValue and 1901-01-01 both print as
                                    // "NA".
                                    var date = Convert.ToDateTime(row["RefJournalDate"].ToString());
                                    string refJournalDate = date.ToString("MMM dd, yyyy");
                                    DateTime minDateTime = new DateTime(1901, 1, 1);
                                    if (date == DateTime.MinValue || date == minDateTime)
                                    {
                                        refJournalDate = "NA";
                                    }
                                    if (!string.IsNullOrEmpty(row["SpocPhone"].ToString())) spocPhone = Convert.ToString(row["SpocPhone"].ToString());
                                    // The amount in words is read from the payment header row, not
                                    // from the item row, so it is the same on every iteration.
                                    itemAmountInWords = dt.Rows[0]["ItemAmountInWords"].ToString() ;
                                    if (!string.IsNullOrEmpty(row["AllocTypeId"].ToString())) AllocTypeId = int.Parse(row["AllocTypeId"].ToString());
                                    // Only allocation rows of type 2 are rendered and totalled.
                                    // Rows of any other type add nothing to the output.
                                    if (AllocTypeId == 2)
                                    {
                                        string journaltype = Convert.ToString(row["JournalAllocTypeName"].ToString());

                                        discount = !string.IsNullOrEmpty(row["DiscountAmount"].ToString()) ? decimal.Parse(row["DiscountAmount"].ToString()) : 0;
                                        if (!string.IsNullOrEmpty(row["DiscountAmount"].ToString())) grandDiscount += decimal.Parse(row["DiscountAmount"].ToString());
                                        // The grand total adds the discount back to each row's
                                        // total: discount 10 with total 90 adds 100 to grandTotal.
                                        if (!string.IsNullOrEmpty(row["TotalAmount"].ToString())) grandTotal += discount + decimal.Parse(row["TotalAmount"].ToString());
                                        if (!string.IsNullOrEmpty(row["TotalAmount"].ToString())) totamt = decimal.Parse(row["TotalAmount"].ToString());
                                        if (!string.IsNullOrEmpty(row["RefJournalNo"].ToString())) RefJournalNo = Convert.ToString(row["RefJournalNo"].ToString());
                                        if (!string.IsNullOrEmpty(row["Credit"].ToString())) Credit = decimal.Parse(row["Credit"].ToString());
                                        if (!string.IsNullOrEmpty(row["EmailAddress"].ToString())) EmailAddress = Convert.ToString(row["EmailAddress"].ToString());
                                        if (!string.IsNullOrEmpty(row["PhoneNumber"].ToString())) PhoneNumber = Convert.ToString(row["PhoneNumber"].ToString());
                                        if (!string.IsNullOrEmpty(row["RefClearanceAmount"].ToString()))
                                        {
                                            var RefClearance = decimal.Parse(row["RefClearanceAmount"].ToString());
                                        }
                                        if (!string.IsNullOrEmpty(row["RefDebit"].ToString())) RefDebit = decimal.Parse(row["RefDebit"].ToString());
                                        if (!string.IsNullOrEmpty(row["RefAdjustmentAmount"].ToString())) RefAdjustment = decimal.Parse(row["RefAdjustmentAmount"].ToString());


                                        // The payment date and number are read from the first item
                                        // row; the reference values come from the current row.
                                        var paymentdate = Convert.ToString(itemDt.Rows[0]["PaymentDate"].ToString());

                                        var RefJournal = Convert.ToString(row["RefJournalNo"].ToString());
                                        var reftype = Convert.ToString(row["RefNo"].ToString());

                                        var RefJournalId = Convert.ToInt64(row["RefJournalId"].ToString());

                                        var paymentno = Convert.ToString(itemDt.Rows[0]["PaymentNo"].ToString());
                                        var paymentItems = new Invoice();
                                        // The invoice is fetched only for a non-zero reference
                                        // journal id. Otherwise paymentItems stays a new, non-null
                                        // Invoice, so only a null result from GetInvoiceAsync
                                        // makes it null.
                                        if (RefJournalId != 0)
                                        {
                                            var paymentItems1 = await invManager.GetInvoiceAsync(srequest, RefJournalId);
                                            paymentItems = paymentItems1.Result;
                                        }

                                        // The pending amount is clamped at zero: RefDebit 500,
                                        // discount 10 and adjustment 100 give 390, while a
                                        // negative difference gives 0.
                                        decimal pendingamt = RefDebit - discount - RefAdjustment > 0 ? RefDebit - discount - RefAdjustment : 0;

                                        // Paid total is the row total plus its discount, the same
                                        // figure added to grandTotal for this row.
                                        decimal paidtotal = totamt + discount;
                                        sno = sno + 1;


                                        // Serial numbers count rendered rows only, so skipped
                                        // allocation types leave no gaps.
                                        string tempItemTemplatetext = itemRowTemplatetext.Replace("{{sno}}", sno.ToString());
                                        
                                        tempItemTemplatetext = tempItemTemplatetext.Replace("{{refjournaldate}}", refJournalDate);

                                        // The row template is filled from the item row's own
                                        // columns before the computed amount tokens below are
                                        // substituted.
                                        string message = await helper.GetTemplatedTextAsync(srequest, tempItemTemplatetext, DefaultTokens, row);

                                        itemsText += message;

                                        // These replacements run over the whole accumulated text.
                                        // Earlier rows have already had their tokens replaced, so
                                        // only the newly appended row still carries them.
                                        itemsText = itemsText.Replace("{{paidtotal}}", paidtotal.ToString());
                                        itemsText = itemsText.Replace("{{pendingamount}}", pendingamt.ToString());
                                        itemsText = itemsText.Replace("{{paid}}", Credit.ToString());
                                        itemsText = itemsText.Replace("{{discount}}", discount.ToString());
                                        if (refJournalDate == "" && reftype == "")
                                        {
                                            string paymenttype = reftype + "(advance)";
                                            itemsText = itemsText.Replace("{{invoicedate}}", paymentdate.ToString());
                                            itemsText = itemsText.Replace("{{refjournal}}", paymenttype.ToString());
                                        }
                                        else if (paymentItems != null && journaltype == "Adjust" && pendingamt == 0)
                                        {
                                            string paymenttype = RefJournalNo + "(adjustment )";
                                            itemsText = itemsText.Replace("{{invoicedate}}", refJournalDate.ToString());
                                            itemsText = itemsText.Replace("{{refjournal}}", paymenttype.ToString());
                                        }
                                        else if (paymentItems == null || ((journaltype == "Advance" ) && pendingamt == 0))
                                        {
                                            string paymenttype = paymentno + "(advance )";
                                            itemsText = itemsText.Replace("{{invoicedate}}", paymentdate.ToString());
                                            itemsText = itemsText.Replace("{{refjournal}}", paymenttype.ToString());
                                        }
                                        else
                                        {
                                            itemsText = itemsText.Replace("{{invoicedate}}", refJournalDate.ToString());
                                            itemsText = itemsText.Replace("{{refjournal}}", RefJournal.ToString());
                                        }

                                    }
                                }

                                // Grand totals are written with two decimals, so 100 prints as
                                // "100.00".
                                template = template.Replace("{{granditemtotal}}", grandTotal.ToString("0.00"));
                                template = template.Replace("{{granddiscount}}", grandDiscount.ToString("0.00"));
                                if (template.Contains("{{itemamountinwords}}"))
                                {
                                    template = template.Replace("{{itemamountinwords}}", itemAmountInWords);
                                }
                                // The accumulated rows take the place of the single item-row
                                // template. Replace swaps every occurrence of that exact markup in
                                // the page.
                                template = template.Replace(itemRowTemplatetext, itemsText);
                                // Any {{discount}} left outside the item rows gets the discount of
                                // the last processed type-2 row.
                                if (template.Contains("{{discount}}"))
                                {
                                    template = template.Replace("{{discount}}", discount.ToString());
                                }
                                if (template.Contains("{{spocphone}}"))
                                {
                                    template = template.Replace("{{spocphone}}",spocPhone);
                                }
                            }
                        }
                    }

                    // Copy items decide how many times the page is repeated, with each copy's name
                    // filled into {{CopyTitle}}.
                    var cpList1 = await templateManager.GetCopyItemsAsync(srequest, templateId);

                    var cpList = cpList1.Result;


                    string multiTemplateText = "";
                    string tempTemplateText = "";
                    if (cpList != null)
                    {
                        if (cpList.Count > 0)
                        {
                            int cpcount = cpList.Count;
                            int curr_count = 0;

                            foreach (CopyItem cp in cpList)
                            {
                                curr_count = curr_count + 1;

                                tempTemplateText = template;

                                multiTemplateText += tempTemplateText.Replace("{{CopyTitle}}", cp.CopyItemName);

                                // Page breaks go only between copies, so three copies give two
                                // breaks and none after the last.
                                if (curr_count != cpcount)
                                    multiTemplateText += "<p class='pagebreak'></p>";
                            }
                        }


                        else
                        {
                            // An empty copy list yields the page once, with {{CopyTitle}} left as
                            // it is.
                            multiTemplateText = template;
                        }
                    }
                    else
                    {
                        // A null copy list is reported with the same message as a missing
                        // template.
                        return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
                    }
                    printTemplate.PrintHTML = multiTemplateText;

                    // The payment number from the header row becomes the print file name.
                    printTemplate.FileName = paymentNumber;
                    printTemplate.PkId = paymentId;


                    result.Result = printTemplate;
                    return result;
                }

                // Reached when the filled template text is empty or null.
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
            }
            catch (Exception ex)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", ex.Message);
            }

        }

    }
}
