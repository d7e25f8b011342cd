/*
 * Moves ledger master data between Galmelio and Tally in both directions. BuildRequestAsync reads
 * a Tally export, either fetched from the configured URL or passed in directly in XML mode, turns
 * each LEDGER node into a Ledger model and returns them as a JSON array string.
 * ExecuteRequestAsync goes the other way. It picks ledgers updated since the last sync, or takes
 * them from a JSON string, and builds a Tally Import envelope for each through
 * SaveLedgerToTallyAsync. Depending on the settings, it either returns those envelopes for a
 * caller to post or posts them itself. Every value placed into an envelope passes through
 * XmlValue.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Xml;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using System.Text.Json;
using Galmelio.Integrations.Tally.Helpers;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using TransactInfos = Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using Galmelio.Integration.Tally.Models;
using Unibase.Platform.Objects;
using TallyResources = Galmelio.Integrations.Tally.Resources;
using Galmelio.Transact.Integrations.Enums;


namespace Galmelio.Integrations.Tally.Providers
{
    #region Ledger Provider

    class LedgerTallyProvider : Unibase.Platform.Integrations.Providers.IIntegrationProvider
    {
        #region Constructor



        #endregion Constructor

        #region Implementations

        public String ServiceName
        {
            get
            {
                return "Ledger Tally Provider";
            }
        }

        public Unibase.Platform.Data.Package ControllerClass
        {
            get
            {
                // The first argument is this class's full name as a literal string, so renaming
                // the class or moving its namespace does not update it.
                return new Unibase.Platform.Data.Package("Galmelio.Integrations.Tally.Providers.LedgerTallyProvider", "Galmelio.Integration.Tally");
            }
        }

        public Unibase.Platform.Integrations.Enums.ApiType ApiType
        {
            get
            {
                return Unibase.Platform.Integrations.Enums.ApiType.SaveOnly;
            }
        }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                return TallyResources.Services.LedgerTallyProvider;
            }
        }

        #endregion Implementations
        #region Methods
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            // This provider performs no authentication step and hands back nothing.
            return null;
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<Unibase.Platform.Integrations.Infos.ServiceSetting> settings, List<Unibase.Platform.Integrations.Infos.ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            string result = "";
            // When no ISXML setting exists, FirstOrDefault yields null and Convert.ToBoolean turns
            // that into false. A value other than "True" or "False" throws a FormatException.
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());

            if (!isXml)
            {
                string Url = pSettings.Where(s => s.SettingTypeId == (long)Unibase.Platform.Integrations.Enums.ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                // Casting postData to dynamic makes the Helper.GetDataAsync overload get picked at
                // run time from the actual type of the post data.
                result = await Helper.GetDataAsync((dynamic)postData, Url);
            }
            else
            {
                // In XML mode the post data already carries the response document.
                result = Convert.ToString(postData);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // A malformed or empty response makes LoadXml throw an XmlException, and nothing here
            // catches it.
            xmlDoc.LoadXml(result);
            var infos_ = new List<Ledger>();
            // The absolute path matches only LEDGER elements directly under TALLYMESSAGE. When
            // nothing matches, the loop is skipped and the method returns "[]".
            XmlNodeList xnList = xmlDoc.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/LEDGER");


            foreach (XmlNode nodeChild in xnList)
            {
                // The "&#x4;" character reference is stripped before parsing because XML 1.0 does
                // not allow it, so the deserializer would reject the node.
                Ledger info_ = XmlHelper.ParseXML<Ledger>(nodeChild.OuterXml.Replace("&#x4;", ""));

                // The NAME attribute and the GUID, STARTINGFROM and OPENINGBALANCE elements must
                // all be present, because InnerText is read on the node without a null check.
                // PARENT is the only optional one.
                var nameCheck = nodeChild.SelectSingleNode("@NAME");
                info_.LedgerName = nameCheck.InnerText;

                nameCheck = nodeChild.SelectSingleNode("GUID");
                info_.Guid = nameCheck.InnerText;

                nameCheck = nodeChild.SelectSingleNode("PARENT");
                info_.LedgerGroupName = nameCheck != null ? nameCheck.InnerText : "";

                nameCheck = nodeChild.SelectSingleNode("STARTINGFROM");
                // An empty STARTINGFROM falls back to 1 January 1900. A non-empty value must be
                // exactly eight digits in yyyyMMdd form, or ParseExact throws.
                string date = "19000101";
                if (!string.IsNullOrEmpty(nameCheck.InnerText))
                    date = nameCheck.InnerText;

                info_.ObDate = DateTime.ParseExact(date, "yyyyMMdd",
                                                       System.Globalization.CultureInfo.InvariantCulture,
                                                       System.Globalization.DateTimeStyles.None);

                nameCheck = nodeChild.SelectSingleNode("OPENINGBALANCE");
                decimal balance = 0;
                // An empty or blank OPENINGBALANCE leaves the amount at zero. Otherwise only the
                // text before the first space is parsed, so "-250.50 abc" gives -250.50.
                // decimal.Parse follows the current culture's number separators.
                if (nameCheck.InnerText.Trim() != "")
                {
                    if (nameCheck.InnerText.Contains(' '))
                        balance = decimal.Parse(nameCheck.InnerText.Trim().Split(' ')[0].Trim());
                    else
                        balance = decimal.Parse(nameCheck.InnerText.Trim());
                }

                info_.ObAmount = balance;

                infos_.Add(info_);
            }

            // The JSON text, not the list, is the returned object.
            string jsonData_ = JsonSerializer.Serialize(infos_);
            return jsonData_;
        }



        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<Unibase.Platform.Integrations.Infos.ServiceSetting> settings, List<Unibase.Platform.Integrations.Infos.ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, String json, bool isToDate)
        {
            string Url = pSettings.Where(s => s.SettingTypeId == (long)Unibase.Platform.Integrations.Enums.ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            List<string> resultlog = new List<string>();
            ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
            ILedgerManager _ledgermanager = DependencyConfig.Resolve<ILedgerManager>();
            Exp filterExp = selectRequest.Filter();

            // The caller's filter is ANDed with a LastUpdatedDate window running from lastSyncDate
            // up to the current time.
            filterExp = filterExp & Exp.Between(TransactInfos.Ledger.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            selectRequest.Filter(filterExp);
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON")
                   .Select(s => s.SettingValue).FirstOrDefault());
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML")
                    .Select(s => s.SettingValue).FirstOrDefault());

            // There are three modes. XML mode returns built envelopes plus metadata. JSON mode
            // with no payload returns the envelopes alone. Every other case deserializes the json
            // argument and posts each ledger.
            if (isXml)
            {
                var ledgerInfo = await _ledgermanager.GetLedgersAsync(selectRequest, settings, lastSyncDate);
                var resultList = new List<string>();
                // Only the XML mode treats an empty selection as an error response.
                if (ledgerInfo.Result.Count == 0)
                {
                    return ActionResponse.CreateErrorResponse("Error", "No Data : Ledgers Not Found in Galmelio.");
                }
                foreach (var ledger in ledgerInfo.Result)
                {
                    // Passing isSave as false means nothing is posted here, and result.Result
                    // holds the envelope text.
                    var result = await SaveLedgerToTallyAsync(aRequest, ledger, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());
                }
                string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26)
                                    .Select(s => s.SettingValue).FirstOrDefault();
                // The envelopes travel as one JSON-serialized string array under "Xml", next to
                // the URL and log id, for whoever posts them later.
                var resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            else if (isJson && string.IsNullOrEmpty(json))
            {
                var ledgerInfo = await _ledgermanager.GetLedgersAsync(selectRequest, settings, lastSyncDate);
                var resultList = new List<string>();
                foreach (var ledger in ledgerInfo.Result)
                {
                    var result = await SaveLedgerToTallyAsync(aRequest, ledger, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());
                }
                return ActionResponse.CreateSuccessResponse("success", resultList);
            }
            else
            {
                List<TransactInfos.Ledger> lInfo = new List<TransactInfos.Ledger>();
                // With an empty json argument, lInfo stays an empty list and the no-data message
                // below is logged.
                if (!string.IsNullOrEmpty(json))
                    lInfo = JsonHelper.DeserializeJson(json, typeof(List<TransactInfos.Ledger>)) as List<TransactInfos.Ledger>;
                if (lInfo.Count > 0)
                {
                    foreach (var ledger in lInfo)
                    {
                        // Passing isSave as true posts each ledger on its own through
                        // Helper.PostDataAsync. A failed post adds an error line and the loop
                        // carries on with the next ledger.
                        var result = await SaveLedgerToTallyAsync(aRequest, ledger, Url, dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Ledger " + ledger.LedgerName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Ledger ID '" + ledger.LedgerId.ToString() + "' " + ($"{result.Message}") + " for Item Group " + ledger.LedgerName + "\n";

                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    resultlog.Add("No Data : Ledgers Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }
                // Joining with commas and then replacing every comma with a newline also turns any
                // comma inside a ledger name or message into a line break.
                string resultData = String.Join(",", resultlog);
                resultData = resultData.Replace(",", "\n");
                // The response is a success even when every ledger in the log failed. Per-ledger
                // outcomes are only in the text.
                return ActionResponse.CreateSuccessResponse("success", resultData);

            }
        }

        public async Task<ActionResponse> SaveLedgerToTallyAsync(ActionRequest request, object data, string tallyUrl, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            // The header asks Tally to import master data. Each call wraps exactly one ledger in
            // its own envelope.
            string xml_ = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>All Masters</ID></HEADER><BODY><DESC></DESC><DATA>";


            #region  Add/Alter
            // The data argument is read through dynamic, so any object with VersionGuid,
            // LedgerName and GroupName members works. A missing member throws at run time.
            // VersionGuid fills both REMOTEID and GUID.
            xml_ = xml_ + "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\"><LEDGER REMOTEID=\"" + XmlValue((object)((dynamic)data).VersionGuid) + "\" NAME=\"" + XmlValue((object)((dynamic)data).LedgerName) + "\">";
            xml_ = xml_ + "<GUID>" + XmlValue((object)((dynamic)data).VersionGuid) + "</GUID><LANGUAGENAME.LIST> <NAME.LIST TYPE=\"String\"> <NAME>" + XmlValue((object)((dynamic)data).LedgerName) + "</NAME> ";
            xml_ += "<PARENT>" + XmlValue((object)((dynamic)data).GroupName) + " </PARENT>";
            xml_ += "</NAME.LIST> <LANGUAGEID> 1033</LANGUAGEID></LANGUAGENAME.LIST> </LEDGER></TALLYMESSAGE>";

            // The envelope must be closed before it is either posted or returned, since both
            // branches use the same text.
            xml_ = xml_ + "</DATA></BODY></ENVELOPE>";

            if (isSave)
            {
                // The posted response from Helper.PostDataAsync is returned unchanged, and its
                // Status decides the saved or error line in ExecuteRequestAsync.
                return await Helper.PostDataAsync(request, xml_, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            else return ActionResponse.CreateSuccessResponse("Success", xml_);


            #endregion

        }

        private static string XmlValue(object value)
        {
            // A null value becomes an empty string. SecurityElement.Escape replaces <, >, &, " and
            // ' with entities, so "A & B" becomes "A &amp; B" and can sit in both attributes and
            // element text.
            return System.Security.SecurityElement.Escape(Convert.ToString(value));
        }

        #endregion
    }
    #endregion
}
