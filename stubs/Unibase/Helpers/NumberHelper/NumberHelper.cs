using System;

namespace Unibase.Helpers.NumberHelper
{
    /// <summary>Stand-in (Unibase platform): an amount in words, in the Indian grouping (crore, lakh,
    /// thousand), rounded to whole units, e.g. 120500 gives "One Lakh Twenty Thousand Five Hundred".</summary>
    public static class NumberHelper
    {
        private static readonly string[] Units = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
            "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        private static readonly string[] Tens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

        public static string ConvertToWords(decimal amount)
        {
            long n = (long)Math.Round(Math.Abs(amount), MidpointRounding.AwayFromZero);
            string words = n == 0 ? Units[0] : Words(n);
            return amount < 0 ? "Minus " + words : words;
        }

        private static string Words(long n)
        {
            if (n < 20) return Units[n];
            if (n < 100) return Tens[n / 10] + (n % 10 > 0 ? " " + Units[n % 10] : "");
            if (n < 1000) return Units[n / 100] + " Hundred" + Rest(n % 100);
            if (n < 100000) return Words(n / 1000) + " Thousand" + Rest(n % 1000);
            if (n < 10000000) return Words(n / 100000) + " Lakh" + Rest(n % 100000);
            return Words(n / 10000000) + " Crore" + Rest(n % 10000000);
        }

        private static string Rest(long n) => n > 0 ? " " + Words(n) : "";
    }
}
