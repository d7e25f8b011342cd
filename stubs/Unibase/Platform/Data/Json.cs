namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): rows read as a JSON array; Data is "" when there is none.</summary>
    public class Json
    {
        public string Data { get; set; }
        public override string ToString() => Data;
    }
}
