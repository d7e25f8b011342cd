/*
 * Actions for a voucher, numbered from 1, so the default value 0 matches no member.
 */
namespace  Galmelio.Integrations.Tally.Enums
{
    public enum Action
    {
        Create=1,
        Alter,
        Delete,
        Cancel

    }
}
