namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action runs.</summary>
    public enum ActionTypes
    {
        Pre = 1,
        PreAction = Pre,
        Post = 2
    }
}
