namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a plain request of the signed-in user, for calls that neither select nor act.</summary>
    public class Request : BaseRequest
    {
        public static Request FromRequest(BaseRequest request) =>
            new Request { Identity = request.Identity, Session = request.Session };
    }
}
