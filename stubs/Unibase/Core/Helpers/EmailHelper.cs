using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): sends one mail through the given SMTP client; the
    /// addresses are comma or semicolon separated lists.</summary>
    public static class EmailHelper
    {
        public static async Task<ActionResponse> SendAsync(SmtpClient smtp, string to, string subject, string body, IEnumerable<Attachment> attachments,
            string from, string cc = null, string bcc = null, string replyTo = null, bool isBodyHtml = true, MailPriority priority = MailPriority.Normal, IDictionary<string, string> headers = null)
        {
            try
            {
                using var message = new MailMessage { From = new MailAddress(from), Subject = subject ?? "", Body = body ?? "", IsBodyHtml = isBodyHtml, Priority = priority };
                foreach (var a in Split(to)) message.To.Add(a);
                foreach (var a in Split(cc)) message.CC.Add(a);
                foreach (var a in Split(bcc)) message.Bcc.Add(a);
                foreach (var a in Split(replyTo)) message.ReplyToList.Add(a);
                foreach (var a in attachments ?? Array.Empty<Attachment>()) message.Attachments.Add(a);
                foreach (var h in headers ?? new Dictionary<string, string>()) message.Headers.Add(h.Key, h.Value);
                await smtp.SendMailAsync(message);
                return ActionResponse.CreateSuccessResponse("Mail sent");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        private static string[] Split(string addresses) =>
            (addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
