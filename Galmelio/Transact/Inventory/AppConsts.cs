namespace Galmelio.Transact.Inventory
{
    /// <summary>Unique names of the installed apps the inventory providers look up.</summary>
    public static class AppConsts
    {
        public const string GALMELIO_EXTENSION_TRANSACT_ITEMRECONCILIATION_APP_ITEMRECONCILIATION = "Galmelio_Extension_Transact_ItemReconciliation_App_ItemReconciliation";
    }
}
