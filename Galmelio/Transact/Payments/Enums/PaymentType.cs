namespace Galmelio.Transact.Payments.Enums
{
    /// <summary>
    /// Receipt is 1 and Payment is 2. Zero is never a valid payment type.
    /// </summary>
    public enum PaymentType
    {
        Receipt = 1,
        Payment,
        Outflow = Payment,
        Outward = Payment,
        PaymentAdjusment = 3,
        Cash = 4 // an order's payment method (OrderManager)
    }
}
