using System;

namespace Unibase.Platform.Exceptions
{
    /// <summary>Stand-in (Unibase platform): an error of the application's setup (a form or app configured
    /// wrongly), as opposed to a user's error; thrown, it ends the request as a server error.</summary>
    public class Bug : Exception
    {
        public Bug(string message) : base(message) { }
    }
}
