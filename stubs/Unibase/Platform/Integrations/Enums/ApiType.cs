namespace Unibase.Platform.Integrations.Enums
{
    /// <summary>Stand-in (Unibase platform): how an integration service exchanges its data (the kind
    /// of call and the format); Xml and XML are one kind.</summary>
    public enum ApiType
    {
        Get, Post, RestApi, Webservice, Json, Xml, XML = Xml, Ods, Manual, DataPull, DataInbound, SaveOnly, Stock, Tally, Busy
    }
}
