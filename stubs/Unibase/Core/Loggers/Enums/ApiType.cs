namespace Unibase.Core.Loggers.Enums
{
    /// <summary>Stand-in (Unibase platform): the kind of call a log is about.</summary>
    public enum ApiType { Error, Busy, DataInbound, DataPull, Get, Json, Manual, Ods, Post, RestApi, SaveOnly, Stock, Tally, Webservice, XML, Xml }
}
