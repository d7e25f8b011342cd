/*
 * Sends units of measure to Tally as XML import envelopes, or returns them as JSON.
 * ExecuteRequestAsync narrows the request to units updated since the last sync and then picks a
 * mode from the settings. In XML mode it builds one envelope per fetched unit without posting and
 * returns them with log metadata. In JSON mode with no payload it returns the fetched units
 * serialized. Otherwise it deserializes the supplied json into units, posts each through
 * SaveUnitsToTallyAsync and returns one log line per unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Text.Json;

using Galmelio.Transact.Integrations.Managers;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Enums;

using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;

using static Galmelio.Transact.Integrations.Infos.UOM.Property;
using Galmelio.Integrations.Tally.Resources;
using Galmelio.Integrations.Tally.Helpers;
using Galmelio.Integrations.Tally.Enums;


namespace Galmelio.Integrations.Tally.Providers
{
    /// <summary>
    /// Integration provider for units; the controller package and unique key identify it to the
    /// integration framework.
    /// </summary>
    class UnitTallyProvider : IIntegrationProvider
    {
        public string ServiceName { get { return "Unit Of Measurement Tally Provider"; } }

        public Package ControllerClass { get { return new Package("Galmelio.Integrations.Tally.Providers.UnitTallyProvider", "Galmelio.Integration.Tally"); } }

        public ApiType ApiType { get { return ApiType.Get; } }

        public UniqueKey UniqueId { get { return Galmelio.Integrations.Tally.Resources.Services.UnitTallyProvider; } }

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession) { return null; }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            string Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            var authorization = pSettings.Where(s => s.SettingTypeId == 3).FirstOrDefault();
            List<string> resultlog = new List<string>();

            List<string> resultList = new List<string>();
            // Built once and shared by every SaveUnitsToTallyAsync call, so all posts use the same
            // request context.
            ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);

            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = selectRequest.Filter();
            // Adds a date window to any filter the caller already set, from lastSyncDate up to the
            // current time, on the unit's last-updated column.
            exp &= Exp.Between(LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            selectRequest.Filter(exp);
            // A missing setting yields null, which Convert.ToBoolean reads as false.
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            // XML is checked first, so when both ISXML and ISJSON are true the XML branch runs.
            if (isXml)
                {
                SelectResponse<List<UOM>> uomInfo = await _itemManager.GetUnitsAsync(selectRequest, settings, lastSyncDate);
                // Only this branch treats an empty result as an error; the JSON branch below
                // returns an empty serialized list instead.
                if (uomInfo.Result.Count == 0)
                    return ActionResponse.CreateErrorResponse("Error", "No Data : Units Not Found in Galmelio.");

                foreach (UOM unit in uomInfo.Result)
                {
                    // isSave is false here, so nothing is posted and Result holds the generated
                    // envelope string that is collected below.
                    ActionResponse result = await SaveUnitsToTallyAsync(aRequest, unit, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());
                }

                // Reads the setting whose type id is 26 and returns it as RemotePkId alongside the
                // envelopes.
                var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                Dictionary<string, object> resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);

                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            else if (isJson && String.IsNullOrEmpty(json))
            {
                SelectResponse<List<UOM>> uomInfo = await _itemManager.GetUnitsAsync(selectRequest, settings, lastSyncDate);
                string result = JsonSerializer.Serialize(uomInfo.Result);
                return ActionResponse.CreateSuccessResponse("success", result);
            }

            // Also reached when neither flag is set and json is empty.
            List<UOM> uInfo = new List<UOM>();
            if (!String.IsNullOrEmpty(json))
                uInfo = JsonHelper.DeserializeJson(json, typeof(List<UOM>)) as List<UOM>;
            // A null or empty json string yields the empty list and the "No Data" entry.
            if (uInfo.Count > 0)
            {
                foreach (UOM unit in uInfo)
                {
                    // isSave is true, so each unit is posted to the Url and its response status
                    // decides the log entry.
                    ActionResponse result = await SaveUnitsToTallyAsync(aRequest, unit, Url, dataApiLogId, serviceIntegratorId, true);
                    string finalResult = "";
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
                resultlog.Add("No Data : Units Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
            }

            // Every comma in the joined text, including any inside unit names or messages, becomes
            // a newline. For example, the entries "UOM Kg Saved" and "UOM Box, Large Saved" become
            // "UOM Kg Saved\nUOM Box\n Large Saved".
            string resultData = string.Join(",", resultlog);
            resultData = resultData.Replace(",", "\n");
            return ActionResponse.CreateSuccessResponse("success", resultData);
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId) { return null; }

        /// <summary>
        /// data is read dynamically and must expose UnitName and VersionId; each call wraps exactly
        /// one unit in its own envelope.
        /// </summary>
        public async Task<ActionResponse> SaveUnitsToTallyAsync(ActionRequest request, object data, string Url, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {
            dynamic unitData = data;
            // Escape turns characters such as <, &, and quotes into entities, so the name can sit
            // inside both the NAME attribute and the element.
            string unitName = System.Security.SecurityElement.Escape((string)unitData.UnitName);

            string xml = "<ENVELOPE>" +
                    "<HEADER>" +
                      "<VERSION>1</VERSION>" +
                      "<TALLYREQUEST>Import</TALLYREQUEST>" +
                      "<TYPE>Data</TYPE>" +
                      "<ID>All Masters</ID>" +
                    "</HEADER>" +
                    "<BODY>" +
                      "<DESC/>" +
                      "<DATA>";

            xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\">" +
                        "<UNIT NAME=\"" + unitName + "\" RESERVEDNAME=\"\">" +
                        "<NAME>" + unitName + "</NAME>" +
                        "<GUID>" + unitData.VersionId + "</GUID>" +
                        "<ISUPDATINGTARGETID>No</ISUPDATINGTARGETID>" +
                        "<ASORIGINAL>Yes</ASORIGINAL>" +
                        "<ISSIMPLEUNIT>Yes</ISSIMPLEUNIT>" +
                        "</UNIT>" +
                      "</TALLYMESSAGE>";

            xml += "</DATA></BODY></ENVELOPE>";

            if (isSave)
            {
                // Returns the helper's response unchanged, so its Status and Message feed the
                // per-unit log in ExecuteRequestAsync.
                return await Galmelio.Integrations.Tally.Helpers.Helper.PostDataAsync(request, xml, Url, dataApiLogId, serviceIntegratorId);

            }
            else
                return ActionResponse.CreateSuccessResponse("Success", xml);
        }
    }

}
