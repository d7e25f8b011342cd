namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a scan provider gives back to the scan control (the
    /// scanned record, as the provider writes it).</summary>
    public class ScanActionResult
    {
        public string ScanResult { get; set; }
    }
}
