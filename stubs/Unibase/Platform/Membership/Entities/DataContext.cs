using Unibase.Platform.Data;

namespace Unibase.Platform.Membership.Entities
{
    /// <summary>Stand-in (Unibase platform): the older form's context of the request being served.</summary>
    public static class DataContext
    {
        /// <summary>The signed-in user (null outside a request).</summary>
        public static CurrentUser CurrentUser => AppIdentity.Current == null ? null : new CurrentUser(AppIdentity.Current);
    }

    /// <summary>Stand-in (Unibase platform): the signed-in user as the older form names it.</summary>
    public class CurrentUser
    {
        public CurrentUser(AppIdentity identity)
        {
            UserId = identity.UserId;
            Identifier = identity.UnibaseId ?? identity.UserId.ToString();
        }

        public long UserId { get; }
        /// <summary>The user's unibase id (the user id when it has none).</summary>
        public string Identifier { get; }
    }
}
