/*
 * Registers the "Create Sms" form. It ties the form key to the SmsEntity document type and to the
 * client-side script and JavaScript object that render the form.
 */
using Galmelio.Communications.Resources;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Communication.Providers.FormProviders
{
    public class SmsFormProvider:IForm
    {
        public string Assembly { get { return "Galmelio.Communication.Providers.FormProviders.SmsFormProvider,Galmelio.Communication.Objects"; } }

        public string FormName { get { return "Create Sms"; } }

        public UniqueKey UniqueKey { get { return Forms.CreateSms; } }

        public string DocTypeUniqueKey { get { return "Galmelio.Communication.Entities.SmsEntity"; } }

        /// <summary>
        /// Paired with FormJsVariableName, which is the JavaScript object name the form is bound to
        /// on the client.
        /// </summary>
        public string DefaultJsUrl { get { return "apps/communications/components/sms/sms.js"; } }

        public string FormJsVariableName { get { return "Unibase.Apps.Communications.Components.Sms"; } }

        /// <summary>
        /// Recomputed through _GetSections on every read, not cached.
        /// </summary>
        public List<Section> Sections { get { return _GetSections(); } }
        private List<Section> _GetSections()
        {
            return null;

        }
    }
}
