/*
 * Builds Tally XML import envelopes for voucher-type series records and either returns them unsent
 * or posts them to a Tally URL. ExecuteRequestAsync reads the URL from provider settings, limits
 * the request filter to series updated since the last sync, and picks one of three paths from the
 * ISXML and ISJSON settings and the json argument. The XML and JSON paths load series through the
 * resolved series manager and gather the unsent envelopes. The last path takes series from the
 * json text, posts each envelope through SaveVoucherTypeToTallyAsync, and returns a
 * newline-separated log.
 */
using Galmelio.Integrations.Tally.Helpers;
using Galmelio.Integrations.Tally.Resources;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series;
using Unibase.Data.Expressions;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using System.Security;
using System.Text.Json;
using Series = Unibase.Platform.Series.Infos.Series;
namespace Galmelio.Integrations.Tally.Providers;

class VoucherTypeTallyProvider : IIntegrationProvider
{
    public string ServiceName
    {
        get { return "Voucher Type Tally Provider"; }
    }

    public Package ControllerClass
    {
        get { return new Package("Galmelio.Integrations.Tally.Providers.VoucherTypeTallyProvider", "Galmelio.Integration.Tally"); }
    }

    public ApiType ApiType
    {
        get
        {
            return ApiType.Xml;
        }
    }

    public UniqueKey UniqueId
    {
        get { return Services.VoucherTypeTallyProvider; }
    }
    public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
    {
        return null;
    }
    public async Task<object> BuildRequestAsync(SelectRequest selectRequest, object postData,
        List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
    {
        return null;
    }
    public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest,
        List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate)
    {
        // Url is null when no provider setting of the Url type exists; it is passed on unchanged
        // to every save call and to the result dictionary.
        var Url = pSettings.Where(s => s.SettingTypeId == (long)ProviderSettings.Url).Select(s => s.SettingValue).FirstOrDefault();
        List<string> resultlog = new();
        ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);
        ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
        Exp exp = selectRequest.Filter();
        // The current filter is ANDed with a LastUpdatedDate range from lastSyncDate to now and
        // written back into selectRequest, so GetSeriesAsync loads only series changed since the
        // last sync.
        exp &= Exp.Between(Series.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);
        selectRequest.Filter(exp);
        // Convert.ToBoolean returns false for a null string, so a missing setting turns that path
        // off; a value other than a true/false word throws FormatException.
        bool isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
        bool isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
        // ISXML comes first: when it is set, the method returns here whatever ISJSON or json hold.
        if (isXml)
        {
            SelectResponse<List<Series>> voucherTypeInfo = await _seriesManager.GetSeriesAsync(selectRequest);
            List<string> resultList = new List<string>();
            if (voucherTypeInfo.Result.Count == 0)
                return ActionResponse.CreateErrorResponse("Error", "No Data : VoucherTypes Not Found in Galmelio.");
            foreach (var voucherType in voucherTypeInfo.Result)
            {
                // With isSave false the call returns the envelope itself as Result, so resultList
                // holds XML strings rather than Tally responses.
                ActionResponse result = await SaveVoucherTypeToTallyAsync(aRequest, voucherType, Url, dataApiLogId, serviceIntegratorId,false);
                resultList.Add(result.Result.ToString());
            }
            // The value of the setting whose type id is 26 goes out as RemotePkId; it is null when
            // no such setting exists.
            var RemotePkColumn = settings.Where(s => s.SettingTypeId == 26).Select(s => s.SettingValue).FirstOrDefault();
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            resultDict.Add("DataApiLogId", dataApiLogId);
            // The envelope list is serialized into one JSON array string, so the caller gets every
            // envelope under the single "Xml" key.
            resultDict.Add("Xml", JsonSerializer.Serialize(resultList));
            resultDict.Add("Url", Url);
            resultDict.Add("Type", "Tally");
            resultDict.Add("RemotePkId", RemotePkColumn);
            return ActionResponse.CreateSuccessResponse("success", resultDict);
        }
        // Unlike the XML path, an empty series result here is not an error and returns an empty
        // list.
        if (isJson && string.IsNullOrEmpty(json))
        {
            SelectResponse<List<Series>> voucherTypeInfo = await _seriesManager.GetSeriesAsync(selectRequest);
            List<string> resultList = new List<string>();
            foreach (var vouchertype in voucherTypeInfo.Result)
            {
                ActionResponse result = await SaveVoucherTypeToTallyAsync(aRequest, vouchertype, Url, dataApiLogId, serviceIntegratorId, false);
                resultList.Add(result.Result.ToString());
            }

            return ActionResponse.CreateSuccessResponse("success", resultList);
        }

