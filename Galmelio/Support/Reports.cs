/*
 * Defines report keys of type UniqueType.Report from the shared KeyParameters values, most of them
 * named after their field through nameof.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    public static class Reports
    {
        public static UniqueKey Support_Settings_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Support_Settings_Report), UniqueType.Report, nameof(Support_Settings_Report));
        /// <summary>
        /// Uses the literal "Level Groups_Report" for both name arguments rather than nameof, so
        /// this key's name holds a space and no longer follows the field name.
        /// </summary>
        public static UniqueKey Level_Groups_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Level Groups_Report", UniqueType.Report, "Level Groups_Report");
        public static UniqueKey Ticket_Groups_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Ticket_Groups_Report), UniqueType.Report, nameof(Ticket_Groups_Report));
        /// <summary>
        /// The key name here is "ServiceCalls", without the _Report suffix carried by the other
        /// fields.
        /// </summary>
        public static UniqueKey ServiceCalls = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(ServiceCalls), UniqueType.Report, nameof(ServiceCalls));
        public static UniqueKey SLA_Policy_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(SLA_Policy_Report), UniqueType.Report, nameof(SLA_Policy_Report));
        public static UniqueKey Issue_Groups_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Issue_Groups_Report), UniqueType.Report, nameof(Issue_Groups_Report));
        public static UniqueKey Support_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Support_Report), UniqueType.Report, nameof(Support_Report));
    }
}
