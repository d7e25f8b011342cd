namespace Unibase.Platform.Forms.Constants
{
    /// <summary>Stand-in (Unibase platform): the order types the extensions' settings are kept for.</summary>
    public enum ExtensionOrderType
    {
        SalesOrder = 1,
        PurchaseOrder = 2
    }
}
