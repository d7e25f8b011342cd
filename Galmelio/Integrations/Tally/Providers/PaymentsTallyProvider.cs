/*
 * Exports payment and receipt vouchers to Tally as XML import envelopes. ExecuteRequestAsync reads
 * the Tally URL from provider settings and several flags from service settings, then takes one of
 * three paths. With ISXML on, it fetches payments through the voucher manager and returns the
 * built envelopes without posting them. With ISJSON on and no json passed, it does the same but
 * returns only the envelope list. Otherwise it deserializes the passed json into payments, posts
 * each envelope to Tally, and returns one status line per voucher.
 */
using Galmelio.Transact.Integrations.Enums;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Galmelio.Integrations.Tally.Helpers;

using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;


using Request = Unibase.Platform.Data.Request;
using ProviderSetting = Unibase.Platform.Integrations.Infos.ProviderSetting;
using ServiceSetting = Unibase.Platform.Integrations.Infos.ServiceSetting;
using Action = Galmelio.Transact.Integrations.Enums.Action;

namespace Galmelio.Integrations.Tally.Providers
{
    partial class PaymentsTallyProvider : IIntegrationProvider
    {
        public string ServiceName { get => "Payments Tally Provider"; }
        public Package ControllerClass { get => new Package("Galmelio.Integrations.Tally.Providers.PaymentsTallyProvider", "Galmelio.Integration.Tally"); }
        public ApiType ApiType { get => ApiType.XML; }
        public UniqueKey UniqueId { get => Resources.Services.PaymentsTallyProvider; }

        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
        {
            return default;
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            return default;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate,DateTime toDate, string dataApiLogId, long serviceIntegratorId,string json,bool isToDate)
        {
            try
            {
                // Null when no provider setting carries the Url type; the value is passed on
                // unchecked.
                var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                List<string> resultlog = new List<string>();

                ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
                IVoucherManager _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                // Convert.ToBoolean turns a missing (null) setting into false, so an absent flag
                // counts as off; a text other than "True" or "False" throws FormatException.
                var isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
                var isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
                var enableRefNo = Convert.ToBoolean(settings.Where(s => s.SettingName == "ENABLEREFNO").Select(s => s.SettingValue).FirstOrDefault());
                var isBakReconcile = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISBANKRECONCILE").Select(s => s.SettingValue).FirstOrDefault());
                // ISXML is tested first, so it wins when both ISXML and ISJSON are on.
                if (isXml)
                {
                    SelectResponse<List<Payment>> paymentInfo = await _voucherManager.GetPaymentsAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
                    List<string> resultList = new List<string>();

                    // The message's end date is DateTime.Now, not toDate, even when isToDate
                    // limits the fetch.
                    if (paymentInfo.Result.Count == 0) return ActionResponse.CreateErrorResponse("Error", "No Data : Payments/Receipts Not Found in Galmelio. From " + lastSyncDate.ToString("dd/MM/yyyy HH:mm") + " To " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                    foreach (var payment in paymentInfo.Result)
                    {
                        // isSave is false here, so each call only builds the envelope and returns
                        // it as the Result.
                        var result = await SaveVouchersToTallyAsync(aRequest, payment, Url, "Accounting Voucher View", dataApiLogId, serviceIntegratorId,false, isBakReconcile, enableRefNo);
                        resultList.Add(((object)result.Result).ToString());
                    }
                    // The first service setting with type id 26 is passed back unchanged as
                    // RemotePkId.
                    var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                    var resultDict = new Dictionary<string, object>();
                    resultDict.Add("DataApiLogId", dataApiLogId);
                    // The envelopes go out as one JSON array string, e.g. two payments give
                    // ["<ENVELOPE>…","<ENVELOPE>…"].
                    resultDict.Add("Xml", System.Text.Json.JsonSerializer.Serialize(resultList));
                    resultDict.Add("Url", Url);
                    resultDict.Add("Type", "Tally");
                    resultDict.Add("RemotePkId", RemotePkColumn);
                    return ActionResponse.CreateSuccessResponse("success", resultDict);
                }
                // Unlike the XML path, an empty fetch here still returns success with an empty
                // list.
                if (isJson && string.IsNullOrEmpty(json))
                {
                    SelectResponse<List<Payment>> paymentInfo = await _voucherManager.GetPaymentsAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
                    List<string> resultList = new List<string>();

                    foreach (var payment in paymentInfo.Result)
                    {
                        var result = await SaveVouchersToTallyAsync(aRequest, payment, Url, "Accounting Voucher View", dataApiLogId, serviceIntegratorId, false, isBakReconcile, enableRefNo);
                        resultList.Add(((object)result.Result).ToString());
                    }
                    
                    return ActionResponse.CreateSuccessResponse("success", resultList);
                }

                List<Payment> pInfo = new List<Payment>();
                // When json is null or an empty string, pInfo stays an empty list and the run
                // reports "No Data".
                if (!string.IsNullOrEmpty(json)) pInfo = JsonHelper.DeserializeJson(json, typeof(List<Payment>)) as List<Payment>;

                if (pInfo.Count > 0)
                {

                    foreach (Payment voucher in pInfo)
                    {
                        // isSave is true here, so each envelope is posted to the Tally URL and its
                        // own response decides the log line.
                        var result = await SaveVouchersToTallyAsync(aRequest, voucher, Url, "Accounting Voucher View", dataApiLogId, serviceIntegratorId, true, isBakReconcile, enableRefNo);
                        string finalResult = "";
                        if (result.Status == ResponseStatus.Success)
                        {
                            finalResult = "\nVoucher " + voucher.VoucherNumber + " Saved";

                        }
                        else
                            finalResult = "\nERROR : Payment ID '" + voucher.VoucherId.ToString() + "' " + result.Message + " for voucher number " + voucher.VoucherNumber;

                        resultlog.Add(finalResult);
                    }
                }
                else
                {
                    resultlog.Add("\nNo Data : Payments/Receipts Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                }
                // Joining with commas and then turning every comma into a newline gives line
                // breaks between entries; e.g. "\nVoucher 5 Saved" and "\nVoucher 6 Saved" become
                // "\nVoucher 5 Saved\n\nVoucher 6 Saved". Commas inside a response message also
                // become newlines.
                string resultData = string.Join(",", resultlog);
                resultData = resultData.Replace(",", "\n");
                return ActionResponse.CreateSuccessResponse("success", resultData);
              
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace, so callers see the same exception as if
                // there were no try block.
                throw;
            }
        }
        /// <summary>
        /// Wraps one voucher in a Tally Import envelope for Vouchers data and either posts it or
        /// returns it as text, depending on isSave.
        /// </summary>
        public async Task<ActionResponse> SaveVouchersToTallyAsync(ActionRequest request, object postdata, string tallyUrl, string objView, string dataApiLogId, long serviceIntegratorId, bool isSave, bool isBakReconcile, bool enableRefNo)
        {
            string xml = $"<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>Import</TALLYREQUEST><TYPE>Data</TYPE><ID>Vouchers</ID></HEADER><BODY><DESC/>";
            xml += $"<DATA>";
            xml += $"<TALLYMESSAGE>";
            // The cast to dynamic makes the ToXmlString overload be chosen at run time from the
            // actual type of postdata, always with Action.Create.
            xml += this.ToXmlString(Action.Create, (dynamic)postdata, objView, isBakReconcile,enableRefNo);
            xml += $"</TALLYMESSAGE>";
            xml += $"</DATA></BODY></ENVELOPE>";            
            if (isSave)
            {

                return await Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
            }
            else
            {
                // No network call happens on this path; the success response's Result is the XML
                // string, which the callers read with ToString.
                return ActionResponse.CreateSuccessResponse("Success", xml);
            }
        }      
    }
}
