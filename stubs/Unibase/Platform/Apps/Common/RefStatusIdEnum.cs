namespace Unibase.Platform.Apps.Common
{
    /// <summary>Stand-in (Unibase platform): the kind of a workflow stage (a stage's refstatusid) by the
    /// names an app's own stages give it; the values of RefStatus.</summary>
    public enum RefStatusIdEnum
    {
        Draft = 1,
        Approved = 2
    }
}
