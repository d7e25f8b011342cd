namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): a form action that runs in turn before the save (Serial, 1)
    /// or beside it after the save (Parallel, 2), as the ActionType number the host reads.</summary>
    public enum ActionMethodType
    {
        Serial = 1,
        Parallel = 2
    }
}
