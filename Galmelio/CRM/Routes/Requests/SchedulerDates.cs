/*
 * Holds one scheduler row: a number, the date and day as text, and a validity flag.
 */
namespace Galmelio.CRM.Routes.Requests
{
    public class SchedulerDates
    {
        public int RowId { get; set; }
        public string SchedulerDate { get; set; }
        public string Day { get; set; }
        public bool IsValid { get; set; }
    }
}
