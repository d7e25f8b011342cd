using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Integrations.Tally.Helpers
{
    class Helper
    {
        /// <summary>
        /// Posts a request XML to the accounting endpoint and returns the response body, with
        /// characters removed that XML does not allow. The work is done synchronously and handed back
        /// as a completed task, which the callers await; network errors propagate to the caller.
        /// </summary>
        public static Task<object> GetDataAsync(string requestXml, string tallyUrl)
        {
            WebRequest httpWReq = null;
            Stream stream = null;
            WebResponse responseCase = null;
            string readresponse = null;
            StreamReader sr = null;

            httpWReq = WebRequest.Create(tallyUrl);
            ((HttpWebRequest)(httpWReq)).UserAgent = "Get Data from tally";
            httpWReq.Method = "POST";
            string strData = requestXml;

            // The length is taken from the UTF-8 byte count, not the string length. A non-ASCII
            // character adds extra bytes, and ContentLength must match what is written.
            byte[] postDatabytes = UTF8Encoding.UTF8.GetBytes(strData);

            httpWReq.ContentType = "application/x-www-form-urlencoded";
            httpWReq.ContentLength = postDatabytes.Length;
            stream = httpWReq.GetRequestStream();
            stream.Write(postDatabytes, 0, postDatabytes.Length);
            stream.Close();
            responseCase = httpWReq.GetResponse();
            string ss = ((HttpWebResponse)responseCase).StatusDescription.ToString();
            stream = responseCase.GetResponseStream();
            sr = new StreamReader(stream);
            readresponse = sr.ReadToEnd();
            //read come back
            sr.Close();
            stream.Close();
            responseCase.Close();

            postDatabytes = null;
            responseCase = null;
            ss = null;
            stream = null;

            // The response is cleaned before it is returned so that callers can parse it as XML
            // even if the source emits control characters.
            var NewResponse = CleanInvalidXmlCharsAsync(readresponse);
            return Task.FromResult<object>(NewResponse);
        }

        /// <summary>
        /// Clean invalid xml chars code
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string CleanInvalidXmlCharsAsync(string text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";
            return Regex.Replace(text, re, "");
        }

        /// <summary>
        /// Sends XML to the accounting endpoint and always records an API log entry against
        /// ServiceIntegratorId, whether the call succeeds or throws.
        /// </summary>
        public static async Task<ActionResponse> PostDataAsync(ActionRequest request, String xml, String tallyUrl, String DataApiLogId, long ServiceIntegratorId)
        {
            DataApiLog dataApiLogReq = new DataApiLog
            {
                RefId = ServiceIntegratorId,
                DataApiLogId = DataApiLogId
            };
            ActionResponse result = new ActionResponse();
            try
            {
                /***Removed invalid XML characters****/
                xml = Regex.Replace(xml, "&(?!(amp|lt|gt|quot|apos);)", "&amp;");
                // Order matters: "&" is escaped before this step, and removing "#" then affects
                // any "&#" character references in the input.
                xml = xml.Replace("#", "");
                // This is a single pass, so four spaces become two, not one.
                xml = xml.Replace("  ", " ");
                xml = xml.Replace("> ", ">");
                // Non-ASCII characters are first written as numeric character references, so the
                // ASCII conversion below keeps them; only unpaired surrogates are dropped.
                xml = Regex.Replace(xml, @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[^\x00-\x7F\uD800-\uDFFF]", m => "&#" + char.ConvertToUtf32(m.Value, 0) + ";");
                xml = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                        new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(xml)));
                String lTallyLocalHost = tallyUrl;
                String lResponseStr = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(lTallyLocalHost);
                httpWebRequest.Method = "POST";
                // After the ASCII conversion, each character is one byte, so xml.Length equals the
                // byte count written by the StreamWriter.
                httpWebRequest.ContentLength = xml.Length;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter lStreamWriter = new StreamWriter(httpWebRequest.GetRequestStream());
                lStreamWriter.Write(xml);
                lStreamWriter.Close();
                WebResponse lhttpResponse = httpWebRequest.GetResponse();
                StreamReader lStreamReader = new StreamReader(lhttpResponse.GetResponseStream());
                lResponseStr = lStreamReader.ReadToEnd();
                lStreamReader.Close();
                // Tally answers the import with its counts: one it reports errors for has failed, with
                // its line error as the message; the answer is the result either way.
                TallyResult tallyResult = TallyResult.ToObject(lResponseStr);
                result = tallyResult.Errors > 0 ? ActionResponse.CreateErrorResponse("Failed", tallyResult.ErrorMessage, lResponseStr) : ActionResponse.CreateSuccessResponse(tallyResult.ErrorMessage, lResponseStr);
                // The log status is derived from result, which is the value this method returns.
                if (result.Status == ResponseStatus.OK)
                {
                    dataApiLogReq.ExceptionMessage = result.Message;
                    dataApiLogReq.StatusCode = (int)DataApiLogState.Created;
                }
                else
                {
                    dataApiLogReq.ExceptionMessage = result.Message;
                    dataApiLogReq.StatusCode = (int)DataApiLogState.Failed;
                }
                return result;
            }
            catch (Exception ex)
            {
                // The inner exception is preferred because it usually carries the underlying
                // network or protocol cause.
                String exceptionMessage = (ex.InnerException == null) ? ex.Message : ex.InnerException.Message;
                dataApiLogReq.ExceptionMessage = exceptionMessage;
                dataApiLogReq.StackTrace = (ex.InnerException == null) ? ex.StackTrace : ex.InnerException.StackTrace;
                dataApiLogReq.InnerException = (ex.InnerException == null) ? "" : ex.InnerException.Message;
                dataApiLogReq.StatusCode = (int)DataApiLogState.Failed;
                return ActionResponse.CreateErrorResponse("Failed", new List<string> { ex.Message });
            }
            finally
            {
                // Runs on both the success path and the exception path, so every call produces
                // exactly one log entry. If saving the log throws, that exception replaces the
                // return value or the original error.
                IDataApiManager _dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
                var dataApiLogResult = await _dataApiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            }
        }
    }
}
