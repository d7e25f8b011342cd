/*
 * Talks to a Busy endpoint through HttpWebRequest and sends every value, including credentials and
 * XML payloads, as request headers rather than a body. PostDataToBusyAsync sends a master or
 * voucher record taken from a BusyHeaderCollection and cleans its XML first. It reads the outcome
 * from the Result and Description response headers and writes one API log entry per call, whether
 * the call succeeds, is rejected or throws. The three synchronous methods send GET requests with
 * fixed SC values and parse the XML body: one returns the body whole, one reports whether any
 * z:row came back, and one reads a code or name attribute from the first row. No state is shared
 * between calls.
 */
using Galmelio.Integrations.Busy.Providers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Unibase.Core.Loggers;
using Unibase.Core.Loggers.Enums;
using Unibase.Helpers.LogHelper;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;


namespace Galmelio.Integrations.Busy.Helpers
{
    /// <summary>
    /// Holds only static methods, so instances carry no state.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Returns a "Saved" success only when the Result response header equals "T". Any other
        /// value, including a missing header, becomes an error built from the Description header,
        /// and a thrown exception becomes a "Failed" error carrying the exception message.
        /// dataApiLogId and serviceIntegratorId only tag the log entry, as ParentId and RefId.
        /// </summary>
        public static async Task<ActionResponse> PostDataToBusyAsync(ActionRequest request, string Url, BusyHeaderCollection Headers, string dataApiLogId, long serviceIntegratorId)
        {
            HttpWebRequest WinHTTP;
            HttpWebResponse responses = null;
            // The log entry is built before the try so the finally block can write it on every
            // path.
            var apiLogReq = new ApiLog { RefId = serviceIntegratorId, ParentId = dataApiLogId };
            apiLogReq.LogSourceId = LogSource.Backend;
            var apiName = "Busy Integration";
            apiLogReq.ApiName = apiName;
            var result = new ActionResponse();
            try
            {
                // No Method is set, so the request uses HttpWebRequest's default GET verb and all
                // data travels in headers.
                WinHTTP = (HttpWebRequest)WebRequest.Create(Url);
                // Each optional header is added only when its value is non-null and non-empty, so
                // an unset field is left out rather than sent blank.
                var HeaderCollection = new WebHeaderCollection();
                if (!string.IsNullOrEmpty(Headers.SC))
                    HeaderCollection.Add("SC", Headers.SC);
                if (!string.IsNullOrEmpty(Headers.MasterType))
                    HeaderCollection.Add("MasterType", Headers.MasterType);
                if (!string.IsNullOrEmpty(Headers.UserName))
                    HeaderCollection.Add("UserName", Headers.UserName);
                if (!string.IsNullOrEmpty(Headers.Pwd))
                    HeaderCollection.Add("Pwd", Headers.Pwd);
                if (!string.IsNullOrEmpty(Headers.ModifyKey))
                    HeaderCollection.Add("ModifyKey", Headers.ModifyKey);
                if (!string.IsNullOrEmpty(Headers.MasterName))
                    HeaderCollection.Add("MasterName", Headers.MasterName.Replace("\0", ""));
                if (!string.IsNullOrEmpty(Headers.MasterCode))
                    HeaderCollection.Add("MasterCode", Headers.MasterCode);
                if (!string.IsNullOrEmpty(Headers.Vchtype))
                    HeaderCollection.Add("Vchtype", Headers.Vchtype);

                string xml = "";

                // MasterXML wins when both XML fields are set; if neither is set, xml stays empty
                // and no XML header is added.
                if (!string.IsNullOrEmpty(Headers.MasterXML))
                {
                    xml = Headers.MasterXML;
                }
                else if (!string.IsNullOrEmpty(Headers.VchXML))
                {
                    xml = Headers.VchXML;
                }

                // Escapes any ampersand that does not already begin one of the five named XML
                // entities, e.g. "A & B &amp; C" becomes "A &amp; B &amp; C".
                xml = Regex.Replace(xml, "&(?!(amp|lt|gt|quot|apos);)", "&amp;");
                // Strips every '#', which also breaks numeric character references such as
                // "&#38;".
                xml = xml.Replace("#", "");
                // This is a single pass, so runs of spaces are only halved: four spaces become
                // two.
                xml = xml.Replace("  ", " ");
                xml = Regex.Replace(xml, "\0", string.Empty);
                // Round-trips the text through an ASCII encoder whose replacement fallback is
                // empty, so every non-ASCII character is dropped, e.g. "Café" becomes "Caf".
                xml = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                                    new EncoderReplacementFallback(string.Empty),
                                    new DecoderExceptionFallback()),
                                    Encoding.UTF8.GetBytes(xml)));
                // Both checks test the original fields, so when both are set, both headers carry
                // the same cleaned MasterXML text.
                if (!string.IsNullOrEmpty(Headers.MasterXML))
                    HeaderCollection.Add("MasterXML", xml);
                if (!string.IsNullOrEmpty(Headers.VchXML))
                    HeaderCollection.Add("VchXML", xml);
                WinHTTP.Headers = HeaderCollection;

                // GetResponse throws WebException for error HTTP statuses, which sends control to
                // the catch block.
                responses = (HttpWebResponse)WinHTTP.GetResponse();
                string QryResult = responses.GetResponseHeader("Result");
                // RequestObject is set only after a response arrives, so a failure while sending
                // leaves it unset in the log.
                apiLogReq.RequestObject = xml;
                if (QryResult == "T")
                {
                    result = ActionResponse.CreateSuccessResponse("Saved");
                }
                else
                {
                    result = ActionResponse.CreateErrorResponse("", responses.GetResponseHeader("Description"));
                }

                // A result other than "T" is logged with an Exception status even though nothing
                // was thrown.
                if (result.Status == ResponseStatus.Success)
                {
                    apiLogReq.ExceptionMessage = result.Message;
                    apiLogReq.StatusCode = StatusCode.OK;

                }
                else
                {
                    apiLogReq.ExceptionMessage = result.Message;
                    apiLogReq.StatusCode = StatusCode.Exception;
                }

                return result;

            }
            catch (Exception ex)
            {
                // The log prefers the inner exception's message and stack trace, while the
                // returned response uses the outer message. Closing a WebException's response
                // releases its connection.
                string exceptionMessage = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                (ex as WebException)?.Response?.Close();

                apiLogReq.ExceptionMessage = exceptionMessage;
                apiLogReq.StackTrace = ex.InnerException == null ? ex.StackTrace : ex.InnerException.StackTrace;
                apiLogReq.InnerException = ex.InnerException == null ? "" : ex.InnerException.Message;
                apiLogReq.StatusCode = StatusCode.Exception;


                return ActionResponse.CreateErrorResponse("Failed", new List<string> { ex.Message });
            }
            finally
            {
                // Runs on every path after the return value is fixed: it closes any response and
                // logs the entry under the caller's identity and tenant.
                responses?.Close();
                var _apiLogger = new ApiLogger();
                apiLogReq.Identity = request.Identity.ToString();
                // The StatusCode set above decides whether the entry goes through LogErrorAsync or
                // LogSuccessAsync.
                if (apiLogReq.StatusCode == StatusCode.Exception)
                    await _apiLogger.LogErrorAsync(apiLogReq, request.Identity.TenantId);
                else
                    await _apiLogger.LogSuccessAsync(apiLogReq, request.Identity.TenantId);
            }
        }


        /// <summary>
        /// Sends a GET with fixed SC and VchCode headers plus credentials and returns the raw
        /// response body. LoadXml only makes the method throw XmlException when the body is not
        /// well-formed, and the parsed document is then discarded.
        /// </summary>
        public static string GetDataFromBusy(string Url, string Query, string UserName, string Password)
        {
            var WinHTTP = (HttpWebRequest)WebRequest.Create(Url);
            StreamReader reader = null;
            XmlDocument xmlDoc = new XmlDocument();
            var HeaderCollection = new WebHeaderCollection();
            HeaderCollection.Add("SC", "8");
            HeaderCollection.Add("VchCode", "15");
            HeaderCollection.Add("UserName", UserName);
            HeaderCollection.Add("Pwd", Password);
            WinHTTP.Headers = HeaderCollection;
            WinHTTP.Method = "GET";
            var responses = (HttpWebResponse)WinHTTP.GetResponse();
            reader = new StreamReader(responses.GetResponseStream());
            var xmlResult = new StringBuilder(reader.ReadToEnd());
            string xmlString = xmlResult.ToString();
            XmlDocument xDoc = new XmlDocument();


            xDoc.LoadXml(xmlString);
            return xmlString;
        }

        /// <summary>
        /// Returns true when the response to the Qry query holds at least one z:row element and
        /// false when it holds none. Network and parse failures propagate as exceptions.
        /// </summary>
        public static bool CheckDataInBusy(string Url, string Query, string UserName, string Password)
        {
            var result = false;
            var WinHTTP = (HttpWebRequest)WebRequest.Create(Url);
            StreamReader reader = null;
            XmlDocument xmlDoc = new XmlDocument();
            var HeaderCollection = new WebHeaderCollection();
            HeaderCollection.Add("SC", "1");
            HeaderCollection.Add("Qry", Query);
            HeaderCollection.Add("UserName", UserName);
            HeaderCollection.Add("Pwd", Password);
            WinHTTP.Headers = HeaderCollection;
            WinHTTP.Method = "GET";
            var responses = (HttpWebResponse)WinHTTP.GetResponse();
            reader = new StreamReader(responses.GetResponseStream());
            var xmlResult = new StringBuilder(reader.ReadToEnd());
            string xmlString = xmlResult.ToString();
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xmlString);
            // GetElementsByTagName matches the prefixed name exactly as written, so rows are found
            // only when the response uses the z prefix.
            var soapnodes = xDoc.GetElementsByTagName("z:row");
            if (soapnodes.Count > 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns one attribute of the first z:row in the query result, or an empty string when no
        /// row comes back.
        /// </summary>
        public static string CheckDataInBusyForMasters(string Url, string Query, string UserName, string Password)
        {

            try
            {
                var result = "";
                var WinHTTP = (HttpWebRequest)WebRequest.Create(Url);
                StreamReader reader = null;
                XmlDocument xmlDoc = new XmlDocument();
                var HeaderCollection = new WebHeaderCollection();
                HeaderCollection.Add("SC", "1");
                HeaderCollection.Add("Qry", Query);
                HeaderCollection.Add("UserName", UserName);
                HeaderCollection.Add("Pwd", Password);
                WinHTTP.Headers = HeaderCollection;
                WinHTTP.Method = "GET";
                var responses = (HttpWebResponse)WinHTTP.GetResponse();
                reader = new StreamReader(responses.GetResponseStream());
                var xmlResult = new StringBuilder(reader.ReadToEnd());
                string xmlString = xmlResult.ToString();
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xmlString);
                var soapnodes = xDoc.GetElementsByTagName("z:row");
                if (soapnodes.Count > 0)
                {
                    // The first row is reloaded as a document of its own so that its attributes
                    // can be read from DocumentElement.
                    xDoc = new XmlDocument();
                    xDoc.LoadXml(soapnodes[0].OuterXml);
                    XmlElement root = xDoc.DocumentElement;
                    // Case-sensitive substring tests on the query text choose the attribute. For
                    // "select name, code from master" both tests match, and name overrides code
                    // because it is checked second. GetAttribute returns an empty string when the
                    // attribute is missing.
                    if (Query.Contains("code"))
                        result = root.GetAttribute("code");
                    if (Query.Contains("name"))
                        result = root.GetAttribute("name");
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
