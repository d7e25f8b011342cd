using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a member a search may look in.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SearchColumnAttribute : Attribute
    {
        public SearchColumn.Usage UsageFlag { get; set; }
    }

    /// <summary>Stand-in (Unibase platform): how a search column is used.</summary>
    public static class SearchColumn
    {
        public enum Usage { Required, Optional }
    }
}
