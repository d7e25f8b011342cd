/*
 * Finds mail accounts and servers with filters set on a select request made from the caller's
 * request, counts stored mails, and sends one mail at a time. SendMailAsync picks the account to
 * send from by falling back in steps. It then gathers and de-duplicates the recipients and fills a
 * mail entity before trying the SMTP send. Whether the send succeeds or throws, the entity is
 * saved with its outcome. The response is a success only when the mail went out and the record was
 * saved.
 */
using Galmelio.Communication.Entities;
using Galmelio.Communication.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Communication.Managers
{
    /// <summary>
    /// The mail accounts and servers, and the sending and counting of mails.
    /// </summary>
    internal class MailManager : BaseManager, IMailManager
    {
        /// <summary>
        /// The signed-in user's default account.
        /// </summary>
        public async Task<SelectResponse<Infos.MailAccount>> GetDefaultMailAccountAsync(SelectRequest request)
        {
            // The filter is set on the request built here, not on the one the caller passed in.
            var srequest = SelectRequest.FromRequest(request);
            // With no signed-in identity the user id becomes 0, which is the same condition
            // GetGlobalMailAccountAsync uses, so an anonymous call finds the tenant's account.
            srequest.Filter(Exp.Eq(Infos.MailAccount.Property.IsDefault.ToString(), true) & Exp.Eq(Infos.MailAccount.Property.UserId.ToString(), request.Identity?.UserId ?? 0));
            return await GetSingleAsync<Infos.MailAccount>(srequest);
        }

        /// <summary>
        /// The tenant's default account that belongs to no user.
        /// </summary>
        public async Task<SelectResponse<Infos.MailAccount>> GetGlobalMailAccountAsync(SelectRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            // A UserId of 0 is what marks an account that belongs to no user.
            srequest.Filter(Exp.Eq(Infos.MailAccount.Property.IsDefault.ToString(), true) & Exp.Eq(Infos.MailAccount.Property.UserId.ToString(), 0));
            return await GetSingleAsync<Infos.MailAccount>(srequest);
        }

        public async Task<SelectResponse<Infos.MailServer>> GetMailServerAsync(SelectRequest request, long MailServerId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Infos.MailServer.Property.MailServerId.ToString(), MailServerId));
            return await GetSingleAsync<Infos.MailServer>(srequest);
        }

        public async Task<SelectResponse<Infos.MailAccount>> GetMailAccountAsync(SelectRequest request, long mailAccountId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Infos.MailAccount.Property.MailAccountId.ToString(), mailAccountId));
            return await GetSingleAsync<Infos.MailAccount>(srequest);
        }

        public async Task<SelectResponse<Infos.MailAccount>> GetMailAccountByFromMailIdAsync(SelectRequest request, string FromMailId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // The sender address is matched against UserName, the same field SendMailAsync puts in
            // the From header.
            srequest.Filter(Exp.Eq(Infos.MailAccount.Property.UserName.ToString(), FromMailId));
            return await GetSingleAsync<Infos.MailAccount>(srequest);
        }

        public async Task<SelectResponse<Infos.MailAccount>> GetUserMailAccountsAsync(SelectRequest request, long UserId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Infos.MailAccount.Property.UserId.ToString(), UserId));
            return await GetSingleAsync<Infos.MailAccount>(srequest);
        }

        /// <summary>
        /// How many mails an executed automation step made.
        /// </summary>
        public async Task<long> GetMailCountAsync(SelectRequest request, string ExecutedActionId)
        {
            var entity = new MailEntity();
            // The rows are counted in the database by ExecutedActionId without being loaded; the
            // new entity is only used for its table name.
            return await _nsdbContext.CountAsync(GetConnectionAsync(request), entity.__TableName, Exp.Eq(Infos.Mail.Property.ExecutedActionId.ToString(), ExecutedActionId));
        }

        /// <summary>
        /// Sends the mail through the SMTP server of its account (the given one, else the user's
        /// default, else the tenant's) and stores it as sent, or as failed with the reason in
        /// DeliveryReport.
        /// </summary>
        public async Task<ActionResponse<Infos.Mail>> SendMailAsync(ActionRequest request, Requests.Mail mailReq)
        {
            var srequest = SelectRequest.FromRequest(request);
            // A positive MailAccountId picks that account; 0 or a negative id goes to the
            // signed-in user's default account.
            var account = mailReq.MailAccountId > 0 ? await GetMailAccountAsync(srequest, mailReq.MailAccountId) : await GetDefaultMailAccountAsync(srequest);
            // The tenant's account is also used when a given MailAccountId matched no account.
            if (account.Result == null) account = await GetGlobalMailAccountAsync(srequest);
            // With no account at all, nothing is sent or stored.
            if (account.Result == null) return ActionResponse<Infos.Mail>.CreateErrorResponse("1", "No mail account to send from");
            var to = Split(mailReq.ToEmails).Concat((mailReq.Recipients ?? new List<Requests.Recipient>()).Select(r => r.ToUserMailAddress).Where(a => !string.IsNullOrEmpty(a))).Distinct().ToArray();
            // CC and BCC addresses alone do not count as recipients, and no record is stored in
            // this case.
            if (to.Length == 0) return ActionResponse<Infos.Mail>.CreateErrorResponse("1", "The mail has no recipient");

            // A MailId the caller supplies is reused as the new row's id; otherwise a new GUID is
            // used. The send date is local time.
            var entity = new MailEntity
            {
                __IsNewEntity = true,
                __Id = string.IsNullOrEmpty(mailReq.MailId) ? Guid.NewGuid().ToString() : mailReq.MailId,
                MailSubject = mailReq.Subject,
                MailBody = mailReq.MailBody,
                MailHtmlBody = mailReq.MailHtmlBody,
                FromEmailAddress = account.Result.UserName,
                ToEmailAddress = string.Join(",", to),
                CCEmailAddresses = mailReq.CCEmails,
                BCCEmailAddresses = mailReq.BCCEmails,
                FromUserId = request.Identity?.UserId ?? mailReq.FromUserId,
                ToUserId = mailReq.ToUserId,
                RefGuid = mailReq.RefGuid,
                RefId = mailReq.RefId,
                RuleId = mailReq.RuleId,
                RuleActionId = mailReq.RuleActionId,
                ExecutedActionId = mailReq.ExecutedActionId,
                IsSystemGenerated = mailReq.IsSystemGenerated,
                TemplateId = mailReq.TemplateId,
                SeriesId = mailReq.SeriesId,
                EmailSendDate = DateTime.Now
            };
            // MailId mirrors __Id, so the returned info carries the same id as the stored row.
            entity.MailId = entity.__Id;
            try
            {
                var server = new Requests.MailAccount { MailServerId = account.Result.MailServerId, Username = account.Result.UserName, Password = account.Result.Password };
                // The SMTP client comes from the account's server id and credentials, and is
                // disposed once this block ends.
                using var smtp = await server.GetOutGoingCredentialsAsync(srequest);
                using var message = new MailMessage { From = new MailAddress(account.Result.UserName), Subject = mailReq.Subject ?? "" };
                // The HTML body wins over the plain body, and IsBodyHtml is set to match the body
                // that was chosen.
                message.Body = !string.IsNullOrEmpty(mailReq.MailHtmlBody) ? mailReq.MailHtmlBody : mailReq.MailBody ?? "";
                message.IsBodyHtml = !string.IsNullOrEmpty(mailReq.MailHtmlBody);
                // An address that MailAddress cannot parse throws here, and the mail is then
                // recorded as failed.
                foreach (var address in to) message.To.Add(address);
                foreach (var address in Split(mailReq.CCEmails)) message.CC.Add(address);
                foreach (var address in Split(mailReq.BCCEmails)) message.Bcc.Add(address);
                await smtp.SendMailAsync(message);
                entity.MailStatusId = MailStatus.Sent;
                entity.MailStatus = MailStatus.Sent.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from building the client or the message, or from the send itself,
                // ends up here, and its message is kept as the delivery report.
                entity.MailStatusId = MailStatus.Failed;
                entity.MailStatus = MailStatus.Failed.ToString();
                entity.DeliveryReport = ex.Message;
            }
            // The mail is saved both when it was sent and when it failed. If the save fails, its
            // error is returned and the send outcome is not reported, even when the mail already
            // went out.
            var saved = await _nsRepository.SaveAsync(request, entity);
            if (saved.Status == ResponseStatus.Error) return ActionResponse<Infos.Mail>.CreateErrorResponse(saved.Code, saved.Message);
            var info = new Infos.Mail { MailId = entity.MailId, MailSubject = entity.MailSubject, MailBody = entity.MailBody, MailStatus = entity.MailStatus, DeliveryReport = entity.DeliveryReport, ExecutedActionId = entity.ExecutedActionId };
            // A failed send still returns the stored info with its report, but with an error
            // status and code "1".
            return entity.MailStatusId == MailStatus.Sent
                ? ActionResponse<Infos.Mail>.CreateSuccessResponse("Mail sent successfully", info)
                : new ActionResponse<Infos.Mail> { Status = ResponseStatus.Error, Code = "1", Message = entity.DeliveryReport, Result = info };
        }

        private static string[] Split(string addresses) =>
            (addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
    }
}
