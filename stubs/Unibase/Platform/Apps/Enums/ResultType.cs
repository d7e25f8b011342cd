namespace Unibase.Platform.Apps.Enums
{
    /// <summary>Stand-in (Unibase platform): the result kind of a stage, as its refstatusid holds it (1: the document is saved, the flow's first kind).</summary>
    public enum ResultType
    {
        Saved = 1
    }
}
