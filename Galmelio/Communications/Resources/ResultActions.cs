/*
 * Holds result action keys built from the shared KeyParameters. The SMS and mail outcomes are
 * typed as forms, and the task outcomes are typed as tasks.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    public class ResultActions
    {
        public ResultActions()
        {

        }
        public static UniqueKey SmsDelivered = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Form, "SmsDelivered");
        public static UniqueKey MailSent = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Form, "MailSent");
        public static UniqueKey MailDelivered = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Form, "MailDelivered");

        /// <summary>
        /// These task outcome keys use UniqueType.Task rather than Form, so they differ from the
        /// keys above in type as well as in name.
        /// </summary>
        public static UniqueKey TaskApproved = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Task, "TaskApproved");
        public static UniqueKey TaskRejected = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Task, "TaskRejected");
        public static UniqueKey TaskOnHold = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Task, "TaskOnHold");

    }
}
