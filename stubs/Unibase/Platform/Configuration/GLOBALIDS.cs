namespace Unibase.Platform.Configuration
{
    /// <summary>Stand-in (Unibase platform): the platform's global ids that 024's payments name, the
    /// invoice statuses of an invoice still to be paid (its numbers are the ones galmeliotransact_invoices
    /// carries: 3 posted and unpaid, 4 part paid; overdue is a status of its own).</summary>
    public enum GLOBALIDS
    {
        NEWINVOICE = 3,
        PART_PAID_INVOICE = 4,
        OVERDUEINVOICE = 8
    }
}
