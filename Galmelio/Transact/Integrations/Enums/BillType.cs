/*
 * Bill reference kinds numbered 1 to 4, with no member at value zero.
 */
namespace Galmelio.Transact.Integrations.Enums
{
    public enum BillType
    {
        Advance = 1,
        AgstRef = 2,
        NewRef = 3,
        OnAccount = 4
    }
}
