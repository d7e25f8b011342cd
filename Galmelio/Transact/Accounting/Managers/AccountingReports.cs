/*
 * Builds accounting reports and a company lookup for the transact accounting module. The balance
 * sheet, trial balance and profit and loss methods each build PostgreSQL-style SQL as text and run
 * it through GetDataTableAsync. They then turn the DataTable rows into one flat list of
 * AccountReport rows, adding heading, profit or loss, balancing and total rows. The balance sheet
 * and trial balance support up to four comparison columns: a loop appends one SQL fragment per
 * column and steps a cutoff date back by a year, three months or one month. The methods share no
 * fields; the only common input is the caller's SelectRequest, which supplies the roundoff setting
 * and the header names. The company autocomplete method is separate: it narrows the request's
 * filter by company name and maps the companies found to options.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Analytics.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// Holds report methods marked with SelectMethod attributes; the unique, app, module and API
    /// names in each attribute are given per method. Every report method is async, builds its SQL
    /// per call and keeps nothing between calls, so calls may come in any order.
    /// </summary>
    internal class AccountingReports : BaseManager, IAccountingReports
    {

        #region Transact Reports
        /// <summary>
        /// get balance sheet report by uniqueid
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_accounting_getbalancesheetreport", AppName = "transact", MethodName = "getbalancesheetreport", ModuleName = "accounting", PackageName = "galmelio", Description = "get balance sheet report by uniqueid", ApiName = "getbalancesheetreport", ParamName1 = "fromdate", ParamName2 = "todate", ParamName3 = "companyid", ParamName4 = "period", ParamName5 = "range")]
        public async  Task<Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>>> GetBalanceSheetReport(Unibase.Platform.Data.SelectRequest sRequest,DateTime FromDate,DateTime ToDate,long CompanyId,int Breakupperiod,int Noofperiod)

        {
                var _reportManager = DependencyConfig.Resolve<IReportManager>();
                // Asset rows and liability rows are gathered in separate lists and joined only at
                // the end, so that each side can get its own heading, profit or loss, difference
                // and total rows after its ledger rows.
                List<Galmelio.Transact.Accounting.Infos.AccountReport> Assetmodels = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
                List<Galmelio.Transact.Accounting.Infos.AccountReport> liabilitmodels = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
                List<Galmelio.Transact.Accounting.Infos.AccountReport> Balancesheetmodels = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
                // A period of 0 is treated as 1, which steps each comparison column back by one
                // year. Values other than 1, 2 or 3 pass through, and the loop below then leaves
                // the cutoff date unchanged for every column.
                Breakupperiod = Breakupperiod == 0 ? 1 : Breakupperiod;
                Noofperiod = Noofperiod == 0 ? 0 : Noofperiod;
                // The roundoff setting is the number of decimal places given to every SQL round()
                // call below. A missing or zero setting reads as 0 and becomes 2, so amounts are
                // rounded to two places by default.
                int roundoff = sRequest.Identity.GetSetting<int>("roundoff");
                roundoff = roundoff == 0 ? 2 : roundoff;
                // These strings are SQL fragments built one column at a time. Each active column
                // appends a piece ending in a comma (or " Or" for dbalance), so the finished
                // strings slot into the select lists and the where clause of the query below.
                string breakupsql = "";
                string closingbalnce = "";
                string totalbalance = "";
                string Vbalance ="";
                string Cbalance = "";
                string dbalance = "";
                bool _assetdiffshow = false;
                bool _assetpandlshow = false;
                bool _liabilitdiffshow = false;
                bool _liabilitpandlshow = false;
                string pandlbreakupql = "";
                // Every array has length 5 and is indexed 1 to 4 to match the Balance1 to Balance4
                // columns. Index 0 is never written, stays zero and adds nothing to the sums taken
                // further down.
                decimal[] IncomeTotal = new decimal[5];
                decimal[] ExpenceTotal = new decimal[5];
                decimal[] netprofitorloss = new decimal[5];
                // These two arrays record, per column, the profit or loss amount placed on the
                // asset side or on the liability side. For any one column at most one of them is
                // nonzero.
                decimal[] _assetnetprofitorloss = new decimal[5];
                decimal[] _liabilitnetprofitorloss = new decimal[5];
                decimal[] AssetTotal = new decimal[5];
                decimal[] LiabilitesTotal = new decimal[5];
            // These arrays record, per column, the amount added to one side so that assets equal
            // liabilities. differnce keeps the signed gap, and the two side arrays keep it as a
            // positive amount.
            decimal[] assetdiffernce= new decimal[5];
            decimal[] liabilitiesdiffernce = new decimal[5];
            decimal[] differnce = new decimal[5];
                // Column descriptors for the client grid. ChildId and ParentId are hidden and
                // Particulers is shown; the loop then adds one ClosingBal column per period. The
                // finished list travels on the "Assets" heading row only.
                List<Galmelio.Transact.Accounting.Infos.AccountReportColumns> reportcolumns = new List<Galmelio.Transact.Accounting.Infos.AccountReportColumns>();
                reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "ChildId", field = "ChildId", visible = false });
                reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "ParentId", field = "ParentId", visible = false});
                reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Particulers", field = "Particulers" ,visible=true});
                // Both values must be positive for any column to be built. With Noofperiod at 0 or
                // below, every fragment string stays empty.
                if (Breakupperiod > 0&&Noofperiod>0)
                {
                    // date is the cumulative cutoff. It starts at ToDate and moves back one step
                    // after each active column, so column 1 is as on ToDate, column 2 one step
                    // earlier, and so on.
                    DateTime date = ToDate;
                    DateTime _fromdate = FromDate;
                    DateTime _todate = ToDate;
                    // The loop always runs j from 1 to 4, so the query always yields Balance1 to
                    // Balance4, ClosingBal1 to ClosingBal4 and totalbalance1 to totalbalance4. The
                    // fixed mapping to Balance1 to Balance4 further down depends on all four
                    // existing.
                    for (var j = 1; j < 5; j++)
                    {

                        // Column j is active when j is at most Noofperiod. Example: Noofperiod 2
                        // makes columns 1 and 2 real and columns 3 and 4 zero placeholders. Any
                        // Noofperiod of 4 or more makes all four real.
                        if (j < Noofperiod + 1)
                        {

                            // Day and month are written without zero padding, so a single-digit
                            // day or month appears as one digit in the "As On d-m-yyyy" title.
                            var day = date.Day.ToString();
                            var month = date.Month.ToString();
                            // Balance j is the ledger's debit total minus its credit total over
                            // journals dated on or before this column's cutoff. Each amount is
                            // first joined as text with the journal's operatortype and
                            // conversionrate and passed to eval. COALESCE turns a ledger with no
                            // entries into 0, and the result is rounded to roundoff places.
                            breakupsql = breakupsql + " round(COALESCE((sum( case when j.journaldate <='" + date.ToString() + "' then eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end)-sum(case when j.journaldate <='" + date.ToString() + "' then eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end )) ,0),"+ roundoff + ") as  Balance" + j + ",";
                            pandlbreakupql = pandlbreakupql + " round(COALESCE((sum( case when j.journaldate between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end)-sum(case when j.journaldate  between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end )) ,0)," + roundoff + ") as  Balance" + j + ",";
                            // ClosingBal j is text. A zero balance gives '0.00'; otherwise to_char
                            // uses the pattern '999,999,999.99', which prints '#' characters when
                            // a value has more integer digits than the pattern allows.
                            closingbalnce = closingbalnce + "CASE WHEN ( d.balance" + j + ") = 0 THEN  0.00::text ELSE     to_char( round(coalesce ( d.balance" + j + ",0.000),"+ roundoff + ") , '999,999,999.99')  END as ClosingBal" + j + ",";
                            // totalbalance j carries the same rounded balance as a number, and the
                            // C# totals and row values are read from it. ClosingBal j remains the
                            // SQL text version.
                            totalbalance = totalbalance +"round(coalesce(  d.balance" + j + ",0.000),"+ roundoff + ") as totalbalance" + j + ",";
                             // Vbalance and Cbalance sum the balance j columns again at the two
                             // outer grouping levels of the query, one level per string.
                             Vbalance = Vbalance +" sum(v.balance"+j+") as  balance"+j+",";
                             Cbalance = Cbalance + " sum(C.balance" + j + ") as  balance" + j + ",";
                            // dbalance builds the where clause: a row is kept when any active
                            // column has a nonzero balance. Placeholder columns never add to it.
                            dbalance = dbalance + " coalesce ( d.balance" + j + ",0.000)<>0 Or";
                            // Visible header for an active column, titled with that column's
                            // cutoff date.
                            reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "As On " + day + "-" + month + "-" + date.Year, field = "ClosingBal" + j, visible = true });

                            // Only periods 1, 2 and 3 move the dates. _fromdate and _todate are
                            // taken each time from FromDate and ToDate moved back by one step,
                            // while date moves back from its own current value.
                            if (Breakupperiod == 1)
                            {
                                // AddYears on 29 February gives 28 February in a year that is not
                                // a leap year, so a later column can end one day earlier than the
                                // day of ToDate.
                                date = date.AddYears(-1);
                                _fromdate = FromDate.AddYears(-1);
                                _todate = ToDate.AddYears(-1);
                            }
                            else if (Breakupperiod == 2)
                            {
                                // AddMonths moves to the last valid day when the day does not
                                // exist in the target month. Because date steps from its own
                                // value, a cutoff on day 31 that lands in a 30-day month stays on
                                // day 30 for every later column.
                                date = date.AddMonths(-3);
                                _fromdate = FromDate.AddMonths(-3);
                                _todate = ToDate.AddMonths(-3);
                            }
                            else if (Breakupperiod == 3)
                            {
                                date = date.AddMonths(-1);
                                _fromdate = FromDate.AddMonths(-1);
                                _todate = ToDate.AddMonths(-1);
                            }

                        }
                        else
                        {
                            // Inactive columns still appear under the same names with the value 0,
                            // so the SQL column lists keep their shape and later code reading
                            // totalbalance3 or balance4 finds zeros.
                            breakupsql = breakupsql + " 0 as  Balance" + j + ",";
                            closingbalnce = closingbalnce + " 0 as ClosingBal" + j + ",";
                            totalbalance = totalbalance + "0 as totalbalance" + j + ",";
                             Vbalance = Vbalance + " 0 as  balance" + j + ",";
                            Cbalance =  Cbalance + "0 as  balance" + j + ",";

                            // Inactive columns still get a descriptor, hidden, so the grid
                            // definition always lists ClosingBal1 to ClosingBal4.
                            reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "AsOn" + j, field = "ClosingBal" + j, visible = false });
                        }
                    }
                }
                // Drops the final "Or" so the where clause ends on a comparison. This needs at
                // least one active column: with an empty dbalance, Remove gets a negative index
                // and throws ArgumentOutOfRangeException.
                dbalance = dbalance.Remove(dbalance.Length - 2);
                // Balance sheet query for ledger types 1, 2 and 5. The innermost select sums each
                // ledger's entries per column for the given company, up to ToDate, for journals
                // with status 2 or 4. The next level groups by ledger. Joining
                // galmeliotransact_ledgerparents then rolls each ledger's balance up under
                // m.parentid. The right join to k lists every group and ledger of those types,
                // with haschild true for groups, and attaches the rolled-up balance where
                // k.childid equals that parent id.
                var select = "select k.ledgertypeid,  k.childid,k.parentid, k.particulers,"+ closingbalnce + "  haschild,companyid,branchid,imageurl,companyname,to_char('"+ FromDate.ToString() + "'::date,'dd/mm/yyyy')  as fromdate,to_char('" + ToDate.ToString() + "'::date,'dd/mm/yyyy') as todate ,"+ totalbalance+" " + roundoff + " as roundoff from (select m.ledgername, m.parentid,  "+Vbalance+" companyid,branchid,imageurl,companyname from (select c.childid,c.parentid,  "+Cbalance+" companyid,branchid,imageurl,companyname from ( select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers , "+breakupsql+" 0 as companyid,0 as branchid,imageurl,galmeliocrm_companies.companyname   from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid and galmeliocrm_companies.companyid='" + CompanyId.ToString() + "' left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate<= '" + ToDate.ToString() + "'  and j.journalstatusid in (2, 4) group by l.ledgerid,l.ledgergroupid,l.ledgername,imageurl,galmeliocrm_companies.companyname)c                group by c.parentid,c.childid,companyid,branchid,imageurl,companyname)v left join  (  select * from galmeliotransact_ledgerparents  ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid,imageurl,companyname         )d  right join (  select    lg.LedgerGroupId as childid, lg.parentid  as ParentId ,lg.GroupName as Particulers ,lg.ledgertypeid,true as haschild   from       galmeliotransact_LedgerGroups lg where lg.ledgertypeid in(1,2,5)        union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,lg.ledgertypeid,false as haschild  from  galmeliotransact_ledgers l  inner join   galmeliotransact_LedgerGroups lg  on l.ledgergroupid=lg.ledgergroupid where lg.ledgertypeid in(1,2,5)    ) k on k.childid=d.parentid   where "+ dbalance+"";

                // The list stays empty: every value, dates and company id included, is written
                // directly into the SQL text. DateTime.ToString() without a format follows the
                // current culture, so the date text the database receives depends on it.
                List<Parameter> parameters = new List<Parameter>();
                var dataTableRes = await GetDataTableAsync(sRequest, select, parameters);
                // Rows are split by ledgertypeid: 1 feeds the asset side and 2 the liability side.
                // Type 5 rows are fetched but go to neither table. CopyToDataTable throws
                // InvalidOperationException when no row matches.
                var AssetTable = dataTableRes.Select(" ledgertypeid=1 ").CopyToDataTable();
                var LiablitiesTable = dataTableRes.Select(" ledgertypeid=2 ").CopyToDataTable();
                // Second query, built the same way for ledger types 3 and 4. Here journals are
                // limited to those dated between FromDate and ToDate, within which the per-column
                // cutoffs still apply, and there is no nonzero filter. Its rows only feed the net
                // profit or loss.
                select = "select k.ledgertypeid,  k.childid,k.parentid, k.particulers," + closingbalnce + " haschild,companyid,branchid,imageurl,companyname,to_char('"+ FromDate.ToString() + "'::date,'dd/mm/yyyy')  as fromdate,to_char('" + ToDate.ToString() + "'::date,'dd/mm/yyyy') as todate ,"+ totalbalance + roundoff + " as roundoff from (select m.ledgername, m.parentid, "+Vbalance+" companyid,branchid,imageurl,companyname from (select c.childid,c.parentid,sum(c.obbalance) as obbalance,   "+Cbalance+" companyid,branchid,imageurl,companyname from ( select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,0 as obbalance, "+breakupsql+"  0 as companyid,0 as branchid,imageurl,galmeliocrm_companies.companyname   from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid and galmeliocrm_companies.companyid='" + CompanyId.ToString() + "' left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate between   '" + FromDate.ToString() + "'  and  '" + ToDate.ToString() + "'  and j.journalstatusid in (2, 4) group by l.ledgerid,l.ledgergroupid,l.ledgername,imageurl,galmeliocrm_companies.companyname)c    group by c.parentid,c.childid,companyid,branchid,imageurl,companyname)v left join  (  select * from galmeliotransact_ledgerparents  ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid,imageurl,companyname         )d  right join (  select    lg.LedgerGroupId as childid, lg.parentid  as ParentId ,lg.GroupName as Particulers ,lg.ledgertypeid,true as haschild   from       galmeliotransact_LedgerGroups lg where lg.ledgertypeid in(3,4)        union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,lg.ledgertypeid,false as haschild  from  galmeliotransact_ledgers l  inner join   galmeliotransact_LedgerGroups lg  on l.ledgergroupid=lg.ledgergroupid where lg.ledgertypeid in(3,4)    ) k on k.childid=d.parentid  ";

                dataTableRes = await GetDataTableAsync(sRequest, select, parameters);
                // Type 3 rows are the income table and type 4 rows the expense table. Each split
                // has the same need for at least one matching row.
                var IncomeTable = dataTableRes.Select(" ledgertypeid=3 ").CopyToDataTable();
                var ExpenceTable = dataTableRes.Select(" ledgertypeid=4 ").CopyToDataTable();

                // Works out, for each of the four columns, the side totals, the profit or loss
                // placement and the balancing difference. The results feed the summary rows below.
                for (var i = 1; i < 5; i++)
                {
                    // Only top-level rows (parentid 0) are summed, because group rows already
                    // include their children and summing every row would count amounts twice. If
                    // no row has parentid 0, Compute returns DBNull, its text is empty and
                    // Convert.ToDecimal throws FormatException.
                    IncomeTotal[i] = Convert.ToDecimal(IncomeTable.Compute("sum(totalbalance" + i + ")", "parentid=0").ToString());
                    ExpenceTotal[i] = Convert.ToDecimal(ExpenceTable.Compute("sum(totalbalance" + i + ")", "parentid=0").ToString());
                    // Income minus expense. The totals are debit minus credit, so income (a credit)
                    // comes out negative and is turned round. Example: income total -500 and
                    // expense total 800 give -300. That lands on the asset side as 300 through the
                    // else branch.
                    netprofitorloss[i] = -1 * IncomeTotal[i] - ExpenceTotal[i];
                    // The asset total is the sum of top-level asset rows, kept with its
                    // debit-minus-credit sign.
                    AssetTotal[i] = Convert.ToDecimal(AssetTable.Compute("sum(totalbalance" + i + ")", "parentid=0").ToString());
                    // Liabilities are credits as well, so their total is turned round to be
                    // compared with the assets.
                    LiabilitesTotal[i] = -1 * Convert.ToDecimal(LiablitiesTable.Compute("sum(totalbalance" + i + ")", "parentid=0").ToString());

                    // A positive net (a loss, since expenses exceed income) is added to the
                    // liability total and recorded for the liability-side row. Example: income
                    // total -1000 and expense total 1400 give -1*(-1000) - 1400 = -400, which goes
                    // to the else branch instead; an expense total of 600 gives 400, which lands
                    // here.
                    if (netprofitorloss[i] > 0)
                    {
                        LiabilitesTotal[i] = LiabilitesTotal[i] + netprofitorloss[i];
                        _liabilitnetprofitorloss[i] = netprofitorloss[i];
                    }
                    else
                    {
                        // This branch also takes a zero net. It then adds 0 and records 0, so
                        // neither profit or loss row turns on for that column.
                        AssetTotal[i] = AssetTotal[i] + -1 * netprofitorloss[i];
                        _assetnetprofitorloss[i] = -1 * netprofitorloss[i];
                    }

                    if (AssetTotal[i]!= LiabilitesTotal[i]) {
                        // differnce is liabilities less assets. A positive one goes to
                        // assetdiffernce and raises AssetTotal, a negative one goes to
                        // liabilitiesdiffernce as a positive amount and raises LiabilitesTotal,
                        // so the smaller side is topped up to match the other.
                        differnce[i] = LiabilitesTotal[i] - AssetTotal[i];
                        // Example: assets 1200 and liabilities 1000 give a difference of -200, so
                        // the else branch raises the liability total to 1200 and records 200 in
                        // liabilitiesdiffernce.
                        if (differnce[i] > 0)
                        {
                            AssetTotal[i] = AssetTotal[i] + differnce[i];
                            assetdiffernce[i] = differnce[i];
                        }
                        else
                        {
                            LiabilitesTotal[i] = LiabilitesTotal[i] + -1 * differnce[i];
                            liabilitiesdiffernce[i] = -1 * differnce[i];
                        }
                       }

                    }
                // Each side array holds only zero or positive amounts, so its sum is nonzero
                // exactly when at least one column placed an amount there. The four flags decide
                // whether the optional rows are added.
                _assetdiffshow = assetdiffernce.ToList().Sum(x=>x) != 0 ? true : false;
                _liabilitdiffshow = liabilitiesdiffernce.ToList().Sum(x => x) != 0 ? true : false;
                _assetpandlshow = _assetnetprofitorloss.ToList().Sum(x => x) != 0 ? true : false;
                _liabilitpandlshow = _liabilitnetprofitorloss.ToList().Sum(x => x) != 0 ? true : false;
                // Company and branch names come from the identity's settings. The image URL is
                // read from the first row of dataTableRes, which by now holds the income and
                // expense result, so that query must return at least one row.
                var _headers = new AccountReportHeaders() { Companyname = Convert.ToString((sRequest.Identity.GetSetting("companyname").SettingValue)), Branch = Convert.ToString((sRequest.Identity.GetSetting("branchname").SettingValue)),Imageurl= dataTableRes.Rows[0]["imageurl"].ToString(),Dateperiod= "Balance Sheet " + FromDate.ToString("dd-MM-yyyy") +" to "+ToDate.ToString("dd-MM-yyyy") };

                // The "Assets" heading row is the only row that carries the column descriptors and
                // the report headers. The client has to read both from the first row of the
                // result.
                Assetmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport { ChildId = 0, ParentId = 0,parent=0,IsChild  =false,  Particulers = "Assets", Balance1 = 0, Balance2=0, Balance3 = 0, Balance4 =0 ,ClosingBal1 = "", ClosingBal2 = "", ClosingBal3 = "", ClosingBal4 = "", CompanyName = "", FromDate = FromDate, ToDate = ToDate ,Columns= reportcolumns,Headers=_headers});
                // One AccountReport per asset row, in the order the query returned them.
                for (var i = 0; i < AssetTable.Rows.Count; i++)
                {
                    // ParentId and parent both take parentid, and IsChild takes haschild, which is
                    // true for group rows. ClosingBal strings are the totalbalance numbers
                    // formatted as currency in the en-IN culture. The dates are parsed back from
                    // the 'dd/mm/yyyy' text the SQL produced, so the "dd/MM/yyyy" pattern must
                    // stay in step with that to_char format.
                    Assetmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                    {
                        ChildId = Convert.ToInt64(AssetTable.Rows[i]["childid"]),
                        ParentId = Convert.ToInt64(AssetTable.Rows[i]["parentid"]),
                        parent = Convert.ToInt64(AssetTable.Rows[i]["parentid"]),
                        IsChild = Convert.ToBoolean(AssetTable.Rows[i]["haschild"]),
                        Particulers = AssetTable.Rows[i]["particulers"].ToString(),
                        Balance1 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance1"]),
                        Balance2 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance2"]),
                        Balance3 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance3"]),
                        Balance4 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance4"]),
                        ClosingBal1 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance1"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal2 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance2"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal3 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance3"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal4 = Convert.ToDecimal(AssetTable.Rows[i]["totalbalance4"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        CompanyName = AssetTable.Rows[i]["companyname"].ToString(), 
                        FromDate = DateTime.ParseExact(AssetTable.Rows[i]["fromdate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                        ToDate = DateTime.ParseExact(AssetTable.Rows[i]["todate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)
                    });
                }
                // Added only when some column had a net of zero or below, placed on the asset
                // side. Its values are the positive amounts kept in _assetnetprofitorloss.
                if (_assetpandlshow) {
                    Assetmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                    {
                        ChildId = 0,
                        ParentId = 0,
                        parent = 0,
                        IsChild = false,
                        Particulers = "Profit or Loss A/c",
                        Balance1 = Convert.ToDecimal(_assetnetprofitorloss[1]),
                        Balance2 = Convert.ToDecimal(_assetnetprofitorloss[2]),
                        Balance3 = Convert.ToDecimal(_assetnetprofitorloss[3]),
                        Balance4 = Convert.ToDecimal(_assetnetprofitorloss[4]),
                        ClosingBal1 = Convert.ToDecimal(_assetnetprofitorloss[1]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal2 = Convert.ToDecimal(_assetnetprofitorloss[2]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal3 = Convert.ToDecimal(_assetnetprofitorloss[3]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal4 = Convert.ToDecimal(_assetnetprofitorloss[4]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        CompanyName = "",
                        FromDate = FromDate,
                        ToDate = ToDate
                    });
                }
                
                // This row is added when the computed assets side needed topping up to equal
                // the liabilities side in any column.
                if (_assetdiffshow) {
                    Assetmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                    {
                        ChildId = 0,
                        ParentId = 0,
                        parent = 0,
                        IsChild = false,
                        Particulers = "Differnce in Opening Balance ",
                        Balance1 = Convert.ToDecimal(assetdiffernce[1]),
                        Balance2 = Convert.ToDecimal(assetdiffernce[2]),
                        Balance3 = Convert.ToDecimal(assetdiffernce[3]),
                        Balance4 = Convert.ToDecimal(assetdiffernce[4]),
                        ClosingBal1 = assetdiffernce[1].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal2 = assetdiffernce[2].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal3 = assetdiffernce[3].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal4 = assetdiffernce[4].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        CompanyName = "",
                        FromDate = FromDate,
                        ToDate = ToDate
                    });
                }
                
                // The asset total row shows AssetTotal after any profit or loss and any difference
                // were added, so in each column it equals the liability total row.
                Assetmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild = false,
                    Particulers = "Total Assets",
                    Balance1 = Convert.ToDecimal(AssetTotal[1]),
                    Balance2=Convert.ToDecimal(AssetTotal[2]),
                    Balance3 = Convert.ToDecimal(AssetTotal[3]),
                    Balance4 = Convert.ToDecimal(AssetTotal[4]),
                    ClosingBal1 = AssetTotal[1].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = AssetTotal[2].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = AssetTotal[3].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = AssetTotal[4].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    CompanyName = "",
                    FromDate = FromDate,
                    ToDate = ToDate
                });

                

                // Heading row for the liability side. Unlike the "Assets" heading it carries no
                // column descriptors or headers.
                liabilitmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport 
                { 
                    ChildId = 0, 
                    ParentId = 0, 
                    parent = 0,
                    IsChild = false, 
                    Particulers = "Liabilities & Equities ",
                    Balance1 = 0,
                    Balance2 =0,
                    Balance3 = 0,
                    Balance4 = 0, 
                    ClosingBal1 = "",
                    ClosingBal2 = "",
                    ClosingBal3 = "",
                    ClosingBal4 = "", 
                    CompanyName = "", 
                    FromDate = FromDate, 
                    ToDate = ToDate 
                });
                // Liability rows are mapped exactly like asset rows, with the same currency format
                // and date parsing.
                for (var i = 0; i < LiablitiesTable.Rows.Count; i++)
                {
                    liabilitmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                    {
                        ChildId = Convert.ToInt64(LiablitiesTable.Rows[i]["childid"]),
                        ParentId = Convert.ToInt64(LiablitiesTable.Rows[i]["parentid"]),
                        parent = Convert.ToInt64(LiablitiesTable.Rows[i]["parentid"]),
                        IsChild = Convert.ToBoolean(LiablitiesTable.Rows[i]["haschild"]),
                        Particulers = LiablitiesTable.Rows[i]["particulers"].ToString(),
                        Balance1 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance1"]),
                        Balance2 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance2"]),
                        Balance3 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance3"]),
                        Balance4 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance4"]),
                        ClosingBal1 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance1"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal2 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance2"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal3 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance3"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        ClosingBal4 = Convert.ToDecimal(LiablitiesTable.Rows[i]["totalbalance4"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                        CompanyName =  LiablitiesTable.Rows[i]["companyname"].ToString(),
                        FromDate = DateTime.ParseExact(LiablitiesTable.Rows[i]["fromdate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                        ToDate = DateTime.ParseExact(LiablitiesTable.Rows[i]["todate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)
                    });
                }

                // Added only when some column had a positive net, which was added to the liability
                // total.
                if(_liabilitpandlshow) { 
                liabilitmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild = false,
                    Particulers = "Profit or Loss A/c",
                    Balance1 = Convert.ToDecimal(_liabilitnetprofitorloss[1]),
                    Balance2 = Convert.ToDecimal(_liabilitnetprofitorloss[2]),
                    Balance3 = Convert.ToDecimal(_liabilitnetprofitorloss[3]),
                    Balance4 = Convert.ToDecimal(_liabilitnetprofitorloss[4]),
                    ClosingBal1 = _liabilitnetprofitorloss[1].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = _liabilitnetprofitorloss[2].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = _liabilitnetprofitorloss[3].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = _liabilitnetprofitorloss[4].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    CompanyName = "",
                    FromDate = FromDate,
                    ToDate = ToDate
                });
                }

                // Added only when the liability side was topped up in some column. Object
                // initializers set properties by name, so listing Balance1 after Balance2 to
                // Balance4 changes nothing.
                if(_liabilitdiffshow) { 
                liabilitmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild = false,
                    Particulers = "Differnce in Opening Balance ",
                    Balance2 = Convert.ToDecimal(liabilitiesdiffernce[2]),
                    Balance3 = Convert.ToDecimal(liabilitiesdiffernce[3]),
                    Balance4 = Convert.ToDecimal(liabilitiesdiffernce[4]),
                    Balance1= Convert.ToDecimal(liabilitiesdiffernce[1]),
                    ClosingBal1 = liabilitiesdiffernce[1].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = liabilitiesdiffernce[2].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = liabilitiesdiffernce[3].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = liabilitiesdiffernce[4].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    CompanyName = "",
                    FromDate = FromDate,
                    ToDate = ToDate
                });
                }

                // Closing row of the liability side. Its values come from LiabilitesTotal after
                // all additions.
                liabilitmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild = false,
                    Particulers = "Total Liabilities & Equities ",
                    Balance1 = Convert.ToDecimal(LiabilitesTotal[1]),
                    Balance2 = Convert.ToDecimal(LiabilitesTotal[2]),
                    Balance3 = Convert.ToDecimal(LiabilitesTotal[3]),
                    Balance4 = Convert.ToDecimal(LiabilitesTotal[4]),
                    ClosingBal1 = LiabilitesTotal[1].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = LiabilitesTotal[2].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = LiabilitesTotal[3].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = LiabilitesTotal[4].ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    FromDate = FromDate,
                    ToDate = ToDate
                });


                // The result is the asset block followed by the liability block. Each block runs
                // heading, ledger rows, optional profit or loss row, optional difference row, then
                // total.
                Balancesheetmodels.AddRange(Assetmodels);
                Balancesheetmodels.AddRange(liabilitmodels);

                var xxx = JsonConvert.SerializeObject(Balancesheetmodels);

           // Only Result is set on the response; TotalRecords is left at its default here.
           return  new Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>> { Result = Balancesheetmodels };

        }

        /// <summary>
        /// get balance sheet report by uniqueid
        /// </summary>
        public async Task<Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>>> GetBalanceSheetReport2(Unibase.Platform.Data.SelectRequest sRequest)

        {
            var _reportManager = DependencyConfig.Resolve<IReportManager>();

            // Rows are mapped from the query result into this list with no summary rows added.
            List<Galmelio.Transact.Accounting.Infos.AccountReport> models = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();

            // Variant of the trial balance with no date or company parameters. The first part sums
            // opening balances over all journals with status 2 or 4 for ledger types 1 and 2.
            // Amounts are divided by conversionrate rather than passed to eval. The fromdate,
            // todate and roundoff columns are fixed literals in the SQL.
            var select = "select *  from  (select  coalesce(indexb.index,10000)  as index, k.childid as childid,k.parentid as parentid, k.particulers as particulers, cast(  round(coalesce( netdebit,0.00),2) as text )as netdebit,cast( round(coalesce( netcredit,0.00),2) as text ) as netcredit,k.linkref,case when (select ledgergroupid from galmeliotransact_LedgerGroups where ledgergroupid= k.childid )<>0 and coalesce( balance,0.000) <>0 then true else false end as haschild, CASE WHEN balance = 0 THEN '0' ELSE replace (to_char( round(coalesce (-1*balance,0.000),2) , '999,999,999.999'),'-','(-)') END as Balance,  round(coalesce( balance,0.000),3) as closingbal, d.branchid,d.companyid,imageurl,companyname,'2023-01-01' as fromdate,'2023-12-31' as todate,2 as roundoff, CASE WHEN netdebit = 0 THEN '0' ELSE replace (to_char( round(coalesce (netdebit,0.000),2) , '999,999,999.999'),'-','(-)') END as debit,CASE WHEN netcredit = 0 THEN '0' ELSE replace (to_char( round(coalesce (netcredit,0.000),2) , '999,999,999.999'),'-','(-)') END as credit from ( select m.ledgername, m.parentid,sum(netdebit) as netdebit,sum(netcredit) as netcredit,  sum(v.balance) as balance,branchid,companyid,imageurl,companyname from ( select d.childid,d.parentid,  case when coalesce( d.obbalance+d.balance,0.000)>0 then coalesce( d.obbalance+d.balance,0.000)  else 0.000  end netdebit, case when coalesce( d.obbalance+d.balance,0.000)<0 then -1*coalesce( d.obbalance+d.balance,0.000) else 0.000   end netcredit,  coalesce( d.obbalance+d.balance,0.000) as balance, d.branchid,d.companyid,imageurl,companyname  from (select childid,ParentId,  sum(c.obbalance) as obbalance, sum(c.debit) debit ,sum(c.credit) as credit,  sum(c.balance) balance ,branchid,companyid,imageurl,companyname from (Select l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers , (sum(je.debit/j.conversionrate )-sum(je.credit/j.conversionrate)) as obbalance ,0 as debit,0 as credit, 0 as balance,0 as branchid,0 as companyid,imageurl,companyname  from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid  inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid where   j.journalstatusid in (2,4) and lt.ledgertypeid in(1,2)";

            // The second part of the UNION sums debit, credit and their difference per ledger,
            // this time without the ledger type filter. UNION (not UNION ALL) drops rows that are
            // exactly the same in both parts.
            select = select + "group by l.ledgerid,l.ledgergroupid,l.ledgername ,j.branchid,galmeliocrm_companies.companyid,imageurl ,companyname union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,0 as obbalance, sum(je.debit/j.conversionrate )as debit,sum(je.credit/j.conversionrate) as credit ,(sum(je.debit/j.conversionrate )-sum(je.credit/j.conversionrate)) as balance  ,0 as branchid,0 as companyid,imageurl,companyname   from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on  je.ledgerid=l.ledgerid inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid   inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid  inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid  where ";

            // Both parts keep only journals with status 2 or 4.
            select = select + "j.journalstatusid in (2,4) ";

            // The outer levels turn each ledger's opening plus movement into net debit or net
            // credit, roll the values up through galmeliotransact_ledgerparents, and attach them
            // to every group and ledger in k. The sort index comes from
            // galmeliotransact_balancesheetgroups for the report type named 'trial balance',
            // defaulting to 10000. Only rows whose closing balance is nonzero are kept.
            select = select + "group by l.ledgerid,l.ledgergroupid,l.ledgername ,j.branchid,galmeliocrm_companies.companyid  )c  group by c.parentid,c.childid,c.branchid,c.companyid,imageurl,companyname )d group by d.parentid,d.childid,d.branchid,d.companyid,d.obbalance,d.balance,imageurl,companyname )v inner join  (  select * from galmeliotransact_ledgerparents   ) m  on m.ledgerid=v.childid   group by m.parentid,m.ledgername,branchid,companyid,imageurl,companyname )d  right join ( select    lg.LedgerGroupId as childid,    lg.parentid   as ParentId ,lg.GroupName as Particulers  ,'n' as linkref  from       galmeliotransact_LedgerGroups lg     union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,'y' as linkref  from  galmeliotransact_ledgers l    ) k on k.childid=d.parentid left join   galmeliotransact_balancesheetgroups indexb on indexb.ledgergroupid=k.childid  and indexb.reporttypeid in (select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('trial balance')) ) as d   where closingbal<>0";

            List<Parameter> parameters = new List<Parameter>();
            var dataTableRes = await GetDataTableAsync(sRequest, select, parameters);

            // One model per result row. FromDate and ToDate come from the literal date columns
            // through Convert.ToDateTime, which parses with the current culture.
            for (var i = 0; i < dataTableRes.Rows.Count; i++)
            {
                models.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = Convert.ToInt64(dataTableRes.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(dataTableRes.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(dataTableRes.Rows[i]["parentid"]),
                    IsChild = Convert.ToBoolean(dataTableRes.Rows[i]["haschild"]),
                    Particulers = dataTableRes.Rows[i]["particulers"].ToString(),
                    Balance = Convert.ToDecimal(dataTableRes.Rows[i]["balance"]),
                    ClosingBal = dataTableRes.Rows[i]["closingbal"].ToString(),
                    CompanyName = dataTableRes.Rows[i]["companyname"].ToString(),
                    FromDate = Convert.ToDateTime(dataTableRes.Rows[i]["fromdate"]),
                    ToDate = Convert.ToDateTime(dataTableRes.Rows[i]["todate"]),
                    Debit = Convert.ToDecimal(dataTableRes.Rows[i]["debit"]),
                    Credit = Convert.ToDecimal(dataTableRes.Rows[i]["credit"]),
                });

            }

            JsonConvert.SerializeObject(models);

            // Returns the mapped rows with only Result set.
            return new Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>> { Result = models };

        }

        /// <summary>
        /// get trial balance report by uniqueid
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_accounting_gettrialbalancereport", AppName = "transact", MethodName = "gettrialbalancereport", ModuleName = "accounting", PackageName = "galmelio", Description = "get trial balance report by uniqueid", ApiName = "gettrialbalancereport", ParamName1 ="fromdate", ParamName2="todate", ParamName3="companyid",ParamName4 = "period", ParamName5 = "range")]
        public async Task<Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>>> GetTrialBalanceReport(Unibase.Platform.Data.SelectRequest sRequest, DateTime FromDate, DateTime ToDate, long CompanyId, int Breakupperiod, int Noofperiod
)

        {
            var _reportManager = DependencyConfig.Resolve<IReportManager>();
            List<Galmelio.Transact.Accounting.Infos.AccountReport> models = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
            // As in the balance sheet, a period of 0 becomes 1 (yearly steps) and roundoff
            // defaults to 2 places.
            Breakupperiod = Breakupperiod == 0? 1: Breakupperiod;
            Noofperiod = Noofperiod == 0 ? 0 : Noofperiod;
            int roundoff = sRequest.Identity.GetSetting<int>("roundoff");
            roundoff = roundoff == 0 ? 2 : roundoff;
            // Each string collects one SQL fragment per active column for a different level of the
            // nested query. Together they produce the columns netdebit j, netcredit j, balance j,
            // closingbal j, debit j and credit j for the outermost select.
            string mblancesql ="";
            string dgroupsql = "";
            string obbalncesql = "";
            string balancesql = "";
            string balancebreakupsql = "";
            string closingbalnce = "";
            string totalbalance = "";
            string Vbalance = "";
            string Cbalance = "";
            string dbalance = "";
            string wheresql = "";
            // Length-5 arrays indexed 1 to 4 by column. Netdebitdiffernce and Netcreditdiffernce
            // record which side was topped up to balance the totals.
            decimal[] NetdebitTotal = new decimal[5];
            decimal[] NetCreditTotal = new decimal[5];
            decimal[] Netdebit = new decimal[5];
            decimal[] NetCredit = new decimal[5];
            decimal[] Balance = new decimal[5];
            decimal[] differnce = new decimal[5];
            decimal[] Netdebitdiffernce= new decimal[5];
            decimal[] Netcreditdiffernce = new decimal[5];
            // The trial balance uses grouped columns: a top group holding Particulers, then one
            // group per period that holds Net Debit, Net Credit and ClosingBalance sub-columns.
            List<Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns> reportcolumns = new List<Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns>();
            List<Galmelio.Transact.Accounting.Infos.AccountReportColumns> subreportcolumns= new List<Galmelio.Transact.Accounting.Infos.AccountReportColumns>();
            // First sub-column list, used only by the Particulers group; the loop then builds a
            // fresh list for each period.
            subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Particulers", field = "Particulers", visible = true }); ;
            reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns { title = "ChildId", field = "ChildId", visible = false });
            reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns { title = "ParentId", field = "ParentId", visible = false });
            reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns { title = "", field = "Particulers", visible = true ,columns= subreportcolumns});
            // No period columns are built unless both values are positive.
            if(Breakupperiod>0&&Noofperiod>0)
            {
                DateTime date = ToDate;
                DateTime _fromdate = FromDate;
                DateTime _todate = ToDate;
            // Runs four times, so the outermost select always has netdebit1 to netdebit4 and the
            // other per-column names that the model mapping reads.
            for (var j = 1; j < 5; j++)
            {

                    // A new list each iteration gives every period group its own three
                    // sub-columns. Reusing one list would make all groups share and grow the same
                    // columns.
                    subreportcolumns = new List<Galmelio.Transact.Accounting.Infos.AccountReportColumns>();
                    // Column j is active when j is at most Noofperiod; later columns get zero
                    // placeholders in the else branch.
                    if (j < Noofperiod+1)
                    {

                        var day = date.Day.ToString();
                        var month = date.Month.ToString();

                        // Used in the opening part of the union, which sees only journals before
                        // FromDate. obBalance j is debit minus credit up to this column's cutoff,
                        // and the zero debit, credit and balance columns fill the slots the
                        // movement part fills with real values.
                        obbalncesql = obbalncesql + " round(COALESCE((sum( case when j.journaldate <='" + date.ToString() + "' then eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end)-sum(case when j.journaldate <='" + date.ToString() + "' then eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end )) ,0)," + roundoff+ ") as  obBalance" + j + ", 0 as debit"+j+",0 as credit"+j+", 0 as balance"+j+",";
                        // Movement part: obbalance j is 0, and debit j and credit j are the
                        // eval-converted sums for journals in this column's range, each rounded to
                        // roundoff places.
                        balancebreakupsql = balancebreakupsql +"0 as obbalance"+j+",round(COALESCE((sum( case when j.journaldate between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.debit || ' ' || j.operatortype || ' ' || j.conversionrate) else 0 end) ) ,0)," + roundoff+ ") as deibt"+j+", round(COALESCE((sum( case when j.journaldate between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.credit || ' ' || j.operatortype || ' ' || j.conversionrate) else 0 end) ) ,0)," + roundoff+ ") as credit" + j + ",";
                        // Balance j is debit minus credit over the same range. These columns are
                        // appended after all of balancebreakupsql's columns in the movement
                        // select.
                        balancesql = balancesql + " round(COALESCE((sum( case when j.journaldate between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end)-sum(case when j.journaldate  between '" + _fromdate.ToString() + "' and '" + _todate.ToString() + "' then eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate) else 0 end )) ,0)," + roundoff + ") as  Balance" + j + ",";
                        // Text closing balance with '0.00' for zero, in the same pattern as the
                        // balance sheet. The trial balance reads closingbal j instead.
                        closingbalnce = closingbalnce + "CASE WHEN ( d.balance" + j + ") = 0 THEN  0.00::text ELSE     to_char( round(coalesce ( d.balance" + j + ",0.000)," + roundoff + ") , '999,999,999.99')  END as ClosingBal" + j + ",";
                        // Passes the outermost column names through to the final select.
                        totalbalance = totalbalance +"netdebit"+j+" as netdebit" + j + "," + "netcredit" + j + " as netcredit" + j + "," + "balance" + j + " as balance" + j + ", " + "closingbal" + j + " as closingbal" + j + "," + "credit" + j + " as credit" + j + "," + "debit" + j + " as debit" + j + " ,";
                        // Sums net debit, net credit and balance at the level that rolls ledgers
                        // up through galmeliotransact_ledgerparents.
                        Vbalance = Vbalance +"  sum(netdebit" + j + ") as netdebit" + j + ", sum(netcredit" + j+ ") as netcredit" + j + ", sum(v.balance" + j + ") as balance" + j + ",";
                        // Sums the opening, debit, credit and balance columns from both union
                        // parts per ledger, so the opening and movement rows for a ledger merge
                        // into one.
                        Cbalance = Cbalance + "sum(c.obbalance" + j + ") as obbalance"+j+", sum(c.debit"+j+") debit"+j+", sum(c.credit"+j+") as credit"+j+",  sum(c.balance" + j + ") balance"+j+",";
                        // Splits opening plus movement into one side. Example: opening 300 and
                        // movement -500 give -200, so netdebit j is 0, netcredit j is 200 and
                        // balance j is -200. A total of exactly 0 puts 0 on both sides.
                        dbalance = dbalance +  "case when coalesce(d.obbalance"+j+" + d.balance"+j+", 0.000) > 0 then coalesce(d.obbalance"+j+" + d.balance"+j+", 0.000)  else 0.000  end netdebit"+j+", case when coalesce(d.obbalance"+j+"+d.balance"+j+",0.000)< 0 then - 1 * coalesce(d.obbalance"+j+" + d.balance"+j+", 0.000) else 0.000   end netcredit" + j+", coalesce( d.obbalance"+j+" + d.balance"+j+", 0.000) as balance"+j + ", ";
                        // Net debit and net credit are rounded to 2 places. balance j is text,
                        // negated, with '-' replaced by '(-)'. closingbal j keeps the raw signed
                        // number, which the model formats as currency.
                        mblancesql = mblancesql +" round(coalesce(netdebit"+j+", 0.00), 2)   as netdebit"+j+",  round(coalesce(netcredit"+j+", 0.00), 2)   as netcredit"+j+", case when balance"+j+" = 0 then 0::decimal(18, 3)::text else replace(to_char(round(coalesce(-1 * balance"+j+", 0.000), 3), '999,999,999.99'), '-', '(-)') end as balance" + j + " , coalesce(balance"+j+", 0.000) as closingbal"+j+", case when netdebit"+j+" = 0 then 0::decimal(18, 3)::text  else replace(to_char(round(coalesce(netdebit"+j+", 0.000), 3), '999,999,999.99'), '-', '(-)') end as debit" +j+",case when netcredit"+j+" = 0 then 0::decimal(18, 3)::text else replace(to_char(round(coalesce(netcredit"+j+", 0.000), 3), '999,999,999.99'), '-', '(-)') end as credit"+j+"   ,";
                        // The d level groups by its opening and balance columns as well, so they
                        // are added to its GROUP BY list.
                        dgroupsql = dgroupsql + "d.obbalance"+j+",d.balance"+j+",";
                        // A row is kept when any column, placeholders included, has a nonzero net
                        // debit or net credit. The trailing "or" is cut off after the loop.
                        wheresql = wheresql + " netdebit"+j+"<>0 or netcredit"+j+"<>0  or";
                        // Field names NetDebit j, NetCredit j and ClosingBal j match the
                        // AccountReport properties filled below.
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Net Debit", field = "NetDebit"+j, visible = true }); 
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Net Credit", field = "NetCredit" + j, visible = true }); 
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "ClosingBalance", field = "ClosingBal"+j, visible = true });
                        // Visible group titled with this column's cutoff date, holding the three
                        // sub-columns just built.
                        reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns { title = " As On "+ day + "-" + month + "-" + date.Year , visible = true, columns = subreportcolumns });
                        // Same stepping as the balance sheet: a year, three months or one month
                        // back per active column, with the same end-of-month and leap-day
                        // behaviour of AddMonths and AddYears.
                        if (Breakupperiod == 1)
                        {
                            date = date.AddYears(-1);
                            _fromdate = FromDate.AddYears(-1);
                            _todate = ToDate.AddYears(-1);
                        }
                        else if (Breakupperiod == 2)
                        {
                            date = date.AddMonths(-3);
                            _fromdate = FromDate.AddMonths(-3);
                            _todate = ToDate.AddMonths(-3);
                        }
                        else if (Breakupperiod == 3)
                        {
                            date = date.AddMonths(-1);
                            _fromdate = FromDate.AddMonths(-1);
                            _todate = ToDate.AddMonths(-1);
                        }

                    }
                    else
                    {
                        // For an inactive column only the outermost list and the where clause get
                        // entries. The inner levels have no j columns at all, so the outer select
                        // supplies zeros under the same names.
                        totalbalance = totalbalance +"0 as netdebit"+j+",0 as netcredit"+j+",0 as balance" + j + ", 0 as closingbal" + j + ",0 as credit"+j+",0 as debit"+j+" ,";
                        wheresql = wheresql + " netdebit"+j+"<>0 or netcredit"+j+"<>0   or";
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Net Debit As On" + j, field = "NetDebit" + j, visible = false });
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "Net Credit As On" + j, field = "NetCredit" + j, visible = false });
                        subreportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportColumns { title = "ClosingBalance AsOn" + j, field = "ClosingBal" + j, visible = false });
                        // Placeholder group marked visible, but each of its sub-columns is hidden.
                        reportcolumns.Add(new Galmelio.Transact.Accounting.Infos.AccountReportGroupColumns { title = "As On" + j, visible = true, columns = subreportcolumns });

                    }
            }
            }

            // Removes the final "or". wheresql gets a term for every j from 1 to 4, so it is never
            // empty when the loop has run; if the loop is skipped, Remove gets a negative index
            // and throws.
            wheresql = wheresql.Remove(wheresql.Length - 2);

            // Trial balance query for one company and journals with status 2 or 4. UNION pairs
            // columns by position and takes names from the first select. The opening part covers
            // ledger types 1 and 2 before FromDate, and the movement part covers FromDate to
            // ToDate. The levels above merge the two, split nets per column, roll them up through
            // galmeliotransact_ledgerparents and right join onto every group and ledger. haschild
            // is true when the id is a ledger group.
            var select = "select * from (select particulers as particulers,index as index,childid as childid,parentid as parentid,linkref as linkref,haschild as haschild,"+ totalbalance+ "branchid as branchid,companyid as companyid,imageurl as imageurl,companyname as companyname from( select  0 as index, k.childid as childid, k.parentid as parentid, k.particulers as particulers ,"+ mblancesql + " k.linkref,case when"+
            "(select ledgergroupid from galmeliotransact_ledgergroups where ledgergroupid = k.childid ) <> 0 "+
             "  then true else false end as haschild, d.branchid,d.companyid,imageurl,companyname, to_char('"+ FromDate.ToString() + "'::date, 'dd/mm/yyyy') as fromdate,to_char('" + ToDate.ToString() + "'::date, 'dd/mm/yyyy') as todate,3 as roundoff    from(select m.ledgername, m.parentid,  "+Vbalance+" branchid, companyid, imageurl, companyname from(select d.childid, d.parentid,"+ dbalance + "  d.branchid,d.companyid,imageurl,companyname from(select childid, parentid, "+Cbalance+" branchid,companyid,imageurl,companyname from(select l.ledgerid as childid ,l.ledgergroupid as parentid,l.ledgername as particulers , "+obbalncesql+" 0 as branchid,0 as companyid,imageurl,companyname from   galmeliotransact_journalentries je  inner join galmeliotransact_journals j on j.journalid = je.journalid inner join galmeliotransact_ledgers l  on je.ledgerid = l.ledgerid     inner join galmeliotransact_ledgergroups lg on lg.ledgergroupid = l.ledgergroupid  inner join galmeliotransact_ledgertypes lt on lt.ledgertypeid = lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid = j.branchid  inner join galmeliocrm_companies on galmeliocrm_companies.companyid = galmeliocrm_branches.companyid where j.journalstatusid in (2, 4)      and lt.ledgertypeid in(1, 2)and j.journaldate < '" + FromDate.ToString()+"'  and galmeliocrm_companies.companyid = '"+CompanyId.ToString()+ "' group by l.ledgerid,l.ledgergroupid,l.ledgername    ,j.branchid,galmeliocrm_companies.companyid,imageurl ,companyname                    union select l.ledgerid as childid ,l.ledgergroupid as parentid,l.ledgername as particulers , "+balancebreakupsql+balancesql+" 0 as branchid,0 as companyid,imageurl,companyname from   galmeliotransact_journalentries je  inner join galmeliotransact_journals j on j.journalid = je.journalid inner join galmeliotransact_ledgers l on  je.ledgerid = l.ledgerid    inner join galmeliotransact_ledgergroups lg on lg.ledgergroupid = l.ledgergroupid  inner join galmeliotransact_ledgertypes lt on lt.ledgertypeid = lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid = j.branchid  inner join galmeliocrm_companies on galmeliocrm_companies.companyid = galmeliocrm_branches.companyid where j.journaldate between '" + FromDate.ToString()+ "' and  '" + ToDate.ToString()+ "' and j.journalstatusid in (2, 4) and galmeliocrm_companies.companyid = '" + CompanyId.ToString()+ "'   group by l.ledgerid,l.ledgergroupid,l.ledgername ,j.branchid,galmeliocrm_companies.companyid\t  )c group by c.parentid,c.childid,c.branchid,c.companyid,imageurl,companyname )d group by d.parentid,d.childid,d.branchid,d.companyid,"+dgroupsql+" imageurl,companyname )v inner join(select * from galmeliotransact_ledgerparents   ) m on m.ledgerid = v.childid   group by m.parentid,m.ledgername,branchid,companyid,imageurl,companyname )d right join(select    lg.ledgergroupid as childid, lg.parentid as parentid, lg.groupname as particulers, 'n' as linkref  from galmeliotransact_ledgergroups lg      union select l.ledgerid as childid, l.ledgergroupid as parentid, l.ledgername as particulers, 'y' as linkref  from galmeliotransact_ledgers l    ) k on k.childid = d.parentid ) as d) as p where "+ wheresql;

            List<Parameter> parameters = new List<Parameter>();
            // All values are already in the SQL text, so the parameter list stays empty.
            var dataTableRes = await GetDataTableAsync(sRequest, select, parameters);

            decimal debittotal = 0;
            decimal credittotal = 0;

                // Totals use only top-level rows, since group rows already contain their
                // children's nets. CopyToDataTable throws InvalidOperationException if no row has
                // parentid 0.
                var dTable = dataTableRes.Select(" parentid=0 ").CopyToDataTable();
                
            // For each column, the debit and credit totals are made equal by adding the gap to the
            // smaller side, and the amount is recorded for a difference row.
            for (var i = 1; i < 5; i++)
            {

                NetdebitTotal[i] = Convert.ToDecimal(dTable.Compute("sum(netdebit" + i + ")", "parentid=0"));
                NetCreditTotal[i] = Convert.ToDecimal(dTable.Compute("SUM(netcredit" + i + ")", "parentid=0"));
                differnce[i] = NetdebitTotal[i] - NetCreditTotal[i];
                if (NetdebitTotal[i] != NetCreditTotal[i])
                {
                    differnce[i] = NetdebitTotal[i] - NetCreditTotal[i]; 
                    // Example: net debit 1200 and net credit 1000 give a difference of 200, so the
                    // credit total becomes 1200 and Netcreditdiffernce gets 200.
                    if (differnce[i] > 0)
                    {
                        Netdebitdiffernce[i] = 0;
                        Netcreditdiffernce[i] = differnce[i];
                        NetCreditTotal[i] += differnce[i];
                    }
                    else if (differnce[i] < 0)
                    {
                        Netdebitdiffernce[i] = differnce[i];
                        Netcreditdiffernce[i] = 0;
                        NetdebitTotal[i] -= differnce[i];
                    }
                    else
                    {
                        Netdebitdiffernce[i] = 0;
                        Netcreditdiffernce[i] = 0;
                    }

                }
            }
            // Header values come from identity settings, plus the image URL of the first result
            // row, which must exist.
            var _headers = new AccountReportHeaders() {Companyname= Convert.ToString((sRequest.Identity.GetSetting("companyname").SettingValue)), Branch = Convert.ToString((sRequest.Identity.GetSetting("branchname").SettingValue)),Imageurl= dataTableRes.Rows[0]["imageurl"].ToString(),Dateperiod= "Trial Balance " + FromDate.ToString("dd-MM-yyyy") + " to " + ToDate.ToString("dd-MM-yyyy")};
            // One model per row in query order. Every row carries the same headers object, and the
            // closing balances are formatted as en-IN currency.
            for (var i = 0; i < dataTableRes.Rows.Count; i++)
                {
                models.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = Convert.ToInt64(dataTableRes.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(dataTableRes.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(dataTableRes.Rows[i]["parentid"]),
                    IsChild = Convert.ToBoolean(dataTableRes.Rows[i]["haschild"]),
                    Particulers = dataTableRes.Rows[i]["particulers"].ToString(),
                    NetDebit1 = Convert.ToDecimal(dataTableRes.Rows[i]["netdebit1"]),
                    NetCredit1 = Convert.ToDecimal(dataTableRes.Rows[i]["netcredit1"]),
                    NetDebit2 = Convert.ToDecimal(dataTableRes.Rows[i]["netdebit2"]),
                    NetCredit2 = Convert.ToDecimal(dataTableRes.Rows[i]["netcredit2"]),
                    NetDebit3 = Convert.ToDecimal(dataTableRes.Rows[i]["netdebit3"]),
                    NetCredit3 = Convert.ToDecimal(dataTableRes.Rows[i]["netcredit3"]),
                    NetDebit4 = Convert.ToDecimal(dataTableRes.Rows[i]["netdebit4"]),
                    NetCredit4 = Convert.ToDecimal(dataTableRes.Rows[i]["netcredit4"]),
                    ClosingBal1 = Convert.ToDecimal(dataTableRes.Rows[i]["closingbal1"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = Convert.ToDecimal(dataTableRes.Rows[i]["closingbal2"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = Convert.ToDecimal(dataTableRes.Rows[i]["closingbal3"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = Convert.ToDecimal(dataTableRes.Rows[i]["closingbal4"]).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    CompanyName = dataTableRes.Rows[i]["companyname"].ToString(),
                    Headers= _headers
                });
                
                }

            // Netdebitdiffernce holds only zero or negative values and Netcreditdiffernce only
            // zero or positive ones, so each sum is nonzero exactly when some column was balanced
            // on that side.
            if (Netdebitdiffernce.Sum(x => x) != 0 || Netcreditdiffernce.Sum(x => x) != 0 )
            {
                models.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild=false,
                    Particulers="Differnce in Opening Balance",
                    NetDebit1 = Netdebitdiffernce[1],
                    NetDebit2 = Netdebitdiffernce[2],
                    NetDebit3 = Netdebitdiffernce[3],
                    NetDebit4 = Netdebitdiffernce[4],
                    NetCredit1 = Netcreditdiffernce[1],
                    NetCredit2 = Netcreditdiffernce[2],
                    NetCredit3 = Netcreditdiffernce[3],
                    NetCredit4 = Netcreditdiffernce[4],
                    ClosingBal1 = Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal2 = Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal3 = Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal4 = Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                    ClosingBal = (debittotal - credittotal).ToString(),
                    CompanyName = ""
                });
            }

            // The "Totals" row closes the list. It carries the balanced totals and is the only row
            // with the grouped column layout, so the client reads the grid definition from the
            // last row.
            models.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
            {
                ChildId = 0,
                ParentId = 0,
                parent = 0,
                IsChild = false,
                Particulers = "Totals",

                NetDebit1 = NetdebitTotal[1],
                NetDebit2 = NetdebitTotal[2],
                NetDebit3 = NetdebitTotal[3],
                NetDebit4 = NetdebitTotal[4],
                NetCredit1 = NetCreditTotal[1],
                NetCredit2 = NetCreditTotal[2],
                NetCredit3 = NetCreditTotal[3],
                NetCredit4 = NetCreditTotal[4],
                ClosingBal1=Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                ClosingBal2= Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                ClosingBal3= Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                ClosingBal4= Convert.ToDecimal(0).ToString("C", new System.Globalization.CultureInfo("EN-in")),
                ClosingBal = (debittotal - credittotal).ToString(),
                    CompanyName = "",
                    groupColumns = reportcolumns
                });
            // Serializes the finished list to JSON; the response below returns the list itself.
            var xxxx = JsonConvert.SerializeObject(models);

            return new Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>> { Result = models };
        }

        /// <summary>
        /// get profit and loss report by uniqueid
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_accounting_getprofitandlossreport", AppName = "transact", MethodName = "getprofitandlossreport", ModuleName = "accounting", PackageName = "galmelio", Description = "get profit and loss report by uniqueid", ApiName = "getprofitandlossreport", ParamName1 = "fromdate", ParamName2 = "todate", ParamName3 = "companyid")]
        public async Task<Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>>> GetProfitandLossReport(Unibase.Platform.Data.SelectRequest sRequest, DateTime FromDate, DateTime ToDate, long CompanyId)

        {
            var _reportManager = DependencyConfig.Resolve<IReportManager>();
            // Rows are built into four lists and joined at the end, and the order of those lists
            // sets the order of the output.
            List<Galmelio.Transact.Accounting.Infos.AccountReport> OpIncomemodels = new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
            List<Galmelio.Transact.Accounting.Infos.AccountReport> NonOpIcomemodels= new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
            List<Galmelio.Transact.Accounting.Infos.AccountReport> OpExpmodels= new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
            List<Galmelio.Transact.Accounting.Infos.AccountReport> NonExpIcomemodels= new List<Galmelio.Transact.Accounting.Infos.AccountReport>();
            List<Galmelio.Transact.Accounting.Infos.AccountReport> Profitandlossmodels= new List<Galmelio.Transact.Accounting.Infos.AccountReport>();

            // Profit and loss query for one company, journals with status 2 or 4 dated between
            // FromDate and ToDate. Balances are shown as absolute values. Groups get ParentId 0 in
            // k, then take the parentid of the ledger group whose GroupName matches when that is
            // above 0. The inner join to indexb keeps only rows tied to the report type 'Operating
            // Income' through galmeliotransact_balancesheetgroups. Zero balances are dropped.
            var select= "   select  * from ( select 0  index1  ,  k.childid as childid ,  case when (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers ) >0  then  (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers  ) else k.parentid end   as parentid ,     k.particulers, case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end  as Balance,3 as orderbydata, case when (select ledgergroupid           from galmeliotransact_LedgerGroups where ledgergroupid= k.childid )<>0 and coalesce( d.balance,0.000) <>0 then true else false end   as haschild,'calamount' as calamount,k.installedappid,'a' as identityes,companyid,branchid,to_char( case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end, '999,999,999.99') as closingbal                  from (select m.ledgername, m.parentid,  sum(v.balance) as balance,companyid,branchid  from (select c.childid,c.parentid,  sum(c.balance) balance,companyid,branchid from (          select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,round(sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as debit,round(sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as credit,0 as obbalance,case  when (sum(je.debit )-sum(je.credit))<0 then  round( (sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) ,3) else round((sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) , 3) end as balance,0 as companyid,0 as branchid    from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid   inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid            and         galmeliocrm_companies.companyid='" + CompanyId.ToString() + "'                                                 left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate between  '" + FromDate.ToString() + "'  and  '" + ToDate.ToString() + "' and  j.journalstatusid in (2,4)  group by l.ledgerid,l.ledgergroupid,l.ledgername )c                group by c.parentid,c.childid,companyid,branchid)v inner join  (  select * from galmeliotransact_ledgerparents ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid)d  right join (select    lg.LedgerGroupId as childid,0 as ParentId ,lg.GroupName as Particulers,0 as installedappid    from       galmeliotransact_LedgerGroups lg  union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers,installedappid  from  galmeliotransact_ledgers l    ) k on k.childid=d.parentid  inner join   ( SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Operating Income')) union  select  ledgerid from galmeliotransact_ledgerparents   where parentid in(SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Operating Income')))  and ledgerid not in (select ledgerid from galmeliotransact_ledgers)  ) indexb on ( indexb.ledgergroupid=k.childid or k.parentid=indexb.ledgergroupid )    ) as d   where Balance<>0";
            List<Parameter> parameters = new List<Parameter>();
            // The four report-type queries run one after another on the same request, each with
            // the same empty parameter list.
            var OpincomeTable = await GetDataTableAsync(sRequest, select, parameters);

            // Same query text with the report type 'Operating Expense'.
            select = "    select  * from ( select 0  index1  ,  k.childid as childid ,  case when (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers ) >0  then  (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers  ) else k.parentid end   as parentid ,     k.particulers, case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end  as Balance,3 as orderbydata, case when (select ledgergroupid           from galmeliotransact_LedgerGroups where ledgergroupid= k.childid )<>0 and coalesce( d.balance,0.000) <>0 then true else false end   as haschild,'calamount' as calamount,k.installedappid,'a' as identityes,companyid,branchid,to_char( case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end, '999,999,999.99') as closingbal                  from (select m.ledgername, m.parentid,  sum(v.balance) as balance,companyid,branchid  from (select c.childid,c.parentid,  sum(c.balance) balance,companyid,branchid from (          select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,round(sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as debit,round(sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as credit,0 as obbalance,case  when (sum(je.debit )-sum(je.credit))<0 then  round( (sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) ,3) else round((sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) , 3) end as balance,0 as companyid,0 as branchid    from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid   inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid            and         galmeliocrm_companies.companyid='" + CompanyId.ToString() + "'                                                 left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate between  '" + FromDate.ToString() + "'  and  '" + ToDate.ToString() + "' and  j.journalstatusid in (2,4)  group by l.ledgerid,l.ledgergroupid,l.ledgername )c                group by c.parentid,c.childid,companyid,branchid)v inner join  (  select * from galmeliotransact_ledgerparents ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid)d  right join (select    lg.LedgerGroupId as childid,0 as ParentId ,lg.GroupName as Particulers,0 as installedappid    from       galmeliotransact_LedgerGroups lg  union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers,installedappid  from  galmeliotransact_ledgers l    ) k on k.childid=d.parentid  inner join   ( SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Operating Expense')) union  select  ledgerid from galmeliotransact_ledgerparents   where parentid in(SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Operating Expense')))  and ledgerid not in (select ledgerid from galmeliotransact_ledgers)  ) indexb on ( indexb.ledgergroupid=k.childid or k.parentid=indexb.ledgergroupid )    ) as d   where Balance<>0";
            var OpExpTable = await GetDataTableAsync(sRequest, select, parameters);

            // Totals sum only rows with parentid 0. With no such row, Compute returns DBNull, its
            // text is empty and Convert.ToDecimal throws FormatException, so each of these queries
            // must return at least one top-level row.
            decimal OpIncomeTotal = Convert.ToDecimal(OpincomeTable.Compute("sum(balance)", "parentid=0").ToString());
            decimal OpExpenceTotal = Convert.ToDecimal(OpExpTable.Compute("sum(balance)", "parentid=0").ToString());

            // Balances are absolute, so this is income minus expense. Example: income 5000 and
            // expense 6500 give -1500, which triggers the gross row further down.
            decimal Grossprofitorloss = OpIncomeTotal - OpExpenceTotal;

            // Same query text with the report type 'Non Operating Income'.
            select = "    select  * from ( select 0  index1  ,  k.childid as childid ,  case when (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers ) >0  then  (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers  ) else k.parentid end   as parentid ,     k.particulers, case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end  as Balance,3 as orderbydata, case when (select ledgergroupid           from galmeliotransact_LedgerGroups where ledgergroupid= k.childid )<>0 and coalesce( d.balance,0.000) <>0 then true else false end   as haschild,'calamount' as calamount,k.installedappid,'a' as identityes,companyid,branchid,to_char( case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end, '999,999,999.99') as closingbal                  from (select m.ledgername, m.parentid,  sum(v.balance) as balance,companyid,branchid  from (select c.childid,c.parentid,  sum(c.balance) balance,companyid,branchid from (          select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,round(sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as debit,round(sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as credit,0 as obbalance,case  when (sum(je.debit )-sum(je.credit))<0 then  round( (sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) ,3) else round((sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) , 3) end as balance,0 as companyid,0 as branchid    from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid   inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid            and         galmeliocrm_companies.companyid='" + CompanyId.ToString() + "'                                                 left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate between  '" + FromDate.ToString() + "'  and  '" + ToDate.ToString() + "' and  j.journalstatusid in (2,4)  group by l.ledgerid,l.ledgergroupid,l.ledgername )c                group by c.parentid,c.childid,companyid,branchid)v inner join  (  select * from galmeliotransact_ledgerparents ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid)d  right join (select    lg.LedgerGroupId as childid,0 as ParentId ,lg.GroupName as Particulers,0 as installedappid    from       galmeliotransact_LedgerGroups lg  union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers,installedappid  from  galmeliotransact_ledgers l    ) k on k.childid=d.parentid  inner join   ( SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Non Operating Income')) union  select  ledgerid from galmeliotransact_ledgerparents   where parentid in(SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Non Operating Income')))  and ledgerid not in (select ledgerid from galmeliotransact_ledgers)  ) indexb on ( indexb.ledgergroupid=k.childid or k.parentid=indexb.ledgergroupid )    ) as d   where Balance<>0";
            var NonOpIncometable = await GetDataTableAsync(sRequest, select, parameters);

            decimal NonOpIncomeTotal = Convert.ToDecimal(NonOpIncometable.Compute("sum(balance)", "parentid=0").ToString());

            // Same query text with the report type 'Non Operating Expense'.
            select = "    select  * from ( select 0  index1  ,  k.childid as childid ,  case when (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers ) >0  then  (SELEct parentid from galmeliotransact_LedgerGroups where GroupName =k.particulers  ) else k.parentid end   as parentid ,     k.particulers, case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end  as Balance,3 as orderbydata, case when (select ledgergroupid           from galmeliotransact_LedgerGroups where ledgergroupid= k.childid )<>0 and coalesce( d.balance,0.000) <>0 then true else false end   as haschild,'calamount' as calamount,k.installedappid,'a' as identityes,companyid,branchid,to_char( case when d.balance<0 then coalesce( -1*d.balance,0.000) else  coalesce( d.balance,0.000) end, '999,999,999.99') as closingbal                  from (select m.ledgername, m.parentid,  sum(v.balance) as balance,companyid,branchid  from (select c.childid,c.parentid,  sum(c.balance) balance,companyid,branchid from (          select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers ,round(sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as debit,round(sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate)),3) as credit,0 as obbalance,case  when (sum(je.debit )-sum(je.credit))<0 then  round( (sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) ,3) else round((sum(eval(je.debit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))-sum(eval(je.credit  || ' ' || j.operatortype  || ' ' ||  j.conversionrate))) , 3) end as balance,0 as companyid,0 as branchid    from   galmeliotransact_journalentries je inner join galmeliotransact_journals j on j.journalid=je.journalid inner join galmeliotransact_ledgers l on je.ledgerid=l.ledgerid         inner join galmeliotransact_LedgerGroups lg on lg.ledgergroupid=l.ledgergroupid inner join galmeliotransact_LedgerTypes lt on lt.ledgertypeid=lg.ledgertypeid  inner join galmeliocrm_branches on galmeliocrm_branches.branchid=j.branchid   inner join galmeliocrm_companies on galmeliocrm_companies.companyid=galmeliocrm_branches.companyid            and         galmeliocrm_companies.companyid='" + CompanyId.ToString() + "'                                                 left join galmeliocrm_contacts cnr on cnr.contactid=galmeliocrm_companies.companyid where j.journaldate between  '" + FromDate.ToString() + "'  and  '" + ToDate.ToString() + "' and  j.journalstatusid in (2,4)  group by l.ledgerid,l.ledgergroupid,l.ledgername )c                group by c.parentid,c.childid,companyid,branchid)v inner join  (  select * from galmeliotransact_ledgerparents ) m  on m.ledgerid=v.childid group by m.parentid,m.ledgername,companyid,branchid)d  right join (select    lg.LedgerGroupId as childid,0 as ParentId ,lg.GroupName as Particulers,0 as installedappid    from       galmeliotransact_LedgerGroups lg  union select   l.LedgerId as childid ,l.ledgergroupid as ParentId,l.ledgername as Particulers,installedappid  from  galmeliotransact_ledgers l    ) k on k.childid=d.parentid  inner join   ( SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Non Operating Expense')) union  select  ledgerid from galmeliotransact_ledgerparents   where parentid in(SELEct ledgergroupid from galmeliotransact_balancesheetgroups where reporttypeid in ( select reporttypeid from   galmeliotransact_reporttypes where   lower(reporttype)= lower('Non Operating Expense')))  and ledgerid not in (select ledgerid from galmeliotransact_ledgers)  ) indexb on ( indexb.ledgergroupid=k.childid or k.parentid=indexb.ledgergroupid )    ) as d   where Balance<>0";
            var NonOpExp = await GetDataTableAsync(sRequest, select, parameters);

            decimal NonOpExpTotal= Convert.ToDecimal(NonOpExp.Compute("sum(balance)", "parentid=0").ToString());
            // Heading row for the operating income block, with zero balance and empty closing
            // text.
            OpIncomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
            {
                ChildId = 0,
                ParentId = 0,
                parent = 0,
                IsChild =false,
                Particulers = "Operating Income", 
                Balance = 0,                 
                ClosingBal = "", 
                CompanyName = "", 
                FromDate = FromDate,
                ToDate = ToDate
            });

            // Operating income rows. Closing text comes straight from the SQL to_char output, and
            // the dates are the request dates, not values read back from the rows.
            for (var i=0;i< OpincomeTable.Rows.Count;i++) {
                OpIncomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport {
                    ChildId = Convert.ToInt64(OpincomeTable.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(OpincomeTable.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(OpincomeTable.Rows[i]["parentid"]),
                    IsChild= Convert.ToBoolean(OpincomeTable.Rows[i]["haschild"]),
                    Particulers = OpincomeTable.Rows[i]["particulers"].ToString(),
                    Balance = Convert.ToDecimal(OpincomeTable.Rows[i]["balance"]),
                    ClosingBal= OpincomeTable.Rows[i]["closingbal"].ToString(),
                    CompanyName = "",
                    FromDate = Convert.ToDateTime(FromDate),
                    ToDate = Convert.ToDateTime(ToDate)
                    
                });              
            }

            NonExpIcomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport { ChildId = 0, ParentId = 0, parent = 0,IsChild=false, Particulers = "Operating Expenses", Balance = 0, ClosingBal = "", CompanyName = "", FromDate = FromDate, ToDate = ToDate });

            // Operating expense rows, mapped the same way as income rows.
            for (var i = 0; i < OpExpTable.Rows.Count; i++)
            {
                OpExpmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = Convert.ToInt64(OpExpTable.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(OpExpTable.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(OpExpTable.Rows[i]["parentid"]),
                    IsChild= Convert.ToBoolean(OpExpTable.Rows[i]["haschild"]),
                    Particulers = OpExpTable.Rows[i]["particulers"].ToString(),
                    Balance = Convert.ToDecimal(OpExpTable.Rows[i]["balance"]),
                    ClosingBal= OpExpTable.Rows[i]["closingbal"].ToString(),
                    CompanyName = "",
                    FromDate = Convert.ToDateTime(FromDate),
                    ToDate = Convert.ToDateTime(ToDate)
                });
            }

            // Added only when the gross result is negative. It shows the signed amount, for
            // example -1500 as "-1500.00" in the invariant-style "0.00" format rather than as
            // currency.
            if (Grossprofitorloss < 0)
            {
                OpExpmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = 0,
                    ParentId = 0,
                    parent = 0,
                    IsChild = false,
                    Particulers = "Gros Profit Or Loss ",
                    Balance = Convert.ToDecimal(Grossprofitorloss),
                    ClosingBal = Grossprofitorloss.ToString("0.00"),
                    CompanyName = "",
                    FromDate = FromDate,
                    ToDate = ToDate
                });
            }

            NonOpIcomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport { ChildId = 0, ParentId = 0, parent = 0, IsChild = false, Particulers = "Non Operating Income ", ClosingBal = "", CompanyName = "", FromDate = FromDate, ToDate = ToDate });

            for (var i = 0; i < NonOpIncometable.Rows.Count; i++)
            {
                OpExpmodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = Convert.ToInt64(NonOpIncometable.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(NonOpIncometable.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(NonOpIncometable.Rows[i]["parentid"]),
                    IsChild=Convert.ToBoolean(NonOpIncometable.Rows[i]["haschild"]),
                    Particulers = NonOpIncometable.Rows[i]["particulers"].ToString(),
                    Balance = Convert.ToDecimal(NonOpIncometable.Rows[i]["balance"]),
                    ClosingBal= NonOpIncometable.Rows[i]["closingbal"].ToString(),
                    CompanyName= "",
                    FromDate = Convert.ToDateTime(FromDate),
                    ToDate = Convert.ToDateTime(ToDate)
                });
            }

            NonOpIcomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport { ChildId = 0, ParentId = 0, parent = 0, IsChild = false, Particulers = "Non Operating Expenses ", ClosingBal = "", CompanyName = "", FromDate = FromDate, ToDate = ToDate });

            // Non-operating expense rows, mapped the same way as the other blocks.
            for (var i = 0; i < NonOpExp.Rows.Count; i++)
            {
                NonExpIcomemodels.Add(new Galmelio.Transact.Accounting.Infos.AccountReport
                {
                    ChildId = Convert.ToInt64(NonOpExp.Rows[i]["childid"]),
                    ParentId = Convert.ToInt64(NonOpExp.Rows[i]["parentid"]),
                    parent = Convert.ToInt64(NonOpExp.Rows[i]["parentid"]),
                    IsChild= Convert.ToBoolean(NonOpExp.Rows[i]["haschild"]),
                    Particulers = NonOpExp.Rows[i]["particulers"].ToString(),
                    Balance = Convert.ToDecimal(NonOpExp.Rows[i]["balance"]),
                    ClosingBal= NonOpExp.Rows[i]["closingbal"].ToString(),
                    CompanyName = "",
                    FromDate = Convert.ToDateTime(FromDate),
                    ToDate = Convert.ToDateTime(ToDate)
                });
            }

            // The output order is the order of these four AddRange calls; moving an Add into a
            // different list moves that row to a different place in the report.
            Profitandlossmodels.AddRange(OpIncomemodels);
            Profitandlossmodels.AddRange(OpExpmodels);
            Profitandlossmodels.AddRange(NonOpIcomemodels);
            Profitandlossmodels.AddRange(NonExpIcomemodels);

            JsonConvert.SerializeObject(Profitandlossmodels);

            // Only Result is set; no total count is returned for this report.
            return new Unibase.Platform.Data.SelectResponse<List<Galmelio.Transact.Accounting.Infos.AccountReport>> { Result = Profitandlossmodels };

        }

        [SelectMethod(UniqueName = "galmelio_transact_accounting_getcompanysautocomplete", AppName = "transact", MethodName = "getcompanysautocomplete", ModuleName = "accounting", PackageName = "galmelio", Description = "get companys autocomplete", ApiName = "getcompanysautocomplete", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<Unibase.Platform.Data.SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> GetCompanysAutoCompleteAsync(Unibase.Platform.Data.SelectRequest srequest, string term, string authtoken)
        {

            // The company manager is resolved per call; its query applies the filter built below.
            var _companyManager = DependencyConfig.Resolve<Galmelio.CRM.Companies.Managers.ICompanyManager>();
            // Starts from whatever filter the request already carries and narrows it with AND, so
            // conditions set by the caller still apply.
            Exp filter = srequest.Filter();
            // An empty term, or the literal text "undefined" that a client can send for an unset
            // value, leaves the filter unchanged and lists companies by the request's filter
            // alone.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Like(Galmelio.CRM.Companies.Infos.Company.Property.CompanyName.ToString(), term);
            srequest.Filter(filter);
            // The narrowed filter is written back into the request before the call, so the manager
            // reads it from the request.
            var list = await _companyManager.GetCompaniesAsync(srequest);

            List<Unibase.Core.Helpers.AutoComplete.Option> options = new List<Unibase.Core.Helpers.AutoComplete.Option>();

            // Each company becomes one option built from its name twice and its id as text.
            if (list.Result.Count() > 0)
                options = list.Result
                          .Select(obj => new Unibase.Core.Helpers.AutoComplete.Option(obj.CompanyName, obj.CompanyName, obj.CompanyId.ToString()))
                          .ToList();
            else
            {
                // When nothing matches, one placeholder option is returned with an empty second
                // value and the id "0", so callers must treat id "0" as "no company".
                options.Add(new Unibase.Core.Helpers.AutoComplete.Option("No item found", "", "0"));
            }

            // TotalRecords is the number of options returned, so a search with no match reports 1
            // because of the placeholder.
            var responseResult = new Unibase.Platform.Data.SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>> { Result = options, TotalRecords = options.Count };
            return responseResult;
        }
        #endregion
    }




}
