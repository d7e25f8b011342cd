namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>What a challan type's flow does (galmeliotransact_dctypeflows.flowactionid).</summary>
    public enum DCFlowAction
    {
        None = 0,
        /// <summary>Invoice the challan automatically (DcManager.13's schedulerSaveInvoiceAsync).</summary>
        CreateInvoiceOnPageLoad = 1
    }
}
