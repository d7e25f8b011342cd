/*
 * Three fixed user-facing strings: one for a missing target definition, one for a definition whose
 * stage is missing, and one reporting a successful targets versus achievements update.
 */
namespace Galmelio.TM.Targets
{
    /// <summary>
    /// Messages of the target manager's responses.
    /// </summary>
    public static class Constants
    {
        public const string TargetDefinitionIsNull = "Target definition not found";
        public const string TargetDefinitionStageIsNull = "Stage not found for the target definition";
        public const string EmployeeSucessMessage = "Targets vs achievements updated successfully";
    }
}