        List<Series> vtInfo = new List<Series>();
        // A null or empty json is not passed to the deserializer and leaves the list empty.
        if (!string.IsNullOrEmpty(json))
        vtInfo = JsonHelper.DeserializeJson(json, typeof(List<Series>)) as List<Series>;
        // This point is reached when both flags are false, or when ISJSON is set and json text was
        // given.
        if (vtInfo.Count > 0)
        {
            foreach (Series voucher in vtInfo)
            {
                // isSave true posts the envelope through Helper.PostDataAsync, so the Status
                // checked below reflects the outcome of that post.
                ActionResponse result = await SaveVoucherTypeToTallyAsync(aRequest, voucher, Url, dataApiLogId, serviceIntegratorId, true);
                string finalResult = "";
                if (result.Status == ResponseStatus.Success)
                {
                    finalResult = "Voucher Type " + voucher.SeriesName + " Saved";
                }
                else
                    finalResult = "ERROR : Voucher Type ID '" + voucher.SeriesId + "' " + result.Message + " for Voucher Type" + voucher.SeriesName + "\n"; 
                resultlog.Add(finalResult);
            }
        }
        else
        {
            resultlog.Add("No Data : Voucher types Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
        }
        var resultData = string.Join(",", resultlog);
        // Joining with commas and then replacing each comma gives one entry per line, for example
        // "A Saved,B Saved" becomes "A Saved\nB Saved"; commas inside names or messages also
        // become line breaks.
        resultData = resultData.Replace(",", "\n");
        return ActionResponse.CreateSuccessResponse("success", resultData);
    }
    /// <summary>
    /// data is dynamic and is read only for SeriesName and VersionGuid, which are escaped with
    /// SecurityElement.Escape so that a name such as "R&amp;D" enters the XML as "R&amp;amp;D".
    /// </summary>
    public async Task<ActionResponse> SaveVoucherTypeToTallyAsync(ActionRequest request, dynamic data, string tallyUrl, string dataApiLogId,long serviceIntegratorId,bool isSave)
    {
        string seriesName = SecurityElement.Escape(Convert.ToString(data.SeriesName));
        string versionGuid = SecurityElement.Escape(Convert.ToString(data.VersionGuid));
        string xml = "<ENVELOPE><HEADER><VERSION>1</VERSION><TALLYREQUEST>ImportData</TALLYREQUEST><TYPE>Data</TYPE></HEADER><BODY>";
        xml += "<DESC></DESC>";
        xml += "<IMPORTDATA><REQUESTDESC><REPORTNAME>All Masters</REPORTNAME></REQUESTDESC><REQUESTDATA>";
        // The escaped series name fills NAME, RESERVEDNAME, PARENT, MAILINGNAME and the language
        // name list, and VersionGuid becomes the GUID element.
        xml += "<TALLYMESSAGE xmlns:UDF=\"TallyUDF\"><VOUCHERTYPE NAME=\"" + seriesName + "\" RESERVEDNAME=\"" + seriesName + "\"><GUID>" + versionGuid + "</GUID><PARENT>" + seriesName + "</PARENT>";
        xml += "<MAILINGNAME>" + seriesName + "</MAILINGNAME><LANGUAGENAME.LIST><NAME.LIST TYPE=\"String\"><NAME>" + seriesName + "</NAME></NAME.LIST>";
        xml += "<LANGUAGEID> 1033</LANGUAGEID></LANGUAGENAME.LIST> ";
        xml += "</VOUCHERTYPE></TALLYMESSAGE>";
        xml += "</REQUESTDATA></IMPORTDATA>";
        xml += "</BODY></ENVELOPE>";
        // When isSave is false, Tally is not contacted and the envelope is returned as the Result
        // of a success response.
        if (isSave)
        {
            return await Helper.PostDataAsync(request, xml, tallyUrl, dataApiLogId, serviceIntegratorId);
        }
        return ActionResponse.CreateSuccessResponse("Success", xml);
    }
}
