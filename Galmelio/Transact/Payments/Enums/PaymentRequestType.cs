/*
 * Payment request direction: In is 1, Out 2 and Finance 3.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentRequestType
    {
        In = 1,
        Out,
        Finance
    }
}
