/*
 * Transaction kinds numbered 1 to 8, where Cheque sits last at 8 rather than next to ChequeDD.
 */
namespace Galmelio.Transact.Integrations.Enums
{
    public enum TransactionType
    {
        Cash = 1,
        ChequeDD = 2,
        ElectronicCheque = 3,
        ElectonicDD = 4,
        InterBankTransfer = 5,
        Others = 6,
        SameBankTransfer = 7,
        Cheque = 8
    }
}
