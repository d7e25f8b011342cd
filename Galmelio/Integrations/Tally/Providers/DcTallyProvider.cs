/*
 * Sends delivery challans (Dc) to Tally as inventory-voucher XML through the platform's
 * integration provider contract. ExecuteRequestAsync reads the Tally URL from the provider
 * settings and the ISXML and ISJSON flags from the service settings, then takes one of three
 * paths. In XML mode it fetches challans from the voucher manager and only builds their envelopes.
 * In JSON mode with no payload it fetches challans and posts each one. Otherwise it deserializes
 * the supplied json and posts each challan, collecting a text log.
 * SaveInventoryVoucherToTallyAsync wraps each challan's XML in a Tally Import envelope and either
 * posts it through Helper.PostDataAsync or returns it unsent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Enums;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using Galmelio.Transact.Integrations.Managers;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Integrations.Tally.Helpers;
using Galmelio.Transact.Integrations.Enums;
using Unibase.Platform.Integrations.Providers;
using Newtonsoft.Json;
using Unibase.Core.Helpers;
using Galmelio.Integrations.Tally.Resources;
using Unibase.Dependency;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class DcTallyProvider : IIntegrationProvider
    {
        #region Members
        public string ServiceName
        {
            get
            {
                return "Dc Tally Provider";
            }
        }
        public Package ControllerClass
        {
            get
            {
                // Pairs this class's full type name with an assembly name.
                return new Package("Galmelio.Integrations.Tally.Providers.DcTallyProvider", "Galmelio.Integration.Tally");
            }
        }
        public Unibase.Platform.Integrations.Enums.ApiType ApiType
        {
            get
            {
                return Unibase.Platform.Integrations.Enums.ApiType.Stock;
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.Integrations.Tally.Resources.Services.DcTallyProvider;
            }
        }
        #endregion
        #region ExecuteRequestAsync
        /// <summary>
        /// Always returns null, and nothing in this class calls it.
        /// </summary>
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return null;
        }

        /// <summary>
        /// Always returns null; the envelopes are built inside ExecuteRequestAsync instead.
        /// </summary>
        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            return null;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId,string json,bool isToDate)
        {
            try
            {
                // Null when no provider setting of the Url type exists; the value is passed
                // unchanged to every call of SaveInventoryVoucherToTallyAsync.
                string Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                List<string> resultlog = new List<string>();
                ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
                var _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                    // Convert.ToBoolean treats a missing (null) setting as false, but throws
                    // FormatException for text such as "yes".
                    bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
                bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
                // ISXML is tested first, so when both flags are true the XML path wins and json is
                // ignored.
                if (isXml)
                {
                    List<string> resultList = new List<string>();
                    var dcInfo = await _voucherManager.GetDcsAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
                    // The error message covers the range from lastSyncDate to the current time,
                    // not to toDate.
                    if (dcInfo.Result.Count == 0)
                        return ActionResponse.CreateErrorResponse("Error", "No Data : Invoices Not Found in Galmelio. From " + lastSyncDate.ToString("dd/MM/yyyy HH:mm") + " To " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                    foreach (var dc in dcInfo.Result)
                    {
                        // isSave is false, so nothing is posted here and result.Result is the
                        // envelope string itself.
                        var result = await SaveInventoryVoucherToTallyAsync(aRequest, dc, Url, "Consumption Voucher View", dataApiLogId, serviceIntegratorId, false);
                        resultList.Add(result.Result.ToString());
                    }
                                   string RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
              // Xml carries the envelopes as a JSON array of strings; for example, two challans
              // give ["<ENVELOPE>...","<ENVELOPE>..."].
              Dictionary<string, object> resultDict = new Dictionary<string, object>();
               resultDict.Add("DataApiLogId", dataApiLogId);
               resultDict.Add("Xml", System.Text.Json.JsonSerializer.Serialize(resultList));
               resultDict.Add("Url", Url);
               resultDict.Add("Type", "Tally");
               resultDict.Add("RemotePkId", RemotePkColumn);
                  return ActionResponse.CreateSuccessResponse("success", resultDict);
                }
                if (isJson && string.IsNullOrEmpty(json))
                {
                    // Unlike the XML path, an empty fetch is not reported as an error: it returns
                    // success with an empty list.
                    var dcInfo = await _voucherManager.GetDcsAsync(selectRequest, settings, lastSyncDate,isToDate,toDate);
                     List<string> resultList = new List<string>();
                        foreach(var dc in dcInfo.Result){
                        var result = await SaveInventoryVoucherToTallyAsync(aRequest, dc, Url, "Invoice Voucher View", dataApiLogId, serviceIntegratorId, true);
                        resultList.Add(result.Result.ToString());
                        }
                    // The list holds each post result's Result rendered as a string, in the order
                    // the challans were fetched.
                    return ActionResponse.CreateSuccessResponse("success", resultList);
                }
                else
                {
                    List<Dc> iInfo = new List<Dc>();
                    // A null json reaches this check as well, because the branch above is skipped
                    // whenever isJson is false; like an empty one it leaves the list empty.
                    if (!string.IsNullOrEmpty(json))
                        iInfo = JsonHelper.DeserializeJson(json, typeof(List<Dc>)) as List<Dc>;
                    // Each challan produces one log line, whether it succeeded or failed, so one
                    // failure does not stop the rest.
                    if (iInfo.Count > 0)
                    {
                        foreach (Dc voucher in iInfo)
                        {
                            var result = await SaveInventoryVoucherToTallyAsync(aRequest, voucher, Url, "Invoice Voucher View", dataApiLogId, serviceIntegratorId, true);
                            string finalResult = "";
                            // A success line shows only the voucher number; a failure line also
                            // shows the voucher id and the message from the post.
                            if (result.Status == Unibase.Platform.Data.ResponseStatus.Success)
                            {
                                finalResult = "\nPayment/Receipt " + voucher.VoucherNumber + " Saved";
                            }
                            else
                                finalResult = "\nERROR : Dc ID '" + voucher.VoucherId.ToString() + "' " + result.Message + " for Payment number " + voucher.VoucherNumber;
                            resultlog.Add(finalResult);

                        }
                    }
                    else
                    {
                        resultlog.Add("\nNo Data : Inward / Outward DC's Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                    }
                    // The entries are joined with commas and then every comma becomes a newline,
                    // so commas inside a message also break lines; for example, "\nA Saved" and
                    // "\nERROR : x, y" become "\nA Saved\n\nERROR : x\n y".
                    string resultData = string.Join(",", resultlog);
                    resultData = resultData.Replace(",", "\n");
                    return ActionResponse.CreateSuccessResponse("success", resultData);
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace, so callers
                // see the failure unchanged.
                throw;
            }

        }

        /// <summary>
        /// The (dynamic) cast chooses the ToInventoryVoucherXmlString overload at run time from
        /// postdata's actual type, so a type with no matching overload fails when the call runs,
        /// not at compile time.
        /// </summary>
        public async Task<ActionResponse> SaveInventoryVoucherToTallyAsync(ActionRequest request, object postdata, string tallyUrl, string objView, string dataApiLogId, long serviceIntegratorId, bool isSave)
        {

            string xml = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>Vouchers</ID></HEADER><BODY><DESC></DESC><DATA><TALLYMESSAGE>" +
                this.ToInventoryVoucherXmlString(Galmelio.Transact.Integrations.Enums.Action.Create, (dynamic)postdata) +
                "</TALLYMESSAGE></DATA></BODY></ENVELOPE>";
            // With isSave true the envelope is posted to tallyUrl and the post's response is
            // returned; otherwise a success response carries the envelope as its result.
            if (isSave)
            {
                return await Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            return Unibase.Platform.Data.ActionResponse.CreateSuccessResponse("Success", xml);
        }
        #endregion
    }
}
