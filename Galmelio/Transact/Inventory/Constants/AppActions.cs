namespace Galmelio.Transact.Inventory.Constants
{
    /// <summary>Unique names of the installed apps the inventory managers look up.</summary>
    public static class AppActions
    {
        public const string DC = "Galmelio_Extension_Transact_DC_App_DC";
    }
}
