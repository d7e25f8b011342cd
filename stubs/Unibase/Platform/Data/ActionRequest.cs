namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of an action (a save, a command).</summary>
    public class ActionRequest : BaseRequest
    {
        public static ActionRequest FromRequest(BaseRequest request) =>
            new ActionRequest { Identity = request.Identity, Session = request.Session };
    }
}
