/*
 * Sends payment and receipt vouchers to a remote endpoint through the integration provider
 * contract. ExecuteRequestAsync reads the provider settings (URL and authorization) and the
 * service flags, then takes one of three paths. In XML mode it fetches payments from the voucher
 * manager and saves each through SavePaymentsToBusyAsync. In JSON mode with no incoming json it
 * returns the fetched payments serialized. Otherwise it saves payments deserialized from the json
 * argument and returns a newline-separated log. Authenticate and BuildRequestAsync return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.Enums;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Integrations.Busy.Providers
{

    public partial class PaymentsBusyProvider : IIntegrationProvider
    {
        #region Public Properties

        public string ServiceName => "Payments Busy Provider";

        public ApiType ApiType => ApiType.RestApi;

        public Package ControllerClass =>
            new Package("Galmelio.Integrations.Busy.Providers.PaymentsBusyProvider", "Galmelio.Integration.Busy"); //Provider Controller Class (This Name should be in seed data)

        public UniqueKey UniqueId => Resources.Services.PaymentsBusyProvider;

        #endregion Public Properties

        /// <summary>
        /// Performs no authentication and returns null for every input.
        /// </summary>
        public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated,
            string DefaultSession)
        {
            return null;
        }

        public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData,
            List<ServiceSetting> settings, List<ProviderSetting> ProviderSettings,
            DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
        {
            // Awaits a completed delay only so the async method compiles with an await; the result
            // is always null.
            await Task.Delay(0);
            return null;
        }

        public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest,
            List<ServiceSetting> settings, List<ProviderSetting> pSettings,
            DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
        {
            try
            {
                // Null when no provider setting carries the URL type id; the null is then passed
                // on to every save call.
                var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
                // Only used in the final branch, where its name and value fill the two string
                // arguments that the XML branch leaves empty.
                var authorization = pSettings.Where(s => s.SettingTypeId == 3).FirstOrDefault();

                var resultlog = new List<string>();
                var aRequest = ActionRequest.FromRequest(selectRequest);
                var _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                // Convert.ToBoolean treats a missing (null) value as false, so an absent flag
                // means off; a value other than true or false throws FormatException, which
                // reaches the rethrowing catch.
                var isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
                var isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
                var enableRefNo = Convert.ToBoolean(settings.Where(s => s.SettingName == "ENABLEREFNO").Select(s => s.SettingValue).FirstOrDefault());
                var isBakReconcile = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISBANKRECONCILE").Select(s => s.SettingValue).FirstOrDefault());

                // XML is checked first, so it wins when both the XML and JSON flags are set.
                if (isXml)
                {
                    var paymentInfo = await _voucherManager.GetPaymentsAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
                    List<string> resultList = new List<string>();
                    // The message's end date is the current time, not toDate, even when isToDate
                    // is set.
                    if (paymentInfo.Result.Count == 0) return ActionResponse.CreateErrorResponse("Error", "No Data : Payments/Receipts Not Found in Galmelio. From " + lastSyncDate.ToString("dd/MM/yyyy HH:mm") + " To " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                    foreach (var payment in paymentInfo.Result)
                    {
                        // Passes false for the flag that the json-input branch sets to true, along
                        // with empty authorization strings.
                        var result = await SavePaymentsToBusyAsync(aRequest, payment, Url, VoucherType.All, "", "", dataApiLogId, serviceIntegratorId, false, isBakReconcile, enableRefNo);
                        resultList.Add(JsonSerializer.Serialize(result.Result));
                    }
                    // Setting type id 26 names the remote primary key column; it is null when the
                    // setting is absent.
                    var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
                    var resultDict = new Dictionary<string, object> { { "DataApiLogId", dataApiLogId }, { "Xml", resultList }, { "Url", Url }, { "Type", "Busy" }, { "RemotePkId", RemotePkColumn } };
                    return ActionResponse.CreateSuccessResponse("success", resultDict);
                }
                else if (isJson == true && String.IsNullOrEmpty(json) )
                {
                    var paymentInfo = await _voucherManager.GetPaymentsAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
                    string result = JsonSerializer.Serialize(paymentInfo.Result);
                    return ActionResponse.CreateSuccessResponse("success", result);
                }
                else
                {
                    // Also reached when neither flag is set; with an empty json the list stays
                    // empty and the No Data message is logged.
                    List<Payment> pInfo = new List<Payment>();
                    //Get json from vendor
                    if (!String.IsNullOrEmpty(json)) pInfo = JsonHelper.DeserializeJson(json, typeof(List<Payment>)) as List<Payment>;
                    if (pInfo.Count > 0)
                    {
                        foreach (var voucher in pInfo)
                        {
                            var result = await SavePaymentsToBusyAsync(aRequest, voucher, Url, VoucherType.All, authorization.SettingName, authorization.SettingValue, dataApiLogId, serviceIntegratorId, true, isBakReconcile, enableRefNo);
                            var finalResult = "";
                            // Each voucher is logged on its own, and a failed save does not stop
                            // the loop.
                            if (result.Status == ResponseStatus.Success)
                            {
                                finalResult = "\nVoucher " + voucher.VoucherNumber + " Saved";
                            }
                            else
                                finalResult = "\nERROR : Payment ID '" + voucher.VoucherId.ToString() + "' "
                                    + result.Message + " for voucher number " + voucher.VoucherNumber;
                            resultlog.Add(finalResult);
                        }
                    }
                    else
                    {
                        resultlog.Add("\nNo Data : Payments/Receipts Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
                    }
                    // Joining with commas and then replacing every comma with a newline also
                    // splits any comma inside a message; for example "\nVoucher 5 Saved" and
                    // "\nVoucher 6 Saved" become "\nVoucher 5 Saved\n\nVoucher 6 Saved".
                    var resultData = string.Join(",", resultlog);
                    resultData = resultData.Replace(",", "\n");
                    // Returns a success status even when some or all vouchers failed; failures
                    // appear only in the log text.
                    return ActionResponse.CreateSuccessResponse("success", resultData);
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception with its stack trace unchanged, so callers see
                // the failure as it occurred.
                throw;
            }
        }
    }
}
