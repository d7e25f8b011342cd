/*
 * Bank transaction kinds held in PaymentBankAllocation.TransType; numbering starts at 1, so the
 * default 0 names no member.
 */
namespace Galmelio.Integrations.Tally.Enums
{
    public enum TransactionType
    {
        Cash=1,
        ChequeDD,
        ElectronicCheque,
        ElectonicDD,
        InterBankTransfer,
        Others,
        SameBankTransfer,
        Cheque
    }
}
