/*
 * Saves an opening-balance journal and its entries inside one request transaction, deletes product
 * landing cost rows for a voucher, and renders voucher print templates. The save path numbers a
 * new journal from its series and loads or creates the journal header. It then totals the entries
 * to choose the header's ledgers, stores the header, stores each entry, and stores the header
 * again with the final total. For printing, ProcessTemplateAsync fills tokens from the first data
 * row, has BuildTableText make one HTML row per data row, and passes both to
 * ReplaceTemplatePlaceholders. GetMultiTemplateTextAsync repeats a finished template once per copy
 * item.
 */
namespace Galmelio.Transact.Accounting.Managers
{
    using Galmelio.CRM.Entities;
    using Galmelio.CRM.Requests;
    using Galmelio.Transact.Accounting.Entities;
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Accounting.Requests;
    using Unibase.Data;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Helpers;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Series.Managers;
    using Unibase.Platform.Series.Requests;
    using Unibase.Platform.Templates.Helpers;
    using Unibase.Platform.Templates.Managers;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Galmelio.Transact.Taxes.Managers;
    using System.Net.Http;
    using Unibase.Platform.Common.Infos;
    using System.Xml.Serialization;
    using Unibase.Platform.DataSources.Attributes;
    using Journal = Galmelio.Transact.Accounting.Infos.Journal;
    using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

    internal partial class VoucherManager : BaseManager, IVoucherManager
    {
        /// <summary>
        /// The whole save runs in the transaction opened on the request, and it is committed only
        /// when this call started it. Every early return with an error response therefore skips the
        /// commit. The SelectRequest copy is reused for the app lookup, the entry reads and the
        /// final reload.
        /// </summary>
        public async Task<ActionResponse<Journal>> SaveIsSingleEntryForOpeningBalanceAsync(ActionRequest request, global::Galmelio.Transact.Accounting.Requests.Journal obj, List<JournalEntry> JournalEntries)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var rrequest = SelectRequest.FromRequest(request);
                var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                var seriesid = obj.SeriesId;
                // A journal number is generated only for a new journal that has a series but no
                // number yet. The number is drawn for the journalno column of
                // galmeliotransact_journals, dated by the journal date. If generation fails,
                // nothing is saved.
                if (seriesid != 0 && string.IsNullOrEmpty(obj.JournalNo) && obj.JournalId == 0)
                {
                    GenerateSeries generateSeries = new GenerateSeries()
                    {
                        SeriesId = seriesid,
                        SeriesColumnName = "journalno",
                        TableName = "galmeliotransact_journals",
                        TransactionDate = obj.JournalDate,
                    };
                    var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    if (seriesInfo.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<Journal>.CreateErrorResponse("error", seriesInfo.Message);
                    }
                    else
                    {
                        obj.JournalNo = seriesInfo.Result.SeriesCode;
                        obj.SeriesId = seriesid;
                    }
                }

