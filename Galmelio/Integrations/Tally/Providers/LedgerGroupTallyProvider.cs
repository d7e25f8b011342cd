/*
 * Moves ledger groups between Galmelio and Tally in both directions as XML envelopes.
 * BuildRequestAsync takes a Tally export, either fetched from the URL provider setting or passed
 * in as post data, and turns each GROUP node into a LedgerGroup. It returns the list as JSON with
 * top-level groups first. ExecuteRequestAsync goes the other way: it loads groups changed since
 * the last sync, or takes them from a JSON argument, and hands each one to
 * SaveLedgerGroupToTallyAsync. That method builds a Tally import envelope and either posts it or
 * returns it unsent.
 */
#pragma warning disable RCS1102 // Make class static.
#pragma warning disable RCS1213 // Remove unused member declaration.
#pragma warning disable RCS1090 // Call 'ConfigureAwait(false)'.
#pragma warning disable RCS1036 // Remove redundant empty line.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Integrations;
using Galmelio.Transact.Integrations.Managers;
using System.Xml;
using Galmelio.Integrations.Tally.Helpers;
using System.Text.Json;
using Galmelio.Transact.Integrations.Infos;
using LG = Galmelio.Transact.Integrations.Infos.LedgerGroup;
using P = Galmelio.Transact.Integrations.Infos.LedgerGroup.Property;

namespace Galmelio.Integrations.Tally.Providers
{
    internal class LedgerGroupTallyProvider : IIntegrationProvider
    {
        public string ServiceName
        {
            get
            {
                return $"Ledger Group Tally Provider";
            }
        }
        public Package ControllerClass
        {
            get
            {
                // The package is keyed by the runtime type's full name, so renaming or moving this
                // class changes the controller identity.
                return new Package(GetType().ToString(), "Galmelio.Integration.Tally");
            }
        }
        public ApiType ApiType => ApiType.Tally;
        public UniqueKey UniqueId => Integrations.Tally.Resources.Services.LedgerGroupTallyProvider;
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            // There is no authentication step; callers always get null.
            return null;
        }
        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            var xml = "";
            // Convert.ToBoolean reads a missing setting (null) as false, and throws
            // FormatException on text that is not a boolean.
            var isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            // Only the non-XML path fetches data from the setting-type-32 URL; with ISXML set the
            // post data already carries the export.
            if (!isXml)
            {
                var url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                // postData is cast to dynamic, so the helper overload is picked at runtime from
                // the actual type of the post data.
                xml = await Galmelio.Integrations.Tally.Helpers.Helper.GetDataAsync((dynamic)postData, url);
            }
            else
                xml = Convert.ToString(postData);
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws XmlException on an empty or malformed export, which ends the whole
            // build.
            xmlDoc.LoadXml(xml);
            var ssgList = new List<LedgerGroup>();
            var groups = xmlDoc.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/GROUP");
            foreach (XmlNode b in groups)
            {
                // The &#x4; character reference is stripped before parsing because XML 1.0 does
                // not allow that control character, and the parse would throw on it.
                var group = XmlHelper.ParseXML<LedgerGroup>(b.OuterXml.Replace("&#x4;", ""));
                // The parsed object is then overwritten field by field from the node: the NAME
                // attribute, then PARENT, NARRATION and GUID. A group without a PARENT gets an
                // empty parent name and IsChild false.
                var LedgerGroupNode = b.SelectSingleNode("@NAME");
                group.GroupName = LedgerGroupNode.InnerText;
                LedgerGroupNode = b.SelectSingleNode("PARENT");
                group.ParentName = (LedgerGroupNode != null ? LedgerGroupNode.InnerText : "");
                group.IsChild = (string.IsNullOrEmpty(group.ParentName) ? false : true);
                LedgerGroupNode = b.SelectSingleNode("NARRATION");
                group.Narration = LedgerGroupNode.InnerText;
                LedgerGroupNode = b.SelectSingleNode("GUID");
                group.VersionGuid = LedgerGroupNode.InnerText;
                ssgList.Add(group);
                group = null;
                LedgerGroupNode = null;
            }
            // Ordering on the bool descending puts groups with an empty ParentName (true) ahead of
            // child groups, and OrderByDescending is stable, so each half keeps document order.
            // For example, [Sales under Income, Income, Expenses] becomes [Income, Expenses,
            // Sales].
            var sortedLGGroupList = ssgList.OrderByDescending(x => x.ParentName == "").ToList();
            var ledgerGroupJson = JsonSerializer.Serialize(sortedLGGroupList);
            return ledgerGroupJson;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            string Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            List<string> resultlog = new List<string>();
            ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
            ILedgerManager _ledgermanager = DependencyConfig.Resolve<ILedgerManager>();

            // Expression for compare LastUpdate for AddDate
            Exp exp = selectRequest.Filter();
            // The date window is ANDed onto any filter the caller already set, limiting loaded
            // groups to those with LastUpdatedDate from lastSyncDate up to now. This changes
            // selectRequest itself, after aRequest was made from it.
            exp &= Exp.Between(P.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);

