namespace Unibase.Platform.Currencies.Infos
{
    /// <summary>Stand-in (Unibase platform): a conversion rate between two currencies.</summary>
    public class CurrencyConversion
    {
    }
}
