/*
 * Ticket lifecycle states numbered from one, so the default value zero matches no member.
 */
namespace Galmelio.Support.Enums
{
    public enum TicketStatus
    {
        UnAssigned = 1,
        Open = 2,
        InProcess = 3,
        Waiting = 4,
        Resolved = 5,
        Closed = 6
    }
}