                request.DisablePermissionCheck = true;
                bool isnewentry = true;
                Entities.JournalEntity entity;
                if (obj.JournalId == 0)
                {
                    entity = new JournalEntity();
                }
                else
                {
                    // For an existing journal, the stored number and series replace whatever the
                    // caller sent, so an update never renumbers the journal.
                    var exp = rrequest.Filter();
                    exp &= Exp.Eq(Accounting.Infos.Journal.Property.JournalId.ToString(), obj.JournalId);
                    rrequest.Filter(exp);
                    isnewentry = false;
                    entity = await _repository.GetAsync<Entities.JournalEntity>(rrequest, obj.JournalId);
                    obj.JournalNo = entity.JournalNo;
                    obj.SeriesId = entity.SeriesId;
                }
                decimal Debit = 0;
                // NewDebit and NewCredit keep the totals from before the first entry is adjusted
                // below. Those unadjusted totals are what every saved entry receives later.
                decimal NewDebit = 0, NewCredit = 0;
                if (JournalEntries != null && JournalEntries.Count > 0)
                {
                    Debit = Convert.ToDecimal(JournalEntries.Sum(l => l.Debit));
                    decimal Credit = Convert.ToDecimal(JournalEntries.Sum(l => l.Credit));
                    NewDebit = Convert.ToDecimal(JournalEntries.Sum(l => l.Debit));
                    NewCredit = Convert.ToDecimal(JournalEntries.Sum(l => l.Credit));
                    if ((Debit == 0 && Credit == 0))
                    {
                        return ActionResponse<Journal>.CreateErrorResponse("1", "Credit Total and Debit Total Should not be Zero");
                    }
                    // If the first entry has no debit, it takes the credit total, and if it has no
                    // credit, it takes the debit total. Example: entries of debit 500 and debit 0,
                    // with no credits, give Debit 500 and Credit 0. The first entry then becomes
                    // debit 500 and credit 500.
                    JournalEntries[0].Debit = JournalEntries[0].Debit == 0 ? Credit : JournalEntries[0].Debit;
                    JournalEntries[0].Credit = JournalEntries[0].Credit == 0 ? Debit : JournalEntries[0].Credit;

                    // The debit total is recomputed after the adjustment. This value becomes the
                    // header's TotalAmount until the entries are saved.
                    Debit = Convert.ToDecimal(JournalEntries.Sum(l => l.Debit));
                    if (Debit == 0)
                    {
                        obj.FirstLedgerId = JournalEntries[0].LedgerId;
                        obj.SecondLedgerId = JournalEntries[0].LedgerId;
                    }
                    else
                    {
                        // FirstLedgerId comes from the entry with the largest debit and
                        // SecondLedgerId from the one with the largest credit. OrderByDescending
                        // keeps list order on ties, so in the example above both ids come from the
                        // first entry. FirstOrDefault cannot return null here because the list is
                        // non-empty.
                        obj.FirstLedgerId = JournalEntries.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                        obj.SecondLedgerId = JournalEntries.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;

                    }
                }
                var appManager = DependencyConfig.Resolve<IAppManager>();
                long InstalledAppId = 0;
                // With no installed app given, the app titled "Vouchers" is looked up. If that
                // lookup finds nothing, the id stays zero.
                if (Convert.ToInt64(obj.InstalledAppId) == 0)
                {
                    var InstalledAppInfo = await appManager.GetInstalledAppByAppTitleAsync(rrequest, "Vouchers");
                    if (InstalledAppInfo.Result != null)
                    {
                        InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
                    }
                }
                else
                {
                    InstalledAppId = Convert.ToInt64(obj.InstalledAppId);
                }

