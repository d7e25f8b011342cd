/*
 * Converts Tally stock groups to and from ItemGroup records. BuildRequestAsync takes Tally export
 * XML, either fetched from the provider URL or passed in as post data, turns each STOCKGROUP node
 * into an ItemGroup and returns the list as JSON. ExecuteRequestAsync goes the other way. It
 * either loads date-filtered groups through IItemManager and returns import envelopes without
 * sending them, or deserializes the supplied JSON and posts one envelope per group to Tally.
 * SaveItemGroupsToTallyAsync builds each envelope and posts it only when IsSave is true.
 */
using Galmelio.Integrations.Tally.Helpers;
using Galmelio.Integrations.Tally.Resources;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using System.Web;
using Unibase.Core;
using System.Text.Json;
using System.Collections.Generic;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Core.Helpers;
using Unibase.Core;

namespace Galmelio.Integrations.Tally.Providers
{
    internal class ItemGroupTallyProvider : IIntegrationProvider
    {
        public string ServiceName { get => "Item Groups Tally Provider"; }
        public Package ControllerClass
        {
            get => new Package("Galmelio.Integrations.Tally.Providers.ItemGroupTallyProvider", "Galmelio.Integration.Tally");
        }
        public ApiType ApiType { get => ApiType.Webservice; }
        public UniqueKey UniqueId => Resources.Services.ItemGroupTallyProvider;
        /// <summary>
        /// No authentication step exists for this provider; callers get null back.
        /// </summary>
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }
        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            string json = "";
            // A missing ISXML setting gives null, which converts to false; text other than True or
            // False throws FormatException.
            bool IsXml = Convert.ToBoolean(settings.Where(s => s.SettingName== "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            // When ISXML is true nothing is fetched: the post data already carries the export.
            if (!IsXml)
            {
                var url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                // The post data is cast to dynamic, so the GetDataAsync overload is chosen at run
                // time from its actual type.
                var response = await Helpers.Helper.GetDataAsync((dynamic)postData, url);
                json = response;
            }
            else
                json = Convert.ToString(postData);
            XmlDocument doc = new XmlDocument();
            // Text that is not well-formed XML makes LoadXml throw XmlException, which fails the
            // whole call.
            doc.LoadXml(json);
            var itemGroupInfoList = new List<ItemGroup>();
            // The path is absolute, so only stock groups directly under this envelope structure
            // are read; none found yields an empty JSON array.
            var NodeList = doc.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/STOCKGROUP");
            foreach (XmlNode node in NodeList)
            {
                // The export can carry the character reference &#x4;, which XML 1.0 does not allow
                // as a character; it is removed before the node is deserialized, while LoadXml
                // above ran on the untouched text.
                var itemGroupInfo = XmlHelper.ParseXML<ItemGroup>(node.OuterXml.Replace("&#x4;", ""));

                // Each STOCKGROUP must carry a NAME attribute and NARRATION and GUID children,
                // since their InnerText is read without a null check; PARENT alone is optional.
                var ItemGroupName = node.SelectSingleNode("@NAME");
                itemGroupInfo.ItemGroupName = ItemGroupName.InnerText;

                var Parent = node.SelectSingleNode("PARENT");
                itemGroupInfo.TarrifGroupName = (Parent != null ? Parent.InnerText : "");
                // IsParent is true exactly when a non-empty PARENT value was found.
                itemGroupInfo.IsParent = !string.IsNullOrEmpty(itemGroupInfo.TarrifGroupName) ? true :false;

                var GroupDesc = node.SelectSingleNode("NARRATION");
                itemGroupInfo.Description = GroupDesc.InnerText;

                var Guid = node.SelectSingleNode("GUID");
                itemGroupInfo.VersionId = Guid.InnerText;

                itemGroupInfoList.Add(itemGroupInfo);
            }
            // Sorting descending on a bool puts true first, so groups without a parent move to the
            // front and the stable sort keeps export order within each half; for example, child A
            // (parent X) then top-level X becomes X then A.
            var Group = itemGroupInfoList.OrderByDescending(x => (x.TarrifGroupName == "")).ToList();
            json = JsonSerializer.Serialize(Group);

            return json;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest,
   List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            var resultlog = new List<string>();


            var aRequest = ActionRequest.FromRequest(selectRequest);
            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            // The last-sync-to-now window is ANDed onto any filter already on the request, and it
            // must be set before the GetItemGroupsAsync calls below read it.
            Exp exp = selectRequest.Filter();
            exp &= Exp.Between(ItemGroup.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);
            bool IsJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            bool IsXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());

            if (IsXml)
            {
                var itemGroupInfo = await _itemManager.GetItemGroupsAsync(selectRequest, settings, lastSyncDate);
                var resultList = new List<string>();

                // Only this XML branch treats an empty result as an error; the JSON branch below
                // returns an empty success list.
                if (itemGroupInfo.Result.Count == 0)
                    return ActionResponse.CreateErrorResponse("Error", "No Data : ItemGroups Not Found in Galmelio.");


                foreach (var itemGroup in itemGroupInfo.Result)
                {

                    // With IsSave false nothing is posted and result.Result holds the built
                    // envelope string.
                    var result = await SaveItemGroupsToTallyAsync(aRequest, itemGroup, Url, dataApiLogId, serviceIntegratorId, IsSave: false);
                    resultList.Add(result.Result.ToString());
                }
                var RemotePkColumn = settings.Where(s => s.SettingTypeId == (long)ServiceSettings.RemotePksColumns).Select(s => s.SettingValue).FirstOrDefault();
                // The caller receives the envelopes as a JSON array of strings under Xml, plus the
                // log id, target URL and the remote primary-key column setting.
                Dictionary<string, object> resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            else if (IsJson && string.IsNullOrEmpty(json))
            {
                var itemGroupInfo = await _itemManager.GetItemGroupsAsync(selectRequest, settings, lastSyncDate);
                var resultList = new List<string>();
                foreach (var itemGroup in itemGroupInfo.Result)
                {
                    var result = await SaveItemGroupsToTallyAsync(aRequest, itemGroup, Url, dataApiLogId, serviceIntegratorId , IsSave: false);
                    resultList.Add(result.Result.ToString());
                }
                return ActionResponse.CreateSuccessResponse("success", resultList);
            }
            else
            {
                List<ItemGroup> igInfo = new List<ItemGroup>();
                // With empty JSON the list stays empty, so the No Data message below is logged
                // instead of posting.
                if (!string.IsNullOrEmpty(json))
                    igInfo = JsonHelper.DeserializeJson(json, typeof(List<ItemGroup>), null) as List<ItemGroup>;
                if (igInfo.Count > 0)
                {
                    foreach (var itemGroup in igInfo)
                    {
                        var result = await SaveItemGroupsToTallyAsync(aRequest, itemGroup, Url, dataApiLogId, serviceIntegratorId, IsSave: true);


                        var finalResult = "";
                        // Each group adds one line to the log, naming the group on success and
                        // adding its id and the response message on failure.
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Item Group " + itemGroup.ItemGroupName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Item Group ID '" + itemGroup.ItemGroupId + "' " + result.Message + " for Item Group " + itemGroup.ItemGroupName + "\n";

                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    // Dates are printed as day, full month name and year in the current culture.
                    resultlog.Add("No Data : Item Groups Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy") + ""); 
                }
            }

            string resultData = string.Join(",", resultlog);
            // Every comma becomes a line break, including commas inside group names or error
            // messages, so "Item Group A Saved,Item Group B Saved" ends up as two lines.
            resultData = resultData.Replace(",", "\n");
            return ActionResponse.CreateSuccessResponse("success", resultData);

        }
        public async Task<ActionResponse> SaveItemGroupsToTallyAsync(ActionRequest request, dynamic data, string tallyUrl, string dataApiLogId, long serviceIntegratorId, bool IsSave)
        {
            // The header asks Tally to import data into All Masters.
            string xml = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>All Masters</ID></HEADER><BODY>";

            // The description is URL-decoded, which also turns '+' into a space, and the
            // empty-paragraph markup an editor leaves is written as an empty DESC.
            var desc = HttpUtility.UrlDecode((data.Description));
            if (desc != "<p><br></p>")
            {
                xml += "<DESC>" + XmlText(desc) + "</DESC>";
            }
            else
            {
                xml += "<DESC></DESC>";
            }

            #region StockGroup
            xml += "<DATA>";
            // REMOTEID and GUID are both taken from VersionId, the same field BuildRequestAsync
            // fills from the export's GUID.
            xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\"><STOCKGROUP REMOTEID=\"" + XmlText(data.VersionId) + "\" NAME=\"" + XmlText(data.ItemGroupName) + "\">";
            xml += "<GUID>" + XmlText(data.VersionId) + "</GUID>";
            xml += "<NAME.LIST>" + "<NAME>" + XmlText(data.ItemGroupName) + " </NAME>" + "</NAME.LIST>";
            #endregion

            // PARENT is always written empty, whatever TarrifGroupName holds.
            xml += "<PARENT/>";


            // false.ToString() writes the text False.
            xml += "<ISADDABLE>" + false.ToString() + " </ISADDABLE></STOCKGROUP></TALLYMESSAGE>";


            xml += "</DATA></BODY></ENVELOPE>";
            // Only a save posts the envelope; otherwise the XML itself is returned as the success
            // payload.
            if (IsSave)
            {
                return await Galmelio.Integrations.Tally.Helpers.Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            return ActionResponse.CreateSuccessResponse("Success", xml);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &amp;, &lt;, &gt;, double and single quotes with
        /// entities, so "A&amp;B" becomes "A&amp;amp;B"; a null value converts to an empty string
        /// first.
        /// </summary>
        private static string XmlText(object value)
        {
            return SecurityElement.Escape(Convert.ToString(value)) ?? "";
        }
       
    }

}
