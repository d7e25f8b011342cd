namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the platform's fixed values; Status is a row's statusid.</summary>
    public static class Definitions
    {
        public static class Status
        {
            public const int Active = 1;
            public const int InActive = 2;
        }
    }
}
