using System.Collections.Generic;
using UniMail.Security;

namespace UniMail.Providers
{
    /// <summary>Stand-in (UniMail library): reads a mail account's server.</summary>
    public interface IMailProvider
    {
        /// <summary>The account's mailboxes (folders), by full name.</summary>
        List<string> ListOfMailBoxes(User user);
    }
}
