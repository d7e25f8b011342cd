namespace Galmelio.Paybacks
{
    /// <summary>
    /// Stages of a coupon of a scheme; Draft is the stage of a generated coupon not yet delivered.
    /// </summary>
    public enum SchemeStageTypes
    {
        Draft = 1
    }
}
