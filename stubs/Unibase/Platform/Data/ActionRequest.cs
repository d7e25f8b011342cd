namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of an action (a save, a command).</summary>
    public class ActionRequest : BaseRequest
    {
        /// <summary>Set by a caller that has already checked the user's rights for what follows.</summary>
        public bool DisablePermissionCheck { get; set; }
        /// <summary>The database session (and its open transaction) the action runs in.</summary>
        public Unibase.Data.DbSession Transaction => Session;
        public static ActionRequest FromRequest(BaseRequest request) =>
            new ActionRequest { Identity = request.Identity, Session = request.Session };
    }
}
