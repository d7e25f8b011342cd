namespace Galmelio.CRM.Accounts
{
    /// <summary>Which accounts (organizations) a read takes: the one of the id.</summary>
    public class AccountsFilter
    {
        public long Id { get; set; }
    }
}
