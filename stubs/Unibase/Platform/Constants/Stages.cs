namespace Unibase.Platform.Constants
{
    /// <summary>Stand-in (Unibase platform): the kinds of workflow stage, as a stage status's refstatusid
    /// (the values of Unibase.Platform.Data.RefStatus).</summary>
    public static class Stages
    {
        public enum StageType
        {
            Draft = 1,
            Confirmed = 2,
            Reject = 3,
            Locked = 4
        }
    }
}
