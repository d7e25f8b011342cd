namespace Galmelio.Support.Enums
{
    /// <summary>
    /// The contact type a support user's contact is saved with: an individual customer (0, as the
    /// follower providers read it) or an organization.
    /// </summary>
    public enum SendOrganizationType
    {
        Customer = 0,
        Organization = 1
    }
}
