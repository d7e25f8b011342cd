/*
 * Payment modes numbered from 1. Multimode and CreditCard are aliases that reuse existing values.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentMode
    {
        Cash = 1,
		Cheque,
		Online,
		Neft,
		Rtgs,
		FundTransfer,
		Adjustment,  
		Upi,
		Cards,
		MultiplePayments,
		Multimode = MultiplePayments,
		CreditCard = Cards,
	}
}
