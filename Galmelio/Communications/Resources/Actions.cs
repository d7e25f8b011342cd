/*
 * Builds the module's identifiers as static UniqueKey fields, grouped by purpose: actions, apps,
 * module keys, workflow steps, configurations, reports, role settings, data lists and widgets.
 * Each key comes from the same six-part constructor: company, module type, module, an app part, a
 * UniqueType category and a name. The first three parts always come from KeyParameters. The app
 * part is either the shared App value or the key's own name, so the category and the app part
 * often separate keys that share a name. Other code reads these fields directly, as the SMS detail
 * panel does with Reports.Sms and Widgets.SmsDefaultWidget. ErrorCodes stands apart: it holds
 * plain strings, not keys.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    /// <summary>
    /// These shared parts feed every key in this file. Changing one changes the identity of every
    /// key built from it.
    /// </summary>
    static class KeyParameters
    {
        /// <summary>
        /// Every key in this file passes this value as its first argument.
        /// </summary>
        public static string Company = "Galmelio";
        /// <summary>
        /// Every key in this file passes this value as its second argument.
        /// </summary>
        public static ModuleType ModuleType = ModuleType.Service;
        /// <summary>
        /// Every key in this file passes this value as its third argument. It holds the same text
        /// as App, but the two are separate fields and can change independently.
        /// </summary>
        public static string Module = "Communication";
        /// <summary>
        /// Only some keys read this value as their app part: all Actions, AutomationProviders,
        /// AppConfigurations, DataLists and Widgets keys, Apps.Mail, AppKeys.Sms, the first five
        /// RoleSettings, and Reports Sms, ReportBuilder and MailServer. Keys that pass their own
        /// name as the app part, such as Apps.Tasks with "Tasks", ignore this field. Changing it
        /// moves only the keys listed here.
        /// </summary>
        public static string App = "Communication";
    }
    /// <summary>
    /// The last argument must stay the same for a key to be found again.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// All nineteen action keys use the shared App value and the Action category, so within
        /// this class only the final name tells them apart.
        /// </summary>
        public static UniqueKey Mails = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Mails");
        public static UniqueKey MailsPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "MailsPost");
        /// <summary>
        /// Actions.Sms, Apps.Sms, AppKeys.Sms, Reports.Sms and DataLists.Sms all end in "Sms". They
        /// differ in the UniqueType argument, and Apps.Sms also differs in its app part, "Sms"
        /// instead of the shared App value.
        /// </summary>
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Sms");
        public static UniqueKey SmsPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "SmsPost");
        public static UniqueKey Meetings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Meetings");
        public static UniqueKey MeetingsPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "MeetingsPre");
        public static UniqueKey MeetingsUpdateTarget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "MeetingsUpdateTarget");
        public static UniqueKey Guests = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Guests");
        public static UniqueKey GuestPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "GuestPre");
        public static UniqueKey Gallery = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Gallery");
        public static UniqueKey GalleryPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "GalleryPost");
        public static UniqueKey EventGuests = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EventGuests");
        public static UniqueKey EventPreferencesPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EventPreferencesPre");
        public static UniqueKey UploadImage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "UploadImage");
        public static UniqueKey BannerPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "BannerPre");
        public static UniqueKey Events = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Events");
        public static UniqueKey EventPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "EventPre");
        public static UniqueKey PredictedImage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "PredictedImage");
        public static UniqueKey DmsPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "DmsPost");
    }
    /// <summary>
    /// Most app keys pass their own name as the app part. Mail passes the module's shared App value
    /// instead.
    /// </summary>
    public class Apps
    {
        /// <summary>
        /// Every key here except Mail repeats its name as the app part. For example, SMSSender
        /// passes "SMSSender" both fourth and last.
        /// </summary>
        public static UniqueKey SMSSender = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMSSender", UniqueType.App, "SMSSender");
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.App, "Tasks");
        /// <summary>
        /// Apps.Mail has no matching entry in AppKeys.
        /// </summary>
        public static UniqueKey Mail = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.App, "Mail");
        public static UniqueKey Meetings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Meetings", UniqueType.App, "Meetings");
        public static UniqueKey SMSProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMSProvider", UniqueType.App, "SMSProvider");
        public static UniqueKey Template = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Template", UniqueType.App, "Template");
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Sms", UniqueType.App, "Sms");
        public static UniqueKey TemplateProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateProvider", UniqueType.App, "TemplateProvider");
        public static UniqueKey TaskReminders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaskReminders", UniqueType.App, "TaskReminders");
        public static UniqueKey Reminders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Reminders", UniqueType.App, "Reminders");
    }
    /// <summary>
    /// Same names as the app keys, built with the module type. Sms uses the shared App value, and
    /// the task reminder entry is singular here but plural in the app keys.
    /// </summary>
    public static class AppKeys
    {
        /// <summary>
        /// AppKeys mirror Apps one for one except for Mail, which is absent here, and the singular
        /// TaskReminder. Each one uses the Module category where Apps uses App.
        /// </summary>
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Module, "Sms");
        public static UniqueKey SMSSender = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMSSender", UniqueType.Module, "SMSSender");
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.Module, "Tasks");
        public static UniqueKey Meetings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Meetings", UniqueType.Module, "Meetings");
        public static UniqueKey SMSProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMSProvider", UniqueType.Module, "SMSProvider");
        public static UniqueKey Template = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Template", UniqueType.Module, "Template");
        public static UniqueKey TemplateProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateProvider", UniqueType.Module, "TemplateProvider");
        /// <summary>
        /// The app part and name are "TaskReminder", matching RoleSettings.ViewTaskReminder's app
        /// part, while Apps and Reports use "TaskReminders".
        /// </summary>
        public static UniqueKey TaskReminder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaskReminder", UniqueType.Module, "TaskReminder");
        public static UniqueKey Reminders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Reminders", UniqueType.Module, "Reminders");
    }
    /// <summary>
    /// Keys for the workflow steps. The executed-step handler matches steps by display names such
    /// as "Send Sms", not by these keys.
    /// </summary>
    public static class AutomationProviders
    {
        /// <summary>
        /// All three steps share the shared App value and the WorkflowProvider category, so only
        /// the last argument separates them.
        /// </summary>
        public static UniqueKey SendTask = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.WorkflowProvider, "SendTask");
        public static UniqueKey SendSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.WorkflowProvider, "SendSms");
        public static UniqueKey SendEmail = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.WorkflowProvider, "SendEmail");
    }
    /// <summary>
    /// CreateSms and UpdateSms here take the same first five-part prefix as RoleSettings.CreateSms
    /// and RoleSettings.UpdateSms. Only the Configuration and RoleSetting categories keep these
    /// pairs apart.
    /// </summary>
    public class AppConfigurations
    {
        /// <summary>
        /// The five configuration keys all use the shared App value, so renaming any of them
        /// changes that key's identity as well.
        /// </summary>
        public static UniqueKey SmsPermission = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Configuration, "SmsPermission");
        public static UniqueKey SmsNotifications = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Configuration, "SmsNotifications");
        public static UniqueKey SmsTemplates = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Configuration, "SmsTemplates");
        public static UniqueKey CreateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Configuration, "CreateSms");
        public static UniqueKey UpdateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Configuration, "UpdateSms");
    }
    /// <summary>
    /// Several names are spelled oddly, such as "TaslListNew" and "SMS_rovider_Report". These
    /// spellings are part of each key's identity, so they cannot be corrected without moving the
    /// stored key.
    /// </summary>
    public static class Reports
    {
        /// <summary>
        /// The SMS detail panel names this report as its ReportUniqueId. Renaming it, or changing
        /// its category or app part, detaches the panel from its data source.
        /// </summary>
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "Sms");
        /// <summary>
        /// ReportBuilder uses the shared App value, while Report on the next line uses "Report" as
        /// its app part.
        /// </summary>
        public static UniqueKey ReportBuilder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportBuilder");
        public static UniqueKey Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Report", UniqueType.Report, "Report");
        /// <summary>
        /// Tasks and Tasks_Report are separate keys. Each uses its own name as the app part, so
        /// they differ in both places.
        /// </summary>
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.Report, "Tasks");
        public static UniqueKey TaslListNew = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaslListNew", UniqueType.Report, "TaslListNew");
        /// <summary>
        /// SMS_Sender_Report uses its own name as the app part, not "SMSSender" as Apps.SMSSender
        /// does. The two keys therefore share no app part.
        /// </summary>
        public static UniqueKey SMS_Sender_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMS_Sender_Report", UniqueType.Report, "SMS_Sender_Report");
        public static UniqueKey Meetings_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Meetings_Report", UniqueType.Report, "Meetings_Report");
        public static UniqueKey SMS_rovider_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SMS_rovider_Report", UniqueType.Report, "SMS_rovider_Report");
        public static UniqueKey Templates = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Templates", UniqueType.Report, "Templates");
        public static UniqueKey Tasks_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks_Report", UniqueType.Report, "Tasks_Report");
        /// <summary>
        /// The name is all lower case, unlike "TemplateProvider" in Apps and AppKeys. The two
        /// spellings are passed as different strings.
        /// </summary>
        public static UniqueKey templateprovider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "templateprovider", UniqueType.Report, "templateprovider");
        public static UniqueKey TaskReminders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaskReminders", UniqueType.Report, "TaskReminders");
        /// <summary>
        /// Reminders, like TaskReminders above it, reuses the exact app part and name of the
        /// matching Apps key but with the Report category.
        /// </summary>
        public static UniqueKey Reminders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Reminders", UniqueType.Report, "Reminders");
        /// <summary>
        /// Although it sits among the reports, this is built as an entity definition. It has the
        /// same arguments as DataLists.MailServer, so both describe the same key.
        /// </summary>
        public static UniqueKey MailServer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.EntityDefinition, "MailServer");
    }
    /// <summary>
    /// Role settings split into two groups. The first five use the shared App value, while the View
    /// entries from ViewSms onward each pass their own app part.
    /// </summary>
    public static class RoleSettings
    {
        /// <summary>
        /// ViewReport uses the shared App value and the RoleSetting category. Its name does not tie
        /// it to any single report key above.
        /// </summary>
        public static UniqueKey ViewReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "ViewReport");
        public static UniqueKey AdministrateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "AdministrateSms");
        public static UniqueKey CreateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "CreateSms");
        public static UniqueKey UpdateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "UpdateSms");
        /// <summary>
        /// DeleteSms has no Configuration counterpart, unlike CreateSms and UpdateSms.
        /// </summary>
        public static UniqueKey DeleteSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "DeleteSms");
        /// <summary>
        /// Uses "Communication_Communication" as its app part, unlike the other SMS role settings,
        /// which use the shared App value.
        /// </summary>
        public static UniqueKey ViewSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Communication_Communication", UniqueType.RoleSetting, "ViewSms");
        /// <summary>
        /// ViewTask uses the app part "Task" and ViewTasks uses "Tasks". They are two distinct
        /// keys, and only the second matches the app part of Apps.Tasks.
        /// </summary>
        public static UniqueKey ViewTask = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Task", UniqueType.RoleSetting, "ViewTask");
        public static UniqueKey ViewMeetings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Meetings", UniqueType.RoleSetting, "ViewMeetings");
        public static UniqueKey ViewTemplate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Template", UniqueType.RoleSetting, "ViewTemplate");
        public static UniqueKey ViewTasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.RoleSetting, "ViewTasks");
        /// <summary>
        /// The app part "TemplateProvider" matches Apps.TemplateProvider's, not the lower-case
        /// "templateprovider" used by the report.
        /// </summary>
        public static UniqueKey ViewTemplateProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TemplateProvider", UniqueType.RoleSetting, "ViewTemplateProvider");
        public static UniqueKey ViewTaskReminder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaskReminder", UniqueType.RoleSetting, "ViewTaskReminder");
        /// <summary>
        /// The app part here is "Reminder", while Apps, AppKeys and Reports use "Reminders".
        /// </summary>
        public static UniqueKey ViewReminder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Reminder", UniqueType.RoleSetting, "ViewReminder");
    }
    /// <summary>
    /// Both data list keys use the EntityDefinition category with the shared App value.
    /// </summary>
    public static class DataLists
    {
        /// <summary>
        /// DataLists.Sms differs from Reports.Sms only in its category, EntityDefinition instead of
        /// Report.
        /// </summary>
        public static UniqueKey Sms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.EntityDefinition, "Sms");
        public static UniqueKey MailServer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.EntityDefinition, "MailServer");
    }
    /// <summary>
    /// The SMS detail panel uses SmsDefaultWidget both as its UniqueKey and as its AppUniqueId, so
    /// one key names the widget in both roles.
    /// </summary>
    public static class Widgets
    {
        public static UniqueKey SmsDefaultWidget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.WidgetDefinition, "SmsDefaultWidget");
    }
    /// <summary>
    /// These codes are plain strings, not UniqueKey values, so they are not built from
    /// KeyParameters and do not change when those parts change.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// Both codes hold the same value, so a caller cannot tell an invalid token from missing
        /// permissions by code alone.
        /// </summary>
        public static string InvalidToken = "AA100101";
        /// <summary>
        /// Callers that compare a response code to either field match both, because the strings are
        /// equal. Giving one a new value separates them.
        /// </summary>
        public static string InvalidPermissions = "AA100101";
    }
}
