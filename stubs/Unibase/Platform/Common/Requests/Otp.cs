using System;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Requests
{
    /// <summary>Stand-in (Unibase platform): a one-time password kept encrypted (unibasecmn_userotps),
    /// with the time it was issued at.</summary>
    public class Otp : BaseRequest
    {
        public long OtpId { get; set; }
        public string EncrytedOtp { get; set; }
        public DateTime OtpValidateDate { get; set; }
    }
}
