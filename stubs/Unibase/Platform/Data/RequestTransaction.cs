using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): what BeginTransactionAsync hands back. StartedLocal tells
    /// whether this call opened the transaction; one still open at Dispose is rolled back.</summary>
    public class RequestTransaction : IDisposable
    {
        private readonly BaseRequest _request;

        public RequestTransaction(BaseRequest request, bool startedLocal)
        {
            _request = request;
            StartedLocal = startedLocal;
        }

        public bool StartedLocal { get; }

        /// <summary>The request whose session the transaction runs on.</summary>
        public BaseRequest Request => _request;

        public void Dispose()
        {
            if (StartedLocal && _request.Session.InTransaction) _request.Session.EndAsync(false).GetAwaiter().GetResult();
        }
    }
}
