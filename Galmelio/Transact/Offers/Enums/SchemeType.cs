/*
 * Scheme kinds numbered 1 to 5. The default value zero is not a defined member.
 */
namespace Galmelio.Transact.Offers.Enums
{
    public enum SchemeType
    {
        Points = 1,
        FoCOnPeriod = 2,
        FoCOnInvoice = 3,
        DiscountonoverallInvoice = 4,
        DiscountonInvoiceTotal = 5
    }
}
