/*
 * Describes a detail widget that shows an SMS record's body in a full-width, double-column details
 * layout, linked to the Sms report and the NotificationRule app. The class has two
 * DetailWidgetProperties methods. The public one returns a single Sms Body property, while the
 * explicit IDetailWidgetProvider one returns an empty list, so a caller's result depends on
 * whether it holds the object as this class or as that interface.
 */
using Galmelio.Communications.Resources;
using Unibase.Platform.Keys;
using Unibase.Platform.Navigation.Enums;
using Unibase.Platform.Navigation.Providers;
using System.Collections.Generic;
using Unibase.Platform.Apps.Providers;
using Unibase.Platform.Apps.Enums;

namespace Galmelio.Communications.Providers.WidgetProviders.Sms
{
    public class SmsDetailWidgetProvider : BaseWidgetProvider, IDetailWidgetProvider
    {
        #region IWidgetProvider
        public string Assembly => "Galmelio.Communication.Providers.WidgetProviders.SmsDetailWidgetProvider,Galmelio.Communication.Objects";
        public string Description => "";
        public string Icon => null;
        public string FilePath => "";
        public string IconName => "";
        public bool IsMandatory => false;
        public string Title => "Sms Details";
        public UniqueKey ReportUniqueId => Reports.Sms;
        public string Parameter => "SmsId:=:SmsId:1";
        public string LinkUrl => "";
        public List<UniqueKey> AppProviders
        {
            get
            {
                // Builds a new list on each read, holding only the NotificationRule app key.
                return new List<UniqueKey>() { Unibase.Platform.Automation.Resources.Apps.NotificationRule };
            }
        }

        public List<DetailWidgetProperty> DetailWidgetProperties()
        {
            var detailWidgetProperty = new List<DetailWidgetProperty>();

            DetailWidgetProperty objwidget = null;

            // {{SmsBody}} is a placeholder filled from the record, so the bound data must expose
            // an SmsBody field. PropertyIndex 0 puts this property first, and no hyperlink is
            // attached.
            objwidget = new DetailWidgetProperty
            {
                Label = "Sms Body",
                Value = "{{SmsBody}}",
                PropertyIndex = 0,
                HyperLink = null,
            };
            detailWidgetProperty.Add(objwidget);

            return detailWidgetProperty;
        }
        #endregion
        #region IWidget Members
        public UniqueKey UniqueKey => Widgets.SmsDefaultWidget;
        public string IsFilterable => null;
        public ColumnWidth Width => ColumnWidth.Twelve;
        public string WidgetLayoutUniqueName => Unibase.Platform.Navigation.Resources.WidgetLayouts.Details;
        public string WidgetDesignName => Unibase.Platform.Navigation.Resources.WidgetKeys.Details_DoubleColumn;
        public string Js => "";
        #endregion
        #region IAppWidget Members
        /// <summary>
        /// The app id reuses the same widget key as UniqueKey above.
        /// </summary>
        public UniqueKey AppUniqueId => Widgets.SmsDefaultWidget;
        public WidgetFormat WidgetFormat => WidgetFormat.Table;
        public WidgetType WidgetType => Unibase.Platform.Navigation.Enums.WidgetType.Detail;
        public List<AppConfiguration> GetAppConfigurations()
        {
            var appConfigurations = new List<AppConfiguration>();
            // There are no app configurations, so every call returns a new empty list.
            return appConfigurations;
        }
        #endregion
        /// <summary>
        /// Calls made through an IDetailWidgetProvider reference reach this explicit
        /// implementation, which leaves out the Sms Body property built above and yields an empty
        /// list.
        /// </summary>
        List<DetailWidgetProperty> IDetailWidgetProvider.DetailWidgetProperties()
        {
            var detailWidgetProperty = new List<DetailWidgetProperty>();
            return detailWidgetProperty;
        }
    }
}
