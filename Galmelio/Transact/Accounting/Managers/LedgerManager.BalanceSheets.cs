/*
 * Handles ledger reporting data in five areas: fiscal-year closing balances, balance sheet group
 * ordering, listing of those groups, and lookup of a ledger or ledger group's parent. The
 * closing-balance method deletes and then reinserts rows for one date range inside a request
 * transaction. The group methods keep a per-report-type `index` column: new rows go after the
 * current maximum, and the reorder call rewrites every listed row with its 1-based position. The
 * two parent lookups query one combined set of group rows and ledger rows keyed by `childid`. One
 * returns it as JSON and the other as a single `LedgerParent`.
 */
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Text.Json;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : ILedgerManager
    {
        #region "fiscalyearcloasingbalance"
        /// <summary>
        /// Writes one closing-balance row per ledger for the given period, with the signed net
        /// balance split into a debit column and a credit column.
        /// </summary>
        [ActionMethod(ApiName = "Fiscal Year Closing Balance", AppName = "transact", Description = "Fiscal Year Closing Balance", UniqueName = "galmelio_transact_ledgers_fiscalyears_Closingbalance", MethodName = "savefiscalyearclosingbalance", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "fiscalyearid", ParamName2 = "fromdate", ParamName3 = "todate")]
        public async Task<ActionResponse<FiscalYear>>SaveFiscalYearClosingBalanceAsync(ActionRequest request,long Fiscalyearid,string fromdate, string todate)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // The delete and insert share this transaction, so a period is never left half rebuilt
            // when the request commits.
            using (RequestTransaction req = await request.BeginTransactionAsync())
            {
                
                 string dateFormat = "yyyy-MM-dd";

                 // ParseExact throws a FormatException for anything other than a `yyyy-MM-dd`
                 // string, such as "2023/04/01". The exception is thrown before any SQL runs.
                 DateTime From = DateTime.ParseExact(fromdate, dateFormat, CultureInfo.InvariantCulture);
                 DateTime to = DateTime.ParseExact(todate, dateFormat, CultureInfo.InvariantCulture);


                var _dbContext = DependencyConfig.Resolve<IDbContext>();

                string __TableName = "galmeliotransact_fiscalyearclosingbalance";
                string __Column = "Fiscalyearid";
                string __FromDateColumn = "FromDate"; 
                string __TODateColumn = "Todate"; 


                // Clears earlier rows for the exact same from/to pair, whatever their fiscal year
                // id, so rerunning the method replaces the period instead of duplicating it.
                string sql = "DELETE FROM " + __TableName + " WHERE " + __FromDateColumn + "=@FromDate "
         + " " + " " + " and " +
         " " + " " + __TODateColumn + "=@ToDate ";


                   List<Parameter> parameters = new List<Parameter>();

                parameters.Add(new Parameter("@FromDate",From));
                parameters.Add(new Parameter("@ToDate", to));
                var connection = this.GetConnectionAsync(request);
                await _dbContext.ExecuteAsync(connection, sql, InstructionType.Direct, parameters);

                // The left join from every ledger keeps ledgers with no qualifying journals, and
                // COALESCE turns their balance into 0 debit and 0 credit. Balance is credit minus
                // debit. With credits of 500 and debits of 800, the balance is -300, so debit is
                // stored as 300 and credit as 0. Only journals with status 2 or 4 dated between
                // the two inclusive dates are summed.
                string sql1 = "insert into galmeliotransact_fiscalyearclosingbalance(debit, credit, ledgerid, fromdate, todate, fiscalyearid) "
                    + " " + " " + "select case when COALESCE(balance.Balance,0)< 0 then - 1 * COALESCE(balance.Balance, 0) else 0 end as BalanceDebit,"
                    + " " + " " + " " + "case when COALESCE(balance.Balance,0)> 0 then COALESCE(balance.Balance,0) else 0 end as BalanceCredit,ml.ledgerid,@fromdate as fromdate,"
                    + " " + " " + " " + "@todate as todate,@Fiscalyearid  as fiscalyearid"
                              + " " + "from galmeliotransact_ledgers ml"
                            + " left join"
                    + " " + "(select galmeliotransact_ledgers.ledgerid, COALESCE(sum(Credit) - Sum(Debit), 0) as Balance"
                            + " " + "from unibase_series  RIGHT JOIN(galmeliotransact_journaltypes  JOIN(galmeliotransact_ledgers galmeliotransact_ledgers_1  JOIN(galmeliotransact_journalentries"
                             + " " + " JOIN galmeliotransact_journals ON galmeliotransact_journalentries.journalid = galmeliotransact_journals.journalid)"
                              + " " + "ON galmeliotransact_journalentries.ledgerid = galmeliotransact_ledgers_1.ledgerid "
                             + " " + "JOIN galmeliotransact_ledgers ON galmeliotransact_journalentries.ledgerid = galmeliotransact_ledgers.ledgerid "
                             + " " + "JOIN galmeliotransact_ledgergroups ON galmeliotransact_ledgers.ledgergroupid =  galmeliotransact_ledgergroups.ledgergroupid "
                             + " " + "JOIN galmeliotransact_ledgers galmeliotransact_ledgers_2 ON galmeliotransact_ledgers_2.ledgerid = galmeliotransact_journals.firstledgerid "
                             + " " + "JOIN galmeliotransact_ledgers galmeliotransact_ledgers_3 ON galmeliotransact_journals.secondledgerid = galmeliotransact_ledgers_3.ledgerid)"
                              + " " + "ON galmeliotransact_journaltypes.journaltypeid = galmeliotransact_journals.journaltypeid) ON unibase_series.seriesid = galmeliotransact_journals.seriesid"
                            + " " + "  where galmeliotransact_journals.journalstatusid in (2, 4)  and JournalDate between  @fromdate  and  @todate group by galmeliotransact_ledgers.ledgerid) balance"

                         + " " + " " + "on" + " " + "  " + " " + "ml.ledgerid = balance.ledgerid ";

                List<Parameter> parameter = new List<Parameter>();

                parameter.Add(new Parameter("@Fiscalyearid", Fiscalyearid));
                parameter.Add(new Parameter("@fromdate", From));
                parameter.Add(new Parameter("@todate", to));

                int returnvalue = await _dbContext.ExecuteAsync(connection, sql1, InstructionType.Direct, parameter);

                // Commits only a transaction this call opened. If a caller already had one
                // running, committing is left to that caller.
                if (req.StartedLocal)
                    await request.CommitTransactionAsync();


            }
            // Success is returned without checking `returnvalue`, and the result is null.
            return ActionResponse<FiscalYear>.CreateSuccessResponse(string.Empty, null);
        }
        #endregion fiscalyearcloasingbalance
        #region "ledgerbalancesheetgroups"
        /// <summary>
        /// Appends a balance sheet group at the end of the ordering for its report type. The index
        /// is one more than the current highest.
        /// </summary>
        public async Task<Unibase.Platform.Data.ActionResponse> SaveBalanceSheetGroupIndexAsync(ActionRequest request, ExpandoObject obj)
        {
            IDictionary<string, object> dictObj = obj;
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            // The dictionary indexers throw KeyNotFoundException if `ledgertypeid`,
            // `ledgergroupid` or `ReportTypeId` is absent. Note that the last key differs in case
            // from the others.
            var LedgerTypeid = Convert.ToInt64(Convert.ToString(dictObj["ledgertypeid"]));
            var LedgerGroupId = Convert.ToInt64(Convert.ToString(dictObj["ledgergroupid"]));
            var Reporttypeid= Convert.ToInt64(Convert.ToString(dictObj["ReportTypeId"]));

            List<Unibase.Data.Parameter> param = new List<Unibase.Data.Parameter>();
            Unibase.Data.Sql.Select select = new Unibase.Data.Sql.Select();
            param = new List<Parameter>();
            // A report type of 0 takes the maximum over all groups instead of a single report
            // type.
            if (Reporttypeid != 0)
            {
                select = new Unibase.Data.Sql.Select()
                   .Columns("coalesce(max(index),0) as indexnumber")
                   .From("galmeliotransact_balancesheetgroups")
                   .Where("reporttypeid", Reporttypeid);
                param.Add(new Parameter("@reporttypeid", Reporttypeid));
            }
            else
            {
                select = new Unibase.Data.Sql.Select()
                   .Columns("coalesce(max(index),0) as indexnumber")
                   .From("galmeliotransact_balancesheetgroups");
            }

            DataTable BalsheetDt =await GetDataTableAsync(sRequest,select,param);
            int MaxIndex = 0;
            if (BalsheetDt != null && BalsheetDt.Rows.Count > 0)
            {
                // COALESCE makes an empty table yield 0, so the first group gets index 1. Existing
                // indexes 1, 2 and 3 give 4. If no row comes back at all, MaxIndex stays 0.
                MaxIndex = Convert.ToInt32(BalsheetDt.Rows[0]["indexnumber"].ToString());
                MaxIndex = MaxIndex + 1;

            }

            var options = new EntityOptions();
            var dict = new System.Collections.Generic.Dictionary<string, object>();

            // Id 0 with IsNewEntity and IsIdentity asks the repository for an insert, with
            // `balsheetid` generated by the database.
            options.Id = 0;
            options.IsNewEntity = true;
            dict.Add("__IsNewEntity", true);
            dict.Add("__Id", 0);
            options.IsIdentity = true;
            options.PkColumn = "balsheetid";
            options.TableName = "galmeliotransact_balancesheetgroups";
            dict.Add("statusid", 1);
            dict.Add("balsheetid", 0);
            dict.Add("ledgertypeid", LedgerTypeid);
            dict.Add("index", MaxIndex);
            dict.Add("ledgergroupid", LedgerGroupId);
            dict.Add("reporttypeid", Reporttypeid);
            var srnoResult = await _repository.SaveAsync(request, options, dict);
            // Only an Error status is reported as failure. Any other status counts as saved.
            if (srnoResult.Status == ResponseStatus.Error)
            {
                return Unibase.Platform.Data.ActionResponse.CreateErrorResponse("417", $"Balance Sheet Not saved sucessfully");
            }
            return Unibase.Platform.Data.ActionResponse.CreateSuccessResponse($"Balance Sheet saved sucessfully", null);
        }
        /// <summary>
        /// Lists the groups of one report type in index order, joined to their ledger group names.
        /// </summary>
        [ActionMethod(ApiName = "get all balancesheets", AppName = "transact", Description = "all balance sheets", UniqueName = "galmelio_transact_ledgers_balancesheets", MethodName = "AllBalanceSheets", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "Reporttypeid")]
        public async Task<ActionResponse> GetAllBalanceSheetsAsync(ActionRequest arequest, long Reporttypeid)
        {
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The CASE has no ELSE, so a report type other than 1, 2 or 3 gives a null ReportType.
            // The inner join drops groups whose ledger group no longer exists.
            var select = new Unibase.Data.Sql.Select()
             .Columns("bsg.balsheetid,bsg.index,lg.groupname,CASE WHEN bsg.reporttypeid ='1' THEN 'Is Balance Sheet' "
                      + "" + " " + "WHEN bsg.reporttypeid = '2' THEN 'Is Trial Balance' "
                   + "" + " " + "  WHEN bsg.reporttypeid = '3' THEN 'Is Profit And Loss' End as ReportType ")
             .OrderBy("bsg.index", true)
             .From("galmeliotransact_balancesheetgroups bsg")
             .InnerJoin("galmeliotransact_ledgergroups lg", Exp.EqColumns("bsg.ledgergroupid", "lg.ledgergroupid"))
             .Where("bsg.reporttypeid", Reporttypeid);

            List<Unibase.Data.Parameter> Parameters = new List<Unibase.Data.Parameter>();

            Parameters.Add(new Parameter("@bsg.reporttypeid", Reporttypeid));

            string sqlQuery = select.ToString();

            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(arequest), sqlQuery, InstructionType.Direct, Parameters);

            // The table goes back as JSON text in Result. An empty table still returns a normal
            // response.
            return new ActionResponse()
            {
                Result = JsonHelper.ToJson(dt)
            };
        }

        /// <summary>
        /// Renumbers groups from an ordered list of ids, so that the list position becomes the
        /// stored index.
        /// </summary>
        [ActionMethod(ApiName = "updatebalancesheets", AppName = "transact", Description = "update balance sheets", UniqueName = "galmelio_transact_ledgers_updatebalancesheets", MethodName = "UpdateBalSheetIndexes", ModuleName = "ledgers", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdateBalSheetIndexesAsync(ActionRequest request, ExpandoObject BalSheetIds)
        {
            var obj = BalSheetIds as IDictionary<string, object>;
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            // `balsheetids` must hold a JSON integer array. A JSON `null` deserializes to null and
            // is treated like an empty array.
            var values = JsonSerializer.Deserialize<int[]>(Convert.ToString(obj["balsheetids"]));
            int IdLength = values != null ? values.Length : 0;
            if (IdLength > 0)
            {
                // Joining and splitting again reproduces the same integers in the same order.
                string Ids = String.Join(", ", values);
                int[] resultArray = Ids.Split(',').Select(s => Int32.Parse(s.Trim())).ToArray();

                var _ReportTypeId = Convert.ToInt32(Convert.ToString(obj["reporttypeid"]));
                int value = 1;
                // Positions are 1-based. With [7, 3, 9], group 7 gets index 1, group 3 gets 2 and
                // group 9 gets 3. Ids not in the list keep their old index.
                foreach (var val in resultArray)
                {
                    int ids = Convert.ToInt32(val);
                    int g = value;

                    List<Unibase.Data.Parameter> param = new List<Unibase.Data.Parameter>();
                    param.Add(new Parameter("@balsheetid", ids));
                    param.Add(new Parameter("@indexno", g));

                    var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                    string sql = "update galmeliotransact_balancesheetgroups set index = @indexno where balsheetid = @balsheetid";

                    // Each row is updated by its own statement with no transaction opened here. An
                    // exception midway leaves the earlier rows already renumbered.
                    var dtUpdate = await _dbContext.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Direct, param);

                    value = value + 1;


                }
                return Unibase.Platform.Data.ActionResponse.CreateSuccessResponse($"Balance Sheet Indexes Updated sucessfully", null);
            }
            // An empty or missing id list is reported as an error and changes nothing.
            return Unibase.Platform.Data.ActionResponse.CreateErrorResponse("error", $"Balance Sheet Indexes Not Updated sucessfully");


        }
        #endregion ledgerbalancesheetgroups

        /// <summary>
        /// Looks up the parent of a ledger group or ledger whose id equals Parentid, and returns
        /// the rows as JSON.
        /// </summary>
        public async Task<SelectResponse> GetLedgerChildAndParentsDataAsync(SelectRequest sRequest, long Parentid)
        {

            var _dbContext = DependencyConfig.Resolve<IDbContext>();

            // The inner union has two parts. Group rows use the ledger type as parent when
            // parentid is 0, otherwise the parent group. Ledger rows use their group as parent and
            // the group name as Particulers. Because both parts share the `childid` column, one id
            // can match a group row and a ledger row at the same time. Parentid is concatenated
            // into the text, not passed as a parameter.
            string select = " select * from (select lg.LedgerGroupId as childid,case when ParentId = 0 then lg.ledgertypeid else lg.parentid end  as ParentId"
            + " " + " " + " " + " " + ", ( select groupname from galmeliotransact_LedgerGroups"
            + " " + " " + "where ledgergroupid=  ( select case when parentid=0 then ledgergroupid else parentid end  from galmeliotransact_LedgerGroups "
            + " " + " " + "where ledgergroupid= lg.parentid )"
          + " " + " " + "  " + " "+ "union"
          + " " + " " + " " + "select ledgertypename from galmeliotransact_Ledgertypes where ledgertypeid = (select ledgertypeid from"
           + " " + " " + " " +  "galmeliotransact_LedgerGroups where ledgergroupid=  "+Parentid +"  and parentid=0 )"
            + " " + " " + "  ) as Particulers"
          + " " + " " + " " + " " + "from galmeliotransact_LedgerGroups lg"
            + " " + " " + "union"
            + " " + " " + "select l.LedgerId as childid ,l.ledgergroupid as ParentId,blg.groupname as Particulers "
            + " " + " " + " " + "from galmeliotransact_ledgers l"
            + " " + " " + "  " + " " + "   inner join galmeliotransact_LedgerGroups blg on blg.ledgergroupid=l.ledgergroupid ) m"
            + " " + " " + "where m.childid =" + Parentid + " ";

            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(sRequest), select, InstructionType.Direct, null);

            var tabledata = JsonHelper.ToJson(dt);

            // The JSON from JsonHelper is serialized again before being put into the response's
            // Result.
            var json = JsonSerializer.Serialize(tabledata);

            var s = new SelectResponse();

            s.Result = json;

            return s;
        }

        /// <summary>
        /// Resolves the immediate parent of an id and returns only the first matching row as a
        /// LedgerParent.
        /// </summary>
        public async Task<ActionResponse<LedgerParent>> RecursiveLedgerParentsAsync(ActionRequest request, ExpandoObject obj, long ParentId)
        {
            IDictionary<string, object> _dicfield = obj;
            // Passing an IDictionary means this call binds to an overload taking a dictionary, not
            // to this method. That overload is awaited before the query runs.
            await RecursiveLedgerParentsAsync(request, _dicfield, ParentId);

            DataTable innerData;
            try
            {
                var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                // Differs from the query above in the ledger part. Grouping by ledgerid with
                // last_value collapses it to one row per ledger.
                string sql = "select * from (select lg.LedgerGroupId as childid,case when ParentId = 0 then lg.ledgertypeid else lg.parentid end  as ParentId,"
    + " (select groupname from galmeliotransact_LedgerGroups where ledgergroupid="
    +" ( select case when parentid=0 then ledgergroupid else parentid end  "
    +" from galmeliotransact_LedgerGroups where ledgergroupid= lg.parentid " 
    +" )  union "
    +" select ledgertypename from galmeliotransact_Ledgertypes where ledgertypeid = (" 
    +" select ledgertypeid from galmeliotransact_LedgerGroups where ledgergroupid="+ ParentId +" and parentid=0 )"  
    +" ) as Particulers from galmeliotransact_LedgerGroups lg " 
    + " union  select l.LedgerId as childid ,last_value(l.ledgergroupid) as ParentId,last_value(blg.groupname) as Particulers "
    + " from galmeliotransact_ledgers l inner join galmeliotransact_LedgerGroups blg "
    + " on blg.ledgergroupid=l.ledgergroupid group by l.ledgerid) m where m.childid ="+ParentId;
                // If no row matches, Rows[0] throws. The catch below then logs it, and the method
                // falls through to the zero result.
                innerData =await _dbContext.GetTableAsync(GetConnectionAsync(request), sql);

                return new Unibase.Platform.Data.ActionResponse<LedgerParent>()
                {
                    Result = new LedgerParent()
                    {
                        childId = Convert.ToInt64(innerData.Rows[0]["childid"]),
                        parentId = Convert.ToInt64(innerData.Rows[0]["ParentId"]),
                        LedgerParents = Convert.ToString(innerData.Rows[0]["Particulers"])
                    }
                };
            }
            catch (Exception err)
            {
                // Exceptions are logged and not rethrown, so callers see a zero result instead of
                // an error.
                Serilog.Log.Error($"Recursive for Menu {err.Message} {err.StackTrace}");
            }

            // A childId and parentId of 0 signal that no parent was found or the lookup failed.
            // LedgerParents is left unset.
            return new Unibase.Platform.Data.ActionResponse<LedgerParent>()
            {
                Result = new LedgerParent()
                {
                      childId = 0,
                    parentId = 0
                }
            };
        }
    }
}
