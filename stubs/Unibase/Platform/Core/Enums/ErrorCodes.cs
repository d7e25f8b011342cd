namespace Unibase.Platform.Core.Enums
{
    /// <summary>Stand-in (Unibase platform): the platform's error codes, as a response's Code gives
    /// them; a failed validation is 417, as the providers' own validation errors are.</summary>
    public enum ErrorCodes
    {
        ValidationError = 417
    }
}
