/*
 * Builds the list of open items that a payment for one contact can settle, as part of the payment
 * manager. The single method first assembles filter expressions from the request's own filter, the
 * payment settings, the payment date and the line of business. It then runs one raw SQL query over
 * journal allocations, which is unioned with the payment's earlier allocations when an existing
 * payment is being edited. Each row becomes a Payment item for either wallet or dues mode, with
 * invoice and payment term lookups adding late fees for new payments. Saved allocations of an
 * edited payment are merged in, and the result is sorted and stamped with the contact's currency.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Configuration;
using Unibase.Platform.Helpers;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.Transact.Payments.Managers
{
    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>
        /// PaymentId is 0 for a new payment and holds the journal id of the payment being edited
        /// otherwise, and most branches below test it. Paymentdate must be exactly yyyy-MM-dd,
        /// because ParseExact throws FormatException on any other format. ControlType selects which
        /// items are kept: "Wallets" or "Dues". Any other value still runs the query, but no
        /// queried row becomes an item.
        /// </summary>
        private async Task<SelectResponse<List<Payment>>> GetPendingsAsync(SelectRequest srequest,
            long ContactId,
            long PaymentId,
            string query,
            int PaymentType,
            long LobId,
            bool WithoutClearanceAmount,
            string Paymentdate,
            string ControlType)
        {
            ActionRequest ActionRequest = new ActionRequest { Identity = srequest.Identity };
            // The collaborating managers are resolved from the container on every call rather than
            // held as fields.
            IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();
            IPaymentTermManager ptManager = DependencyConfig.Resolve<IPaymentTermManager>();
            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            // Every item the method returns is collected here, first by the main loop and then by
            // the merge of an edited payment's saved allocations.
            List<Payment> tItems = new List<Payment>();
            // Both filters start from the caller's filter. prevAllocsFilter later feeds only the
            // query for allocations already made by the payment being edited, while exp feeds the
            // main query.
            Exp prevAllocsFilter = srequest.Filter();
            Exp exp = srequest.Filter();
            // This keeps only allocations that still have something open. Example: balance 1000,
            // adjusted 600 and clearance 400 is kept when WithoutClearanceAmount is true (1000 >
            // 600). It is dropped when the flag is false (1000 > 1000 fails).
            if (WithoutClearanceAmount)
                exp &= Exp.GtColumns(JournalAlloc.Property.BalanceAmount.ToString(), "galmeliotransact_journalallocs.AdjustedAmount");
            else
                exp &= Exp.GtColumns(JournalAlloc.Property.BalanceAmount.ToString(), "galmeliotransact_journalallocs.AdjustedAmount + galmeliotransact_journalallocs.ClearanceAmount");
            Select sql = new Select();
            string dateFormat = "yyyy-MM-dd";
            // The parsed date has no time part. It is the reference point for every due-day count
            // below.
            DateTime paydate = DateTime.ParseExact(Paymentdate, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            // Comparing with "less than the next day" includes journals at any time on the payment
            // day itself, such as one posted in the evening.
            DateTime compDate = paydate.AddDays(1);
            int[] allocTypes = new int[] { (int)JournalAlloc.AllocTypes.Against, (int)JournalAlloc.AllocTypes.Adjustment };
            int[] jStatus = new int[] { (int)JournalAlloc.JournalStatuses.Approved, (int)JournalAlloc.JournalStatuses.Cleared };
            // The main filter adds the contact, matched through the journal entry, and limits
            // allocation types to Against and Adjustment. Other types such as OnAccount never
            // reach the main half of the query.
            Exp jAllocExp = exp & Exp.And(Exp.Eq("galmeliotransact_journalentries.contactid", ContactId), Exp.In(JournalAlloc.Property.AllocTypeId.ToString(), allocTypes));
            // jAllocExp2 carries the date and status part of the filter. The loop below and the
            // PaymentId check after it may replace it or extend it.
            Exp jAllocExp2 = srequest.Filter();
            // These are the allocations already recorded on the payment. Their types decide how
            // the date and status condition is built.
            SelectResponse<List<JournalAlloc>> journalInfo = await voucherManager.GetJournalAllocsAsync(srequest, PaymentId);
            int allocTypeId = 0;
            for (int i = 0; i < journalInfo.Result.Count; i++)
            {
                allocTypeId = journalInfo.Result[i].AllocTypeId;
                // The settings for the payment type are fetched with branch 0 on each pass of the
                // loop.
                SelectResponse<List<PaymentSetting>> settingTypeInfo = await GetAccountSettingsByPaymentTypeAsync(srequest, PaymentType, 0);
                if (settingTypeInfo != null)
                {
                    foreach (PaymentSetting settingtype in settingTypeInfo.Result)
                    {
                        string settingname = settingtype.SettingName;
                        if (settingname == "Setting Type")
                        {
                            // With "Setting Type" on, an Against allocation replaces the whole
                            // condition with date and status only, dropping the caller's filter
                            // and anything added on earlier passes. The break leaves only the
                            // inner foreach, so later allocations can still extend the condition.
                            if (settingtype.SettingMode && PaymentId != 0 && allocTypeId == (int)JournalAlloc.AllocTypes.Against)
                            {
                                jAllocExp2 = Exp.And(Exp.Lt(JournalAlloc.Property.JournalDate.ToString(), compDate), Exp.In(JournalAlloc.Property.JournalStatusId.ToString(), jStatus));
                                break;
                            }
                            else if (!settingtype.SettingMode && PaymentId != 0 && allocTypeId == (int)JournalAlloc.AllocTypes.Against)
                                jAllocExp2 = Exp.And(jAllocExp2 & Exp.Lt("galmeliotransact_journals.journaldate", compDate), Exp.In(JournalAlloc.Property.JournalStatusId.ToString(), jStatus));
                        }
                    }
                }
                // Allocations of any other type always add the same date and status limit,
                // whatever the settings say.
                if (PaymentId != 0 && journalInfo.Result.Count >= 1 && allocTypeId != (int)JournalAlloc.AllocTypes.Against)
                    jAllocExp2 = Exp.And(jAllocExp2 & Exp.Lt("galmeliotransact_journals.journaldate", compDate), Exp.In(JournalAlloc.Property.JournalStatusId.ToString(), jStatus));
            }
            // When "Company Wise Payments" is on, both queries are limited to branches of the
            // identity's company. The company id falls back to 0 when the identity has no
            // settings.
            SelectResponse<List<PaymentSetting>> accountsettingTypeInfo = await GetAccountSettingsByPaymentTypeAsync(srequest, PaymentType, 0);
            if (accountsettingTypeInfo.Result.Count > 0)
            {
                for (int i = 0; i < accountsettingTypeInfo.Result.Count; i++)
                {
                    string settingname = accountsettingTypeInfo.Result[i].SettingName;
                    if (settingname == "Company Wise Payments")
                    {
                        if (accountsettingTypeInfo.Result[i].SettingMode)
                        {
                            long companyId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("companyid").SettingValue);
                            Select sql2 = new Select()
                                .Columns("b.branchid")
                                .From("galmeliocrm_branches b")
                                .InnerJoin("galmeliocrm_companies c", Exp.EqColumns("b.companyid", "c.companyid"))
                                .Where("b.companyid", companyId);
                            // The branch subquery is applied to both filters so that both halves
                            // of the union see the same branch scope.
                            jAllocExp &= Exp.In("galmeliotransact_journals.branchid", sql2);
                            prevAllocsFilter &= Exp.In("galmeliotransact_journals.branchid", sql2);
                            // Only the first enabled "Company Wise Payments" entry is applied.
                            break;
                        }
                    }
                }
            }
            // A new payment ignores whatever the loop built and always uses only the date and
            // status limit.
            if (PaymentId == 0)
                jAllocExp2 = Exp.And(Exp.Lt(JournalAlloc.Property.JournalDate.ToString(), compDate), Exp.In(JournalAlloc.Property.JournalStatusId.ToString(), jStatus));
            Exp jAllocFilter = Exp.And(jAllocExp, jAllocExp2);
            // A LobId of 0 means no line-of-business restriction.
            if (LobId != 0)
                jAllocFilter &= Exp.Eq(JournalAlloc.Property.LobId.ToString(), LobId);
            // Both halves of the union select this same array, because a SQL UNION needs matching
            // column lists. The lower-case aliases such as totalamount and journalrefno are what
            // the JSON deserializer later maps onto JournalAlloc properties.
            string[] columns = new string[] {  "galmeliotransact_journalallocs.journalallocid",
                    "galmeliotransact_journalallocs.refallocid",
                    "galmeliotransact_journalallocs.alloctypeid",
                    "galmeliotransact_journalallocs.refno",
                    "galmeliotransact_journalallocs.notes",
                    "galmeliotransact_journalallocs.debit",
                    "galmeliotransact_journalallocs.credit",
                    "galmeliotransact_journalallocs.journalid",
                    "galmeliotransact_journalallocs.ledgerid",
                    "galmeliotransact_journalallocs.debit + galmeliotransact_journalallocs.credit as totalamount",
                    "galmeliotransact_journals.journalno",
                    "galmeliotransact_journals.journaldate",
                    "galmeliotransact_journals.conversionrate",
                    "galmeliotransact_journals.operatortype",
                    "coalesce(galmeliotransact_journals.currencyid,0) as currencyid",
                    "galmeliotransact_journals.refno AS journalrefno",
                     "galmeliotransact_journalallocs.adjustedamount",
                     "galmeliotransact_journalallocs.clearanceamount",
                     "galmeliotransact_journalallocs.discountamount",
                     "galmeliotransact_journalallocs.tdsamount",
                    "galmeliotransact_journaltypes.journaltypename",
                    "galmeliotransact_journals.branchid"
                    };
            // These columns serve the late-fee lookups for new payments. currencyid is coalesced
            // to 0 so the later Convert.ToInt64 does not meet a null.
            string[] inv_columns = new string[] { "galmeliotransact_invoices.invoiceid",
                    "galmeliotransact_journals.journaldate AS invoicedate",
                    "coalesce(galmeliotransact_journals.currencyid,0) as currencyid",
                    "galmeliotransact_journals.conversionrate",
                    "galmeliotransact_journals.operatortype",
                    "galmeliotransact_invoices.paymenttermitemid",
                    "galmeliotransact_journalallocs.clearanceamount",
                    "galmeliotransact_invoices.paidamount",
                    "galmeliotransact_invoices.paymenttermid",
                    "galmeliotransact_journals.totalamount",
                    "galmeliotransact_invoices.assessableamount",
                     "galmeliotransact_invoices.lobid",
                      "galmeliotransact_invoices.duedate",
                     "galmeliocmn_lobs.lobname",
                     "galmeliotransact_journalallocs.alloctypeid"
                    };
            // This is the same column set plus the invoice's stage status and TCS amount. It is
            // used only in dues mode to drop closed invoices and to carry TCS.
            string[] inv_columns_with_status = new string[] { "galmeliotransact_invoices.invoiceid",
                    "unibase_stagestatus.refstatusid AS invoicestatusid",
                    "galmeliotransact_journals.journaldate AS invoicedate",
                    "coalesce(galmeliotransact_journals.currencyid,0) as currencyid",
                    "galmeliotransact_journals.conversionrate",
                    "galmeliotransact_journals.operatortype",
                    "galmeliotransact_invoices.paymenttermitemid",
                    "galmeliotransact_journalallocs.clearanceamount",
                    "galmeliotransact_invoices.paidamount",
                    "galmeliotransact_invoices.paymenttermid",
                    "galmeliotransact_journals.totalamount",
                    "galmeliotransact_invoices.assessableamount",
                     "galmeliotransact_invoices.lobid",
                      "galmeliotransact_invoices.duedate",
                     "galmeliocmn_lobs.lobname",
                     "galmeliotransact_invoices.tcsamount",
                     "galmeliotransact_journalallocs.alloctypeid"
                    };
            // The explicit null test keeps invoices that have no allocation row from the left
            // join. Without it, "not OnAccount" would evaluate to unknown for nulls and filter
            // those invoices out.
            Exp inv_filter = Exp.Or(!Exp.Eq(JournalAlloc.Property.AllocTypeId.ToString(), (int)JournalAlloc.AllocTypes.OnAccount), Exp.Null(JournalAlloc.Property.AllocTypeId.ToString()));
            jAllocExp2 = Exp.In(JournalAlloc.Property.JournalStatusId.ToString(), jStatus);
            if (PaymentId != 0)
            {
                // When editing, the payment's own allocations are excluded from the main half.
                // Allocations it already settled come back through previousAllocations instead,
                // even if they now have no balance left.
                jAllocFilter &= !Exp.Eq("galmeliotransact_journalallocs.journalid", PaymentId);
                // This picks source allocations that are referenced by an allocation belonging to
                // the edited payment. refallocid 0 marks a row that points at nothing.
                prevAllocsFilter &= Exp.And(Exp.Eq("refjournal.journalid", PaymentId), !Exp.Eq("refalloc.refallocid", 0));
                Select previousAllocations = new Select()
                   .Columns(columns)
                    .From("galmeliotransact_journalallocs")
                    .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalallocs.journalid", "galmeliotransact_journals.journalid"))
                    .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                    .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalallocs.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                    .InnerJoin("galmeliotransact_ledgergroups", Exp.EqColumns("galmeliotransact_ledgers.ledgergroupid", "galmeliotransact_ledgergroups.ledgergroupid"))
                    .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_invoices.invoiceid"))
                    .LeftOuterJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("galmeliotransact_journalallocs.journalallocid", "refalloc.refallocid"))
                    .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("refalloc.journalid", "refjournal.journalid"))
                .Where(prevAllocsFilter);
                // The union returns both the still-open items and the items this payment already
                // touched, in one result set.
                sql = new Select()
                    .Columns(columns)
                    .From("galmeliotransact_journalallocs")
                    .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalallocs.journalid", "galmeliotransact_journals.journalid"))
                    .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                    .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalallocs.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                    .InnerJoin("galmeliotransact_ledgergroups", Exp.EqColumns("galmeliotransact_ledgers.ledgergroupid", "galmeliotransact_ledgergroups.ledgergroupid"))
                    .LeftOuterJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalallocs.journalentryid", "galmeliotransact_journalentries.journalentryid"))
                    .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_invoices.invoiceid"))
                    .Where(jAllocFilter)
                    .Union(previousAllocations);
            }
            else
            {
                sql = new Select()
                    .Columns(columns)
                    .From("galmeliotransact_journalallocs")
                    .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalallocs.journalid", "galmeliotransact_journals.journalid"))
                    .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                    .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalallocs.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                    .InnerJoin("galmeliotransact_ledgergroups", Exp.EqColumns("galmeliotransact_ledgers.ledgergroupid", "galmeliotransact_ledgergroups.ledgergroupid"))
                    .LeftOuterJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalallocs.journalentryid", "galmeliotransact_journalentries.journalentryid"))
                    .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_invoices.invoiceid"))
                    .Where(jAllocFilter);
            }
            // Sorting is set on the request so that rows come back oldest first and in a stable
            // order within a day. The item order later depends on this.
            srequest.SortBy(new SortList { new Sort("JournalDate", SortOrder.Asc), new Sort("JournalAllocId", SortOrder.Asc) });
            List<Parameter> parameters = sql.GetParameters(SqlDialect.Default());
            // The composed SQL and its parameters are passed as a raw query, so the manager's
            // default sort and table name are left empty.
            SelectOptions options = new SelectOptions { DefaultSort = "", Parameters = parameters, Query = sql.ToString(), __TableName = "" };
            List<JournalAlloc> allocList = new List<JournalAlloc>();
            SelectResponse<Json> data = await GetJsonAsync(srequest, "", options);
            // An empty result leaves allocList empty. When editing, the list is then built only
            // from the payment's saved allocations.
            if (!string.IsNullOrEmpty(data.Result.Data))
            {
                // Case-insensitive matching lets lower-case SQL column names fill the PascalCase
                // properties.
                JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                allocList = JsonSerializer.Deserialize<List<JournalAlloc>>(data.Result.Data, jsonOptions);
            }
            // Ledger ids and names default to 0 and an empty string. They are looked up only in
            // dues mode, and only those items carry them.
            long discountAccountId = 0;
            long penalityAccountId = 0;
            long tdsAccountId = 0;
            long foreignExchangeAccountId = 0;
            string discountAccountName = "";
            string penalityAccountName = "";
            string tdsAccountName = "";
            string ForeignExchangeAccountName = "";
            if (ControlType == "Dues")
            {
                // These settings are fetched for the identity's branch, unlike the company-wide
                // lookups above which pass branch 0.
                long branchId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
                SelectResponse<List<PaymentSetting>> accountSettings = await GetAccountSettingsByPaymentTypeAsync(srequest, PaymentType, branchId);
                if (accountSettings.Result != null)
                {
                    // Find takes the first setting of each type, so duplicate settings after the
                    // first are ignored.
                    PaymentSetting? discountInfo = accountSettings.Result.Find(x => x.SettingTypeId == Enums.PaymentSettingType.DISCOUNTRECEIVED);
                    if (discountInfo != null)
                    {
                        discountAccountId = discountInfo.SettingLedgerId;
                        discountAccountName = discountInfo.SettingLedgerName;
                    }
                    PaymentSetting? penalityInfo = accountSettings.Result.Find(x => x.SettingTypeId == Enums.PaymentSettingType.FINE);
                    if (penalityInfo != null)
                    {
                        penalityAccountId = penalityInfo.SettingLedgerId;
                        penalityAccountName = penalityInfo.SettingLedgerName;
                    }
                    PaymentSetting? tdsInfo = accountSettings.Result.Find(x => x.SettingTypeId == Enums.PaymentSettingType.TDSPAYABLE);
                    if (tdsInfo != null)
                    {
                        tdsAccountId = tdsInfo.SettingLedgerId;
                        tdsAccountName = tdsInfo.SettingLedgerName;
                    }
                PaymentSetting? ForeignExchangeInfo = accountSettings.Result.Find(x => x.SettingTypeId == Enums.PaymentSettingType.FOREIGNEXCHANGE);
                    if (ForeignExchangeInfo != null)
                    {
                        foreignExchangeAccountId = ForeignExchangeInfo.SettingLedgerId;
                        ForeignExchangeAccountName = ForeignExchangeInfo.SettingLedgerName;
                    }
                }
            }
            foreach (JournalAlloc alloc in allocList)
            {
                // Journals whose number starts with "#" and rows with a zero total are never
                // offered.
                if (alloc.JournalNo.StartsWith("#") || alloc.TotalAmount == 0m)
                    continue;
                // This is everything already applied against the row. Example: adjusted 300,
                // clearance 100 and discount 50 give 450. A 1000 credit row then shows 550 still
                // open.
                decimal adjustedAmount = alloc.AdjustedAmount + alloc.ClearanceAmount + alloc.DiscountAmount;
                bool iswallet = false;
                // A row counts as a wallet when its side matches the payment type: credit for type
                // 1 and debit for type 2. Any other payment type never yields wallets.
                if (PaymentType == 1 && alloc.Credit > 0m)
                {
                    iswallet = true;
                }
                else if (PaymentType == 2 && alloc.Debit > 0m)
                {
                    iswallet = true;
                }
                if (ControlType == "Wallets" && iswallet)
                {
                    // A fully used row is skipped unless an existing payment is being edited and
                    // the row's RefJournalId is that payment or 0.
                    if (alloc.TotalAmount - adjustedAmount == 0 && (PaymentId == 0 || (alloc.RefJournalId != PaymentId && alloc.RefJournalId != 0)))
                    { continue; }
                    // The due days are whole calendar days from the journal date to the payment
                    // date. For example, the 1st to the 31st gives 30.
                    DateTime _dates = alloc.JournalDate.Date;
                    DateTime _WPayDate = paydate.Date;
                    TimeSpan _timeDifference = _WPayDate - _dates;
                    int _dayss = _timeDifference.Days;
                    // The new item has allocation id 0 and points back to its source through
                    // RefAllocId. Only the non-zero side of credit or debit is reduced by the
                    // applied amount. RefNo prefers the journal's reference, then the
                    // allocation's, then "NA".
                    Payment payitem = new Payment
                    {
                        Amount = 0m,
                        DiscountAmount = alloc.DiscountAmount,
                        JournalId = 0,
                        JournalAlloc = new JournalAlloc
                        {
                            JournalAllocId = 0,
                            JournalId = alloc.JournalId,
                            JournalNo = alloc.JournalNo,
                            JournalDate = alloc.JournalDate,
                            RefNo = string.IsNullOrEmpty(alloc.JournalRefNo) ? (string.IsNullOrEmpty(alloc.RefNo) ? "NA" : alloc.RefNo) : alloc.JournalRefNo,
                            TotalAmount = alloc.TotalAmount,
                            AdjustedAmount = adjustedAmount,
                            ClearanceAmount = alloc.ClearanceAmount,
                            DiscountAmount = alloc.DiscountAmount,
                            TDSAmount = alloc.TDSAmount,
                            AllocTypeId = alloc.AllocTypeId,
                            Credit = alloc.Credit == 0m ? 0m : alloc.Credit - adjustedAmount,
                            Debit = alloc.Debit == 0m ? 0m : alloc.Debit - adjustedAmount,
                            RefAllocId = alloc.JournalAllocId,
                            JournalTypeName = alloc.JournalTypeName,
                            DueDays = _dayss,
                            OperatorType = alloc.OperatorType
                        },
                        IsWallet = iswallet
                    };
                    // The late fee defaults to 0 and stays there when there is no invoice, no
                    // matching term item, or an existing payment is being edited.
                    decimal discountamount = 0;
                    if (alloc.JournalId != 0)
                    {
                        SelectResponse<Invoices.Infos.Invoice> invoiceInfo = await invManager.GetInvoiceAsync(srequest, alloc.JournalId);
                        if (invoiceInfo.Result != null)
                        {
                            payitem.LobId = invoiceInfo.Result.LobId;
                            payitem.LobName = invoiceInfo.Result.LobName;
                            payitem.LobShortCode = invoiceInfo.Result.LobShortCode;
                            // For invoice types 7 and 6, the invoice's own total replaces the
                            // allocation total.
                            if (invoiceInfo.Result.InvoiceTypeId == 7 || invoiceInfo.Result.InvoiceTypeId == 6)
                                payitem.JournalAlloc.TotalAmount = invoiceInfo.Result.TotalAmount;
                            int invoiceStatusId = invoiceInfo.Result.InvoiceStatusId;
                            List<int> iStatus = new List<int> { (int)GLOBALIDS.OVERDUEINVOICE, (int)GLOBALIDS.NEWINVOICE, (int)GLOBALIDS.PART_PAID_INVOICE };
                            int validInvoice = iStatus.FindIndex(x => x == invoiceStatusId);
                            // In wallet mode, rows whose invoice is new, part paid or overdue are
                            // skipped. That is the opposite of dues mode, which keeps only those.
                            if (validInvoice != -1)
                                continue;
                        }
                    }
                    if (PaymentId == 0)
                    {
                        Select select = new Select()
                        .Columns(inv_columns)
                        .From("galmeliotransact_invoices")
                        .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
                        .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid", "galmeliocmn_lobs.lobid"))
                        .LeftOuterJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
                        .Where(inv_filter)
                        .Where("invoiceid", alloc.JournalId);
                        List<Parameter> param = select.GetParameters(SqlDialect.Default());
                        DataTable invoiceInfo = await GetDataTableAsync(srequest, select, param);
                        if (invoiceInfo.Rows.Count > 0)
                        {
                            // The day count from the invoice date selects the payment term item
                            // that applies on the payment date.
                            int days = paydate.Subtract(Convert.ToDateTime(invoiceInfo.Rows[0]["invoicedate"].ToString())).Days;
                            SelectResponse<PaymentTerm> pterm = await ptManager.GetPaymentTermAsync(srequest, Convert.ToInt64(invoiceInfo.Rows[0]["paymenttermid"].ToString()));
                            SelectResponse<PaymentTermItem> appliedpti = await ptManager.GetPaymentTermItemAsync(srequest, Convert.ToInt64(invoiceInfo.Rows[0]["paymenttermid"].ToString()), days);
                            decimal TotalAmount = Convert.ToDecimal(invoiceInfo.Rows[0]["totalamount"].ToString());
                            decimal paidamount = Convert.ToDecimal(invoiceInfo.Rows[0]["paidamount"].ToString());
                            decimal clearanceamount = Convert.ToDecimal(invoiceInfo.Rows[0]["clearanceamount"].ToString());
                            decimal assessableamount = Convert.ToDecimal(invoiceInfo.Rows[0]["assessableamount"].ToString());
                            DateTime DueDate = Convert.ToDateTime(invoiceInfo.Rows[0]["duedate"].ToString());
                            // The fee base is what remains unpaid. Example: total 5000, paid 1000
                            // and clearance 0 give 4000.
                            decimal remainingAmount = TotalAmount - (paidamount + clearanceamount);
                            if (appliedpti.Result != null && pterm.Result != null)
                            {
                                // Without aging, due type 1 takes LateFee percent of either the
                                // assessable or the remaining amount, chosen by the term's
                                // ApplyOnAmount. Example: 2 percent of 4000 is 80. Due type 2 uses
                                // LateFee as a flat amount, and any other type leaves 0.
                                if (!appliedpti.Result.EnableAging)//enableaging
                                {
                                    if (appliedpti.Result.DueTypeId == 1)
                                        discountamount = pterm.Result.ApplyOnAmount ? (appliedpti.Result.LateFee * assessableamount) / 100 : (appliedpti.Result.LateFee * remainingAmount) / 100; //percentage
                                    else if (appliedpti.Result.DueTypeId == 2)
                                    {
                                        discountamount = appliedpti.Result.LateFee; //flat
                                    }
                                }
                                else
                                {
                                    if (appliedpti.Result.LateFee > 0M)
                                    {
                                        // With aging and a positive rate, the days left in
                                        // LateTenure are charged. Example: tenure 30, 10 days
                                        // elapsed, rate 12 and 10000 remaining give 20 × 12 ×
                                        // 10000 / 36500 ≈ 65.75 before rounding.
                                        discountamount = (appliedpti.Result.LateTenure - days) * appliedpti.Result.LateFee * remainingAmount / 36500; // (Days) X Interest Rate X Amount / 36500
                                    }
                                    else
                                    {
                                        // Here days is recounted from the due date. The DueDays
                                        // stored below then holds days past due rather than days
                                        // since the invoice.
                                        days = paydate.Subtract(DueDate).Days;
                                        discountamount = days * appliedpti.Result.LateFee * remainingAmount / 36500; // (Days) X Interest Rate X Amount / 36500
                                    }
                                }

                                // Rounding uses the request's settings. The same value is written
                                // to both the item and its allocation.
                                discountamount = RoundHelper.AwayFromZero(srequest, discountamount);
                                payitem.JournalAlloc.DiscountAmount = discountamount;
                                payitem.DiscountAmount = discountamount;
                                payitem.JournalAlloc.DueDays = days;
                            }
                        }
                    }
                    tItems.Add(payitem);
                }
                else if (ControlType == "Dues" && !iswallet)
                {
                    // The same rule as in wallet mode drops fully used rows from dues.
                    if (alloc.TotalAmount - adjustedAmount == 0 && (PaymentId == 0 || (alloc.RefJournalId != PaymentId && alloc.RefJournalId != 0)))
                        continue;
                    DateTime _date = alloc.JournalDate.Date;
                    DateTime _payDate = paydate.Date;
                    TimeSpan timeDiff = _payDate - _date;
                    int _days = timeDiff.Days;
                    // Dues items also carry TDS, the exchange-rate difference and the four
                    // configured ledgers, so that discount, fine, TDS and exchange differences can
                    // be posted from each line.
                    Payment payitem = new Payment
                    {
                        Amount = 0m,
                        DiscountAmount = alloc.DiscountAmount,
                        TDSAmount = alloc.TDSAmount,
                        JournalId = 0,
                        JournalAlloc = new JournalAlloc
                        {
                            JournalAllocId = 0,
                            JournalId = alloc.JournalId,
                            JournalNo = alloc.JournalNo,
                            JournalDate = alloc.JournalDate,
                            RefNo = string.IsNullOrEmpty(alloc.JournalRefNo) ? (string.IsNullOrEmpty(alloc.RefNo) ? "NA" : alloc.RefNo) : alloc.JournalRefNo,
                            TotalAmount = alloc.TotalAmount,
                            AdjustedAmount = adjustedAmount,
                            ClearanceAmount = alloc.ClearanceAmount,
                            DiscountAmount = alloc.DiscountAmount,
                            TDSAmount = alloc.TDSAmount,
                            AllocTypeId = alloc.AllocTypeId,
                            Credit = alloc.Credit == 0m ? 0m : alloc.Credit - adjustedAmount,
                            Debit = alloc.Debit == 0m ? 0m : alloc.Debit - adjustedAmount,
                            RefAllocId = alloc.JournalAllocId,
                            JournalTypeName = alloc.JournalTypeName,
                            ExchangeRateDifference = alloc.ExchangeRateDifference,
                            DueDays = _days,
                            OperatorType = alloc.OperatorType
                        },
                        IsWallet = iswallet,
                        DiscountAccountId = discountAccountId,
                        TDSAccountId = tdsAccountId,
                        PenalityAccountId = penalityAccountId,
                        ForeignExchangeAccountId = foreignExchangeAccountId,
                        DiscountAccountName = discountAccountName,
                        TDSAccountName = tdsAccountName,
                        PenalityAccountName = penalityAccountName,
                        ForeignExchangeAccountName = ForeignExchangeAccountName
                    };
                    decimal discountamount = 0;
                    // Rows with journal id 0, or with no matching invoice row, skip this lookup
                    // and are still added.
                    if (alloc.JournalId != 0)
                    {
                        Select select = new Select()
                            .Columns(inv_columns_with_status)
                            .From("galmeliotransact_invoices")
                            .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
                            .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid", "galmeliocmn_lobs.lobid"))
                            .LeftOuterJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
                            .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid", "unibase_stages.stageid"))
                            .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                            .Where(inv_filter)
                            .Where("invoiceid", alloc.JournalId);
                        List<Parameter> param = select.GetParameters(SqlDialect.Default());
                        DataTable invoiceInfo = await GetDataTableAsync(srequest, select, param);
                        if (invoiceInfo.Rows.Count != 0)
                        {
                            // Line of business, TCS, conversion rate and currency come from the
                            // invoice. Convert.ToDecimal on tcsamount expects a numeric value in
                            // that column.
                            payitem.LobId = Convert.ToInt64(invoiceInfo.Rows[0]["lobid"].ToString());
                            payitem.TCSAmount = Convert.ToDecimal(invoiceInfo.Rows[0]["tcsamount"].ToString());

                            payitem.LobName = invoiceInfo.Rows[0]["lobname"].ToString();
                            payitem.LobShortCode = "";
                            payitem.JournalAlloc.TotalAmount = payitem.JournalAlloc.TotalAmount;
                            payitem.ConversionRate = Convert.ToDecimal(invoiceInfo.Rows[0]["conversionrate"].ToString());
                            payitem.CurrencyId = Convert.ToInt64(invoiceInfo.Rows[0]["currencyid"].ToString());
                            DateTime invdate = Convert.ToDateTime(invoiceInfo.Rows[0]["invoicedate"].ToString());
                            // DueDays is set from the invoice date even for items that the status
                            // check then drops.
                            int days = paydate.Subtract(invdate).Days;
                            int invoiceStatusId = Convert.ToInt32(invoiceInfo.Rows[0]["invoicestatusid"]);
                            List<int> iStatus = new List<int> { (int)GLOBALIDS.OVERDUEINVOICE, (int)GLOBALIDS.NEWINVOICE, (int)GLOBALIDS.PART_PAID_INVOICE };
                            int validInvoice = iStatus.FindIndex(x => x == invoiceStatusId);
                            int dueDays = days;
                            payitem.JournalAlloc.DueDays = dueDays;
                            // A due whose invoice is not new, part paid or overdue is dropped here,
                            // after its fields have already been filled in.
                            if (validInvoice == -1)
                                continue;
                        }
                    }
                    // Late fees are computed only for new payments, with the same formulas as in
                    // wallet mode.
                    if (PaymentId == 0)
                    {
                        Select select = new Select()
                        .Columns(inv_columns)
                        .From("galmeliotransact_invoices")
                        .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
                        .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid", "galmeliocmn_lobs.lobid"))
                        .LeftOuterJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
                        .Where(inv_filter)
                        .Where("invoiceid", alloc.JournalId);
                        List<Parameter> param = select.GetParameters(SqlDialect.Default());
                        DataTable invoiceInfo = await GetDataTableAsync(srequest, select, param);
                        if (invoiceInfo.Rows.Count != 0)
                        {
                            DateTime invdate = Convert.ToDateTime(invoiceInfo.Rows[0]["invoicedate"].ToString());
                            DateTime _pinvdate = invdate.Date; ;
                            DateTime _rpayDate = paydate.Date;
                            TimeSpan _timeDiff = _rpayDate - _pinvdate;
                            int days = _timeDiff.Days;
                            SelectResponse<PaymentTerm> pterm = await ptManager.GetPaymentTermAsync(srequest, Convert.ToInt64(invoiceInfo.Rows[0]["paymenttermid"].ToString()));
                            SelectResponse<PaymentTermItem> appliedpti = await ptManager.GetPaymentTermItemAsync(srequest, Convert.ToInt64(invoiceInfo.Rows[0]["paymenttermid"].ToString()), days);
                            decimal TotalAmount = Convert.ToDecimal(invoiceInfo.Rows[0]["totalamount"].ToString());
                            decimal paidamount = Convert.ToDecimal(invoiceInfo.Rows[0]["paidamount"].ToString());
                            decimal clearanceamount = Convert.ToDecimal(invoiceInfo.Rows[0]["clearanceamount"].ToString());
                            decimal assessableamount = Convert.ToDecimal(invoiceInfo.Rows[0]["assessableamount"].ToString());
                            DateTime DueDate = Convert.ToDateTime(invoiceInfo.Rows[0]["duedate"].ToString());
                            long CurrencyId = Convert.ToInt64(invoiceInfo.Rows[0]["currencyid"].ToString());
                            decimal ConversionRate = Convert.ToDecimal(invoiceInfo.Rows[0]["conversionrate"].ToString());
                            decimal remainingAmount = TotalAmount - (paidamount + clearanceamount);
                            // dueDays is captured before days may be recounted from the due date.
                            // Dues items therefore always report days since the invoice.
                            int dueDays = days;
                            // Only the applied term item is checked for null here. pterm.Result is
                            // read on the percentage branch.
                            if (appliedpti.Result != null)
                            {
                                if (!appliedpti.Result.EnableAging)//enableaging
                                {
                                    if (appliedpti.Result.DueTypeId == 1)
                                        discountamount = pterm.Result.ApplyOnAmount ? (appliedpti.Result.LateFee * assessableamount) / 100 : (appliedpti.Result.LateFee * remainingAmount) / 100; //percentage
                                    else if (appliedpti.Result.DueTypeId == 2)
                                    {
                                        discountamount = appliedpti.Result.LateFee; //flat
                                    }
                                }
                                else
                                {

                                    if (appliedpti.Result.LateFee > 0M)
                                    {
                                        discountamount = (appliedpti.Result.LateTenure - days) * appliedpti.Result.LateFee * remainingAmount / 36500; // (Days) X Interest Rate X Amount / 36500
                                    }
                                    else
                                    {
                                        days = paydate.Subtract(DueDate).Days;
                                        discountamount = days * appliedpti.Result.LateFee * remainingAmount / 36500; // (Days) X Interest Rate X Amount / 36500
                                    }
                                }
                                discountamount = RoundHelper.AwayFromZero(srequest, discountamount);
                                payitem.JournalAlloc.DiscountAmount = discountamount;
                                payitem.DiscountAmount = discountamount;
                                // In dues mode the term item's late-fee type, the currency and the
                                // conversion rate are also copied onto the item.
                                payitem.PaymentTermMode = appliedpti.Result.LateFeeTypeId;
                                payitem.ConversionRate = ConversionRate;
                                payitem.CurrencyId = CurrencyId;
                                payitem.JournalAlloc.DueDays = dueDays;
                            }
                        }
                    }
                    tItems.Add(payitem);
                }
            }
            // When editing, each saved allocation of the payment is folded into the list so the
            // form shows what the payment already applied.
            if (PaymentId != 0)
            {
                SelectRequest SRequest = SelectRequest.FromRequest(srequest);
                Exp newexp = Exp.Eq(JournalAlloc.Property.JournalId.ToString(), PaymentId);
                SRequest.SortBy(new SortList { new Sort("JournalDate", SortOrder.Asc) });
                SRequest.Filter(newexp);
                SelectResponse<List<JournalAlloc>> list1 = await voucherManager.GetJournalAllocsAsync(SRequest); // with allocations
                foreach (JournalAlloc alloc in list1.Result)
                {
                    // Against allocations on the payment are skipped. Only the rows that point at
                    // a settled item are merged.
                    if (alloc.AllocTypeId == (int)JournalAlloc.AllocTypes.Against)
                        continue;
                    // This is what has been applied so far to the referenced item, including this
                    // payment's share.
                    decimal adjustedAmount = alloc.RefAdjustmentAmount + alloc.RefClearanceAmount + alloc.RefDiscountAmount;
                    // The match is on the referenced journal, and the first item found is used.
                    Payment payitem = tItems.Find(p => p.JournalAlloc.JournalId == alloc.RefJournalId);
                    DateTime paymentDate = alloc.JournalDate;
                    int days = paydate.Subtract(paymentDate).Days;
                    if (payitem != null)
                    {
                        payitem.JournalAlloc.JournalAllocId = alloc.JournalAllocId;
                        payitem.JournalAlloc.RefAllocId = alloc.RefAllocId;
                        payitem.Amount = alloc.TotalAmount;
                        payitem.DiscountAmount = alloc.DiscountAmount;
                        payitem.TDSAmount = alloc.TDSAmount;
                        payitem.PaymentItemId = alloc.JournalAllocId;
                        // This payment's amount is added back onto the open side, so the line
                        // shows the balance as it was before the payment.
                        if (payitem.JournalAlloc.Debit > 0m)
                            payitem.JournalAlloc.Debit += alloc.TotalAmount;
                        else
                            payitem.JournalAlloc.Credit += alloc.TotalAmount;
                        // This payment's own contribution is removed from the applied total.
                        // Example: applied 720 with this allocation's total 400 and discount 20
                        // leaves 300 applied by others.
                        adjustedAmount = adjustedAmount - alloc.TotalAmount - alloc.DiscountAmount - alloc.TDSAmount;
                        payitem.JournalAlloc.AdjustedAmount = adjustedAmount;
                        payitem.CurrencyId = alloc.CurrencyId;
                        payitem.ConversionRate = alloc.ConversionRate;
                    }
                    else
                    {
                        // When the referenced item is not in the list, it is rebuilt from the
                        // allocation's ref fields. IsWallet is set only for payment type 1 with a
                        // credit on the referenced side.
                        payitem = new Payment
                        {
                            Amount = alloc.TotalAmount,
                            DiscountAmount = alloc.DiscountAmount,
                            TDSAmount = alloc.TDSAmount,
                            JournalId = 0,
                            JournalAlloc = new JournalAlloc
                            {
                                JournalAllocId = alloc.JournalAllocId,
                                JournalId = alloc.RefJournalId,
                                JournalNo = alloc.RefJournalNo,
                                JournalDate = alloc.RefJournalDate,
                                RefNo = alloc.RefAllocNo,
                                TotalAmount = alloc.TotalAmount,
                                AdjustedAmount = adjustedAmount - alloc.TotalAmount,
                                ClearanceAmount = 0m,
                                DiscountAmount = 0m,
                                AllocTypeId = alloc.RefAllocTypeId,
                                Credit = alloc.Credit == 0m ? 0m : alloc.Credit - adjustedAmount,
                                Debit = alloc.Debit == 0m ? 0m : alloc.Debit - adjustedAmount,
                                RefAllocId = alloc.RefAllocId,
                                TDSAmount = alloc.TDSAmount,
                                ExchangeRateDifference = alloc.ExchangeRateDifference,
                                OperatorType = alloc.OperatorType
                            },
                            IsWallet = PaymentType == 1 && alloc.RefCredit > 0m
                        };
                        if (alloc.JournalId != 0)
                        {
                            SelectResponse<Invoices.Infos.Invoice> invoiceInfo = await invManager.GetInvoiceAsync(srequest, alloc.JournalId);
                            if (invoiceInfo.Result != null)
                            {
                                payitem.LobId = invoiceInfo.Result.LobId;
                                payitem.LobName = invoiceInfo.Result.LobName;
                            }
                        }
                        // The built item replaces any entry with the same allocation id, and is
                        // added even when nothing was removed.
                        int deleted = tItems.RemoveAll(p => p.JournalAlloc.JournalAllocId == alloc.JournalAllocId);
                        tItems.Add(payitem);
                    }
                }
            }
            // Every item is built with JournalId 0, so the first key ties and the list ends up
            // ordered by journal date. Earlier order is kept within a date.
            List<Payment> sortedlist = tItems.Select(p => p).OrderByDescending(x => x.JournalId).ThenBy(x => x.JournalAlloc.JournalDate).ToList();
            //Get Contact wise Currency Id
            IOrganizationManager organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            // The contact's target currency, or 0 when none is found, overwrites every item's
            // currency, including ones taken from invoices or saved allocations.
            SelectResponse<Unibase.Platform.Currencies.Infos.CurrencyConversion> contactInfo = await organizationManager.GetCurrencyConversionByOrganizationAsync(srequest, ContactId);
            long CurrencyId_ = 0;
            if (contactInfo.Result != null)
            {
                CurrencyId_ = Convert.ToInt64(contactInfo.Result.ToCurrencyId);
            }
            Payment paymentInfo = new Payment();
            paymentInfo.CurrencyId = CurrencyId_;
            foreach (var item in sortedlist)
            {
                item.CurrencyId = CurrencyId_;
            }
            var response = new SelectResponse<List<Payment>> { Result = sortedlist };
            return response;
        }
    }
}
