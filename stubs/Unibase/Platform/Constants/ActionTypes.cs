namespace Unibase.Platform.Constants
{
    /// <summary>Stand-in (Unibase platform): the kinds of form actions, as the ActionType numbers the
    /// host reads (1 before the save, 2 after).</summary>
    public static class ActionTypes
    {
        public enum OnPreActions { OnPreInsert = 1 }
    }
}
