namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action runs, before or after the save.</summary>
    public enum PlatformFormActionTypeEnum
    {
        PreFormAction = 1,
        PostFormAction = 2
    }
}
