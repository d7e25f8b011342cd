namespace Unibase.Core.Helpers.Conference.Enums
{
    /// <summary>Stand-in (Unibase platform): whether a conference is open to anyone with its link.</summary>
    public enum ConferenceType
    {
        Conference,
        PublicConference
    }
}
