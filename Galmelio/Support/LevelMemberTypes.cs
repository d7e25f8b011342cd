namespace Galmelio.Support
{
    /// <summary>
    /// How a user belongs to a support level: as a member of it.
    /// </summary>
    public enum LevelMemberTypes
    {
        Member = 1
    }
}
