/*
 * Exports items to a Busy endpoint in one of three modes, chosen by the ISXML and ISJSON settings,
 * with ISXML checked first. With ISXML, items updated since the last sync are read through
 * IItemManager. SaveItemstoBusyAsync turns each one into a header collection and lookup query
 * without posting, and these are returned with the URL for a later step to send. With ISJSON and
 * no incoming json, the same item query is simply serialized and returned. Otherwise, items
 * deserialized from the json argument are posted one at a time through Helper, and a log of the
 * outcomes is returned.
 */
using Galmelio.Integrations.Busy.Helpers;
using Galmelio.Integrations.Busy.Resources;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using Unibase.Helpers.LogHelper;

namespace Galmelio.Integrations.Busy.Providers
{
    public class ItemBusyProvider : IIntegrationProvider
    {
        public string ServiceName => "Items Busy Provider";

        public Package ControllerClass => new Package("Galmelio.Integrations.Busy.Providers.ItemBusyProvider", "Galmelio.Integration.Busy");

        public ApiType ApiType => ApiType.Manual;

        public UniqueKey UniqueId => Services.ItemBusyProvider;

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            return null;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            // Url is null when no setting has the Url type; it is passed through unchanged in
            // every branch.
            var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            List<string> resultlog = new List<string>();
            // Only the posting branch reads this setting, using its name as the Busy user and its
            // value as the password.
            var authorization = pSettings.Where(s => s.SettingTypeId == 3).FirstOrDefault();

            ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = selectRequest.Filter();
            // Narrows the caller's filter to items whose LastUpdatedDate lies between the last
            // sync and now, so repeated runs pick up only changed items.
            exp &= Exp.Between(Item.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);
            // A missing setting gives a null string, which Convert.ToBoolean treats as false; any
            // text other than true or false throws.
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            if (isXml)
            {
                SelectResponse<List<Item>> itemInfo = await _itemManager.GetItemsAsync(selectRequest, settings, lastSyncDate);
                List<string> resultList = new();
                foreach (var item in itemInfo.Result)
                {
                    // Passing false and empty credentials makes SaveItemstoBusyAsync only build
                    // the payload, so nothing reaches Busy here.
                    var result = await SaveItemstoBusyAsync(aRequest, item, Url, "", "", dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(System.Text.Json.JsonSerializer.Serialize(result.Result));
                }

                // The value of setting type 26 is forwarded as RemotePkId for whichever step
                // consumes this dictionary.
                var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                var resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                resultDict.Add("Xml", resultList);
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Busy");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            else if (isJson && String.IsNullOrEmpty(json))
            {
                SelectResponse<List<Item>> itemInfo = await _itemManager.GetItemsAsync(selectRequest, settings, lastSyncDate);
                string result = System.Text.Json.JsonSerializer.Serialize(itemInfo.Result);
                return ActionResponse.CreateSuccessResponse("success", result);
            }
            else
            {
                List<Item> iInfo = new();
                // With an empty json string the list stays empty, so the No Data message below is
                // logged.
                if (!String.IsNullOrEmpty(json))
                    iInfo = JsonHelper.DeserializeJson(json, typeof(List<Item>)) as List<Item>;
                if (iInfo.Count > 0)
                {
                    foreach (Item item in iInfo)
                    {
                        var result = await SaveItemstoBusyAsync(aRequest, item, Url, authorization.SettingName, authorization.SettingValue, dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Item " + item.ItemName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Item ID '" + item.ItemId.ToString() + "' " + result.Message + " for Item " + item.ItemName + "\n";
                        resultlog.Add(finalResult);
                    }

                }
                else
                {
                    resultlog.Add("No Data : Items Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }
                // Entries are joined with commas and every comma then becomes a newline, giving
                // one line per entry.
                var resultData = string.Join(",", resultlog);
                resultData = resultData.Replace(",", "\n");
                return ActionResponse.CreateSuccessResponse("success", resultData);
            }
        }
        /// <summary>
        /// Builds the Busy item master XML and a lookup query on the SKU alias. When isSave is
        /// true, it posts them, as an update if Busy already has the alias and as a create
        /// otherwise. When isSave is false, it returns the pieces with both SC codes so the caller
        /// can choose later.
        /// </summary>
        public static async Task<ActionResponse> SaveItemstoBusyAsync(ActionRequest request, dynamic data, string Url, string BusyUser, string Password, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            // NUL characters are removed first. The ASCII round trip then drops every non-ASCII
            // character, because the replacement fallback is empty: for example "Café Mug" becomes
            // "Caf Mug".
            var ItemName = System.Text.RegularExpressions.Regex.Replace(data.ItemName, "\0", string.Empty);
            ItemName = System.Text.Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(ItemName)));
            // Each value is escaped, so characters such as & or < in a name or SKU cannot break
            // the XML; opening stock and amount are always sent as zero.
            string xml = "<Item><Name>" + EscapeXml(ItemName) + "</Name>"
                                   + "<Alias>" + EscapeXml(data.Sku) + "</Alias>"
                                   + "<ParentGroup>" + EscapeXml(data.ItemGroupName) + "</ParentGroup>"
                                   + "<MainUnit>" + EscapeXml(data.UnitName) + "</MainUnit>"
                                   + "<OPStockInMainUnit>0</OPStockInMainUnit><OPAmount>0</OPAmount></Item>";
            BusyHeaderCollection HeaderCollection = new BusyHeaderCollection();
            var resultDict = new Dictionary<string, object>();
            string sql = "";
            // Single quotes in the SKU are doubled to keep the SQL literal intact; a null SKU
            // yields alias=''.
            sql = "select code from Master1 where Mastertype=6 and alias='" + ((string)data.Sku)?.Replace("'", "''") + "'";
            HeaderCollection.MasterType = "6";
            HeaderCollection.MasterXML = xml;
            HeaderCollection.UserName = BusyUser;
            HeaderCollection.Pwd = Password;
            if (isSave)
            {
                // A non-empty result is taken as the code of an existing master with this alias.
                string Qresult = Helper.CheckDataInBusyForMasters(Url, sql, BusyUser, Password);
                if (!string.IsNullOrEmpty(Qresult))
                {
                    // An existing record switches the header to SC 6 with its master code and
                    // ModifyKey 2, while a new one uses SC 5.
                    HeaderCollection.SC = "6";
                    HeaderCollection.MasterCode = Qresult;
                    HeaderCollection.ModifyKey = "2";
                    xml = xml + "<TmpMasterCode>" + Qresult + "</TmpMasterCode><tmpCode>" + Qresult + "</tmpCode>";
                }
                else
                {
                    HeaderCollection.SC = "5";
                }
                return await Helper.PostDataToBusyAsync(request, Url, HeaderCollection, dataApiLogId, serviceIntegratorId);
            }
            else
            {
                // The SQL and headers are returned so the caller can run the same existence check
                // and pick SCUpdate or SCCreate itself.
                resultDict.Add("Sql", sql);
                resultDict.Add("HeaderCollection", HeaderCollection);
                resultDict.Add("isItem", true);
                resultDict.Add("SCUpdate", "6");
                resultDict.Add("SCCreate", "5");
                return ActionResponse.CreateSuccessResponse("Success", resultDict);
            }
        }

        private static string EscapeXml(object value)
        {
            // Null becomes an empty element; SecurityElement.Escape replaces <, >, &, quote and
            // apostrophe with XML entities.
            return value == null ? string.Empty : System.Security.SecurityElement.Escape(Convert.ToString(value));
        }
    }
}
