/*
 * Lifecycle states for an event, numbered 1 through 5.
 */
namespace Galmelio.Communication.Enums
{
    public enum EventStatus
    {
        
        Created=1,
        
        Active=2,
        
        Completed=3,

        Onhold=4,

        Aborted =5
    }
}
