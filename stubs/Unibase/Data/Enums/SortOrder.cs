namespace Unibase.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): the direction of a sort; the code names each direction
    /// in several spellings.</summary>
    public enum SortOrder
    {
        Ascending, Asc = Ascending, ASC = Ascending, Asce = Ascending,
        Descending, Desc = Descending, DESC = Descending
    }
}
