/*
 * Employee statuses numbered 1 to 6; default 0 matches no member.
 */
namespace Galmelio.CRM.Contacts.Enums
{
    public enum EmployeeStatus
    {
        PreSelection = 1,
        Qualify = 2,
        OnBoard = 3,
        Probation = 4,
        Relieved = 5,
        Termination = 6
    }
}
