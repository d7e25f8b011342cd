using System;
using System.Collections.Generic;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using UniMail.Security;

namespace UniMail.Providers
{
    /// <summary>Stand-in (UniMail library): the IMAP mail provider. It signs in to the IMAP server the
    /// setting GALMELIO_IMAP names ("host" or "host:port", default 127.0.0.1:10143, the server that
    /// stubs/servers.sh starts; TLS when the server offers it) and lists the account's folders.</summary>
    public class ImapMailProvider : IMailProvider
    {
        public static string Server => Environment.GetEnvironmentVariable("GALMELIO_IMAP") ?? "127.0.0.1:10143";

        public List<string> ListOfMailBoxes(User user)
        {
            var parts = Server.Split(':');
            int port = parts.Length > 1 ? int.Parse(parts[1]) : 143;
            using var client = new ImapClient();
            client.Connect(parts[0], port, SecureSocketOptions.Auto);
            client.Authenticate(user.UserName, user.Password);
            var boxes = new List<string>();
            foreach (var ns in client.PersonalNamespaces)
                foreach (var folder in client.GetFolders(ns))
                    boxes.Add(folder.FullName);
            client.Disconnect(true);
            return boxes;
        }
    }
}
