
/*
 * Holds one employee's target, achieved amount and percentage, along with a nullable ParentId and
 * an IsChild flag.
 */
namespace Galmelio.TM.Targets.Infos
{
   public class EmployeesTarget
    {
        public string EmployeeId { get; set; }
        public string EmployeeName { get; set; }       
        public long? ParentId { get; set; }
        public decimal TargetValue { get; set; }
        public bool IsChild { get; set; }
        public decimal AchievedTarget { get; set; }
        public decimal Percentage { get; set; }
    }
}
