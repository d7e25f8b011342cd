namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): whether a form action provider runs before (Pre) or
    /// after (Post) the save, or as a step of a workflow.</summary>
    public enum ProviderType
    {
        Pre = 1,
        Post = 2,
        /// <summary>Run as a step of a workflow (a stage change).</summary>
        Workflow = 3,
        /// <summary>Run as a rule on a field change (a stage change's checks).</summary>
        RulesBased = 4
    }
}
