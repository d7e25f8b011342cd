/*
 * Serves target definitions through the base manager's query helpers and splits a date range into
 * reporting periods. The two lookup methods add conditions to the incoming SelectRequest filter,
 * then hand the request to GetSingleAsync or GetListAsync on the base class. The autocomplete
 * method turns the rows it gets back into Option entries. GetBreakupDatesAsync never queries data:
 * it builds periods only from its arguments, sorted with the latest first. The methods share no
 * state beyond the request object each one receives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Targets.Enums;
using Unibase.Platform.Managers;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        #region Target Definition

        [SelectMethod(ApiName = "gettargetdefinitiondetails", ParamName1 = "targetdefinitionid", AppName = "tm", Description = "get targetdefinition details", UniqueName = "galmelio_tm_targets_gettargetdefinitiondetails", MethodName = "gettargetdefinitiondetails", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<TargetDefinition>> GetTargetDefinitionAsync(SelectRequest srequest, long TargetDefinitionId)
        {
            // The only condition this method adds is equality on TargetDefinitionId;
            // GetSingleAsync then returns one definition for that id.
            srequest
            .Filter
           (
               Exp.Eq(TargetDefinition.Property.TargetDefinitionId.ToString(), TargetDefinitionId)
           );

            return await base.GetSingleAsync<TargetDefinition>(srequest);

        }

        [SelectMethod(ApiName = "gettargetdefinitionsautocomplete", AppName = "tm", Description = "get targetdefinitions autocomplete", UniqueName = "galmelio_tm_targets_gettargetdefinitionsautocomplete", MethodName = "gettargetdefinitionsautocomplete", ModuleName = "targets", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetTargetDefinitionsAutoCompleteAsync(SelectRequest srequest, string term, string authtoken)
        {
            Exp exp = srequest.Filter();            
            // Only definitions whose RefStatusId is 2 or 3 are offered.
            int[] RefStatusIds = new int[] { 2, 3 };


            // The literal text undefined counts as no term, so the name condition is skipped and
            // every definition with an allowed status is eligible.
            if (!string.IsNullOrEmpty(term) && term != "undefined") exp &= Exp.Like(TargetDefinition.Property.TargetDefinitionName.ToString(), term);
            exp &= Exp.In(TargetDefinition.Property.RefStatusId.ToString(), RefStatusIds);
            srequest.Filter(exp);

            SelectResponse<List<TargetDefinition>> list = await base.GetListAsync<TargetDefinition>(srequest);

            List<Option> options = new List<Option>();
            // Each option uses the definition name for both text and label and the id as its
            // value. An empty result becomes one placeholder whose value is "0".
            if (list.Result.Count() > 0)
                options = list.Result.Select(obj => new Option(obj.TargetDefinitionName, obj.TargetDefinitionName, obj.TargetDefinitionId.ToString())).ToList();
            else
            {
                options.Add(new Option("No item found", "", "0"));
            }

            // TotalRecords is the number of options returned, so the placeholder alone gives 1. It
            // is not the count of matching rows in the store.
            var responseResult = new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
            return responseResult;
        }

        #endregion

        #region Breakup Dates        
        /// <summary>
        /// Returns periods only when the tenure, the day span and the month span agree. Any other
        /// combination gives an empty list, not an error.
        /// </summary>
        [SelectMethod(ApiName = "getbreakupdates", ParamName1 = "fromdate", ParamName2 = "todate", ParamName3 = "targetdefinitionid", ParamName4 = "breakuptenureid", AppName = "tm", Description = "get breakup dates", UniqueName = "galmelio_tm_targets_getbreakupdates", MethodName = "getbreakupdates", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<BreakupTenuresDates>>> GetBreakupDatesAsync(SelectRequest srequest, string FromDate, string ToDate, long TargetDefinitionId, string BreakupTenureId)
        {
            SelectResponse<List<BreakupTenuresDates>> Model = new SelectResponse<List<BreakupTenuresDates>>();
            Model.Result = new List<BreakupTenuresDates>();
            int days = 0;

            // If either date is null, the parsing is skipped and an empty list is returned.
            if (FromDate != null && ToDate != null)
            {

                // Keeps at most the first 10 characters, so a timestamp with a time part is parsed
                // by its date alone.
                FromDate = FromDate.Substring(0, Math.Min(FromDate.Length, 10));
                ToDate = ToDate.Substring(0, Math.Min(ToDate.Length, 10));

                var provider = CultureInfo.InvariantCulture;

                // The invariant culture keeps separators literal. Text matching none of the six
                // formats makes ParseExact throw FormatException.
                DateTime _FromDate = DateTime.ParseExact(FromDate, new[] { "dd.MM.yyyy", "dd-MM-yyyy", "dd/MM/yyyy", "yyyy.MM.dd", "yyyy-MM-dd", "yyyy/MM/dd" }, provider, DateTimeStyles.None);
                DateTime _ToDate = DateTime.ParseExact(ToDate, new[] { "dd.MM.yyyy", "dd-MM-yyyy", "dd/MM/yyyy", "yyyy.MM.dd", "yyyy-MM-dd", "yyyy/MM/dd" }, provider, DateTimeStyles.None);

                // A numeric tenure is turned into its TenureType name. A number with no named
                // member formats as digits, matches no branch below and yields an empty list.
                if (int.TryParse(BreakupTenureId, out _))
                {

                    int breakupTenureId = Convert.ToInt32(BreakupTenureId);
                    TenureType Tenure = (TenureType)breakupTenureId;

                    BreakupTenureId = Tenure.ToString();
                }

                // Both dates have no time part, so Days is a whole count of days between them.
                TimeSpan diffResult = _ToDate - _FromDate;
                DateTime diffdate = _FromDate;
                // Only the HalfYearly or Quarterly branch uses this first item. Each branch
                // compares the same string, so at most one of them runs.
                BreakupTenuresDates item = new BreakupTenuresDates();


                if (BreakupTenureId == "HalfYearly")
                {
                    DateTime startDate = _FromDate;
                    DateTime endDate = _ToDate;
                    // Counts calendar months touched, inclusive. April to March of the next year
                    // gives 1*12 + (3+1-4) = 12, and January to December of one year gives 0*12 +
                    // (12+1-1) = 12.
                    int monthsCount = (endDate.Year - startDate.Year) * 12 + (endDate.Month + 1 - startDate.Month);

                    if (monthsCount == 12)
                    {
                        item.BreakupTenureId = 1;
                        item.BreakupTenureName = "HalfYear1";
                        item.FromDate = _FromDate;
                        // Adding five months and taking that month's last day makes the first half
                        // six calendar months long. Starting in April, it ends on the last day of
                        // September.
                        var futureDate = _FromDate.AddMonths(5); // 5 months in the future
                        DateTime lastDayOfMonth = new DateTime(futureDate.Year, futureDate.Month, DateTime.DaysInMonth(futureDate.Year, futureDate.Month));
                        item.Todate = lastDayOfMonth;
                        // The second half starts the day after the first one ends and runs to
                        // ToDate.
                        diffdate = lastDayOfMonth.AddDays(1);
                        Model.Result.Add(item);

                        item = new BreakupTenuresDates();
                        item.BreakupTenureId = 2;
                        item.BreakupTenureName = "HalfYear2";
                        item.FromDate = diffdate;
                        item.Todate = _ToDate;
                        Model.Result.Add(item);

                    }
                }

                if (BreakupTenureId == "Monthly")
                {
                    days = diffResult.Days;
                    // Accepts a span of 1 to 365 days, so equal dates or a span over a year give
                    // no months.
                    if (days < 366 && days != 0)
                    {
                        DateTime start = _FromDate;
                        DateTime end = _ToDate;
                        // Moving end to its month's last day keeps the final month. Starting on
                        // day 15 and ending on day 10, the last start.AddMonths step would fall on
                        // day 15 and be dropped without this.
                        end = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
                        // The range is lazy, and TakeWhile stops at the first month start past
                        // end, so int.MaxValue is never reached.
                        List<DateTime> diff = Enumerable.Range(0, int.MaxValue).Select(e => start.AddMonths(e)).TakeWhile(e => e <= end).ToList();
                        // More than 12 month steps gives no rows at all.
                        if (diff.Count < 13)
                        {

                            foreach (var mon in diff)
                            {
                                item = new BreakupTenuresDates();

                                // The abbreviated month name, formatted with the current culture,
                                // must match a BreakupTenureType member name.
                                item.BreakupTenureId = (int)Enum.Parse(typeof(BreakupTenureType), mon.ToString("MMM"));
                                item.BreakupTenureName = mon.ToString("MMM");
                                item.FromDate = new DateTime(mon.Year, mon.Month, 1);
                                item.Todate = new DateTime(mon.Year, mon.Month, DateTime.DaysInMonth(mon.Year, mon.Month));
                                Model.Result.Add(item);
                            }

                            if (Model.Result.Count > 0)
                            {
                                // Each month was built as a full calendar month. Clipping the
                                // first and last ones makes the periods start at FromDate and end
                                // at ToDate.
                                Model.Result[0].FromDate = _FromDate;
                                Model.Result[Model.Result.Count - 1].Todate = _ToDate;
                            }
                        }
                    }

                }

                if (BreakupTenureId == "Quarterly")
                {
                    days = diffResult.Days;
                    if (days < 366 && days != 0)
                    {
                        DateTime start = _FromDate;
                        DateTime end = _ToDate;
                        DateTime tempDate = _FromDate;
                        int monthsCount = (end.Year - start.Year) * 12 + (end.Month + 1 - start.Month);



                        // As for half years, the range must touch exactly 12 calendar months, and
                        // here the day span must also be under 366.
                        if (monthsCount == 12)
                        {


                            // Each quarter covers three calendar months: the end of the month two
                            // months on. Starting in April, the quarters are April to June, July
                            // to September, October to December, then January to ToDate.
                            var futureDate = tempDate.AddMonths(2); // 2 months in the future
                            DateTime lastDayOfMonth = new DateTime(futureDate.Year, futureDate.Month, DateTime.DaysInMonth(futureDate.Year, futureDate.Month));
                            item.BreakupTenureId = 3;
                            item.BreakupTenureName = "Quarter1";
                            item.FromDate = _FromDate;
                            item.Todate = lastDayOfMonth;
                            diffdate = lastDayOfMonth.AddDays(1);
                            Model.Result.Add(item);

                            item = new BreakupTenuresDates();
                            item.BreakupTenureId = 4;
                            item.BreakupTenureName = "Quarter2";
                            item.FromDate = diffdate;
                            // diffdate is always the first of a month here, so adding two months
                            // then taking that month's last day closes a three-month quarter.
                            diffdate = diffdate.AddMonths(2);
                            lastDayOfMonth = new DateTime(diffdate.Year, diffdate.Month, DateTime.DaysInMonth(diffdate.Year, diffdate.Month));
                            item.Todate = lastDayOfMonth;
                            diffdate = lastDayOfMonth.AddDays(1);
                            Model.Result.Add(item);

                            item = new BreakupTenuresDates();
                            item.BreakupTenureId = 5;
                            item.BreakupTenureName = "Quarter3";
                            item.FromDate = diffdate;
                            diffdate = diffdate.AddMonths(2);
                            lastDayOfMonth = new DateTime(diffdate.Year, diffdate.Month, DateTime.DaysInMonth(diffdate.Year, diffdate.Month));
                            item.Todate = lastDayOfMonth;
                            diffdate = lastDayOfMonth.AddDays(1);
                            Model.Result.Add(item);

                            item = new BreakupTenuresDates();
                            item.BreakupTenureId = 6;
                            item.BreakupTenureName = "Quarter4";
                            item.FromDate = diffdate;
                            // The fourth quarter ends on ToDate itself rather than on a computed
                            // month end.
                            item.Todate = _ToDate;
                            Model.Result.Add(item);
                        }

                    }
                }

                if (BreakupTenureId == "Weekly")
                {
                    // Weeks need a span of 1 to 30 days that stays within one calendar month
                    // (monthsCount of 1).
                    if (diffResult.Days < 31 && diffResult.Days != 0)
                    {
                        DateTime __fromDate = _FromDate;
                        DateTime __toDate = _ToDate;

                        int monthsCount = (__toDate.Year - __fromDate.Year) * 12 + (__toDate.Month + 1 - __fromDate.Month);

                        if (monthsCount == 1)
                        {
                            CultureInfo culture = CultureInfo.CurrentCulture;
                            System.Globalization.Calendar calendar = culture.Calendar;

                            // Week numbers come from the current culture's calendar rule and first
                            // day of week, so the number of periods can change with the server
                            // culture. weeksCount is endWeek - startWeek + 1, counting both
                            // partial weeks. Weeks stop once one has reached the end date, as a
                            // Monday-to-Sunday range counts two Sunday-first weeks.
                            int startWeek = calendar.GetWeekOfYear(__fromDate, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
                            int endWeek = calendar.GetWeekOfYear(__toDate, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
                            int weeksCount = endWeek - startWeek + 1;

                            diffdate = _FromDate;
                            // Stops at the counted number of weeks, or earlier once the next start
                            // passes ToDate.
                            for (int i = 1; i <= weeksCount && diffdate <= _ToDate; i++)
                            {
                                item = new BreakupTenuresDates();

                                item.BreakupTenureId = (int)Enum.Parse(typeof(BreakupTenureType), "Week" + i.ToString());
                                item.BreakupTenureName = "Week" + i.ToString();
                                item.FromDate = diffdate;

                                var currentDayOfWeek = diffdate.DayOfWeek;

                                int daysUntilEndOfWeek = 0;

                                if (currentDayOfWeek != DayOfWeek.Sunday)
                                {
                                    // Days from the current day to the next Sunday: Monday gives 7
                                    // - 1 = 6 and Wednesday gives 4. A Sunday start gives 0, so
                                    // that Sunday is a week by itself.
                                    daysUntilEndOfWeek = (int)DayOfWeek.Saturday - (int)currentDayOfWeek + 1;
                                }

                                var lastDateOfWeek = diffdate.AddDays(daysUntilEndOfWeek);

                                if (i == weeksCount)
                                {
                                    // The last counted week always ends on ToDate, whatever its
                                    // computed Sunday.
                                    item.Todate = _ToDate; 
                                }
                                else if (daysUntilEndOfWeek == 0)
                                {
                                    // A Sunday start makes a one-day week.
                                    item.Todate = diffdate;
                                }
                                else
                                {
                                    item.Todate = lastDateOfWeek;
                                }
                                // The next week starts on the Monday after lastDateOfWeek.
                                diffdate = lastDateOfWeek.AddDays(1);
                                Model.Result.Add(item);
                            }

                        }
                    }
                }


                if (BreakupTenureId == "Daily")
                {
                    // A span of zero days is allowed here and gives one day. The dates must still
                    // fall in one calendar month.
                    if (diffResult.Days < 31)
                    {
                        diffdate = _FromDate;
                        DateTime toDate = _ToDate;
                        int monthsCount = (toDate.Year - diffdate.Year) * 12 + (toDate.Month + 1 - diffdate.Month);
                        if (monthsCount == 1)
                        {
                            // Days + 1 counts both ends. Day 1 to day 5 of a month gives Days = 4,
                            // so there are five single-day items, Day1 to Day5.
                            for (int i = 1; i <= diffResult.Days + 1; i++)
                            {
                                item = new BreakupTenuresDates();

                                // Every DayN name must exist in BreakupTenureType, as must the
                                // WeekN names above.
                                item.BreakupTenureId = (int)Enum.Parse(typeof(BreakupTenureType), "Day" + i.ToString());
                                item.BreakupTenureName = "Day" + i.ToString();
                                item.FromDate = diffdate;
                                item.Todate = diffdate;
                                diffdate = diffdate.AddDays(1);
                                Model.Result.Add(item);
                            }
                        }

                    }
                }
            }

            // Whatever branch ran, the periods come back with the latest FromDate first.
            Model.Result = Model.Result.OrderByDescending(m => m.FromDate).ToList();

            SelectResponse<List<BreakupTenuresDates>> models = Model;


            return models;
        }

        #endregion
    }
}
