/*
 * Reads line-of-business ledger settings and ledger journal entries for a branch. It builds filter
 * expressions and hands them to a select request before the base manager's list or single-row
 * fetch runs. The journal entry list endpoint parses its date range, optionally looks up the
 * ledger contact's address and the current branch's company details, and adds a search term,
 * sorting and paging. It then delegates to GetJournalEntriesAsync for the filtered rows and
 * flattens them into string-cell paged rows. A separate raw SQL count supplies the total when the
 * list fetch reports none, and both journal methods take the branch id from the identity's
 * "branchid" setting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Linq;
using System;

using Unibase.Core;
using System.Linq.Expressions;
using Unibase.Platform.DataSources;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Accounting;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Companies.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform;
using System.Globalization;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data.Helpers;
using Unibase.Data;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM;


namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {
        /// <summary>
        /// The branch filter is always applied, but the line-of-business filter is added only when
        /// lobId is nonzero. Passing 0 therefore returns the settings of every line of business in
        /// that branch.
        /// </summary>
        public async Task<SelectResponse<List<LobLedgerSetting>>> GetLobLedgerSettingsAsync(SelectRequest request, long lobId, long branchid)
        {
            Exp exp = Exp.Eq(LobLedgerSetting.Property.BranchId.ToString(), branchid);
            if (lobId != 0)
                exp &= Exp.Eq(LobLedgerSetting.Property.LobId.ToString(), lobId);
            // The combined expression is attached to the request so that GetListAsync selects only
            // the matching settings rows.
            request.Filter(exp);
            SelectResponse<List<LobLedgerSetting>> data = await GetListAsync<LobLedgerSetting>(request);
            return data;
        }

        [SelectMethod(ApiName = "getlobledgersetting",
          MethodName = "getlobledgersetting",
          ModuleName = "ledgers",
          UniqueName = "galmelio_transact_ledgers_getlobledgersetting",
          PackageName = "galmelio",
          AppName = "transact",
          ParamName1 = "lobid",
          ParamName2 = "settingname",
          ParamName3 = "branchid",
          Description = "getlobledgersetting")]
        public async Task<SelectResponse<LobLedgerSetting>> GetLobLedgerSettingAsync(SelectRequest request, long LobId, string settingName, long BranchId)
        {
            // All three criteria are joined with AND. Unlike the list method, a LobId of 0 is
            // matched literally here rather than dropping the filter.
            Exp exp = Exp.Eq(LobLedgerSetting.Property.LobId.ToString(), LobId);

            exp &= Exp.Eq(LobLedgerSetting.Property.BranchId.ToString(), BranchId);
            exp &= Exp.Eq(LobLedgerSetting.Property.SettingName.ToString(), settingName);
            request.Filter(exp);
            SelectResponse<LobLedgerSetting> data = await GetSingleAsync<LobLedgerSetting>(request);
            return data;
        }

        /// <summary>
        /// Runs the database function fn_getledgergroupsbyparentid with ParentID written directly
        /// into the SQL text. The execution result is wrapped in a success response with a fixed
        /// message.
        /// </summary>
        public async Task<ActionResponse> SaveLedgerGroupsByParentIdAsync(ActionRequest request, long LedgerGroupid, long ParentID)
        {
            var parameters = new List<Parameter>();
            // The action request is converted to a select request because GetConnectionAsync is
            // called with a select request.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            parameters.Add(new Parameter("p_parentid", ParentID));
            var sql = "select * from fn_getledgergroupsbyparentid(" + ParentID + ")";
            var result =await _dbContext.ExecuteAsync(GetConnectionAsync(srequest), sql, InstructionType.TsqlStatement);
            return ActionResponse.CreateSuccessResponse("child LedgerGroups Saved Successfully.", result);
        }

        [SelectMethod(ApiName = "get ledger journal entry list",
         MethodName = "getledgerjournalentrylist",
         ModuleName = "ledgers",
         UniqueName = "galmelio_transact_ledgers_getledgerjournalentrylist",
         PackageName = "galmelio",
         AppName = "transact",
         ParamName1 = "ledgerid",
         ParamName2 = "fromdate",
         ParamName3 = "todate",
         ParamName4 = "portalgroupwise",
         ParamName5 = "page",
         ParamName6 = "rows",
         ParamName7 = "term",
         Description = "get ledger journal entry list")]
        public async Task<SelectResponse<LedgerJournalEntry.PagedList>> GetLedgerJournalEntryListAsync(SelectRequest request, long ledgerid, string FromDate, string ToDate, bool PortalGroupWise, int page, int rows, string term)
        {
            LedgerJournalEntry.PagedList pagedlist = new LedgerJournalEntry.PagedList();
            // Both date strings must be exactly a four-digit year, two-digit month and two-digit
            // day separated by hyphens. ParseExact throws a FormatException for any other shape.
            string dateFormat = "yyyy-MM-dd";
            DateTime From = DateTime.ParseExact(FromDate, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            DateTime To = DateTime.ParseExact(ToDate, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            // These three strings stay empty unless ledgerid is nonzero and the lookups find data.
            // The same values are then copied into every returned row.
            string ledgerAddress = "";
            string companyName = "";
            string companyAddress = "";
            ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            IOrgContactManager contactManager = DependencyConfig.Resolve<IOrgContactManager>();
            IAddressManager AddressManager = DependencyConfig.Resolve<IAddressManager>();
            if (ledgerid != 0)
            {
                var LedgerInfo = await GetLedgerAsync(request, ledgerid);
                if (LedgerInfo.Result.ContactId != 0)
                {
                    var contactinfo = await contactManager.GetOrgContactAsync(request, LedgerInfo.Result.ContactId);
                    if (contactinfo.Result != null)
                    {
                        // The value passed here is the contact's DefaultAddressId, taken from the
                        // contact record fetched above.
                        var ledgerAddressInfo = await AddressManager.GetDefaultAddressByContactIdAsync(request, contactinfo.Result.DefaultAddressId);
                        if (ledgerAddressInfo.Result != null)
                        {
                            // The address name and both address lines are joined with no separator
                            // between them.
                            ledgerAddress = ledgerAddressInfo.Result.AddressName + ledgerAddressInfo.Result.Addressline1 + ledgerAddressInfo.Result.Addressline2;
                        }
                    }
                }
                ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                // The branch is read from the identity's "branchid" setting. It falls back to 0
                // when the identity has no settings.
                long branchid = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);
                var portalInfo = await companyManager.GetBranchAsync(request, branchid);
                if (portalInfo.Result != null)
                {
                   companyName = portalInfo.Result.CompanyName;
                    companyAddress = portalInfo.Result.AddressName + portalInfo.Result.AddressLine1 + portalInfo.Result.AddressLine2;
                }

            }
            LedgerManager manager = DependencyConfig.Resolve<LedgerManager>();
            // A fresh request shares the caller's transaction and identity. Filters, sorts and
            // paging set below start empty rather than inheriting the caller's.
            SelectRequest SelectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            Exp exptrem = SelectRequest.Filter();
            // The term filter is skipped when the term is empty or is the literal text "undefined"
            // or "null".
            if (!string.IsNullOrEmpty(term) && term != "undefined" && term != "null")
            {
                // All spaces are removed first, so a term such as "JV 12" is searched as "JV12".
                if (term != null) term = term.Replace(" ", "");
                exptrem &= Exp.Like(LedgerJournalEntry.Property.JournalNofilter.ToString(), term);
                // The term matches either the journal number or the branch name through a LIKE
                // comparison.
                exptrem |= Exp.Like(LedgerJournalEntry.Property.BranchName.ToString(), term);
                int numericValue;
                // A term that parses as an Int32, such as "500", also matches rows whose credit or
                // debit equals 500. A term like "500.5" fails the parse and adds no amount match.
                bool isNumber = Int32.TryParse(term, out numericValue);
                if (isNumber)
                {
                    exptrem |= Exp.Eq(LedgerJournalEntry.Property.Credit.ToString(), Convert.ToDecimal(term));
                    exptrem |= Exp.Eq(LedgerJournalEntry.Property.Debit.ToString(), Convert.ToDecimal(term));
                }
                SelectRequest.Filter(exptrem);
            }
            SortList createdDateSort = new SortList();
            // Four SortBy calls are made in turn: created date descending, then journal id,
            // journal type and journal date ascending. The final order depends on how SortBy
            // combines successive calls.
            createdDateSort.Add(new Sort("createddate", SortOrder.Descending));
            SelectRequest.SortBy(createdDateSort);
            // Paging is applied only when rows is positive, so rows of 0 requests all matches. The
            // page and size are written both through SetPaging and into the request settings.
            if (rows > 0)
            {
                SelectRequest.SetPaging(page, rows);
                SelectRequest.GetSettings().PageIndex = page;
                SelectRequest.GetSettings().PageSize = rows;
            }
            SortList journalIdSort = new SortList();
            journalIdSort.Add(new Sort(LedgerJournalEntry.Property.JournalId.ToString(), SortOrder.Ascending));
            SelectRequest.SortBy(journalIdSort);
            SortList journalTypeSort = new SortList();
            journalTypeSort.Add(new Sort(LedgerJournalEntry.Property.JournalTypeId.ToString(), SortOrder.Ascending));
            SelectRequest.SortBy(journalTypeSort);
            SortList journalDateSort = new SortList();
            journalDateSort.Add(new Sort(LedgerJournalEntry.Property.JournalDate.ToString(), SortOrder.Ascending));
            SelectRequest.SortBy(journalDateSort);
            SelectResponse<List<LedgerJournalEntry>> InfoList = await  GetJournalEntriesAsync(SelectRequest, ledgerid, From, To, PortalGroupWise, page);
             SelectResponse<LedgerJournalEntry.PagedList> selectres = new SelectResponse<LedgerJournalEntry.PagedList>();
            // Each entry becomes a PagedRow whose Id is the JournalId. The cell order is
            // positional, so consumers read by index. Index 3 holds the cheque number when it is
            // non-empty, otherwise the journal reference number. Indexes 15 to 17 hold the ledger
            // address, company name and company address shared by all rows.
            var resultrows = InfoList.Result.Select(info => new LedgerJournalEntry.PagedRow
            {
                Id = info.JournalId,
                Cells = new[] { info.JournalId.ToString(), info.JournalNo, info.JournalDate.ToString(), 
                info.ChequeNo != "" && info.ChequeNo != null ? info.ChequeNo : info.JournalRefNo, info.Credit.ToString(), info.Debit.ToString(),
                info.AccountName, info.JournalStatusId.ToString(), info.Description,info.FirstLedgerName ,info.ContactId.ToString(), info.JournalTypeId.ToString(), info.JournalTypeName ,
                info.LedgerId.ToString(), info.SecLedgerName,ledgerAddress,companyName,companyAddress,info.SystemNotes,info.JournalEntryId.ToString(),info.FirstLedgerId.ToString(),info.SecondLedgerId.ToString(),info.SecondLedgerName}
            }).ToList();
            pagedlist._rows = resultrows;
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            // Counts joined journal and entry rows for this ledger whose journal date falls
            // between the two raw date strings. This query applies no status or search term
            // condition.
            var select = "select coalesce(count(*),0) as totalrecords " +
                " from galmeliotransact_journals j inner join galmeliotransact_journalentries je " +
                "  on j.JournalId = je.JournalId left join galmeliotransact_ledgers l on l.LedgerId = je.LedgerId " +
                " where l.ledgerid=" + ledgerid + " " +
                 " and  date(j.journaldate) between  date('" + FromDate + "') " +
                 " and  date('" + ToDate + "') ";
            DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(SelectRequest), select, InstructionType.TsqlStatement);
            int Totalrecrd = 0;
            // Totalrecrd stays 0 when the query returns no table or no row.
            if (dt != null)
            {
                if (dt.Rows.Count != 0)
                {
                    Totalrecrd = Convert.ToInt32(dt.Rows[0]["totalrecords"].ToString());
                }
            }
            // The raw count is used only when the list fetch reported a total of zero but still
            // returned rows. For example, a reported total of 0 with 20 rows and a count of 137
            // gives 137. Otherwise the list's own total is kept.
            if (InfoList.TotalRecords == 0 && InfoList.Result.Count > 0)
            {
                InfoList.TotalRecords = Totalrecrd;
            }

            pagedlist._totalRecords = Convert.ToInt32(InfoList.TotalRecords);
            selectres.Result = pagedlist;
            return selectres;
        }
        /// <summary>
        /// Narrows the caller's filter to entries of one ledger within the date range whose journal
        /// status is Approved or Available. It excludes entries whose IsOrderStatus is "1" and can
        /// optionally limit results to branches of the current company.
        /// </summary>
        public async Task<SelectResponse<List<LedgerJournalEntry>>> GetJournalEntriesAsync(SelectRequest request, long LedgerId, DateTime FromDate, DateTime ToDate, bool BranchGroupWise, int page)
        {
            // All three expressions start from the request's existing filter, so a search term set
            // by the caller is kept in each of them.
            Exp exp = request.Filter();
            Exp exper1 = request.Filter();
            Exp exper2 = request.Filter();
            exper1 &= Exp.Null(LedgerJournalEntry.Property.IsOrderStatus.ToString());
            exper2 &= !Exp.Eq(LedgerJournalEntry.Property.IsOrderStatus.ToString(), "1");
            // The separate NULL test is needed because in SQL a not-equal comparison against NULL
            // is not true. Rows with no IsOrderStatus would otherwise drop out, and combining both
            // branches keeps NULL and every value other than "1".
            exp &= Exp.Or(exper1, exper2);
            var journalStatusIds = new List<int>();
            journalStatusIds.Add(Convert.ToInt32(JournalStatus.Approved));
            journalStatusIds.Add(Convert.ToInt32(JournalStatus.Available));
            exp &= Exp.Eq(LedgerJournalEntry.Property.LedgerId.ToString(), LedgerId);
            // Between receives the parsed DateTime values, so the range is bounded by the start
            // and end instants they represent.
            exp &= Exp.Between(LedgerJournalEntry.Property.JournalDate.ToString(), FromDate, ToDate);
            exp &= Exp.In(LedgerJournalEntry.Property.JournalStatusId.ToString(), journalStatusIds);
            // When branch-group mode is on, entries are limited to branches that belong to the
            // same company as the current branch.
            if (BranchGroupWise)
            {
                Exp exp2 = request.Filter();
                long branchid = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);
                var sql = "select b1.BranchId from galmeliocrm_branches b1 inner join galmeliocrm_branches b2 on b1.CompanyId=b2.CompanyId where b2.BranchId=" + branchid + "";
                var cols = new string[] { "b1.BranchId" };
                exp2 &= Exp.Eq("b2.BranchId", branchid);
                // The subquery self-joins the branches table on CompanyId and returns every
                // b1.BranchId whose company matches branch b2. For example, if the current branch
                // 7 belongs to a company with branches 7, 8 and 9, entries from all three pass.
                Select sql1 = new Select("galmeliocrm_branches b1").Columns(cols).InnerJoin("galmeliocrm_branches b2", Exp.EqColumns("b1.CompanyId", "b2.CompanyId")).Where(exp2);
                exp &= Exp.In(LedgerJournalEntry.Property.BranchId.ToString(), sql1);
            }
            request.Filter(exp);
            SelectResponse<List<LedgerJournalEntry>> Ledgerjournallist = await GetListAsync<LedgerJournalEntry>(request);
            // The opening balance query runs only when the fetched page contains at least one
            // entry.
            if (Ledgerjournallist.Result.Count > 0)
            {
                string opnsql = "";
                opnsql = "";

                // Sums credit minus debit for this ledger over Approved or Available journals
                // dated before FromDate. For example, earlier credits of 1000 and debits of 400
                // give 600, and COALESCE yields 0 when no earlier entries exist.
                opnsql = "select  COALESCE(sum(galmeliotransact_journalentries.credit) - Sum(galmeliotransact_journalentries.debit),0) as openingbalance " +
                              " FROM galmeliotransact_journalentries" +
                              " JOIN galmeliotransact_journals ON  galmeliotransact_journalentries.journalid = galmeliotransact_journals.journalid" +
                              " JOIN galmeliotransact_ledgers  ON galmeliotransact_journalentries.ledgerid = galmeliotransact_ledgers.ledgerid " +
                              " LEFT JOIN galmeliotransact_journaltypes ON galmeliotransact_journals.journaltypeid = galmeliotransact_journaltypes.journaltypeid " +
                              " LEFT JOIN galmeliocrm_contactaddress ON galmeliotransact_journals.branchid = galmeliocrm_contactaddress.contactaddressid" +
                              " LEFT  JOIN galmeliocrm_contacts ON galmeliotransact_journalentries.contactid = galmeliocrm_contacts.contactid " +
                              " LEFT JOIN unibase_series ON galmeliotransact_journals.seriesid = unibase_series.seriesid  " +
                              " LEFT JOIN galmeliotransact_paymentmodes ON  galmeliotransact_paymentmodes.paymentmodeid = galmeliotransact_journalentries.paymentmodeid " +
                              " LEFT JOIN  galmeliotransact_banks ON galmeliotransact_journalentries.bankid = galmeliotransact_banks.bankid  " +
                              " where galmeliotransact_journals.journalstatusid in (" + (Convert.ToInt32(JournalStatus.Approved)) + "," + (Convert.ToInt32(JournalStatus.Available)) + ") and galmeliotransact_journalentries.ledgerid = " + LedgerId + " " +
                               " and JournalDate <'" + FromDate.ToString("yyyy/MM/dd") + "' fetch first 1 rows only ";
                List<Parameter> parameter = new List<Parameter>();
                IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(request), opnsql, InstructionType.TsqlStatement);
                string defaultBalance = "";
                // The opening balance falls back to 0 when there is no table, no row or an empty
                // value. The fallback branch uses defaultBalance, which is empty, so it also
                // yields 0.
                Decimal OpeningBal = dt != null && dt.Rows.Count > 0 ? string.IsNullOrEmpty(dt.Rows[0]["openingbalance"].ToString()) ? 0 : Convert.ToDecimal(dt.Rows[0]["openingbalance"]) : string.IsNullOrEmpty(defaultBalance) ? 0 : Convert.ToDecimal(defaultBalance);


                Decimal totalBalance = OpeningBal;
            }
            // The response returned is the one from GetListAsync. Its TotalRecords is what
            // GetLedgerJournalEntryListAsync checks before substituting its own count.
            return Ledgerjournallist;
        }
	  }
}
