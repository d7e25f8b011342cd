/*
 * Pairs a target amount with its achieved amount and a status flag.
 */
namespace Galmelio.TM.Targets.Infos
{
   public class TargetAchive
    {
        public decimal Target { get; set; }
        public decimal Acheive { get; set; }   
        public bool AchieveStatus { get; set; }
    }
}
