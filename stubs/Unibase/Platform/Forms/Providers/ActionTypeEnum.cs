namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the action type of a provider: before the save (1) or
    /// after it (2); a post action on an add is a post action.</summary>
    public enum ActionTypeEnum
    {
        PreFormAction = 1,
        Post = 2,
        PostAdd = 2
    }
}
