/*
 * Keeps one mail account's server id, login and SSL preference, and turns them into a configured
 * SmtpClient. Each builder resolves IMailManager and loads the server row for MailServerId. It
 * picks a port from the row's SSL flag, lets a "host:port" server name override that port, and
 * then applies the SSL, default-credential and username/password settings. The outgoing builder
 * reads the Out* server fields and the incoming builder reads the In* fields; otherwise the steps
 * match.
 */
using Unibase.Platform.Communications.Enums;
using Galmelio.Communication.Entities;
using Galmelio.Communication.Infos;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Unibase.Platform.Data;
using System.Net.Mail;
using System.Net;
using System.Net.Http;
using Galmelio.Communication.Managers;
using Unibase.Dependency;
using System.Threading.Tasks;
using System.Configuration;
using Unibase.Configurations;

namespace Galmelio.Communication.Requests
{
    [Serializable]
    public class MailAccount : BaseRequest, IRequest
    {
        public long MailAccountId { get; set; }
        public long MailServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsDefault { get; set; }
        public bool RequiredSSL { get; set; }
        public long SeriesId { get; set; }

        public ActionResponse Validate(ActionRequest request)
        {
            throw new NotImplementedException();
        }

        public async Task<SmtpClient> GetOutGoingCredentialsAsync(SelectRequest request)
        {

            // Resolved from the dependency container on every call, so IMailManager must be
            // registered before either builder runs.
            IMailManager manager = DependencyConfig.Resolve<IMailManager>();
            
            // The awaited response wraps the server row in Result. A null Result would throw on
            // the first field read below.
            var mailserverinfo = await manager.GetMailServerAsync(request,MailServerId);
            string host = "";
            int port = 0;
            if (!mailserverinfo.Result.RequiresSsl)
                port = mailserverinfo.Result.OutPortNo;
            else
                port = mailserverinfo.Result.OutSslPortNo;
            // For example, "mailhost:587" gives host "mailhost" and port 587, replacing the port
            // chosen above. An empty or non-numeric part after the colon makes int.Parse throw
            // FormatException.
            if (mailserverinfo.Result.OutServerName.Contains(":"))
            {
                var hostDetails = mailserverinfo.Result.OutServerName.Split(':');
                host = hostDetails[0];
                port =int.Parse( hostDetails[1]);
            }
            else
                host = mailserverinfo.Result.OutServerName;
            SmtpClient smtp = new SmtpClient(host);
            // A port of 0 leaves SmtpClient's own default port (25) in place.
            if (port != 0)
                smtp.Port = port;
           
            
                smtp.UseDefaultCredentials = mailserverinfo.Result.IsDefaultCredentials;
            
            // EnableSsl comes from the server row, the same flag that picked the port.
            smtp.EnableSsl = mailserverinfo.Result.RequiresSsl;
            // Assigned after UseDefaultCredentials, whose setter rewrites Credentials, so this
            // username and password are what the client ends up with.
            smtp.Credentials = new NetworkCredential(Username, Password);
            return smtp;
        }
        /// <summary>
        /// Builds a client from the incoming server settings. As in the outgoing path, the SSL
        /// flag alone decides the port.
        /// </summary>
        public async Task<SmtpClient> GetIncomingCredentialsAsync(SelectRequest request)
        {

            IMailManager manager = DependencyConfig.Resolve<IMailManager>();
            var mailserverinfo =await manager.GetMailServerAsync(request,MailServerId);
            string host = "";
            int port = 0;
            // The test runs in the opposite order from the outgoing builder but has the same
            // effect: with SSL it takes InSslPortNo, otherwise InPortNo.
            if (mailserverinfo.Result.RequiresSsl)
                port = mailserverinfo.Result.InSslPortNo;
            else
                port = mailserverinfo.Result.InPortNo;
            // A "host:port" InServerName overrides the port picked above, the same way the
            // outgoing builder does.
            if (mailserverinfo.Result.InServerName.Contains(":"))
            {
                var hostDetails = mailserverinfo.Result.InServerName.Split(':');
                host = hostDetails[0];
                port = int.Parse(hostDetails[1]);
            }
            else
                host = mailserverinfo.Result.InServerName;
            SmtpClient smtp = new SmtpClient(host);
            if (port != 0)
                smtp.Port = port;
            
                smtp.UseDefaultCredentials = mailserverinfo.Result.IsDefaultCredentials;
            
            smtp.EnableSsl = mailserverinfo.Result.RequiresSsl;
            smtp.Credentials = new NetworkCredential(Username, Password);
            return smtp;
        }
    }
}
