namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action runs.</summary>
    public enum ActionTypes
    {
        Pre = 1,
        PreAction = Pre,
        Post = 2,
        PostActionHandler = 2, Action = 3, Changed = 4, Custom = 5, DataControlButton = 6, Service = 7
    }
}
