/*
 * Declares SMS operations: sending or saving a message addressed to a user id, finding sender
 * identities by id, by name or as the default, and counting messages for an executed action.
 */
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Requests = Galmelio.Communication.Requests;
using Infos = Galmelio.Communication.Infos;
namespace Galmelio.Communication.Managers
{
    public interface ISmsManager : IManager
    {
        /// <summary>
        /// Sending also names the SMS setting to use by its id, which saving does not take.
        /// </summary>
        Task<ActionResponse<Infos.Sms>> SendSmsAsync(ActionRequest request, long SmsSettingId, long ToUserId, Requests.Sms SmsReq);
        Task<SelectResponse<Infos.SmsSender>> GetDefaultSmsSenderAsync(SelectRequest request);
        Task<SelectResponse<Infos.SmsSender>> GetSmsSenderAsync(SelectRequest request, long smssenderid);
        Task<SelectResponse<Infos.SmsSender>> GetSmsSenderBySenderNameAsync(SelectRequest request, string sendername);
        Task<long> GetSmsCountAsync(SelectRequest request, string ExecutedActionId);
        Task<ActionResponse<Infos.Sms>> SaveSmsAsync(ActionRequest request, Requests.Sms obj, long ToUserId);
    }
}
