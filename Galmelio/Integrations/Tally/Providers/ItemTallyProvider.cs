/*
 * Moves stock items between this system and a Tally endpoint through the integration provider
 * contract. ExecuteRequestAsync narrows the request filter to items changed since the last sync.
 * It then either builds Tally import envelopes without sending them (XML or JSON mode) or posts
 * each item from a supplied JSON list and returns a text log. BuildRequestAsync goes the other
 * way: it reads a Tally export, fetched from the provider URL or passed in directly, and maps each
 * STOCKITEM node to a product holding one Item. SaveItemsToTallyAsync builds the import envelope
 * and posts it only when isSave is true, with EscapeXml guarding the text values placed in it.
 */
using Galmelio.Integrations.Tally.Helpers;
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Dependency;
using Galmelio.Transact.Integrations.Infos;
using System.Text.Json;
using System.Linq;
using System.Security;
using System.Xml;
using Unibase.Core.Helpers;
using Galmelio.Integrations.Tally.Resources;
using Unibase.Data.Expressions;

namespace Galmelio.Integrations.Tally.Providers
{
    class ItemTallyProvider : IIntegrationProvider
    {
        public string ServiceName => "Items Tally Provider";

        public Package ControllerClass => new("Galmelio.Integrations.Tally.Providers.ItemTallyProvider", "Galmelio.Integration.Tally");

