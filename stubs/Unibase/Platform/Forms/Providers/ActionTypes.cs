namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action or a field change provider runs.</summary>
    public enum ActionTypes
    {
        Pre = 1,
        PreAction = Pre,
        Post = 2,
        Changing = 3,
        Changed = 4
    }
}
