namespace Galmelio.Transact
{
    /// <summary>The app name the Transact managers give their action and select methods.</summary>
    public static class AppConstants
    {
        public const string transact = "transact";
        public const string TRANSACT = "transact";
    }
}
