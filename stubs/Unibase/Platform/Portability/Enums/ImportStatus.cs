namespace Unibase.Platform.Portability.Enums
{
    /// <summary>Stand-in (Unibase platform): the state of an import.</summary>
    public enum ImportStatus { Processing = 1, Completed = 2, Error = 3 }
}
