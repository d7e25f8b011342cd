/*
 * Turns line-of-business records into Tally cost-centre import envelopes, choosing a path from the
 * ISXML and ISJSON service settings. ExecuteRequestAsync narrows the request filter to records
 * updated since the last sync. It then either only builds envelopes (returned with log id, URL and
 * remote key), builds them for a JSON call with no json payload, or reads records from the json
 * payload and posts each one, keeping a per-record log. SaveLobToTallyAsync builds one envelope
 * and posts it only when isSave is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Integrations.Enums;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase;
namespace Galmelio.Integrations.Tally.Providers
{
    internal class LoBTallyProvider : IIntegrationProvider
    {
        #region Provider Metadata
        public string ServiceName => "LoB Tally Provider";
        #endregion
        #region Implement integration provider interface

        public Package ControllerClass => new Package("Galmelio.Integrations.Tally.Providers.LoBTallyProvider", "Galmelio.Integration.Tally");
        public ApiType ApiType => ApiType.DataInbound;
        public UniqueKey UniqueId => Resources.Services.LoBTallyProvider;

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            // No authentication step is done here; callers receive null.
            return null;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<Unibase.Platform.Integrations.Infos.ServiceSetting> settings, List<Unibase.Platform.Integrations.Infos.ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId,string json,bool isToDate)
        {
            // The target URL comes from provider settings and is null when no Url setting exists.
            var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();

            List<String> resultlog = new List<string>();

            var aRequest = Unibase.Platform.Data.ActionRequest.FromRequest(selectRequest);

            ILobManager _lobManager = Unibase.Dependency.DependencyConfig.Resolve<ILobManager>();

            // The date range is ANDed onto the caller's existing filter and written back into
            // selectRequest, so the caller's request is changed; the upper bound is the current
            // time, not toDate.
            Exp exp = selectRequest.Filter();
            exp &= Exp.Between(Galmelio.CRM.Companies.Infos.Lob.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);

            // Convert.ToBoolean returns false for a null string, so a missing setting reads as
            // false.
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());

            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault()); 

            // XML is checked first, so when both flags are set the XML path wins.
            if (isXml)
            {
                var lobInfo =await _lobManager.GetLobsAsync(selectRequest);
                List<String> resultList = new List<String>();
                // Only this path rejects an empty result; the JSON path below returns an empty
                // list instead.
                if (lobInfo.Result.Count == 0) return ActionResponse.CreateErrorResponse("Error", "No Data : CostCenter Not Found in Galmelio.");
                foreach (var lob in lobInfo.Result)
                {
                    var result =  await SaveLobToTallyAsync(aRequest, lob, Url, dataApiLogId, serviceIntegratorId,false);
                    // With isSave false the response Result holds the built XML string, not a
                    // Tally reply.
                    resultList.Add(result.Result.ToString());

                }
                // The remote key column is read by setting type id 26 and is null if no such
                // setting exists.
                string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();

                Dictionary<string, object> resultDict =new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                // The envelopes are stored as one JSON array of XML strings under the Xml key.
                resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);

            }

            else if(isJson && string.IsNullOrEmpty(json)) {

                var lobInfo = await _lobManager.GetLobsAsync(selectRequest);
                List<String> resultList = new List<String>();
                // No records here gives a success response with an empty list.
                foreach (var lob in lobInfo.Result)
                {
                    var result = await SaveLobToTallyAsync(aRequest, lob, Url, dataApiLogId, serviceIntegratorId,false);
                    resultList.Add(result.Result.ToString());
                }
                return ActionResponse.CreateSuccessResponse("success", resultList);
            }
            else
            {
                   // This path also runs when neither flag is set, in which case an empty json
                   // string ends in the No Data log line.
                   List<Lob> lInfo = new List<Galmelio.CRM.Companies.Infos.Lob>();
                   // A null or empty json string leaves the list empty and the "No Data" line is
                   // logged.
                   if (!string.IsNullOrEmpty(json)) lInfo = JsonHelper.DeserializeJson(json, typeof(List<Lob>)) as List<Lob>;

                   if (lInfo.Count > 0)
                   {
                    foreach (var lob in lInfo)
                    {
                        // Only this path posts to Tally, since isSave is true.
                        var result = await SaveLobToTallyAsync(aRequest, lob, Url,dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "LoB " + lob.LobName + " Saved";
                        }
                        else finalResult = "ERROR : LoB ID '"+lob.LobId.ToString()+"' " + result.Message + " for Lob " + lob.LobName + "\n";
                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    resultlog.Add("No Data : LoBs Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }
            }
            // Joining with commas and then turning every comma into a newline also splits any
            // comma inside a name or message; for example "LoB A Saved" and "LoB B Saved" become
            // "LoB A Saved\nLoB B Saved".
            string resultData = string.Join(",", resultlog);
            resultData = resultData.Replace(",", "\n");

            return ActionResponse.CreateSuccessResponse("success", resultData);

        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<Unibase.Platform.Integrations.Infos.ServiceSetting> settings, List<Unibase.Platform.Integrations.Infos.ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId , long serviceIntegratorId)
        {
            // Request building is not used by this provider and returns null.
            return null;

        }

        /// <summary>
        /// data is dynamic and must expose LobName, castable to string, and VersionGuid; otherwise
        /// the member access fails at run time.
        /// </summary>
        public async Task<ActionResponse> SaveLobToTallyAsync(ActionRequest request,dynamic data,string tallyUrl,string dataApiLogId, long serviceIntegratorId,bool isSave)
        {   

            string xml = "<ENVELOPE>" 
                    + "<HEADER>"
                   + "<VERSION>1</VERSION>"
                   + "<TALLYREQUEST>Import</TALLYREQUEST>"
                   + "<TYPE>Data</TYPE>"
                  + "<ID>All Masters</ID>"
                    + "</HEADER>" 
                    + "<BODY>" 
                    + "<DESC/>"
                    + "<DATA>";

                 // The name is escaped because it is placed both in an attribute and in element
                 // text, where characters such as & or quotes would break the XML.
                 string lobName = System.Security.SecurityElement.Escape((string)data.LobName);
               
                 // The same VersionGuid value fills both REMOTEID and GUID, and it is inserted
                 // without escaping.
                 xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\">"+ 
                    "<COSTCENTRE REMOTEID=\"" + data.VersionGuid + "\" NAME=\""+lobName + "\" RESERVEDNAME=\"\">" 
                    + "<NAME>" + lobName + "</NAME>"
                    + "<GUID>" + data.VersionGuid + "</GUID></COSTCENTRE></TALLYMESSAGE>"; 
                   
            xml += "</DATA></BODY></ENVELOPE>";

            if (isSave)
            {
                return await Galmelio.Integrations.Tally.Helpers.Helper.PostDataAsync(request,xml,tallyUrl,dataApiLogId,serviceIntegratorId);
            }

            else
            {
                // The unsent envelope is handed back as the Result, which ExecuteRequestAsync
                // collects for later use.
                return ActionResponse.CreateSuccessResponse("Success", xml);
            }
        }
    }

    #endregion
}
