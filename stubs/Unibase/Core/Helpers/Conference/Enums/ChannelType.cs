namespace Unibase.Core.Helpers.Conference.Enums
{
    /// <summary>Stand-in (Unibase platform): the media of a conference.</summary>
    public enum ChannelType
    {
        AudioVideo
    }
}
