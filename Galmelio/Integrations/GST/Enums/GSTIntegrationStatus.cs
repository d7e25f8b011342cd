/*
 * Lifecycle states of a GST integration, numbered from 1.
 */
namespace Galmelio.Integrations.GST.Enums
{
    public enum GSTIntegrationStatus
    {
        /// <summary>
        /// With the first value at 1, a default value of 0 matches no named member.
        /// </summary>
        Partial = 1,
        Saved=2,
        Submitted=3,
        NotSaved=4,
        Deleted=5
    }
}
