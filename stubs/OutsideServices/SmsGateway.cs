using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: an SMS gateway reached by a GET on the URL a provider setting gives
    /// (/sms?to={{mobileno}}&amp;text={{message}}): it keeps the message under a new message id and answers
    /// the delivery report "MsgID:{id}"; GET /sms/{id} answers the message kept (number, text), or 404 when there is none.</summary>
    public static class SmsGateway
    {
        public static string Send(string to, string text)
        {
            if (string.IsNullOrEmpty(to))
                return "ERROR: no number";
            var id = Store.Next("sms").ToString();
            Store.Keep("sms", id, new JObject { ["msgid"] = id, ["to"] = to, ["text"] = text });
            return "MsgID:" + id;
        }

        public static JObject Read(string id)
        {
            return Store.Find("sms", id);
        }
    }
}
