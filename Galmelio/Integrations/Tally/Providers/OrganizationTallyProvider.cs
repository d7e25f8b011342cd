/*
 * Turns a Tally XML export into a JSON array of ledgers. The XML either comes in directly as the
 * post data or is fetched through the Tally helper. BuildRequestAsync reads each LEDGER element
 * into a Ledger and keeps only customer and supplier ledgers. Authenticate and ExecuteRequestAsync
 * do no work and return null.
 */
using Galmelio.Integrations.Tally.Helpers;
using Galmelio.Integrations.Tally.Resources;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Text.Json;
using Galmelio.Integration.Tally.Models;

namespace Galmelio.Integrations.Tally.Providers
{
    class OrganizationTallyProvider : IIntegrationProvider
    {
        public string ServiceName => "Organization Tally Provider";
        /// <summary>
        /// A new Package is built on every read of this property.
        /// </summary>
        public Package ControllerClass => new Package("Galmelio.Integrations.Tally.Providers.OrganizationTallyProvider", "Galmelio.Integration.Tally");
        public ApiType ApiType => ApiType.Json;

        public UniqueKey UniqueId => Services.OrganizationTallyProvider;

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            var serializeData = "";

            // A missing ISXML setting gives null, which Convert.ToBoolean treats as false, so the
            // fetch path runs. A value other than "true" or "false" throws FormatException.
            bool isXML = Convert.ToBoolean((from s in settings where s.SettingName == "ISXML" select s.SettingValue).FirstOrDefault());

            // When ISXML is true nothing is fetched: the post data already carries the export.
            if (!isXML)
            {

                // The value of the first provider setting with type id 32, or null if there is
                // none, goes to GetDataAsync. Casting postData to dynamic makes the helper
                // overload be chosen at runtime.
                var jsonExportData = (from s in pSettings where s.SettingTypeId == 32 select s.SettingValue).FirstOrDefault();

                serializeData = await Galmelio.Integrations.Tally.Helpers.Helper.GetDataAsync((dynamic)postData, jsonExportData);
            }
            else
                serializeData = Convert.ToString(postData);

            var xmlData = new XmlDocument();
            // Empty or malformed XML makes LoadXml throw XmlException.
            xmlData.LoadXml(serializeData);

            List<Ledger> retVal = new List<Ledger>();

            // The path is absolute, so LEDGER elements anywhere else in the document are ignored.
            var nodes = xmlData.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/LEDGER");

            foreach (XmlNode node in nodes)
            {
                // The &#x4; character reference is stripped first because XML 1.0 forbids that
                // control character, and the parser would reject the node.
                var ledger = XmlHelper.ParseXML<Ledger>(node.OuterXml.Replace("&#x4;",""));

                // Each ledger needs a NAME attribute and GUID and PARENT children. Their text is
                // assigned over whatever ParseXML mapped.
                var lname = node.SelectSingleNode("@NAME");

                ledger.LedgerName = lname.InnerText;

                var ledgerId = node.SelectSingleNode("GUID");

                ledger.Guid = ledgerId.InnerText;


                var sname = node.SelectSingleNode("PARENT");

                ledger.LedgerGroupName = sname.InnerText;

                // The match is exact and case-sensitive, so any other group, such as "sundry
                // debtors", is dropped.
                if (ledger.LedgerGroupName == "Sundry Debtors" || ledger.LedgerGroupName == "Sundry Creditors")
                    retVal.Add(ledger);


            }

            // With no matching ledgers this is the string "[]".
            var serialized = System.Text.Json.JsonSerializer.Serialize(retVal);

            return serialized;

        }


        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {

            // The request is returned as null without using any argument.
            return null;
        }
    }
}
