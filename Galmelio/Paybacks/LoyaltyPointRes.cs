namespace Galmelio.Paybacks
{
    /// <summary>
    /// The year a loyalty wallet row is kept for; Alltime (0) is the wallet that holds the balance of
    /// every year (GetLoyaltyPointsAsync reads year 0 and the current year).
    /// </summary>
    public enum LoyaltyPointRes
    {
        Alltime = 0
    }
}
