/*
 * Holds one flag per weekday, Sunday to Saturday, for one ShiftId and WeekId, scoped by
 * InstalledappId.
 */
using Unibase.Platform.Data;

namespace Galmelio.HRMS.Leaves.Requests
{
    public class CalendarWeekItems : BaseRequest
    {
        public long WeekItemId { get; set; }
        public long ShiftId { get; set; }
        public int WeekId { get; set; }
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public long InstalledappId { get; set; }
    }
}
