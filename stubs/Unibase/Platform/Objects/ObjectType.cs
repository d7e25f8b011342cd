namespace Unibase.Platform.Objects
{
    /// <summary>Stand-in (Unibase platform): the kinds of stage (a stage's RefStatusId) an object passes through.</summary>
    public static class ObjectType
    {
        public const int Draft = 1;
        public const int Active = 2;
        public const int Void = 6;
    }
}
