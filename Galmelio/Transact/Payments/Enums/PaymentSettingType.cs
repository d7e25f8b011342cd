/*
 * Payment setting kinds. ForeignExchange takes 7, following SettingType, and Penality and the
 * upper-case names alias earlier members.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentSettingType
    {
        Discount = 1,
        Penalty = 2,
        TDS = 3,
        MultiplePaymentMode = 4,
		CompanyWisePayments = 5,
        SettingType = 6,
		ForeignExchange,
        Penality = Penalty,
        DISCOUNTRECEIVED = Discount,
        FINE = Penalty,
        TDSPAYABLE = TDS,
        FOREIGNEXCHANGE = ForeignExchange
    }
}
