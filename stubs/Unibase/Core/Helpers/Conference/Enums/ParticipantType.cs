namespace Unibase.Core.Helpers.Conference.Enums
{
    /// <summary>Stand-in (Unibase platform): the part a participant takes in a conference.</summary>
    public enum ParticipantType
    {
        Participant,
        Host
    }
}
