namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a branch of the company.</summary>
    public class Branch
    {
        public long BranchId { get; set; }
        public string BranchName { get; set; }
    }
}