        public ApiType ApiType => ApiType.Ods;
        public UniqueKey UniqueId { get => Services.ItemTallyProvider; }
        /// <summary>
        /// Returns null for every call, so this provider has no authentication step of its own.
        /// </summary>
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        /// <summary>
        /// Branches are checked in order. ISXML wins over ISJSON, and JSON mode applies only when
        /// no json payload is given. Every other case, including neither flag set, goes to the
        /// posting branch, which reads items from json.
        /// </summary>
        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate,
            DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            // The provider setting of type Url gives the Tally endpoint, or null when that setting
            // is absent.
            string Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            List<string> resultlog = new List<string>();
            var aRequest = ActionRequest.FromRequest(selectRequest);
            var _itemManager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
            Exp exp = selectRequest.Filter();
            // The existing filter is ANDed with a LastUpdatedDate range from lastSyncDate to now.
            // It is written back into selectRequest so that GetItemsAsync sees the narrowed
            // filter.
            exp &= Exp.Between(Item.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);
            // Convert.ToBoolean turns a missing setting (null) into false and throws
            // FormatException for text other than true or false.
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            if (isXml)
            {
                var itemInfo = await _itemManager.GetItemsAsync(selectRequest, settings, lastSyncDate);
                List<string> resultList = new List<string>();
                // An empty result ends with an error response here, whereas the JSON branch
                // returns an empty success list instead.
                if (itemInfo.Result.Count == 0)
                    return ActionResponse.CreateErrorResponse("Error", "No Data : Items Not Found in Galmelio.");
                foreach (Item item in itemInfo.Result)
                {
                    // With isSave false nothing is sent, and result.Result holds the generated
                    // envelope string.
                    var result = await SaveItemsToTallyAsync(aRequest, item, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());
                }
                string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                Dictionary<string, object> resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                // The envelopes are stored as one JSON array string, one element per item, in the
                // order the items were returned.
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            if (isJson && string.IsNullOrEmpty(json))
            {
                var itemInfo = await _itemManager.GetItemsAsync(selectRequest, settings, lastSyncDate);
                List<string> resultList = new List<string>();
                foreach (Item item in itemInfo.Result)
                {
                    var result = await SaveItemsToTallyAsync(aRequest, item, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());
                }
                // The success payload here is the raw list of envelope strings rather than a
                // joined log.
                return ActionResponse.CreateSuccessResponse("success", resultList);
            }
            else
            {
                List<Item> iInfo = new List<Item>();
                // When json is empty, iInfo stays an empty list, so the no-data message below is
                // logged instead of failing.
                if (!string.IsNullOrEmpty(json))
                    iInfo = JsonHelper.DeserializeJson(json, typeof(List<Item>)) as List<Item>;
                if (iInfo.Count > 0)
                {
                    foreach (var item in iInfo)
                    {
                        // isSave true makes SaveItemsToTallyAsync post the envelope, so the
                        // response status reflects the Tally call.
                        var result = await SaveItemsToTallyAsync(aRequest, item, Url, dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Item " + item.ItemName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Item ID '" + item.ItemId + "' " + result.Message + " for Item " + item.ItemName + "\n";
                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    // The logged range uses the same bounds as the filter, lastSyncDate to the
                    // current time, formatted as day, month name and year.
                    resultlog.Add("No Data : Items Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }
            }
            string resultData = string.Join(",", resultlog);
            // Every comma becomes a line break, including commas inside item names or messages.
            // For example, entries "Item A Saved" and "Item B Saved" become "Item A Saved\nItem B
            // Saved".
            resultData = resultData.Replace(",", "\n");
            return ActionResponse.CreateSuccessResponse("success", resultData);
        }
        /// <summary>
        /// Returns a JSON array of products parsed from a Tally export. When ISXML is false the XML
        /// is fetched with postData and the provider Url; otherwise postData itself is taken as the
        /// XML text.
        /// </summary>
        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            string result = "";
            bool IsXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            if (!IsXml)
            {
                #region API
                var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                result = await Helpers.Helper.GetDataAsync((dynamic)postData, Url);
                #endregion
            }
            else
            {
                result = Convert.ToString(postData);
            }
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws XmlException if the fetched or supplied text is not well-formed XML.
            xmlDoc.LoadXml(result);
            List<ET.DTO.Product> tallyProductList2 = new List<ET.DTO.Product>();
            // Only STOCKITEM nodes at exactly this path are mapped, and any other masters in the
            // export are ignored.
            XmlNodeList itemsNodeList = xmlDoc.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/STOCKITEM");
            foreach (XmlNode itemNode in itemsNodeList)
            {
                //Fetch the data from Tally and mapping to ET.Dto.Product
                ET.DTO.Product itemDTO = XmlHelper.ParseXML<ET.DTO.Product>(itemNode.OuterXml.Replace("&#x4;", ""));
                //Remaining elements of Item mapping here.
                XmlNode stockItemAttribute = itemNode.SelectSingleNode("@NAME");
                // The NAME attribute, GUID and BASEUNITS lookups assume these are present, because
                // their results are used without a null check.
                itemDTO.ProductName = stockItemAttribute.InnerText;
                XmlNode itemGUIDElements = itemNode.SelectSingleNode("GUID");
                itemDTO.Guid = itemGUIDElements.InnerText;
                XmlNode stockBaseUnitsElements = itemNode.SelectSingleNode("BASEUNITS");
                itemDTO.UnitName = stockBaseUnitsElements.InnerText;
                XmlNode gstDetails = itemNode.SelectSingleNode("GSTDETAILS.LIST");
                // Hsn is overwritten only when GSTDETAILS.LIST exists, and it becomes an empty
                // string when that list has no HSNCODE.
                if (gstDetails != null)
                {
                    XmlNode HSNCODEElement = gstDetails.SelectSingleNode("HSNCODE");
                    itemDTO.Hsn = HSNCODEElement != null ? HSNCODEElement.InnerText : "";
                }
                XmlNode parentElement = itemNode.SelectSingleNode("PARENT");
                itemDTO.Parent = parentElement.InnerText;
                XmlNode categoryElement = itemNode.SelectSingleNode("LANGUAGENAME.LIST");
                string SKU = "";
                if (categoryElement != null)
                {
                    // Takes the last child of the first child of LANGUAGENAME.LIST. In the layout
                    // SaveItemsToTallyAsync writes, that is the NAME element inside NAME.LIST.
                    SKU = categoryElement.ChildNodes[0].LastChild.InnerText;
                }
                // VersionId takes the Tally GUID, the same value SaveItemsToTallyAsync writes as
                // REMOTEID and GUID, so the two directions share one key.
                Item tallyItem = new Item
                {
                    ItemName = itemDTO.ProductName,
                    ItemGroupName = parentElement.InnerText,
                    Sku = SKU,
                    VersionId=itemDTO.Guid,
                };
                itemDTO.Items.Add(tallyItem);
                //Finally Add the Data Object to the list
                tallyProductList2.Add(itemDTO);
            }
            return JsonSerializer.Serialize(tallyProductList2);
        }

        /// <summary>
        /// data is dynamic, so VersionId, ItemName, Sku, ItemGroupName and UnitName are resolved at
        /// runtime. An object lacking any of them throws when the envelope is built.
        /// </summary>
        public async Task<ActionResponse> SaveItemsToTallyAsync(ActionRequest request, dynamic data, string tallyUrl, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            string xml = @"<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>All Masters</ID></HEADER><BODY><DESC/><DATA>";

            // Builds one Create-action STOCKITEM in an Import request for All Masters. The text
            // before some closing tags, such as after the Sku, keeps a trailing space that becomes
            // part of the element value.
            xml += @"<TALLYMESSAGE xmlns:UDF=""TallyUDF""><STOCKITEM REMOTEID=""" + data.VersionId + @""" NAME=""" + EscapeXml(data.ItemName) + @""" RESERVEDNAME="""" ACTION=""Create""><GUID>" + data.VersionId + @"</GUID><MAILINGNAME.LIST TYPE=""String""><MAILINGNAME>" + EscapeXml(data.Sku) + @" </MAILINGNAME></MAILINGNAME.LIST><OLDAUDITENTRYIDS.LIST TYPE=""Number""><OLDAUDITENTRYIDS>-1</OLDAUDITENTRYIDS></OLDAUDITENTRYIDS.LIST><GUID>" + data.VersionId + " </GUID>";
            // PARENT is left out entirely when the group name is null or empty.
            if (!string.IsNullOrEmpty(data.ItemGroupName))
            {
                xml += @"<PARENT>" + EscapeXml(data.ItemGroupName) + " </PARENT>";
            }

            xml += @"<BASEUNITS>" + EscapeXml(data.UnitName) + @" </BASEUNITS><CATEGORY/><LANGUAGENAME.LIST><NAME.LIST TYPE=""String""><NAME>" + EscapeXml(data.ItemName) + @" </NAME></NAME.LIST><LANGUAGEID> 1033</LANGUAGEID></LANGUAGENAME.LIST></STOCKITEM></TALLYMESSAGE>";

            xml += @"</DATA></BODY></ENVELOPE>";

            // Only the posting path contacts Tally. Otherwise the envelope text is returned inside
            // a success response for the caller to collect.
            if (isSave)
            {
                return await Helpers.Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }

            return ActionResponse.CreateSuccessResponse("Success", xml);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, double quote and apostrophe with
        /// entities, so "A &amp; B" becomes "A &amp;amp; B". A null value stays null, which string
        /// concatenation then treats as empty.
        /// </summary>
        private static string EscapeXml(object value)
        {
            return value == null ? null : SecurityElement.Escape(value.ToString());
        }
    }
}
