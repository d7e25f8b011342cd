namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): the running count of the platform's tag writes, which the older
    /// form hands to each tag write (Counter takes the next).</summary>
    public static class ClassCounter
    {
        private static long _counter;

        public static long Counter => System.Threading.Interlocked.Increment(ref _counter);
    }
}
