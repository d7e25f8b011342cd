namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Details of the IRN already registered for a document, sent with a duplicate-IRN reply.
    /// </summary>
    public class Desc
    {
        public long AckNo { get; set; }
        public string AckDt { get; set; }
        public string Irn { get; set; }
    }
}
