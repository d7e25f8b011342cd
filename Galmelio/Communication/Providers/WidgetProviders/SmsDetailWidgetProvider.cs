/*
 * Describes one SMS detail widget to the platform, entirely through fixed return values, with no
 * state and no dependence on call order. Its metadata ties the widget to the SMS report key, an
 * HTML format, a full-width column and the details layout and design. Its one detail property
 * carries an unresolved placeholder value. It names a single app provider, and it offers no app
 * configurations.
 */
using System.Collections.Generic;
using Unibase.Platform.Automation;
using Unibase.Platform.Automation.Resources;
using Unibase.Platform.Keys;
using Unibase.Platform.Navigation.Enums;
using Unibase.Platform.Navigation.Providers;
using Galmelio.Communications.Resources;
using Unibase.Platform.Apps.Providers;

namespace Galmelio.Communication.Providers.WidgetProviders
{
    public  class SmsDetailWidgetProvider : BaseWidgetProvider, IDetailWidgetProvider
    {
        #region Widget Properties

        public string Assembly
        {
            // An assembly-qualified type name in "namespace.type,assembly" form, pointing back to
            // this class; renaming the class or moving it to another assembly must update this
            // string by hand.
            get { return "Galmelio.Communication.Providers.WidgetProviders.SmsDetailWidgetProvider,Galmelio.Communication.Objects"; }
        }

        public string Description
        {
            get { return ""; }
        }

        public string Icon
        {
            get { return null; }
        }

        public string FilePath
        {
            get { return ""; }
        }

        public string IconName
        {
            get { return ""; }
        }

        public bool IsMandatory
        {
            get { return false; }
        }

        public string Title
        {
            get { return "Sms Details"; }
        }

        public UniqueKey ReportUniqueId
        {
            // Links the widget to the SMS report key.
            get { return Galmelio.Communications.Resources.Reports.Sms; }
        }

        public string Parameter
        {
            // Fixed parameter string returned unchanged; nothing here parses or checks its format.
            get { return "SmsId:=:SmsId:1"; }
        }

        public string LinkUrl
        {
            get
            {
                return "";
            }
        }
        public List<UniqueKey> AppProviders
        {
            get
            {
                // A new one-item list is built on each read, so a caller that changes it doesn't
                // alter later results.
                return new List<UniqueKey>
                {
                    Unibase.Platform.Automation.Resources.Apps.NotificationRule
                };
            }
        }

        /// <summary>
        /// Builds a fresh list on every call, with exactly one property at index 0 and no
        /// hyperlink.
        /// </summary>
        public List<DetailWidgetProperty> DetailWidgetProperties()
        {
            var properties = new List<DetailWidgetProperty>();
            DetailWidgetProperty propertie = new()
            {
                Label = "Sms Body",
                Value = "{{SmsBody}}",
                PropertyIndex = 0,
                HyperLink = null
            };
            properties.Add(propertie);
            return properties;
        }

        #endregion

        #region App Properties

        public UniqueKey UniqueKey
        {
            // Returns the same key as AppUniqueId, so the widget and app identities stay
            // identical.
            get { return Galmelio.Communications.Resources.Widgets.SmsDefaultWidget; }
        }

        public string IsFilterable
        {
            get { return null; }
        }

        public WidgetFormat WidgetFormat
        {
            get { return WidgetFormat.Html; }
        }

        public WidgetType WidgetType
        {
            get { return WidgetType.ObjectWidget; }
        }

        public ColumnWidth Width
        {
            get { return ColumnWidth.Full; }
        }

        public string WidgetLayoutUniqueName
        {
            get { return Unibase.Platform.Navigation.Resources.WidgetLayouts.Details; }
        }

        public string WidgetDesignName
        {
            get { return Unibase.Platform.Navigation.Resources.WidgetKeys.Details_DoubleColumn; }
        }

        public string Js
        {
            get { return ""; }
        }

        #endregion

        #region IAppProvider


        public UniqueKey AppUniqueId
        {
            get { return Galmelio.Communications.Resources.Widgets.SmsDefaultWidget; }
        }

        /// <summary>
        /// Always returns a new, empty list.
        /// </summary>
        public List<AppConfiguration> GetAppConfigurations()
        {
            List<AppConfiguration> appConfigurations = new List<AppConfiguration>();

            return appConfigurations;
        }
        #endregion
    }

}
