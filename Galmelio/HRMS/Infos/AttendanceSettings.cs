/*
 * Holds attendance thresholds read from galmeliohrms_attendancesettings, keyed by SettingId and
 * carrying a ShiftId. They are the minimum and maximum hours for a full day and a half day, a
 * MaxHoursRequried flag and an InputHours count. GetQuery selects every mapped column, and
 * GetDefaultSort puts the highest settingid first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    public class AttendanceSettings : BaseInfo, IInfo
    {
        #region IInfo Members

        public long ShiftId { get; set; }
        public long SettingId { get; set; }
        /// <summary>
        /// The four hour thresholds are held as DateTime values rather than numbers, unlike the int
        /// InputHours.
        /// </summary>
        public DateTime MinHoursPerDay { get; set; }
        public DateTime MinHoursPerHalfDay { get; set; }
        public DateTime MaxHoursPerDay { get; set; }
        public DateTime MaxHoursPerHalfDay { get; set; }
        public bool MaxHoursRequried { get; set; }
        public int InputHours { get; set; }
        public string __TableName { get { return "galmeliohrms_attendancesettings"; } }

        public enum Property
        {
            ShiftId,
            SettingId,
            MinHoursPerDay,
            MinHoursPerHalfDay,
            MaxHoursPerDay,
            MaxHoursPerHalfDay,
            MaxHoursRequried,
            InputHours

        }
        public override Select GetQuery()
        {
            return new Select("galmeliohrms_attendancesettings").Columns(
            "galmeliohrms_attendancesettings.settingid ",
            "galmeliohrms_attendancesettings.shiftid",
            "galmeliohrms_attendancesettings.minhoursperday",
            "galmeliohrms_attendancesettings.minhoursperhalfday",
            "galmeliohrms_attendancesettings.maxhoursperday",
            "galmeliohrms_attendancesettings.maxhoursperhalfday",
            "galmeliohrms_attendancesettings.maxhoursrequried",
            "galmeliohrms_attendancesettings.inputhours");
        }



        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("settingid", SortOrder.Descending));
            return sorts;
        }

        #endregion
    }
}