                entity.JournalDate = obj.JournalDate;
                entity.JournalTypeId = obj.JournalTypeId;
                entity.RefId = obj.RefId;
                entity.RefNo = obj.RefNo;
                entity.RefDate = obj.RefDate;
                entity.JournalNo = obj.JournalNo;
                entity.IsSystemGenerated = obj.IsSystemGenerated;
                entity.SeriesId = obj.SeriesId;
                entity.TotalAmount = Debit;
                entity.FirstLedgerId = obj.FirstLedgerId;
                entity.SecondLedgerId = obj.SecondLedgerId;
                entity.BranchId = obj.BranchId;
                entity.JournalStatusId = obj.JournalStatusId;
                entity.BankId = obj.BankId;
                entity.BankBranch = obj.BankBranch;
                entity.BankRefDate = obj.BankRefDate;
                entity.BankRefNo = obj.BankRefNo;
                entity.PaymentModeId = obj.PaymentModeId;
                entity.TempJournalNo = obj.TempJournalNo;
                entity.InstalledAppId = InstalledAppId;
                entity.TaxClassificationId = 0;
                entity.Notes = "single entry for ledger opening balance";
                var _operatorType = obj.OperatorType;
                // Any operator other than "*", including null or empty, is stored as "/".
                entity.OperatorType = _operatorType == "*" ? "*" : "/";
                // The conversion rate and currency are overwritten only by non-zero values from
                // the request. Any value still zero after that falls back to a rate of 1 and to
                // the identity's basecurrencyid setting, or 0 when the identity has no settings.
                if (Convert.ToDecimal(obj.ConversionRate) != 0)
                {
                    entity.ConversionRate = Convert.ToDecimal(obj.ConversionRate);
                }
                if (Convert.ToDecimal(obj.CurrencyId) != 0)
                {
                    entity.CurrencyId = Convert.ToInt64(obj.CurrencyId);
                }
                if (entity.ConversionRate == 0)
                {
                    entity.ConversionRate = 1;
                }
                if (entity.CurrencyId == 0)
                {
                    entity.CurrencyId = rrequest.Identity.Settings == null ? 0 : Convert.ToInt64(rrequest.Identity.GetSetting<long>("basecurrencyid"));
                }
                if (obj.ContactId != 0)
                    entity.ContactId = obj.ContactId;
                entity.Notes = obj.Notes;
                // Marking the header new with a zero id makes the save an insert. A header that
                // comes back with id zero ends the call with an error before any entry is written.
                if (obj.JournalId == 0)
                {
                    entity.__IsNewEntity = true;
                    entity.__Id = 0L;
                }
                // When the request carries no status, the header gets status 1. Otherwise the
                // entity keeps the status it already had, or its default for a new one, because
                // obj.StatusId is not copied.
                if (obj.StatusId == 0)
                {
                    entity.statusid = 1;
                }
                var entity_new = await _repository.SaveAsync(request, entity);
                entity = entity_new.Result;
                if (entity.__Id == 0)
                    return ActionResponse<Journal>.CreateErrorResponse("1", "Journal could not be saved");

