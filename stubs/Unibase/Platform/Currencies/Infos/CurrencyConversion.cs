using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Currencies.Infos
{
    /// <summary>Stand-in (Unibase platform): a conversion rate between two currencies from a date
    /// (table unibase_currencyconversion); ConversionRate and OperatorType are filled by the callers.</summary>
    public class CurrencyConversion : BaseInfo, IInfo
    {
        public long CurrencyConversionId { get; set; }
        public long FromCurrencyId { get; set; }
        public long ToCurrencyId { get; set; }
        public decimal FromCurrencyValue { get; set; }
        public decimal ToCurrencyValue { get; set; }
        public decimal ExchangeValue { get; set; }
        public DateTime EffectiveDate { get; set; }
        public decimal ConversionRate { get; set; }
        public string OperatorType { get; set; }
        public string ToCurrencyName { get; set; }
        public string FromCurrencyName { get; set; }

        public new enum Property { CurrencyConversionId, FromCurrencyId, ToCurrencyId, FromCurrencyValue, ToCurrencyValue, ExchangeValue, EffectiveDate }

        public string __TableName => "unibase_currencyconversion";

        public SortList GetDefaultSort() => new SortList { new Sort("effectivedate") };
    }
}
