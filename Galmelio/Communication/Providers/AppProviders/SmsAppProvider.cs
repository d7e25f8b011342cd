/*
 * Registers an SMS app with the platform's app framework. Fixed metadata comes from property
 * getters, and the configuration, permission and portlet-widget lists are built new on each call.
 * Keys come from the Resources alias, and several recur: Resources.Apps.Sms is both UniqueId and
 * the explicit IAppConfiguration.UniqueKey, and Resources.Widgets.SmsDefaultWidget is both
 * DefaultWidget and the widget placed in the Details portlet. The role-setting keys link the
 * configuration entries to the permission entries. Dependency, linked-app and search lookups
 * return null, and seeding only reports success.
 */
using System;
using System.Collections.Generic;
using Resources = Galmelio.Communications.Resources;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Providers;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Objects;
using Unibase.Platform.Apps.Enums;

namespace Galmelio.Communication.Providers.AppProviders
{
    /// <summary>
    /// The class holds no fields, so every getter returns a literal or a Resources key and gives
    /// the same value on each read.
    /// </summary>
    public class SmsAppProvider : BaseAppProvider, IAppProvider, IAppConfiguration
    {
        public string FriendlyName
        {
            get
            {
                return "SMS";
            }
        }
        public string GroupName
        {
            get
            {
                return "Integrations";
            }
        }
        public string AppImage
        {
            get
            {
                return "Tenants/default/icons/sms.png";
            }
        }
        public string IconName
        {
            get
            {
                return "fa fa-users";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Apps.Sms;
            }
        }
        public string Description
        {
            get
            {
                return "A text message service provided by the software to notify/alert the stake holders in a business environment.";
            }
        }
        public string BackgroudColor
        {
            get
            {
                return "bg-info dker";
            }
        }
        public bool InstallByDefault
        {
            get
            {
                return true;
            }
        }
        public UniqueKey ParentReport
        {
            get
            {
                return Resources.Reports.Sms;
            }
        }
        public UniqueKey ViewRoleSetting
        {
            get
            {
                return Resources.RoleSettings.ViewSms;
            }
        }
        public UniqueKey AppKey
        {
            get
            {
                return Resources.AppKeys.Sms;
            }
        }
        public UniqueKey DefaultWidget
        {
            get
            {
                return Resources.Widgets.SmsDefaultWidget;
            }
        }
        /// <summary>
        /// The markup has one placeholder, {{sendername}}, inside the element with id Column1, so
        /// the widget shows a single value.
        /// </summary>
        public string DefaultWidgetTemplateText
        {
            get
            {
                return "<div class='media align-items-center'><div class='media-body'><div class='text-white text-capitalize display-6 mb-5 font-weight-400' id='Column1'>{{sendername}}</div></div></div>";
            }
        }
        public string DefaultWidgetParameters
        {
            get
            {
                return "smsid:=:recordid";
            }
        }
        /// <summary>
        /// Null here means the app declares no parent app key.
        /// </summary>
        public UniqueKey ParentAppKey
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// An explicit interface member, reachable only through an IAppConfiguration reference. It
        /// returns the same key as UniqueId, so changing one without the other would give the app
        /// two different identities.
        /// </summary>
        UniqueKey IAppConfiguration.UniqueKey
        {
            get
            {
                return Resources.Apps.Sms;
            }
        }
        /// <summary>
        /// Builds three entries in this order: a Permissions setting that loads an embedded script
        /// and runs JsFunction, a default CreateSms sheet, and an EditSms action. Create and edit
        /// both open Resources.Forms.CreateSms but are gated by different role settings, CreateSms
        /// and UpdateSms.
        /// </summary>
        public List<AppConfiguration> GetAppConfigurations()
        {
            var list = new List<AppConfiguration>();
            var appConfig = new AppConfiguration() { SettingName = "Permissions", RoleSetting = Resources.RoleSettings.AdministrateSms, SettingUrl = "platform/permission/components/permissions.js", Permission = PermissionLevel.Global, UniqueKey = Resources.AppConfigurations.SmsPermission, SettingUrlType = SettingUrlType.EmbeddedScript, AppConfigType = AppConfigType.Setting, JsFunction = "Unibase.Platform.Permissions.Components.Permission.Instance().init();", Ungrouped = false };
            list.Add(appConfig);
            appConfig = new AppConfiguration() { SettingName = "CreateSms", RoleSetting = Resources.RoleSettings.CreateSms, SettingUrl = "", Permission = PermissionLevel.Global, UniqueKey = Resources.AppConfigurations.CreateSms, IsDefault = true, AppConfigType = AppConfigType.Setting, Icon = "fa fa-plus", FormUniqueKey = Resources.Forms.CreateSms, SettingUrlType = SettingUrlType.Sheet, Ungrouped = true };
            list.Add(appConfig);
            appConfig = new AppConfiguration() { SettingName = "EditSms", RoleSetting = Resources.RoleSettings.UpdateSms, SettingUrl = "", Permission = PermissionLevel.Global, UniqueKey = Resources.AppConfigurations.UpdateSms, IsDefault = true, AppConfigType = AppConfigType.Action, Icon = "fa fa-pencil", FormUniqueKey = Resources.Forms.CreateSms, SettingUrlType = SettingUrlType.Sheet, Ungrouped = true};
            list.Add(appConfig);
            return list;
        }
        /// <summary>
        /// Returns four permissions: Create, View, Update and Delete. Each has its own SettingType:
        /// RoleSetting, VisibilitySetting, ActionSetting and AccessSetting. Create allows only Own
        /// and Global. The other three allow Own, Reporting, UnderMe and Branch, but not Global.
        /// </summary>
        public List<AppPermission> GetAppPermissions()
        {
            var list = new List<AppPermission>();
            AppPermission permission = new AppPermission() { Description = "Create Sms App", SettingName = "Create", SystemName = Resources.RoleSettings.CreateSms, ApplicableValues = new List<PermissionLevel>() { PermissionLevel.Own, PermissionLevel.Global }, SettingType = SettingType.RoleSetting };
            list.Add(permission);
            permission = new AppPermission() { Description = "View Sms App", SettingName = "View", SystemName = Resources.RoleSettings.ViewSms, ApplicableValues = new List<PermissionLevel>() { PermissionLevel.Own, PermissionLevel.Reporting, PermissionLevel.UnderMe, PermissionLevel.Branch }, SettingType = SettingType.VisibilitySetting };
            list.Add(permission);
            permission = new AppPermission() { Description = "update Sms App", SettingName = "Update", SystemName = Resources.RoleSettings.UpdateSms, ApplicableValues = new List<PermissionLevel>() { PermissionLevel.Own, PermissionLevel.Reporting, PermissionLevel.UnderMe, PermissionLevel.Branch }, SettingType = SettingType.ActionSetting };
            list.Add(permission);
            permission = new AppPermission() { Description = "delete Sms App", SettingName = "Delete", SystemName = Resources.RoleSettings.DeleteSms, ApplicableValues = new List<PermissionLevel>() { PermissionLevel.Own, PermissionLevel.Reporting, PermissionLevel.UnderMe, PermissionLevel.Branch }, SettingType = SettingType.AccessSetting };
            list.Add(permission);
            return list;
        }
        /// <summary>
        /// Returns null rather than an empty list, so a caller that iterates the result must check
        /// for null first. GetLinkedApps and GetSearchResults behave the same way.
        /// </summary>
        public List<string> GetDependencies()
        {
            return null;
        }
        public List<LinkedApp> GetLinkedApps()
        {
            return null;
        }
        /// <summary>
        /// The request argument is not read.
        /// </summary>
        public List<string> GetSearchResults(SelectRequest request)
        {
            return null;
        }
        /// <summary>
        /// Places one widget at portlet index 1 and widget index 1 in a portlet named Details. It
        /// uses the same key as DefaultWidget, so the two must change together.
        /// </summary>
        public List<PortletWidget> GetPortletWidgets()
        {
            var portletWidgets = new List<PortletWidget>();
            var portletWidget = new PortletWidget() { PortletName = "Details", PortletIndex = 1, WidgetIndex = 1, WidgetUniqueId = Resources.Widgets.SmsDefaultWidget };
            portletWidgets.Add(portletWidget);
            return portletWidgets;
        }
        /// <summary>
        /// Neither request nor InstalledAppId is read, and no records are created. The method only
        /// returns a success response with a message and a null second argument.
        /// </summary>
        public ActionResponse SeedData(ActionRequest request, long InstalledAppId)
        {
            return ActionResponse.CreateSuccessResponse("SmsPage successfully installed", null);
        }
    }
}
