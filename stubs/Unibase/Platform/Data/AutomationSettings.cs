namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): how the automations run for an action's saves.</summary>
    public class AutomationSettings
    {
        /// <summary>Set by a caller whose save must not run the automations again (no loop).</summary>
        public bool StopLoop { get; set; }
    }
}
