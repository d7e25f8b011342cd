namespace Unibase.Core
{
    /// <summary>Stand-in (Unibase platform): settings common to the platform; Schema is the database
    /// schema of the tables (PostgreSQL's public).</summary>
    public static class Common
    {
        public static string Schema => "public";
    }
}
