/*
 * Exports branch records to a Tally server as GODOWN master XML. ExecuteRequestAsync narrows the
 * caller's filter to branches updated since the last sync, then picks a path from the ISXML and
 * ISJSON settings and the json argument. In two paths it reads branches through the company
 * manager and only builds the XML. In the third it deserializes branches from json, posts each
 * envelope and collects one status line per branch. SaveBranchToTallyAsync builds one envelope per
 * branch and posts it only when IsSave is true. EscapeXml escapes each value placed into that
 * envelope.
 */
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Integrations.Tally.Resources;

using System.Xml;
using System.Security;
using Unibase.Dependency;
using Galmelio.Integrations.Tally.Helpers;
using Unibase.Core.Helpers;

namespace Galmelio.Integrations.Tally.Providers
{
    class BranchTallyProvider : IIntegrationProvider
    {
        public string ServiceName => "Branch Tally Provider";

        public Package ControllerClass => new Package("Galmelio.Integrations.Tally.Providers.BranchTallyProvider", "Galmelio.Integration.Tally");

        public ApiType ApiType => ApiType.Post;

        public UniqueKey UniqueId => Services.BranchTallyProvider;

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings,
           List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            // A missing Url setting leaves this null, and it is passed on unchanged.
            string Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
            var resultlog = new List<string>();
            ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();

            var exp = selectRequest.Filter();
            // The range is ANDed onto whatever filter the caller supplied, and runs from
            // lastSyncDate to the current local time.
            exp &= Exp.Between(Branch.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
            selectRequest.Filter(exp);

            // Convert.ToBoolean returns false for a null string, so a missing setting means false.
            // A value other than "true" or "false" in any casing throws a FormatException.
            bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
            bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
            // ISXML is checked first, so it wins when both flags are set.
            if (isXml)
            {
                var branchInfo = await _companyManager.GetBranchesAsync(selectRequest);
                var resultList = new List<string>();
                // An empty result returns an error response here, while the JSON branch below
                // returns success with an empty list.
                if (branchInfo.Result.Count == 0)
                    return ActionResponse.CreateErrorResponse("Error", "No Data : GoDowns Not Found in Galmelio.");
                foreach (var branch in branchInfo.Result)
                {
                    // With IsSave false nothing is posted, so result.Result is the envelope XML
                    // string itself.
                    var result = await SaveBranchToTallyAsync(aRequest, branch, Url, dataApiLogId, serviceIntegratorId, false);
                    resultList.Add(result.Result.ToString());

                }
                string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                Dictionary<string, object> resultDict = new Dictionary<string, object>();
                resultDict.Add("DataApiLogId", dataApiLogId);
                // The Xml entry holds a JSON array of envelopes, one per branch. For example, two
                // branches give ["<ENVELOPE>…","<ENVELOPE>…"].
                resultDict.Add("Xml", System.Text.Json.JsonSerializer.Serialize(resultList));
                resultDict.Add("Url", Url);
                resultDict.Add("Type", "Tally");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("success", resultDict);
            }
            else
            {
                // This path is taken only when no json payload came in. It builds envelopes
                // without posting them.
                if (isJson && string.IsNullOrEmpty(json))
                {
                    var branchInfo = await _companyManager.GetBranchesAsync(selectRequest);
                    var resultList = new List<string>();
                    foreach (var branch in branchInfo.Result)
                    {
                        var result = await SaveBranchToTallyAsync(aRequest, branch, Url, dataApiLogId, serviceIntegratorId, false);
                        resultList.Add(result.Result.ToString());

                    }
                    return ActionResponse.CreateSuccessResponse("success", resultList);
                }
                // Starting from an empty list means an absent json payload falls through to the
                // "No Data" line.
                List<Branch> bInfo = new List<Branch>();
                if (!string.IsNullOrEmpty(json))
                    bInfo = JsonHelper.DeserializeJson(json, typeof(List<Branch>)) as List<Branch>;
                if (bInfo.Count > 0)
                {
                    foreach (var branch in bInfo)
                    {
                        // IsSave true sends each envelope to Tally. Every branch gets its own
                        // success or error line, so one failure does not stop the rest.
                        var result = await SaveBranchToTallyAsync(aRequest, branch, Url, dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Branch " + branch.BranchName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Branch ID '" + branch.BranchId.ToString() + "' " + result.Message + " for Branch " + branch.BranchName + "\n";
                        resultlog.Add(finalResult);
                    }

                }
                else
                {
                    resultlog.Add("No Data : Branches Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));

                }
                // Joining with commas and then turning every comma into a newline also splits any
                // entry that contains a comma. For example, ["Branch A Saved","Branch B Saved"]
                // becomes "Branch A Saved\nBranch B Saved".
                string resultData = string.Join(",", resultlog);
                resultData = resultData.Replace(",", "\n");
                return ActionResponse.CreateSuccessResponse("success", resultData);
            }
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            return null;
        }

        /// <summary>
        /// data is dynamic, so it needs VersionGuid and BranchName members at run time. In
        /// ExecuteRequestAsync it is always a Branch.
        /// </summary>
        public async Task<ActionResponse> SaveBranchToTallyAsync(ActionRequest request, dynamic data, string tallyUrl, string dataApiLogId, long serviceIntegratorId, bool IsSave)
        {
            // The header asks Tally to import data for All Masters. The GODOWN element is appended
            // inside DATA.
            string xml = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>All Masters</ID></HEADER><BODY><DESC/><DATA>";
            // Casting to object binds the EscapeXml call statically instead of through dynamic
            // dispatch.
            string versionGuid = EscapeXml((object)data.VersionGuid);
            string branchName = EscapeXml((object)data.BranchName);
            // VersionGuid is written both as the REMOTEID attribute and as the GUID element. The
            // branch name fills both the NAME attribute and the NAME element.
            xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\"><GODOWN REMOTEID=\"" + versionGuid + "\" NAME=\"" + branchName + "\" RESERVEDNAME=\"\">" +
                 "<NAME>" + branchName + "</NAME>" + "<GUID>" + versionGuid + "</GUID>" + "</GODOWN></TALLYMESSAGE>";
            xml += "</DATA></BODY></ENVELOPE>";
            if (IsSave)
            {
                return await Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            return ActionResponse.CreateSuccessResponse("Success", xml);
        }

        private static string EscapeXml(object value)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with entities, so "A&B" becomes
            // "A&amp;B". A null value becomes an empty string.
            return SecurityElement.Escape(value?.ToString() ?? string.Empty) ?? string.Empty;
        }
    }
}
