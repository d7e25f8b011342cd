/*
 * Exports units of measure changed since the last sync to Busy. ExecuteRequestAsync adds a
 * LastUpdatedDate window to the request filter, then picks a mode from the ISXML and ISJSON
 * service settings. XML mode builds each unit's payload without posting it and returns the
 * payloads with the URL. JSON mode with no json input returns the changed units as JSON. Any other
 * case saves the units carried in json one by one and returns a text log. SaveUnitstoBusyAsync
 * builds one unit's XML and headers, and when isSave is set, looks the unit up by name to choose
 * between the two SC codes before posting.
 */
using Galmelio.Integrations.Busy.Helpers;
using Galmelio.Integrations.Busy.Resources;
using Galmelio.Transact.Integrations.Managers;
using System.Data.Common;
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
using UOM = Galmelio.Transact.Integrations.Infos.UOM;

namespace Galmelio.Integrations.Busy.Providers
{
    public class UnitBusyProvider : IIntegrationProvider
    {
        public string ServiceName
        {
            get
            {
                return "Unit Of Measurement Busy Provider";
            }
        }

        public Package ControllerClass
        {
            get
            {
                return new Package(typeof(UnitBusyProvider).FullName, "Galmelio.Integration.Busy");
            }
        }
        public ApiType ApiType { get { return ApiType.Busy; } }

