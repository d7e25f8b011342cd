using Unibase.Data;

namespace Unibase.Platform.Core.Costants
{
    /// <summary>Stand-in (Unibase platform): a document's stage kinds (a stage's RefStatusId) by their
    /// lead names: open is a stage in progress, win a won stage.</summary>
    public enum LeadObjects
    {
        LeadOpen = StageStatuses.InProgress,
        LeadWin = StageStatuses.Won
    }
}
