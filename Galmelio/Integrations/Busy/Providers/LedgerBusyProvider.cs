using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Helpers;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Galmelio.Integrations.Busy.Resources;
using Galmelio.Transact;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Dependency;
using System.Text.RegularExpressions;
using Galmelio.Integrations.Busy.Helpers;
using Infos = Galmelio.Transact.Integrations.Infos;

namespace Galmelio.Integrations.Busy.Providers
{
    /// <summary>
    ///    The Ledger Busy Provider.
    /// </summary>
    /// <date>11/11/2021</date>
    public class LedgerBusyProvider : IIntegrationProvider
    {

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        public string ServiceName
        {
            get { return "Ledger Busy Provider"; }
        }

        /// <summary>
        /// Gets the controller class.
        /// </summary>
        public Package ControllerClass
        {
            get { return new Package("Galmelio.Integrations.Busy.Providers.LedgerBusyProvider", "Galmelio.Integration.Busy"); }
        }

        /// <summary>
        /// Gets the type of the API.
        /// </summary>
        public ApiType ApiType
        {
            get { return ApiType.Xml; }
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public UniqueKey UniqueId
        {
            get { return Services.LedgerBusyProvider; }
        }

        /// <summary>
        /// Authenticates the given request.
        /// </summary>
        /// <param name="srequest">            The select request. </param>
        /// <param name="ServiceIntegratorId"> Identifier for the service integrator. </param>
        /// <param name="LastUpdated">         The last updated date. </param>
        /// <param name="DefaultSession">      The default session. </param>
        /// <returns>  Always null. </returns>
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        /// <summary>
        /// Execute request as an asynchronous operation.
        /// </summary>
        /// <param name="selectRequest">       The select request. </param>
        /// <param name="settings">            Options for controlling the operation. </param>
        /// <param name="pSettings">           Provider settings. </param>
        /// <param name="lastSyncDate">        The last synchronise date. </param>
        /// <param name="toDate">              The to date. </param>
        /// <param name="dataApiLogId">        Identifier for the data API log. </param>
        /// <param name="serviceIntegratorId"> Identifier for the service integrator. </param>
        /// <param name="json">                The ledgers as JSON. </param>
        /// <param name="isToDate">            True to use the to date. </param>
        /// <returns>  A Task&lt;object&gt; </returns>
        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings,List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            try
            {
                var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                ProviderSetting authorization = pSettings.Where(s => s.SettingTypeId == 3).FirstOrDefault();

                List<string> resultlog = new List<string>();
                ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);

                var _ledgermanager = DependencyConfig.Resolve<ILedgerManager>();
                var exp = selectRequest.Filter();

                // Limits the request to ledgers changed between the last sync and now. The upper
                // bound is DateTime.Now, not toDate, even when isToDate is set.
                exp &= Exp.Between(Infos.Ledger.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
                selectRequest.Filter(exp);

                // A missing setting gives null, and Convert.ToBoolean(null) is false. A value that
                // is not "true" or "false" throws.
                bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
                bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());

                // XML mode never posts. It builds unsaved payloads with empty credentials and
                // returns them together with the URL and remote key column.
                if (isXml)
                {
                    var ledgerInfo = await _ledgermanager.GetLedgersAsync(selectRequest, settings, lastSyncDate);
                    List<string> resultList = new();
                    foreach (var ledger in ledgerInfo.Result)
                    {
                        var result = await SaveLedgertoBusyAsync(aRequest, ledger, Url, "", "", dataApiLogId, serviceIntegratorId, false);
                        resultList.Add(JsonSerializer.Serialize(result.Result));
                    }

                    var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                    Dictionary<string, object> resultDict = new();
                    resultDict.Add("DataApiLogId", dataApiLogId);
                    resultDict.Add("Xml", resultList);
                    resultDict.Add("Url", Url);
                    resultDict.Add("Type", "Busy");
                    resultDict.Add("RemotePkId", RemotePkColumn);
                    return ActionResponse.CreateSuccessResponse("success", resultDict);
                }

                // JSON mode with no input JSON only returns the changed ledgers as JSON, and the
                // caller is expected to send them back through the json parameter.
                if (isJson && string.IsNullOrEmpty(json))
                {
                    var ledgerInfo = await _ledgermanager.GetLedgersAsync(selectRequest, settings, lastSyncDate);
                    var result = JsonSerializer.Serialize(ledgerInfo.Result);
                    return ActionResponse.CreateSuccessResponse("success", result);
                }

                List<Infos.Ledger> lInfo = new();
                // A null or empty json skips the deserializer and leaves the list empty.
                if (!string.IsNullOrEmpty(json))
                    lInfo = JsonHelper.DeserializeJson(json, typeof(List<Infos.Ledger>)) as List<Infos.Ledger>;

                if (lInfo.Count > 0)
                {
                    foreach (var ledger in lInfo)
                    {
                        // Setting type 3 holds the remote user name in SettingName and the
                        // password in SettingValue. If that setting is absent, authorization is
                        // null and this line throws.
                        var result = await SaveLedgertoBusyAsync(aRequest, ledger, Url, authorization.SettingName, authorization.SettingValue, dataApiLogId, serviceIntegratorId, true);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "Ledger " + ledger.LedgerName + " Saved";
                        }
                        else
                            finalResult = "ERROR : Ledger ID '" + ledger.LedgerId + "' " + result.Message + " for Item Group " + ledger.LedgerName + "\n";
                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    // Reported when the JSON held no ledgers. The date range shown ends at the
                    // current time.
                    resultlog.Add("No Data : Ledgers Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") +
                        " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }

                // Entries are joined with commas and then every comma becomes a newline, so commas
                // inside ledger names or error messages also split lines.
                string resultData = string.Join(",", resultlog);
                resultData = resultData.Replace(",", "\n");
                var resultResponse = ActionResponse.CreateSuccessResponse("success", resultData);
                return resultResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Save ledgertobusy as an asynchronous operation.
        /// </summary>
        /// <param name="request">             The request. </param>
        /// <param name="data">                Information describing the data. </param>
        /// <param name="Url">                 URL of the resource. </param>
        /// <param name="BusyUser">            The busy user. </param>
        /// <param name="Password">            The password. </param>
        /// <param name="dataApiLogId">        Identifier for the data API log. </param>
        /// <param name="serviceIntegratorId"> Identifier for the service integrator. </param>
        /// <param name="isSave">              True to save. </param>
        /// <returns>  An asynchronous result that yields an ActionResponse. </returns>
        public async Task<ActionResponse> SaveLedgertoBusyAsync(ActionRequest request, dynamic data, string Url, string BusyUser, 
            string Password, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {

            // An empty ledger name returns a success-status response with "Error" as its message,
            // so callers that check only Status will not treat it as a failure.
            if (string.IsNullOrEmpty(data.LedgerName))
            {
                return ActionResponse.CreateSuccessResponse("Error", "LedgerName is Empty.");
            }
            // Every value goes through EscapeXml before concatenation so that characters such as
            // '&' or '<' in a name cannot break the Account element. The opening balance fills
            // both OPBal and PYBal.
            string xml = "<Account><Name>" + EscapeXml(data.LedgerName) + "</Name><ParentGroup>" + EscapeXml(data.GroupName) + "</ParentGroup>" + "<OPBal>" + EscapeXml(data.OpeningBalance) + "</OPBal>" + "<PYBal>" + EscapeXml(data.OpeningBalance) + "</PYBal></Account>";

            dynamic LedgerName = Regex.Replace(data.LedgerName, "\0", string.Empty);
            // Converts UTF-8 to ASCII with an empty replacement fallback, so every non-ASCII
            // character is dropped rather than turned into '?'. A name of "Café Ltd" is looked up
            // as "Caf Ltd", while the XML payload keeps the full original name.
            LedgerName = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(LedgerName)));

            // The lookup name has NULs and non-ASCII characters stripped, is cut to at most 40
            // characters, and has single quotes doubled so it can sit inside the SQL string
            // literal. A 50-character name is matched on its first 40 only.
            string sql = "select * from Master1 where Mastertype=2 and name='" + (LedgerName.Substring(0, Math.Min(LedgerName.Length, 40))).Replace("'", "''") + "'";

            var HeaderCollection = new BusyHeaderCollection();
            Dictionary<string, object> resultDict = new();
            HeaderCollection.MasterType = "2";
            HeaderCollection.MasterXML = xml;
            HeaderCollection.UserName = BusyUser;
            HeaderCollection.Pwd = Password;
            HeaderCollection.MasterName = data.LedgerName;
            // Only the save path queries the remote side and posts. Otherwise the SQL, headers and
            // both SC codes are returned so a caller can choose create or update itself.
            if (isSave)
            {
                var Qresult = Helper.CheckDataInBusy(Url, sql, BusyUser, Password);

                // SC "7" with ModifyKey "2" updates an existing master, and SC "5" creates one.
                // The values match SCUpdate and SCCreate in the prepared payload below.
                if (Qresult)
                {
                    HeaderCollection.SC = "7";// Update
                    HeaderCollection.ModifyKey = "2";
                }
                else
                {
                    HeaderCollection.SC = "5";// Create

                }
                return await Helper.PostDataToBusyAsync(request, Url, HeaderCollection, dataApiLogId, serviceIntegratorId);

            }

            resultDict.Add("Sql", sql);
            resultDict.Add("HeaderCollection", HeaderCollection);
            resultDict.Add("SCUpdate", "7");
            resultDict.Add("SCCreate", "5");
            return ActionResponse.CreateSuccessResponse("Success", resultDict);

        }

        /// <summary>
        /// SecurityElement.Escape returns null for null input, and the coalesce turns that into an
        /// empty string, so a missing field becomes an empty element.
        /// </summary>
        private static string EscapeXml(object value)
        {
            return SecurityElement.Escape(Convert.ToString(value)) ?? string.Empty;
        }
    }

}