                List<JournalEntryEntity> list = new List<JournalEntryEntity>();
                if (JournalEntries != null)
                {
                    decimal totolamount = 0;
                    var journalid = entity.__Id;

                    if (JournalEntries.Count > 0)
                    {
                        List<JournalEntryEntity> oldentries = new List<JournalEntryEntity>();
                        // For an existing journal, its stored entries are loaded so input rows can
                        // update them. The filter here replaces the earlier JournalId filter on
                        // rrequest instead of combining with it.
                        if (!isnewentry)
                        {
                            var reqentity = new JournalEntryEntity();
                            var filter = rrequest.Filter();
                            filter = (Exp.Eq(Accounting.Infos.Journal.Property.JournalId.ToString(), journalid));
                            rrequest.Filter(filter);
                            oldentries = await _repository.GetListAsync<JournalEntryEntity>(rrequest);
                        }
                        int index = 0;
                        foreach (var item in JournalEntries)
                        {
                            // An input row first matches a stored entry with the same ledger, then
                            // falls back to its JournalEntryId, and otherwise becomes a new entry.
                            // Two input rows with the same ledger both find the same stored entry.
                            // Stored entries that match no input row are left as they are.
                            var inforeq = oldentries.Find(x => x.JournalId == journalid && x.LedgerId == item.LedgerId);
                            if (item.JournalEntryId != 0 && inforeq == null)
                                inforeq = oldentries.Find(x => x.__Id == item.JournalEntryId);

                            if (inforeq == null)
                            {
                                inforeq = new JournalEntryEntity
                                {
                                    JournalId = journalid
                                };
                                inforeq.__IsNewEntity = true;
                            }
                            else
                            {
                                // A matched entity whose id is still zero is inserted, not
                                // updated.
                                if (inforeq.__Id != 0)
                                {
                                    inforeq.__IsNewEntity = false;
                                }
                                else
                                {
                                    inforeq.__IsNewEntity = true;
                                }

                            }
                            inforeq.CanInclude = item.CanInclude;
                            // Each entry is saved with the journal-wide totals captured before the
                            // adjustment, not its own amounts. In the example above, both entries
                            // are stored with debit 500 and credit 0.
                            inforeq.Credit = NewCredit;
                            inforeq.Debit = NewDebit;
                            inforeq.Description = item.Description;
                            inforeq.LedgerId = item.LedgerId;
                            inforeq.ContactId = item.ContactId;
                            inforeq.RefNo = item.RefNo;
                            inforeq.TaxGroupId = item.TaxGroupId;
                            // EntryIndex records the row's position in the input list, counting
                            // from 0.
                            inforeq.EntryIndex = index;
                            inforeq.PaymentModeId = item.PaymentModeId;
                            inforeq.EntryIndex = index;
                            inforeq.ChequeNo = item.ChequeNo;
                            inforeq.ChequeDate = item.ChequeDate;
                            inforeq.RefNo = item.RefNo;
                            inforeq.RefDate = item.RefDate;
                            inforeq.BankId = item.BankId;
                            inforeq.BankBranch = item.BankBranch;

                            var inforeq_new = await _repository.SaveAsync(request, inforeq);
                            inforeq = inforeq_new.Result;
                            index = index + 1;
                            long journalEntryId = inforeq.__Id;
                            list.Add(inforeq);

                        }
                        // The total is the credit sum of the saved entries, or the debit sum when
                        // that is zero. Example: two entries stored with credit 0 and debit 500
                        // give 0 credit, so the total is 1000. An empty, non-null list stores a
                        // total of 0.
                        totolamount = Convert.ToDecimal(list.Sum(l => l.Credit)) == 0 ? Convert.ToDecimal(list.Sum(l => l.Debit)) : Convert.ToDecimal(list.Sum(l => l.Credit));
                    }
                    entity.TotalAmount = totolamount;
                    // The header is already stored, so this second save updates it with the final
                    // total.
                    entity.__IsNewEntity = false;
                    await _repository.SaveAsync<JournalEntity>(request, entity);
                }
                // The saved journal is reloaded before the commit so the response reflects what
                // was written.
                var info = await GetJournalAsync(rrequest, entity.__Id);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Journal>.CreateSuccessResponse("Journal saved successfully", info.Result);
            }
        }

        /// <summary>
        /// Exposed as an action. Its voucherid and purchaseinvoiceid parameters are matched against
        /// the invoiceid and refjournalid columns respectively.
        /// </summary>
        [ActionMethod(ApiName = "Delete Product Landing Cost", AppName = "transact", Description = "delete droduct landing cost by voucherid and purchaseinvoiceid", UniqueName = "galmelio_transact_ledgers_deleteproductlandingcostbyvoucheridandpurchaseinvoiceid", MethodName = "deleteproductlandingcost", ModuleName = "vouchers", PackageName = "galmelio", ParamName1 = "voucherid", ParamName2 = "purchaseinvoiceid")]

        public async Task<ActionResponse> DeleteProductLandingCostAsync(ActionRequest request, long VoucherId, long PurchaseInvoiceId)
        {
            // If either id is zero, nothing is deleted, yet the same success response is returned.
            // Finding no matching rows also ends in success.
            if (VoucherId != 0 && PurchaseInvoiceId != 0)
            {
                var _dbContext = DependencyConfig.Resolve<IDbContext>();
                var connection = GetConnectionAsync(request);
                SelectRequest srequest = SelectRequest.FromRequest(request);
                var select = new Select()
                .Columns($"productlandingcostid,invoiceid,refjournalid")
                .From($"galmeliotransact_productlandingcost")
                .Where("invoiceid", VoucherId)
                .Where("refjournalid", PurchaseInvoiceId);

                // The parameter names follow the two columns used in the Where clauses above.
                List<Parameter> jprod = new List<Parameter>();
                jprod.Add(new Parameter("@invoiceid", VoucherId));
                jprod.Add(new Parameter("@refjournalid", PurchaseInvoiceId));

                var dt = await GetDataTableAsync(srequest, select, jprod);
                if (dt.Rows.Count > 0)
                {
                    // Each matching row is deleted separately, by its productlandingcostid key,
                    // through the repository.
                    foreach (DataRow dr in dt.Rows)
                    {
                        long ProductLandingCostid = Convert.ToInt64(dr["productlandingcostid"]);
                        EntityOptions entityoptions = new EntityOptions()
                        {
                            TableName = "galmeliotransact_productlandingcost",
                            PkColumn = "productlandingcostid",
                            Id = ProductLandingCostid
                        };
                        await _repository.DeleteAsync(request, entityoptions);
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Product Landing cost Deleted Successfully", null);
        }
        /// <summary>
        /// Builds the print query for one journal and narrows it to one branch. The rows returned
        /// are the ones the template helpers below read, including the branch, reference, ledger,
        /// currency, amount and company columns.
        /// </summary>
        private async Task<DataTable> FetchJournalDetailsAsync(SelectRequest srequest, long journalId, long branchId)
        {
            List<Parameter> param = new List<Parameter>()
    {
        new Parameter("@galmeliotransact_journalentries.journalid", journalId),
        new Parameter("galmeliocrm_branches.branchid", branchId)
    };

            var printVoucher = new PrintVouchers();
            Select journalSelect = printVoucher.GetQuery(srequest)
                .Where("galmeliotransact_journalentries.journalid", journalId)
                .Where("galmeliocrm_branches.branchid", branchId);

            return await GetDataTableAsync(srequest, journalSelect, param);
        }

        /// <summary>
        /// The data table must hold at least one row, because the first row feeds the token
        /// replacement and the company fields and an empty table would throw at dt.Rows[0]. The
        /// asset URL token is replaced before TemplateHelper runs, and the item table is built from
        /// the text TemplateHelper returns.
        /// </summary>
        private async Task<string> ProcessTemplateAsync(
            SelectRequest srequest,
            TemplateHelper helper,
            string templateText,
            DataTable dt)
        {
            Dictionary<string, string> DefaultTokens = new Dictionary<string, string>();

            // Handle tenant asset URL replacement
            if (templateText.Contains("{{tenant-asseturl}}"))
            {
                if (!string.IsNullOrEmpty(srequest.Identity.Tenant.AssetUrl))
                {
                    templateText = templateText.Replace("{{tenant-asseturl}}", srequest.Identity.Tenant.AssetUrl);
                }
                else
                {
                    // When the tenant has no asset URL, the currenturl configuration value is used
                    // instead.
                    string currenturl = Unibase.Configurations.ConfigurationRegistry.Configuration["currenturl"];
                    templateText = templateText.Replace("{{tenant-asseturl}}", currenturl);
                }
            }

            // Process the template using TemplateHelper
            string template = helper.GetTemplatedText(srequest, templateText, DefaultTokens, dt.Rows[0]);

            // Build the dynamic table content
            string tableText = BuildTableText(template, dt);

            // Replace placeholders in the template with actual data
            template = ReplaceTemplatePlaceholders(srequest, template, dt.Rows[0], tableText);

            return template;
        }

        /// <summary>
        /// Makes one HTML table row per data row, each with five cells. The layout with the branch
        /// column is chosen only when the processed template still contains both the {{branchname}}
        /// and {{refcode}} tokens; otherwise the description column takes its place.
        /// </summary>
        private string BuildTableText(string template, DataTable dt)
        {
            StringBuilder tableTextBuilder = new StringBuilder();
            bool includedebit = template.Contains("{{branchname}}") && template.Contains("{{refcode}}");

            foreach (DataRow row in dt.Rows)
            {
                tableTextBuilder.Append("<tr style='border-bottom: 1px solid #3c3c3a'>");
                if (includedebit)
                {
                    // The ledger name is HTML-encoded, but the other values are written as they
                    // are. The currency short code ({3}) goes before both the debit and the credit
                    // amount.
                    tableTextBuilder.AppendFormat(
                        "<td align='left'>{0}</td><td>{1}</td><td>{2}</td><td>{3} {4}</td><td>{3} {5}</td>",
                        row["branchname"],
                        row["Refcode"],
                        System.Net.WebUtility.HtmlEncode(Convert.ToString(row["ledgername"])),
                        row["currshortcode"],
                        row["debit"],
                        row["credit"]);
                }
                else
                {
                    tableTextBuilder.AppendFormat(
                        "<td>{0}</td><td align='left'>{1}</td><td>{2}</td><td>{3} {4}</td><td>{3} {5}</td>",
                        row["Refcode"],
                        System.Net.WebUtility.HtmlEncode(Convert.ToString(row["ledgername"])),
                        System.Net.WebUtility.HtmlEncode(Convert.ToString(row["description"])),
                        row["currshortcode"],
                        row["debit"],
                        row["credit"]);
                }
                tableTextBuilder.Append("</tr>");
            }

            return tableTextBuilder.ToString();
        }

        /// <summary>
        /// The totals are summed over every row of the table the given row belongs to, and each is
        /// rounded away from zero by RoundHelper. The address and image tokens are filled from the
        /// given row only.
        /// </summary>
        private string ReplaceTemplatePlaceholders(
            SelectRequest srequest,
            string template,
            DataRow row,
            string tableText)
        {
            // Calculate debit and credit totals
            decimal Debit = 0, Credit = 0;
            foreach (DataRow dr in row.Table.Rows)
            {
                Debit += Convert.ToDecimal(dr["debit"]);
                Credit += Convert.ToDecimal(dr["credit"]);
            }

            Debit = RoundHelper.AwayFromZero(srequest, Debit);
            Credit = RoundHelper.AwayFromZero(srequest, Credit);

            // The first <tr id="item-row" element, up to its first closing </tr>, is taken as the
            // row pattern and replaced by the built rows. The +5 is the length of "</tr>", so the
            // closing tag is included. string.Replace swaps every identical copy of that block.
            if (template.Contains("<tr id=\"item-row\""))
            {
                string TrString = template.Substring(template.IndexOf("<tr id=\"item-row\""));
                int TrIndex = TrString.IndexOf("</tr>") + 5;
                TrString = template.Substring(template.IndexOf("<tr id=\"item-row\""), TrIndex);
                template = template.Replace(TrString, tableText);
            }

            // These token replacements are case-sensitive, so {{totaldebit}} spelled in any other
            // case stays in the output.
            template = template.Replace("{{Totaldebit}}", Debit.ToString())
                               .Replace("{{Totalcredit}}", Credit.ToString())
                               .Replace("{{companyaddress}}", $"{row["addressline1"]} {row["addressline2"]} {row["phone"]}")
                               .Replace("{{companyimageurl}}", row["imageurl"].ToString());

            return template;
        }

        /// <summary>
        /// Produces one copy of the finished template per copy item, each with {{CopyTitle}} set to
        /// that item's name. A null item list throws, and an empty one returns the template
        /// unchanged with the token still in it.
        /// </summary>
        private async Task<string> GetMultiTemplateTextAsync(
            SelectRequest srequest,
            ITemplateManager templateManager,
            long templateId,
            string template)
        {
            var cpaList = await templateManager.GetCopyItemsAsync(srequest, templateId);
            var cpList = cpaList.Result;
            if (cpList == null)
            {
                throw new Exception("Template Not Found");
            }
            if (cpList.Count == 0)
            {
                return template;
            }

            StringBuilder sb = new StringBuilder();
            int cpcount = cpList.Count;
            int curr_count = 0;

            foreach (var cp in cpList)
            {
                curr_count++;
                string tempTemplateText = template.Replace("{{CopyTitle}}", cp.CopyItemName);
                sb.Append(tempTemplateText);
                // A page-break paragraph goes between copies but not after the last one. Three
                // copy items give three copies and two breaks.
                if (curr_count != cpcount)
                {
                    sb.Append("<p class='pagebreak'></p>");
                }
            }

            return sb.ToString();
        }
    }
}
