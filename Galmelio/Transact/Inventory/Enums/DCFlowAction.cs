namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>What a challan type's flow does (galmeliotransact_dctypeflows.flowactionid).</summary>
    public enum DCFlowAction
    {
        None = 0,
        /// <summary>Invoice the challan automatically (schedulerSaveInvoiceAsync in DcManager.InvoiceAndGrn.cs).</summary>
        CreateInvoiceOnPageLoad = 1
    }
}
