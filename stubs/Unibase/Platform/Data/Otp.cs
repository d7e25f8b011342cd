namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a one-time code request.</summary>
    public class Otp : BaseRequest
    {
        /// <summary>The number the code goes to.</summary>
        public string PhoneNumber { get; set; }
    }
}
