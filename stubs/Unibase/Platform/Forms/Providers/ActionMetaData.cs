namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kinds of action provider.</summary>
    public static class ActionMetaData
    {
        public enum ProviderType { FormAction = 1, RequestObjectFormAction = 2 }
    }
}