            var isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            var isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            // ISXML is checked first, so with both flags set the XML branch wins. Here envelopes
            // are only built (isSave false), never posted, and they come back inside the response
            // dictionary.
            if (isXml)
            {
                var ledgerGroupInfo = await _ledgermanager.GetLedgerGroupsAsync(selectRequest, settings, lastSyncDate);
                List<string> resultList = new List<string>();
                // An empty result gives an error response here, whereas the ISJSON branch below
                // returns an empty success list.
                if (ledgerGroupInfo.Result.Count == 0) return ActionResponse.CreateErrorResponse("Error", "No Data : LedgerGroups Not Found in Galmelio.");
                foreach (LG ledgerGroup in ledgerGroupInfo.Result)
                {
                    var result2 = await SaveLedgerGroupToTallyAsync(aRequest, ledgerGroup, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result2.Result.ToString());
                }
                // Setting type 26 supplies the RemotePkId value returned alongside the envelopes.
                string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                Dictionary<string, object> resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                // Xml holds a JSON array of envelope strings, one per group.
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            // Without ISXML, ISJSON with no json argument builds envelopes for the changed groups
            // the same way but returns only the bare list.
            if (isJson && string.IsNullOrEmpty(json))
            {
                var ledgerGroupInfo = await _ledgermanager.GetLedgerGroupsAsync(selectRequest, settings, lastSyncDate);
                List<string> resultList = new List<string>();
                foreach (LG lgroup in ledgerGroupInfo.Result)
                {
                    var resultitem = await SaveLedgerGroupToTallyAsync(aRequest, lgroup, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(resultitem.Result.ToString());
                }
                return ActionResponse.CreateSuccessResponse("success", resultList);
            }
            var lgInfo = new List<LG>();
            // When json is supplied, its groups are the source and the date filter above plays no
            // part for them; each of these groups is posted to Tally.
            if (!string.IsNullOrEmpty(json))
                lgInfo = JsonHelper.DeserializeJson(json, typeof(List<LG>)) as List<LG>;

            if (lgInfo.Count > 0)
            {
                foreach (LG ledger in lgInfo)
                {
                    var result = await SaveLedgerGroupToTallyAsync(aRequest, ledger, Url, dataApiLogId, serviceIntegratorId, true);
                    string finalResult = "";
                    // A Status of 0 from the post counts as saved; any other status logs the
                    // message together with the group id and name.
                    if (result.Status == 0)
                    {
                        finalResult = "Ledger Group " + ledger.GroupName + " Saved";
                    }
                    else
                        finalResult = "ERROR : Ledger Group ID '" + ledger.LedgerGroupId + "' " + result.Message + " for Item Group " + ledger.GroupName + "\n";
                    resultlog.Add(finalResult);
                }
            }
            else
            {
                // Dates print as day, full month name and four-digit year, showing the same window
                // as the filter added above.
                resultlog.Add("No Data : Ledger Groups Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
            }
            var resultData = string.Join(",", resultlog);
            // Joining with commas and then replacing every comma gives one entry per line. A comma
            // inside a group name or message also becomes a line break, and the trailing newline
            // of an error entry leaves a blank line after it.
            resultData = resultData.Replace(",", "\n");
            return ActionResponse.CreateSuccessResponse("success", resultData);
        }
        /// <summary>
        /// Builds a single-group Tally import envelope from any object that exposes VersionGuid,
        /// GroupName, ParentName and IsChild, looked up at runtime through dynamic. With isSave it
        /// posts the envelope to tallyUrl and returns the helper's response. Otherwise it returns a
        /// success response whose Result is the envelope text, which is what the ISXML and ISJSON
        /// branches collect.
        /// </summary>
        public async Task<ActionResponse> SaveLedgerGroupToTallyAsync(ActionRequest request, dynamic data, string tallyUrl, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            var xml = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>All Masters</ID></HEADER><BODY><DESC></DESC><DATA>";
            string versionGuid = XmlValue(data.VersionGuid);
            string groupName = XmlValue(data.GroupName);
            string parentName = XmlValue(data.ParentName);
            // The version GUID fills both REMOTEID and GUID. IsChild is concatenated unescaped as
            // bool text (True or False), and bill-wise and cost-centre tracking are always sent as
            // False.
            xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\"><GROUP REMOTEID=\"" + versionGuid + "\" NAME=\"" + groupName + "\"><NAME.LIST><NAME>" + groupName + " </NAME></NAME.LIST><GUID>" + versionGuid + "</GUID><PARENT>" + parentName + "</PARENT><ISSUBLEDGER>" + data.IsChild + " </ISSUBLEDGER><ISBILLWISEON>" + false + " </ISBILLWISEON><ISCOSTCENTRESON>" + false + " </ISCOSTCENTRESON></GROUP></TALLYMESSAGE>";
            xml += "</DATA></BODY></ENVELOPE>";
            if (isSave)
            {
                return await Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            return ActionResponse.CreateSuccessResponse("Success", xml);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, double quote and apostrophe with
        /// entities, so values can sit in both attributes and element text; for example, R&amp;D
        /// &lt;East&gt; becomes R&amp;amp;D &amp;lt;East&amp;gt;. A null value becomes an empty
        /// string.
        /// </summary>
        private static string XmlValue(object value)
        {
            return value == null ? "" : System.Security.SecurityElement.Escape(value.ToString());
        }
    }
}
