/*
 * Marks, per shift and installed app, which weekdays count on every occurrence. Setting AllSundays
 * and AllSaturdays, for example, covers both of those days in every week.
 */
using Unibase.Platform.Data;

namespace Galmelio.HRMS.Leaves.Requests
{
    public class HolidayCalendar : BaseRequest
    {
        public long HolidayCalendarId { get; set; }
        public long ShiftId { get; set; }
        public bool AllSundays { get; set; }
        public bool AllMondays { get; set; }
        public bool AllTuesdays { get; set; }
        public bool AllWednesdays { get; set; }
        public bool AllThursdays { get; set; }
        public bool AllFridays { get; set; }
        public bool AllSaturdays { get; set; }
        public long InstalledappId { get; set; }
    }

}
