namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the older form's kind of a form action provider; Process runs
    /// before the save (as ActionTypes.Pre).</summary>
    public enum ActionType
    {
        Process = 1
    }
}
