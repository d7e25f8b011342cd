/*
 * Maps one dated day of galmeliohrms_holidays, linked by HolidayRequestId to a HolidayRequest span
 * and carrying a ShiftId plus IsWeekend and IsWorkingDay flags. GetQuery returns the holiday date
 * through date(), which drops any time part. GetDefaultSort lists the highest HolidayId first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    public class Holiday : BaseInfo, IInfo
    {
        #region IInfo Members

        public enum property
        {
            HolidayId,
            HolidayRequestId,
            HoliDayName,
            HolidayDate,
            IsWeekend,
            ShiftId,
            IsWorkingDay
        }

        #endregion

        public long HolidayId { get; set; }
        public long HolidayRequestId { get; set; }
        public string HoliDayName { get; set; }
        public bool IsWeekend { get; set; }
        public long ShiftId { get; set; }
        /// <summary>
        /// IsWorkingDay and IsWeekend are separate flags, so one row can carry both, for example a
        /// weekend date marked as working.
        /// </summary>
        public bool IsWorkingDay { get; set; }
        public DateTime HolidayDate { get; set; }
        public string __TableName { get { return "galmeliohrms_holidays"; } }

        public override Select GetQuery()
        {
            return new Select("galmeliohrms_holidays").Columns(
            "galmeliohrms_holidays.holidayid",
            "galmeliohrms_holidays.HolidayRequestId",
            "galmeliohrms_holidays.HoliDayName",
            "galmeliohrms_holidays.IsWeekend",
            "galmeliohrms_holidays.ShiftId",
            "galmeliohrms_holidays.isworkingday",
            "date(galmeliohrms_holidays.holidaydate) as holidaydate");
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("HolidayId", SortOrder.Descending));
            return sorts;
        }
    }
}
