/*
 * Declares mail operations: sending a mail built from a Requests.Mail, looking up mail servers,
 * and finding mail accounts. Accounts can be found as the default or global account, by id, by
 * sender address or by user.
 */
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Requests = Galmelio.Communication.Requests;
using Infos = Galmelio.Communication.Infos;
using Task = System.Threading.Tasks.Task;

namespace Galmelio.Communication.Managers
{
    public interface IMailManager : IManager
    {
        Task<SelectResponse<Infos.MailAccount>> GetDefaultMailAccountAsync(SelectRequest request);
        /// <summary>
        /// The sent mail comes back as an Infos.Mail inside the action response.
        /// </summary>
        Task<ActionResponse<Infos.Mail>> SendMailAsync(ActionRequest request, Requests.Mail mailReq);
        Task<SelectResponse<Infos.MailServer>> GetMailServerAsync(SelectRequest request, long MailServerId);
        Task<SelectResponse<Infos.MailAccount>> GetMailAccountAsync(SelectRequest request, long mailAccountId);
        Task<SelectResponse<Infos.MailAccount>> GetMailAccountByFromMailIdAsync(SelectRequest request,string FromMailId);
        Task<SelectResponse<Infos.MailAccount>> GetUserMailAccountsAsync(SelectRequest request,long UserId);
        /// <summary>
        /// Returns a bare count instead of a response wrapper, keyed by an executed action's id
        /// passed as a string.
        /// </summary>
        Task<long> GetMailCountAsync(SelectRequest request, string ExecutedActionId);
        Task<SelectResponse<Infos.MailAccount>> GetGlobalMailAccountAsync(SelectRequest request);
    }
}
