namespace Galmelio.PM.DataSources.Models
{
    /// <summary>
    /// The package name the project management methods are reached by.
    /// </summary>
    public static class AppConstants
    {
        public const string GalmeLio = "galmelio";
    }

    /// <summary>
    /// Module and table names of the project management app.
    /// </summary>
    public static class PMConstants
    {
        public const string UserStoriesModuleName = "UserStories";
        public const string UserStories = "userstories";
        public const string Biddings = "biddings";
        public const string Tasks = "tasks";
    }

    /// <summary>
    /// Prefix of the project management tables.
    /// </summary>
    public static class TablePrefixes
    {
        public const string pm = "galmeliopm_";
    }
}