        public UniqueKey UniqueId
        {
            get
            {
                return Services.UnitBusyProvider;
            }
        }

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return default;
        }
        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            return default;
        }
        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            try
            {
                // FirstOrDefault yields null when no provider setting has the URL type.
                var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                // The whole setting is kept because, in save mode, its SettingName is sent as the
                // Busy user and its SettingValue as the password.
                var authorization = pSettings.Where(s => s.SettingTypeId == 3).FirstOrDefault();
                List<string> resultlog = new List<string>();
                ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);

                IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
                var filtex = selectRequest.Filter();
                // The window is AND-ed onto the caller's filter, so with lastSyncDate on the 1st
                // and a call on the 5th, only units updated between those moments are fetched.
                filtex &= Exp.Between(UOM.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
                selectRequest.Filter(filtex);
                // Convert.ToBoolean turns a missing setting (null) into false, so an absent flag
                // means off; when both flags are true, the XML branch wins because it is tested
                // first.
                bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
                bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
                if (isXml)
                {
                    var uomInfo = await _itemManager.GetUnitsAsync(selectRequest, settings, lastSyncDate);
                    List<string> resultList = new List<string>();
                    foreach (var unit in uomInfo.Result)
                    {
                        // isSave is false here, so nothing is posted; each result carries the
                        // lookup query and headers, serialized to one JSON string per unit.
                        var result = await SaveUnitstoBusyAsync(aRequest, unit, Url, "", "", dataApiLogId, serviceIntegratorId, false);
                        resultList.Add(System.Text.Json.JsonSerializer.Serialize(result.Result));

                    }
                    // The value of the setting with type 26 is passed back unchanged as
                    // RemotePkId.
                    var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();

                    Dictionary<string, object> resultDict = new Dictionary<string, object>();
                    resultDict.Add("DataApiLogId", dataApiLogId);
                    resultDict.Add("Xml", resultList);
                    resultDict.Add("Url", Url);
                    resultDict.Add("Type", "Busy");
                    resultDict.Add("RemotePkId", RemotePkColumn);

                    return ActionResponse.CreateSuccessResponse("success", resultDict);

                }
                else if (isJson && string.IsNullOrEmpty(json))
                {

                    var uomInfo = await _itemManager.GetUnitsAsync(selectRequest, settings, lastSyncDate);
                    // As the other exports' JSON mode: the changed units are answered as JSON, which the
                    // caller sends back through the json parameter to be saved.
                    string result = System.Text.Json.JsonSerializer.Serialize(uomInfo.Result);
                    return ActionResponse.CreateSuccessResponse("success", result);
                }
                else
                {
                    List<UOM> uInfo = new List<UOM>();
                    // An empty json leaves the list empty, which leads to the "No Data" entry
                    // below.
                    if (!string.IsNullOrEmpty(json))
                        uInfo = JsonHelper.DeserializeJson(json, typeof(List<UOM>)) as List<UOM>;
                    if (uInfo.Count > 0)
                    {
                        foreach (var unit in uInfo)
                        {
                            // Units are posted in list order, and a failed save is logged without
                            // stopping the loop.
                            var result = await SaveUnitstoBusyAsync(aRequest, unit, Url, authorization.SettingName, authorization.SettingValue, dataApiLogId, serviceIntegratorId, true);
                            var finalResult = "";
                            if (result.Status == ResponseStatus.Success)
                            {
                                finalResult = "UOM " + unit.UnitName + " Saved";
                            }

                            else
                                finalResult = "ERROR : Unit ID '" + unit.UnitId.ToString() + "' " + result.Message + " for Unit " + unit.UnitName + "\n";
                            resultlog.Add(finalResult);
                        }
                    }
                    else
                    {
                        // The dates use the "dd MMMM yyyy" format, for example "05 March 2024".
                        resultlog.Add("No Data : Units Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                    }
                    var resultData = string.Join(",", resultlog);
                    // Every comma becomes a line break, including commas inside unit names or
                    // messages; error entries already end in "\n", so they are followed by a blank
                    // line.
                    resultData = resultData.Replace(",", "\n");
                    return ActionResponse.CreateSuccessResponse("success", resultData);
                }
            }
            catch (Exception)
            {
                throw;
            }

        }
        public async Task<ActionResponse> SaveUnitstoBusyAsync(ActionRequest request, dynamic data, string Url, string BusyUser, string Password, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            // The XML keeps the original name, escaped so characters such as & and < stay valid
            // inside the element.
            string xml = "<Unit><Name>" + System.Security.SecurityElement.Escape((string)data.UnitName) + "</Name></Unit>";
            // Runs of non-ASCII characters are removed, so "Kg²" becomes "Kg"; the next line
            // removes NUL characters, and the stripped name is used for the lookup and the
            // MasterName header.
            var UnitName = System.Text.RegularExpressions.Regex.Replace(data.UnitName, @"[^\u0000-\u007F]+", string.Empty);
            UnitName = System.Text.RegularExpressions.Regex.Replace(UnitName, @"\0", string.Empty);
            var HeaderCollection = new BusyHeaderCollection();
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            // The lookup compares only the first 40 characters of the stripped name and doubles
            // single quotes, so "Bag's" is matched as 'Bag''s'.
            string sql = "select * from Master1 where Mastertype=8 and name='" + UnitName.Substring(0, Math.Min(40, UnitName.Length)).Replace("'", @"''") + "'";
            HeaderCollection.MasterType = "8";
            HeaderCollection.MasterXML = xml;
            HeaderCollection.MasterName = UnitName;
            HeaderCollection.UserName = BusyUser;
            HeaderCollection.Pwd =  Password;

            if (isSave)
            {
                bool Qresult = Helper.CheckDataInBusy(Url, sql, BusyUser, Password);
                // A true lookup result sends SC "7" with ModifyKey "2", the code labelled SCUpdate
                // below; otherwise SC "5", labelled SCCreate, is sent.
                if (Qresult == true)
                {
                    HeaderCollection.SC = "7";
                    HeaderCollection.ModifyKey = "2";
                }
                else
                {
                    HeaderCollection.SC = "5";
                }
                return await Helper.PostDataToBusyAsync(request, Url, HeaderCollection, dataApiLogId, serviceIntegratorId);

            }

            // Without saving, SC stays unset; the query, the headers and both SC codes are
            // returned so that the caller can run the lookup and the post itself.
            resultDict.Add("Sql", sql);
            resultDict.Add("HeaderCollection", HeaderCollection);
            resultDict.Add("SCUpdate", "7");
            resultDict.Add("SCCreate", "5");

            return ActionResponse.CreateSuccessResponse("Success", resultDict);

        }
    }
}
