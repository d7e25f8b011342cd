namespace Galmelio.Transact.Integrations.EInvoice.Enums
{
    /// <summary>
    /// An invoice's GSTInvoiceTypeId (TTeamTransact_GSTInvoiceTypes), the ids the e-invoice action
    /// provider maps to supply types: 6 B2B, 2 DEXP, 3 SEZWP, 4 SEZWOP, 7 EXPWP, 8 EXPWOP.
    /// </summary>
    public enum GSTInvoiceType
    {
        Export = 2,
        SEZWithPayment = 3,
        SEZWithoutPayment = 4,
        B2B = 6,
        ExportWithPayment = 7,
        ExportwithoutPayment = 8
    }
}
