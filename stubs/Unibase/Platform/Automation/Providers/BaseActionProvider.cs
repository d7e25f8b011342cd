using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Automation.Infos;
using Unibase.Platform.Communications.Requests;
using Unibase.Platform.Data;
using Task = System.Threading.Tasks.Task;

namespace Unibase.Platform.Automation.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the action providers: the default tokens of a rule
    /// firing, and the rule's listeners turned into recipients (users from unibasecmn_users, contacts
    /// from galmeliocrm_contactemails, plain addresses, and the rows of an external report).</summary>
    public class BaseActionProvider
    {
        /// <summary>Tokens every action's text can name besides the record's columns.</summary>
        public Dictionary<string, string> GetDefaultTokens(SelectRequest request, long tenantId, string oldValue, string newValue)
        {
            var now = DateTime.UtcNow;
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "oldvalue", oldValue ?? string.Empty },
                { "newvalue", newValue ?? string.Empty },
                { "tenantid", tenantId.ToString() },
                { "userid", (request.Identity?.UserId ?? 0).ToString() },
                { "today", now.ToString("yyyy-MM-dd") },
                { "now", now.ToString("yyyy-MM-dd HH:mm") }
            };
        }

        public List<Recipient> GetReceipients(SelectRequest request, RuleAction ruleAction, DataRow tokens, List<Listener> listeners) =>
            GetReceipientsAsync(request, ruleAction, tokens, listeners, null).GetAwaiter().GetResult();

        public Task<List<Recipient>> GetReceipientsAsync(SelectRequest request, RuleAction ruleAction, DataRow tokens, List<Listener> listeners, DataTable externalTokens) =>
            GetReceipientsAsync(request, tokens, listeners, externalTokens);

        /// <summary>Resolves each listener (see Listener's types), then adds one recipient a row of the
        /// external report (its userid and/or emailaddress columns); a listener that resolves to no
        /// address or user is skipped, and a user or address already in the list is not added twice.</summary>
        public async Task<List<Recipient>> GetReceipientsAsync(SelectRequest request, DataRow tokens, List<Listener> listeners, DataTable externalTokens)
        {
            var recipients = new List<Recipient>();
            string refGuid = tokens != null && tokens.Table.Columns.Contains("versionguid") ? tokens["versionguid"].ToString() : null;
            foreach (var listener in listeners ?? new List<Listener>())
            {
                if (string.IsNullOrEmpty(listener.Value)) continue;
                switch (listener.ListenerTypeId)
                {
                    case 1:
                        await AddUserAsync(request, recipients, ToLong(listener.Value), refGuid);
                        break;
                    case 2:
                        if (tokens != null && tokens.Table.Columns.Contains(listener.Value))
                            await AddUserAsync(request, recipients, ToLong(tokens[listener.Value]), refGuid);
                        break;
                    case 3:
                        if (tokens != null && tokens.Table.Columns.Contains(listener.Value))
                            await AddContactAsync(request, recipients, ToLong(tokens[listener.Value]), refGuid);
                        break;
                    case 4:
                        Add(recipients, 0, listener.Value, refGuid, null);
                        break;
                }
            }
            if (externalTokens != null)
            {
                foreach (DataRow row in externalTokens.Rows)
                {
                    long userId = externalTokens.Columns.Contains("userid") ? ToLong(row["userid"]) : 0;
                    string mail = externalTokens.Columns.Contains("emailaddress") && row["emailaddress"] != DBNull.Value ? row["emailaddress"].ToString() : null;
                    string guid = externalTokens.Columns.Contains("refguid") && row["refguid"] != DBNull.Value ? row["refguid"].ToString() : refGuid;
                    string details = externalTokens.Columns.Contains("addldetails") && row["addldetails"] != DBNull.Value ? row["addldetails"].ToString() : null;
                    if (string.IsNullOrEmpty(mail) && userId != 0)
                        await AddUserAsync(request, recipients, userId, guid);
                    else
                        Add(recipients, userId, mail, guid, details);
                }
            }
            return recipients;
        }

        private static async Task AddUserAsync(SelectRequest request, List<Recipient> recipients, long userId, string refGuid)
        {
            if (userId == 0) return;
            var dt = await Db.TableAsync(request.Connection, "SELECT emailaddress FROM unibasecmn_users WHERE userid = @userid",
                new List<Parameter> { new Parameter("@userid", userId) });
            if (dt.Rows.Count == 0) return;
            Add(recipients, userId, dt.Rows[0]["emailaddress"] == DBNull.Value ? null : dt.Rows[0]["emailaddress"].ToString(), refGuid, null);
        }

        private static async Task AddContactAsync(SelectRequest request, List<Recipient> recipients, long contactId, string refGuid)
        {
            if (contactId == 0) return;
            var mail = await Db.ScalarAsync(request.Connection,
                "SELECT emailaddress FROM galmeliocrm_contactemails WHERE contactid = @contactid AND coalesce(statusid, 1) = 1 ORDER BY contactemailid LIMIT 1",
                new List<Parameter> { new Parameter("@contactid", contactId) });
            if (mail != null && mail != DBNull.Value) Add(recipients, 0, mail.ToString(), refGuid, null);
        }

        private static void Add(List<Recipient> recipients, long userId, string mail, string refGuid, string details)
        {
            if (userId == 0 && string.IsNullOrEmpty(mail)) return;
            foreach (var r in recipients)
                if ((userId != 0 && r.ToUserId == userId) || (userId == 0 && string.Equals(r.ToUserMailAddress, mail, StringComparison.OrdinalIgnoreCase))) return;
            recipients.Add(new Recipient { ToUserId = userId, ToUserMailAddress = mail, RefGuid = refGuid, AddlDetails = details });
        }

        private static long ToLong(object value) =>
            value == null || value == DBNull.Value || !long.TryParse(value.ToString(), out var id) ? 0 : id;
    }
}
