namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): base of a plain row model that names no table of its own;
    /// the repository maps query rows onto it by column name like any Info.</summary>
    public class Model
    {
    }
}
